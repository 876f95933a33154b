/*
 * Edits a caller-owned library of user-defined support functions, each a list of distance/capacity
 * points. The constructor picks the selected function, adding a new one first when not in edit
 * mode or when the library is empty. It then builds a grid view model over that function's points,
 * whose RefreshPlot event redraws the chart. OK checks and sorts every function before closing,
 * and a click that would leave an invalid function is blocked.
 */
using CADViewerComProtocol;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Design;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using DevExpress.Xpf.Charts;
using LORRAVIA.UserInterface;

namespace LORRAVIA
{
    /// <summary>
    /// Interaction logic for UserDefinedSupportWindow.xaml
    /// </summary>
    public partial class UserDefinedSupportWindow : ModelessWindow
    {
        #region Data Members

        /// <summary>
        /// Units used to build the axis titles with the current length and force units.
        /// </summary>
        private Units _units;

        /// <summary>
        /// The caller's own collection; add and delete change it directly.
        /// </summary>
        private ObservableCollection<UserDefinedSupport> _userdefSupportLibrary;

        // Dictionary Known Function names and their Ids
        private Dictionary<string, int> fn_names = new Dictionary<string, int>();

        // Store added UserDefSupportPoints
        private List<UserDefSupportPoints> temporaryItems = new List<UserDefSupportPoints>();
        #endregion

        #region Constructors
        // We need to know what point the user selected, when we open the window.
        public UserDefinedSupportWindow(System.Windows.Window parent, ObservableCollection<UserDefinedSupport> functionLibrary, string selectedFunctionID, Units units, bool editMode)
            : base(parent, true)
        {
            DataContext = this;
            _units = units;
            _userdefSupportLibrary = functionLibrary;
            SelectedFunctionID = selectedFunctionID;

            // Outside edit mode, the newly appended function becomes the selection, overriding
            // selectedFunctionID.
            if (!editMode)
            {
                addFunction();
                SelectedFunctionID = userdefSupportLibrary[userdefSupportLibrary.Count - 1].UUID;
            }

            // Same collection as _userdefSupportLibrary, so after the branch above the count is
            // already 1 and this runs only in edit mode with an empty library.
            if (functionLibrary.Count == 0)
            {
                addFunction();
                SelectedFunctionID = userdefSupportLibrary[0].UUID;
            }

            // In edit mode, selectedFunctionID must match a UUID in a non-empty library. If none
            // matches, selectedFunction stays null while the grid construction below reads its
            // DataPoints and Name.
            foreach (UserDefinedSupport func in _userdefSupportLibrary)
            {
                if (func.UUID == SelectedFunctionID)
                {
                    selectedFunction = func;
                    break;
                }
            }

            // Keys name the point properties. Item1 is the column title with units, and Item2 is
            // the column position: Distance first, Capacity second.
            var columnTitles = new Dictionary<string, System.Tuple<string, int, bool>>();
            columnTitles["Distance"] = new System.Tuple<string, int, bool>(XAxis, 0, true);
            columnTitles["Capacity"] = new System.Tuple<string, int, bool>(YAxis, 1, true);
            dataGridUserControlViewModel = new UserDefinedSupportDataGridViewModel(columnTitles, selectedFunction.DataPoints, selectedFunction.Name);

            UserDefinedSupportDataGridViewModel temp = dataGridUserControlViewModel;
            // The subscription comes before InitializeComponent, but the first refreshPlot call
            // comes after it, because lineSeries exists only once the XAML is loaded.
            temp.RefreshPlot += new RFCGenericEventHandler(refreshPlot);
            InitializeComponent();
            refreshPlot();
        }
        #endregion

        #region Properties
        /// <summary>
        /// Recomputed from Units on every read, so the titles follow the unit setting.
        /// </summary>
        public string XAxis { get { return Units.GetStringWithUnit("Distance (%u)", Unit.UnitType.LENGTH, Units); } }
        public string YAxis { get { return Units.GetStringWithUnit("Capacity (%u)", Unit.UnitType.FORCE, Units); } }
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

        // the ID of the function that the user selected
        public string SelectedFunctionID { get; set; }

        // the selected Function from the UserDefinedSupport window
        public UserDefinedSupport selectedFunction { get; set; }

        public ObservableCollection<UserDefinedSupport> userdefSupportLibrary
        {
            get
            {
                return _userdefSupportLibrary;
            }
        }

        public UserDefinedSupportDataGridViewModel dataGridUserControlViewModel { get; set; }

        #endregion

        #region EventHandlers
        private void addButtonHandler(object sender, EventArgs args)
        {
            addFunction();
        }

