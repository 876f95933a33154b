/*
 * Union variant that changes only the graph call. It asks the graph for a
 * collapse-material-boundary node and returns the OperationNode entries found by enumerating it,
 * so UnionGeomAction's Do, Undo and visibility handling apply unchanged.
 */
using System.Collections.Generic;
using Deswik.Duf;
using static CM2Util.VolumeSkin;
using EntityOperators;
using System.Linq;

namespace LORRAVIA
{
    public class CollapseMaterialBoundaryAction : UnionGeomAction
    {
        public CollapseMaterialBoundaryAction(CAD3DGraph graph, IList<GeometryNode> volumes)
            : base(graph, volumes)
        {
            Name = "Collapse Material Boundary";
        }

        protected override IList<OperationNode> addNode()
        {
            var node = _graph.addCollapseMaterialBoundary(_volumes, GeomArgs, Worker);
            if (node == null)
            {
                return null;
            }

            // The returned node is expanded, and only OperationNode entries are kept for the base
            // class to add and remove.
            var nodes = node.GetEnumerable();
            if (nodes == null)
            {
                return null;
            }

            var ops = nodes.OfType<OperationNode>();
            if (ops == null)
            {
                return null;
            }

            return ops.ToArray();
        }
    }
}
