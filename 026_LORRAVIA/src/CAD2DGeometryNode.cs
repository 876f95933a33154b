/*
 * A CAD node with a serialized selectable flag, a callback that ForceVisualizationUpdate raises
 * for redraws, and a property tree that by default exposes only Name.
 */
namespace LORRAVIA
{
    public class CAD2DGeometryNode : CADNode, ICopyAssignable, IRFCProperty
    {
        /// <summary>
        /// Public delegate field; ForceVisualizationUpdate invokes it and does nothing when it is
        /// null.
        /// </summary>
        public RFCGenericEventHandler NodeGeometryChanged;

        [RFCJson.SerializableAttribute]
        private bool _isSelectable = true;
        public bool IsSelectable
        {
            get { return _isSelectable; }
            set
            {
                // PropertyChanged is raised only on a real change.
                if(_isSelectable!=value)
                {
                    _isSelectable = value;
                    this.RaisePropertyChanged(nameof(IsSelectable));
                }
            }
        }

        protected CAD2DGeometryNode()
        {}
        public CAD2DGeometryNode(string name, IStagedProject stagedProject) : base(name, stagedProject)
        {}
        public CAD2DGeometryNode(string uid, string name, IStagedProject stagedProject) : base(uid, name, stagedProject)
        {}

        /// <summary>
        /// from must be a CAD2DGeometryNode or subclass, or the cast throws InvalidCastException.
        /// The field is copied directly, so no PropertyChanged is raised.
        /// </summary>
        public override void CopyAssign(object from)
        {
            base.CopyAssign(from);
            CAD2DGeometryNode CADfrom = (CAD2DGeometryNode)from;
            _isSelectable = CADfrom._isSelectable;
        }

        public void ForceVisualizationUpdate()
        {
            NodeGeometryChanged?.Invoke();
        }

        /// <summary>
        /// Subclasses override this to add more properties to the tree.
        /// </summary>
        public virtual RFCPropertyTree buildTree(IStagedProject proj)
        {
            RFCPropertyTree tree = new RFCPropertyTree(this);
            tree.AddNodeToRoot("Name", eRFCPropertyTreeFilters.NONE);
            return tree;
        }
    }
}
