/*
 * Derived node that holds a water surface produced under a parent operation node. Both
 * constructors set the water-surface file label and role. Its stage-0 property accessor and group
 * role follow the same pattern as WaterSurfaceByLocationNode.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using LORRAVIA.StageFactors;


namespace LORRAVIA
{
    public class WaterSurfaceGeometryNode: DerivedGeometryNode
    {
        public const string NodeFileLabel = "WaterSurfaceGeometryNode";
        public WaterSurfaceGeometryNode(string uid, string name, Entity dummy, Entity surface, OperationNode parent, CAD3DGraph graph, bool initializeLater) 
            : base(uid, name, dummy, surface, parent, graph, false, true)
        {
            FileLabel = NodeFileLabel;
            Role = CAD3DGraph.WATERSURFACE_ROLE;
        }
        public WaterSurfaceGeometryNode(string uid, string name, Entity origEnt, Entity cleanEnt, LabelModel label, OperationNode parent, CAD3DGraph graph, bool initializeLater)
            : base(uid, name, origEnt, cleanEnt, label, parent, graph, false, true)
        {
            FileLabel = NodeFileLabel;
            Role = CAD3DGraph.WATERSURFACE_ROLE;
        }
        /// <summary>
        /// The cast gives null when the first stage's property is not WaterSurfaceData.
        /// </summary>
        public WaterSurfaceData current_property => AppliedProperties[GeomGraph.StagedProject.Stages[0]] as WaterSurfaceData;
        /// <summary>
        /// Hidden by `new`, so code typed as the base reads the base GroupRole. Use GetGroupRole
        /// for the water group.
        /// </summary>
        new public string GroupRole => CAD3DGraph.WATER_GROUP_NAME;
        public override string GetGroupRole()
        {
            return GroupRole;
        }
    }
}
