// Stand-in for devDept.Eyeshot.Entities.IIsosurface (outside library not served by any registry): the entity kind
// a surface mesh is seen as when the suite reads an isosurface back: the base of Mesh here, so every mesh is one.
namespace devDept.Eyeshot.Entities
{
    public abstract class IIsosurface : Entity
    {
        protected IIsosurface(entityNatureType nature) : base(nature) { }

        /// <summary>Copy constructor.</summary>
        protected IIsosurface(IIsosurface another) : base(another) { }
    }
}
