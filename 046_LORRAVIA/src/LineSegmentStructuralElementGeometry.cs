using System;

namespace LORRAVIA
{
    /// <summary>
    /// Probe segment defined by two world coordinates as floating-point doubles.
    /// Used for per-Structural-Element intersection queries (e.g., testing whether
    /// a pile crosses a 3D face). The geometry owns no reference to the
    /// underlying CAD entity — the end coordinates are set once at
    /// construction time and stay immutable.
    /// </summary>
    public class LineSegmentStructuralElementGeometry
    {
        /// <summary>
        /// Zero-length threshold below which two points are considered coincident.
        /// </summary>
        private const double Epsilon = 1e-6;

        /// <summary>
        /// Constructs a segment from six floating-point coordinates.
        /// </summary>
        public LineSegmentStructuralElementGeometry(
            double startX, double startY, double startZ,
            double endX,   double endY,   double endZ)
            : this(new devDept.Geometry.Point3D(startX, startY, startZ),
                   new devDept.Geometry.Point3D(endX,   endY,   endZ))
        {
        }

        /// <summary>
        /// Constructs a segment from two <see cref="devDept.Geometry.Point3D"/>
        /// values. Zero-length segments are allowed, so callers that need
        /// strict validation should check the geometry with
        /// <see cref="Validate()"/> before relying on it.
        /// </summary>
        public LineSegmentStructuralElementGeometry(devDept.Geometry.Point3D start, devDept.Geometry.Point3D end)
        {
            // Nothing is checked here: null, non-finite and coincident points are all accepted,
            // and the coordinate accessors will throw on a null point.
            Start = start;
            End   = end;
        }

        /// <summary>
        /// Start world point (floating-point).
        /// </summary>
        public devDept.Geometry.Point3D Start { get; }

        /// <summary>
        /// End world point (floating-point).
        /// </summary>
        public devDept.Geometry.Point3D End { get; }

        /// <summary>
        /// Start world X coordinate (floating-point). Convenience accessor delegating to <see cref="Start"/>.<see cref="devDept.Geometry.Point2D.X"/>.
        /// </summary>
        public double StartX => Start.X;

        /// <summary>
        /// Start world Y coordinate (floating-point). Convenience accessor delegating to <see cref="Start"/>.<see cref="devDept.Geometry.Point2D.Y"/>.
        /// </summary>
        public double StartY => Start.Y;

        /// <summary>
        /// Start world Z coordinate (floating-point). Convenience accessor delegating to <see cref="Start"/>.<see cref="devDept.Geometry.Point3D.Z"/>.
        /// </summary>
        public double StartZ => Start.Z;

        /// <summary>
        /// End world X coordinate (floating-point). Convenience accessor delegating to <see cref="End"/>.<see cref="devDept.Geometry.Point2D.X"/>.
        /// </summary>
        public double EndX => End.X;

        /// <summary>
        /// End world Y coordinate (floating-point). Convenience accessor delegating to <see cref="End"/>.<see cref="devDept.Geometry.Point2D.Y"/>.
        /// </summary>
        public double EndY => End.Y;

        /// <summary>
        /// End world Z coordinate (floating-point). Convenience accessor delegating to <see cref="End"/>.<see cref="devDept.Geometry.Point3D.Z"/>.
        /// </summary>
        public double EndZ => End.Z;

        /// <summary>
        /// Segment Euclidean length: value of true interpoint distance between Start and End, using square root.
        /// </summary>
        public double Length => Start.DistanceTo(End);

        /// <summary>
        /// Unit direction vector from <see cref="Start"/> to <see cref="End"/>.
        /// Returns the zero vector when the segment is degenerate (coincident
        /// endpoints).
        /// </summary>
        public devDept.Geometry.Vector3D Direction
        {
            get
            {
                devDept.Geometry.Vector3D delta = devDept.Geometry.Vector3D.Subtract(End, Start);

                // This threshold matches Validate, so any segment that fails Validate on length
                // has a zero Direction.
                if (delta.Length <= Epsilon)
                {
                    return new devDept.Geometry.Vector3D(0.0, 0.0, 0.0);
                }

                delta.Normalize();
                return delta;
            }
        }

        /// <summary>
        /// Verifies that the stored geometry is usable for intersection tests:
        /// - all six coordinates are finite (no <c>NaN</c>/<c>Infinity</c>),
        /// - <see cref="Length"/> is strictly greater than <see cref="Epsilon"/>.
        /// </summary>
        /// <returns><see langword="true"/> when the segment is valid, <see langword="false"/> otherwise.</returns>
        public bool Validate()
        {
            // Validate reads the coordinate accessors, so a null Start or End throws here instead
            // of returning false.
            return Validate(StartX, StartY, StartZ, EndX, EndY, EndZ, Epsilon);
        }

