/*
 * Undoable action that removes associated node IDs from plastic region nodes in the project's
 * model graph. It takes a map from each plastic node's ID to the set of associated IDs to remove;
 * Undo adds those IDs back. Any node ID that is not found, or that names a node other than a
 * PlasticRegionNode, is skipped, and both methods always return true.
 */
using LORRAVIA;
using System.Collections.Generic;
using System.Linq;

namespace RS3
{
    public class RemoveIDsFromPlasticNodeAction: UndoableAction
    {
        private RS3Project _proj;
        private IDictionary<string, HashSet<string>> _nID2aID;

        public RemoveIDsFromPlasticNodeAction(RS3Project proj, IDictionary<string, HashSet<string>> nID2aID)
            : base("Remove Associated IDs in Plastic Nodes")
        {
            this.Affects.Add("Mesh", false);
            this.Affects.Add("Results", true);

            _proj = proj;
            _nID2aID = nID2aID;
        }

        public override bool Do()
        {
            foreach (var pair in _nID2aID) {
                string id = pair.Key;
                HashSet<string> aIDs = pair.Value;
                // The node is looked up by ID on every run, so the action holds only IDs and never
                // node references.
                CAD3DNode node = _proj.RS3ModelGraph.getNodeFromID(id);
                if (node != null) {
                    if (node is PlasticRegionNode) {
                        // remove aID from PlasticNode
                        PlasticRegionNode plasticRegionNode = node as PlasticRegionNode;
                        // Each listed associated ID is passed to RemoveAssociatedNodeID in turn,
                        // one call per ID.
                        foreach (string aID in aIDs) {
                            plasticRegionNode.RemoveAssociatedNodeID(aID);
                        }
                    }
                }
            }
            return true;
        }

        public override bool Undo()
        {
            foreach (var pair in _nID2aID)
            {
                string id = pair.Key;
                HashSet<string> aIDs = pair.Value;
                CAD3DNode node = _proj.RS3ModelGraph.getNodeFromID(id);
                if (node != null)
                {
                    if (node is PlasticRegionNode)
                    {
                        // add aID back to PlasticNode
                        PlasticRegionNode plasticRegionNode = node as PlasticRegionNode;
                        foreach (string aID in aIDs)
                        {
                            // Every ID in the set is added back, in the set's enumeration order.
                            plasticRegionNode.AddAssociatedNodeID(aID);
                        }
                    }
                }
            }
            return true;
        }
    }
}