        // Adds a new function named after the default name followed by a
        // sequential number.
        private void addFunction()
        {
            UserDefinedSupport fn = new UserDefinedSupport();
            // The base is the default name of a new UserDefinedSupport plus a space, with a number
            // appended.
            string nameToAssign = fn.Name + " ";
            // Numbering starts at count + 1 and increases until the name is neither in fn_names
            // nor used by a function. For example, with two functions the candidate is "<default>
            // 3"; if that name is taken, the result is "<default> 4".
            int i = _userdefSupportLibrary.Count + 1;
            while (fn_names.ContainsKey(nameToAssign + i.ToString()) || _userdefSupportLibrary.Any(f => f.Name == nameToAssign + i.ToString()))
            {
                // this should not need to be incremented an indefinite amount.
                i++;
            }
            fn.Name = nameToAssign + i.ToString();
            _userdefSupportLibrary.Add(fn);
        }

        // "Delete button"- remove the UserDefinedSupport from the library at the selected spot
        private void deleteButtonHandler(object sender, EventArgs args)
        {
            // Removing a null or non-function selection does nothing. The first list entry is then
            // selected.
            _userdefSupportLibrary.Remove(userDefinedSupportListBox.SelectedItem as UserDefinedSupport);
            userDefinedSupportListBox.SelectedIndex = 0;
        }

        // Copy to clipboard button
        private void ClipBoard(object sender, EventArgs args)
        {

            // Renders the chart's current size at 96 DPI. The chart is painted through a
            // VisualBrush onto a new rectangle so the image starts at the origin instead of
            // carrying the chart's offset within the window.
            RenderTargetBitmap bmp = new RenderTargetBitmap((int)FunctionChart.ActualWidth, (int)FunctionChart.ActualHeight, 96, 96, System.Windows.Media.PixelFormats.Pbgra32);
            Size size = new Size(FunctionChart.ActualWidth, FunctionChart.ActualHeight);
            var visual = new Rectangle
            {
                Width = FunctionChart.ActualWidth,
                Height = FunctionChart.ActualHeight,
                Fill = new VisualBrush(FunctionChart)
            };
            // The rectangle is not in the visual tree, so it needs an explicit measure and arrange
            // to receive a size before it can render.
            visual.Measure(size);
            visual.Arrange(new Rect(size));
            visual.UpdateLayout();
            bmp.Render(visual);
            Clipboard.SetImage(bmp);
        }

        /// <summary>
        /// Repoints the grid at the new function, sorts its points by distance and redraws. Nothing
        /// happens while no function is selected.
        /// </summary>
        private void OnFunctionChanged(object sender, EventArgs e)
        {
            if (selectedFunction != null)
            {
                dataGridUserControlViewModel.RefreshPoints(selectedFunction.Name, selectedFunction.DataPoints);
                orderList(userDefinedSupportListBox.SelectedItem as UserDefinedSupport);
                refreshPlot();
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            // The new delegate has the same target and method as the one added in the constructor,
            // so delegate equality lets it remove that one.
            UserDefinedSupportDataGridViewModel temp = dataGridUserControlViewModel;
            temp.RefreshPlot -= new RFCGenericEventHandler(refreshPlot);

            base.OnClosed(e);
        }

        public override void okayButtonHandler(object sender, RoutedEventArgs e)
        {
            //check validity of all data points before closing window:
            foreach (UserDefinedSupport fn in _userdefSupportLibrary)
            {

                // Stops at the first invalid function and keeps the window open. Functions checked
                // before it have already been sorted.
                if (!GenericPlainPointsDataGridUserControlViewModel<UserDefSupportPoints>.CheckFunctionValidity(fn.DataPoints.ToList<UserDefSupportPoints>(), fn.Name))
                {
                    return;
                }
                orderList(fn);
            }
            // Reached only when every function passed the check.
            base.okayButtonHandler(sender, e);
            return;
        }

        /// <summary>
        /// Sorting goes through the grid view model, so its out-of-order warning can appear here.
        /// </summary>
        private void orderList(UserDefinedSupport fn)
        {
            if (fn != null)
            {
                dataGridUserControlViewModel.orderList(fn.DataPoints);
            }

        }

        /// <summary>
        /// Draws the selected function's points, capacity against distance, in the chart's line
        /// series. Before the chart exists (during construction) nothing is drawn.
        /// </summary>
        private void refreshPlot()
        {
            if (lineSeries == null)
            {
                return;
            }

            // The series is cleared before the null check, so an empty selection leaves an empty
            // chart.
            lineSeries.Points.Clear();
            if (selectedFunction == null)
            {
                return;
            }

            // Points are plotted in collection order; sorting is left to orderList.
            foreach (UserDefSupportPoints point in selectedFunction.DataPoints)
            {
                lineSeries.Points.Add(new SeriesPoint(point.Distance, point.Capacity));
            }
        }

        /// <summary>
        /// The list may switch to another function only when the points of the one being left are
        /// valid; otherwise the click is swallowed and the selection stays.
        /// </summary>
        private void OnSelectionChanging(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Only mouse clicks pass through here, so selection changes made in code, such as by
            // the delete handler, are not checked.
            if (selectedFunction != null &&
                !GenericPlainPointsDataGridUserControlViewModel<UserDefSupportPoints>.CheckFunctionValidity(selectedFunction.DataPoints.ToList<UserDefSupportPoints>(), selectedFunction.Name))
            {
                e.Handled = true;
            }
        }
        #endregion
    }
}
