/*
 * Geometry node for a slope limit area. Its stipple pattern and line weight default to solid and
 * 2, and are copied from an existing node of the same type when one is passed in. Unlike its
 * sibling node types, it uses the labelled base constructor with a null label, and it appends to
 * NodeType instead of replacing it.
 */
using devDept.Eyeshot.Entities;

namespace Slide3
{
    public class SlopeLimitAreaNode : SlopeLimitGeometryNode
    {
        public const string FILE_LABEL = "SlopeLimitAreaNode";
        public SlopeLimitAreaNode(string uid, string name, Entity origEnt, Entity cleanEnt, LORRAVIA.OperationNode parent, LORRAVIA.CAD3DGraph graph, bool initializeLater, SlopeLimitAreaNode node)
            : base(uid, name, origEnt, cleanEnt, null, parent, graph, initializeLater)
        {
            NodeType = NodeType + "SlopeLimitArea";
            FileLabel = FILE_LABEL;
            _pattern = LORRAVIA.StipplePattern.SOLID;
            Role = LORRAVIA.CAD3DGraph.SLOPELIMITAREA_ROLE;
            _lineWeight = 2;

            // When an operation parent is given, one parent slot is added before ParentOperation
            // is set.
            if (parent != null)
            {
                growParents(1);
                ParentOperation = parent;
            }
            if (node != null)
            {
                _pattern = node.Pattern;
                _lineWeight = node.LineWeight;
            }
        }

        private LORRAVIA.StipplePattern _pattern;
        private float _lineWeight;

        public LORRAVIA.StipplePattern Pattern { get { return _pattern; } set { _pattern = value; } }
        public float LineWeight { get { return _lineWeight; } set { _lineWeight = value; } }
    }
}
