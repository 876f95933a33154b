/*
 * A geometry node given the discharge role. It reports the water group name as its group role.
 */
using devDept.Eyeshot.Entities;

namespace LORRAVIA
{
	public class DischargeSectionGeometryNode : DerivedGeometryNode
	{
		/// <summary>
		/// Both constructors pass false for the same base flag and set the same file label and
		/// role; they differ only in which entities and label they hand on.
		/// </summary>
		public DischargeSectionGeometryNode(string uid, string name, Entity dummy, Entity surface, OperationNode parent, CAD3DGraph graph, bool initializeLater)
			: base(uid, name, dummy, surface, parent, graph, false, initializeLater)
		{
			FileLabel = "DischargeSectionGeometryNode";
			Role = CAD3DGraph.DISCHARGE_ROLE;
		}

		public DischargeSectionGeometryNode(string uid, string name, Entity origEnt, Entity cleanEnt, LabelModel label, OperationNode parent, CAD3DGraph graph, bool initializeLater)
			: base(uid, name, origEnt, cleanEnt, label, parent, graph, false, initializeLater)
		{
			FileLabel = "DischargeSectionGeometryNode";
			Role = CAD3DGraph.DISCHARGE_ROLE;
		}

		/// <summary>
		/// Fixed for every instance; GetGroupRole returns it so callers using the base type see the
		/// water group.
		/// </summary>
		public string GroupRole
		{
			get { return CAD3DGraph.WATER_GROUP_NAME; }
		}

		public override string GetGroupRole()
		{
			return GroupRole;
		}
	}
}
