/*
 * Holds per-node view settings for a PFP node: line versus mesh rendering, whether mesh node IDs
 * are shown, and a pass-through to the pile flip flag stored on the node's application properties.
 * Each setter raises its change event only when the value actually changes, and PFPNodeView
 * listens to these events.
 */
namespace LORRAVIA {
    using System.ComponentModel;

    public class PFPViewOptions : BoundaryApplicationViewOptions {
        private bool _simpleRendering;
        private bool _showNodeIDS;

        public PFPViewOptions(CADProjectViewContext context, GeometryNode node) : base(context,
            node) {
            // New views start in line rendering. The event raised here fires before PFPNodeView
            // subscribes.
            SimpleRendering = true;
        }

        private PFPGeometryNode pfpnode => Node as PFPGeometryNode;

        public CADProjectViewContext CADViewContext => ProjectViewContext;


        public Project Proj => (Project)ProjectViewContext.CADProject;

        /// <summary>
        /// Reads and writes the node's own PFPAppProps, so the flag is shared with everything that
        /// reads those properties.
        /// </summary>
        public bool FlipDirection {
            get {
                return pfpnode.PFPAppProps.FlipPileOrientation;
            }
            set {
                if (pfpnode.PFPAppProps.FlipPileOrientation != value) {
                    pfpnode.PFPAppProps.FlipPileOrientation = value;
                    RaisePropertyChanged(FLIP_DIRECTION);
                }
            }
        }
        public bool SimpleRendering {
            get {
                return _simpleRendering;
            }

            set {
                if (_simpleRendering != value) {
                    bool old = _simpleRendering;
                    _simpleRendering = value;
                    // Unlike the other setters, this one passes the old and new values with the
                    // event.
                    RaisePropertyChanged(nameof(SimpleRendering), old, _simpleRendering);
                }
            }
        }

        [Category("View Options")]
        [DisplayName("Show Mesh Node IDs")]
        public virtual bool ShowNodeID {
            get {
                return _showNodeIDS;
            }

            set {
                if (_showNodeIDS != value) {
                    _showNodeIDS = value;
                    RaisePropertyChanged(nameof(ShowNodeID));
                }
            }
        }
    }
}
