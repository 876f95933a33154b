using devDept.Eyeshot.Entities;
using LORRAVIA;

namespace JointBlock_Model.Model
{
    /// <summary>
    /// A joint drawn by the user as a surface, with the joint property it takes. The surface is
    /// read at once when a project opens: the results' joints are matched to it while it loads.
    /// </summary>
    public class JointSurfaceGeometryNode : GeometryNode, LORRAVIA.DataModel.IAmRequiredImmediately
    {
        public const string NodeFileLabel = "JointSurfaceGeometryNode";

        public JointSurfaceGeometryNode(string uid, string name, Mesh surface, JointData jointProperty, CAD3DGraph graph)
            : base(uid, name, surface, graph, false, false)
        {
            FileLabel = NodeFileLabel;
            Role = CAD3DGraph.JOINTSURFACE_ROLE;
            if (jointProperty != null)
            {
                foreach (Stage s in graph.StagedProject.Stages)
                    ApplyProperty(s, jointProperty);
            }
        }

        /// <summary>
        /// The joint property applied in the first stage.
        /// </summary>
        public JointData JointProperty => AppliedProperties?.GetFirstOfType<JointData>();
    }
}
