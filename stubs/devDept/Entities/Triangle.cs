// Stand-in for devDept.Eyeshot.Entities.Triangle (outside library not served by any registry): a triangular face
// entity: a mesh of its three corners and one triangle.
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    public class Triangle : Mesh
    {
        public Triangle(Point3D p0, Point3D p1, Point3D p2)
            : base(new[] { p0, p1, p2 }, new[] { new IndexTriangle(0, 1, 2) }) { }

        /// <summary>Copy constructor.</summary>
        public Triangle(Triangle another) : base(another) { }

        /// <summary>The centroid of the triangle through the three points.</summary>
        public static Point3D Centroid(Point3D p0, Point3D p1, Point3D p2) => new Point3D((p0.X + p1.X + p2.X) / 3, (p0.Y + p1.Y + p2.Y) / 3, (p0.Z + p1.Z + p2.Z) / 3);

        /// <summary>The area of the triangle through the three points.</summary>
        public static double Area(Point3D p0, Point3D p1, Point3D p2) => TriangleNormal(p0, p1, p2, false).Length / 2;

        public override object Clone() => new Triangle(this);
    }
}
