// Stand-in for devDept.Eyeshot.Entities.DiametricDim (outside library not served by any registry): the diameter of a
// circle, drawn like a radial dimension.
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    public class DiametricDim : RadialDim
    {
        public DiametricDim(Circle circle, Point3D point, double height) : base(circle, point, height) { }

        /// <summary>Copy constructor.</summary>
        public DiametricDim(DiametricDim another) : base(another) { }

        /// <summary>The measured value: the diameter.</summary>
        public override double Value => 2 * Radius;

        public override object Clone() => new DiametricDim(this);
    }
}
