// Stand-in for devDept.Eyeshot.Labels.ImageOnly (outside library not served by any registry): an image label as plain state; it is never drawn.
using System.Drawing;
using devDept.Geometry;

namespace devDept.Eyeshot.Labels
{

    public class ImageOnly : Label
    {
        public ImageOnly(Point3D anchorPoint, Bitmap image)
            : base(anchorPoint)
        {
            Image = image;
        }

        public ImageOnly(ImageOnly another)
            : base(another)
        {
            Image = another.Image;
        }

        public Bitmap Image { get; set; }

        public override object Clone()
        {
            return new ImageOnly(this);
        }
    }
}
