// Stand-in for devDept.Geometry.Plane (outside library not served by any registry):
// a plane as an origin and a right-handed frame (AxisX, AxisY in the plane, AxisZ its normal),
// with projection to plane coordinates, signed distances and plane-plane intersection.
using System;

namespace devDept.Geometry
{
    public class Plane : ICloneable
    {
        public Point3D Origin { get; set; }
        public Vector3D AxisX { get; set; }
        public Vector3D AxisY { get; set; }
        public Vector3D AxisZ { get; set; }

        /// <summary>The world XY plane.</summary>
        public Plane() : this(Point3D.Origin, Vector3D.AxisX, Vector3D.AxisY) { }

        /// <summary>A plane through <paramref name="origin"/> with the given normal; the in-plane axes follow from the normal.</summary>
        public Plane(Point3D origin, Vector3D normal)
        {
            Origin = (Point3D)origin.Clone();
            SetAxesFromNormal(normal);
        }

        /// <summary>A plane through <paramref name="origin"/> spanned by <paramref name="xAxis"/> and <paramref name="yAxis"/>, which need not be unit or perpendicular.</summary>
        public Plane(Point3D origin, Vector3D xAxis, Vector3D yAxis)
        {
            Origin = (Point3D)origin.Clone();
            SetAxes(xAxis, yAxis);
        }

        /// <summary>The plane through three points, with its origin at <paramref name="p1"/> and AxisX towards <paramref name="p2"/>.</summary>
        public Plane(Point3D p1, Point3D p2, Point3D p3)
        {
            Origin = (Point3D)p1.Clone();
            SetAxes(new Vector3D(p1, p2), new Vector3D(p1, p3));
        }

        /// <summary>The plane through the world origin with the given normal.</summary>
        public Plane(Vector3D normal) : this(Point3D.Origin, normal) { }

        /// <summary>The plane a x + b y + c z + d = 0, with its origin at the point nearest the world origin.</summary>
        public Plane(PlaneEquation equation) : this(equation.A, equation.B, equation.C, equation.D) { }

        /// <summary>The plane of the coefficients a, b, c, d (a x + b y + c z + d = 0).</summary>
        public Plane(double[] coefficients) : this(coefficients[0], coefficients[1], coefficients[2], coefficients[3]) { }

        public Plane(double a, double b, double c, double d)
        {
            var n = new Vector3D(a, b, c);
            double len2 = Vector3D.Dot(n, n);
            Origin = new Point3D(-d * a / len2, -d * b / len2, -d * c / len2);
            SetAxesFromNormal(n);
        }

        #region Named planes

        public static Plane XY => new Plane(Point3D.Origin, Vector3D.AxisX, Vector3D.AxisY);
        public static Plane YX => new Plane(Point3D.Origin, Vector3D.AxisY, Vector3D.AxisX);
        public static Plane XZ => new Plane(Point3D.Origin, Vector3D.AxisX, Vector3D.AxisZ);
        public static Plane ZX => new Plane(Point3D.Origin, Vector3D.AxisZ, Vector3D.AxisX);
        public static Plane YZ => new Plane(Point3D.Origin, Vector3D.AxisY, Vector3D.AxisZ);
        public static Plane ZY => new Plane(Point3D.Origin, Vector3D.AxisZ, Vector3D.AxisY);

        #endregion

        /// <summary>The unit normal and the offset: a x + b y + c z + d = 0.</summary>
        public PlaneEquation Equation => new PlaneEquation(Origin, AxisZ);

        public Vector3D Normal => (Vector3D)AxisZ.Clone();

        /// <summary>Unit axes: X along <paramref name="xAxis"/>, Z = X x Y, and Y completing the right-handed frame.</summary>
        private void SetAxes(Vector3D xAxis, Vector3D yAxis)
        {
            var x = (Vector3D)xAxis.Clone();
            x.Normalize();
            var z = Vector3D.Cross(xAxis, yAxis);
            z.Normalize();
            AxisX = x;
            AxisZ = z;
            AxisY = Vector3D.Cross(z, x);
        }

        /// <summary>
        /// In-plane axes for a given normal: AxisX is the world Y or Z axis crossed with the normal
        /// (Y when the normal is within about a degree of world Z), so the XY plane keeps world X and Y.
        /// </summary>
        private void SetAxesFromNormal(Vector3D normal)
        {
            var z = (Vector3D)normal.Clone();
            z.Normalize();
            Vector3D x = Math.Abs(z.X) < 1.0 / 64 && Math.Abs(z.Y) < 1.0 / 64
                ? Vector3D.Cross(Vector3D.AxisY, z)
                : Vector3D.Cross(Vector3D.AxisZ, z);
            x.Normalize();
            AxisZ = z;
            AxisX = x;
            AxisY = Vector3D.Cross(z, x);
        }

