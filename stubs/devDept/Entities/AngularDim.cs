// Stand-in for devDept.Eyeshot.Entities.AngularDim (outside library not served by any registry): an angle
// dimension the suite meets only in drawings it reads: the points of its lines and text box, and the arc it is
// drawn along; the suite builds none.
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    public class AngularDim : Dimension
    {
        protected AngularDim(Plane plane, double height, Arc underlyingArc) : base(plane, height)
        {
            UnderlyingArc = underlyingArc;
        }

        /// <summary>The angle of the arc, drawn along a concentric arc through the location, with the text there.</summary>
        public AngularDim(Arc arc, Point3D location, double height) : base(arc.Plane, height)
        {
            var radius = arc.Center.DistanceTo(location);
            UnderlyingArc = new Arc(arc.Plane, arc.Center, radius > 0 ? radius : arc.Radius, arc.Domain.t0, arc.Domain.t1);
            TextLocation = (Point3D)location.Clone();
            Regen(0);
        }

        public Point3D TextLocation { get; set; }

        /// <summary>The measured value: the arc's sweep, in radians.</summary>
        public double Value => UnderlyingArc == null ? 0 : UnderlyingArc.Domain.Length;

        /// <summary>Vertices: 0-1 and 2-3 the lines from the centre to the arc ends, 4-7 the text box at the location.</summary>
        public override void Regen(double chordalErr)
        {
            if (UnderlyingArc == null || TextLocation == null)
                return;
            Point2D t = Plane.Project(TextLocation);
            double width = 0.6 * Height * (Value * 180 / System.Math.PI).ToString("0.###").Length;
            Vertices = new[]
            {
                (Point3D)UnderlyingArc.Center.Clone(), UnderlyingArc.StartPoint, (Point3D)UnderlyingArc.Center.Clone(), UnderlyingArc.EndPoint,
                Plane.PointAt(t.X, t.Y), Plane.PointAt(t.X + width, t.Y), Plane.PointAt(t.X + width, t.Y + Height), Plane.PointAt(t.X, t.Y + Height)
            };
            UpdateBoundingBox(null);
        }

        public override void Regen(RegenParams data)
        {
            Regen(0);
        }

        /// <summary>Copy constructor.</summary>
        public AngularDim(AngularDim another) : base(another)
        {
            UnderlyingArc = (Arc)another.UnderlyingArc?.Clone();
            TextLocation = (Point3D)another.TextLocation?.Clone();
        }

        /// <summary>The arc the dimension is drawn along.</summary>
        public Arc UnderlyingArc { get; set; }

        public override object Clone() => new AngularDim(this);
    }
}
