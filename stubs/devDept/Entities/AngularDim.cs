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

        /// <summary>Copy constructor.</summary>
        public AngularDim(AngularDim another) : base(another)
        {
            UnderlyingArc = (Arc)another.UnderlyingArc?.Clone();
        }

        /// <summary>The arc the dimension is drawn along.</summary>
        public Arc UnderlyingArc { get; set; }

        public override object Clone() => new AngularDim(this);
    }
}
