/*
 * Geometry node built by the slope limit operation when the parent entity is a volume. It keeps
 * its own stipple pattern and line weight, defaulting to solid and 2. These are overridden from a
 * node passed in as a template.
 */
using devDept.Eyeshot.Entities;

namespace Slide3
{
    public class SlopeLimitEntityNode : SlopeLimitGeometryNode
    {
        public const string FILE_LABEL = "SlopeLimitEntityNode";

        public SlopeLimitEntityNode(string uid, string name, Entity dummy, Entity surface, 
            LORRAVIA.OperationNode parent, LORRAVIA.CAD3DGraph graph, bool initializeLater, SlopeLimitEntityNode node)
            : base(uid, name, dummy, surface, parent, graph, false)
        {
            NodeType = "SlopeLimitEntity";
            FileLabel = FILE_LABEL;
            Role = LORRAVIA.CAD3DGraph.SLOPELIMITENTITY_ROLE;
            _pattern = LORRAVIA.StipplePattern.SOLID;
            _lineWeight = 2;

            // A template node, when given, replaces both display defaults set just above.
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
