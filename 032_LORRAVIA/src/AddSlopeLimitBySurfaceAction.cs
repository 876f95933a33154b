/*
 * Attaches a surface search-limit operation to a geometry node as an undoable step. Unlike the
 * re-adding actions, every Do runs the full creation path: optional construction copy, volume
 * rejection, property registration and the graph call. A redo after Undo therefore builds a fresh
 * operation and a fresh copy. On success the parent is hidden and selected, and Undo removes the
 * operation, the property and the copy.
 */
namespace LORRAVIA
{
    /// <summary>
    /// action for adding a search limit surface operation
    /// </summary>
    public class AddSlopeLimitBySurfaceAction : UndoableAction
    {
        private IPropertyProject _proj;
        private CAD3DGraph _graph;
        private GeometryNode _parentSurface;
        private bool _isParentTempGeometry;
        private SlopeLimitData _slopeLimitProperty;
        private SlopeLimitOperationNode _newSlopeLimitOperation;
        /// <summary>
        /// Reset to null whenever the copy is removed during Do, so Undo only touches a copy that
        /// is still in the graph.
        /// </summary>
        private PrimitiveGeomNode _newGeometry;

        /// <summary>
        /// constructor for the class
        /// </summary>
        public AddSlopeLimitBySurfaceAction(IPropertyProject p, CAD3DGraph graph, SlopeLimitData property, GeometryNode parent, bool isParentTempGeometry) : base("Add Search Limit Surface")
        {
            _proj = p;
            _graph = graph;
            _parentSurface = parent;
            _isParentTempGeometry = isParentTempGeometry;
            _slopeLimitProperty = property;
            _newSlopeLimitOperation = null;
            _newGeometry = null;
            Affects.Add("Results", true);
        }


        /// <summary>
        /// implementation of undoable action Do method
        /// </summary>
        /// <returns></returns>
        public override bool Do()
        {
            string log = "";

            // Runs on every Do, so each redo makes another copy of the parent's clean entity.
            if (_isParentTempGeometry)
            {
                _newGeometry = _graph.addPrimitive(null, _parentSurface.CleanEntity, "Construction Geometry",
                    CAD3DGraph.CONSTRUCTION_ROLE, null, false, false, null);
            }

            // Volumes are rejected after the temporary copy was already added, so that copy is
            // removed on this path.
            if (Geometer.IsVolume(_isParentTempGeometry ? _newGeometry.CleanEntity : _parentSurface.CleanEntity))
            {
                log = "Cannot create surface search limit from volume.";

                if (_isParentTempGeometry)
                {
                    _graph.removeSubTreeFromGraph(_newGeometry);
                    _newGeometry = null;
                }

                Log = log;

                return false;
            }

            // The property is added before the graph call and is removed again if the graph call
            // returns null.
            _proj.AddPropertyData(_slopeLimitProperty);
                
            // The operation is built on the copy when there is one, and the graph's message
            // arrives through log.
            _newSlopeLimitOperation =
                _graph.addSlopeLimitSurface(_isParentTempGeometry ? _newGeometry : _parentSurface, _slopeLimitProperty, _isParentTempGeometry, out log);

            bool ret = (_newSlopeLimitOperation != null);
            if (ret)
            {
                // Success hides the parent and any copy, then marks the parent as selected; this
                // action's Undo does not clear the selection.
                _parentSurface.IsVisibleOverride = false;
                if (_newGeometry != null)
                {
                    _newGeometry.IsVisibleOverride = false;
                }
                _parentSurface.IsSelected = true;
            }
            else
            {
                // Failure takes back the property and removes the copy; _newSlopeLimitOperation
                // already holds the null returned by the failed call.
                _proj.RemovePropertyData(_slopeLimitProperty);
                if (_isParentTempGeometry)
                {
                    _graph.removeSubTreeFromGraph(_newGeometry);
                    _newGeometry = null;
                }
            }
        
            Log = log;

            return ret;
        }


        /// <summary>
        /// implementation of undoable action Undo method
        /// </summary>
        /// <returns></returns>
        public override bool Undo()
        {
            Log = "";

            // Removes the operation created by the latest Do.
            bool ret = _graph.removeSubTreeFromGraph(_newSlopeLimitOperation);

            if (ret)
            {
                _parentSurface.IsVisibleOverride = true;
            }
            else
            {
                Log = "Failed to remove " + _newSlopeLimitOperation.Name;
            }

            // Property removal runs even if removing the operation failed.
            ret = _proj.RemovePropertyData(_slopeLimitProperty);

            if (!ret)
            {
                Log = "Failed to remove property data";
            }

            if (_isParentTempGeometry && _newGeometry != null)
            {
                // When a copy exists, its removal result is what Undo returns.
                ret = _graph.removeSubTreeFromGraph(_newGeometry);

                if (!ret)
                {
                    Log = "Failed to remove property data";
                }
            }

            return ret;
        }
    }
}
