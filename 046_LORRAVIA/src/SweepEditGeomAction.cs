/*
 * Undoable edit that replaces an existing sweep node with one rebuilt from the same profile and
 * rail using new close, reverse, profile-point, normal and roll-angle settings. Do first removes
 * the old sweep. The first run builds the replacement and reapplies the old node's downstream
 * subgraph onto it, and later runs re-add the stored replacement. Undo removes the replacement and
 * restores the old node. Both nodes are kept for the life of the action, so Do and Undo can
 * alternate.
 */
using devDept.Geometry;
using System.Collections.Generic;

namespace LORRAVIA
{
	public class SweepEditGeomAction : UndoableAction
	{
		public SweepEditGeomAction(CAD3DGraph graph, SweepNode oldNode, bool close_volume, bool reverse_path, Point2D newProfilePoint, Vector3D newProfileNormal, double newProfileRollAngleRadians)
			: base("Edit sweep of " + oldNode.Profile.Name + " along " + oldNode.Rail.Name)
		{
			_graph = graph;
			_oldNode = oldNode;
			_new_close_volume = close_volume;
			_new_reverse_path = reverse_path;
			_newProfilePoint = newProfilePoint;
			_newProfileNormal = newProfileNormal;
			_newProfileRollAngleRadians = newProfileRollAngleRadians;
			_newNode = null;
			graph.SetAffectsFlagsForCommonActions(this, oldNode.Profile.Role);
		}

		public override bool Do()
		{
			bool retVal = false;
			Log = "";
			// The old sweep leaves the graph on every Do, redo included. A failure here stops the
			// action before anything new is added.
			retVal = _graph.removeSubTreeFromGraph(_oldNode);
			if (retVal)
			{
				if (_newNode == null)
				{
					GeometryNode profile = _oldNode.Profile;
					GeometryNode rail = _oldNode.Rail;
					// No property is passed, unlike a fresh sweep, which applies the role's
					// default property.
					_newNode = _graph.addSweep(profile, rail, _new_close_volume, _new_reverse_path, _newProfilePoint, _newProfileNormal, _newProfileRollAngleRadians, null);
					if (_newNode == null)
					{
						retVal = false;
						// When the rebuild fails, the old sweep is restored so the model does not
						// lose the geometry.
						_graph.addExistingNode(_oldNode);
						Log = "Failed to edit sweep";
					}
					else
					{
						retVal = true;
						var oldChildren = _oldNode.Children;
						var newChildren = _newNode.Children;
						// The old first child is mapped to the new first child. The old children
						// are then replayed in topological order, so operations built on the old
						// sweep are rebuilt against the new one.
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
					if(!retVal)
						Log = "Failed to redo sweep";
				}
			}
			else
				Log = "Failed to undo existing sweep";
			return retVal;
		}

		public override bool Undo()
		{
			bool retVal = false;
			Log = "";
			// Undo works in two steps, and the old node is re-added only if the new one was
			// removed.
			retVal = _graph.removeSubTreeFromGraph(_newNode);
			if (retVal)
			{
				retVal = _graph.addExistingNode(_oldNode);
				if (!retVal)
					Log = "Failed to revert to previous sweep";
			}
			else
				Log = "Failed to undo sweep";
			return retVal;
		}

		#region Fields
		private CAD3DGraph _graph;
		private SweepNode _oldNode;
		private bool _new_close_volume;
		private bool _new_reverse_path;
		private Point2D _newProfilePoint;
		private Vector3D _newProfileNormal;
		private double _newProfileRollAngleRadians;
		private SweepNode _newNode;
		#endregion Fields

		/// <summary>
		/// This is null until the first successful Do. After that it is the replacement sweep.
		/// </summary>
		public SweepNode NewNode
		{
			get
			{
				return _newNode;
			}
		}
	}
}
