// Stand-in for devDept.Geometry.PlaneEquation (outside library not served by any registry):
// the plane a x + b y + c z + d = 0; X, Y, Z hold the unit normal (a, b, c) and D the offset.
namespace devDept.Geometry
{
    public class PlaneEquation : Vector3D
    {
        public double D { get; set; }

        public double A { get => X; set => X = value; }
        public double B { get => Y; set => Y = value; }
        public double C { get => Z; set => Z = value; }

        /// <summary>The world XY plane (z = 0).</summary>
        public PlaneEquation() : base(0, 0, 1) { }

        public PlaneEquation(double a, double b, double c, double d) : base(a, b, c)
        {
            D = d;
        }

        /// <summary>The plane through <paramref name="point"/> with the given normal, scaled to unit normal.</summary>
        public PlaneEquation(Point3D point, Vector3D normal)
        {
            Create(point, normal);
        }

        /// <summary>Makes this the plane through <paramref name="point"/> with the given normal, scaled to unit normal.</summary>
        public void Create(Point3D point, Vector3D normal)
        {
            X = normal.X;
            Y = normal.Y;
            Z = normal.Z;
            Normalize();
            D = -(X * point.X + Y * point.Y + Z * point.Z);
        }

        /// <summary>The signed distance a x + b y + c z + d of the point (for a unit normal).</summary>
        public double DistanceTo(Point3D point) => X * point.X + Y * point.Y + Z * point.Z + D;

        /// <summary>The four coefficients a, b, c, d.</summary>
        public new double[] ToArray() => new[] { X, Y, Z, D };

        public override object Clone() => new PlaneEquation(X, Y, Z, D);
    }
}
