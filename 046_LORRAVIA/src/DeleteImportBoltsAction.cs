/*
 * Deletes one imported bolt geometry node, with the subtree under it, as an undoable step; Undo
 * puts the same node object back into the graph. Both directions catch exceptions, write a Log
 * message naming the node and return false.
 */
using LORRAVIA.Bolts;
using System;

namespace LORRAVIA
{
    /// <summary>
    /// Delete an imported bolt geometry with its bolt data
    /// </summary>
    public class DeleteImportBoltsAction : UndoableAction
    {
        private readonly CAD3DGraph _graph;
        private readonly ImportedBoltGeometryNode _target;

        public DeleteImportBoltsAction(CAD3DGraph graph, ImportedBoltGeometryNode target)
            : base("Delete Imported Bolts")
        {
            // The target is required at construction because Do, Undo and their failure messages
            // all dereference it.
            if (target == null) throw new ArgumentNullException("Imported Bolt Geometry Node to be deleted cannot be null.");
            _target = target;
            _graph = graph;

            // Deleting bolts asks for no mesh rebuild but marks results as needing one.
            Affects.Add("Mesh", false);
            Affects.Add("Results", true);
        }

        public override bool Do()
        {
            var state = false;

            try
            {
                state = _graph.removeSubTreeFromGraph(_target);
            }
            catch (Exception)
            {
                Log = $"Failed to delete {_target.Name}";
            }

            return state;
        }

        public override bool Undo()
        {
            var state = false;

            try
            {
                // Re-adds the same node object that Do removed rather than building a new one.
                state = _graph.addExistingNode(_target);
            }
            catch (Exception)
            {
                Log = $"Fail to add a deleted node {_target.Name}";
            }

            return state;
        }
    }
}