        /// <summary>
        /// Static counterpart to <see cref="Validate()"/> operating on raw
        /// coordinates, for callers that hold endpoint coordinates outside of a
        /// <see cref="LineSegmentStructuralElementGeometry"/>.
        /// </summary>
        /// <param name="lengthEpsilon">
        /// Zero-length threshold in world units; defaults to the type-level
        /// <see cref="Epsilon"/>.
        /// </param>
        public static bool Validate(
            double startX, double startY, double startZ,
            double endX,   double endY,   double endZ,
            double lengthEpsilon = Epsilon)
        {
            if (!AreCoordinatesFinite(startX, startY, startZ))
            {
                return false;
            }

            if (!AreCoordinatesFinite(endX, endY, endZ))
            {
                return false;
            }

            double dx = endX - startX;
            double dy = endY - startY;
            double dz = endZ - startZ;
            double squaredLength = dx * dx + dy * dy + dz * dz;
            double threshold     = lengthEpsilon * lengthEpsilon;

            // Squared values are compared, so the length must exceed epsilon strictly; a length of
            // exactly 1e-6 is invalid.
            return squaredLength > threshold;
        }

        /// <summary>
        /// Returns <see langword="true"/> when the direction vector
        /// <paramref name="dirX"/>,<paramref name="dirY"/>,<paramref name="dirZ"/>
        /// is finite and its squared length exceeds <paramref name="epsilon"/>²,
        /// mirroring the zero-length threshold used by
        /// <see cref="Validate(double,double,double,double,double,double,double)"/>.
        /// </summary>
        public static bool IsValidDirection(
            double dirX, double dirY, double dirZ,
            double epsilon = Epsilon)
        {
            if (!AreCoordinatesFinite(dirX, dirY, dirZ))
            {
                return false;
            }
            return dirX * dirX + dirY * dirY + dirZ * dirZ > epsilon * epsilon;
        }

        /// <summary>
        /// Returns <see langword="true"/> when every component of the
        /// triple is neither <see cref="double.NaN"/> nor infinite.
        /// </summary>
        private static bool AreCoordinatesFinite(double x, double y, double z)
        {
            return !double.IsNaN(x) && !double.IsInfinity(x)
                && !double.IsNaN(y) && !double.IsInfinity(y)
                && !double.IsNaN(z) && !double.IsInfinity(z);
        }

        /// <summary>
        /// Named factory producing a segment from start and end world points.
        /// </summary>
        /// <param name="start">Start world coordinates as floating-point.</param>
        /// <param name="end">End world coordinates as floating-point.</param>
        public static LineSegmentStructuralElementGeometry FromStartEnd(devDept.Geometry.Point3D start, devDept.Geometry.Point3D end)
        {
            return new LineSegmentStructuralElementGeometry(start, end);
        }

        /// <summary>
        /// Named factory producing a segment from start world coordinates as floating-point and end world coordinates as floating-point.
        /// </summary>
        public static LineSegmentStructuralElementGeometry FromStartEnd(double startX, double startY, double startZ,
                                                                        double endX,   double endY,   double endZ)
        {
            return new LineSegmentStructuralElementGeometry(startX, startY, startZ, endX, endY, endZ);
        }

        /// <summary>
        /// Named factory producing a segment from start world coordinates, a
        /// trend (compass heading) in degrees and a plunge (dip, + down) in
        /// degrees, and a length in world units. The end point is computed via
        /// <see cref="LineSegmentStructuralElementGeometryConverter.TrendPlungeLengthToEndPoint"/>.
        /// </summary>
        /// <param name="startX">Segment start world X.</param>
        /// <param name="startY">Segment start world Y.</param>
        /// <param name="startZ">Segment start world Z.</param>
        /// <param name="trendDegrees">Compass heading in degrees (0 = north, clockwise).</param>
        /// <param name="plungeDegrees">Plunge angle in degrees (positive = down, negative = up / up-plunging).</param>
        /// <param name="length">Segment length in world units (non-negative).</param>
        public static LineSegmentStructuralElementGeometry FromStartTrendPlungeLength(
            double startX, double startY, double startZ,
            double trendDegrees, double plungeDegrees, double length)
        {
            devDept.Geometry.Point3D end = LineSegmentStructuralElementGeometryConverter.TrendPlungeLengthToEndPoint(
                startX, startY, startZ, trendDegrees, plungeDegrees, length);
            // A negative length is not rejected here; it puts the end on the opposite heading.
            return new LineSegmentStructuralElementGeometry(startX, startY, startZ, end.X, end.Y, end.Z);
        }

