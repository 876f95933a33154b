/*
 * View model behind a data grid of surface points, where each row is a Point3DViewModel with X, Y
 * and elevation. The constructor builds the import menu from an optional list of file types, and
 * each import command, created on first access, opens a file dialog and passes the chosen file on.
 * Sysdam files go through their own importer and two dialogs; other formats build a reader inside
 * a long action run by _handler and then show a CommonFormatImportWindow. Generic delimited files
 * go through LoadPointsFromFile with user-assigned columns. Every successful import replaces the
 * whole point list through ClearAndAddRange, and the format-specific imports also change the
 * title.
 */
using Alphaleonis.Win32.Filesystem;
using LORRAVIA.CSVControls;
using devDept.Geometry;
using Microsoft.Win32;
using LORRAVIA.IO.CSV;
using LORRAVIA.ViewModel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using LORRAVIA.UserInterface;

namespace LORRAVIA
{
    /// <summary>
    /// Used to create and modify a surface from typed or pasted locations.
    /// </summary>
    public class SurfaceByLocationDataGridUserControlViewModel : GenericDataGridUserControlViewModel
    {
        /// <summary>
        /// Runs reader construction as a long action and is handed to the Sysdam importer and the
        /// import window. It is never null-checked, so the common-format and Sysdam imports need a
        /// non-null handler from the constructor.
        /// </summary>
        private readonly ILongActionHandler _handler;
        private DelayedObservableCollectionViewModel<Point3D, Point3DViewModel> _points;
        /// <summary>
        /// Passed to each common-format reader; the header labels from GetByLocationDictionary get
        /// their units separately.
        /// </summary>
        private Units _geometry_units;
        /// <summary>
        /// The four command fields are created on first read of the matching property and cached,
        /// so every read of a property returns the same command object.
        /// </summary>
        private RelayCommand _canaryDataImport;
        private RelayCommand _intelltechDataImport;
        private RelayCommand _sysdamDataImport;
        private RelayCommand _geosinergiaDataImport;

        /// <summary>
        /// Get a localised dictionary for the typical columns used when entering or reviewing surface by location data.
        /// </summary>
        /// <returns>The column and column widths.</returns>
        public static Dictionary<string, Tuple<string, int, bool>> GetByLocationDictionary(Units units)
        {
            // Each key names a point member. The tuple holds the header text with the short length
            // label in parentheses, the column position 0, 1 or 2, and a flag that is true for X
            // and Y and false for elevation. LoadPointsFromFile maps the first three header texts,
            // in enumeration order, to X, Y and Z.
            return new Dictionary<string, Tuple<string, int, bool>>()
            {
                { nameof(Point2D.X), new Tuple<string, int, bool>(string.Format("X ({0})", units.length(Units.LabelLength.SHORT)), 0, true) },
                { nameof(Point2D.Y), new Tuple<string, int, bool>(string.Format("Y ({0})", units.length(Units.LabelLength.SHORT)), 1, true) },
                { nameof(Point3D.Z), new Tuple<string, int, bool>(string.Format("Elevation ({0})", units.length(Units.LabelLength.SHORT)), 2, false) }
            };
        }

        /// <summary>
        /// User input from the DataGridUserControl.
        /// </summary>
        public DelayedObservableCollectionViewModel<Point3D, Point3DViewModel> points
        {
            get
            {
                return _points;
            }
            set
            {
                // A change event is raised only when a different collection is assigned; assigning
                // the current one does nothing.
                if (_points != value)
                {
                    _points = value;
                    NotifyPropertyChanged(nameof(points));
                }
            }
        }

