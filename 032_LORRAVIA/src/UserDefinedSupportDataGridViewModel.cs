/*
 * Feeds the support-function grid with Distance/Capacity points. Points are loaded from a
 * delimited text file chosen through the CSV importer dialog, and the list is kept sorted by
 * distance.
 */
using CADViewerComProtocol;
using LORRAVIA.CSVControls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace LORRAVIA
{
    /// <summary>
    /// This is a data grid for handling the user provided CSV files.
    /// These could be large in volume, but considering the data set required to be loaded
    /// into the UI, would not require too much computation power.
    /// Its a simple version of GenericPlainPointsDataGridUserControlViewModel
    /// </summary>
    public class UserDefinedSupportDataGridViewModel : GenericPlainPointsDataGridUserControlViewModel<UserDefSupportPoints>
    {
        #region Constructors

        public UserDefinedSupportDataGridViewModel(Dictionary<string, Tuple<string, int, bool>> columns, DelayedObservableCollection<UserDefSupportPoints> data_points, string title)
            : base(data_points, columns, title, true, "Text Files(*.txt, *.csv, *.xyz)|*.txt;*.csv;*.xyz|All Files (*.*)|*.*", false)
        {
        }

        #endregion // Constructors

        #region Methods

        /// <summary>
        /// Runs the importer dialog with the grid's column titles, then reads the file and replaces
        /// the current points in place. If the dialog is cancelled, the existing points stay
        /// unchanged.
        /// </summary>
        public override void LoadPointsFromFile(string file_name)
        {
            // At least two titles are required, because the first two are mapped to X and Y below.
            string[] column_name = this.column_types.Select(t => t.Value.Item1).ToArray();
            CSVImporterConstructor window = new CSVImporterConstructor(file_name, 1, column_name);
            window.ValidationRules.Add(CSVImporterConstructor.DoubleOnlyRule);
            RFCApp.CurrentRFCApp.DialogLauncher.ShowDialog(window);
            if (!window.DialogResult)
                return;

            // X values become Distance and Y values become Capacity. Only the two assigned columns
            // are used.
            ReadCSVDataAsPoint3D import = new ReadCSVDataAsPoint3D(file_name, 100, int.MaxValue);
            import.SetDelimiters(window.Delimiters);
            
            import.AssignColumnToX(window.GetColumnIndex(column_name[0]));
            import.AssignColumnToY(window.GetColumnIndex(column_name[1]));

            import.NumberOfLinesToSkip = window.RowsToSkip;
            List<PointXYZ> data = new List<PointXYZ>();
            import.GetDataFromFile(data);

            // This is the same collection the grid shows, not a copy, so clearing and refilling it
            // updates the bound view directly.
            DelayedObservableCollection<UserDefSupportPoints> new_points = points;

            new_points.Clear();
            foreach (PointXYZ p in data)
            {
                UserDefSupportPoints toadd = new UserDefSupportPoints();
                toadd.Distance = p.X;
                toadd.Capacity = p.Y;
                new_points.Add(toadd);
            }

            RefreshPlot?.Invoke();
        }

        /// <summary>
        /// Warns at most once if any distance is smaller than the one before it, then always sorts.
        /// For example, 0, 5, 3 warns and becomes 0, 3, 5. Equal distances do not warn, and OrderBy
        /// keeps them in their original order.
        /// </summary>
        public override void orderList(DelayedObservableCollection<UserDefSupportPoints> user_def_points)
        {
            for (int i = 1; i < user_def_points.Count; i++)
            {
                if (user_def_points[i].Distance < user_def_points[i - 1].Distance)
                {
                    MessageBox.Show("Some distance points are out of order. The data points will be sorted in increasing order of distance.");
                    break;
                }
            }
            List<UserDefSupportPoints> temp = user_def_points.OrderBy(s => s.Distance).ToList();
            user_def_points.ClearAndAddRange(temp);
        }

        #endregion // Methods
    }
}
