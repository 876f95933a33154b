// Stand-in for devDept.Eyeshot.Entities.Text (outside library not served by any registry): a text string placed at
// a point of a plane with a height; its vertices are the corners of its box. Drawing it is a plain stand-in.
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    public class Text : PlanarEntity
    {
        public Text(double x, double y, double z, string textString, double height) : this(new Plane(new Point3D(x, y, z), Vector3D.AxisX, Vector3D.AxisY), textString, height) { }

        public Text(Plane plane, string textString, double height) : base(plane)
        {
            TextString = textString;
            Height = height;
            Regen(0);
        }

        /// <summary>Copy constructor.</summary>
        public Text(Text another) : base(another)
        {
            TextString = another.TextString;
            Height = another.Height;
        }

        public string TextString { get; set; }

        public double Height { get; set; }

        public Point3D InsertionPoint => Plane.Origin;

        /// <summary>
        /// The text's box from the insertion point along the plane: its height, and a width taken as 0.6 of the
        /// height per character (no font is measured here).
        /// </summary>
        public override void Regen(double chordalErr)
        {
            double width = 0.6 * Height * (TextString?.Length ?? 0);
            Vertices = new[] { Plane.PointAt(0, 0), Plane.PointAt(width, 0), Plane.PointAt(width, Height), Plane.PointAt(0, Height) };
            UpdateBoundingBox(null);
        }

        public override void Regen(RegenParams data)
        {
            Regen(0);
        }

        public override object Clone() => new Text(this);
    }
}
