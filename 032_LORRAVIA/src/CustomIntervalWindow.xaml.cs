/*
 * Lets the user edit a contour range's colour bands as grid rows, each with a start, an end and a
 * colour, between a minimum and maximum read from the range's source. NewList holds the rows and
 * _customIntervals holds each row's start in the same order, so every insert, removal or move
 * updates both lists together. After each change the rows are copied into the working ContourRange
 * and its colour table, and the legend view model redraws. Row handlers are detached around
 * rebuilds, and the count editor's handler is detached while the row buttons set its value, so
 * code-driven changes do not re-enter the edit handlers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using DevExpress.Xpf.Editors;
using LORRAVIA.UserInterface;

namespace LORRAVIA
{
    /// <summary>
    /// Interaction logic for CustomIntervalWindow.xaml
    /// </summary>
    public partial class CustomIntervalWindow : ModelessWindow
    {
        public ContourRange _ContourRange
        {
            get { return _contourRange; }
            set { _contourRange = value; }
        }
        public ObservableCollection<ObservableIndexedColour> NewList { get; set; } = null;

        public ObservableCollection<ObservableIndexedColour> NewListDisplayed
        {
            get
            {
                // Each read clears and refills the same collection instance from NewList, so its
                // contents match NewList as of the latest read; validIntervals checks this copy,
                // not NewList.
                _newListDisplayed.Clear();
                for (int i = 0; i < NewList.Count; i++)
                {
                    _newListDisplayed.Add(NewList[i]);
                }
                return _newListDisplayed; 
            }
        }

        /// <summary>
        /// Legend view model built from the caller's and pointed at _contourRange, so
        /// updateCustomLegend draws the edited bands.
        /// </summary>
        private LegendViewModel lvm { get; } = null;
        /// <summary>
        /// Raised by previewButtonHandler, with this window as sender, after the rows have been
        /// pushed into _contourRange.
        /// </summary>
        public EventHandler CustomPreview;

        /// <summary>
        /// Data bounds set only in init; checkBounds clamps the start and end of each row built by
        /// addPoint to them.
        /// </summary>
        private double _min, _max;
        /// <summary>
        /// Start point of each row, kept at the same index as its row in NewList;
        /// updateCustomSamples rebuilds rows from it, and updateLegend and okayButtonHandler copy
        /// it into CustomIntervals.
        /// </summary>
        private IList<double> _customIntervals = null;

        private ContourRange _contourRange = null;
        private ObservableCollection<ObservableIndexedColour> _newListDisplayed = null;

        public CustomIntervalWindow(Window parent, ContourRange range, LegendViewModel legendView) : base(
            parent, true)
        {
            // Every edit goes to this ContourRange built from range, reachable through
            // _ContourRange; okayButtonHandler writes the final rows into it.
            _contourRange = new ContourRange(range, range.ColourTable, "");
            lvm = new LegendViewModel(legendView);
            lvm.ContourRange = _contourRange;
            // init fills NewList and _customIntervals before InitializeComponent creates the
            // controls.
            init();

            this.DataContext = lvm;
            InitializeComponent();
            // A custom colour table with no saved intervals starts with one row per table colour;
            // otherwise the stored interval count is shown.
            if (_contourRange.CustomIntervals.Count == 0 && _ContourRange.ColourTable.ColourSource ==
                ColourTable.ColourTableSource.Custom)
            {
                this.intervalCount.Value = _contourRange.ColourTable.Table.Count;
            }
            else
            {
                this.intervalCount.Value = _contourRange.CustomIntervalCount;
            }

            // The last row's end is locked whichever way init built the rows.
            NewList.Last().IsEndPointEditable = false;
            updateDataGridColours();
            updateLegend();
            addHandlers();
        }
        //used by xaml for property binding
        public CustomIntervalWindow CustomIntervalContext
        {
            get
            {
                return this;
            }
        }
        public void changedProperty(object sender, PropertyChangedEventArgs e)
        {
            if (!(sender is ObservableIndexedColour cur_set))
            {
                return;
            }
            // Only end edits ripple. Handlers are detached first because UpdateAllPoints sets
            // StartPoint and EndPoint on other rows, which would otherwise call back into this
            // method.
            if (e.PropertyName == nameof(ObservableIndexedColour.EndPoint))
            {
                removeHandlers();
                var current = ColourDataGrid.Items.IndexOf(cur_set);
                // A row not found among the grid items is treated as the first row.
                if (current == -1)
                {
                    current = 0;
                }

                UpdateAllPoints(cur_set, current);
                updateLegend();
                addHandlers();
            }
        }
        
        private void updateLegend()
        {
            // Rebuilds the range's samples and CustomIntervals from the rows, then the colour
            // table, so generateSampleColours and the legend refresh see the same bands as the
            // grid.
            _contourRange.SamplesGeneric.Clear();
            foreach (ObservableIndexedColour col in NewList)
            {
                _contourRange.SamplesGeneric.Add(new NumericRangeContourRangeSample(col.StartPoint, col.EndPoint, col.Colour));
            }

            _contourRange.CustomIntervals.Clear();
            for (var index = 0; index < _customIntervals.Count; index++)
            {
                var interval = _customIntervals[index];
                _contourRange.CustomIntervals.Add(interval);
            }
            updateColourTables();
            _contourRange.generateSampleColours();


            lvm.updateCustomLegend(true);
        }

        #region INITIALIZE 

        public void updateDataGridColours()
        {
            // Standard tables take colours from the generated samples, custom ones from the
            // selected custom colours; both wrap by modulo, so with 5 rows and 3 colours, rows 3
            // and 4 get colours 0 and 1.
            if (_ContourRange.ColourTable.ColourSource == ColourTable.ColourTableSource.Standard)
            {
                for (int i = 0; i < NewList.Count; i++)
                {
                    NewList[i].Colour = _contourRange.SamplesGeneric[i % _contourRange.SamplesGeneric.Count]
                        .SampleColour;
                }
            }
            else
            {
                for (int i = 0; i < NewList.Count; i++)
                {
                    NewList[i].Colour = _ContourRange.ColourTable.SelectedCustomColours[
                        i % (_ContourRange.ColourTable.SelectedCustomColours.Count)];
                }
            }
        }

        private void init()
        {
            NewList = new ObservableCollection<ObservableIndexedColour>();
            _newListDisplayed = new ObservableCollection<ObservableIndexedColour>();
            // _min and _max are read from the source only here, once, when the window is built.
            _contourRange.getMinMaxFromSource(out _min, out _max);
            initializeNewSamples();
        }
        private void initializeNewSamples(int count = -1)
        {

            // -1 keeps the stored count, except that a custom colour table with no saved intervals
            // sets it to the number of table colours.
            if (count != -1)
            {
                _contourRange.CustomIntervalCount = count;
            }
            else if (_contourRange.CustomIntervals.Count == 0 &&
                     _ContourRange.ColourTable.ColourSource == ColourTable.ColourTableSource.Custom)
            {
                _contourRange.CustomIntervalCount = _ContourRange.ColourTable.Table.Count;
            }

            _contourRange.generateSampleLocations();
            _contourRange.generateSampleColours();
            // Saved intervals rebuild the rows; with none, rows come from the freshly generated
            // samples and their starts become the interval list.
            _customIntervals = new List<double>(_contourRange.CustomIntervals);
            if (_customIntervals.Count > 0)
            {
                updateCustomSamples();
            }
            else
            {
                newCustomSamples();
                _customIntervals.Clear();
                foreach (ObservableIndexedColour item in NewList)
                {
                    _customIntervals.Add(item.StartPoint);
                }
            }
        }

        public void addHandlers()
        {
            foreach (var win in NewList)
            {
                win.PropertyChanged += changedProperty;
            }
        }
        public void removeHandlers()
        {
            foreach (var win in NewList)
            {
                win.PropertyChanged -= changedProperty;
            }
        }
        
        private void updateCustomSamples()
        {
            NewList.Clear();
            // Consecutive starts become each row's start and end, and the last row runs from the
            // final start to _max; starts 0, 10, 20 with _max 30 give 0–10, 10–20 and 20–30. The
            // list needs at least one entry, since the final call indexes Count - 1.
            for (var index = 0; index < _customIntervals.Count - 1; index++)
            {
                // The flag passed as last becomes IsEndPointEditable, so every row but the final
                // one keeps an editable end.
                addPoint(_customIntervals[index], _customIntervals[index + 1], true);
            }

            addPoint(_customIntervals[_customIntervals.Count - 1], _max, false);
        }

        private void addPoint(double start, double end, bool last)
        {
            var checkStart = checkBounds(start);
            var checkEnd = checkBounds(end);
            NewList.Add(new ObservableIndexedColour()
            {
                StartPoint = checkStart,
                EndPoint = checkEnd,
                IsEndPointEditable = last
            });
        }

        private double checkBounds(double point)
        {
            var check = point;
            // Clamps to [_min, _max]: with 0 and 100, -5 becomes 0, 120 becomes 100 and 50 is
            // kept.
            if (check <= _min)
            {
                check = _min;
            } else if (check >= _max)
            {
                check = _max;
            }

            return check;
        }

        private void updateIntervals(int oldVal, int newVal)
        {
            int change = newVal - oldVal;
            if (change == 0)
            {
                return;
            }
            if (change > 0)
            {
                // Growth inserts zero-width rows at the old last row's start just before that row,
                // so the last row keeps its span: 0–10, 10–20, 20–30 grown from 3 to 5 becomes
                // 0–10, 10–20, 20–20, 20–20, 20–30, with starts 0, 10, 20, 20, 20.
                var interval = NewList[NewList.Count - 1].StartPoint;
                var lastCol = NewList[NewList.Count - 1];

                NewList.Remove(lastCol);
                _customIntervals.RemoveAt(_customIntervals.Count - 1);

                for (int i = 0; i < change; i++)
                {
                    NewList.Add(new ObservableIndexedColour() {StartPoint = interval, EndPoint = interval});
                    _customIntervals.Add(interval);
                }

                NewList.Add(lastCol);
                _customIntervals.Add(lastCol.StartPoint);
            }
            else
            {
                // Shrinking removes the last row, calls RemoveLast change times on both lists,
                // then puts the saved last row back starting where the new second-last row ends,
                // so no gap is left before it.
                change = -change;

                var lastCol = NewList[NewList.Count - 1];

                NewList.Remove(lastCol);
                _customIntervals.RemoveAt(_customIntervals.Count - 1);

                for (int i = 0; i < change; i++)
                {
                    NewList.RemoveLast();
                    _customIntervals.RemoveLast();
                }

                lastCol.StartPoint = NewList.Last().EndPoint;

                NewList.Add(lastCol);
                _customIntervals.Add(lastCol.StartPoint);

            }

            _contourRange.CustomIntervalCount = NewList.Count;
        }
        
        private void newCustomSamples()
        {
            NewList.Clear();
            // One row per generated sample, taking its min and max; IsEndPointEditable is not set
            // here, so callers lock the last row afterwards.
            for (var index = 0; index < _contourRange.SamplesGeneric.Count; index++)
            {
                NewList.Add(new ObservableIndexedColour()
                {
                    StartPoint = _contourRange.SamplesGeneric[index].GetMin(),
                    EndPoint = _contourRange.SamplesGeneric[index].GetMax()
                });
            }

            _contourRange.CustomIntervalCount = NewList.Count;
        }

        private void UpdateAllPoints(ObservableIndexedColour cur_set, int current)
        {
                // Expects current + 1 to be a valid row index. While the new end is still below
                // the next row's end, only the next row's start moves to it.
                if (NewList[current + 1].EndPoint > cur_set.EndPoint)
                {
                    NewList[current + 1].StartPoint = cur_set.EndPoint;
                    _customIntervals[current + 1] = cur_set.EndPoint;
                }
                else
                {
                    // An end at or past _max pins this row to _max and collapses every later row
                    // to _max–_max.
                    if (cur_set.EndPoint >= _max)
                    {
                        NewList[current].EndPoint = _max;
                        _customIntervals[current] = NewList[current].StartPoint;
                        for (var i = current; i < NewList.Count - 1; i++)
                        {
                            NewList[i + 1].StartPoint = _max;
                            NewList[i + 1].EndPoint = _max;
                            _customIntervals[i + 1] = _max;
                        }
                    }
                    else
                    {

                        // Otherwise each middle row wholly covered by the new end collapses to
                        // zero width there, and a row it reaches into has its start moved to it;
                        // rows 0–10, 10–20, 20–30, 30–100 with the first end set to 25 become
                        // 0–25, 25–25, 25–30, 30–100.
                        for (var i = current + 1; i < NewList.Count - 1; i++)
                        {
                            if (cur_set.EndPoint >= NewList[i].EndPoint)
                            {
                                NewList[i].EndPoint = cur_set.EndPoint;
                                NewList[i].StartPoint = cur_set.EndPoint;
                                _customIntervals[i] = cur_set.EndPoint;
                            }
                            else if (cur_set.EndPoint >=
                                     NewList[i].StartPoint)
                            {
                                NewList[i].StartPoint = cur_set.EndPoint;
                                _customIntervals[i] = cur_set.EndPoint;
                            }
                        }

                        // The last row's end is left alone; only its start moves up if the new end
                        // reaches it.
                        var lastIndex = NewList.Count - 1;
                        if (cur_set.EndPoint >= NewList[lastIndex].StartPoint)
                        {
                            NewList[lastIndex].StartPoint = cur_set.EndPoint;
                            _customIntervals[lastIndex] = cur_set.EndPoint;
                        }
                    }
                }

                
            
        }
        #endregion

        #region HANDLERS

        private void ColourDataGrid_OnLoaded(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
        }

        public void DataGrid_LoadingRow(object sender, DataGridRowEventArgs e)
        {

            // Row headers are 1-based: the row at index 0 is labelled 1.
            e.Row.Header = (e.Row.GetIndex() + 1).ToString();

        }

        public override void okayButtonHandler(object sender, RoutedEventArgs e)
        {
            if (!validIntervals())
            {
                return;
            }
            // After validation the count, intervals and samples are written from the rows and the
            // colour table is rebuilt before Okay is called.
            _contourRange.CustomIntervalCount = NewList.Count;
            _contourRange.SamplesGeneric.Clear();
            _contourRange.CustomIntervals.Clear();
            foreach (var v in _customIntervals)
            {
                _contourRange.CustomIntervals.Add(v);
            }
            foreach (ObservableIndexedColour entry in NewList)
            {
                _contourRange.SamplesGeneric.Add(
                    new NumericRangeContourRangeSample(entry.StartPoint, entry.EndPoint, entry.Colour));
            }
            
            updateColourTables();
            Okay();
        }

        private bool validIntervals()
        {
            // The last row is not checked. Rows are read from _newListDisplayed, the copy made at
            // the latest read of NewListDisplayed.
            for (var i = 0; i < NewList.Count - 1; i++)
            {
                if (_newListDisplayed[i].StartPoint == _newListDisplayed[i].EndPoint)
                {
                    MessageBox.Show(
                        "One of the endpoints is the same as its startpoint, please finish editing.");
                    return false;
                }

                // Equal ends are compared for neighbouring pairs short of the last row: with 4
                // rows, pairs 0–1 and 1–2 are checked.
                if (i <= NewList.Count - 3)
                {
                    if (_newListDisplayed[i].EndPoint == _newListDisplayed[i + 1].EndPoint)
                    {
                        MessageBox.Show(
                            "One of the endpoints is the same as another endpoint, please edit the values");
                        return false;
                    }
                }
            }

            return true;
        }
        public void OnIntervalCountChanged(object sender, EditValueChangedEventArgs args)
        {
            if (args == null)
            {
                return;
            }

            // The editor reports decimal values; they are truncated to int.
            decimal val = (decimal) args.NewValue;
            decimal oldVal = (decimal) args.OldValue;

            int newVal = (int) val;
            int oldValNum = (int) oldVal;

            // Non-positive counts are ignored, as is a count equal to the stored one, so setting
            // the editor to a count already applied does nothing.
            if (newVal <= 0 || _contourRange.CustomIntervalCount == newVal)
            {
                return;
            }

            _contourRange.CustomIntervalCount = newVal;
            if (EqualButtonCheckbox.IsChecked.GetValueOrDefault())
            {
                createEqualIntervals();
            }
            else
            {
                _contourRange.generateSampleLocations();
                _contourRange.generateSampleColours();
                // Rows are first rebuilt at the old size from _customIntervals, then grown or
                // shrunk to the new count by updateIntervals; when the old value is not positive,
                // the grid's row count is used as the old size.
                updateCustomSamples();


                if (oldValNum > 0)
                {
                    updateIntervals(oldValNum, newVal);
                }
                else
                {
                    updateIntervals(ColourDataGrid.Items.Count, newVal);
                }

                NewList.Last().IsEndPointEditable = false;

                updateDataGridColours();
                updateColourTables();
                updateLegend();
            }

            // Re-reads the grid's ItemsSource binding so the grid shows the rebuilt rows.
            BindingOperations.GetBindingExpression(ColourDataGrid, ItemsControl.ItemsSourceProperty).UpdateTarget();
            UpdateDeleteLayerButtonVisibility();
            addHandlers();
        }

        public void previewButtonHandler(object sender, RoutedEventArgs args)
        {
            updateLegend();
            if (CustomPreview != null)
            {
                CustomPreview(this, args);
            }
        }
        private void createEqualIntervals()
        {
            // Takes the count from the editor and regenerates the range's samples; the rows come
            // from the new samples and each row's start becomes its interval.
            _contourRange.CustomIntervalCount = (int) intervalCount.Value;
            updateColourTables();
            _contourRange.generateSampleLocations();
            _contourRange.generateSampleColours();
            newCustomSamples();
            _customIntervals.Clear();
            foreach (ContourRangeSampleBase<double> entry in _ContourRange.SamplesGeneric)
            {
                _customIntervals.Add(entry.GetMin());
            }

            NewList.Last().IsEndPointEditable = false;
            updateDataGridColours();
            updateLegend();
        }
        
        public void equalButtonHandler(object sender, RoutedEventArgs args)
        {
            // Current rows are detached before they are replaced, and the new rows attached
            // afterwards.
            removeHandlers();
            createEqualIntervals();
            BindingOperations.GetBindingExpression(ColourDataGrid, ItemsControl.ItemsSourceProperty).UpdateTarget();
            addHandlers();
        }

        public void updateColourTables()
        {
            // The table ends with one colour per row, in row order.
            _ContourRange.ColourTable.Table.Clear();
            for (var i = 0; i < NewList.Count; i++)
            {
                _ContourRange.ColourTable.Table.Add(NewList[i].Colour);
            }
        }

        void updateAll()
        {
            // Rebuilds rows from _customIntervals, then refreshes colours, legend, grid and
            // button; it attaches handlers but does not detach them first.
            updateColourTables();
            updateCustomSamples();
            NewList.Last().IsEndPointEditable = false;
            updateDataGridColours();
            updateLegend();
            BindingOperations.GetBindingExpression(ColourDataGrid, ItemsControl.ItemsSourceProperty).UpdateTarget();
            UpdateDeleteLayerButtonVisibility();
            addHandlers();
        }
        private void AddRowBeforeCurrent(object sender, RoutedEventArgs e)
        {
            // Row and count-editor handlers are detached so setting intervalCount.Value below does
            // not also run OnIntervalCountChanged.
            removeHandlers();
            intervalCount
                .EditValueChanged -= OnIntervalCountChanged;
            int index = ColourDataGrid.SelectedIndex;
            // With no selection, the first row selected or an index out of range, the new row goes
            // before row 1, so row 0 keeps its place.
            if (index <= 0 || index >= ColourDataGrid.Items.Count)
            {
                index = 1;
            }

            _contourRange.CustomIntervalCount++;
            intervalCount.Value = (decimal)_contourRange.CustomIntervalCount;
            if (EqualButtonCheckbox.IsChecked.GetValueOrDefault())
            {
                createEqualIntervals();
            }
            else
            {

                var cur = NewList[index];
                // The new row is zero-width at the selected row's start; selecting row 2 of 0–10,
                // 10–20, 20–30 inserts 20–20 there and 20 into _customIntervals at index 2. The
                // grey colour is replaced when updateDataGridColours recolours every row below.
                var newObs = new ObservableIndexedColour()
                {
                    StartPoint = cur.StartPoint,
                    EndPoint = cur.StartPoint,
                    Colour = Color.FromRgb(240, 240, 240)
                };

                NewList.Insert(index, newObs);
                _customIntervals.Insert(index, newObs.EndPoint);


                NewList.Last().IsEndPointEditable = false;
                _contourRange.generateSampleLocations();
                _contourRange.generateSampleColours();
                updateDataGridColours();
                updateColourTables();
                updateLegend();
            }

            intervalCount
                .EditValueChanged += OnIntervalCountChanged;
            BindingOperations.GetBindingExpression(ColourDataGrid, ItemsControl.ItemsSourceProperty).UpdateTarget();
            UpdateDeleteLayerButtonVisibility();
            addHandlers();
        }

        private void AddRowAfterCurrent(object sender, RoutedEventArgs e)
        {
            removeHandlers();
            intervalCount
                .EditValueChanged -= OnIntervalCountChanged;
            int index = ColourDataGrid.SelectedIndex;
            // With no selection or the last row selected, the new row goes just before the last
            // row.
            if (index < 0 || index >= ColourDataGrid.Items.Count - 1)
            {
                index = NewList.Count - 2;
            }

            _contourRange.CustomIntervalCount++;
            intervalCount.Value = (decimal)_contourRange.CustomIntervalCount;
            if (EqualButtonCheckbox.IsChecked.GetValueOrDefault())
            {
                createEqualIntervals();

            }
            else
            {
                var cur = NewList[index];
                // The new row is zero-width at the selected row's end, inserted after it, with its
                // start added to _customIntervals at the same index.
                var newObs = new ObservableIndexedColour()
                {
                    StartPoint = cur.EndPoint,
                    EndPoint = cur.EndPoint,
                    Colour = Color.FromRgb(240, 240, 240)
                };

                NewList.Insert(index + 1, newObs);
                _customIntervals.Insert(index + 1, newObs.EndPoint);

                NewList.Last().IsEndPointEditable = false;
                
                _contourRange.generateSampleLocations();
                _contourRange.generateSampleColours();
                updateDataGridColours();
                updateColourTables();
                updateLegend();

            }

            intervalCount
                .EditValueChanged += OnIntervalCountChanged;
            BindingOperations.GetBindingExpression(ColourDataGrid, ItemsControl.ItemsSourceProperty).UpdateTarget();
            UpdateDeleteLayerButtonVisibility();
            addHandlers();
        }
        
        private void DeleteRow(object sender, RoutedEventArgs e)
        {
            removeHandlers();
            intervalCount
                .EditValueChanged -= OnIntervalCountChanged;

            int index = ColourDataGrid.SelectedIndex;
            if (index < 0 || index >= ColourDataGrid.Items.Count)
            {
                index = ColourDataGrid.Items.Count - 1;
            }

            // Standard tables never delete the first or last row; the neighbouring row inward is
            // deleted instead.
            if (_ContourRange.ColourTable.ColourSource == ColourTable.ColourTableSource.Standard)
            {
                if (index == 0)
                {
                    index = 1;

                } else if (index == ColourDataGrid.Items.Count - 1)
                {
                    index = ColourDataGrid.Items.Count - 2;
                }
            }

            // When the first row goes, the next row is stretched down to _min first.
            if (index == 0)
            {
                NewList[index + 1].StartPoint = _min;
                _customIntervals[index + 1] = _min;
            }
            _contourRange.CustomIntervalCount--;
            intervalCount.Value = (decimal)_contourRange.CustomIntervalCount;
            if (EqualButtonCheckbox.IsChecked.GetValueOrDefault())
            {
                createEqualIntervals();
            }
            else
            {

                NewList.RemoveAt(index);
                _customIntervals.RemoveAt(index);

                // The row that moves into the gap now starts where its new predecessor ends:
                // deleting row 1 of 0–10, 10–20, 20–30 leaves 0–10 and 10–30.
                if (index > 0 && index < NewList.Count)
                {
                    NewList[index].StartPoint = NewList[index-1].EndPoint;
                    _customIntervals[index] = NewList[index].StartPoint;
                }

                // If the deleted row was last, the new last row is stretched to _max.
                if (index == NewList.Count && index > 0)
                {
                    NewList[index - 1].EndPoint = _max;
                }

                NewList.Last().IsEndPointEditable = false;
                _contourRange.generateSampleLocations();
                _contourRange.generateSampleColours();
                updateDataGridColours();
                updateColourTables();
                updateLegend();

            }

            intervalCount
                .EditValueChanged += OnIntervalCountChanged;
            BindingOperations.GetBindingExpression(ColourDataGrid, ItemsControl.ItemsSourceProperty).UpdateTarget();
            UpdateDeleteLayerButtonVisibility();
            addHandlers();
        }

        private void UpdateDeleteLayerButtonVisibility()
        {
            // Deleting is disabled once the grid has two rows or fewer.
            if (ColourDataGrid.Items.Count <= 2)
            {
                delete_row.IsEnabled = false;
                return;
            }

            delete_row.IsEnabled = true;
        }

        #endregion

    }
}
