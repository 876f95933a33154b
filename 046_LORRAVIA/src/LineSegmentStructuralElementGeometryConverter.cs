using System;

namespace LORRAVIA
{
    /// <summary>
    /// Converts between the float-coordinate <see cref="LineSegmentStructuralElementGeometry"/>
    /// entity and other floating-point segment representations. Provides the inverse of
    /// <see cref="LineSegmentStructuralElementGeometry.FromStartTrendPlungeLength"/>
    /// and
    /// <see cref="LineSegmentStructuralElementGeometry.FromStartDirectionLength"/>
    /// for callers that hold a segment and need to recover a parameterised
    /// description.
    ///
    /// Sign conventions used throughout:
    /// <list type="bullet">
    ///   <item><description>Plunge is <b>positive-down</b>.</description></item>
    ///   <item><description>Trend angles are measured clockwise from north in the XY plane.</description></item>
    ///   <item><description>World-Z is never negated by the converter.</description></item>
    /// </list>
    /// </summary>
    public static class LineSegmentStructuralElementGeometryConverter
    {
        /// <summary>
        /// Degrees-to-radians multiplier reused by every trig call site.
        /// </summary>
        private const double DegToRad = Math.PI / 180.0;

        /// <summary>
        /// Length threshold below which a direction vector is considered
        /// degenerate.
        /// </summary>
        private const double ZeroLengthThreshold = 1e-15;
        /// <summary>
        /// The value is 360 degrees, despite the name; it wraps negative trends into [0, 360).
        /// </summary>
        private const double twoPiRadian = 360;

        /// <summary>
        /// Converts a trend (compass heading in degrees, 0 = north, clockwise) and
        /// a plunge (dip below horizontal, positive = down) combined with a
        /// length into the world coordinates of the segment endpoint, given the
        /// segment start world coordinates.
        /// </summary>
        /// <param name="startX">Segment start world X.</param>
        /// <param name="startY">Segment start world Y.</param>
        /// <param name="startZ">Segment start world Z.</param>
        /// <param name="trendDegrees">Compass heading in degrees (0 = north, clockwise).</param>
        /// <param name="plungeDegrees">Plunge angle in degrees. Positive = down, negative = up.</param>
        /// <param name="length">Segment length in world units (non-negative).</param>
        /// <returns>World coordinates of the endpoint as floating-point.</returns>
        public static devDept.Geometry.Point3D TrendPlungeLengthToEndPoint(
            double startX, double startY, double startZ,
            double trendDegrees, double plungeDegrees, double length)
        {
            // Explicit radian conversion before building the unit direction vector.
            double trendRad = trendDegrees * DegToRad;
            double plungeRad = plungeDegrees * DegToRad;

            // The result is used as a unit vector, so the end lies exactly length away from the
            // start.
            var unitDirectionVector = LinearDirection.toVector(trendRad, plungeRad);

            double endX = startX + unitDirectionVector.X * length;
            double endY = startY + unitDirectionVector.Y * length;
            double endZ = startZ + unitDirectionVector.Z * length;

            return new devDept.Geometry.Point3D(endX, endY, endZ);
        }

        /// <summary>
        /// Converts an orientation vector plus a length into the world
        /// coordinates of the segment endpoint, given the segment start world
        /// coordinates. The unit vector is computed as
        /// <c>(dirX, dirY, dirZ) / sqrt(dirX² + dirY² + dirZ²)</c> and
        /// scaled by the signed length. A degenerate vector returns the start point.
        /// </summary>
        /// <param name="startX">Segment start world X.</param>
        /// <param name="startY">Segment start world Y.</param>
        /// <param name="startZ">Segment start world Z.</param>
        /// <param name="dirX">Orientation vector world-X component.</param>
        /// <param name="dirY">Orientation vector world-Y component.</param>
        /// <param name="dirZ">Orientation vector world-Z component.</param>
        /// <param name="length">Segment length in world units (non-negative).</param>
        /// <returns>World coordinates of the endpoint as floating-point.</returns>
        public static devDept.Geometry.Point3D DirectionLengthToEndPoint(
            double startX, double startY, double startZ,
            double dirX, double dirY, double dirZ,
            double length)
        {
            double dirMag = Math.Sqrt(dirX * dirX + dirY * dirY + dirZ * dirZ);

            // This threshold is far tighter than the 1e-6 used by Validate, so very small but
            // non-zero vectors are still scaled up to the full length.
            if (dirMag <= ZeroLengthThreshold)
            {
                return new devDept.Geometry.Point3D(startX, startY, startZ);
            }

            // Dividing by the magnitude once both normalises and scales. For direction (3,4,0) and
            // length 10, step is 2 and the end offset is (6,8,0).
            double step = length / dirMag;
            double endX = startX + dirX * step;
            double endY = startY + dirY * step;
            double endZ = startZ + dirZ * step;

            return new devDept.Geometry.Point3D(endX, endY, endZ);
        }

        /// <summary>
        /// Returns <c>(trendDegrees, plungeDegrees, length)</c> for the supplied
        /// segment. Angles are reported in compass-degrees, with the trend in
        /// [0, 360). When the segment is degenerate (coincident endpoints),
        /// <c>(0, 0, 0)</c> is returned.
        /// </summary>
        public static (double trendDegrees, double plungeDegrees, double length) ToTrendPlungeLength(LineSegmentStructuralElementGeometry segment)
        {
            double dx = segment.EndX - segment.StartX;
            double dy = segment.EndY - segment.StartY;
            double dz = segment.EndZ - segment.StartZ;
            double length = Math.Sqrt(dx * dx + dy * dy + dz * dz);

            // This 1e-15 cut-off is much smaller than the segment's own 1e-6 Epsilon, so tiny
            // segments that fail Validate still return angles.
            if (length <= ZeroLengthThreshold)
            {
                return (0.0, 0.0, 0.0);
            }

            var trendPlunge = LinearDirection.toTrendPlunge(
                dx, dy, dz);
            // The angles come back in radians and dividing by DegToRad converts them. For example,
            // -π/2 becomes -90, which wraps to 270.
            double trendDegrees = trendPlunge.X / DegToRad;
            if(trendDegrees < 0)
            {
                trendDegrees += twoPiRadian;
            }
            double plungeDegrees = trendPlunge.Y / DegToRad;

            return (trendDegrees, plungeDegrees, length);
        }

        /// <summary>
        /// Returns the orientation direction vector and length for the supplied
        /// segment. The vector is the normalised form of
        /// <c>(EndX - StartX, EndY - StartY, EndZ - StartZ)</c>
        /// (matching <see cref="LineSegmentStructuralElementGeometry.Direction"/>);
        /// a zero-length segment returns a zero vector.
        /// </summary>
        public static (devDept.Geometry.Vector3D direction, double length) ToDirectionLength(LineSegmentStructuralElementGeometry segment)
        {
            return (segment.Direction, segment.Length);
        }
    }
}
