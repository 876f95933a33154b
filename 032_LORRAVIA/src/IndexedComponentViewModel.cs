using devDept.Eyeshot.Entities;

namespace LORRAVIA
{
    /// <summary>
    /// Stores data relevant to an indexed component of Geometry
    /// Contains a Geometry node to provide context for all of the tools
    /// </summary>
    public abstract class IndexedComponentViewModel : GeometryNodeComponentViewModel
    {
        /// <summary>
        /// index of this component
        /// </summary>
        public abstract int ComponentIndex { get; }

        /// <summary>
        /// All context is passed to the geometry node base unchanged; this class adds only the
        /// index.
        /// </summary>
        public IndexedComponentViewModel(string uid, string name, Entity entity, GeometryNodeView geometryNodeView)
            : base(uid, name, entity, geometryNodeView)
        {

        }
    }
}
