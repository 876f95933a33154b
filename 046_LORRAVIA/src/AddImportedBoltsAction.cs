/*
 * Adds a group of imported bolt geometries to the graph as one undoable step. The first Do asks
 * the graph to build a new node from the bolt entries, property and name, and keeps that node.
 * Later Do calls (redo) put the same node back instead of building another. Undo removes the kept
 * node's subtree. Both methods turn exceptions into a Log message and a false result.
 */
using LORRAVIA.Bolts;
using System;
using System.Collections.Generic;

namespace LORRAVIA
{
    /// <summary>
    /// Add a series of Imported Bolts geometries to the graph
    /// </summary>
    public class AddImportedBoltsAction : UndoableAction
    {
        /// <summary>
        /// Null until the first successful Do. Its value decides whether Do builds a node or
        /// reinserts this one, and Undo returns false while it is null.
        /// </summary>
        private ImportedBoltGeometryNode _newNode;
        private readonly CAD3DGraph _graph;
        private readonly ImportedBoltProperty _property;
        private readonly List<ImportedBoltGeometryData> _boltEntries;
        private readonly string _name;

        public AddImportedBoltsAction(CAD3DGraph graph, ImportedBoltProperty property, List<ImportedBoltGeometryData> boltsEntries, string name) : base("Add Imported Bolts")
        {
            _graph = graph;
            _property = property;
            _boltEntries = boltsEntries;
            _name = name;

            Affects.Add("Mesh", false);
            Affects.Add("Results", true); // needed on load, since the bolts property is applied to the geometries on Undo
        }

        public override bool Do()
        {
            var state = false;

            try
            {
                if (_newNode == null)
                {
                    var newNode = _graph.addImportedBoltsGeometryNode(_boltEntries, _property, _name);
                    if (newNode != null)
                    {
                        _newNode = newNode;
                        state = true;
                    }
                }
                else
                {
                    // Redo path: the graph gets back the same node object built earlier, so
                    // nothing is rebuilt from the bolt entries.
                    state = _graph.addExistingNode(_newNode);
                }
            }
            catch (Exception)
            {
                Log = $"Fail to add a grouped bolts with property {_property.ImportedBoltData.Name}, " +
                    $"installed at stage {_property.StagingSettings.InstallStage} and removed at stage {_property.StagingSettings.RemovalStage}.";
            }

            return state;
        }

        public override bool Undo()
        {
            if (_newNode == null) return false;

            var state = false;

            try
            {
                state = _graph.removeSubTreeFromGraph(_newNode);
            }
            catch (Exception)
            {
                Log = $"Failed to remove {_newNode.Name}";
            }

            return state;
        }
    }
}
