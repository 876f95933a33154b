/*
 * Node deletion for Rocfall3 projects that adds two things to the shared multi-node delete. It
 * refuses to delete the slope node or its terrain, and it removes and restores the project
 * property data tied to the deleted nodes. The property data is gathered once in the constructor,
 * after the base constructor has built the delete sub-actions, so Do and Undo work on the same
 * list.
 */
using devDept.Geometry;
using LORRAVIA;
using System.Collections.Generic;
using System.Linq;

namespace Rocfall3
{
    public class DeleteMultipleNodesAction : LORRAVIA.DeleteMultipleNodesAction
    {
        /// <summary>
        /// Filled once by CollectAffectedProperties; Do removes these entries and Undo puts them
        /// back.
        /// </summary>
        private List<PropertyData> propDataToRemove = new List<PropertyData>();
        private Rocfall3Project _proj;

        public DeleteMultipleNodesAction(Rocfall3Project proj, IReadOnlyList<CAD3DNode> nodes) : base(nodes, proj.GeomGraph, true, false)
        {
            _proj = proj;
            // If at least one of the actions deletion operations affect the results
            bool deleteNodesActionAffectsResults = getAnySubActionsAffectKey("Results");

            Affects["Results"] = deleteNodesActionAffectsResults;

            // _proj must be set before this call, since collection goes through the project.
            CollectAffectedProperties();
        }

        protected override bool SetupAction(out string error_str)
        {
            foreach (CAD3DNode n in _nodes)
            {
                if (n is RocfallSlopeNode)
                {
                    error_str = "Cannot delete The slope node, to unset the slope node use the Clear Slope operation";
                    return false;
                }
                // A terrain is recognised when its first child's first child is the slope node
                // (terrain, then operation node, then slope). Only first children are checked.
                if (n.Children.FirstOrDefault()?.Children.FirstOrDefault() is RocfallSlopeNode)
                {
                    error_str = "Cannot delete the terrain node, to unset the terrain node use the Clear Slope operation first";
                    return false;
                }
            }
            return base.SetupAction(out error_str);
        }

        /// <summary>
        /// We need to store properties that will need to be removed ahead of time here
        /// </summary>
        protected void CollectAffectedProperties()
        {
            foreach (LORRAVIA.UndoableAction act in _deleteSubActions)
            {
                if (act is LORRAVIA.DeleteNodeAction delAct)
                {
                    _proj.CollectAffectedProperties(delAct.NodeToDelete, propDataToRemove);
                }
            }
        }

        public override bool Do()
        {
            // Property data is removed before the nodes are deleted, and on Undo it is restored
            // before the nodes come back.
            foreach (PropertyData pd in propDataToRemove)
            {
                _proj.RemovePropertyData(pd);
            }

            return base.Do();
        }

        public override bool Undo()
        {
            foreach (PropertyData pd in propDataToRemove)
            {
                _proj.UpdatePropertyData(pd);
            }

            return base.Undo();
        }
    }
}
