// Stand-in for devDept.Eyeshot.Entities.Triangle (outside library not served by any registry): a triangular face
// entity (a DXF 3DFACE with three corners): its three corners are its vertices; it is a face, not a mesh, and gives
// itself as a one-triangle mesh.
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    public class Triangle : Entity, IFace
    {
        public Triangle(Point3D p0, Point3D p1, Point3D p2) : base(entityNatureType.Surface)
        {
            Vertices = new[] { p0, p1, p2 };
            UpdateBoundingBox(null);
        }

        /// <summary>Copy constructor.</summary>
        public Triangle(Triangle another) : base(another) { }

        /// <summary>The centroid of the triangle through the three points.</summary>
        public static Point3D Centroid(Point3D p0, Point3D p1, Point3D p2) => new Point3D((p0.X + p1.X + p2.X) / 3, (p0.Y + p1.Y + p2.Y) / 3, (p0.Z + p1.Z + p2.Z) / 3);

        /// <summary>The area of the triangle through the three points.</summary>
        public static double Area(Point3D p0, Point3D p1, Point3D p2) => Mesh.TriangleNormal(p0, p1, p2, false).Length / 2;

        /// <summary>The face as a mesh of its own copies of the corners, with the face's attributes.</summary>
        public Mesh[] GetPolygonMeshes()
        {
            var mesh = new Mesh(CloneVertices(Vertices), new[] { new IndexTriangle(0, 1, 2) });
            mesh.CopyAttributes(this);
            return new[] { mesh };
        }

        public ICurve[] Section(Plane plane, double tolerance) => GetPolygonMeshes()[0].Section(plane, tolerance);

        public override object Clone() => new Triangle(this);
    }
}
