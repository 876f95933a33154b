using System;
using Eyeshot3DView;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using LORRAVIA.UserInterface;
using System.ComponentModel;
using LORRAVIAInterpolation;

namespace LORRAVIA
{
    public partial class AddPWPPointSetWindow : LORRAVIA.UserInterface.ModelessWindow
    {
        /// <summary>
        /// Keyed by property so selections can be grouped per material; these fields are not read
        /// anywhere in this class.
        /// </summary>
        public Dictionary<PropertyData, List<EntityPiece>> selected_entities;
        public Dictionary<PropertyData, List<GeometryNode>> selected_nodes;
        /// <summary>
        /// Display strings for the interpolation methods offered to 3D point sets, built once in
        /// the constructor and reused on every switch of dimension.
        /// </summary>
        private Array all3DMethods;
        /// <summary>
        /// Same for 2D point sets; the 2D list starts with linear interpolation and leaves out
        /// natural neighbour.
        /// </summary>
        private Array all2DMethods;

        private List<InterpolationPoint> tempStorageMeanStress = new List<InterpolationPoint>();

        /// <summary>
        /// Viewport layout passed in by the caller and kept for the window's lifetime.
        /// </summary>
        private LORRAVIAViewportLayout vl__;
        /// <summary>
        /// Index into gwListDisplayed of the point set being edited. The constructor sets it to 0,
        /// so the list must never be empty when headers and the grid view model are built.
        /// </summary>
        private int cur_set_indx;

        public PWPPointSetDataGridViewModel dataGridUserControlViewModel { get; set; }

        /// <summary>
        /// Construvtor of the window, passing RFCViewportLayout 
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="propsLibrary"></param>
        /// <param name="units"></param>
        /// <param name="vl_"></param>
        public AddPWPPointSetWindow(Window parent, ICollectionView propsLibrary, Units units, LORRAVIAViewportLayout vl_)
            : base(parent, true)
        {
            // Stored before any other setup so later handlers can reach the viewport.
            this.vl__ = vl_;
            // The window is its own binding source, so cur_point_set_name, have_sets and
            // Collection bind straight from the XAML.
            this.DataContext = this;
            this.ContentRendered += OnPropDialogContentRendered;
            // Units must be set before the column headers below are formatted from it.
            this.units = units;

            gwListDisplayed = new ObservableCollection<PWPPointSetData>();
            gw_list = new PropertyList();

            // The order of this list is the order shown in the combo box.
            all3DMethods = EnumViewConverter.GetDisplayValues(typeof(LORRAVIAInterpolationType), new List<LORRAVIAInterpolationType>{LORRAVIAInterpolationType.HYBRID,LORRAVIAInterpolationType.INVERSE_DISTANCE_TO_POWER, LORRAVIAInterpolationType.THIN_PLATE_SPLINE, LORRAVIAInterpolationType.KRIGING, LORRAVIAInterpolationType.MODIFIED });
            all2DMethods = EnumViewConverter.GetDisplayValues(typeof(LORRAVIAInterpolationType), new List<LORRAVIAInterpolationType> { LORRAVIAInterpolationType.MODIFIED,LORRAVIAInterpolationType.HYBRID, LORRAVIAInterpolationType.INVERSE_DISTANCE_TO_POWER,  LORRAVIAInterpolationType.KRIGING, LORRAVIAInterpolationType.THIN_PLATE_SPLINE });

            /* Properties library items copied to datagrid. */
            if (propsLibrary.IsEmpty)
            {
                // Runs exactly once (p = 1), so an empty library starts with a single set named
                // "Water Grid 1".
                for (int p = 1; p < 2; ++p)
                {
                    PWPPointSetData grid = new PWPPointSetData(PWPPointSetData.getDefaultColor(p), "Water Grid " + p);
                    gwListDisplayed.Add(grid);
                }
            }
            else
            {
                foreach (PWPPointSetData element in propsLibrary)
                {
                    // Each set is duplicated so edits stay local until OK is pressed; Cancel
                    // leaves the library untouched.
                    PWPPointSetData h = new PWPPointSetData(element);
                    h.copyFrom(element);
                    gwListDisplayed.Add(h);
                }
              
            }
            // Both branches above leave at least one set, so index 0 is valid here.
            cur_set_indx = 0;
            ((INotifyPropertyChanged)gwListDisplayed).PropertyChanged += OnGridSetChanged;

            // Each entry maps a column key to (header text, column index, flag). Index 3 is the
            // pressure column that UpdateColumnHeader rewrites later.
            Dictionary<string, Tuple<string, int, bool>> headers = new Dictionary<string, Tuple<string, int, bool>>();
            headers["X"] = new Tuple<string, int, bool>(string.Format("X ({0})", units.length(Units.LabelLength.SHORT)), 0, true);
            headers["Y"] = new Tuple<string, int, bool>(string.Format("Y ({0})", units.length(Units.LabelLength.SHORT)), 1, true);
            headers["Z"] = new Tuple<string, int, bool>(string.Format("Z ({0})", units.length(Units.LabelLength.SHORT)), 2, true);
            // The header depends on the set's pressure type: Pore Pressure uses pressure units,
            // while both head types use length units.
            headers["CommonValue"] = new Tuple<string, int, bool>(GetPressureHeaderName(gwListDisplayed[cur_set_indx]), 3, false);

            // The view model is bound to the first set's point list, so grid edits write straight
            // into that set.
            dataGridUserControlViewModel = new PWPPointSetDataGridViewModel(units, headers, gwListDisplayed[cur_set_indx].points, gwListDisplayed[cur_set_indx].Name, have_sets);
            dataGridUserControlViewModel.GridGeneratedPostProcess += ResetFunctionDataGridColumns;
            // The named controls (gwListBox, combo boxes, radio buttons) only exist after this
            // call, so everything below must come after it.
            InitializeComponent();
            // If we already add in a 3d point set, then we will default it to a 3d excavation
            addToCollection(gwListDisplayed[0].Is3D ? all3DMethods : all2DMethods, !gwListDisplayed[0].Is3D);
            // With a single set, Delete starts disabled so the list cannot be emptied.
            deleteButton.IsEnabled = (gwListDisplayed.Count > 1);
            updateRadioButtons();
        }
 

