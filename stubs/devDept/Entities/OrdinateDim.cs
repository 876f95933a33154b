// Stand-in for devDept.Eyeshot.Entities.OrdinateDim (outside library not served by any registry): a dimension entity the
// suite meets only in drawings it reads (its vertices are the points of its lines and text box); the suite builds none.
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    public class OrdinateDim : Dimension
    {
        protected OrdinateDim(Plane plane, double height) : base(plane, height) { }

        /// <summary>Copy constructor.</summary>
        public OrdinateDim(OrdinateDim another) : base(another) { }

        public override object Clone() => new OrdinateDim(this);
    }
}
