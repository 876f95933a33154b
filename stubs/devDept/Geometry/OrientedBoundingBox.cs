// Stand-in for devDept.Geometry.OrientedBoundingBox (outside library not served by any registry):
// a box at any orientation: a corner, three unit axes and the side lengths along them.
namespace devDept.Geometry
{
    public class OrientedBoundingBox
    {
        private readonly Point3D _origin;
        private readonly Vector3D[] _axes;

        /// <summary>The box with its corner at <paramref name="origin"/>, sides along xAxis, yAxis and their cross product, and the given side lengths.</summary>
        public OrientedBoundingBox(Point3D origin, Vector3D xAxis, Vector3D yAxis, double sizeX, double sizeY, double sizeZ)
        {
            var x = (Vector3D)xAxis.Clone();
            x.Normalize();
            var z = Vector3D.Cross(xAxis, yAxis);
            z.Normalize();
            var y = Vector3D.Cross(z, x);
            _origin = (Point3D)origin.Clone();
            _axes = new[] { x, y, z };
            Size = new Size3D(sizeX, sizeY, sizeZ);
            Transformation = new Transformation(_origin, x, y, z);
        }

        /// <summary>The side lengths (a Size3D).</summary>
        public Point2D Size { get; }

        /// <summary>Carries the box's frame (its corner at the origin, its sides along X, Y and Z) onto its place.</summary>
        public Transformation Transformation { get; }

        /// <summary>The corner the axes start from (a Point3D).</summary>
        public Point2D GetOrigin() => _origin;

        /// <summary>The three unit axes (a Vector3D array).</summary>
        public Vector2D[] GetAxis() => _axes;
    }
}