        /// <summary>
        /// Fills the interpolation method list for the selected point set and resets
        /// its method when that method is not offered in the list.
        /// </summary>
        /// <param name="array"></param>
        /// <param name="is2DMethod"></param>
        private void addToCollection(Array array, bool is2DMethod)
        {
            // Assumes a selected item. If nothing is selected, data is null and the next line
            // throws.
            PWPPointSetData data = gwListBox.SelectedItem as PWPPointSetData;
            var cur = data.InterpolationMethod.GetEnumDescription();
            // A fresh collection is assigned each call, so the binding target has to be refreshed
            // explicitly because no change notification is raised.
            Collection = new ObservableCollection<string>();
            int count = 0;
            foreach (var item in array)
            {
                // count is incremented but never read.
                ++count;
                Collection.Add((string)item);
            }
            interpolationMethodComboBox.GetBindingExpression(ComboBox.ItemsSourceProperty).UpdateTarget();
            // A method that is not valid for the new dimension is replaced by the dimension's
            // default: hybrid for 3D, the modified (triangulation) method for 2D. Both defaults
            // appear in their respective lists.
            if (cur == null || !Collection.Contains(cur))
            {
                if (data.Is3D)
                    data.InterpolationMethod = LORRAVIAInterpolationType.HYBRID;
                else
                    data.InterpolationMethod = LORRAVIAInterpolationType.MODIFIED;
            }
        }


        /// <summary>
        /// Selects the set with this ID and re-points the grid at its points. An unknown ID leaves
        /// everything unchanged.
        /// </summary>
        public void SetActivePropByID(String id)
        {
            for (int i = 0; i < gwListDisplayed.Count; ++i)
            {
                if (id == gwListDisplayed[i].ID)
                {
                    cur_set_indx = i;
                    this.gwListBox.SelectedIndex = cur_set_indx;
                    dataGridUserControlViewModel.RefreshPoints((gwListBox.SelectedItem as PWPPointSetData).Name, (gwListBox.SelectedItem as PWPPointSetData).points);
                    ResetFunctionDataGridColumns();
                    NotifyPropertyChanged("cur_point_set_name");

                    return;
                }
            }
        }

