using devDept.Eyeshot.Entities;
using System;
using System.Collections.Generic;

namespace Rocfall3
{
    /// <summary>
    /// This command represents the user action of adding a new seeder.
    /// </summary>
    public partial class AddSeederAction : LORRAVIA.UndoableAction
    {
        /// <summary>
        /// Undoable action that adds one seeder node; the node is created on the first Do and
        /// reused on every redo, so undo and redo always act on the same node instance.
        /// </summary>
        public AddSeederAction(Rocfall3Project proj, Rocfall3ModelGraph graph, String seederName, SeederParameters spParams,
                               SeederData propData, Entity meshEntity, String role, List<LORRAVIA.PropertyData> otherProps) : base("Add Seeder")
        {
            _createSubEntities = true;
            
            _graph = graph;
            _seederName = seederName;
            _spParams = spParams;
            _appliedProperty = propData;
            _role = role;
            NewNode = null;
            _otherProps = otherProps;
            _meshEntity = meshEntity;

            graph.SetAffectsFlagsForCommonActions(this, null);
        }

        /// <summary>
        /// action to do when the user adds a new seeder after configuring all parameters
        /// </summary>
        public override bool Do()
        {
            bool success = false;

            Log = "";

            // if this is the first time being executed, create the new seeder node and add it to the graph
            if (NewNode == null)
            {
                // The property is passed with an "as" cast, so a null SeederData reaches
                // addSeederNode when the stored property is of another type.
                NewNode = _graph.addSeederNode(_seederName, _meshEntity, _appliedProperty as SeederData, _spParams);

                // NewNode stays null on failure, so a later Do tries creating the node again
                // rather than re-adding a missing node.
                if (NewNode == null)
                {
                    Log = "Failed to add " + _seederName;
                }
                else
                {
                    success = true;
                }
            }
            // if this is a redo, and the new seeder node has already been created, just add it to the graph
            else
            {
                // Redo re-inserts the node removed by Undo instead of building a new one, keeping
                // any references to NewNode valid.
                success = _graph.addExistingNode(NewNode);

                if (!success)
                {
                    Log = "Failed to add " + _seederName;
                }
            }

            // Scale factors are recomputed on success and failure alike, because the
            // node set may have changed.
            _graph.computeScaleFactors(raise: true);

            return success;
        }

        /// <summary>
        /// action to do when the addition of the seeder is undone
        /// </summary>
        public override bool Undo()
        {
            Log = "";

            // Removes the whole subtree rooted at the seeder node, not only the node itself.
            bool success = _graph.removeSubTreeFromGraph(NewNode, null);

            if (!success)
            {
                Log = "Failed to remove " + _seederName;
            }

            _graph.computeScaleFactors(raise: true);

            return success;
        }

    }


    /// <summary>
    /// This command represents the user action of editing a seeder.
    /// </summary>
    public partial class EditSeederAction : LORRAVIA.UndoableAction
    {
        /// <summary>
        /// The old mesh entity and seeder property are captured from the node at construction, so
        /// the action must be built before the node is changed.
        /// </summary>
        public EditSeederAction(Rocfall3Project proj, Rocfall3ModelGraph graph, SeederNode node, Entity meshEntity, SeederParameters newParams,
                                SeederParameters oldParams, SeederData newSelectedData) : base("Edit Seeder")
        {
            _createSubEntities = true;

            _graph = graph;

            _node = node;
            _oldParams = oldParams;
            _newParams = newParams;
            _meshEntity = meshEntity;
            _oldMeshEntity = node.CleanEntity;

            _oldData = node.SeederProperty;
            _newData = newSelectedData;

            graph.SetAffectsFlagsForCommonActions(this, null);
        }

        /// <summary>
        /// action to do when the user applies the edited seeder parameters
        /// </summary>
        public override bool Do()
        {
            bool success = true;

            // Parameters are applied before the mesh, then the original entity is rebuilt from the
            // clean one, and the property goes last; Undo repeats this order with the old values.
            _node.ApplyNewParameters(_newParams);
            _node.setCleanEntity(_meshEntity, false, true);
            _node.updateOriginalEntityFromClean(true);
            _node.ApplyPropertyForAllStages(_newData);

            return success;
        }

        /// <summary>
        /// action to do when the edit of the seeder is undone
        /// </summary>
        public override bool Undo()
        {
            bool success = true;

            // Restores the state captured when the action was built, in the same order as Do.
            _node.ApplyNewParameters(_oldParams);
            _node.setCleanEntity(_oldMeshEntity, false, true);
            _node.updateOriginalEntityFromClean(true);
            _node.ApplyPropertyForAllStages(_oldData);

            return success;
        }

    }
}
