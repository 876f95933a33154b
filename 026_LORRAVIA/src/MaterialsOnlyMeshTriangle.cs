/*
 * A plain data holder with three corner points and a per-stage material dictionary, without
 * behavior.
 */
namespace LORRAVIA
{
    public class MaterialsOnlyMeshTriangle
    {
        public MaterialsOnlyMeshTriangle()
        {
            
        }
        public LORRAVIA2DPoint p1 { get; set; }
        public LORRAVIA2DPoint p2 { get; set; }
        public LORRAVIA2DPoint p3 { get; set; }
        public ReferencedStageDictionary<PropertyData> valid_materials { get; set; }
    }
}
