/*
 * Imprint filter that rejects an external node when the property applied at the target stage is an
 * ExcavationMaterial; the imprinter is not consulted.
 */
using devDept.Eyeshot.Entities;
using LORRAVIA.StageFactors;

namespace LORRAVIA
{
    public class ExternalExcavationMaterialAppliedChecker : IImprintable
    {
        public bool IsAppliedPropertyExvactionMaterial(PropertyData appliedProp)
        {
            return appliedProp is ExcavationMaterial;
        }

        public bool IsImprintable(GeometryNode external, GeometryNode imprinter, Stage targetStage)
        {
            PropertyData appliedProp = external.AppliedProperties[targetStage];
            return !IsAppliedPropertyExvactionMaterial(appliedProp);
        }

    }
}
