using devDept.Eyeshot.Entities;
using LORRAVIA;

namespace Rocfall3
{
    /// <summary>
    /// Stores the rock paths as an edge
    /// </summary>
    public class RockPathsNode : QueryNode
    {
        /// <summary>
        /// This label is shared with the surface result node's label.
        /// </summary>
        public const string NodeFileLabel = "SurfaceResultNode";
        public RockPathsNode(string uid, string name, CAD3DGraph graph, bool initializeLater) : 
            base(uid, name, (Entity)null, (Entity)null, graph, -1, true, initializeLater)
        {
            Role = CAD3DGraph.RESULT_ROLE;
            FileLabel = NodeFileLabel;
        }

        /// <summary>
        /// Left empty on purpose: the node only carries rock trajectories and has no geometry to
        /// intersect.
        /// </summary>
        public override void IntersectWithMesh()
        {
            //Doesn't need an intersection, it's just a container to pass the rock trajectories back to the ProjectManager/Dialog.
        }
    }
}
