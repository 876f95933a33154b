using System.Linq;

using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Graphics;
using devDept.Geometry;

using LORRAVIA;
using AlphaFS = Alphaleonis.Win32.Filesystem;

namespace RS3
{
    /// <summary>
    /// ND Add SSR Exclude Geometry
    /// </summary>
    public partial class AddSSRExcludeGeomAction : UndoableAction
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="graph">RS3 model graph</param>
        /// <param name="appliedProperty">Property applied to the new node</param>
        /// <param name="ssrExcludeName">Name of the new node</param>
        /// <param name="origEntity">Original Geometry from which to generate exclude</param>
        /// <param name="cleanEntity">Input Cad Entity from which to generate exclude geometry</param>
        /// <param name="role">Role of the exclude geometry</param>
        /// <param name="Params">Primitive parameters if any</param>
        public AddSSRExcludeGeomAction(RS3ModelGraph graph, PropertyData appliedProperty, 
            string ssrExcludeName, Entity origEntity, Entity cleanEntity, string role, 
            PrimitiveParameters Params = null)
            : base("Add " + ssrExcludeName)
        {
            this._graph = graph;
            this._appliedProperty = appliedProperty;
            this._ssrExcludeName = ssrExcludeName;
            this._originalEntity = origEntity;
            this._cleanEntity = cleanEntity;
            this._role = role;
            this._params = Params;
            // Stored on the node only after a successful add, so a redo re-attaches the same node
            // and keeps these parameters.
            NewNode = null;
            Affects.Add("Mesh", false);
            Affects.Add("Results", true);
        }

        /// <summary>
        /// Perform action
        /// </summary>
        /// <returns>True if success</returns>
        public override bool Do()
        {
            bool success = false;

            Log = "";

            // The first Do builds the node. Each redo after an Undo re-adds that same node, so
            // references to it stay valid across undo and redo.
            if (NewNode == null)
            {
                // The node can be built from either entity alone. It fails only when both are
                // null.
                if (this._originalEntity == null && this._cleanEntity == null)
                {
                    Log = "Could not create " + _ssrExcludeName;
                }
                else
                {
                    NewNode = _graph.addExcludeSSR(this._originalEntity, this._cleanEntity, this._ssrExcludeName, this._role, this._appliedProperty, false);

                    if (NewNode == null)
                    {
                        Log = "Failed to add " + _ssrExcludeName;
                    }
                    else
                    {
                        NewNode.Params = _params;
                        success = true;
                    }
                }
            }
            else
            {
                success = _graph.addExistingNode(NewNode);

                if (!success)
                {
                    Log = "Failed to add " + _ssrExcludeName;
                }
            }

            // Scale factors are recomputed after success or failure, so the graph extents always
            // match its current contents.
            _graph.computeScaleFactors(true);
            return success;
        }

        /// <summary>
        /// Undo action
        /// </summary>
        /// <returns>True for success</returns>
        public override bool Undo()
        {
            Log = "";
            // If Do never created a node, NewNode is still null here, and the removal result
            // decides what is logged.
            bool success = _graph.removeSubTreeFromGraph(NewNode);

            if (!success)
            {
                Log = "Failed to remove " + _ssrExcludeName;
            }

            _graph.computeScaleFactors(true);
            return success;
        }
    }

    /// <summary>
    /// ND Edit SSR Exclude Geometry
    /// </summary>
    public partial class EditSSRExcludeGeomAction : UndoableAction
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="graph">RS3 model graph</param>
        /// <param name="node">the node to edit</param>
        /// <param name="newCleanEntity">New Cad Geometry</param>
        /// <param name="oldCleanEntity">Old Cad Geometry</param>
        /// <param name="Params">Primitive parameters if any</param>
        public EditSSRExcludeGeomAction(RS3ModelGraph graph, SSRExcludeGeomNode node, Entity newCleanEntity, Entity oldCleanEntity, PrimitiveParameters Params = null)
            : base("Edit " + node.Name)
        {
            this._graph = graph;
            this._node = node;
            this._newCleanEntity = newCleanEntity;
            this._oldCleanEntity = oldCleanEntity;
            this._params = Params;
            Affects.Add("Mesh", false);
            Affects.Add("Results", true);
        }

        /// <summary>
        /// Perform action
        /// </summary>
        /// <returns>True if success</returns>
        public override bool Do()
        {
            Log = "";
            // The null check runs before the node is touched, so a failed Do leaves the geometry
            // and the parameters unchanged.
            if (this._newCleanEntity == null)
            {
                Log = "Could not create edited SSR Exclude Geometry.";
                return false;
            }

            if (this._node != null)
            {
                // The clean entity is set first because the original entity is rebuilt from it on
                // the next line.
                _node.setCleanEntity(this._newCleanEntity);
                this._node.updateOriginalEntityFromClean();
                _graph.computeScaleFactors(true);

                // Swap the node's parameters with the stored ones. After Do, the stored field
                // holds the old parameters, which Undo then swaps back. Do and Undo must therefore
                // strictly alternate, or the two parameter sets trade places wrongly.
                PrimitiveParameters p = this._node.Params;
                this._node.Params = this._params;
                this._params = p;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Undo action
        /// </summary>
        /// <returns>True for success</returns>
        public override bool Undo()
        {
            Log = "";
            if (this._node != null)
            {
                _node.setCleanEntity(this._oldCleanEntity);
                this._node.updateOriginalEntityFromClean();
                _graph.computeScaleFactors(true);

                // Mirror of the swap in Do, which puts the pre-edit parameters back onto the node.
                PrimitiveParameters p = this._node.Params;
                this._node.Params = this._params;
                this._params = p;
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// ND Edit PW Interpolation Surface
    /// </summary>
    public partial class EditPWPInterpolationSurfaceAction : UndoableAction
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public EditPWPInterpolationSurfaceAction(RS3Project p, PWPInterpolationSurfaceGeometryNode waterGN, PWPInterpolationSurfaceData oldWater, 
                                                 PWPInterpolationSurfaceData newWater)
            : base("Edit PWP Interpolation Surface")
        {
            _proj = p;
            _waterNode = waterGN;
            // The old surface data is copied, so later edits to the caller's object cannot change
            // what Undo restores. The new data is kept by reference.
            _oldWaterProperty = new PWPInterpolationSurfaceData(oldWater);
            _oldWaterProperty.copyFrom(oldWater);
            _newWaterProperty = newWater;

            Affects.Add("Mesh", false);
            Affects.Add("Results", false);
        }

        /// <summary>
        /// Do action
        /// </summary>
        public override bool Do()
        {
            // The same data is applied to every stage, so Undo also restores a single uniform
            // value rather than any per-stage values held before the edit.
            _waterNode.ApplyPropertyForAllStages(_newWaterProperty);

            //To update glyph
            _proj.UpdatePropertyData(_newWaterProperty);
            return true;
        }

        /// <summary>
        /// Undo action
        /// </summary>
        public override bool Undo()
        {
            _waterNode.ApplyPropertyForAllStages(_oldWaterProperty);

            //To update glyph
            _proj.UpdatePropertyData(_oldWaterProperty);
            return true;
        }
    }
}