        /// <summary>The signed distance of the point from the plane, positive on the normal's side.</summary>
        public double DistanceTo(Point3D point) => Vector3D.Dot(new Vector3D(Origin, point), AxisZ);

        /// <summary>The plane coordinates (along AxisX and AxisY from the origin) of the point.</summary>
        public Point2D Project(Point3D point)
        {
            Project(point, out double u, out double v);
            return new Point2D(u, v);
        }

        /// <summary>The in-plane components of a direction (along AxisX and AxisY; the origin plays no part).</summary>
        public Vector2D Project(Vector3D direction) => new Vector2D(Vector3D.Dot(direction, AxisX), Vector3D.Dot(direction, AxisY));

        public void Project(Point3D point, out double u, out double v)
        {
            var d = new Vector3D(Origin, point);
            u = Vector3D.Dot(d, AxisX);
            v = Vector3D.Dot(d, AxisY);
        }

        /// <summary>The 3D point at plane coordinates (u, v).</summary>
        public Point3D PointAt(double u, double v) =>
            new Point3D(Origin.X + u * AxisX.X + v * AxisY.X,
                        Origin.Y + u * AxisX.Y + v * AxisY.Y,
                        Origin.Z + u * AxisX.Z + v * AxisY.Z);

        public Point3D PointAt(Point2D uv) => PointAt(uv.X, uv.Y);

        /// <summary>The mirror image of the point through the plane.</summary>
        public Point3D Reflect(Point3D point) => point - AxisZ * (2 * DistanceTo(point));

        /// <summary>Moves the plane (its origin) by the vector.</summary>
        public void Translate(Vector3D delta) => Translate(delta.X, delta.Y, delta.Z);

        public void Translate(double dx, double dy, double dz)
        {
            Origin = new Point3D(Origin.X + dx, Origin.Y + dy, Origin.Z + dz);
        }

        /// <summary>Nothing to do here: <see cref="Equation"/> is always worked out from the current origin and axes.</summary>
        public void UpdateEquation() { }

        /// <summary>True when the origin is a valid point and the axes are valid unit vectors.</summary>
        public bool IsValid() => Origin != null && AxisX != null && AxisY != null && AxisZ != null
            && Origin.IsValid() && AxisX.IsValid() && AxisY.IsValid() && AxisZ.IsValid() && AxisZ.IsUnit;

        /// <summary>Turns the plane over: AxisY and AxisZ change sign.</summary>
        public void Flip()
        {
            AxisY = -AxisY;
            AxisZ = -AxisZ;
        }

        public void TransformBy(Transformation transformation)
        {
            Origin.TransformBy(transformation);
            AxisX.TransformBy(transformation);
            AxisY.TransformBy(transformation);
            AxisX.Normalize();
            AxisY.Normalize();
            AxisZ = Vector3D.Cross(AxisX, AxisY);
            AxisZ.Normalize();
        }

        public object Clone() => new Plane { Origin = (Point3D)Origin.Clone(), AxisX = (Vector3D)AxisX.Clone(), AxisY = (Vector3D)AxisY.Clone(), AxisZ = (Vector3D)AxisZ.Clone() };

        /// <summary>
        /// How two planes meet: NoIntersection when parallel and apart, Coincident when the same
        /// plane, otherwise Sloping with <paramref name="line"/> a unit-length piece of the common
        /// line starting at its point nearest the first plane's origin.
        /// </summary>
        public static planeIntersectionType Intersection(Plane a, Plane b, out Segment3D line)
        {
            const double tol = 1e-12;
            line = null;
            Vector3D dir = Vector3D.Cross(a.AxisZ, b.AxisZ);
            double len = dir.Length;
            if (len < 1e-9)
            {
                return Math.Abs(b.DistanceTo(a.Origin)) < 1e-9 ? planeIntersectionType.Coincident : planeIntersectionType.NoIntersection;
            }
            dir /= len;
            // The point on both planes nearest a.Origin: a.Origin + s * u, with u in plane a normal to dir.
            Vector3D u = Vector3D.Cross(dir, a.AxisZ);
            double denom = Vector3D.Dot(u, b.AxisZ);
            if (Math.Abs(denom) < tol)
            {
                return planeIntersectionType.NoIntersection;
            }
            double s = -b.DistanceTo(a.Origin) / denom;
            Point3D p0 = a.Origin + u * s;
            line = new Segment3D(p0, p0 + dir);
            return planeIntersectionType.Sloping;
        }

        public override string ToString() => string.Format("Origin: {0}; Normal: {1}", Origin, AxisZ);
    }
}
