/*
 * Attaches a non-projection surface search-limit operation to a geometry node as an undoable step,
 * and refuses volumes. On the first Do it optionally makes a construction copy of the parent's
 * clean entity and rejects the input if that entity is a volume. It then registers the property
 * and asks the graph to build the operation on the copy or on the parent. Once the operation is
 * built, later Do calls re-insert the stored copy and operation, and Undo removes the operation,
 * the property and then the copy.
 */
namespace LORRAVIA
{
    /// <summary>
    /// action for adding a search limit non projection surface operation
    /// </summary>
    public class AddSlopeLimitByNonProjectionSurfaceAction : UndoableAction
    {
        private IPropertyProject _proj;
        private CAD3DGraph _graph;
        private GeometryNode _parentSurface;
        /// <summary>
        /// When true, the operation hangs off a construction copy held in _newGeometry instead of
        /// _parentSurface.
        /// </summary>
        private bool _isParentTempGeometry;
        private SlopeLimitData _slopeLimitProperty;
        /// <summary>
        /// Stays null until creation succeeds, so a rejected or failed Do is retried from scratch
        /// the next time.
        /// </summary>
        private SlopeLimitOperationNode _newSlopeLimitOperation;
        private PrimitiveGeomNode _newGeometry;

        /// <summary>
        /// constructor for the class
        /// </summary>
        public AddSlopeLimitByNonProjectionSurfaceAction(IPropertyProject p, CAD3DGraph graph, SlopeLimitData property, GeometryNode parent, bool isParentTempGeometry) : base("Add Search Limit Non Projection Surface")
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
            bool ret = true;

            string log = "";

            if (_newSlopeLimitOperation == null)
            {
                if (_isParentTempGeometry)
                {
                    _newGeometry = _graph.addPrimitive(null, _parentSurface.CleanEntity, "Construction Geometry",
                        CAD3DGraph.CONSTRUCTION_ROLE, null, false, false, null);
                }

                // The volume test reads the copy's entity when one was made. It runs before the
                // property is registered, so a rejection only has the copy to remove.
                if (Geometer.IsVolume(_isParentTempGeometry ? _newGeometry.CleanEntity : _parentSurface.CleanEntity))
                {
                    log = "Cannot create surface search limit from volume.";

                    if (_isParentTempGeometry && _newGeometry != null)
                    {
                        _graph.removeSubTreeFromGraph(_newGeometry);
                    }

                    Log = log;

                    // Returns early, skipping the visibility changes at the end.
                    return false;
                }

                _proj.AddPropertyData(_slopeLimitProperty);
                
                _newSlopeLimitOperation =
                    _graph.addSlopeLimitNonProjectionSurface(_isParentTempGeometry ? _newGeometry : _parentSurface, 
                        _slopeLimitProperty, _isParentTempGeometry, out log);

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
                // Redo skips the volume test and only restores what the first Do built, putting
                // the copy back first.
                if (_isParentTempGeometry && _newGeometry != null)
                {
                    _graph.addExistingNode(_newGeometry);
                }
                    
                ret = _proj.AddPropertyData(_slopeLimitProperty);

                if (!ret)
                {
                    log = "Unable to add search limit property";
                }

                // This result replaces the property result, so Do's return value tracks only the
                // operation re-add.
                ret = _graph.addExistingNode(_newSlopeLimitOperation);

                if (!ret)
                {
                    log = "Unable to add search limit operation";
                }
            }

            // On success, both the parent and any construction copy get a false visibility
            // override.
            if (ret)
            {
                _parentSurface.IsVisibleOverride = false;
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
                // Visibility comes back only if the removal succeeded.
                _parentSurface.IsVisibleOverride = true;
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

            // The copy is removed last, and when present its result becomes Undo's return value.
            if (_isParentTempGeometry && _newGeometry != null)
            {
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
