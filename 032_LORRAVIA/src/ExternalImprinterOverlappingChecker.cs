/*
 * Imprint filter that accepts an external node only when its clean entity's bounding box overlaps
 * the imprinter's. The external is regenerated first so that its box is current.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators.Map;
using LORRAVIA.Imprinting;
using LORRAVIA.StageFactors;

namespace LORRAVIA
{
    internal class ExternalImprinterOverlappingChecker : IImprintable
    {
        public bool IsImprintable(GeometryNode external, GeometryNode imprinter, Stage targetStage)
        {
            external.CleanEntity.Regen(0d);
            return Utility.DoOverlap(external.CleanEntity.BoxMin, external.CleanEntity.BoxMax, imprinter.CleanEntity.BoxMin, imprinter.CleanEntity.BoxMax);
        }
    }
}
