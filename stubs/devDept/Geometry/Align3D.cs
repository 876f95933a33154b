// Stand-in for devDept.Geometry.Align3D (outside library not served by any registry):
// the rigid transformation that carries one plane's frame (origin and axes) onto another's.
namespace devDept.Geometry
{
    public class Align3D : Transformation
    {
        /// <summary>A point with plane coordinates (u, v, w) on <paramref name="from"/> lands at (u, v, w) on <paramref name="to"/>.</summary>
        public Align3D(Plane from, Plane to)
        {
            ChangeBasis(to, from);
        }
    }
}