        /// <summary>
        /// Two-way bound to the name text box. An out-of-range index reads back as an empty string,
        /// but the setter does not check the range.
        /// </summary>
        public string cur_point_set_name
        {
            get
            {
                if ((cur_set_indx >= 0) && (cur_set_indx < gwListDisplayed.Count))
                {
                    return gwListDisplayed[cur_set_indx].Name;
                }
                else
                {
                    return "";
                }
            }
            set
            {
                // Writing only on a real change avoids needless notifications while the user
                // types.
                if (value != gwListDisplayed[cur_set_indx].Name)
                {
                    gwListDisplayed[cur_set_indx].Name = value;
                }
            }
        }

        /// <summary>
        /// Event for when material list gets changed (if a user deletes a material)
        /// then this in front is called
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnGridSetChanged(Object sender, PropertyChangedEventArgs e)
        {
            // Clamps the index after the list shrinks. For example, 3 sets with index 2, then one
            // deleted, gives index 1. If the list is emptied, the index becomes -1 and the getter
            // returns "".
            if (cur_set_indx >= gwListDisplayed.Count)
            {
                cur_set_indx = gwListDisplayed.Count - 1;
            }

            NotifyPropertyChanged("cur_point_set_name");
            NotifyPropertyChanged("have_sets");
        }

        /// <summary>
        /// Called when the window content is rendered.
        /// </summary>
        private void OnPropDialogContentRendered(object sender, EventArgs e)
        {
            // Locks the list box at its first rendered height so that adding many sets scrolls
            // inside it instead of growing the window.
            gwListBox.MaxHeight = gwListBox.ActualHeight;
        }

        /// <summary>
        /// Called when window initializes. Puts the point sets in the list box.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WindowInitialized(object sender, EventArgs e)
        {
            gwListBox.ItemsSource = gwListDisplayed;
        }

        /// <summary>
        /// Overrides the OnClosed event for the window and also unhooks from the 
        /// grid generated event of the data grid view model.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnClosed(EventArgs e)
        {
            // The view model can outlive the window, so the handler is removed to stop callbacks
            // into a closed window.
            dataGridUserControlViewModel.GridGeneratedPostProcess -= ResetFunctionDataGridColumns;
            base.OnClosed(e);
        }

        /// <summary>
        /// Marks the move up button being clicked.
        /// This function writes the modified dataGrid values to the struct.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public virtual void MoveUpButtonHandler(Object sender, RoutedEventArgs args)
        {
            int iIndex = gwListBox.SelectedIndex;
            // Index 0 cannot move up, and -1 means nothing is selected.
            if (iIndex <= 0 || iIndex >= gwListDisplayed.Count())
            {
                return;
            }

            var materialToMove = gwListDisplayed[iIndex];
            gwListDisplayed.Move(iIndex, iIndex - 1);
            // Re-selects by ID instead of index because Move changes every index in between.
            SetActivePropByID(materialToMove.ID);
        }
        /// <summary>
        /// This function is for when the move down button is clicked
        /// it moves the current selected material list down.
        /// This function writes the modified dataGrid values to the struct.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public virtual void MoveDownButtonHandler(Object sender, RoutedEventArgs args)
        {
            int iIndex = gwListBox.SelectedIndex;

            // The last item cannot move down.
            if (iIndex < 0 || iIndex >= gwListDisplayed.Count() - 1)
            {
                return;
            }

            var materialToMove = gwListDisplayed[iIndex];
            gwListDisplayed.Move(iIndex, iIndex + 1);
            SetActivePropByID(materialToMove.ID);
        }

        private bool ValidateInput(PWPPointSetData theData)
        {
            // A set with no points is the only rejected input.
            if (theData.points.Count == 0)
                return false;
            return true;
        }

