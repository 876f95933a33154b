/*
 * Keeps a row-ordered list of point view-models in step with the data grid, plus a point-to-row
 * map and a running count of invalid rows. The constructor wraps each non-null geometry in a point
 * that uses the global offset, then creates the grid view-model and listens for its add and remove
 * notifications. Each notification inserts or removes entries in the lookup list, rebuilds the map
 * and adjusts the invalid count. Each IsValid change on a subscribed point also adjusts the count.
 * Per-point listening starts only after SubscribeAll is called, and UnsubscribeAll detaches both
 * kinds of handler.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using devDept.Geometry;

namespace LORRAVIA.ImportStructuralElementsFromCSV
{
    /// <summary>
    /// Manages lifecycle and synchronization between UI point models and geometry data.
    /// Tracks point collection changes and the number of invalid rows.
    /// </summary>
    public class LineSegmentPointCollectionManager
    {
        // For reverse lookup: find the index of a point quickly.
        private readonly List<LineSegmentStartTrendPlungeLengthPoint> _indexLookup;
        /// <summary>
        /// This mirrors _indexLookup, mapping each point to its position. It is rebuilt in full
        /// after every change, because one insert or removal shifts the index of every later row.
        /// </summary>
        private readonly Dictionary<LineSegmentStartTrendPlungeLengthPoint, int> _indexByPoint;
        /// <summary>
        /// The constructor does not count invalid rows. This value changes only through the two
        /// event handlers, and decrements are clamped so it never goes below zero.
        /// </summary>
        private int _invalidRowCount;

        public LineSegmentPointCollectionManager(
            ObservableCollection<LineSegmentStructuralElementGeometry> geometryDataList,
            Vector3D globalOffset,
            Dictionary<string, Tuple<string, int, bool>> columns)
        {
            if (geometryDataList == null) throw new ArgumentNullException(nameof(geometryDataList));
            if (columns == null) throw new ArgumentNullException(nameof(columns));

            _indexLookup = new List<LineSegmentStartTrendPlungeLengthPoint>(geometryDataList.Count);
            _indexByPoint = new Dictionary<LineSegmentStartTrendPlungeLengthPoint, int>(_indexLookup.Capacity);

            // Create points from geometry data
            var points = new DelayedObservableCollection<LineSegmentStartTrendPlungeLengthPoint>();
            foreach (var geom in geometryDataList)
            {
                // Null geometries are skipped, so positions count only non-null entries. For
                // example, [g0, null, g2] gives points at rows 0 and 1.
                if (geom == null) continue;
                var point = new LineSegmentStartTrendPlungeLengthPoint(geom, globalOffset);
                points.Add(point);
                _indexLookup.Add(point);
            }
            RebuildIndexMap();

            DataGridViewModel = new LineSegmentPointsDataGridViewModel(points, columns);
            // Only the collection event is hooked here. Per-point PropertyChanged handlers are
            // attached by SubscribeAll.
            DataGridViewModel.PointCollectionChanged += OnPointCollectionChanged;
        }

        public LineSegmentPointsDataGridViewModel DataGridViewModel { get; }
        
        public bool HasInvalidRows => _invalidRowCount > 0;

        public int InvalidRowCount => _invalidRowCount;

        public event EventHandler InvalidRowCountChanged;

        /// <summary>
        /// Subscribes to property changes of all points.
        /// </summary>
        public void SubscribeAll()
        {
            foreach (var point in DataGridViewModel.points)
            {
                if (point != null)
                    point.PropertyChanged += OnPointPropertyChanged;
            }
        }

        /// <summary>
        /// Unsubscribes from property changes of all points.
        /// </summary>
        public void UnsubscribeAll()
        {
            DataGridViewModel.PointCollectionChanged -= OnPointCollectionChanged;
            foreach (var point in DataGridViewModel.points)
            {
                if (point != null)
                    point.PropertyChanged -= OnPointPropertyChanged;
            }
        }

        /// <summary>
        /// Gets the list of geometry data of all rows.
        /// </summary>
        public List<LineSegmentStructuralElementGeometry> GetEditedGeometryList()
        {
            // Get all geometry data
            var geomList = new List<LineSegmentStructuralElementGeometry>(DataGridViewModel.points.Count);
            foreach (var point in DataGridViewModel.points)
            {
                if (point?.Geometry != null)
                {
                    geomList.Add(point.Geometry);
                }
            }

            return geomList;
        }

        /// <summary>
        /// Returns the zero-based row index of <paramref name="point"/>, or -1 if not found.
        /// </summary>
        public int IndexOf(LineSegmentStartTrendPlungeLengthPoint point)
        {
            if (point == null) return -1;
            // The lookup is a single dictionary probe. The result is valid only because the map is
            // rebuilt after every add and remove.
            return _indexByPoint.TryGetValue(point, out var idx) ? idx : -1;
        }

        private void RebuildIndexMap()
        {
            _indexByPoint.Clear();
            for (int i = 0; i < _indexLookup.Count; i++)
            {
                var point = _indexLookup[i];
                if (point != null)
                    _indexByPoint[point] = i;
            }
        }

        private void OnPointCollectionChanged(object sender, EventArgs e)
        {
            // Only the grid view-model's own event-args type carries indices. Any other args are
            // ignored.
            if (!(e is LineSegmentPointsDataGridViewModel.NotifyPointCollectionChangedEventArgs args))
                return;

            // This snapshot lets InvalidRowCountChanged fire only when the count actually moved.
            int countBefore = _invalidRowCount;

            // Sync subscribe at new indices
            if (args.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (var index in args.NewIndices)
                {
                    // By this point the grid already holds the new rows, so each index is checked
                    // against its current count and read from there.
                    if (index < 0 || index >= DataGridViewModel.points.Count) continue;
                    var point = DataGridViewModel.points[index];
                    if (point != null)
                    {
                        point.PropertyChanged += OnPointPropertyChanged;
                        // Inserting at the same index keeps the lookup aligned with the grid when
                        // indices arrive in ascending order. For example, pasted rows 3 and 4
                        // insert at 3, then at 4.
                        _indexLookup.Insert(index, point);
                        if (!point.IsValid)
                            _invalidRowCount++;
                    }
                }

                RebuildIndexMap();
            }
            // Sync unsubscribe from removed points
            else if (args.Action == NotifyCollectionChangedAction.Remove)
            {
                // Removal indices are the positions before deletion, because the grid raises this
                // event before deleting. Removing in descending order, such as 5 before 2, stops
                // each removal from shifting the rows still to be removed.
                foreach (var index in args.ToDeleteIndices
                    .Where(i => i >= 0 && i < _indexLookup.Count)
                    .OrderByDescending(i => i)
                    .ToList())
                {
                    var point = _indexLookup[index];
                    if (point != null)
                    {
                        point.PropertyChanged -= OnPointPropertyChanged;
                        if (!point.IsValid)
                            _invalidRowCount = Math.Max(0, _invalidRowCount - 1);
                    }
                    // The slot is removed even if it holds null, so the list stays the same length
                    // as the grid.
                    _indexLookup.RemoveAt(index);
                }

                RebuildIndexMap();
            }

            if (_invalidRowCount != countBefore)
                InvalidRowCountChanged?.Invoke(this, EventArgs.Empty);
        }

        private void OnPointPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only IsValid changes affect the count. Any other property change returns early.
            if (e?.PropertyName != nameof(LineSegmentStartTrendPlungeLengthPoint.IsValid))
                return;

            if (!(sender is LineSegmentStartTrendPlungeLengthPoint point))
                return;

            // A change to valid decrements the count, clamped at zero, and a change to invalid
            // increments it.
            if (point.IsValid)
                _invalidRowCount = Math.Max(0, _invalidRowCount - 1);
            else
                _invalidRowCount++;

            InvalidRowCountChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
