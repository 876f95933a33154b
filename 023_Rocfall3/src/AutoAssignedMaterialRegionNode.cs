/*
 * Shows auto-assigned material data as a surface query node that attaches its
 * AutoAssignedMaterialRegionData to the project's first stage and has a fixed display name.
 */
using LORRAVIA;

namespace Rocfall3
{
    public class AutoAssignedMaterialRegionNode : SurfaceQueryNode
    {
        public const string NodeFileLabel = "AutoAssignedMaterialRegionNode";
        public AutoAssignedMaterialRegionNode(string uid, string name, LabelModel label, CAD3DGraph graph, bool initializeLater, AutoAssignedMaterialRegionData aamrd)
            : base(uid, name, label, graph, -1, false, initializeLater)
        {
            FileLabel = NodeFileLabel;

            // The project needs at least one stage here.
            Stage initialStage = graph.StagedProject.Stages[0];
            AppliedProperties.Add(initialStage, aamrd);
            AssignedData = aamrd;
            CanEditNodeName = false;
        }

        override public void IntersectWithMesh() { }

        /// <summary>
        /// Declared with new, so only code that uses this type sees the fixed name. Calls through
        /// the base type get the base Name.
        /// </summary>
        public new string Name
        {
            get { return "Auto Assigned Materials View"; }
        }


        public AutoAssignedMaterialRegionData AssignedData { get; set; }
    }
}
