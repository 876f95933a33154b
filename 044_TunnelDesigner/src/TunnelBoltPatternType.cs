/*
 * Two bolt pattern layouts, Polar and Euclidian, each labelled with its own name.
 */
namespace TunnelDesigner
{
    public enum TunnelBoltPatternType
    {
        [LORRAVIA.DescriptionWithFileLabelAttribute("Polar", "Polar")]
        Polar,
        [LORRAVIA.DescriptionWithFileLabelAttribute("Euclidian", "Euclidian")]
        Euclidian,
    }
}
