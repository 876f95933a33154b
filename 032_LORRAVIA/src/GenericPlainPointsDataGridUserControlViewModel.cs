/*
 * Concrete points view model over a DelayedObservableCollection of T, where each new row is a
 * default-constructed T. Insert, delete, append and edit all change that collection and then call
 * RefreshPlot when it is set. Export casts the points to IExportablePoint and writes them with
 * CSVFileExporter, then calls orderList only when that succeeds. CheckFunctionValidity is a static
 * guard that reports the first problem in a message box.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using LORRAVIA.UserInterface;

namespace LORRAVIA
{
    /// <summary>
    /// The new() constraint is what lets rows be added as empty T instances.
    /// </summary>
    public abstract class GenericPlainPointsDataGridUserControlViewModel<T> : GenericDataGridUserControlViewModel where T : new()
    {
        private DelayedObservableCollection<T> _points = new DelayedObservableCollection<T>();
        public DelayedObservableCollection<T> points
        {
            get
            {
                return _points;
            }
            set
            {
                if (_points != value)
                {
                    _points = value;
                    NotifyPropertyChanged("points");
                }
            }
        }

        public GenericPlainPointsDataGridUserControlViewModel(DelayedObservableCollection<T> initial_points, Dictionary<string, System.Tuple<string, int, bool>> columns, string title, bool has_sets, string filter = DefaultFilter, bool ask_for_file_location = true)
            : base(columns, title, has_sets, filter, ask_for_file_location)
        {
            // Assigned to the field directly, so no change notification is raised during
            // construction.
            _points = initial_points;
        }

        public override void AddPointToData(int index)
        {
            // Inserts at the given index, shifting later rows down by one; index 0 puts the blank
            // row first.
            points.Insert(index, new T());
            RefreshPlot?.Invoke();
        }
        public override void DeletePointsFromData(HashSet<int> indices)
        {
            points.DeleteIndexedItems(indices);
            RefreshPlot?.Invoke();
        }
        public override IEnumerable GetPoints()
        {
            return points;
        }

        public override void DataGridEditing()
        {
            RefreshPlot?.Invoke();
        }


        public override void AppendPointsToData()
        {
            var rtaWindow = new RowsToAppendWindow(null);
            int toAppend = 0;
            // The count is applied inside Closing. ShowDialog blocks until the window closes, so
            // the rows are already added when RefreshPlot runs below. If the window closes without
            // ModelessResult set, no rows are added.
            rtaWindow.Closing += (target, a) =>
            {
                RowsToAppendWindow win = target as RowsToAppendWindow;
                if (win.ModelessResult)
                {
                    toAppend = win.Number;
                    var vm_collection = points;
                    for (int i = 0; i < toAppend; i++)
                    {
                        vm_collection.Add(new T());
                    }
                }
            };
            rtaWindow.ShowDialog();

            RefreshPlot?.Invoke();
        }

        /// <summary>
        /// Swaps in another dataset and title. The points setter notifies only if the collection is
        /// a different instance.
        /// </summary>
        public void RefreshPoints(string title, DelayedObservableCollection<T> data_points)
        {
            set_title = title;
            points = data_points;
        }

        public override void SavePointsToFile(string file_name)
        {
            // The file_name argument is passed on to the exporter.
            var exporter_point = from p in points.Cast<IExportablePoint>() select p;
            // Every item must implement IExportablePoint for the cast to succeed. orderList is
            // called only when the exporter reports success.
            var file_exported = CSVFileExporter.ExportCSVList(exporter_point.ToList(),
                                                 file_name,
                                                     null);
            if (file_exported)
            {
                orderList(points);
            }
        }

        /// <summary>
        /// Empty hook called after a successful export; subclasses override it to reorder their
        /// points.
        /// </summary>
        public virtual void orderList(DelayedObservableCollection<T> data_points)
        {
        }

        public static bool CheckFunctionValidity(List<T> fn_points, string name)
        {
            // Checks the row count before the name, so an empty list with a blank name shows only
            // the row message. Either failure returns false after the message box is dismissed.
            if (fn_points.Count <= 0)
            {
                MessageBox.Show("Error, must have at least one row of points in all functions.");
                return false;
            }
            if (string.IsNullOrWhiteSpace(name))
            {
                MessageBox.Show("Error, each function must have a non empty name.");
                return false;
            }
            return true;
        }
    }
}
