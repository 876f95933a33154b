/*
 * Base action for geometry imports whose constructors only set the affects flags for the given
 * roles; its own Do and Undo do nothing and report failure.
 */
using devDept.Geometry;

namespace LORRAVIA
{
	public class ImportGeometryActionBase : UndoableAction
	{
		public ImportGeometryActionBase(CAD3DGraph graph, string role, string name) : base(name)
		{
			graph.SetAffectsFlagsForCommonActions(this, new string[] { role });
		}

		public ImportGeometryActionBase(CAD3DGraph graph, string[] roles, string name) : base(name)
		{
			graph.SetAffectsFlagsForCommonActions(this, roles);
		}

		public override bool Do()
		{
			return false;
		}

		public override bool Undo()
		{
			return false;
		}
	}
}
