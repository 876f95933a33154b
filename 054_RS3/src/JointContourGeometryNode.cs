/*
 * Surface query node that sits under a joint contour operation. When it is intersected with the
 * mesh, it looks up, in that operation's joint results metadata, which planar stack section layers
 * belong to the joint or liner geometry the operation was built on.
 */
using LORRAVIA;
using System.Collections.Generic;

namespace RS3
{
    public class JointContourGeometryNode : SurfaceQueryNode
    {
        public JointContourGeometryNode(string uid, string name, CAD3DGraph graph, JointContourOperationNode parentOperation, bool initializeLater)
            : this(uid, name, null, graph, parentOperation, initializeLater)
        {
        }

        public JointContourGeometryNode(string uid, string name, LabelModel label, CAD3DGraph graph, JointContourOperationNode parentOperation, bool initializeLater)
            : base(uid, name, label, graph, 2, false, initializeLater)
        {
            FileLabel = "JointContourGeometryNode";
            // With a null parent operation no parent slot is reserved and ParentOperation stays
            // unset, so IntersectWithMesh needs a node built with a parent operation.
            if (parentOperation is not null)
            {
                //Make sure we have enough room for one parent
                this.growParents(1);
                ParentOperation = parentOperation;
            }

            // Layer IDs stay null until IntersectWithMesh fills them.
            LayerIDs = null;
        }

        public override void getRequiredSolidDataTypes(HashSet<ulong> requiredSolidDataTypes)
        {
            requiredSolidDataTypes.Add(47ul);
        }

        public HashSet<ResultsJointsMetaData.JointPlanarStackSectionLayerIdentifier> LayerIDs { get; private set; }

        /// <summary>
        /// Gets the UID that should be used for the JointContourGeometryNode off the given liner or joint geometry node.
        /// </summary>
        public static string getJointContourGeometryNodeID(GeometryNode linerOrJointNode) => "geom-interfaces-" + linerOrJointNode.UID;

        public override void IntersectWithMesh()
        {
            // ParentOperation must be a JointContourOperationNode here.
            JointContourOperationNode contour = (JointContourOperationNode)ParentOperation;
            ResultsJointsMetaData data = contour.JointsResultsMetaData;
            LayerIDs = data.getLayerIDsForJointGeometryNode(contour.LinerOrJointGeometryNode.UID);
        }
    }
}
