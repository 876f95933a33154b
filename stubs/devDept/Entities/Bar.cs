// Stand-in for devDept.Eyeshot.Entities.Bar (outside library not served by any registry): a bar (beam) element
// between two points; its two vertices are its start and end.
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    public class Bar : Entity
    {
        public Bar(Point3D start, Point3D end) : base(entityNatureType.Linear)
        {
            Vertices = new[] { start, end };
            UpdateBoundingBox(null);
        }

        /// <summary>Copy constructor.</summary>
        public Bar(Bar another) : base(another) { }

        public Point3D StartPoint
        {
            get => Vertices[0];
            set => Vertices[0] = value;
        }

        public Point3D EndPoint
        {
            get => Vertices[1];
            set => Vertices[1] = value;
        }

        public override object Clone() => new Bar(this);
    }
}
