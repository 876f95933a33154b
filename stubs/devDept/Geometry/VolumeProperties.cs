// Stand-in for devDept.Geometry.VolumeProperties (outside library not served by any registry):
// the volume and centroid enclosed by closed triangle meshes, summed over everything added.
using System.Collections.Generic;

namespace devDept.Geometry
{
    public class VolumeProperties
    {
        private double _volume;
        private double _sx, _sy, _sz;

        public VolumeProperties() { }

        public VolumeProperties(IList<Point3D> vertices, IList<IndexTriangle> triangles)
        {
            Add(vertices, triangles);
        }

        /// <summary>The volume added: positive for meshes whose triangles face outwards (counter-clockwise seen from outside).</summary>
        public double Volume => _volume;

        /// <summary>The volume-weighted centre of everything added (null while there is no volume).</summary>
        public Point3D Centroid => _volume == 0 ? null : new Point3D(_sx / _volume, _sy / _volume, _sz / _volume);

        /// <summary>Adds a closed mesh, as the signed tetrahedra its triangles make with the origin.</summary>
        public void Add(IList<Point3D> vertices, IList<IndexTriangle> triangles)
        {
            foreach (IndexTriangle t in triangles)
            {
                Point3D a = vertices[t.V1], b = vertices[t.V2], c = vertices[t.V3];
                double v = (a.X * (b.Y * c.Z - b.Z * c.Y) - a.Y * (b.X * c.Z - b.Z * c.X) + a.Z * (b.X * c.Y - b.Y * c.X)) / 6;
                _volume += v;
                _sx += v * (a.X + b.X + c.X) / 4;
                _sy += v * (a.Y + b.Y + c.Y) / 4;
                _sz += v * (a.Z + b.Z + c.Z) / 4;
            }
        }
    }
}
