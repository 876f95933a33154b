using System;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
    /// <summary>
    /// Mutable preview node carrying a set of <see cref="LineSegmentStructuralElementGeometry"/>
    /// data, bound to a single <see cref="LineSegmentStructuralElementGeometryNode"/>
    /// whose values the preview modifies.
    /// </summary>
    public class PreviewEditLineSegmentStructuralElementGeometryNode : PrimitiveGeomNode
    {
        private const string IndexOutOfRangeMessage = "Target index is out of range";

        /// <summary>
        /// Raised after the segment entries have changed.
        /// </summary>
        public System.EventHandler<System.Collections.Specialized.NotifyCollectionChangedEventArgs> SegmentEntriesCollectionChanged;

        /// <summary>
        /// The active segment data.
        /// </summary>
        public DelayedObservableCollection<LineSegmentStructuralElementGeometry> SegmentEntries { get; }

        /// <summary>
        /// Property data applied to the preview node.
        /// </summary>
        public PropertyData PreviewProperty { get; }

        /// <summary>
        /// The <see cref="LineSegmentStructuralElementGeometryNode"/>
        /// whose values this preview modifies.
        /// </summary>
        public LineSegmentStructuralElementGeometryNode BoundNode { get; }

        /// <summary>
        /// Stage-scheduling settings supplied for the preview node; may be <see langword="null"/>.
        /// </summary>
        public StagingSettings StagingSettings { get; }

        /// <summary>
        /// Constructs the preview node with the supplied collection, snapshot
        /// property, bound node, and optional staging window.
        /// </summary>
        public PreviewEditLineSegmentStructuralElementGeometryNode(
            string uid,
            string name,
            IEnumerable<LineSegmentStructuralElementGeometry> segmentEntries,
            PropertyData previewProperty,
            LineSegmentStructuralElementGeometryNode boundNode,
            LabelModel label,
            CAD3DGraph graph,
            bool requiresSubEntities,
            bool initializeLater,
            StagingSettings stagingSettings = null)
            : base(
                uid,
                name,
                null,
                null,
                label,
                graph,
                requiresSubEntities,
                initializeLater)
        {
            NodeType += "Prim";
            FileLabel = "PrimitiveGeomNode";
            Role = CAD3DGraph.PREVIEW_ROLE;

            // The entries are copied into a list so edits do not alter the caller's sequence; a
            // null input becomes an empty collection.
            var entriesSnapshot = segmentEntries?.ToList() ?? new List<LineSegmentStructuralElementGeometry>();

            SegmentEntries = new DelayedObservableCollection<LineSegmentStructuralElementGeometry>(entriesSnapshot);
            PreviewProperty = previewProperty;
            BoundNode = boundNode;
            this.StagingSettings = stagingSettings;
        }

        /// <summary>
        /// Replaces a segment entry at a known index; the
        /// <see cref="SegmentEntriesCollectionChanged"/> event fires afterwards.
        /// </summary>
        public void OnSetSegmentEntry(int idx, LineSegmentStructuralElementGeometry geom)
        {
            if (!IndexValid(idx, SegmentEntries.Count))
            {
                throw new ArgumentException(IndexOutOfRangeMessage);
            }

            // Automatic collection handling is suspended so that the single custom event below is
            // the only notification raised.
            this.SegmentEntries.DisableHandleCollectionChanged();
            LineSegmentStructuralElementGeometry oldValue = this.SegmentEntries[idx];
            SegmentEntries[idx] = geom;
            this.SegmentEntries.EnableHandleCollectionChanged();

            var args = new System.Collections.Specialized.NotifyCollectionChangedEventArgs(
                System.Collections.Specialized.NotifyCollectionChangedAction.Replace,
                geom,
                oldValue,
                idx);
            // The event is a public field, so outside code can overwrite it as well as subscribe
            // to it.
            SegmentEntriesCollectionChanged?.Invoke(this, args);
        }

        /// <summary>
        /// Inserts a new segment at a user-specified index. Idx == <see cref="SegmentEntries"/>
        /// .Count is accepted as a valid insertion point (append).
        /// </summary>
        public void OnInsertNewSegmentEntry(int idx, LineSegmentStructuralElementGeometry geom)
        {
            // Here Count is a valid index because it means append; OnSetSegmentEntry rejects
            // Count.
            if (idx < 0 || idx > this.SegmentEntries.Count)
            {
                throw new ArgumentException(IndexOutOfRangeMessage);
            }

            this.SegmentEntries.DisableHandleCollectionChanged();
            this.SegmentEntries.Insert(idx, geom);
            this.SegmentEntries.EnableHandleCollectionChanged();

            var args = new System.Collections.Specialized.NotifyCollectionChangedEventArgs(
                System.Collections.Specialized.NotifyCollectionChangedAction.Add,
                geom,
                idx);
            SegmentEntriesCollectionChanged?.Invoke(this, args);
        }

        /// <summary>
        /// Appends multiple new segments to the preview node.
        /// </summary>
        public void OnAppendNewSegmentEntries(IEnumerable<LineSegmentStructuralElementGeometry> geoms)
        {
            if (geoms == null)
            {
                throw new ArgumentNullException(nameof(geoms));
            }

            var entriesList = geoms.ToList();
            if (entriesList.Count == 0)
            {
                return;
            }

            this.SegmentEntries.DisableHandleCollectionChanged();
            // The start index is captured before the append so the Add event reports where the new
            // block begins.
            int nextIdx = this.SegmentEntries.Count;
            this.SegmentEntries.AddRange(entriesList);
            this.SegmentEntries.EnableHandleCollectionChanged();

            var eventData = new System.Collections.Specialized.NotifyCollectionChangedEventArgs(
                System.Collections.Specialized.NotifyCollectionChangedAction.Add, entriesList, nextIdx);
            SegmentEntriesCollectionChanged?.Invoke(this, eventData);
        }

        /// <summary>
        /// Deletes a batch of segment entries by index.
        /// </summary>
        public void OnDeleteSegmentEntries(IEnumerable<int> indices)
        {
            if (indices == null)
            {
                throw new ArgumentNullException(nameof(indices));
            }

            var idxsToRemove = indices.ToList();

            if (idxsToRemove.Count == 0)
            {
                return;
            }

            // Duplicate and out-of-range indices are simply ignored, since Except works over the
            // valid positions. Surviving entries keep their order.
            var selectedEntries = Enumerable.Range(0, this.SegmentEntries.Count)
                .Except(idxsToRemove)
                .Where(idx => IndexValid(idx, this.SegmentEntries.Count))
                .Select(idx => this.SegmentEntries[idx])
                .ToArray();

            this.SegmentEntries.DisableHandleCollectionChanged();

            // The collection is rebuilt by clearing and re-adding, not by removing items one at a
            // time, so indices cannot shift partway through.
            this.SegmentEntries.Clear();
            this.SegmentEntries.AddRange(selectedEntries);

            this.SegmentEntries.EnableHandleCollectionChanged();

            // The event carries the raw requested indices, not the removed segments, and these may
            // include duplicates or out-of-range values.
            var eventData = new System.Collections.Specialized.NotifyCollectionChangedEventArgs(
                System.Collections.Specialized.NotifyCollectionChangedAction.Remove, idxsToRemove);
            SegmentEntriesCollectionChanged?.Invoke(this, eventData);
        }

        private static bool IndexValid(int idx, int collectionSize)
        {
            return idx >= 0 && idx < collectionSize;
        }
    }
}
