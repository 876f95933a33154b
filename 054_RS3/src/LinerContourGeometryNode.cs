/*
 * Surface query node under a liner contour operation. When intersected with the mesh, it takes the
 * planar stack section layers belonging to the operation's liner geometry node from that
 * operation's liner results metadata.
 */
using LORRAVIA;

using System.Collections.Generic;

namespace RS3
{
    public class LinerContourGeometryNode : SurfaceQueryNode
    {
        public LinerContourGeometryNode(string uid, string name, CAD3DGraph graph, LinerContourOperationNode parentOperation, bool initializeLater)
            : this(uid, name, null, graph, parentOperation, initializeLater)
        {
        }

        public LinerContourGeometryNode(string uid, string name, LabelModel label, CAD3DGraph graph, LinerContourOperationNode parentOperation, bool initializeLater)
            : base(uid, name, label, graph, 1, false, initializeLater)
        {
            FileLabel = "LinerContourGeometryNode";
            // A null parent operation reserves no parent slot and leaves ParentOperation unset,
            // while IntersectWithMesh casts it to LinerContourOperationNode.
            if (parentOperation is not null)
            {
                //Make sure we have enough room for one parent
                this.growParents(1);
                ParentOperation = parentOperation;
            }

            // Null until IntersectWithMesh assigns the layer IDs.
            LayerIDs = null;
        }

        public override void getRequiredSolidDataTypes(HashSet<ulong> requiredSolidDataTypes)
        {
            requiredSolidDataTypes.Add(47ul);
        }

        public HashSet<ResultsLinersMetaData.LinerPlanarStackSectionLayerIdentifier> LayerIDs { get; private set; }

        /// <summary>
        /// Gets the UID that should be used for the LinerContourGeometryNode off the given liner geometry node.
        /// </summary>
        public static string getLinerContourGeometryNodeID(LinerGeometryNode linerNode) => "geom-" + linerNode.UID;

        public override void IntersectWithMesh()
        {
            LinerContourOperationNode contour = (LinerContourOperationNode)ParentOperation;
            ResultsLinersMetaData data = contour.LinersResultsMetaData;
            // The lookup key is the liner node's UID, the same one the helper prefixes with geom-
            // to name this node.
            LayerIDs = data.getLayerIDsForLinerGeometryNode(contour.LinerNode.UID);
        }
    }
}
