/*
 * Defines a placeholder derived geometry node for a joint surface, which passes all of its
 * construction data straight to the base node and only tags itself with a fixed file label.
 */
using FC = LORRAVIA;

namespace Examine3
{
	/// <summary>
	/// A placeholder derived geometry node for a joint surface.
	/// </summary>
	public partial class DummyRS3JointSurfaceNode : FC.DerivedGeometryNode
	{
		public const string DummyRS3JointSurfaceNodeLabel = "DummyRS3JointSurfaceNode";

		#region Constructors

		public DummyRS3JointSurfaceNode(string uid, string name, devDept.Eyeshot.Entities.Entity originalEntity, devDept.Eyeshot.Entities.Entity cleanEntity, FC.OperationNode parent, FC.CAD3DGraph graph)
			: base(uid, name, originalEntity, cleanEntity, parent, graph, true, true, null, null)
		{
			FileLabel = DummyRS3JointSurfaceNodeLabel;
		}

		#endregion Constructors
	}
}
