/*
 * Undoable edit that replaces an existing extrusion node with one rebuilt from the same profile
 * using a new direction, offset, depth and close-volume flag. Do removes the old node first, then
 * either builds the new extrusion once or re-adds the one built earlier. On the first build, the
 * old node's downstream subgraph is reapplied onto the new node. Undo swaps the nodes back.
 */
using devDept.Geometry;
using System.Collections.Generic;

namespace LORRAVIA
{
	public class ExtrudeEditGeomAction : UndoableAction
	{
		public ExtrudeEditGeomAction(CAD3DGraph graph, ExtrusionNode oldNode, Vector3D newDirection, double newOffset, double newDepth, bool close_volume)
			: base("Edit extrusion of " + oldNode.Parents.Count.ToString() + " curves")
		{
			_graph = graph;
			_oldNode = oldNode;
			_newDirection = newDirection;
			_newOffset = newOffset;
			_newDepth = newDepth;
			_close_volume = close_volume;
			_newNode = null;
			graph.SetAffectsFlagsForCommonActions(this, oldNode.Role);
		}

		public override bool Do()
		{
			bool retVal = false;
			Log = "";
			// The old node is removed on every Do, including redo. If that removal fails, nothing
			// is added and Do returns false.
			retVal = _graph.removeSubTreeFromGraph(_oldNode);
			if (retVal)
			{
				if (_newNode == null)
				{
					GeometryNode profile = _oldNode.Profile;
					_newNode = _graph.addExtrusion(profile, _newDirection, _newOffset, _newDepth, _close_volume, null);
					if (_newNode == null)
					{
						retVal = false;
						Log = "Failed to edit extrusion";
						// A failed rebuild puts the old extrusion back so the graph is left as it
						// was.
						_graph.addExistingNode(_oldNode);
					}
					else
					{
						retVal = true;
						var oldChildren = _oldNode.Children;
						var newChildren = _newNode.Children;
						// Only the first child is mapped from old to new. The old children are
						// then topologically sorted and replayed with that mapping, so operations
						// that used the old extrusion now act on the new one.
						var convert = new Dictionary<CAD3DNode, CAD3DNode>();
						convert.Add(oldChildren[0], newChildren[0]);
						IList<CAD3DNode> order;
						CAD3DGraph.topoSort(oldChildren, true, true, out order);
						_graph.reapplySubgraph(order, convert);
					}
				}
				else
				{
					retVal = _graph.addExistingNode(_newNode);
					if (!retVal)
						Log = "Failed to redo extrusion";
				}
			}
			else
				Log = "Failed to undo existing extrusion";
			return retVal;
		}

		public override bool Undo()
		{
			bool retVal = false;
			Log = "";
			retVal = _graph.removeSubTreeFromGraph(_newNode);
			if (retVal)
			{
				retVal = _graph.addExistingNode(_oldNode);
				if (!retVal)
					Log = "Failed to revert to previous extrusion";
			}
			else
				Log = "Failed to undo extrusion";
			return retVal;
		}

		#region Fields
		private CAD3DGraph _graph;
		private ExtrusionNode _oldNode;
		private Vector3D _newDirection;
		private double _newOffset;
		private double _newDepth;
		private bool _close_volume;
		private ExtrusionNode _newNode;
		#endregion Fields

		/// <summary>
		/// This stays null until the first successful Do.
		/// </summary>
		public ExtrusionNode NewNode
		{
			get
			{
				return _newNode;
			}
		}
	}
}
