/*
 * Nine sequence categories with implicit values 0 to 8, so reordering the members shifts their
 * numbers. GEOMETRY through DISPLACEMENTS, and TEST, carry strings matching their names. GWBC is
 * labelled "Groundwater" instead, and NONE uses "N/A" for both strings.
 */
namespace TunnelDesigner
{
    public enum SequenceType
    {
        [LORRAVIA.DescriptionWithFileLabelAttribute("Geometry", "Geometry")]
        GEOMETRY,
        [LORRAVIA.DescriptionWithFileLabelAttribute("Material", "Material")]
        MATERIAL,
        [LORRAVIA.DescriptionWithFileLabelAttribute("Supports", "Supports")]
        SUPPORTS,
        [LORRAVIA.DescriptionWithFileLabelAttribute("Loads", "Loads")]
        LOADS,
        [LORRAVIA.DescriptionWithFileLabelAttribute("Groundwater", "Groundwater")]
        GWBC,
        [LORRAVIA.DescriptionWithFileLabelAttribute("Dynamic", "Dynamic")]
        DYNAMIC,
        [LORRAVIA.DescriptionWithFileLabelAttribute("Displacements", "Displacements")]
        DISPLACEMENTS,
        [LORRAVIA.DescriptionWithFileLabelAttribute("Test", "Test")]
        TEST,
        [LORRAVIA.DescriptionWithFileLabelAttribute("N/A", "N/A")]
        NONE
    }
}
