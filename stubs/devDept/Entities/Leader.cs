// Stand-in for devDept.Eyeshot.Entities.Leader (outside library not served by any registry): a leader line (a
// polyline ending in an arrow at its first vertex) in a plane.
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    public class Leader : PlanarEntity
    {
        public Leader(Plane plane, IList<Point3D> vertices) : base(plane)
        {
            Vertices = vertices.ToArray();
            UpdateBoundingBox(null);
        }

        /// <summary>Copy constructor.</summary>
        public Leader(Leader another) : base(another) { }

        public override object Clone() => new Leader(this);
    }
}
