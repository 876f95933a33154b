// Stand-in for devDept.Eyeshot.Fem.Element (outside library not served by any registry): a finite element: the indices of its nodes and its material.
using devDept.Graphics;

namespace devDept.Eyeshot.Fem
{

    public abstract class Element
    {
        protected Element(int[] connection, Material material)
        {
            Connection = connection;
            Material = material;
        }

        /// <summary>The indices of the element's nodes in the mesh's node list.</summary>
        public int[] Connection { get; }

        public Material Material { get; set; }
    }
}
