using devDept.Geometry;

namespace Slide3
{
    /// <summary>
    /// A vertex of the inset (stamp) mesh of a slip surface. Z is the displayed elevation; AltZ is
    /// the elevation used for the cutting mesh (bottom lowered, sides and top raised), so the cut
    /// volume closes slightly beyond the surface.
    /// </summary>
    public class InsetPoint3D : Point3D
    {
        public double AltZ;

        public InsetPoint3D(double x, double y, double z, double altZ) : base(x, y, z)
        {
            AltZ = altZ;
        }
    }
}
