/*
 * Data-grid view model for StartTrendPlungeLengthPoint rows that reports row additions and
 * removals by index through PointCollectionChanged, so listeners can keep parallel data in step.
 * Additions are reported after the base has changed the rows; removals are reported before the
 * base deletes, while the indices still refer to existing rows. Loading points from a file is
 * disabled and throws.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace LORRAVIA.ViewModel.ImportBoltsFromCSVFile {
    public class StartTrendPlungeLengthPointsDataGridViewModel : GenericPlainPointsDataGridUserControlViewModel<StartTrendPlungeLengthPoint> {
        public StartTrendPlungeLengthPointsDataGridViewModel(DelayedObservableCollection<StartTrendPlungeLengthPoint> dataPoints, Dictionary<String, Tuple<string, int, bool>> columns) : base(dataPoints, columns, "", true, "Text files (*.csv, *.txt)|*.csv;*.txt|All Files (*.*)|*.*", false) {
        }

        public override void LoadPointsFromFile(string fileName) {
            throw new Exception("The method should not be used.");
        }


        /// <summary>
        /// A public field invoked without a null check, so a handler must be attached before any
        /// row is added, pasted, appended or deleted.
        /// </summary>
        public EventHandler PointCollectionChanged;

        /// <summary>
        /// For Add only NewIndices is filled and for Remove only ToDeleteIndices; the other list is
        /// null.
        /// </summary>
        public class NotifyPointCollectionChangedEventArgs : EventArgs {
            public NotifyPointCollectionChangedEventArgs(NotifyCollectionChangedAction action, List<int> newIndices, List<int> toDeleteIndices) {
                Action = action;
                NewIndices = newIndices;
                ToDeleteIndices = toDeleteIndices;
            }
            public NotifyCollectionChangedAction Action { get; }
            public List<int> NewIndices { get; }
            public List<int> ToDeleteIndices { get; }
        }


        public override void AddPointToData(int index) {
            base.AddPointToData(index);
            PointCollectionChanged(this, new NotifyPointCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, new List<int> { index }, null));
        }

        /// <summary>
        /// Reports every row from startFrom to the end; with 7 rows and startFrom 5 the indices are
        /// [5, 6].
        /// </summary>
        public override void PointsAppendedFromPaste(int startFrom) {
            int count = points.Count;
            List<int> newIndices = new List<int>();
            for (int i = startFrom; i < count; ++i) {
                newIndices.Add(i);
            }
            PointCollectionChanged(this, new NotifyPointCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, newIndices, null));
        }


        /// <summary>
        /// Indices are copied from a HashSet, so their order is not guaranteed.
        /// </summary>
        public override void DeletePointsFromData(HashSet<int> indices) {
            PointCollectionChanged(this, new NotifyPointCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, null, new List<int>(indices)));
            base.DeletePointsFromData(indices);
        }

        /// <summary>
        /// Raises nothing when the base appended no rows; otherwise it reports the new tail, e.g.
        /// growing from 3 to 5 rows gives [3, 4].
        /// </summary>
        public override void AppendPointsToData() {
            int initSizeCount = points.Count;
            base.AppendPointsToData();
            int finalSize = points.Count;
            if (initSizeCount == finalSize) {
                return;
            }
            List<int> newIndices = new List<int>();
            for (int i = initSizeCount; i < finalSize; ++i) {
                newIndices.Add(i);
            }
            PointCollectionChanged(this, new NotifyPointCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, newIndices, null));
        }
    }
}
