/*
 * Undoable command that sweeps a profile node along a rail node with close, reverse,
 * profile-point, normal and roll-angle settings. The result gets the graph's default property for
 * the profile's role. The first Do builds the sweep node, and redo re-adds the same node. Success
 * hides both profile and rail. Undo removes the sweep and shows them again.
 */
using devDept.Geometry;

namespace LORRAVIA
{
	public class SweepGeomAction : UndoableAction
	{
		public SweepGeomAction(CAD3DGraph graph, GeometryNode profile, GeometryNode rail, bool close_volume, bool reverse_path, Point2D profilePoint, Vector3D profileNormal, double profileRollAngleRadians)
			: base("Sweep " + profile.Name + " along " + rail.Name)
		{
			_graph = graph;
			_profile = profile;
			_rail = rail;
			_close_volume = close_volume;
			_reverse_path = reverse_path;
			_profilePoint = profilePoint;
			_profileNormal = profileNormal;
			_profileRollAngleRadians = profileRollAngleRadians;
			_newNode = null;
			// The default property is fetched once, at construction, so it stays fixed across
			// redo.
			_appliedProperty = _graph.GetDefaultProperty(profile.Role);
			graph.SetAffectsFlagsForCommonActions(this, profile.Role);
		}

		public override bool Do()
		{
			bool retVal = false;
			Log = "";
			if (_newNode == null)
			{
				// A null result means the sweep failed. The log then names both profile and rail.
				_newNode = _graph.addSweep(_profile, _rail, _close_volume, _reverse_path, _profilePoint, _profileNormal, _profileRollAngleRadians, _appliedProperty);
				if (_newNode == null)
					Log = "Failed to sweep " + _profile.Name + " along " + _rail.Name;
				else
					retVal = true;
			}
			else
			{
				retVal = _graph.addExistingNode(_newNode);
				if (!retVal)
					Log = "Failed to add " + _newNode.Name;
			}
			// Profile and rail are hidden only after the sweep is in the graph.
			if (retVal)
			{
				_profile.IsVisibleOverride = false;
				_rail.IsVisibleOverride = false;
			}
			return retVal;
		}

		public override bool Undo()
		{
			Log = "";
			bool retVal = _graph.removeSubTreeFromGraph(_newNode);
			if (!retVal)
				Log = "Failed to remove " + _newNode.Name;
			// Profile and rail are made visible again even if removal failed.
			_profile.IsVisibleOverride = true;
			_rail.IsVisibleOverride = true;
			return retVal;
		}

		#region Fields
		private CAD3DGraph _graph;
		private PropertyData _appliedProperty;
		private GeometryNode _profile;
		private GeometryNode _rail;
		private bool _close_volume;
		private bool _reverse_path;
		private Point2D _profilePoint;
		private Vector3D _profileNormal;
		private double _profileRollAngleRadians;
		private SweepNode _newNode;
		#endregion Fields
	}
}
