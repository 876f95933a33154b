// Stand-in for devDept.Eyeshot.Entities.PlanarSurface (outside library not served by any registry): a flat surface
// entity as drawings bring it in: the rectangle [u0, u1] x [v0, v1] of a plane's coordinates.
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    public class PlanarSurface : PlanarSurf
    {
        public PlanarSurface(Plane plane, double u0, double v0, double u1, double v1) : base(plane, u0, v0, u1, v1) { }

        /// <summary>Copy constructor.</summary>
        public PlanarSurface(PlanarSurface another) : base(another) { }

        public override object Clone() => new PlanarSurface(this);
    }
}
