/*
 * Records, for each line-segment node, its segments before snapping and the snapped segments, so
 * that either set can be written back into the node. SnapLineSegmentsAction applies the snapped
 * set to every recorded node in one Do and restores the earlier set in one Undo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CM2Util;

namespace LORRAVIA
{
    /// <summary>
    /// Container class that holds what it takes to apply the snap action to a node.
    /// </summary>
    public class UndoableSnappedLineSegmentResults
    {
        public LineSegmentStructuralElementGeometryNode Node { get; }
        public IReadOnlyList<LineSegmentStructuralElementGeometry> SegmentsBefore { get; }
        public IReadOnlyList<LineSegmentStructuralElementGeometry> SnappedSegments { get; }

        public UndoableSnappedLineSegmentResults(LineSegmentStructuralElementGeometryNode node, IEnumerable<LineSegmentStructuralElementGeometry> snappedSegments)
        {
            if (node == null) throw new ArgumentNullException(nameof(node));
            if (snappedSegments == null) throw new ArgumentNullException(nameof(snappedSegments));

            Node = node;
            // The "before" list is copied when this object is built, so it must be created before
            // the node's segments are changed; Undo restores exactly this copy.
            SegmentsBefore = node.GeometryDataList.ToList();
            SnappedSegments = snappedSegments.ToList();
        }

        public void ApplySnappedSegments()
        {
            SetSegmentsInNode(SnappedSegments);
        }

        public void ApplySegmentsBeforeSnapping()
        {
            SetSegmentsInNode(SegmentsBefore);
        }
        private void SetSegmentsInNode(IEnumerable<LineSegmentStructuralElementGeometry> segments)
        {
            // Replaces the contents of the node's existing list; the segment objects are shared
            // with the stored lists rather than copied.
            Node.GeometryDataList.Clear();
            Node.GeometryDataList.AddRange(segments);
        }
    }

    /// <summary>
    /// Provides a way to batch the snapping of line segments as a single undoable action in Rock Fall.
    /// </summary>
    public class SnapLineSegmentsAction : UndoableAction
    {
        private readonly IEnumerable<UndoableSnappedLineSegmentResults> _targetsForSnapping;

        public SnapLineSegmentsAction(IEnumerable<UndoableSnappedLineSegmentResults> targetsForSnapping, string name)
            :base(name ?? throw new ArgumentNullException(nameof(name)))
        {
            if (targetsForSnapping == null) throw new ArgumentNullException(nameof(targetsForSnapping));

            // Materialized once so Do and Undo walk the same result objects even if the caller
            // passed a lazily evaluated sequence.
            _targetsForSnapping = targetsForSnapping.ToList();
            
            this.Affects.Add("Results", true);
            this.Affects.Add("Mesh", false);
        }

        /// <summary>
        /// Has no error handling and always reports success; an exception from a node update
        /// propagates to the caller.
        /// </summary>
        public override bool Do()
        {
            foreach (UndoableSnappedLineSegmentResults snappedResult in _targetsForSnapping)
            {
                snappedResult.ApplySnappedSegments();
            }

            return true;
        }

        public override bool Undo()
        {
            foreach (UndoableSnappedLineSegmentResults snappedResult in _targetsForSnapping)
            {
                snappedResult.ApplySegmentsBeforeSnapping();
            }

            return true;
        }
    }
}
