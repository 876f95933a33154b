// Stand-in for devDept.Eyeshot.Entities.Point (outside library not served by any registry): a point entity; its
// single vertex is its position.
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    public class Point : Entity
    {
        public Point() : this(new Point3D(0, 0, 0)) { }

        public Point(Point3D position) : base(entityNatureType.Linear)
        {
            Vertices = new[] { position };
            UpdateBoundingBox(null);
        }

        public Point(double x, double y, double z = 0) : this(new Point3D(x, y, z)) { }

        /// <summary>Copy constructor.</summary>
        public Point(Point another) : base(another) { }

        public Point3D Position
        {
            get => Vertices[0];
            set => Vertices[0] = value;
        }

        /// <summary>The position (a point starts and ends where it is).</summary>
        public Point3D StartPoint => Position;

        /// <summary>Whether the point lies within the tolerance of the plane.</summary>
        public bool IsInPlane(Plane plane, double tolerance) => System.Math.Abs(plane.DistanceTo(Position)) <= tolerance;

        public override object Clone() => new Point(this);
    }
}
