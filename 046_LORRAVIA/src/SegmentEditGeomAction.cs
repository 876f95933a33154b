/*
 * Segment edit: removes the old segment node and then runs the base segmentation again on the same
 * parent volume with new path, lengths and direction. Undo reverses this order, so the base
 * removal comes before the old node is restored.
 */
using System.Collections.Generic;


namespace LORRAVIA
{
	public class SegmentEditGeomAction : SegmentGeomAction
	{
		public SegmentEditGeomAction(CAD3DGraph graph, SegmentNode oldNode, GeometryNode pathNode, SegmentPath path, List<double> segmentLengths, bool directionFlipped) : base(graph, oldNode?.ParentVolume, pathNode, path, segmentLengths, directionFlipped)
		{
			Name = "Edit Segment " + oldNode?.ParentVolume?.Name ?? "";
			_oldNode = oldNode;
		}

		public override bool Do()
		{
			Log = "";
			// The old node is removed first, on the GUI thread when possible. Because of the &&
			// operator, base.Do runs only if that removal succeeded.
			return RFCBackgroundWorker.RunOnGUIIfPossible(() => {
				bool op_undone = _graph != null && _graph.removeSubTreeFromGraph(_oldNode);
				if (!op_undone) {
					Log = "Failed to undo existing segmenter operation";
				}

				return op_undone;
			}, Worker) && base.Do();
		}

		public override bool Undo() {
			// Undo removes the new segmentation first. The old node is re-added only if that
			// succeeds, and then the external-divided state is refreshed.
			if (!base.Undo()) {
				return false;
			}

			if (_oldNode == null || _graph == null || !_graph.addExistingNode(_oldNode)) {
				Log = "Failed to undo edit and add the previously segmented nodes";
				return false;
			}
			_graph.SetIsExternalDivided();
			return true;
		}

		#region fields
		private readonly SegmentNode _oldNode;
		#endregion fields
	}
}
