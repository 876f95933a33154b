/*
 * Defines a derived geometry node for discharge sections. It takes the discharge role and always
 * reports the graph's water group as its group role.
 */
using devDept.Eyeshot;
using devDept.Geometry;
using devDept.Graphics;
using devDept.Eyeshot.Entities;

using LORRAVIA;


namespace LORRAVIA
{
    public class DischargeSectionGeometryNode : DerivedGeometryNode
    {
        /// <summary>
        /// Both constructors pass false for the same base flag and set the same file label and
        /// role. They differ only in the entities and label they hand to the base.
        /// </summary>
        public DischargeSectionGeometryNode(string uid, string name, Entity dummy, Entity surface, OperationNode parent, CAD3DGraph graph, bool initializeLater)
            : base(uid, name, dummy, surface, parent, graph, false, initializeLater)
        {
            FileLabel = "DischargeSectionGeometryNode";
            Role = CAD3DGraph.DISCHARGE_ROLE;
        }

        public DischargeSectionGeometryNode(string uid, string name, Entity origEnt, Entity cleanEnt, LabelModel label, OperationNode parent, CAD3DGraph graph, bool initializeLater) : base(uid, name, origEnt, cleanEnt, label, parent, graph, false, initializeLater)
        {
            FileLabel = "DischargeSectionGeometryNode";
            Role = CAD3DGraph.DISCHARGE_ROLE;
        }
        /// <summary>
        /// Fixed to the graph's water group name; GetGroupRole overrides the base method to return
        /// it.
        /// </summary>
        public string GroupRole
        {
            get
            {
                return CAD3DGraph.WATER_GROUP_NAME;
            }
        }

        public override string GetGroupRole()
        {
            return GroupRole;
        }
    }

}
