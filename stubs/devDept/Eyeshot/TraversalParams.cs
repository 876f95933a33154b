// Stand-in for devDept.Eyeshot.TraversalParams (outside library not served by any registry): the arguments of an entity's bounding box traversal: the transformation to apply on the way.
using devDept.Geometry;
using devDept.Graphics;

namespace devDept.Eyeshot
{

    public class TraversalParams
    {
        public TraversalParams()
    {
    }

    public TraversalParams(Transformation transformation)
        {
            Transformation = transformation;
        }

        public Transformation Transformation { get; set; }

        public RenderContextBase RenderContext { get; set; }
    }
}
