/*
 * Undoable command that segments a volume along a path into pieces of given lengths, optionally in
 * the flipped direction, with conformity options from its base. The first Do validates the input
 * and asks the graph to build the segment operation, then detaches properties. Redo re-adds the
 * stored operation. After success, the source nodes are hidden and the graph's external-divided
 * state is refreshed. Undo removes the operation, shows the sources and refreshes that state
 * again. Graph calls that touch the display go through RFCBackgroundWorker, which runs them on the
 * GUI thread when possible.
 */
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
	public class SegmentGeomAction : OptionalConformityAction, ICM2GeomProc
	{
		#region constructors

		public SegmentGeomAction(CAD3DGraph graph, GeometryNode volume, GeometryNode pathNode, SegmentPath path, List<double> segmentLengths, bool directionFlipped) : base("Segment " + volume?.Name, graph)
		{
			_volume = volume;
			_pathNode = pathNode;
			_path = path;
			_segmentLengths = segmentLengths;
			_directionFlipped = directionFlipped;

			if (graph != null) {
				graph.SetAffectsFlagsForCommonActions(this, volume?.Role);
			}
		}

		#endregion constructors
		#region properties

		/// <summary>
		/// Passed unchanged to addSegment. If it is set to null, Do fails at once.
		/// </summary>
		public GeomProcArgs GeomArgs { get; set; } = new GeomProcArgs();

		#endregion properties
		#region methods

		public override bool Do()
		{
			Log = "";
			if (GeomArgs == null || _graph == null)
				return false;
			bool retVal = false;
			if (_op == null) {
				// validate runs only on the first Do. A redo trusts the operation that was already
				// built.
				if (validate()) {
					_op = _graph.addSegment(_volume, _pathNode, 
																	_path, _segmentLengths, _directionFlipped, 
																	GeomArgs, Worker);
					retVal = _op != null;
				}
				if (retVal) {
					// Detach props as in all the others
					TryDetachProps();
				}
			} else
				retVal = RFCBackgroundWorker.RunOnGUIIfPossible(() => _graph.addExistingNode(_op), Worker);
			if (retVal) {
				// Hiding the sources and refreshing the divided state happen together, after both
				// the first build and a redo.
				RFCBackgroundWorker.RunOnGUIIfPossible(() => {
					display_source(false);
					_graph.SetIsExternalDivided();
				}, Worker);
			} else
				Log = "Failed to segment ";
			return retVal;
		}

		public override bool Undo()
		{
			if (_op == null) {
				Log = "Unable to find operation";
				return false;
			}
			if (_graph == null || !_graph.removeSubTreeFromGraph(_op)) { // it's important to note that there are ancestors that have the same children sometimes. Use with caution.
				Log = "Failed to remove " + (string.IsNullOrEmpty(_op.Name) ? "operation" : _op.Name);
				return false;
			}
			//sources need to be made VISIBLE on undo (they're not getting displayed when you undo in AddOp())
			display_source(true);
			_graph.SetIsExternalDivided();
			return true;
		}

		/// <summary>
		/// A null volume fails. When the volume is not an external piece, the result comes from
		/// check_conformity_of_external_pieces. An external piece passes directly.
		/// </summary>
		protected override bool validate()
		{
			// only volumes can be segmented
			if (_volume == null) {
				return false;
			}
			// also only external pieces can be segmented
			if (!RFCBackgroundWorker.RunOnGUIIfPossible(() => !CAD3DGraph.GetIsExternalPiece(_volume), Worker))
				return check_conformity_of_external_pieces();
			return true;
		}

		protected virtual void display_source(bool show)
		{
			// The sources are the operation's parents cast to GeometryNode. With no operation or
			// no parents there is nothing to change.
			var src = _op?.Parents?.Cast<GeometryNode>();
			if (src == null) {
				return;
			}
			foreach (var node in src) {
				if (node != null)
					node.IsVisibleOverride = show; 
			}
		}

		#endregion methods
		#region fields

		protected GeometryNode _volume;
		protected GeometryNode _pathNode;
		protected SegmentPath _path;
		protected List<double> _segmentLengths;
		protected bool _directionFlipped;

		#endregion fields
	}
}
