using devDept.Geometry;

namespace LORRAVIA.ViewModel.BoltUtilities
{
    /// <summary>
    /// Static class for converting 3D geometry data in our ViewModels
    /// </summary>
    public static class GeometryDataConverter
    {
        // Constants
        private const double FullAngle = 360;
        private const double HalfAngle = 180;
        private const double QuarterAngle = 90;

        /// <summary>
        /// Converts start point (x,y,z), trend, plunge and length values at the start point to start and end points, where the end point is length away from the start point at the input trend and plunge directions.
        /// </summary>
        /// <param name="startX"></param>
        /// <param name="startY"></param>
        /// <param name="startZ"></param>
        /// <param name="trend"></param>
        /// <param name="plunge"></param>
        /// <param name="length"></param>
        /// <returns>
        /// A Vector3 object representing the end point coordinates.
        /// </returns>
        public static Vector3 ConvertFromStartTrendPlungeLengthToStartEndPoints(double startX, double startY, double startZ, double trend, double plunge, double length)
        {
            // Trend and plunge arrive in degrees, and the direction helper works in radians, so
            // both values are converted first.
            double degTrend = Utility.DegToRad(trend);
            double degPlunge = Utility.DegToRad(plunge);
            var linearDir = LinearDirection.toVector(degTrend, degPlunge);
            var dir = new Vector3()
            {
                x = linearDir.X,
                y = linearDir.Y,
                z = linearDir.Z
            };
            // The end point is the start point moved length units along the unit direction. For
            // example, start (0,0,0), a direction of (1,0,0) and length 5 give an end point of
            // (5,0,0).
            return new Vector3()
            {
                x = dir.x * length + startX,
                y = dir.y * length + startY,
                z = dir.z * length + startZ
            };
        }

        /// <summary>
        /// Convert from the start and end points coordinates to the start point (x,y,z) and trend, plunge, and length.
        /// </summary>
        /// <param name="startX"></param>
        /// <param name="startY"></param>
        /// <param name="startZ"></param>
        /// <param name="endX"></param>
        /// <param name="endY"></param>
        /// <param name="endZ"></param>
        /// <returns>
        /// A tuple of three double values with order (trend, plunge, length).
        /// </returns>
        public static (double trend, double plunge, double length) ConvertFromStartEndPointsToStartTrendPlungeLength(double startX, double startY, double startZ, double endX, double endY, double endZ)
        {
            Vector3 startPt = new Vector3(startX, startY, startZ);
            Vector3 endPt = new Vector3(endX, endY, endZ);
            Vector3 diff = endPt - startPt;
            // The length is the straight-line distance between the two points. When the points are
            // equal it is zero, and the direction that follows has no meaning.
            double length = diff.length();

            var trendPlunge = LinearDirection.toTrendPlunge(diff.x, diff.y, diff.z);
            // The helper returns radians in X (trend) and Y (plunge). They are converted back to
            // degrees here to match the inputs of the forward conversion.
            double trend = Utility.RadToDeg(trendPlunge.X);
            double plunge = Utility.RadToDeg(trendPlunge.Y);

            // This normalizes the raw angles into trend [0, 360) and plunge [-90, 90] so they pass
            // the validator ranges.
            var adjustedTrendPlunge = AdjustTrendPlunge(trend, plunge);
            trend = adjustedTrendPlunge.trend;
            plunge = adjustedTrendPlunge.plunge;

            return (trend, plunge, length);
        }

        /// <summary>
        /// Returns adjusted values for trend and plunge such that the trend is in [0, 360] and plunge is in [-90, 90]
        /// </summary>
        /// <param name="rawTrend"></param>
        /// <param name="rawPlunge"></param>
        /// <returns></returns>
        public static (double trend, double plunge) AdjustTrendPlunge(double rawTrend, double rawPlunge)
        {
            // Trend
            // Ensure trend is in range [0, 360] by mod math
            double trend = ((rawTrend % FullAngle) + FullAngle) % FullAngle;

            // Plunge
            // Make sure that plunge is in range [-360, 360]
            double plunge = rawPlunge % FullAngle;
            // Ensure plunge is in range [-180, 180]
            if (plunge < -HalfAngle)
            {
                // For example, a plunge of -200 becomes 160 here, and it then goes through the
                // flip step below.
                plunge += FullAngle;
            }
            else if (plunge > HalfAngle)
            {
                plunge -= FullAngle;
            }
            // This needs the trend to flip over (add 180 degree to trend), to ensure the rotation is valid and in the [-90, 90] range.
            // The above two steps make sure that plunge is in range [-180, 180]
            if (TrendRequiresFlipping(plunge))
            {
                // A plunge past vertical describes the same line as the opposite trend with a
                // mirrored plunge. For example, trend 90 and plunge 120 become trend 270 and
                // plunge 60.
                return AdjustFlippingTrendPlunge(trend, plunge);
            }

            // When the plunge is already in [-90, 90], the trend comes back only wrapped, never
            // flipped.
            return (trend, plunge);
        }

        /// <summary>
        /// This is true for plunge in (90, 180] or [-180, -90). The exact values ±90 are left alone
        /// because they already point straight up or down.
        /// </summary>
        private static bool TrendRequiresFlipping(double plunge)
        {
            // We are going to adjust the values since they are now greater 90 degree - moving to 90-180 degree quadrant
            // Where we require trend to be add with 180, then we flip the plunge around 180 degree
            // For example: Plunge = 90 + 30 = 120 (degrees) ==> The new plunge = -(180 - 120) = -60 (degrees)
            // And trend should go from 90 --> 270.
            return plunge is > QuarterAngle and <= HalfAngle or >= -180 and < -90;
        }

        private static (double trend, double plunge) AdjustFlippingTrendPlunge(double trend, double plunge)
        {
            plunge = FlipPlunge(plunge);
            // The modulo keeps the flipped trend below 360. For example, 270 + 180 = 450 becomes
            // 90.
            trend = (trend + HalfAngle) % FullAngle;
            return (trend, plunge);
        }

        private static double FlipPlunge(double plunge)
        {
            if (plunge < -QuarterAngle)
            {
                // For example, -120 becomes 60 here and then -60, which mirrors it about -90.
                plunge += HalfAngle;
                plunge *= -1;
            }
            else if (plunge > QuarterAngle)
            {
                // For example, 120 becomes 60. This mirrors the plunge about 90 so its magnitude
                // stays at or below 90.
                plunge = HalfAngle - plunge;
            }

            return plunge;
        }

        /// <summary>
        /// The direction is normalized first, so only its orientation counts and length alone sets
        /// the distance. A zero direction has no defined normal.
        /// </summary>
        public static Vector3 ConvertFromStartVectorLengthToStartEndPoints(double startX, double startY, double startZ, double dirX, double dirY, double dirZ, double length)
        {
            Vector3 dir = new Vector3(dirX, dirY, dirZ);
            dir = dir.normalized();
            return new Vector3()
            {
                x = dir.x * length + startX,
                y = dir.y * length + startY,
                z = dir.z * length + startZ
            };
        }

        public static (Vector3 direction, double length) ConvertFromStartEndPointsToVectorLength(double startX, double startY, double startZ, double endX, double endY, double endZ)
        {
            Vector3 startPt = new Vector3(startX, startY, startZ);
            Vector3 endPt = new Vector3(endX, endY, endZ);
            Vector3 diff = endPt - startPt;
            double length = diff.length();
            // The direction is returned as a unit vector, with the length kept separately. Equal
            // points give length 0.
            return (diff.normalized(), length);
        }
    }
}
