// Stand-in for devDept.Eyeshot.Entities.Quad (outside library not served by any registry): a four-sided face entity
// (a DXF 3DFACE with four corners): its four corners, in order, are its vertices; it is a face, not a mesh, and gives
// itself as a mesh of the two triangles that fill it.
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    public class Quad : Entity, IFace
    {
        public Quad(Point3D p0, Point3D p1, Point3D p2, Point3D p3) : base(entityNatureType.Surface)
        {
            Vertices = new[] { p0, p1, p2, p3 };
            UpdateBoundingBox(null);
        }

        /// <summary>Copy constructor.</summary>
        public Quad(Quad another) : base(another) { }

        /// <summary>The face as a mesh of its own copies of the corners, with the face's attributes.</summary>
        public Mesh[] GetPolygonMeshes()
        {
            var mesh = new Mesh(CloneVertices(Vertices), new[] { new IndexTriangle(0, 1, 2), new IndexTriangle(0, 2, 3) });
            mesh.CopyAttributes(this);
            return new[] { mesh };
        }

        public ICurve[] Section(Plane plane, double tolerance) => GetPolygonMeshes()[0].Section(plane, tolerance);

        public override object Clone() => new Quad(this);
    }
}
