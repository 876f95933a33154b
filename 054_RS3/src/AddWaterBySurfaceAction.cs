using System.Linq;

namespace RS3
{
    /// <summary>
    /// Branch the existing groundwater model with a new branch that applies water to the newly selected parent node
    /// water currently applies to the left and right side of the surface.
    /// </summary>
    public class AddWaterBySurfaceAction : LORRAVIA.UndoableAction
    {
        private RS3Project _proj;
        private LORRAVIA.GeometryNode _parentSurface;
        private bool _isParentTempGeometry;
        private LORRAVIA.WaterSurfaceData _waterProperty;

        /// <summary>
        /// Null until the first Do succeeds; a failed first Do is retried from scratch on the next
        /// Do.
        /// </summary>
        private LORRAVIA.WaterSurfaceOperationNode _newWaterOperation;
        private LORRAVIA.PrimitiveGeomNode _newGeometry;

        /// <summary>
        /// Add water extending to the left and right of the surface
        /// </summary>
        /// <param name="p">current active project </param>
        /// <param name="water_property">water property to be applied</param>
        /// <param name="parent">geometry parent to the groundwater model</param>
        /// <param name="isParentTempGeometry">flag to indicate if the parent surface is from the construction graph</param>
        public AddWaterBySurfaceAction(RS3Project p, LORRAVIA.WaterSurfaceData water_property, LORRAVIA.GeometryNode parent, bool isParentTempGeometry) : base("Add Water By Surface")
        {
            _proj = p;
            _parentSurface = parent;
            _isParentTempGeometry = isParentTempGeometry;
            _waterProperty = water_property;

            _newWaterOperation = null;
            _newGeometry = null;

            Affects.Add("Mesh", false);
            Affects.Add("Results", false);
            Affects.Add(LORRAVIA.CAD3DProject.AFFECTS_MATERIAL_OVERLAY, true);
        }

        /// <summary>
        /// Add the water to the model, apply it over the surface.
        /// At initialization, add the water property and the material node which are new
        /// </summary>
        public override bool Do()
        {
            bool success = true;
            string log = "";

            if (_newWaterOperation == null)
            {

                // if the surface is part of the construction graph, add it in before trying to add the water.
                if (_isParentTempGeometry)
                {
                    // Temporary construction geometry is first copied into the geometry graph, so
                    // the water operation refers to a node that persists.
                    _newGeometry = _proj.GeomGraph.addPrimitive(null, _parentSurface.CleanEntity, "Construction Geometry", LORRAVIA.CAD3DGraph.CONSTRUCTION_ROLE, null, false, false);
                }

                _proj.AddPropertyData(_waterProperty);
                _newWaterOperation = _proj.RS3ModelGraph.addWaterSurface(_isParentTempGeometry ? _newGeometry : _parentSurface, _waterProperty, _isParentTempGeometry, out log);

                success = _newWaterOperation != null;
            }
            else
            {

                if (_isParentTempGeometry && _newGeometry != null)
                {
                    _proj.GeomGraph.addExistingNode(_newGeometry);
                }

                // This result is overwritten by the next step; only the log message keeps the
                // earlier failure.
                success = _proj.AddPropertyData(_waterProperty);
                if (!success)
                {
                    log = "Unable to add water property";
                }
                success = _proj.RS3ModelGraph.addExistingNode(_newWaterOperation);
                if (!success)
                {
                    log = "Unable to add mesh operation";
                }

            }

            // Let the user know their geometry is cleaner and invisible
            if (success)
            {
                // Hidden only on success, so a failed apply leaves the surface visible.
                _parentSurface.IsVisibleOverride = false;
                if (_newGeometry != null) { _newGeometry.IsVisibleOverride = false; }
            }

            Log = log;
            return success;
        }

        public override bool Undo()
        {
            Log = "";
            // Undo keeps going after a failure, and the value returned is only that of the last
            // step that ran.
            bool success = _proj.RS3ModelGraph.removeSubTreeFromGraph(_newWaterOperation);

            if (success)
            {
                // The added construction geometry is removed below rather than shown again.
                _parentSurface.IsVisibleOverride = true;
            }
            else
            {
                Log = "Failed to remove " + _newWaterOperation.Name;
            }

            success = _proj.RemovePropertyData(_waterProperty);
            if (!success)
            {
                Log = "Failed to remove property data";
            }

            if (_isParentTempGeometry && _newGeometry != null)
            {
                success = _proj.GeomGraph.removeSubTreeFromGraph(_newGeometry);
                if ( !success)
                {
                    Log = "Failed to remove property data";
                }
            }

            return success;
        }
    }
}
