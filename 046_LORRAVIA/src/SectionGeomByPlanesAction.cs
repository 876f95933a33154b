/*
 * Undoable command that extracts section curves by cutting one surface node with a list of plane
 * nodes. The first Do creates the section node, and redo re-adds that same node. Undo removes the
 * node and shows the surface again. The count passed to the constructor only appears in the action
 * name.
 */
using System.Collections.Generic;

namespace LORRAVIA
{
	public class SectionGeomByPlanesAction : UndoableAction
	{
		public SectionGeomByPlanesAction(CAD3DGraph graph, ObservableIndexedGeometryNode surf, IList<ObservableIndexedGeometryNode> planes, int count)
			: base("Section from " + count.ToString() + " planes")
		{
			_graph = graph;
			_surf = surf;
			_planes = planes;
			_newNode = null;
			graph.SetAffectsFlagsForCommonActions(this, null);
		}

		public override bool Do()
		{
			bool retVal = false;
			Log = "";
			if (_newNode == null)
			{
				// addSectionGeomCurve is called only when both the surface and the plane list are
				// set. Otherwise _newNode stays null.
				if (_surf != null && _planes != null)
					_newNode = _graph.addSectionGeomCurve(_surf, _planes);
				if (_newNode == null)
				{
					Log = "Failed to extract curve from\n";
					Log += "\t" + _surf.Node.Name + "\n";
				}
				else
					retVal = true;
			}
			else
			{
				// Redo re-inserts the node built on the first run and does not recompute the
				// section.
				retVal = _graph.addExistingNode(_newNode);
				if (!retVal)
					Log = "Failed to add " + _newNode.Name;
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
			// The surface is set visible whatever the removal result.
			_surf.Node.IsVisibleOverride = true;
			return retVal;
		}

		#region Fields
		private CAD3DGraph _graph;
		private ObservableIndexedGeometryNode _surf;
		private IList<ObservableIndexedGeometryNode> _planes;
		private SectionGeomByPlaneNode _newNode;
		#endregion Fields
	}
}
