/*
 * Range checks for bolt geometry inputs: each method returns true with an empty reason, or false
 * with the matching public error message constant for display.
 */
using LORRAVIA.Bolts;

namespace LORRAVIA.ViewModel.BoltUtilities
{
    /// <summary>
    /// Static class for validating 3D geometry data in our ViewModels
    /// </summary>
    public static class GeometryDataValidator
    {
        public const string StartEqualEndPointsErrorMsg = "(Start X, Start Y, Start Z) equal (End X, End Y, End Z)";
        public const string TrendOutOfRangeErrorMsg = "Trend is out of range. The expected range is [0, 360]";
        public const string PlungeOutOfRangeErrorMsg = "Plunge is out of range. The expected range is [-90, 90]";
        public const string LengthOutOfRangeErrorMsg = "Length is out of range. The expected range is (0, inf)";

        private const double VALID_MAX_PLUNGE = 90;
        private const double VALID_MIN_PLUNGE = -90;

        /// <summary>
        /// Any false result from ImportedBoltGeometryData.Validate is reported with the
        /// equal-points message.
        /// </summary>
        public static bool ValidateStartEndPoints(double startX, double startY, double startZ, double endX, double endY, double endZ, out string invalidReason)
        {
            invalidReason = string.Empty;
            if (ImportedBoltGeometryData.Validate(startX, startY, startZ, endX, endY, endZ))
            {
                return true;
            }
            invalidReason = StartEqualEndPointsErrorMsg;
            return false;
        }

        /// <summary>
        /// Both bounds are inclusive and NaN fails every comparison; trends from
        /// GeometryDataConverter.AdjustTrendPlunge, in [0, 360), always pass.
        /// </summary>
        public static bool ValidateTrend(double val, out string invalidReason)
        {
            invalidReason = string.Empty;
            if (val is >= 0 and <= 360)
            {
                return true;
            }
            invalidReason = TrendOutOfRangeErrorMsg;
            return false;
        }

        /// <summary>
        /// Inclusive bounds match what AdjustTrendPlunge produces after flipping: a raw plunge of
        /// 120 becomes 180 - 120 = 60, with trend turned by 180, and passes.
        /// </summary>
        public static bool ValidatePlunge(double val, out string invalidReason)
        {
            invalidReason = string.Empty;
            if (val is >= VALID_MIN_PLUNGE and <= VALID_MAX_PLUNGE)
            {
                return true;
            }
            invalidReason = PlungeOutOfRangeErrorMsg;
            return false;
        }

        /// <summary>
        /// Zero and negatives are rejected; coincident start and end points give length 0 in the
        /// converter and so fail here.
        /// </summary>
        public static bool ValidateLength(double val, out string invalidReason)
        {
            invalidReason = string.Empty;
            if (val > 0)
            {
                return true;
            }
            invalidReason = LengthOutOfRangeErrorMsg;
            return false;
        }
    }
}
