/*
 * Defines a graph node with no geometry: it passes null to two base arguments, takes the
 * construction role and is hidden from the visibility tree.
 */
using System;

namespace LORRAVIA
{
    public class GeometryLessNode : GeometryNode{

        public GeometryLessNode(string uid, string name, CAD3DGraph g)
            : base(uid, name, null,null, g, false, false){
            NodeType += "GeometryLessNode";
            FileLabel = "GeometryLessNode";
            Role = CAD3DGraph.CONSTRUCTION_ROLE;
            hide_from_visibility_tree = true;

        }
        public override OperationNode ParentOperation {
            get { return null;}
            // Reads always return null, and any assignment throws.
            protected set { throw new Exception("GeometryLessNode has no ParentOperation"); }
        }
    }
}
