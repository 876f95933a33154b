using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace LORRAVIA.ImportStructuralElementsFromCSV
{
    public class LineSegmentPointsDataGridViewModel : GenericPlainPointsDataGridUserControlViewModel<LineSegmentStartTrendPlungeLengthPoint>
    {
        public LineSegmentPointsDataGridViewModel(
            DelayedObservableCollection<LineSegmentStartTrendPlungeLengthPoint> dataPoints,
            Dictionary<string, Tuple<string, int, bool>> columns) 
            : base(dataPoints, columns, title:"", has_sets:true, filter:"Text files (*.csv, *.txt)|*.csv;*.txt|All Files (*.*)|*.*", ask_for_file_location:false)
        {
        }

        /// <summary>
        /// Loading points from a file is not supported in the edit imported line segment window.
        /// </summary>
        public override void LoadPointsFromFile(string fileName)
        {
            // This grid only edits rows that were already imported. Loading a file would replace
            // the points without raising PointCollectionChanged.
            throw new InvalidOperationException("LoadPointsFromFile should not be used in the edit imported line segment window.");
        }

        public override void AddPointToData(int index)
        {
            // The event is raised after the base insert, so listeners can read the new point at
            // index.
            base.AddPointToData(index);

            PointCollectionChanged?.Invoke(
                this,
                new NotifyPointCollectionChangedEventArgs(
                    NotifyCollectionChangedAction.Add,
                    new List<int>() { index },
                    null));
        }

        public override void PointsAppendedFromPaste(int startFrom)
        {
            var count = points.Count;
            var indices = new List<int>();
            // Every row from startFrom to the end is reported as new. For example, with 5 rows and
            // startFrom 3, the indices are 3 and 4.
            for (var i = startFrom; i < count; ++i)
                indices.Add(i);

            PointCollectionChanged?.Invoke(
                this,
                new NotifyPointCollectionChangedEventArgs(
                    NotifyCollectionChangedAction.Add,
                    indices,
                    null));
        }

        public override void DeletePointsFromData(HashSet<int> indices)
        {
            // Listeners are notified before the rows are removed, so they can still reach the
            // points at those indices.
            PointCollectionChanged?.Invoke(
                this,
                new NotifyPointCollectionChangedEventArgs(
                    NotifyCollectionChangedAction.Remove,
                    null,
                    new List<int>(indices)));

            base.DeletePointsFromData(indices);
        }

        public override void AppendPointsToData()
        {
            var beforeCount = points.Count;

            // Invoke the base implementation to perform the appending
            base.AppendPointsToData();
            var afterCount = points.Count;
            // Nothing is raised when the base appended no rows.
            if (beforeCount == afterCount)
                return;  // No points were added

            // Calculate the indices of the newly added points
            var indices = new List<int>();
            for (var i = beforeCount; i < afterCount; ++i)
                indices.Add(i);

            PointCollectionChanged?.Invoke(
                this,
                new NotifyPointCollectionChangedEventArgs(
                    NotifyCollectionChangedAction.Add,
                    indices,
                    null));

        }

        #region Fire Data to Subscriber of Events
        public event EventHandler PointCollectionChanged;

        /// <summary>
        /// Custom event argument for point collection changing, we miss <c>NotifyCollectionChangedEventArgs</c>,
        /// and better record the index changing for each operations: Paste as Append, Add and Delete.
        /// </summary>
        public class NotifyPointCollectionChangedEventArgs : EventArgs
        {
            public NotifyPointCollectionChangedEventArgs(
                NotifyCollectionChangedAction action,
                List<int> newIndices,
                List<int> toDeleteIndices
            )
            {
                Action = action;
                // Null lists become empty lists, so handlers can loop over both without null
                // checks.
                NewIndices = newIndices ?? new List<int>();
                ToDeleteIndices = toDeleteIndices ?? new List<int>();
            }

            public NotifyCollectionChangedAction Action { get; }

            /// <summary>
            /// All the new added point indices. Make sense in Add action, empty in other cases.
            /// </summary>
            public List<int> NewIndices { get; }

            /// <summary>
            /// All the points to be deleted indices. Make sense in Delete action, empty in other cases.
            /// </summary>
            public List<int> ToDeleteIndices { get; }
        }
        #endregion
    }
}
