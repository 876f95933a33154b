/*
 * Three application choices for a tunnel: None, Front or Side. Front is displayed as "Face" but
 * keeps "Front" as its second string.
 */
namespace TunnelDesigner
{
    public enum TunnelBCApplication
    {
        [LORRAVIA.DescriptionWithFileLabelAttribute("None", "None")]
        None,
        [LORRAVIA.DescriptionWithFileLabelAttribute("Face", "Front")]
        Front,
        [LORRAVIA.DescriptionWithFileLabelAttribute("Side", "Side")]
        Side
    }
}
