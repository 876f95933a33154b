using LORRAVIA;

using System.Linq;

namespace RS3
{
    /// <summary>
    /// Query operation that owns one results contour node for a single liner.
    /// </summary>
    public class LinerContourOperationNode : OperationNode, IValidChildNodeOfModelLeaf, ITaggable
    {
        public LinerContourOperationNode(string uid, string name, LinerGeometryNode linerGeometryNode, ResultsLinersMetaData linersResultsMetaData, CAD3DGraph graph)
            : base(uid, name, graph)
        {
            Role = CAD3DGraph.QUERY_ROLE;
            FileLabel = "LinerContourOperationNode";
            LinersResultsMetaData = linersResultsMetaData;
            // The liner must be the first parent; LinerNode casts Parents[0].
            this.addParent(linerGeometryNode);
        }

        public override bool perform()
        {
            // Clears the previous output so repeated performs do not duplicate contour children.
            clearChildren();

            // The child UID is derived from the liner UID, so each liner keeps one stable contour
            // node. Single() requires exactly one parent.
            CAD3DNode linerContours = new LinerContourGeometryNode(LinerContourGeometryNode.getLinerContourGeometryNodeID(LinerNode), Parents.Single().Name + " Results", GeomGraph, this, false);
            this.addChild(linerContours);

            return true;
        }

        /// <summary>
        /// Gets the liner geometry node against which to take quick queries.
        /// </summary>
        public LinerGeometryNode LinerNode => (LinerGeometryNode)Parents.ElementAt(0);

        public ResultsLinersMetaData LinersResultsMetaData { get; private set; }

        /// <summary>
        /// Gets the UID that should be used for the LinerContourOperationNode off the given liner geometry node.
        /// </summary>
        public static string getLinerContourOperationNodeID(LinerGeometryNode linerNode) => "op-" + linerNode.UID;
    }
}
