// Stand-in for devDept.Eyeshot.Fem.Node (outside library not served by any registry): a node of a finite element mesh: a point.
using devDept.Geometry;

namespace devDept.Eyeshot.Fem
{

    public class Node : Point3D
    {
        public Node(double x, double y, double z)
            : base(x, y, z)
        {
        }
    }
}
