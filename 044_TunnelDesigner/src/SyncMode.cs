/*
 * Three synchronisation modes. ByRegion and ByDistance are shown with spaced names but keep their
 * member names unchanged as second strings.
 */
namespace TunnelDesigner
{
    public enum SyncMode
    {
        [LORRAVIA.DescriptionWithFileLabelAttribute("Auto", "Auto")]
        Auto,
        [LORRAVIA.DescriptionWithFileLabelAttribute("By Region", "ByRegion")]
        ByRegion,
        [LORRAVIA.DescriptionWithFileLabelAttribute("By Distance", "ByDistance")]
        ByDistance,
    }
}
