namespace LORRAVIA.ImportStructuralElementsFromCSV
{
    /// <summary>
    /// Shared static validators for line segment geometry input fields.
    /// Usable from both cell engine validators and view-model setters.
    /// </summary>
    public static class LineSegmentGeometryDataValidator
    {
        public const string StartEqualEndPointsErrorMsg = "(Start X, Start Y, Start Z) equal (End X, End Y, End Z)";
        public const string TrendOutOfRangeErrorMsg = "Trend is out of range. The expected range is [0, 360]";
        public const string PlungeOutOfRangeErrorMsg = "Plunge is out of range. The expected range is [-90, 90]";
        public const string LengthOutOfRangeErrorMsg = "Length is out of range. The expected range is (0, inf)";
        public const string DirectionVectorZeroErrorMsg = "Direction X, Y, Z vector length is zero";

        /// <summary>
        /// Validates that start and end points are distinct (outside of epsilon).
        /// </summary>
        public static bool ValidateStartEnd(double startX, double startY, double startZ, double endX, double endY, double endZ, out string invalidReason)
        {
            invalidReason = string.Empty;
            // The distinctness test lives in LineSegmentStructuralElementGeometry.Validate, called
            // with a tolerance of 1e-06; points closer than that count as equal.
            if (LineSegmentStructuralElementGeometry.Validate(startX, startY, startZ, endX, endY, endZ, 1e-06))
                return true;

            invalidReason = StartEqualEndPointsErrorMsg;
            return false;
        }

        /// <summary>
        /// Validates trend in degrees must be within <c>[0, 360]</c>.
        /// </summary>
        public static bool ValidateTrend(double val, out string invalidReason)
        {
            invalidReason = string.Empty;
            // Both ends are inclusive, so 0 and 360 both pass. NaN fails every comparison and is
            // rejected.
            if (val >= 0 && val <= 360)
                return true;

            invalidReason = TrendOutOfRangeErrorMsg;
            return false;
        }

        /// <summary>
        /// Validates plunge in degrees must be within <c>[-90, 90]</c>.
        /// </summary>
        public static bool ValidatePlunge(double val, out string invalidReason)
        {
            invalidReason = string.Empty;
            // Inclusive at both ends: -90 and 90 are accepted. NaN is rejected because every
            // comparison with it is false.
            if (val >= -90 && val <= 90)
                return true;

            invalidReason = PlungeOutOfRangeErrorMsg;
            return false;
        }

        /// <summary>
        /// Validates length must be greater than zero.
        /// </summary>
        public static bool ValidateLength(double val, out string invalidReason)
        {
            invalidReason = string.Empty;
            // The upper check admits positive infinity itself, so only zero, negatives and NaN
            // fail.
            if (val > 0 && val <= double.PositiveInfinity)
                return true;

            invalidReason = LengthOutOfRangeErrorMsg;
            return false;
        }

        /// <summary>
        /// Validates the direction vector has non-zero length (outside of epsilon).
        /// </summary>
        public static bool ValidateDirection(double dirX, double dirY, double dirZ, out string invalidReason)
        {
            invalidReason = string.Empty;
            // The zero-length test is delegated with the same 1e-06 tolerance used for the start
            // and end points.
            if (LineSegmentStructuralElementGeometry.IsValidDirection(dirX, dirY, dirZ, 1e-06))
                return true;

            invalidReason = DirectionVectorZeroErrorMsg;
            return false;
        }
    }
}
