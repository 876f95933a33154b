// Stand-in for devDept.Eyeshot.Entities.LinearDim (outside library not served by any registry): the distance
// between two points, drawn in a plane as two extension lines, a dimension line through a given position and a text
// box. Its vertices: 0-1 and 2-3 the extension lines, 4-5 the dimension line, 6-9 the text box.
using System;
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    public class LinearDim : Dimension
    {
        public LinearDim(Plane plane, Point3D extLine1, Point3D extLine2, Point3D dimLinePosition, double height) : base(plane, height)
        {
            ExtLine1 = extLine1;
            ExtLine2 = extLine2;
            DimLinePosition = dimLinePosition;
            Regen(0);
        }

        /// <summary>Copy constructor.</summary>
        public LinearDim(LinearDim another) : base(another)
        {
            ExtLine1 = (Point3D)another.ExtLine1.Clone();
            ExtLine2 = (Point3D)another.ExtLine2.Clone();
            DimLinePosition = (Point3D)another.DimLinePosition.Clone();
        }

        public Point3D ExtLine1 { get; set; }

        public Point3D ExtLine2 { get; set; }

        public Point3D DimLinePosition { get; set; }

        /// <summary>The measured distance.</summary>
        public double Value => ExtLine1.DistanceTo(ExtLine2);

        /// <summary>Builds the lines and the text box (text width taken as 0.6 of the height per character of the value).</summary>
        public override void Regen(double chordalErr)
        {
            Point2D a = Plane.Project(ExtLine1), b = Plane.Project(ExtLine2), p = Plane.Project(DimLinePosition);
            double dx = b.X - a.X, dy = b.Y - a.Y, length = Math.Sqrt(dx * dx + dy * dy);
            double ux = length == 0 ? 1 : dx / length, uy = length == 0 ? 0 : dy / length;
            // The dimension line is parallel to a-b at the position's offset from it.
            double offset = (p.X - a.X) * -uy + (p.Y - a.Y) * ux;
            double nx = -uy * offset, ny = ux * offset;
            Point3D d1 = Plane.PointAt(a.X + nx, a.Y + ny), d2 = Plane.PointAt(b.X + nx, b.Y + ny);
            double width = 0.6 * Height * Value.ToString("0.###").Length;
            double mx = (a.X + b.X) / 2 + nx, my = (a.Y + b.Y) / 2 + ny;
            double side = offset >= 0 ? 1 : -1;
            Func<double, double, Point3D> box = (along, up) => Plane.PointAt(mx + ux * along - uy * up * side, my + uy * along + ux * up * side);
            Vertices = new[]
            {
                (Point3D)ExtLine1.Clone(), d1, (Point3D)ExtLine2.Clone(), d2, (Point3D)d1.Clone(), (Point3D)d2.Clone(),
                box(-width / 2, 0), box(width / 2, 0), box(width / 2, Height), box(-width / 2, Height)
            };
            UpdateBoundingBox(null);
        }

        public override void Regen(RegenParams data)
        {
            Regen(0);
        }

        public override void TransformBy(Transformation xform)
        {
            ExtLine1.TransformBy(xform);
            ExtLine2.TransformBy(xform);
            DimLinePosition.TransformBy(xform);
            base.TransformBy(xform);
        }

        public override object Clone() => new LinearDim(this);
    }
}
