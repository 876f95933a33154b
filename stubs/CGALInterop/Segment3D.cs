// Stand-in for CGALInterop.Segment3D (native geometry wrapper, not in this source): a segment as
// its two end points.
namespace CGALInterop
{
    public class Segment3D
    {
        public Segment3D(Point3D p0, Point3D p1)
        {
            P0 = p0;
            P1 = p1;
        }

        public Point3D P0 { get; set; }

        public Point3D P1 { get; set; }
    }
}
