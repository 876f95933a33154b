// Stand-in for devDept.Geometry.MomentOfInertia (outside library not served by any registry):
// moments of inertia about three axes and the matching radii of gyration.
namespace devDept.Geometry
{
    public class MomentOfInertia
    {
        public MomentOfInertia(double ix, double iy, double iz, double rx, double ry, double rz)
        {
            Ix = ix;
            Iy = iy;
            Iz = iz;
            Rx = rx;
            Ry = ry;
            Rz = rz;
        }

        public double Ix { get; }
        public double Iy { get; }
        public double Iz { get; }

        public double Rx { get; }
        public double Ry { get; }
        public double Rz { get; }
    }
}
