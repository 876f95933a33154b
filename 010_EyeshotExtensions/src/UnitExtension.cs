/*
 * Maps angles between Eyeshot's angularUnitsType and a local enum whose members carry Description
 * labels, in both directions. Any value outside the two handled cases falls back to degrees in
 * either direction.
 */
using devDept.Geometry;
using System.ComponentModel;

namespace EyeshotExtensions
{
    /// <summary>
    /// The numeric values are fixed at 0 and 1, and each member's Description attribute holds its
    /// text label.
    /// </summary>
    public enum labelledAngularUnitsType
    {
        [Description("Degrees")]
        DEGREES = 0,
        [Description("Radians")]
        RADIANS = 1
    }

    public static class AngleUnitExtension
    {
        public static labelledAngularUnitsType GetLabelledFromEyeshotType(this angularUnitsType newUnit)
        {
            switch (newUnit)
            {
                case angularUnitsType.Degrees:
                    return labelledAngularUnitsType.DEGREES;
                case angularUnitsType.Radians:
                    return labelledAngularUnitsType.RADIANS;
                // An unmatched value maps to DEGREES instead of throwing.
                default:
                    return labelledAngularUnitsType.DEGREES;
            }
        }

        public static angularUnitsType GetEyeshotTypeFromLabelled(this labelledAngularUnitsType currentUnit)
        {
            switch (currentUnit)
            {
                case labelledAngularUnitsType.DEGREES:
                    return angularUnitsType.Degrees;
                case labelledAngularUnitsType.RADIANS:
                    return angularUnitsType.Radians;
                default:
                    return angularUnitsType.Degrees;
            }
        }
    }
}