        /// <summary>
        /// Named factory producing a segment from start world coordinates, an
        /// orientation vector (not required to be unit length), and a length in
        /// world units. The vector is normalised before being scaled by length;
        /// a near-zero magnitude yields an end point equal to the start, so the
        /// resulting geometry fails
        /// <see cref="LineSegmentStructuralElementGeometry.Validate()"/>.
        /// </summary>
        /// <param name="startX">Segment start world X.</param>
        /// <param name="startY">Segment start world Y.</param>
        /// <param name="startZ">Segment start world Z.</param>
        /// <param name="dirX">Orientation vector world-X component.</param>
        /// <param name="dirY">Orientation vector world-Y component.</param>
        /// <param name="dirZ">Orientation vector world-Z component.</param>
        /// <param name="length">Segment length in world units (non-negative).</param>
        public static LineSegmentStructuralElementGeometry FromStartDirectionLength(
            double startX, double startY, double startZ,
            double dirX,   double dirY,   double dirZ,
            double length)
        {
            devDept.Geometry.Point3D end = LineSegmentStructuralElementGeometryConverter.DirectionLengthToEndPoint(
                startX, startY, startZ, dirX, dirY, dirZ, length);
            return new LineSegmentStructuralElementGeometry(startX, startY, startZ, end.X, end.Y, end.Z);
        }

        /// <summary>
        /// Compares two double coordinates within <paramref name="epsilon"/>.
        /// </summary>
        public static bool CoordinatesEqual(double a, double b, double epsilon = Epsilon)
        {
            // The tolerance is inclusive, so values exactly epsilon apart are still equal.
            return Math.Abs(a - b) <= epsilon;
        }

        /// <summary>
        /// Value-equality (<c>==</c>/<c>!=</c> operator): two segments are
        /// equal when all six coordinates agree within
        /// <see cref="Epsilon"/> via <see cref="CoordinatesEqual"/>.
        /// Null-safe: two nulls are equal, a null is never equal to a non-null.
        /// </summary>
        public static bool operator ==(LineSegmentStructuralElementGeometry a, LineSegmentStructuralElementGeometry b)
        {
            if (ReferenceEquals(a, null) && ReferenceEquals(b, null))
            {
                return true;
            }

            if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
            {
                return false;
            }

            // Equality has a tolerance and is not transitive: with a tolerance of 1e-6, 0 equals
            // 0.8e-6 and 0.8e-6 equals 1.6e-6, but 0 does not equal 1.6e-6.
            return CoordinatesEqual(a.StartX, b.StartX)
                && CoordinatesEqual(a.StartY, b.StartY)
                && CoordinatesEqual(a.StartZ, b.StartZ)
                && CoordinatesEqual(a.EndX, b.EndX)
                && CoordinatesEqual(a.EndY, b.EndY)
                && CoordinatesEqual(a.EndZ, b.EndZ);
        }

        /// <summary>
        /// Value-inequality (<c>!=</c> operator).
        /// </summary>
        public static bool operator !=(LineSegmentStructuralElementGeometry a, LineSegmentStructuralElementGeometry b)
        {
            return !(a == b);
        }

        /// <summary>
        /// Equality override delegating to the strongly-typed
        /// <see cref="operator==(LineSegmentStructuralElementGeometry,LineSegmentStructuralElementGeometry)"/>.
        /// Non-segment operands compare unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is LineSegmentStructuralElementGeometry other && this == other;
        }

        /// <summary>
        /// Hash code built from each coordinate rounded to six decimals.
        /// </summary>
        public override int GetHashCode()
        {
            // Rounding does not line up with the tolerance. Values 0.0000004 and 0.0000006 are
            // equal under ==, yet they round to 0 and 0.000001 and can hash differently, so these
            // segments are unreliable as hash keys.
            int hash = 17;
            hash = unchecked(hash * 31) + Math.Round(StartX, 6).GetHashCode();
            hash = unchecked(hash * 31) + Math.Round(StartY, 6).GetHashCode();
            hash = unchecked(hash * 31) + Math.Round(StartZ, 6).GetHashCode();
            hash = unchecked(hash * 31) + Math.Round(EndX,   6).GetHashCode();
            hash = unchecked(hash * 31) + Math.Round(EndY,   6).GetHashCode();
            hash = unchecked(hash * 31) + Math.Round(EndZ,   6).GetHashCode();
            return hash;
        }
    }
}
