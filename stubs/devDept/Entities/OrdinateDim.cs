// Stand-in for devDept.Eyeshot.Entities.OrdinateDim (outside library not served by any registry): a dimension entity the
// suite meets only in drawings it reads (its vertices are the points of its lines and text box); the suite builds none.
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    public class OrdinateDim : Dimension
    {
        protected OrdinateDim(Plane plane, double height) : base(plane, height) { }

        /// <summary>
        /// The X (xDimension) or Y coordinate of the defining point in the plane, written at the end of a leader drawn from
        /// the point to leaderEndPoint.
        /// </summary>
        public OrdinateDim(Plane plane, Point3D definingPoint, Point3D leaderEndPoint, bool xDimension, double height) : base(plane, height)
        {
            DefiningPoint = (Point3D)definingPoint.Clone();
            LeaderEndPoint = (Point3D)leaderEndPoint.Clone();
            XDimension = xDimension;
            Regen(0);
        }

        public Point3D DefiningPoint { get; set; }

        public Point3D LeaderEndPoint { get; set; }

        public bool XDimension { get; set; }

        /// <summary>The measured value: the coordinate of the defining point in the plane.</summary>
        public double Value => XDimension ? Plane.Project(DefiningPoint).X : Plane.Project(DefiningPoint).Y;

        /// <summary>Vertices: 0-3 the leader (its middle third a jog), 4-7 the text box at its end.</summary>
        public override void Regen(double chordalErr)
        {
            if (DefiningPoint == null || LeaderEndPoint == null)
                return;
            Point2D a = Plane.Project(DefiningPoint), b = Plane.Project(LeaderEndPoint);
            double width = 0.6 * Height * Value.ToString("0.###").Length;
            Vertices = new[]
            {
                Plane.PointAt(a.X, a.Y), Plane.PointAt(a.X + (b.X - a.X) / 3, a.Y + (b.Y - a.Y) / 3),
                Plane.PointAt(a.X + 2 * (b.X - a.X) / 3, a.Y + 2 * (b.Y - a.Y) / 3), Plane.PointAt(b.X, b.Y),
                Plane.PointAt(b.X, b.Y), Plane.PointAt(b.X + width, b.Y), Plane.PointAt(b.X + width, b.Y + Height), Plane.PointAt(b.X, b.Y + Height)
            };
            UpdateBoundingBox(null);
        }

        public override void Regen(RegenParams data)
        {
            Regen(0);
        }

        /// <summary>Copy constructor.</summary>
        public OrdinateDim(OrdinateDim another) : base(another)
        {
            DefiningPoint = (Point3D)another.DefiningPoint?.Clone();
            LeaderEndPoint = (Point3D)another.LeaderEndPoint?.Clone();
            XDimension = another.XDimension;
        }

        public override object Clone() => new OrdinateDim(this);
    }
}
