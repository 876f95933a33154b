// Stand-in for devDept.Eyeshot.BoundingBox (outside library not served by any registry): an axis-aligned box given by its lower and upper corners, as plain state.
using devDept.Geometry;

namespace devDept.Eyeshot
{

    public class BoundingBox
    {
        public Point3D Min { get; set; }

        public Point3D Max { get; set; }
    }
}
