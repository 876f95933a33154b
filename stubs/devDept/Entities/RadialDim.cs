// Stand-in for devDept.Eyeshot.Entities.RadialDim (outside library not served by any registry): a dimension entity the
// suite meets only in drawings it reads (its vertices are the points of its lines and text box); the suite builds none.
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    public class RadialDim : Dimension
    {
        protected RadialDim(Plane plane, double height) : base(plane, height) { }

        /// <summary>Copy constructor.</summary>
        public RadialDim(RadialDim another) : base(another) { }

        public override object Clone() => new RadialDim(this);
    }
}
