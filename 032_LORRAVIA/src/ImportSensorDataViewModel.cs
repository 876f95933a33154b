/*
 * Drives a two-step wizard that imports point data from a CSV file: step 0 offers an optional
 * data-value column, and step 1 maps file columns to coordinates. Next and Back change the step
 * index and call SetupStep, which builds each step's view model lazily. SetVMOnBack drops the view
 * model of the step being left, so it is rebuilt on the next visit. Finish hands the column
 * assignments to CollectSensorDataPoints, which reads the file and stores the points that
 * GetResultingPoints returns.
 */
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.IO;
using LORRAVIA.UserInterface;
using LORRAVIA.CSVControls;
using static LORRAVIA.DatapointImporter;

namespace LORRAVIA
{
    public class ImportSensorDataViewModel : GenericViewModel.DialogViewModelBase
    {
        #region Fields
        public enum eSensorDataWizardSteps
        {
            SENSOR_DATA_WIZARD_STEP_CSV_OPTIONS = 0,
            SENSOR_DATA_WIZARD_STEP_CSV_ASSIGNMENTS
        };
        int _current_step = 0;
        private string _file_name = string.Empty;
        private int _start_row = 1;
        private DatapointImporter.PointCloudDataFileType _file_type;
        #endregion

        #region Properties
        public CSVOptionColumnVM csv_options_vm { get; set; }
        private CSVImporterConstructor _csv_constructor_vm;
        public CSVImporterConstructor csv_constructor_vm 
        { 
            get => _csv_constructor_vm;
            set
            {
                if (_csv_constructor_vm != value)
                {
                    _csv_constructor_vm = value;
                    NotifyPropertyChanged("csv_constructor_vm");
                }
            }
        }
        private CSVParserControlVM.DelimiterTypes _delimiter;
        private Units _units;
        private List<Point4D> _resulting_points;
        #endregion
        
        public override string DefaultTitle => "Import Sensor Data Wizard";

        public ImportSensorDataViewModel(string filename, int start_row, CSVParserControlVM.DelimiterTypes delimiter, Units units, PointCloudDataFileType file_type = PointCloudDataFileType.Generic)
        {
            _file_type = file_type;
            _file_name = filename;
            _start_row = start_row;
            _delimiter = delimiter;
            _units = units;
            // The options view model exists from construction, so step 0 can be shown before any
            // Next or Back call.
            CreateCSVOptionVM();
        }
        private void CreateCSVOptionVM()
        {
            List<CSVImportOption> opts = new List<CSVImportOption>();
            // A single option named Data with no columns; the columns selected under it are
            // appended to the assignment names in SetupStep and turn on the W column in Finish.
            CSVImportOption opt1 = new CSVImportOption(new List<CSVImportOptionColumn>(), "Data", false, true);
            opts.Add(opt1);

            csv_options_vm = new CSVOptionColumnVM(opts, "Select to import the data value for the file " + Path.GetFileName(_file_name), string.Empty, "Import Data Value");
        }

        public List<Point4D> GetResultingPoints() => _resulting_points;

        #region Step Functions

        public bool Next(int step)
        {
            // The step passed in is the one being left, so Next(0) sets up step 1.
            _current_step = step+1;
            if (!SetupStep(_current_step))
            {
                Close();
            }
            return true;
        }
        public void Back(int step)
        {
            // Clears the view model of the step being left before moving. From step 1, Back(1)
            // discards the column constructor and sets up step 0, so the next Next rebuilds the
            // assignments from the options selected at that point.
            SetVMOnBack(_current_step);
            _current_step = step-1;
            SetupStep(_current_step);
        }

        public bool Finish(bool silent_fail = false)
        {
            // W is read only when an options view model exists and at least one of its columns is
            // selected.
            return CollectSensorDataPoints(_file_name, csv_options_vm!= null && csv_options_vm.GetSelectedColumnNames().Any(), _csv_constructor_vm, _units, out _resulting_points, silent_fail);
        }

