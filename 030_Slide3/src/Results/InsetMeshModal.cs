using System.Collections.Generic;
using devDept.Geometry;

namespace Slide3
{
    /// <summary>
    /// The stamp mesh of a slip surface as plain data: its vertices, coloured triangles and the
    /// outline where the side walls meet the ground surface.
    /// </summary>
    public class InsetMeshModal
    {
        public List<InsetPoint3D> Verts { get; private set; }
        public List<InsetColourTriangle> Tris { get; private set; }
        public List<Point3D> InsetOutline { get; private set; }

        public InsetMeshModal(List<InsetPoint3D> verts, List<InsetColourTriangle> tris, List<Point3D> insetOutline)
        {
            Verts = verts;
            Tris = tris;
            InsetOutline = insetOutline;
        }
    }
}
