/*
 * Holds the bolt view's display toggles in the "View Options" category and raises the change
 * notifications that the bolt view listens to when it decides whether to rebuild its viewport
 * entities. Flip direction is not stored here; it is read and written straight through to the bolt
 * node's application properties. Simple rendering, mesh and node-ID flags are kept as local
 * fields.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System.ComponentModel;


namespace LORRAVIA
{
    public class BoltViewOptions : BoundaryApplicationViewOptions
    {
        public BoltViewOptions(CADProjectViewContext context, GeometryNode node) :
            base(context, node)
        {
            // False already matches the field's default, so this assignment raises no change
            // notification.
            SimpleRendering = false;
        }


        [Category("View Options")]
        [DisplayName("Flip Direction")]
        public bool FlipDirection
        {
            // Requires Node to be a BoltGeometryNode; the value lives on its BoltAppProps, so
            // anything else that reads that object sees the same flag.
            get { return ((Node as BoltGeometryNode).BoltAppProps).FlipOrientation; }
            set
            {
                // Writes and notifies only on a real change, so setting the current value raises
                // nothing.
                if (((Node as BoltGeometryNode).BoltAppProps).FlipOrientation != value)
                {
                    ((Node as BoltGeometryNode).BoltAppProps).FlipOrientation = value;
                    RaisePropertyChanged(FLIP_DIRECTION);
                }
            }
        }

        private bool _simpleRendering;

        [Category("View Options")]
        [DisplayName("Simple Rendering")]
        public bool SimpleRendering
        {
            get { return _simpleRendering; }
            set
            {
                if (_simpleRendering != value)
                {
                    var oldvalue = _simpleRendering;
                    _simpleRendering = value;
                    // Passes the old and new values along; the bolt view rebuilds when it sees the
                    // "SimpleRendering" name, and its transparency reads differently while this is
                    // on.
                    RaisePropertyChanged("SimpleRendering", oldvalue, value);
                }
            }
        }


        private bool _showMesh;
        [Category("View Options")]
        [DisplayName("Show As FEM Mesh")]
        public bool ShowMesh
        {
            get { return _showMesh; }
            set
            {
                if (value)
                {
                    _showNodeIDS = false;
                    RaisePropertyChanged("ShowMesh");
                }
                else
                {
                    if (_showMesh != value)
                    {
                        _showMesh = value;
                        RaisePropertyChanged("ShowMesh");
                    }
                }

            }
        }


        private bool _showNodeIDS;
        [Category("View Options")]
        [DisplayName("Show Mesh Node IDs")]
        public bool ShowNodeID
        {
            get { return _showNodeIDS; }
            set
            {
                if (value)
                {
                    _showNodeIDS = false;
                    RaisePropertyChanged("ShowNodeID");
                }
                else
                {
                    if (_showNodeIDS != value)
                    {
                        _showNodeIDS = value;
                        RaisePropertyChanged("ShowNodeID");
                    }
                }
            }
        }
    }
}
