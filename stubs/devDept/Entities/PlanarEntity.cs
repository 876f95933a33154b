// Stand-in for devDept.Eyeshot.Entities.PlanarEntity (outside library not served by any registry): the base of the
// entities that lie in a plane (regions, texts, pictures, dimensions).
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    public abstract class PlanarEntity : Entity
    {
        protected PlanarEntity(Plane plane) : base(entityNatureType.Surface)
        {
            Plane = plane;
        }

        /// <summary>Copy constructor.</summary>
        protected PlanarEntity(PlanarEntity another) : base(another)
        {
            Plane = (Plane)another.Plane?.Clone();
        }

        public Plane Plane { get; set; }

        public override void TransformBy(Transformation xform)
        {
            Plane?.TransformBy(xform);
            base.TransformBy(xform);
        }
    }
}
