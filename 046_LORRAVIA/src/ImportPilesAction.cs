/*
 * Adds one imported pile group node to the graph for each property/segment-list entry and removes
 * them again on Undo. Created nodes are stored in a list by enumeration position, so a redo
 * re-adds the same node instances instead of building new ones. A failure during Do removes the
 * nodes handled so far. A failure during Undo re-adds the nodes already removed.
 */
using System.Collections.Generic;
using System.Linq;
using LORRAVIA.Piles;

namespace LORRAVIA
{
    /// <summary>
    /// Represents adding an imported piles group to the graph.
    /// </summary>
    public class ImportPilesAction : UndoableAction
    {
        private readonly CAD3DGraph _graph;
        private readonly IDictionary<ImportedPileProperty, List<LineSegmentStructuralElementGeometry>> _pileEntries;
        private readonly string _prefixName;
        private readonly PFPApplicationProperties _pfpAppProps;  // PileForcePro application properties

        private readonly List<ImportedPileGeometryNode> _importedPilesGroups;

        ///     <summary>
        ///     Create a undoable action that adds a new group of imported piles (pfp shapes) to the graph.
        ///     </summary>
        /// <param name="graph">Graph to add the new imported piles group to.</param>
        /// <param name="prefixName">Name to use as the beginning of this associated imported piles group.</param>
        /// <param name="pileEntries">Pile geometry and properties to add.</param>
        /// <param name="pfpAppProps">Application-wide PileForcePro-specific properties.</param>
        public ImportPilesAction(CAD3DGraph graph, string prefixName, IDictionary<ImportedPileProperty, List<LineSegmentStructuralElementGeometry>> pileEntries, PFPApplicationProperties pfpAppProps)
            :base("Import Piles from .csv file")
        {
            this._graph = graph;
            this._pileEntries = pileEntries;
            this._prefixName = prefixName;
            this._pfpAppProps = pfpAppProps ?? throw new System.ArgumentNullException(nameof(pfpAppProps));
            // One null slot per dictionary entry, filled in as nodes are created; positions line
            // up with the dictionary's enumeration order, which each Do assumes is unchanged.
            _importedPilesGroups = new List<ImportedPileGeometryNode>(Enumerable.Repeat<ImportedPileGeometryNode>(null, _pileEntries.Count));

            this.Affects.Add("Mesh", false);
            this.Affects.Add("Results", true);
        }
        public IEnumerable<ImportedPileGeometryNode> ImportedPilesGroups
        {
            get { return this._importedPilesGroups; }
        }

        public override bool Do()
        {
            this.Log = "";
            bool succeeded = true;
            int index = 0;
            // Stops at the first entry that cannot be added; Log then names that entry's pile data
            // and stages.
            foreach (var t in this._pileEntries)
            {
                if (!TryAddImportedPilesGeometryNodeToGraph(index, t.Key, t.Value))
                {
                    this.Log =
                        $"Failed to add imported piles group with property {t.Key.ImportedPileData.Name}, installed at stage {t.Key.StagingSettings.InstallStage} and removed at stage {t.Key.StagingSettings.RemovalStage}.";
                    succeeded = false;
                    break;
                }
                index += 1;
            }

            if (!succeeded)
            {
                // Passes every slot, including ones still null for entries a first Do never
                // reached; created nodes stay in the list for reuse.
                RemoveImportedNodesFromGraph(this._importedPilesGroups);
            }
            
            return succeeded;
        }

        private bool TryAddImportedPilesGeometryNodeToGraph(int index, ImportedPileProperty property, List<LineSegmentStructuralElementGeometry> segmentList)
        {
            if (property == null) throw new System.ArgumentNullException(nameof(property));
            if (segmentList == null) throw new System.ArgumentNullException(nameof(segmentList));

            // Has three cases. An empty slot creates a node through the graph with the prefix name
            // and fails if the graph returns null. A stored node missing from the graph (after
            // Undo) is re-added as the same instance. A stored node already in the graph counts as
            // success with no change.
            var existingNode = _importedPilesGroups[index];
            if (existingNode == null)
            {
                var nodeAdded = this._graph.addImportedPilesGeometryNode(segmentList, property, this._pfpAppProps, _prefixName);
                if (nodeAdded != null)
                {
                    this._importedPilesGroups[index] = nodeAdded;
                    return true;
                }

                return false;
            }

            if (!this._graph.Nodes.Contains(existingNode))
            {
                return this._graph.addExistingNode(existingNode);
            }

            return true;
        }

        public override bool Undo()
        {
            this.Log = "";
            bool succeeded = true;
            List<ImportedPileGeometryNode> removedNodes = new List<ImportedPileGeometryNode>();
            // Walks every slot in order and stops at the first node the graph refuses to remove.
            foreach (var node in this._importedPilesGroups)
            {
                if (!this._graph.removeSubTreeFromGraph(node, null))
                {
                    this.Log = $"Failed to remove {node.Name}";
                    succeeded = false;
                    break;
                }

                removedNodes.Add(node);
            }

            if (!succeeded)
            {
                // Puts back only the nodes this call removed, so the graph returns to its state
                // before Undo.
                this._graph.addExistingNodes(removedNodes);
            }


            return succeeded;
        }

        /// <summary>
        /// Ignores the result of each removal and calls PostProcessNodeDeleted for every node; Undo
        /// does neither post-processing step.
        /// </summary>
        private void RemoveImportedNodesFromGraph(IEnumerable<ImportedPileGeometryNode> importedNodes)
        {
            foreach (var node in importedNodes)
            {
                this._graph.removeSubTreeFromGraph(node, null);
                // Cleanup
                this._graph.PostProcessNodeDeleted(node);
            }
        }
    }
}
