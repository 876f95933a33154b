/*
 * A dialog that defines a stress history either as a constant or as a table of points keyed by
 * depth or elevation. The table's value column is OCR or Pc, depending on the history type. The
 * constructor builds the column map and wires the grid view model. It sets the method and constant
 * only after InitializeComponent, because the method setter checks radio buttons that exist only
 * once the XAML is loaded. Radio button clicks and the grid's post-generation event both run
 * SetUpDataGrid. SetUpDataGrid shows the matching key column and tells the view model whether
 * table rows are enabled.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using LORRAVIA.UserInterface;
using LORRAVIA;

namespace LORRAVIA
{
    /// <summary>
    /// Interaction logic for DefineStressHistoryTypeWindow.xaml
    /// </summary>
    public partial class DefineStressHistoryTypeWindow : ModelessWindow
    {
        public StressHistoryDataGridViewModel dataGridUserControlViewModel { get; set; }

        double _constant;
        DelayedObservableCollection<SHANSEPPoints> _dataPoints;
        Units _units;
        eStressHistoryTypeMethod _stressMethodType;


        public DefineStressHistoryTypeWindow(Window parent, eStressHistoryTypeMethod type_method, eStressHistoryType type, DelayedObservableCollection<SHANSEPPoints> points, double constant, Units units)
            : base(parent, true)
        {
            DataContext = this;
            _units = units;
            _dataPoints = points;

            // Setup the view model.
            Dictionary<string, Tuple<string, int, bool>> columns = new Dictionary<string, Tuple<string, int, bool>>();
            // Both the Depth and Elevation columns are always created; SetUpDataGrid later hides
            // whichever one the current method does not use.
            columns["Depth"] = new Tuple<string, int, bool>(string.Format("Depth ({0})", Units.length(Units.LabelLength.SHORT)), 0, false);
            columns["Elevation"] = new Tuple<string, int, bool>(string.Format("Elevation ({0})", Units.length(Units.LabelLength.SHORT)), 0, false);
            // OCR is unitless, so its header has no unit; Pc is labelled with the short pressure
            // unit.
            if (type == eStressHistoryType.OVERCONSOLIDATION_RATIO)
            {
                columns["OverconsolidationRatio"] = new Tuple<string, int, bool>("OCR", 1, false);
            }
            else
            {
                columns["Pc"] = new Tuple<string, int, bool>(string.Format("Pc ({0})", Units.pressure(Units.LabelLength.SHORT)), 1, false);
            }

            // DataGridEnable is read here before stressMethodType is assigned below; SetUpDataGrid
            // later pushes the current method's state through have_sets.
            this.dataGridUserControlViewModel = new StressHistoryDataGridViewModel(columns, _dataPoints, DataGridEnable);

            // Column visibility is reapplied every time the grid is generated; the handler is
            // removed in OnClosed.
            this.dataGridUserControlViewModel.GridGeneratedPostProcess += SetUpDataGrid;
            this.dataGridUserControlViewModel.SetStressHistoryMethod(type);
            this.dataGridUserControlViewModel.SetStressTypeMethod(type_method);
            // Must run before stressMethodType is set, because that setter checks constantRB,
            // depthRB or elevationRB.
            InitializeComponent();
            stressMethodType = type_method;
            Constant = constant;
        }

        public double Constant
        {
            get
            {
                return _constant;
            }
            set
            {
                // Change notification is raised only when the value actually differs.
                if (_constant != value)
                {
                    _constant = value;
                    NotifyPropertyChanged("Constant");
                }
            }
        }

        public DelayedObservableCollection<SHANSEPPoints> DataPoints
        {
            get
            {
                return _dataPoints;
            }
            set
            { 
                if(_dataPoints != value)
                {
                    _dataPoints = value;
                    NotifyPropertyChanged("DataPoints");
                }
            }
        }

        public bool DataGridEnable
        {
            get
            {
                // True only for DEPTH or ELEVATION; CONSTANT, or any other value, disables the
                // table.
                return _stressMethodType == eStressHistoryTypeMethod.DEPTH || _stressMethodType == eStressHistoryTypeMethod.ELEVATION;
            }
        }

        public Units Units
        {
            get
            {
                return _units;
            }
            set
            {
                _units = value;
            }
        }

        public eStressHistoryTypeMethod stressMethodType
        {
            get
            {
                return _stressMethodType;
            }
            set
            {
                if (_stressMethodType != value)
                {
                    _stressMethodType = value;
                    NotifyPropertyChanged("stressMethodType");
                }

                // This sync runs even when the value is unchanged, so reassigning the current
                // method re-checks its radio button; unknown values leave the buttons untouched.
                switch (_stressMethodType)
                {
                    case eStressHistoryTypeMethod.CONSTANT: constantRB.IsChecked = true; break;
                    case eStressHistoryTypeMethod.DEPTH: depthRB.IsChecked = true; break;
                    case eStressHistoryTypeMethod.ELEVATION: elevationRB.IsChecked = true; break;
                    default: break;
                }
                    

            }
        }

        public void OnMethodTypeClick(object sender, RoutedEventArgs e)
        {
            // A sender that is none of the three buttons keeps the current method, but the grid is
            // still refreshed below.
            if (sender == constantRB)
            {
                stressMethodType = eStressHistoryTypeMethod.CONSTANT;
            }
            else if (sender == depthRB)
            {
                stressMethodType = eStressHistoryTypeMethod.DEPTH;
            }
            else if (sender == elevationRB)
            {
                stressMethodType = eStressHistoryTypeMethod.ELEVATION;
            }
            SetUpDataGrid();
        }

        /// <summary>
        /// Change column visibility
        /// </summary>
        public void SetUpDataGrid()
        {
            // The grid control may not exist yet when the view model first raises
            // GridGeneratedPostProcess; in that case only the view model is updated.
            if (dataGridUserControl != null)
            {
                // Depth stays visible for CONSTANT as well as DEPTH; Elevation is shown only for
                // ELEVATION.
                dataGridUserControl.ShowHideColumn("Depth", stressMethodType == eStressHistoryTypeMethod.DEPTH ||
                    stressMethodType == eStressHistoryTypeMethod.CONSTANT);
                dataGridUserControl.ShowHideColumn("Elevation", stressMethodType == eStressHistoryTypeMethod.ELEVATION);
            }

            dataGridUserControlViewModel.have_sets = DataGridEnable;
            dataGridUserControlViewModel.SetStressTypeMethod(stressMethodType);
        }


        protected override void OnClosed(EventArgs e)
        {
            // Detaches the handler so the view model no longer calls into the closed window.
            dataGridUserControlViewModel.GridGeneratedPostProcess -= SetUpDataGrid;
            base.OnClosed(e);
        }

        public override void okayButtonHandler(object sender, RoutedEventArgs e)
        {
            // Table methods need at least one row; returning before the base handler keeps the
            // window open so the user can add data.
            if (_stressMethodType == eStressHistoryTypeMethod.DEPTH || _stressMethodType == eStressHistoryTypeMethod.ELEVATION)
            {
                if (_dataPoints.Count == 0)
                {
                    MessageBox.Show("Error, must have depth or elevation data defined in the table.");
                    return;
                }
            }

            // Reassigning through the setter re-runs the radio button sync before the base handler
            // completes.
            stressMethodType = _stressMethodType;
            base.okayButtonHandler(sender, e);
        }
    }
}
