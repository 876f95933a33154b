/*
 * Defines an operation node in the CAD3DGraph that registers under the SequenceDesigner node type
 * and file label; its perform step reports success immediately.
 */
using System.Collections.Generic;

using devDept.Geometry;
using LORRAVIA.Serialization;

namespace LORRAVIA
{
    internal class SequenceDesignerNode : OperationNode
    {
        public SequenceDesignerNode(string uid, string name, GeometryNode tunnel, List<SeqDesignLineEntry> lines, List<SeqDesignRegionEntry> regions, CAD3DGraph graph)
            : base(uid, name, graph)
        {
            // Appended with +=, so the type string keeps whatever the base constructor set.
            this.NodeType += "SequenceDesigner";
            this.FileLabel = "SequenceDesignerNode";
        }

        public override bool perform()
        {
            return true;
        }
    }
}
