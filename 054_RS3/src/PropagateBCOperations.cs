/*
 * Runs boundary-condition propagation as an undoable action by swapping between two snapshots of
 * the model graph's imprint state. The constructor copies imprinted_lookup and bc_lookup and
 * collects the nodes those ids name; the first Do propagates and then captures the resulting state
 * the same way. Do removes the previously imprinted nodes, a redo re-applies the new snapshot, and
 * Undo restores the saved one. DoSucceed signals a completed Do to CreateMeshAction.
 */
using System;
using System.Collections.Generic;
using LORRAVIA;

namespace RS3
{
    public class PropagateBCOperations : UndoableAction
    {
        private RS3Project proj_;

        public Dictionary<string, string> imprinted_lookup_saved;
        public Dictionary<string, Tuple<List<EntityPiece>, List<int>>> bc_lookup_saved;
        private List<CAD3DNode> nodes_saved;

        public Dictionary<string, string> imprinted_lookup_new;
        public Dictionary<string, Tuple<List<EntityPiece>, List<int>>> bc_lookup_new;
        private List<CAD3DNode> nodes_new;

        /// <summary>
        /// Separates the first Do, which actually propagates, from a redo, which only restores the
        /// captured results.
        /// </summary>
        private bool first_time;

        /// <summary>
        /// Set after any completed Do and never cleared, including by Undo.
        /// </summary>
        public bool DoSucceed { get; private set; }

        public PropagateBCOperations(RS3Project proj) : base("Propagate")
        {
            first_time = true;
            Affects.Add("Mesh", false);
            Affects.Add("Results", true);

            proj_ = proj;

            // remember the imprint state before propagation
            imprinted_lookup_saved = new Dictionary<string, string>(proj_?.RS3ModelGraph?.imprinted_lookup);
            nodes_saved = CollectImprintedNodes(imprinted_lookup_saved);
            bc_lookup_saved = new Dictionary<string, Tuple<List<EntityPiece>, List<int>>>(proj_?.RS3ModelGraph?.bc_lookup);
        }

        /// <summary>
        /// Returns false only when geometry propagation fails; the boundary-condition step that
        /// follows is not checked.
        /// </summary>
        private bool PropagateBC(RS3Project project)
        {
            BCPropagation propagation = new BCPropagation();
            if (!propagation.PropagateGeometry(project))
                return false;

            propagation.PropagateBCOperations(project);
            return true;
        }

        /// <summary>
        /// Entries with a null id, or with an id the graph cannot resolve, are left out.
        /// </summary>
        private List<CAD3DNode> CollectImprintedNodes(Dictionary<string, string> imprintedLookup)
        {
            var nodes = new List<CAD3DNode>();
            foreach (var kvp in imprintedLookup)
            {
                if (kvp.Value == null)
                    continue;

                CAD3DNode node = proj_?.RS3ModelGraph?.getNodeFromID(kvp.Value);
                if (node != null)
                    nodes.Add(node);
            }
            return nodes;
        }

        public override bool Do()
        {
            if (first_time)
            {
                // On failure first_time stays true, so a later Do retries propagation, and
                // DoSucceed is left unchanged.
                if (!PropagateBC(proj_))
                    return false;

                first_time = false;

                // remember the imprint state produced by propagation
                imprinted_lookup_new = new Dictionary<string, string>(proj_?.RS3ModelGraph?.imprinted_lookup);
                nodes_new = CollectImprintedNodes(imprinted_lookup_new);

                // The old nodes are removed only after the new imprinted nodes have been
                // collected.
                foreach (CAD3DNode node in nodes_saved)
                    proj_.RS3ModelGraph.removeArbitrarySubTreeFromGraph(node, null);

                bc_lookup_new = new Dictionary<string, Tuple<List<EntityPiece>, List<int>>>(proj_?.RS3ModelGraph?.bc_lookup);
            }
            else
            {
                // redo: restore the propagated state
                proj_.RS3ModelGraph.imprinted_lookup = new Dictionary<string, string>(imprinted_lookup_new);
                proj_.RS3ModelGraph.bc_lookup = new Dictionary<string, Tuple<List<EntityPiece>, List<int>>>(bc_lookup_new);

                // New nodes are added before the saved ones are removed, giving the same end state
                // as the first Do.
                foreach (CAD3DNode node in nodes_new)
                    proj_.RS3ModelGraph.addExistingNode(node);

                foreach (CAD3DNode node in nodes_saved)
                    proj_.RS3ModelGraph.removeArbitrarySubTreeFromGraph(node, null);
            }

            DoSucceed = true;
            return true;
        }

        public override bool Undo()
        {
            // The graph receives fresh dictionary copies, so later edits to the graph leave the
            // stored snapshot unchanged for a further redo or undo.
            proj_.RS3ModelGraph.imprinted_lookup = new Dictionary<string, string>(imprinted_lookup_saved);
            proj_.RS3ModelGraph.bc_lookup = new Dictionary<string, Tuple<List<EntityPiece>, List<int>>>(bc_lookup_saved);

            foreach (CAD3DNode node in nodes_saved)
                proj_.RS3ModelGraph.addExistingNode(node);

            // nodes_new stays null if the first Do never got past propagation.
            if (nodes_new != null)
            {
                foreach (CAD3DNode node in nodes_new)
                    proj_.RS3ModelGraph.removeArbitrarySubTreeFromGraph(node, null);
            }

            return true;
        }
    }
}
