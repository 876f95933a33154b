namespace TunnelDesigner
{
    /// <summary>
    /// DATA is stored as "Data" and PLANAR_DRAW as "Planar_Draw"; these labels, not the member
    /// names, go into saved files.
    /// </summary>
    public enum TunnelPathType
    {
        [LORRAVIA.DescriptionWithFileLabelAttribute("Extrude", "Extrude")]
        EXTRUDE,
        [LORRAVIA.DescriptionWithFileLabelAttribute("Data File", "Data")]
        DATA,
        [LORRAVIA.DescriptionWithFileLabelAttribute("Planar Draw", "Planar_Draw")]
        PLANAR_DRAW,
        [LORRAVIA.DescriptionWithFileLabelAttribute("Sections", "Sections")]
        SECTIONS,
        [LORRAVIA.DescriptionWithFileLabelAttribute("None", "None")]
        NONE,
    }
}
