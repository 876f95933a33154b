/*
 * Geometry node built by the slope limit operation for an open surface whose property has plan
 * projection turned off. It holds a stipple pattern and line weight, defaulting to solid and 2.
 * These are copied from a template node of the same type when one is passed in.
 */
using devDept.Eyeshot.Entities;

namespace Slide3
{
    public class SlopeLimitNonProjectionSurfaceNode : SlopeLimitGeometryNode
    {
        public const string FILE_LABEL = "SlopeLimitNonProjectionSurfaceNode";

        public SlopeLimitNonProjectionSurfaceNode(string uid, string name, Entity dummy, Entity surface,
            LORRAVIA.OperationNode parent, LORRAVIA.CAD3DGraph graph, bool initializeLater, SlopeLimitNonProjectionSurfaceNode node)
            : base(uid, name, dummy, surface, parent, graph, false)
        {
            NodeType = "SlopeLimitNonProjectionSurface";
            FileLabel = FILE_LABEL;
            Role = LORRAVIA.CAD3DGraph.SLOPELIMITNPSURFACE_ROLE;
            _pattern = LORRAVIA.StipplePattern.SOLID;
            _lineWeight = 2;

            // A template node, when given, overrides both display defaults.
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
