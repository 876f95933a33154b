// Stand-in for devDept.Eyeshot.Entities.Text (outside library not served by any registry): a text string placed at
// a point of a plane with a height. Drawing it is a plain stand-in.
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
            Vertices = new[] { (Point3D)plane.Origin.Clone() };
            UpdateBoundingBox(null);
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

        public override object Clone() => new Text(this);
    }
}
