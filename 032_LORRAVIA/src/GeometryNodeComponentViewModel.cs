using devDept.Eyeshot.Entities;

namespace LORRAVIA
{
    /// <summary>
    /// A GeometryComponentViewModel belonging to a GeometryNodeView
    /// </summary>
    public class GeometryNodeComponentViewModel : GeometryComponentViewModel, IGeometryNodeViewModel, IGeometryNodeWrapper
    {
        /// <summary>
        /// Constructs this instance of an IGeometryNodeViewModel
        /// </summary>
        /// <param name="uid">The UID of this component view model.</param>
        /// <param name="name">The string name to display for this ViewModel.</param>
        /// <param name="entity">The entity that is being visualized</param>
        /// <param name="geometryNodeView"></param>
        public GeometryNodeComponentViewModel(string uid, string name, Entity entity, GeometryNodeView geometryNodeView) 
            : base(uid, name, entity, geometryNodeView)
        {

        }

        /// <summary>
        /// The view-independent node being visualized
        /// </summary>
        public override GeometryNode ViewIndependentNode { get { return GeometryNodeView.GeometryNode; } }

        #region IGeometryNodeViewModel

        /// <summary>
        /// The geometry node that this object visualizes
        /// </summary>
        public GeometryNode GeometryNode { get { return GeometryNodeView.GeometryNode; } }

        /// <summary>
        /// The geometry node view that this object belongs to
        /// </summary>
        public GeometryNodeView GeometryNodeView { get { return GeometryViewModel as GeometryNodeView; } }

        #endregion IGeometryNodeViewModel
    }
}
