using System.Collections.Generic;
using devDept.Eyeshot.Entities;
using LORRAVIA;

namespace JointBlock_Model.Model
{
    /// <summary>
    /// The traces of the joints on the model's surfaces, as polylines. Traces are computed from
    /// the joints and the external, so the node is removed when either changes.
    /// </summary>
    public class JointTraceNode : GeometryNode
    {
        public const string NodeFileLabel = "JointTraceNode";

        public JointTraceNode(string uid, string name, IEnumerable<Entity> traces, CAD3DGraph graph)
            : base(uid, name, traces, null, graph, false, false)
        {
            FileLabel = NodeFileLabel;
        }
    }
}
