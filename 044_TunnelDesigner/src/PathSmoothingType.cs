/*
 * Path smoothing choices. The two attribute strings differ for SPLINE ("Cubic Spline" and
 * "Spline") and for ROUNDED_CORNERS.
 */
namespace TunnelDesigner
{
    public enum PathSmoothingType
    {
        [LORRAVIA.DescriptionWithFileLabelAttribute("Cubic Spline", "Spline")]
        SPLINE,
        [LORRAVIA.DescriptionWithFileLabelAttribute("Rounded Corners", "RoundCorners")]
        ROUNDED_CORNERS,
        [LORRAVIA.DescriptionWithFileLabelAttribute("None", "None")]
        NONE,
    }
}
