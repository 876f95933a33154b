// Stand-in for devDept.Eyeshot.Entities.Picture (outside library not served by any registry): an image shown on a
// width by height rectangle of a plane (from its origin). Drawing it is a plain stand-in.
using System.Drawing;
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    public class Picture : PlanarEntity
    {
        public Picture(Plane plane, double width, double height, Bitmap image, bool lighting = false) : base(plane)
        {
            Width = width;
            Height = height;
            Image = image;
            Lighting = lighting;
            Vertices = new[] { plane.PointAt(0, 0), plane.PointAt(width, 0), plane.PointAt(width, height), plane.PointAt(0, height) };
            UpdateBoundingBox(null);
        }

        /// <summary>Copy constructor.</summary>
        public Picture(Picture another) : base(another)
        {
            Width = another.Width;
            Height = another.Height;
            Image = another.Image;
            Lighting = another.Lighting;
        }

        public double Width { get; set; }

        public double Height { get; set; }

        public Bitmap Image { get; set; }

        public bool Lighting { get; set; }

        public override object Clone() => new Picture(this);
    }
}