        public static bool CollectSensorDataPoints(string filename, bool include_data, CSVImporterConstructor csv_vm, Units units, out List<Point4D> pts_4d, bool silent_fail = false)
        {
            ReadCSVDataAsPoint4D reader = new ReadCSVDataAsPoint4D(filename, 100, Int32.MaxValue);
            reader.SetDelimiters(csv_vm.Delimiters);
            // Entries 0 to 3 of the standard names, built with the short length label of the given
            // units, are looked up in csv_vm to pick the X, Y, Z and W columns.
            string[] names = CSVImporterConstructor.GetStandardColumnNames(true, units.length(Units.LabelLength.SHORT));
            reader.AssignColumnToX(csv_vm.GetColumnIndex(names[0]));
            reader.AssignColumnToY(csv_vm.GetColumnIndex(names[1]));
            reader.AssignColumnToZ(csv_vm.GetColumnIndex(names[2]));

            if (include_data)
            {
                reader.AssignColumnToW(csv_vm.GetColumnIndex(names[3]));
            }    
            
            // The using block releases the wait cursor on both return paths, including the failure
            // one.
            using (WaitCursor w = new WaitCursor())
            {
                List<PointXYZW> pts_xyzw = new List<PointXYZW>();
                reader.GetDataFromFile(pts_xyzw);
                // Each PointXYZW is copied field by field into a new Point4D, giving one Point4D
                // per point read.
                pts_4d = pts_xyzw.Select(pt => {
                    Point4D pt_4d = new Point4D();
                    pt_4d.X = pt.X;
                    pt_4d.Y = pt.Y;
                    pt_4d.Z = pt.Z;
                    pt_4d.W = pt.W;
                    return pt_4d;
                }).ToList();

                // An empty read counts as failure; by then pts_4d is already an empty list, so the
                // out parameter is set either way.
                if (pts_xyzw.Count == 0)
                {
                    if (!silent_fail)
                        MessageBox.Show("Invalid data type, all values must be a number.");
                    return false;
                }
                
            }

            return true;
        }

        private bool SetupStep(int step)
        {
            if (step == (int)eSensorDataWizardSteps.SENSOR_DATA_WIZARD_STEP_CSV_OPTIONS)
            {
                if (csv_options_vm == null)
                    CreateCSVOptionVM();
            }
            if (step == (int)eSensorDataWizardSteps.SENSOR_DATA_WIZARD_STEP_CSV_ASSIGNMENTS)
            {
                if (csv_constructor_vm == null)
                {
                    List<string> names = CSVImporterConstructor.GetStandardColumnNames(false, _units.length(Units.LabelLength.SHORT)).ToList<string>();
                    if(csv_options_vm != null)
                        names.AddRange(csv_options_vm.GetSelectedColumnNames());
                    // QuikSlope files get their own constructor subtype; every other file type
                    // uses the generic CSVImporterConstructor with the same file, start row and
                    // column names.
                    csv_constructor_vm =  _file_type == PointCloudDataFileType.QuikSlope ? new QuikSlopeCSVImporterConstructor(_file_name, _start_row, names.ToArray()) : new CSVImporterConstructor(_file_name, _start_row, names.ToArray());
                    csv_constructor_vm.setDelimiter(_delimiter);
                }
                else
                {
                    // An existing constructor keeps its assignments, and only its window is
                    // recreated.
                    csv_constructor_vm.RecreateWindow();
                }
            }
            return true;
        }
        private void SetVMOnBack(int step) {
            switch (step) {
                case (int)eSensorDataWizardSteps.SENSOR_DATA_WIZARD_STEP_CSV_OPTIONS:
                    csv_options_vm = null;
                break;
                case (int)eSensorDataWizardSteps.SENSOR_DATA_WIZARD_STEP_CSV_ASSIGNMENTS:
                    _csv_constructor_vm = null;
                break;
            }
        }
        #endregion
    }
}
