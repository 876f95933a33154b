/*
 * Attaches a search-limit operation to an existing geometry node as an undoable step. When the
 * parent is temporary geometry, the first Do copies its clean entity into a construction primitive
 * and builds the operation on that copy instead. The property is registered in the project before
 * the graph call. Redo re-inserts the stored copy and operation, and Undo removes the operation,
 * the property and the copy, in that order.
 */
namespace LORRAVIA
{
    /// <summary>
    /// action for adding a search limit entity operation
    /// </summary>
    public class AddSlopeLimitByEntityAction : UndoableAction
    {
        private IPropertyProject _proj;
        private CAD3DGraph _graph;
        private GeometryNode _parentEntity;
        /// <summary>
        /// True means the operation is built on a construction copy held in _newGeometry rather
        /// than on _parentEntity itself.
        /// </summary>
        private bool _isParentTempGeometry;
        private SlopeLimitData _slopeLimitProperty;
        /// <summary>
        /// Null until the first successful Do; it chooses between the create branch and the re-add
        /// branch.
        /// </summary>
        private SlopeLimitOperationNode _newSlopeLimitOperation;
        private PrimitiveGeomNode _newGeometry;

        /// <summary>
        /// constructor for the class
        /// </summary>
        public AddSlopeLimitByEntityAction(IPropertyProject p, CAD3DGraph graph,  SlopeLimitData property, GeometryNode parent, bool isParentTempGeometry) : base("Add Search Limit Entity")
        {
            _proj = p;
            _graph = graph;
            _parentEntity = parent;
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
            bool ret = true;

            string log = "";

            if (_newSlopeLimitOperation == null)
            {
                if (_isParentTempGeometry)
                {
                    // The copy takes the parent's clean entity and the construction role.
                    _newGeometry = _graph.addPrimitive(null, _parentEntity.CleanEntity, "Construction Geometry",
                        CAD3DGraph.CONSTRUCTION_ROLE, null, false, false, null);
                }
        
                _proj.AddPropertyData(_slopeLimitProperty);
                
                // The graph reports its own message through log, which becomes this action's Log.
                _newSlopeLimitOperation =
                    _graph.addSlopeLimitEntity(_isParentTempGeometry ? _newGeometry : _parentEntity, _slopeLimitProperty, _isParentTempGeometry, out log);

                ret = (_newSlopeLimitOperation != null);

                // A failed graph call takes back the property and the construction copy.
                if (!ret)
                {
                    _proj.RemovePropertyData(_slopeLimitProperty);
                    if (_isParentTempGeometry && _newGeometry != null)
                    {
                        _graph.removeSubTreeFromGraph(_newGeometry);
                    }
                }
            }
            else
            {
                // The copy is restored before the operation that was built on it.
                if (_isParentTempGeometry && _newGeometry != null)
                {
                    _graph.addExistingNode(_newGeometry);
                }
                    
                ret = _proj.AddPropertyData(_slopeLimitProperty);

                if (!ret)
                {
                    log = "Unable to add search limit property";
                }

                // ret is overwritten here, so a failed property add still returns true if the
                // operation is re-added; only its log message remains.
                ret = _graph.addExistingNode(_newSlopeLimitOperation);

                if (!ret)
                {
                    log = "Unable to add search limit operation";
                }
            }

            // On success, the parent and any construction copy have their visibility override set
            // to false.
            if (ret)
            {
                _parentEntity.IsVisibleOverride = false;

                if (_newGeometry != null)
                {
                    _newGeometry.IsVisibleOverride = false;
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

            bool ret = _graph.removeSubTreeFromGraph(_newSlopeLimitOperation);

            if (ret)
            {
                // Parent visibility is restored only when the operation was actually removed.
                _parentEntity.IsVisibleOverride = true;
            }
            else
            {
                Log = "Failed to remove " + _newSlopeLimitOperation.Name;
            }

            ret = _proj.RemovePropertyData(_slopeLimitProperty);

            if (!ret)
            {
                Log = "Failed to remove property data";
            }

            if (_isParentTempGeometry && _newGeometry != null)
            {
                ret = _graph.removeSubTreeFromGraph(_newGeometry);

                if (!ret)
                {
                    Log = "Failed to remove property data";
                }
            }

            // Log and the returned value reflect the last step that ran: copy removal when there
            // is a copy, otherwise property removal.
            return ret;
        }
    }
}
