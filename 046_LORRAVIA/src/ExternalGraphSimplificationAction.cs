/*
 * Undoable action that collapses the operation history between the external sources and the
 * external leaf geometries into one simplification node. Do records which external-modifier
 * operations are parents of each leaf and children of each source, detaches them, then adds a new
 * node joining sources to leaves with the mapped face ids. Undo detaches that node and reconnects
 * the recorded operations. The two recorded maps are the state Undo depends on, so Undo only works
 * after a successful Do. Graph notifications are suppressed while links are rewired.
 */
using System.Collections.Generic;
using System.Linq;
using EntityOperators.Map;

namespace LORRAVIA
{
    public class ExternalGraphSimplificationAction : UndoableAction
    {
        /// <summary>
        /// Node created by Do; Undo reads its current parents and children to know what to detach.
        /// </summary>
        private ExternalGraphSimplificationOperationNode _op;
        private CAD3DGraph _graph;
        /// <summary>
        /// Each leaf geometry mapped to the external-modifier operations that were its parents
        /// before Do.
        /// </summary>
        protected KeyedHashset<GeometryNode, OperationNode> _leaf2Op;
        /// <summary>
        /// Each source geometry mapped to its external-modifier child operations that lead to an
        /// external piece.
        /// </summary>
        protected KeyedHashset<GeometryNode, OperationNode> _source2Op;

        public ExternalGraphSimplificationAction(CAD3DGraph graph) : base("Remove history of External Graph") 
        {
            this._graph = graph;
            graph.SetAffectsFlagsForCommonActions(this);
        }

        public override bool Do()
        {
            // Computed before anything is detached, while the descendants of External still reach
            // the old operations; only fid2uidx is used below.
            get_full_fid2uidx(out var fid2uidx, out var uid2ign);
            GeometryNode[] leaves = _graph?.getExternalGeometryLeaves()?.ToArray();
            if (leaves == null || leaves.Length == 0)
                return false;
            var parents = UnPartitionExternalAction.GetParentsOfSubtree(UnPartitionExternalAction.GetSubTreeUnderExternal(_graph));
            if (parents == null || parents.Count == 0) return false;

            // Both maps are built before any link is removed, so they hold exactly the connections
            // Undo must restore.
            _leaf2Op = leaves.NodeToConnectedNodes<GeometryNode, OperationNode>(getParentsOfLeafGeometries<GeometryNode, OperationNode>);
            _source2Op = parents.NodeToConnectedNodes<GeometryNode, OperationNode>(getChildrenOfExternalSources<GeometryNode, OperationNode>);
            _graph?.BeginTotalSuppression();
            // The && short-circuits: if leaf unlinking fails, the source links are not attempted
            // and no simplification node is added.
            bool ok = _leaf2Op.UpdateConnection<GeometryNode, OperationNode>(CAD3DGraphExtension.RemoveParent, CAD3DGraphExtension.RemoveChild)
                 && _source2Op.UpdateConnection<GeometryNode, OperationNode>(CAD3DGraphExtension.RemoveChild, CAD3DGraphExtension.RemoveParent);

            _graph?.EndTotalSuppression();
            if (!ok) return false;

            // Undo later treats this node's children as the leaves and its parents as the sources.
            _op = _graph.addExternalGraphSimplification(_source2Op.Keys, _leaf2Op.Keys, fid2uidx);
            return _op != null;
        }

        public override bool Undo()
        {
            // There is nothing to restore unless Do recorded both maps and created the node.
            if (_leaf2Op == null || _source2Op == null  || !_leaf2Op.Any() || !_source2Op.Any() || _op == null)
                return false;
            KeyedHashset<GeometryNode, OperationNode> leaf2op = new KeyedHashset<GeometryNode, OperationNode>();
            foreach (var ign in _op.Children.OfType<GeometryNode>())
                leaf2op.Add(ign, _op);
            KeyedHashset<GeometryNode, OperationNode> source2op = new KeyedHashset<GeometryNode, OperationNode>(); ;
            foreach (var ign in _op.Parents.OfType<GeometryNode>())
                source2op.Add(ign, _op);

            _graph?.BeginTotalSuppression();
            // The simplification node is detached from leaves and sources first, then the recorded
            // operations are reconnected in the reverse direction of Do.
            bool ok = leaf2op.UpdateConnection<GeometryNode, OperationNode>(CAD3DGraphExtension.RemoveParent, CAD3DGraphExtension.RemoveChild)
                   && source2op.UpdateConnection<GeometryNode, OperationNode>(CAD3DGraphExtension.RemoveChild, CAD3DGraphExtension.RemoveParent)
                   && _leaf2Op.UpdateConnection<GeometryNode, OperationNode>(CAD3DGraphExtension.ConnectParent, CAD3DGraphExtension.ConnectChild)
                   && _source2Op.UpdateConnection<GeometryNode, OperationNode>(CAD3DGraphExtension.ConnectChild, CAD3DGraphExtension.ConnectParent);

            _graph?.EndTotalSuppression();

            return ok;
        }

        /// <summary>
        /// Returns a node's parents that are external modifiers of type Destination; null when the
        /// node has no parent list.
        /// </summary>
        protected static IEnumerable<Destination> getParentsOfLeafGeometries<Source, Destination>(Source gn) where
            Source: CAD3DNode where
            Destination: CAD3DNode => (gn as CAD3DNode)?.Parents?
                .Where(p => p is IExternalModifier)?.OfType<Destination>();

        /// <summary>
        /// Keeps only children that are external modifiers of type Destination and have at least
        /// one child that is an external piece.
        /// </summary>
        protected static IEnumerable<Destination> getChildrenOfExternalSources<Source, Destination>(Source gn) where
            Source: CAD3DNode where
            Destination: CAD3DNode => (gn as CAD3DNode)?.Children?.Where(c => c is IExternalModifier && c is Destination dest && dest.Children != null && dest.Children.Any(
                        gc => CAD3DGraph.GetIsExternalPiece(gc)))?.OfType<Destination>();
        /// <summary>
        /// Get full (mapped) fid 2 uidx for the internal geometry because the external piece we are creating may have everything else as its children.
        /// Get full uid2ign for the internal geometry by concatenating uid2ign for any boundary and the internal geometries themselves
        /// </summary>
        private void get_full_fid2uidx(out KeyedHashset<(string, int), (string, int)> fid2uidx, out Dictionary<string, IGraphGeometryNode> uid2ign)
        {
            // Both outputs stay null if External is missing or the fid maps cannot be
            // concatenated; only uid2ign stays null if no boundary map can be built.
            fid2uidx = null;
            uid2ign = null;
            if (_graph?.External == null)
                return;
            var descendants = new HashSet<CAD3DNode>();
            _graph.External.CollectDescendants(descendants);
            if (!descendants.OfType<FidMappedOperationNode>().ConcatFid2Uidx(out fid2uidx))
                return;

            var bmap = GeometryBoundaryMap.Create(descendants.OfType<GeometryNode>());
            if (bmap == null)
                return;

            uid2ign = bmap.UID2IGN.ToDictionary(kv => kv.Key, kv => kv.Value);
        }
    }
}
