// Stand-in for CGALInterop.Point3D (native geometry wrapper, not in this source): a point as its
// coordinates.
namespace CGALInterop
{
    public class Point3D
    {
        public Point3D(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; set; }

        public double Y { get; set; }

        public double Z { get; set; }
    }
}
