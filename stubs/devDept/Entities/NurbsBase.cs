// Stand-in for devDept.Eyeshot.Entities.NurbsBase (outside library not served by any registry): the common base of
// the NURBS entities (curves and surfaces).
namespace devDept.Eyeshot.Entities
{
    public abstract class NurbsBase : Entity
    {
        protected NurbsBase(entityNatureType nature) : base(nature) { }

        /// <summary>Copy constructor.</summary>
        protected NurbsBase(NurbsBase another) : base(another) { }
    }
}
