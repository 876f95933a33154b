/*
 * Undoable action that adds a persistent joint surface operation node over the given geometry
 * nodes and hides those parent nodes while the operation is in the graph. The first Do builds the
 * node through the graph and copies the graph's message into Log. Later Do calls add the same
 * stored node back. Undo removes the node's subtree and shows the parents again.
 */
using Deswik.Entities;
using LORRAVIA;
using LORRAVIA.Bolts;
using static LORRAVIA.Units;
using RFCCollections;
using EvviVik;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
    public class AddPersistentJointSurfaceAction : UndoableAction
    {
        private CAD3DGraph _graph;
        private IEnumerable<GeometryNode> _gns;
        private InterfaceData _interfaceProperty;
        private Stage _instage;
        private Stage _rmvstage;

        /// <summary>
        /// Stays null until the first Do builds a node. Once it is set, Do takes the redo path.
        /// </summary>
        public PersistentJointSurfaceOperationNode _op { get; private set; }

        public AddPersistentJointSurfaceAction(CAD3DGraph graph, IEnumerable<GeometryNode> gns, InterfaceData jData, Stage instage, Stage rmvstage) : base("Add Joint Surface")
        {
            _graph = graph;
            _gns = gns;
            _interfaceProperty = jData;
            _instage = instage;
            _rmvstage = rmvstage;
            Affects.Add("Mesh", false);
            Affects.Add("Results", false);

            _op = null;
        }

        public override bool Do()
        {
            // A stored node means this call is a redo.
            if (_op != null) return this.redo();

            _op = _graph.addPersistentJointSurfaceOperationNode(_gns, _interfaceProperty, _instage, _rmvstage, out string msg);

            bool Ok = _op != null;
            if (Ok)
            {
                // Parents are hidden only when the node was created, but Log receives msg either
                // way.
                this.set_visible(false);
            }
            Log = msg;
            return Ok;
        }

        private bool redo()
        {
            bool Ok = _graph.addExistingNode(_op);

            if (Ok)
            {
                this.set_visible(false);
            }

            return Ok;
        }

        public override bool Undo()
        {
            Log = "";
            bool _bOk = _graph.removeSubTreeFromGraph(_op);
            if (!_bOk)
            {
                Log = "Failed to remove " + _op.Name;
                return _bOk;
            }
            // Parents are shown again only after the removal succeeded.
            this.set_visible(true);
            return _bOk;
        }

        private void set_visible(bool visible)
        {
            // Does nothing before the node exists. Parents that are not GeometryNode are skipped.
            if (_op?.Parents == null) return;

            foreach (GeometryNode gn in _op.Parents.Select(n => n as GeometryNode).Where(gn => gn != null))
            {
                gn.IsVisibleOverride = visible;
            }
        }
    }
}
