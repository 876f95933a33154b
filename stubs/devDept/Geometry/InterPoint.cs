// Stand-in for devDept.Geometry.InterPoint (outside library not served by any registry):
// an intersection point of two curves, with its parameter on each of them.
namespace devDept.Geometry
{
    public class InterPoint : Point3D
    {
        public InterPoint(Point3D point, double t, double s) : base(point.X, point.Y, point.Z)
        {
            this.t = t;
            this.s = s;
        }

        /// <summary>The parameter of the point on the first curve.</summary>
        public double t;

        /// <summary>The parameter of the point on the second curve.</summary>
        public double s;
    }
}