        /// <summary>
        /// Event where OK button is clicked and data from window is written to 
        /// the PropertyData object.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override void okayButtonHandler(Object sender, RoutedEventArgs e)
        {
            // All sets are checked before any is written, so gw_list is never left half-filled.
            foreach (var item in gwListDisplayed)
            {
                if (!ValidateInput(item))
                {
                    // Shows the offending set so the user can see which one is empty.
                    if (gwListBox.Items.Contains(item))
                        gwListBox.SelectedItem = item;
                    MessageBox.Show("Input is not valid.");
                    return;
                }
            }

            foreach (var iter in gwListDisplayed)
            {
                // Adds to whatever gw_list already holds. It is created empty in the constructor,
                // so one OK gives one copy of each set.
                gw_list.Add(iter);
            }

            base.okayButtonHandler(sender, e);
        }

        public ObservableCollection<PWPPointSetData> gwListDisplayed
        {
            get
            {
                return _materialListDisplayed;
            }
            set
            {
                if (value != _materialListDisplayed)
                {
                    _materialListDisplayed = value;
                }
            }
        }

        public ObservableCollection<String> Collection { get; set; }


        public PropertyList gw_list;

        public Units units;

        private ObservableCollection<PWPPointSetData> _materialListDisplayed;

        /// <summary>
        /// Triggered when the material list box has changed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void gwListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The ListBox selection has changed, synchronize the DataGrid to contain the same selection.
            int iIndex = gwListBox.SelectedIndex;
            // SelectedIndex is -1 while the ListBox is cleared or rebuilt.
            if (iIndex < 0 || gwListDisplayed == null || iIndex >= gwListDisplayed.Count)
            {
                return;
            }


            // The index must be updated before the radio buttons and the grid read the selection.
            cur_set_indx = iIndex;
            updateRadioButtons();
            PWPPointSetData data = gwListBox.SelectedItem as PWPPointSetData;
            if (data != null)
            {
                if (data.Is3D)
                    addToCollection(all3DMethods, false);
                else
                    addToCollection(all2DMethods, true);
                interpolationMethodComboBox.GetBindingExpression(ComboBox.ItemsSourceProperty).UpdateTarget();
            }
            // If data is null this throws; the bounds check above is what keeps SelectedItem
            // non-null in practice.
            dataGridUserControlViewModel.RefreshPoints((gwListBox.SelectedItem as PWPPointSetData).Name, (gwListBox.SelectedItem as PWPPointSetData).points);

            ResetFunctionDataGridColumns();

            NotifyPropertyChanged("cur_point_set_name");
        }

        /// <summary>
        /// Called when the add material button is pressed to add in a new 
        /// platform in the list.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public virtual void addButtonHandler(Object sender, RoutedEventArgs args)
        {
            // The default name uses count + 1, so after a deletion it can repeat an existing name.
            // For example, sets 1 and 3 remaining gives a new "Water Grid 3".
            int nMatColNum = this.gwListDisplayed.Count() + 1;

            if (gwListDisplayed.Count <= 0)
            {
                // Only reached on an empty list. It points one past the end (1 for a list of one),
                // so the selection set below falls out of range.
                cur_set_indx = nMatColNum;
            }

            // names = default: 1,2,3,consecutively

            PWPPointSetData listData = new PWPPointSetData(PWPPointSetData.getDefaultColor(nMatColNum), "Water Grid " + nMatColNum);

            // The new set is appended and inherits the constructor's default type and dimension.
            this.gwListDisplayed.Add(listData);


            /* Enables the delete button once the list holds a point set. */
            if (this.gwListDisplayed.Count > 0)
            {
                deleteButton.IsEnabled = true;
            }
            else
            {
                deleteButton.IsEnabled = false;
            }

            // Unless the list was empty, this re-selects the previously current set, not the new
            // one.
            gwListBox.SelectedIndex = cur_set_indx;
            NotifyPropertyChanged("cur_point_set_name");
        }

        public bool have_sets
        {
            get
            {
                // Bound to the name box's IsEnabled and refreshed through OnGridSetChanged.
                return gwListDisplayed.Count > 0;
            }
        }

