/*
 * Undoable command that adds one reverse-curve node covering all the given curves. The first Do
 * creates the node, and redo re-adds the same node. Success hides the input curves, and Undo
 * removes the node.
 */
using System.Collections.Generic;

namespace LORRAVIA
{
	public class ReverseCurveGeomAction : UndoableAction
	{
		public ReverseCurveGeomAction(CAD3DGraph graph, IList<ObservableIndexedGeometryNode> toReverse)
			: base("Reverse " + toReverse.Count.ToString() + " curves")
		{
			_graph = graph;
			_toReverse = toReverse;
			_newNode = null;
			graph.SetAffectsFlagsForCommonActions(this, null);
		}

		public override bool Do()
		{
			bool retVal = false;
			Log = "";
			if (_newNode == null)
			{
				// One node is made for the whole list, not one node per curve.
				_newNode = _graph.addReverseCurve(_toReverse);
				if (_newNode == null)
				{
					Log = "Failed to reverse\n";
					foreach (var csgn in _toReverse)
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
				foreach (var csgn in _toReverse)
					csgn.Node.IsVisibleOverride = false;
			}
			return retVal;
		}

		public override bool Undo()
		{
			bool retVal = false;
			Log = "";
			retVal = _graph.removeSubTreeFromGraph(_newNode);
			if (!retVal)
				Log = "Failed to remove " + _newNode.Name;
			// The input curves are made visible again even when removal failed.
			foreach (var csgn in _toReverse)
				csgn.Node.IsVisibleOverride = true;
			return retVal;
		}

		#region Fields
		private CAD3DGraph _graph;
		private IList<ObservableIndexedGeometryNode> _toReverse;
		private ReverseCurveNode _newNode;
		#endregion Fields
	}
}
