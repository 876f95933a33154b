/*
 * Six ways to state a plane's orientation. DIP_DIRECTION_AND_DIP is shown as "Dip/Dip Direction",
 * and XY, XZ and YZ carry second strings ending in "Plane", such as "XZPlane".
 */
namespace TunnelDesigner
{
    public enum PlaneOrientationType
    {
        [LORRAVIA.DescriptionWithFileLabelAttribute("Dip/Dip Direction", "DipDipDirection")]
        DIP_DIRECTION_AND_DIP ,
        [LORRAVIA.DescriptionWithFileLabelAttribute("Vector", "Vector")]
        VECTOR ,
        [LORRAVIA.DescriptionWithFileLabelAttribute("Normal", "Normal")]
        NORMAL ,
        [LORRAVIA.DescriptionWithFileLabelAttribute("XY", "XYPlane")]
        XY ,
        [LORRAVIA.DescriptionWithFileLabelAttribute("XZ", "XZPlane")]
        XZ ,
        [LORRAVIA.DescriptionWithFileLabelAttribute("YZ", "YZPlane")]
        YZ ,
    }
}
