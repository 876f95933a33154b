/*
 * Adds one SSR geometry node to the model graph as an undoable action, and puts that same node
 * back when the action is redone after an undo. The constructor only captures the graph, entities,
 * role, property and parameters. The first Do creates the node through addSSR and keeps it in
 * NewNode, later Do calls re-insert it through addExistingNode, and Undo removes its subtree. Do
 * and Undo recompute the graph's scale factors whether or not they succeed, and they report
 * failures through Log rather than by throwing.
 */
using EntityOperators;
using LORRAVIA;
using System;
using devDept.Eyeshot.Entities;

namespace RS3
{
    /// <summary>
    /// The Add SSR Action.
    /// </summary>
    public partial class AddSSRGeomAction : UndoableAction
    {
        /// <summary>
        /// Nothing touches the graph until Do runs. NewNode starts null, which is what makes the
        /// first Do create a node instead of re-adding one. Affects maps "Mesh" to false and
        /// "Results" to true for this action.
        /// </summary>
        public AddSSRGeomAction(RS3ModelGraph graph, PropertyData appliedProperty, string ssrName, Entity origEntity, Entity cleanEntity, string role, PrimitiveParameters Params = null) : base("Add " + ssrName)
        {
            this._graph = graph;
            this._appliedProperty = appliedProperty;
            this._ssrName = ssrName;
            this._originalEntity = origEntity;
            this._cleanEntity = cleanEntity;
            this._role = role;
            this._params = Params;
            NewNode = null;

            Affects.Add("Mesh", false);
            Affects.Add("Results", true);
        }

        /// <summary>
        /// see class description.
        /// </summary>
        public override bool Do()
        {
            // clear log
            this.Log = "";

            bool success = false;

            // add for first time
            if (NewNode == null)
            {
                // With both entities null there is nothing to build from, so Do returns false and
                // NewNode stays null; a later Do goes down the creation path again.
                if (_originalEntity == null && _cleanEntity == null)
                {
                    Log = "Could not create " + _ssrName;
                }
                else
                {
                    NewNode = _graph.addSSR(_originalEntity, _cleanEntity, _ssrName, _role, _appliedProperty);

                    // A null return from addSSR also leaves NewNode null, so the next Do retries
                    // creation rather than trying to re-add.
                    if (NewNode == null)
                        Log = "Failed to add " + _ssrName;
                    else
                    {
                        // Params is set only on a freshly created node; on redo the node keeps
                        // whatever Params it already carries.
                        NewNode.Params = _params;
                        success = true;
                    }
                }
            }
            // undo, need to add back existing SSR
            else
            {
                // Redo path: the node object that Undo took out is put back as is, instead of a
                // new node being created.
                success = _graph.addExistingNode(NewNode);

                if (!success)
                    Log = "Failed to add " + _ssrName;
            }
            // compute scale factors right away
            _graph.computeScaleFactors(true);

            return success;
        }

        /// <summary>
        /// see class description.
        /// </summary>
        public override bool Undo()
        {
            // clear log
            this.Log = "";

            // Undo relies on Do having set NewNode. The reference is kept after removal, so the
            // next Do re-adds this same node.
            bool success = _graph.removeSubTreeFromGraph(NewNode);
            if (!success)
                Log = "Failed to remove " + _ssrName;

            // compute scale factors right away
            _graph.computeScaleFactors(true);

            return success;
        }
    }
}
