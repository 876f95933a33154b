/*
 * Undoable command that lofts a surface through a list of curve nodes using a degree and two
 * end-cap flags, and assigns a role to the result. The first Do creates the loft node, and redo
 * re-adds the same node. Success hides the input curves. Undo removes the loft and shows again
 * only those inputs the graph reports as model leaves. Both directions ask the graph for a zoom
 * fit.
 */
using System.Collections.Generic;

namespace LORRAVIA
{
	public class LoftGeomAction : UndoableAction
	{
		/// <summary>
		/// Lofts through the curves in list order with the given degree; cap0 and cap1 close the
		/// first and last ends. The new node takes the role.
		/// </summary>
		public LoftGeomAction(CAD3DGraph graph, IList<ObservableIndexedGeometryNode> toLoft, int degree, bool cap0, bool cap1, string role) :
			base("Loft Geometry")
		{
			_graph = graph;
			_toLoft = toLoft;
			_degree = degree;
			_cap0 = cap0;
			_cap1 = cap1;
			_role = role;
			graph.SetAffectsFlagsForCommonActions(this);
		}

		public override bool Do()
		{
			bool retVal = false;
			Log = "";
			if (_newNode == null)
			{
				_newNode = _graph.addLoft(_toLoft, _degree, _cap0, _cap1, _role);
				if (_newNode == null)
				{
					// The log lists every input curve name, one per tab-indented line, so the user
					// can see which set could not be lofted.
					Log = "Failed to loft between\n";
					foreach (var csgn in _toLoft)
						Log += "\t" + csgn.Node.Name + "\n";
				}
				else
					retVal = true;
			}
			else
			{
				retVal = _graph.addExistingNode(_newNode);
				if (!retVal)
					Log = "Failed to add " + _newNode.Name;
			}
			if (retVal)
			{
				// Input curves are hidden only after the loft exists, and then a zoom fit is
				// requested.
				foreach (var csgn in _toLoft)
					csgn.Node.IsVisibleOverride = false;
				_graph.suggestZoomFit();
			}
			return retVal;
		}

		public override bool Undo()
		{
			bool retVal = false;
			Log = "";
			retVal = _graph.removeSubTreeFromGraph(_newNode);
			if (retVal)
			{
				foreach (var csgn in _toLoft)
				{
					// Only curves the graph reports as model leaves get their visibility back.
					// Other curves keep their current visibility.
					if (_graph.IsModelLeaf(csgn.Node))
						csgn.Node.IsVisibleOverride = true;
				}
				_graph.suggestZoomFit();
			}
			else
				Log = "Failed to remove " + _newNode.Name;
			return retVal;
		}

		#region Fields
		private CAD3DGraph _graph;
		private IList<ObservableIndexedGeometryNode> _toLoft;
		private int _degree;
		private LoftNode _newNode;
		private string _role;
		private bool _cap0;
		private bool _cap1;
		#endregion Fields
	}
}
