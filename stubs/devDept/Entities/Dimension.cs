// Stand-in for devDept.Eyeshot.Entities.Dimension (outside library not served by any registry): the base of the
// dimension entities: a measurement drawn in a plane with a text height; its vertices are the points of its lines
// and text box.
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    public abstract class Dimension : PlanarEntity
    {
        protected Dimension(Plane plane, double height) : base(plane)
        {
            Height = height;
        }

        /// <summary>Copy constructor.</summary>
        protected Dimension(Dimension another) : base(another)
        {
            Height = another.Height;
        }

        /// <summary>The height of the dimension's text.</summary>
        public double Height { get; set; }
    }
}
