/*
 * Refreshes the geometry arguments, then asks the graph for an external conditioner node; it
 * succeeds only when the graph exists and returns one.
 */
using EntityOperators;

namespace LORRAVIA
{
    public class ConditionExternalAction : PartitionExternalAction
    {
        public ConditionExternalAction(CAD3DGraph graph) : base(graph, null, null) { }

        protected override bool addNode()
        {
            updateGeomArgs();
            var o = _graph?.addExternalConditioner(GeomArgs, Worker);
            // The created node is kept in _op.
            return (_op = o) != null ;
        }
    }
}
