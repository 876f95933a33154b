/*
 * Undoable command that makes patterned copies of each selected geometry node through the graph
 * and keeps the resulting copy nodes, so redo puts them back rather than building them again. The
 * first Do calls addCopy once per selected node, passing both point/vector/count/spacing sets and
 * the twoD flag. Later Do calls re-add the stored nodes. Both paths are all-or-nothing: one
 * failure removes every copy node in the list. On success the copies' geometry parents are hidden,
 * and Undo removes the copies and shows those parents again.
 */
using devDept.Geometry;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
	public class CopyMultipleGeomAction : UndoableAction
	{
		public CopyMultipleGeomAction(CAD3DGraph graph, IList<GeometryNode> sel, Point3D firstPoint, Point3D secondPoint, Vector3D firstVector, Vector3D secondVector, int firstCopies, int secondCopies, double firstSpacing, double secondSpacing, bool twoD)
			: base("Copy" + sel.Count.ToString() + "Entities")
		{
			_graph = graph;
			_sel = sel;
			_firstPoint = firstPoint;
			_secondPoint = secondPoint;
			_firstVector = firstVector;
			_secondVector = secondVector;
			_firstCopies = firstCopies;
			_secondCopies = secondCopies;
			_firstSpacing = firstSpacing;
			_secondSpacing = secondSpacing;
			_twoD = twoD;
			graph.SetAffectsFlagsForCommonActions(this, sel);
		}

		public override bool Do()
		{
			bool retVal = false;
			Log = "";
			// A null list means Do has never run. After the first run the list is kept, so redo
			// takes the else branch and reuses the same node objects.
			if (_newNodes == null)
			{
				_newNodes = new List<CopyNode>(_sel.Count);
				retVal = true;
				foreach (GeometryNode geom in _sel)
				{
					// addCopy returns null on failure, and that null triggers the all-or-nothing
					// rollback.
					CopyNode cn = _graph.addCopy(geom, _graph, _twoD, _firstPoint, _secondPoint, _firstVector, _secondVector, _firstCopies, _secondCopies, _firstSpacing, _secondSpacing);
					if (cn == null)
					{
						retVal = false;
						Log = "Failed to copy " + geom.Name;
						foreach (var c in _newNodes) //If any of the copies fails, undo all copies
							_graph.removeSubTreeFromGraph(c);
						break;
					}
					_newNodes.Add(cn);
				}
			}
			else
			{
				retVal = true;
				foreach (var copy in _newNodes)
				{
					if (!_graph.addExistingNode(copy))
					{
						retVal = false;
						Log = "Failed to copy " + copy.Name;
						foreach (var c in _newNodes)
							_graph.removeSubTreeFromGraph(c);
						break;
					}
				}
			}

			if (retVal) {
				foreach (var newNode in _newNodes) {
					// Hiding the source geometry leaves only the copies visible. Undo reads the
					// same parents to restore them.
					if (newNode.Parents != null) {
						foreach (var parent in newNode.Parents.Where(node => node is GeometryNode)
											.Select(node => node as GeometryNode)) {
							parent.IsVisibleOverride = false;
						}
					}
				}
			}

			return retVal;
		}

		public override bool Undo()
		{
			bool retVal = true;
			Log = "";
			List<GeometryNode> parents = new List<GeometryNode>();
			// Parents are read from each copy before it is removed. If removal fails at index i,
			// copies 0 to i-1 are re-added, and no parent is made visible.
			for (int i = 0; i < _newNodes.Count; i++)
			{
				if (_newNodes[i].Parents != null)
				{
					parents.AddRange(_newNodes[i].Parents.Where(node => node is GeometryNode)
							.Select(node => node as GeometryNode));
				}
				if (!_graph.removeSubTreeFromGraph(_newNodes[i]))
				{
					retVal = false;
					Log = "Failed to remove " + _newNodes[i].Name;
					//undo the undoing
					for (int j = 0; j < i; j++)
						_graph.addExistingNode(_newNodes[j]);
					break;
				}
			}

			if (retVal) {
				foreach (var parent in parents) {
					parent.IsVisibleOverride = true;
				}
			}

			return retVal;
		}

		#region Fields
		private CAD3DGraph _graph;
		private IList<GeometryNode> _sel;
		private Point3D _firstPoint;
		private Point3D _secondPoint;
		private Vector3D _firstVector;
		private Vector3D _secondVector;
		private int _firstCopies;
		private int _secondCopies;
		private double _firstSpacing;
		private double _secondSpacing;
		private bool _twoD;
		private List<CopyNode> _newNodes;
		#endregion Fields

		/// <summary>
		/// Flattens the Copied lists of every copy node. This is null before Do has ever run, and
		/// an empty list when no copy node reports copies.
		/// </summary>
		public IList<GeometryNode> Copied
		{
			get
			{
				List<GeometryNode> retVal = null;
				if (_newNodes != null)
				{
					retVal = new List<GeometryNode>();
					foreach (var nn in _newNodes)
					{
						var copied = nn.Copied;
						if (copied != null && copied.Count > 0)
							retVal.AddRange(copied);
					}
				}
				return retVal;
			}
		}
	}
}
