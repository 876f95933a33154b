using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using LORRAVIA;

namespace JointBlock_Model.Model
{
    /// <summary>
    /// Adds a set of joint traces to the model as one joint trace node.
    /// </summary>
    public class JointTraceOperationNode : OperationNode
    {
        public const string NodeFileLabel = "JointTraceOperationNode";

        public JointTraceOperationNode(string uid, string name, IEnumerable<LinearPath> traces, CAD3DGraph graph) : base(uid, name, graph)
        {
            FileLabel = NodeFileLabel;
            Traces = traces?.ToList() ?? new List<LinearPath>();
        }

        public IReadOnlyList<LinearPath> Traces { get; private set; }

        /// <summary>
        /// False when there are no traces.
        /// </summary>
        public override bool perform()
        {
            if (Traces.Count == 0)
                return false;

            clearChildren();
            string id = System.Guid.NewGuid().ToString();
            string name = GeomGraph.NodeNames.AddOrMakeUniqueName(id, "Joint Traces");
            var traceNode = new JointTraceNode(id, name, Traces, GeomGraph);
            traceNode.addParent(this);
            addChild(traceNode);
            return true;
        }
    }
}
