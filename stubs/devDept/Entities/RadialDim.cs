// Stand-in for devDept.Eyeshot.Entities.RadialDim (outside library not served by any registry): a dimension entity the
// suite meets only in drawings it reads (its vertices are the points of its lines and text box); the suite builds none.
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    public class RadialDim : Dimension
    {
        protected RadialDim(Plane plane, double height) : base(plane, height) { }

        /// <summary>The radius of the circle (or arc), drawn from its centre towards the point, with the text at the point.</summary>
        public RadialDim(Circle circle, Point3D point, double height) : base(circle.Plane, height)
        {
            Center = (Point3D)circle.Center.Clone();
            Radius = circle.Radius;
            TextLocation = (Point3D)point.Clone();
            Regen(0);
        }

        public Point3D Center { get; set; }

        public double Radius { get; set; }

        public Point3D TextLocation { get; set; }

        /// <summary>The measured value: the radius.</summary>
        public virtual double Value => Radius;

        /// <summary>Vertices: 0-5 the line from the centre to the text (1-4 on it), 6-9 the text box (0.6 of the height per character).</summary>
        public override void Regen(double chordalErr)
        {
            if (Center == null || TextLocation == null)
                return;
            Point2D c = Plane.Project(Center), t = Plane.Project(TextLocation);
            double width = 0.6 * Height * Value.ToString("0.###").Length + 0.6 * Height;
            var line = new Point3D[6];
            for (int i = 0; i < 6; i++)
                line[i] = Plane.PointAt(c.X + (t.X - c.X) * i / 5.0, c.Y + (t.Y - c.Y) * i / 5.0);
            Vertices = new[]
            {
                line[0], line[1], line[2], line[3], line[4], line[5],
                Plane.PointAt(t.X, t.Y), Plane.PointAt(t.X + width, t.Y), Plane.PointAt(t.X + width, t.Y + Height), Plane.PointAt(t.X, t.Y + Height)
            };
            UpdateBoundingBox(null);
        }

        public override void Regen(RegenParams data)
        {
            Regen(0);
        }

        /// <summary>Copy constructor.</summary>
        public RadialDim(RadialDim another) : base(another)
        {
            Center = (Point3D)another.Center?.Clone();
            Radius = another.Radius;
            TextLocation = (Point3D)another.TextLocation?.Clone();
        }

        public override object Clone() => new RadialDim(this);
    }
}
