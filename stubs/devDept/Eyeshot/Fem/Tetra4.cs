// Stand-in for devDept.Eyeshot.Fem.Tetra4 (outside library not served by any registry): a linear tetrahedral element: four corner nodes.
using devDept.Graphics;

namespace devDept.Eyeshot.Fem
{

    public class Tetra4 : Element
    {
        public Tetra4(int n1, int n2, int n3, int n4, Material material)
            : base(new[] { n1, n2, n3, n4 }, material)
        {
        }
    }
}
