/*
 * Undoable action that deletes one load operation node from the graph and restores that same node
 * on Undo. Do drops the node's magnitude entry, tells each load geometry child to remove itself,
 * removes the node's subtree and recomputes scale factors. Undo sets the magnitude again and adds
 * the same node back. Unlike AddLoadAction, it leaves the project's property data and hidden
 * parent nodes untouched.
 */
using System.Collections.Generic;

namespace LORRAVIA
{
    internal class DeleteLoadAction : UndoableAction
    {
        private CAD3DGraph _graph;
        private LoadOperationNode _node;
        /// <summary>
        /// The node must be non-null, because its Name is read for the action title.
        /// </summary>
        public DeleteLoadAction(CAD3DGraph graph, LoadOperationNode node) : base("Delete Load " + node.Name)
        {
            this._graph = graph;
            this._node = node;
            this.Affects.Add("Mesh", false);
            this.Affects.Add("Results", true);
        }

        public override bool Do()
        {
            this.Log = "";
            this._graph.Magnitudes.Remove(this._node.UID);
            if (this._node.Children != null)
            {
                foreach (CAD3DNode child in this._node.Children)
                {
                    var n = child as LoadGeometryNode;
                    if (n != null)
                    {
                        n.Call("Remove");
                    }
                }
            }
            bool _bOk = this._graph.removeSubTreeFromGraph(this._node);
            if (!_bOk)
            {
                this.Log = "Failed to remove " + this._node.Name;
            }

            this._graph.computeScaleFactors(raise: true);

            return _bOk;
        }

        public override bool Undo()
        {
            this.Log = "";
            var _applied = this._node.AppliedProperty as LoadConditions;
            if (this._node.Children != null)
            {
                foreach (CAD3DNode child in this._node.Children)
                {
                    var n = child as LoadGeometryNode;
                    if (n != null)
                    {
                        n.Call("Remove");
                    }
                }
            }
            // Ponded water loads get magnitude 0, and other loads use greatestMagnitude(true). The
            // entry is set before the node is added back and scale factors are recomputed.
            this._graph.Magnitudes[this._node.UID] = _applied.LoadTypeIndex == LoadConditions.LoadType.PONDED_WATER ? 0 : _applied.greatestMagnitude(true);
            bool _bOk = this._graph.addExistingNode(this._node);
            if (!_bOk)
            {
                this.Log = "Failed to add " + this._node.Name;
            }

            this._graph.computeScaleFactors(raise: true);

            return _bOk;
        }
    }
}
