/*
 * Rewires the graph without computing any geometry. perform clears this node's children, then
 * connects the stored rgns as inputs and lgns as results through ConnectNodesToOperation, and adds
 * only this node.
 */
using System.Linq;
using System.Collections.Generic;
using EntityOperators;
using EntityOperators.Map;

namespace LORRAVIA
{
    public class ExternalGraphSimplificationOperationNode : FidMappedOperationNode, IExternalModifier, ITaggable
    {
        private IEnumerable<GeometryNode> _rgns;
        private IEnumerable<GeometryNode> _lgns;

        public ExternalGraphSimplificationOperationNode(string uid, string name, CAD3DGraph graph, IEnumerable<GeometryNode> rgns, IEnumerable<GeometryNode> lgns, KeyedHashset<(string, int), (string, int)> fid2uidx) : base(uid, name, graph)
        {
            NodeType += nameof(ExternalGraphSimplificationOperationNode);
            FileLabel = nameof(ExternalGraphSimplificationOperationNode);
            _rgns = rgns;
            _lgns = lgns;
            // The face-ID map is supplied by the caller instead of being built with
            // GenerateFid2Uidx.
            Fid2Uidx = fid2uidx;
        }

        public override bool perform()
        {
            // Both lists must be non-null and non-empty; otherwise nothing is cleared or changed.
            if (_rgns == null || !_rgns.Any() || _lgns == null || !_lgns.Any()) { return false; }
            clearChildren();
            var newn = this.GetEnumerable();
            return this.ConnectNodesToOperation(_rgns, _lgns, newn, GeomGraph.addNodesWritable, GeomGraph, true);
        }
    }
}
