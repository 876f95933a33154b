/*
 * Operation node that turns one liner or joint surface geometry node into a single child geometry
 * node for interface result contours. The geometry node is its only parent and is read back
 * through LinerOrJointGeometryNode. perform rebuilds the child from that parent, and the child
 * later reads the stored joint results metadata through this operation. Static helpers fetch the
 * applied property and the installation duration of a liner or joint surface, and build
 * deterministic UIDs from a geometry node's UID.
 */
using devDept.Geometry;

using LORRAVIA;

using System.Linq;

namespace RS3
{
    public class JointContourOperationNode : LORRAVIA.OperationNode, IValidChildNodeOfModelLeaf, ITaggable
    {
        public JointContourOperationNode(string uid, string name, GeometryNode linerOrJointGeometryNode, ResultsJointsMetaData jointsResultsMetaData, CAD3DGraph graph)
            : base(uid, name, graph)
        {
            Role = CAD3DGraph.QUERY_ROLE;
            FileLabel = "JointContourOperationNode";
            JointsResultsMetaData = jointsResultsMetaData;
            // The geometry node becomes the first parent, which LinerOrJointGeometryNode and
            // perform rely on.
            this.addParent(linerOrJointGeometryNode);
        }

        public static bool isValidJointGeometryNodeType(GeometryNode node)
        {
            return node is LinerGeometryNode || node is JointSurfaceGeometryNode;
        }

        public override bool perform()
        {
            // Old children are cleared first, so repeated calls leave one child; Single throws
            // unless the node has exactly one parent.
            clearChildren();

            // The child UID comes from the parent UID, so each run rebuilds a node with the same
            // UID; for example, parent UID abc gives geom-interfaces-abc.
            CAD3DNode jointContours = new JointContourGeometryNode(JointContourGeometryNode.getJointContourGeometryNodeID(LinerOrJointGeometryNode), Parents.Single().Name + " Interface Results", GeomGraph, this, false);
            this.addChild(jointContours);

            return true;
        }

        /// <summary>
        /// Gets the liner geometry node against which to take quick queries.
        /// </summary>
        public GeometryNode LinerOrJointGeometryNode => (GeometryNode)Parents.ElementAt(0);

        /// <summary>
        /// Gets the PropertyData object of the liner property that is applied to this liner.
        /// </summary>
        public PropertyData getAppliedProperty()
        {
            return getAppliedProperty(LinerOrJointGeometryNode);
        }

        /// <summary>
        /// Gets the PropertyData object of the liner property that is applied to this liner.
        /// </summary>
        public static PropertyData getAppliedProperty(GeometryNode linerOrJointGeometryNode)
        {
            PropertyData prop = null;

            // Liners take the property from their LinerOperationNode parent operation and joint
            // surfaces from their interface property; any other node type yields null.
            LinerGeometryNode linerGeom = linerOrJointGeometryNode as LinerGeometryNode;
            if (linerGeom is not null)
            {
                prop = ((LinerOperationNode)linerGeom.ParentOperation).AppliedProperty;
            }
            else
            {
                JointSurfaceGeometryNode jointGeom = linerOrJointGeometryNode as JointSurfaceGeometryNode;
                if (jointGeom is not null)
                {
                    prop = jointGeom.InterfaceProperty;
                }
            }
            return prop;
        }

        public static BoundaryApplicationDuration getDuration(GeometryNode linerOrJointGeometryNode)
        {
            BoundaryApplicationDuration duration = null;

            LinerGeometryNode linerGeom = linerOrJointGeometryNode as LinerGeometryNode;
            if (linerGeom is not null)
            {
                duration = ((LinerOperationNode)linerGeom.ParentOperation).Duration;
            }
            else
            {
                JointSurfaceGeometryNode jointGeom = linerOrJointGeometryNode as JointSurfaceGeometryNode;
                if (jointGeom is not null)
                {
                    // Joint surfaces get a new duration built from their install and removal
                    // stages; liners reuse their operation's duration, and other node types yield
                    // null.
                    duration = new BoundaryApplicationDuration(jointGeom.JointInstallStage, jointGeom.JointRemovalStage);
                }
            }
            return duration;
        }

        public ResultsJointsMetaData JointsResultsMetaData { get; private set; }
        

        /// <summary>
        /// Gets the UID that should be used for the JointContourOperationNode off the given liner or joint geometry node.
        /// </summary>
        public static string getJointContourOperationNodeID(GeometryNode linerOrJointNode) => "op-interfaces-" + linerOrJointNode.UID;
    }
}
