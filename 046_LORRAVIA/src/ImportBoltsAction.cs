/*
 * Undoable action that imports bolts grouped by property, adding one imported bolt geometry node
 * per dictionary entry. _importedBoltsGroups holds one slot per entry, by position, and each slot
 * is null until that group's node is built. The first Do fills the slots, and later Do calls add
 * the stored nodes back instead of creating new ones. Do and Undo each try to take back their own
 * partial work when a step fails. Matching slots by index relies on the dictionary enumerating in
 * the same order on every Do.
 */
using LORRAVIA.Bolts;
using RFCCollections;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
    public class ImportBoltsAction : UndoableAction
    {
        private readonly CAD3DGraph _graph;
        /// <summary>
        /// Each key is one bolt property with its install and removal stages. Its value lists the
        /// bolts to create for that property.
        /// </summary>
        private readonly IDictionary<ImportedBoltProperty, List<ImportedBoltGeometryData>> _boltEntries;
        private readonly string _prefixName;

        /// <summary>
        /// Matches _boltEntries by position. The constructor fills it with nulls so Do can index
        /// every slot.
        /// </summary>
        private readonly List<ImportedBoltGeometryNode> _importedBoltsGroups;
        public IEnumerable<ImportedBoltGeometryNode> ImportedBoltsGroups => this._importedBoltsGroups;

        public ImportBoltsAction(CAD3DGraph graph, string prefixName,
            IDictionary<ImportedBoltProperty, List<ImportedBoltGeometryData>> boltEntries) : base("Import Bolts from .csv file")
        {
            this._graph = graph;
            this._boltEntries = boltEntries;
            this._prefixName = prefixName;
            this._importedBoltsGroups = new List<ImportedBoltGeometryNode>();
            for (int i = 0; i < this._boltEntries.Count; i++)
                this._importedBoltsGroups.Add(null);
            Affects.Add("Mesh", false);
            Affects.Add("Results", true);
        }

        public override bool Do()
        {
            this.Log = "";
            bool _bOk = true;
            // __index links each dictionary entry to its slot.
            int __index = 0;
            foreach (KeyValuePair<ImportedBoltProperty, List<ImportedBoltGeometryData>> _command in this._boltEntries)
            {
                // Do stops at the first group that fails. The message names that group's property
                // and stages.
                if(!this.TryAddImportedBoltsGeometryNodeToGraph(__index, _command.Key, _command.Value))
                {
                    this.Log = $@"Failed to add imported bolts group with property {_command.Key.ImportedBoltData.Name}, installed at stage {_command.Key.StagingSettings.InstallStage} and removed at stage {_command.Key.StagingSettings.RemovalStage}.";
                    _bOk = false;
                    break;
                }
                ++__index;
            }
            if (!_bOk)// Remove undone imported geometries
                this.RemoveImportedNodesFromGraph(this._importedBoltsGroups); 
            return _bOk;
        }

        /// <summary>
        /// Fills an empty slot by asking the graph to create the node, or adds the stored node back
        /// on redo. When creation returns null it returns false and the slot stays null, so a later
        /// Do tries to create it again.
        /// </summary>
        private bool TryAddImportedBoltsGeometryNodeToGraph(int index, ImportedBoltProperty property, List<ImportedBoltGeometryData> boltsEntries)
        {
            bool _bOk = false;
            if (this._importedBoltsGroups[index] == null)
            {
                // creates a new geometry node and adds it to the graph.
                ImportedBoltGeometryNode _temp
                    = this._graph.addImportedBoltsGeometryNode(boltsEntries, property, this._prefixName);
                if (_temp != null)
                {
                    this._importedBoltsGroups[index]= _temp;
                    return true;
                }
            }
            else // re-added the same exact geometry node to graph.
            {
                _bOk = this._graph.addExistingNode(this._importedBoltsGroups[index]);
            }
            return _bOk;
        }

        public override bool Undo()
        {
            bool _bOk = true;
            this.Log = "";
            List<ImportedBoltGeometryNode> _temp = new List<ImportedBoltGeometryNode>();
            // Groups are removed in slot order. Each removed group is recorded so it can be put
            // back if a later removal fails.
            foreach(ImportedBoltGeometryNode importedGeom in this._importedBoltsGroups)
            {
                if (!this._graph.removeSubTreeFromGraph(importedGeom))
                {
                    this.Log = $@"Failed to remove {importedGeom.Name}";
                    _bOk = false;
                    break;
                }
                _temp.Add(importedGeom);
            }
            if (!_bOk) // re-added the undone geometries
                this._graph.addExistingNodes(_temp);
            return _bOk;
        }

        /// <summary>
        /// Removes each node's subtree and then runs the graph's post-delete step. Return values
        /// are ignored.
        /// </summary>
        private void RemoveImportedNodesFromGraph(IEnumerable<ImportedBoltGeometryNode> importedNodes)
        {
            foreach (ImportedBoltGeometryNode node in importedNodes)
            {
                this._graph.removeSubTreeFromGraph(node);
                this._graph.PostProcessNodeDeleted(node);
            }   
        }
    }
}
