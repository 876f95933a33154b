// Stand-in for devDept.Eyeshot.Fem.Tetra10 (outside library not served by any registry): a quadratic tetrahedral element: four corner nodes and six mid-edge nodes.
using devDept.Graphics;

namespace devDept.Eyeshot.Fem
{

    public class Tetra10 : Element
    {
        public Tetra10(int n1, int n2, int n3, int n4, int n5, int n6, int n7, int n8, int n9, int n10, Material material)
            : base(new[] { n1, n2, n3, n4, n5, n6, n7, n8, n9, n10 }, material)
        {
        }
    }
}
