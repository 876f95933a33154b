/*
 * Geometry node marking a discharge section derived from an operation's output. Both constructors
 * pass through to the derived-geometry base and then set the same file label and the discharge
 * role. The second constructor takes original and clean entities plus a label model instead of a
 * dummy and a surface. The node reports the water group as its group role and returns itself as
 * the discharge section node.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using LORRAVIA;

namespace RS3
{
    public class DischargeSectionGeometryNode : DerivedGeometryNode, IDischargeSectionGeometry
    {
        public DischargeSectionGeometryNode(string uid, string name,
            Entity dummy, Entity surface,
            OperationNode parent, CAD3DGraph graph,
            bool initializeLater)
            : base(uid, name, dummy, surface, parent, graph, false, initializeLater)
        {
            FileLabel = "DischargeSectionGeometryNode";
            Role = CAD3DGraph.DISCHARGE_ROLE;
        }

        public DischargeSectionGeometryNode(string uid, string name,
            Entity origEnt, Entity cleanEnt, LabelModel label,
            OperationNode parent, CAD3DGraph graph,
            bool initializeLater)
            : base(uid, name, origEnt, cleanEnt, label, parent, graph, false, initializeLater)
                
        {
            FileLabel = "DischargeSectionGeometryNode";
            Role = CAD3DGraph.DISCHARGE_ROLE;
        }

        #region IDischargeSectionGeometry Implementation
        public GeometryNode DischargeSectionNode { get { return this; } }

        public string GroupRole
        {
            get { return CAD3DGraph.WATER_GROUP_NAME; }
        }
        /// <summary>
        /// Overrides the base group role so this node is grouped with the water items.
        /// </summary>
        public override string GetGroupRole()
        {
            return GroupRole;
        }
        #endregion // IDischargeSectionGeometry Implementation
    }
}
