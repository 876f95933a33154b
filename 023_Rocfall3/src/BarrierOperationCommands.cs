using devDept.Eyeshot.Entities;
using System;
using System.Windows;

namespace Rocfall3
{
    /// <summary>
    /// This command represents the user action of adding a new barrier.
    /// </summary>
    public partial class AddBarrierAction : LORRAVIA.UndoableAction
    {
        /// <summary>
        /// Undoable action that adds one barrier node; it follows the same create-once,
        /// re-add-on-redo pattern as the seeder action.
        /// </summary>
        public AddBarrierAction(Rocfall3Project proj, Rocfall3ModelGraph graph, String barrierName, Entity meshEntity,
                                BarrierParameters spParams,
                               BarrierData propData, String role) : base("Add Barrier")
        {
            _createSubEntities = true;

            _graph = graph;
            _barrierName = barrierName;
            _spParams = spParams;
            _appliedProperty = propData;
            _role = role;
            NewNode = null;

            _meshEntity = meshEntity;

            graph.SetAffectsFlagsForCommonActions(this, null);
        }

        /// <summary>
        /// action to do when the user clicks OK to add a new barrier
        /// </summary>
        public override bool Do()
        {
            bool success = false;

            Log = "";

            // if this is the first time being executed, create the new barrier node and add it to the graph
            if (NewNode == null)
            {
                // A property that is not BarrierData reaches addBarrierNode as null through the
                // "as" cast.
                NewNode = _graph.addBarrierNode(_barrierName, _meshEntity, _appliedProperty as BarrierData, _spParams);

                // On failure NewNode stays null, so the next Do attempts creation again.
                if (NewNode == null)
                {
                    Log = "Failed to add " + _barrierName;
                }
                else
                {
                    success = true;
                }
            }
            // if this is a redo, and the new barrier node has already been created, just add it to the graph
            else
            {
                // Redo puts the node removed by Undo back into the graph, keeping the same
                // instance.
                success = _graph.addExistingNode(NewNode);

                if (!success)
                {
                    Log = "Failed to add " + _barrierName;
                }
            }

            // Recomputed whether or not the add succeeded.
            _graph.computeScaleFactors(raise: true);

            return success;
        }

        /// <summary>
        /// action to do when the addition of the barrier is undone
        /// </summary>
        public override bool Undo()
        {
            Log = "";

            // Removes the barrier node together with its whole subtree.
            bool success = _graph.removeSubTreeFromGraph(NewNode, null);

            if (!success)
            {
                Log = "Failed to remove " + _barrierName;
            }

            _graph.computeScaleFactors(raise: true);

            return success;
        }

    }

    /// <summary>
    /// This command represents the user action of editing a barrier.
    /// </summary>
    public partial class EditBarrierAction : LORRAVIA.UndoableAction
    {
        /// <summary>
        /// The old property and parameters come from the caller, while the old mesh is read from
        /// the node here, so the node must still be unedited when this runs.
        /// </summary>
        public EditBarrierAction(Rocfall3Project proj, Rocfall3ModelGraph graph, BarrierNode node, Entity meshEntity, BarrierData oldProperty, BarrierData newProperty,
                                 BarrierParameters newParams, BarrierParameters oldParams) : base("Edit Barrier")
        {
            _createSubEntities = true;

            _graph = graph;
            _node = node;
            _oldParams = oldParams;
            _newParams = newParams;
            _oldProperty = oldProperty;
            _newProperty = newProperty;
            _meshEntity = meshEntity;
            _oldMeshEntity = node.CleanEntity;

            graph.SetAffectsFlagsForCommonActions(this, null);
        }

        /// <summary>
        /// action to do when the user applies the edited barrier parameters
        /// </summary>
        public override bool Do()
        {
            bool success = true;

            _node.ApplyNewParameters(_newParams);
            // Unlike the seeder edit, the property is applied before the mesh is replaced; Undo
            // keeps the same order.
            _node.ApplyPropertyForAllStages(_newProperty);
            _node.setCleanEntity(_meshEntity, false, true);
            _node.updateOriginalEntityFromClean(true);

            return success;
        }

        /// <summary>
        /// action to do when the edit of the barrier is undone
        /// </summary>
        public override bool Undo()
        {
            bool success = true;

            // Reverts to the caller-supplied old values and the mesh captured at construction.
            _node.ApplyNewParameters(_oldParams);
            _node.ApplyPropertyForAllStages(_oldProperty);
            _node.setCleanEntity(_oldMeshEntity, false, true);
            _node.updateOriginalEntityFromClean(true);

            return success;
        }

    }
}
