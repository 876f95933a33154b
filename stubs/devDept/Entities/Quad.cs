// Stand-in for devDept.Eyeshot.Entities.Quad (outside library not served by any registry): a four-sided face
// entity: a mesh of its four corners (in order) and the two triangles that fill it.
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    public class Quad : Mesh
    {
        public Quad(Point3D p0, Point3D p1, Point3D p2, Point3D p3)
            : base(new[] { p0, p1, p2, p3 }, new[] { new IndexTriangle(0, 1, 2), new IndexTriangle(0, 2, 3) }) { }

        /// <summary>Copy constructor.</summary>
        public Quad(Quad another) : base(another) { }

        public override object Clone() => new Quad(this);
    }
}