        /// <summary>
        /// Construct a DataGridUserControlViewModel that specialises in defining surfaces by locations (x and y coordinates and, optionally, elevation or z coordinates.)
        /// </summary>
        /// <param name="columns">The column names and column widths.</param>
        /// <param name="data_points">The surface location data. Items of this type must have X and Y members.</param>
        /// <param name="geometry_units">Units used to report data.</param>
        public SurfaceByLocationDataGridUserControlViewModel(
            Dictionary<string, Tuple<string, int, bool>> columns,
            DelayedObservableCollectionViewModel<Point3D, Point3DViewModel> data_points,
            Units geometry_units,
            string title,
            bool has_sets,
            ILongActionHandler handler,
            IList<DatapointImporter.PointCloudDataFileType> importFileTypeList = null,
            string filter = "Text Files(*.txt, *.csv, *.xyz)|*.txt;*.csv;*.xyz|All Files (*.*)|*.*")
            : base(columns, title, has_sets, filter, true)
        {
            // The grid edits go straight to the collection the caller passed in, and RefreshPoints
            // can later swap it out.
            _points = data_points;
            _geometry_units = geometry_units;
            _handler = handler;
            // The menu always starts with the generic file import, bound to the base class's
            // DataGridImport command; format-specific entries are added after it.
            ImportMenuItems = new System.Collections.ObjectModel.ObservableCollection<GenericDataGridUserControlViewModel.ImportMenuItem>()
            {
                new GenericDataGridUserControlViewModel.ImportMenuItem() { Caption = "Import Data File", Command = DataGridImport, Icon = "ImportPointCloudData"}
            };
            // With a null or empty list, only the generic entry stays. Only Sysdam and Geosinergia
            // add menu entries; every other type, Canary and Intelltech included, falls to the
            // default case and adds nothing. A type listed twice adds two identical entries.
            if (importFileTypeList != null && importFileTypeList.Count > 0)
            {
                foreach (DatapointImporter.PointCloudDataFileType fileType in importFileTypeList)
                {
                    switch (fileType)
                    {
                        case DatapointImporter.PointCloudDataFileType.Sysdam:
                            ImportMenuItems.Add(new GenericDataGridUserControlViewModel.ImportMenuItem() 
                                { Caption = "Import Sysdam Data", Command = SysdamDataImport, Icon = "ImportPointCloudData" });
                            break;
                        case DatapointImporter.PointCloudDataFileType.Geosinergia:
                            ImportMenuItems.Add(new GenericDataGridUserControlViewModel.ImportMenuItem() 
                                { Caption = "Import Geosinergia Data", Command = GeosinergiaDataImport, Icon = "ImportGeosinergia" });
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        #region Delayed Observable Collection implementation
        /// <summary>
        /// Insert an empty Point3DViewModel at index of DataGridUserControl.data.
        /// </summary>
        /// <param name="index">Insert at index.</param>
        public override void AddPointToData(int index)
        {
            // A blank point is inserted, so the index must be a valid insertion position for the
            // collection, from 0 up to its count.
            points.Insert(index, new Point3DViewModel());
        }

        /// <summary>
        /// Remove the items placed in the DataGridUserControl.data's row and column selection.
        /// </summary>
        /// <param name="indices">Indices of items to remove. As the indices are shifted by removal they must be removed from the maximum downto the minimum.</param>
        public override void DeletePointsFromData(HashSet<int> indices)
        {
            // The removal order for shifting indices is left to DeleteIndexedItems, so callers can
            // pass the indices in any order.
            points.DeleteIndexedItems(indices);
        }

        /// <summary>
        /// Invoke a window or other dialog that allows the user to specify a number of rows to append to items.
        /// </summary>
        public override void AppendPointsToData()
        {
            // Captured by the Closing handler below, which sets it from the window's Number.
            int toAppend = 0;
            RowsToAppendWindow rtaw = new RowsToAppendWindow(null);
            // Rows are appended while the window closes, and only when ModelessResult is true. For
            // example, a Number of 3 with a true result adds three blank rows at the end; a
            // cancelled window adds none.
            rtaw.Closing += new CancelEventHandler((object target, CancelEventArgs a) => 
            {
                RowsToAppendWindow asWindow = target as RowsToAppendWindow;
                if(asWindow.ModelessResult)
                {
                    toAppend = asWindow.Number;
                    // This local shadows the field. It holds the current points property value,
                    // seen as its ObservableCollection base.
                    System.Collections.ObjectModel.ObservableCollection<Point3DViewModel> _points = points;
                    for(int i=0; i<toAppend; ++i)
                    {
                        _points.Add(new Point3DViewModel());
                    }
                }
            });
            // ShowDialog blocks until the window closes, so any appending is done before this
            // method returns.
            rtaw.ShowDialog();
        }

        /// <summary>
        /// Overwrite the contents at file_name with points. A failure to write is reported to the user in a message box.
        /// </summary>
        /// <param name="file_name">The target file to over write with the data.</param>
        public override void SavePointsToFile(string file_name)
        {
            try
            {
                // File.Create replaces any existing file. Each point becomes one line of X, Y and
                // Z separated by single spaces, using default ToString, so number formatting
                // follows the current culture.
                System.IO.StreamWriter sw = new System.IO.StreamWriter(File.Create(file_name));
                foreach (Point3DViewModel point in points)
                {
                    sw.WriteLine(point.X.ToString() + " " + point.Y.ToString() + " " + point.Z.ToString());
                }
                sw.Close();
            }
            catch (Exception e)
            {
                // The exception text is shown to the user together with a fixed message.
                string msg = e.Message;
                // The exception text is shown with the message, so failures such as a missing
                // folder or a locked file reach the user and are not rethrown.
                System.Windows.MessageBox.Show("Failed to save file." + Environment.NewLine + msg, "Warning");
            }
        }

        /// <summary>
        /// The can-execute delegate always returns true, so the command is never disabled; the same
        /// holds for the three commands below.
        /// </summary>
        public ICommand CanaryDataImport
        {
            get
            {
                if (_canaryDataImport == null)
                {
                    _canaryDataImport = new RelayCommand((p) =>
                    {
                        ImportCommonFormatSurfacePoints(DatapointImporter.PointCloudDataFileType.Canary);
                    },
                     (p) => { return true; });
                }
                return _canaryDataImport;
            }
        }

        public ICommand IntelltechDataImport
        {
            get
            {
                if (_intelltechDataImport == null)
                {
                    _intelltechDataImport = new RelayCommand((p) =>
                    {
                        ImportCommonFormatSurfacePoints(DatapointImporter.PointCloudDataFileType.Intelltech);
                    },
                     (p) => { return true; });
                }
                return _intelltechDataImport;
            }
        }

        public ICommand SysdamDataImport
        {
            get
            {
                if (_sysdamDataImport == null)
                {
                    _sysdamDataImport = new RelayCommand((p) =>
                    {
                        ImportCommonFormatSurfacePoints(DatapointImporter.PointCloudDataFileType.Sysdam);
                    },
                     (p) => { return true; });
                }
                return _sysdamDataImport;
            }
        }

        public ICommand GeosinergiaDataImport
        {
            get
            {
                if (_geosinergiaDataImport == null)
                {
                    _geosinergiaDataImport = new RelayCommand((p) =>
                    {
                        ImportCommonFormatSurfacePoints(DatapointImporter.PointCloudDataFileType.Geosinergia);
                    },
                     (p) => { return true; });
                }
                return _geosinergiaDataImport;
            }
        }

        private void ImportCommonFormatSurfacePoints(DatapointImporter.PointCloudDataFileType fileType)
        {
            // Set up file dialog box
            var dialog = new OpenFileDialog();
            // The filter limits the dialog to the format's extension: .xlsx for Sysdam and .csv
            // for the other three. Any other type gets an all-files filter.
            switch (fileType)
            {
                case DatapointImporter.PointCloudDataFileType.Sysdam:
                    dialog.Filter = "Sysdam Data (*.xlsx)|*.xlsx";
                    break;
                case DatapointImporter.PointCloudDataFileType.Canary:
                    dialog.Filter = "Canary Data (*.csv)|*.csv";
                    break;
                case DatapointImporter.PointCloudDataFileType.Intelltech:
                    dialog.Filter = "Intelltech Data (*.csv)|*.csv";
                    break;
                case DatapointImporter.PointCloudDataFileType.Geosinergia:
                    dialog.Filter = "Geosinergia Data (*.csv)|*.csv";
                    break;
                default:
                    dialog.Filter = "All Files (*.*)|*.*";
                    break;
            }
            dialog.Multiselect = false;

            // Open file dialog box
            if (dialog.ShowDialog() != true)
            {
                return;
            }

            string fileName = dialog.FileName;
            LoadPointsFromCommonFormatFile(fileName, fileType);
        }

        private void LoadPointsFromCommonFormatFile(string fileName, DatapointImporter.PointCloudDataFileType fileType)
        {
            try
            {
                // Sysdam files skip the long action and the common import window; they have their
                // own importer and dialogs.
                if (fileType == DatapointImporter.PointCloudDataFileType.Sysdam)
                {
                    LoadPointsFromSysdamFile(fileName);
                }
                else
                {
                    // Both variables are captured by the worker delegate. Their values are read
                    // after DoLongAction returns, and a reader failure is carried out as a
                    // message, not as an exception.
                    CommonFormatReader file_reader = null;
                    string failMessage = null;
                    DoWorkEventHandler setup_reader = new DoWorkEventHandler((object sender, DoWorkEventArgs e) =>
                    {
                        try
                        {
                            // The switch has no default case, so any other type leaves file_reader
                            // null.
                            switch (fileType)
                            {
                                case DatapointImporter.PointCloudDataFileType.Canary:
                                    file_reader = new CanaryDataReader(fileName, _geometry_units);
                                    break;
                                case DatapointImporter.PointCloudDataFileType.Intelltech:
                                    file_reader = new IntelltechDataReader(fileName, _geometry_units);
                                    break;
                                case DatapointImporter.PointCloudDataFileType.Geosinergia:
                                    file_reader = new GeosinergiaDataReader(fileName, _geometry_units);
                                    break;
                            }
                        }
                        catch (Exception ex)
                        {
                            // Only the message is kept. It is rethrown below as a new Exception,
                            // which the outer catch shows in a message box.
                            failMessage = ex.Message;
                        }
                    }
                    );
                    DoWorkEventArgs args = new DoWorkEventArgs(null);
                    _handler.SetupLongAction("Reading data", true, false, null);
                    _handler.DoLongAction(setup_reader, args);
                    if (!string.IsNullOrEmpty(failMessage))
                    {
                        throw new Exception(failMessage);
                    }

                    CommonFormatImportWindow importWindow = new CommonFormatImportWindow(file_reader, fileType, _handler);
                    // Only Canary imports let the window offer PRJ import.
                    importWindow.AllowPRJImport = fileType == DatapointImporter.PointCloudDataFileType.Canary;
                    importWindow.ShowDialog();
                    // Any result other than SUCCESS leaves both the points and the title as they
                    // were.
                    if (importWindow.Result == CommonFormatImportWindow.ImportResult.SUCCESS)
                    {
                        // Upon successful import, change the displayed title of the Surface by Location tool
                        set_title = Path.GetFileName(fileName) + " " + importWindow.BeginSelectedDate + " - " + importWindow.EndSelectedDate;
                        var resultData = importWindow.CoordinatePoints;
                        using (var cursor = new UserInterface.WaitCursor())
                        {
                            // The wait cursor is shown while the converted points replace the
                            // whole collection, and it is released when the using block ends.
                            points.ClearAndAddRange(
                                resultData.ConvertAll(pt => new Point3DViewModel(new Point3D(pt.X, pt.Y, pt.Z))));
                        }
                        if (resultData == null)
                        {
                            // This should never happen becasue CanaryDataImportWindow will only close with OK when data is valid
                            System.Windows.MessageBox.Show("Cannot make the point cloud data.", "Warning");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors from the Sysdam loader, reader construction or the import window all end
                // here as a plain message box, and the points stay unchanged.
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Load data from a delimited text file whose columns the user assigns.
        /// </summary>
        /// <param name="file_name">Name of file to be imported.</param>
        public override void LoadPointsFromFile(string file_name)
        {
            // The header texts become the column names offered in the import dialog. Index 0, 1
            // and 2 are later matched to X, Y and Z.
            string[] columns = column_types.Values.Select(t => t.Item1).ToArray();
            CSVImporterConstructor csv_import_options = new CSVImporterConstructor(file_name, 1, columns);
            // Adds the validation rule CSVImporterConstructor.DoubleOnlyRule to the import
            // dialog's options.
            csv_import_options.ValidationRules.Add(CSVImporterConstructor.DoubleOnlyRule);
            RFCApp.CurrentRFCApp.DialogLauncher.ShowDialog(csv_import_options, true, false, null);
            // A dialog result of false stops the import, and the existing points stay unchanged.
            if (csv_import_options.DialogResult == false)
            {
                return;
            }
            ReadCSVDataAsPoint3D batchreader = new ReadCSVDataAsPoint3D(file_name, 100, int.MaxValue);
            batchreader.SetDelimiters(csv_import_options.Delimiters);
            // Each column index is looked up by header text, so the user's column assignment in
            // the dialog decides which file column feeds each coordinate.
            batchreader.AssignColumnToX(csv_import_options.GetColumnIndex(columns[0]));
            batchreader.AssignColumnToY(csv_import_options.GetColumnIndex(columns[1]));
            batchreader.AssignColumnToZ(csv_import_options.GetColumnIndex(columns[2]));
            // Lines the user marked to skip, such as header rows, are not read as data.
            batchreader.NumberOfLinesToSkip = csv_import_options.RowsToSkip;
            using (var cursor = new UserInterface.WaitCursor())
            {
                // All rows are read into a plain list first, and the grid's points are then
                // replaced in a single call.
                List<PointXYZ> resultData = new List<PointXYZ>();
                batchreader.GetDataFromFile(resultData);
                points.ClearAndAddRange(
                    resultData.ConvertAll(pt => new Point3DViewModel(new Point3D(pt.X, pt.Y, pt.Z))));
            }
        }

        /// <summary>
        /// When ImportFile returns true, the user confirms how to handle duplicate entries and then
        /// picks the data in a second dialog. When it returns false, only the warning is shown.
        /// </summary>
        private void LoadPointsFromSysdamFile(string file_name)
        {
            // Load points from .xlsx file
            SysdamDataImporter importer = new SysdamDataImporter(file_name, _handler);
            if (importer.ImportFile(out string warning, out bool hasDuplicateEntries))
            {
                // Ask user and let them decide how to interpret duplicate points
                var confirmationWindow = new SysdamWarningUserResponseConfirmationWindowViewModel(warning, hasDuplicateEntries);
                RFCApp.CurrentRFCApp.DialogLauncher.ShowDialog(confirmationWindow, true, false, null);

                // Import using user defined method to handle duplicates
                var importWindow = new SysdamDataImportWindowViewModel(importer.InstrumentInfoDictionary, importer.BeginDate, importer.EndDate, confirmationWindow.SelectedDupEntry);
                // The handler is attached before the dialog is shown. The points are replaced and
                // the title changed only when the dialog closes with a true DialogResult.
                importWindow.Closing += (_, _) =>
                {
                    if (importWindow.DialogResult)
                    {
                        points.ClearAndAddRange(
                            importWindow.GetWaterElevationData().ConvertAll(pt => new Point3DViewModel(new Point3D(pt.X, pt.Y, pt.Z))));
                        // Upon successful import, change the displayed title of the Surface by Location tool
                        set_title = Path.GetFileName(file_name) + " " + importWindow.SelectedDate;
                    }
                };

                // The method returns straight after the import dialog, so a warning from a
                // successful ImportFile is shown only inside the confirmation window.
                RFCApp.CurrentRFCApp.DialogLauncher.ShowDialog(importWindow, true, false, null);
                return;
            }
            // The warning is shown only when it has content, so a failed import with no warning
            // ends without any message.
            if (!CollectionUtil.Empty(warning))
            {
                MessageBox.Show(warning, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// The title is set first, then the points; the points setter raises a change notification
        /// only if the collection is a different one.
        /// </summary>
        public void RefreshPoints(string title, DelayedObservableCollectionViewModel<Point3D, Point3DViewModel> data_points)
        {
            this.set_title = title;
            this.points = data_points;
        }
        #endregion
        /// <summary>
        /// Returns the live collection, not a copy, so callers see later edits.
        /// </summary>
        public override System.Collections.IEnumerable GetPoints()
        {
            return points;
        }
        /// <summary>
        /// The check is delegated to AddSurfaceFromPointsWindow with the current points and the
        /// standard point view model creator.
        /// </summary>
        public bool CheckSurfaceValidity(string name)
        {
            return AddSurfaceFromPointsWindow.CheckSurfaceValidity(name, points, Point3DViewModel.StandardPoint3DViewModelCreator);
        }
    }
}
