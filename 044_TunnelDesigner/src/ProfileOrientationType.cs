/*
 * Orientations for a profile: the three coordinate planes, with second strings such as "XYPlane",
 * plus TREND_PLUNGE, which is labelled "Trend/Plunge" and "TrendPlunge".
 */
namespace TunnelDesigner
{
    public enum ProfileOrientationType
    {
        [LORRAVIA.DescriptionWithFileLabelAttribute("XY", "XYPlane")]
        XY ,
        [LORRAVIA.DescriptionWithFileLabelAttribute("XZ", "XZPlane")]
        XZ ,
        [LORRAVIA.DescriptionWithFileLabelAttribute("YZ", "YZPlane")]
        YZ ,
        [LORRAVIA.DescriptionWithFileLabelAttribute("Trend/Plunge", "TrendPlunge")]
        TREND_PLUNGE,
    }
}
