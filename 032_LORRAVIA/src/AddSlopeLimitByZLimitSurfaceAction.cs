/*
 * Attaches a Z-limited surface search-limit operation to a geometry node as an undoable step. Each
 * Do repeats the whole creation path. That path makes an optional construction copy of the
 * parent's clean entity, rejects volumes, registers the property, and calls the graph to build the
 * operation on the copy or on the parent. Undo removes the operation, the property and any copy,
 * so a following Do starts over with new objects.
 */
namespace LORRAVIA
{
    /// <summary>
    /// action for adding a search limit z limited surface operation
    /// </summary>
    public class AddSlopeLimitByZLimitSurfaceAction : UndoableAction
    {
        private IPropertyProject _proj;
        private CAD3DGraph _graph;
        private GeometryNode _parentSurface;
        /// <summary>
        /// Chooses whether the operation is built on a fresh construction copy or directly on
        /// _parentSurface.
        /// </summary>
        private bool _isParentTempGeometry;
        private SlopeLimitData _slopeLimitProperty;
        private SlopeLimitOperationNode _newSlopeLimitOperation;
        private PrimitiveGeomNode _newGeometry;

        /// <summary>
        /// constructor for the class
        /// </summary>
        public AddSlopeLimitByZLimitSurfaceAction(IPropertyProject p, CAD3DGraph graph, SlopeLimitData property, GeometryNode parent, bool isParentTempGeometry) : base("Add Search Limit Z Limited Surface")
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

            if (_isParentTempGeometry)
            {
                _newGeometry = _graph.addPrimitive(null, _parentSurface.CleanEntity, "Construction Geometry",
                    CAD3DGraph.CONSTRUCTION_ROLE, null, false, false, null);
            }

            // The volume check runs on the copy's entity when a copy was made. On rejection
            // nothing has been registered yet, so only the copy is removed.
            if (Geometer.IsVolume(_isParentTempGeometry ? _newGeometry.CleanEntity : _parentSurface.CleanEntity))
            {
                log = "Cannot create surface search limit from volume.";

                if (_isParentTempGeometry && _newGeometry != null)
                {
                    _graph.removeSubTreeFromGraph(_newGeometry);
                    _newGeometry = null;
                }

                Log = log;

                return false;
            }

            // The property is registered before the graph call and is removed again if the call
            // fails.
            _proj.AddPropertyData(_slopeLimitProperty);
                
            // Any message from the graph comes back through log and becomes Log at the end.
            _newSlopeLimitOperation =
                _graph.addSlopeLimitZLimitedSurface(_isParentTempGeometry ? _newGeometry : _parentSurface, 
                    _slopeLimitProperty, _isParentTempGeometry, out log);

            bool ret = (_newSlopeLimitOperation != null);
            if (ret)
            {
                // On success the parent and the copy get a false visibility override; unlike
                // AddSlopeLimitBySurfaceAction, selection is left unchanged.
                _parentSurface.IsVisibleOverride = false;
                if (_newGeometry != null)
                {
                    _newGeometry.IsVisibleOverride = false;
                }
            }
            else
            {
                // On failure the property is withdrawn, and the copy is removed from the graph and
                // its reference cleared.
                _proj.RemovePropertyData(_slopeLimitProperty);
                if (_isParentTempGeometry && _newGeometry != null)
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

            // Undo restores the parent's visibility only if the operation was removed.
            bool ret = _graph.removeSubTreeFromGraph(_newSlopeLimitOperation);

            if (ret)
            {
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

            if (_isParentTempGeometry && _newGeometry != null)
            {
                ret = _graph.removeSubTreeFromGraph(_newGeometry);

                if (!ret)
                {
                    Log = "Failed to remove property data";
                }
            }

            // Returns the copy-removal result when a copy exists, otherwise the property-removal
            // result.
            return ret;
        }
    }
}