        /// <summary>
        /// Called when the delete button on the material list is pressed.
        /// Removes the selected, or last entry, material from the list and saved only
        /// when ok button is hit.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public virtual void deleteButtonHandler(Object sender, RoutedEventArgs args)
        {
            int iIndex = gwListBox.SelectedIndex;
            // Protect against -1 index when no materials are selected. Proceed to delete the last entry, but also don't delete the last underlying material.
            if (gwListDisplayed == null || gwListDisplayed.Count == 0)
            {
                return;
            }
            // With no selection, the last set is removed.
            if (iIndex < 0 || iIndex >= gwListDisplayed.Count)
            {
                iIndex = gwListDisplayed.Count - 1;
            }

            // RemoveAt fires SelectionChanged, so cur_set_indx can be updated before this method
            // continues.
            gwListDisplayed.RemoveAt(iIndex);
            // reset the index if out of range
            iIndex = gwListBox.SelectedIndex;
            if (iIndex < 0 || iIndex >= gwListDisplayed.Count)
            {
                iIndex = gwListDisplayed.Count - 1;
            }
            // Falls back to the last set, keeping a selection whenever the list is not empty.
            gwListBox.SelectedIndex = iIndex;

            /* Disables the delete button for when there is only 1 
             * material remaining in the list. */
            if (gwListDisplayed.Count <= 1)
            {
                ((Button)sender).IsEnabled = false;
            }
            else
            {
                ((Button)sender).IsEnabled = true;
            }
        }

        private void updateRadioButtons()
        {
            PWPPointSetData data = gwListBox.SelectedItem as PWPPointSetData;
            if (data != null)
            {
                // Both buttons are set explicitly so the display matches the data when switching
                // between sets.
                threeRadioButton.IsChecked = data.Is3D;
                twoRadioButton.IsChecked = !data.Is3D;
            }
        }

        private void type_combobox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ResetFunctionDataGridColumns();
        }

        private void dimensionRadioButton_Click(object sender, RoutedEventArgs e)
        {
            // The 2D plane combo also routes here; its sender matches neither button, so only the
            // grid and column refresh below run.
            if (sender == this.threeRadioButton)
            {
                (this.gwListBox.SelectedItem as PWPPointSetData).Is3D = true;
                addToCollection(all3DMethods, false);
            }
            else if (sender == this.twoRadioButton)
            {
                (this.gwListBox.SelectedItem as PWPPointSetData).Is3D = false;
                addToCollection(all2DMethods, true);
            }
            // The dimension and plane decide which coordinate columns are shown, so both the
            // points and the columns are refreshed.
            if (this.gwListBox.SelectedItem != null)
            {
                dataGridUserControlViewModel.RefreshPoints((gwListBox.SelectedItem as PWPPointSetData).Name, (gwListBox.SelectedItem as PWPPointSetData).points);

                ResetFunctionDataGridColumns();
            }
            
        }

        /// <summary>
        /// Also runs after the grid view model regenerates its columns, which would otherwise reset
        /// visibility and headers.
        /// </summary>
        public void ResetFunctionDataGridColumns()
        {
            PWPPointSetData data = gwListBox.SelectedItem as PWPPointSetData;
            if (data != null)
            {

                // X is hidden in 2D unless the plane is ZX; Y is hidden unless it is ZY. Z is
                // always shown.
                dataGridUserControl.ShowHideColumn("X", data.Is3D || (!data.Is3D && data.Plane2D_type == Plane2DType.XZ));
                dataGridUserControl.ShowHideColumn("Y", data.Is3D || (!data.Is3D && data.Plane2D_type == Plane2DType.YZ));
                dataGridUserControl.UpdateColumnHeader(GetPressureHeaderName(data), 3);

                // The view model gets the same dimension, type and plane so its columns match what
                // is displayed.
                dataGridUserControlViewModel.UpdateFunctionParameters(data.Is3D, data.Type, data.Plane2D_type);
            }
        }

        private string GetPressureHeaderName(PWPPointSetData data)
        {
            switch (data.Type)
            {
                case PWPPointSetType.PorePressure:
                    return string.Format("Pore Pressure ({0})", units.pressure(Units.LabelLength.SHORT));
                case PWPPointSetType.PressureHead:
                    return string.Format("Pressure Head ({0})", units.length(Units.LabelLength.SHORT));
                case PWPPointSetType.TotalHead:
                    return string.Format("Total Head ({0})", units.length(Units.LabelLength.SHORT));
                default:
                    // An unknown type gives a header with no label.
                    return string.Empty;
            }
        }

    }
}
