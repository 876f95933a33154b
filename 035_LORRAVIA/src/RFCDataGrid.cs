/*
 * A DataGrid subclass with spreadsheet-like editing. A custom clipboard paste parses text into
 * rows and cells, adds items when needed and writes each value into the bound item property
 * through reflection. Clicking a column header selects the whole column, and Shift extends that
 * over a range of columns. There are also keyboard changes for Delete and Up/Down while editing,
 * and helpers that read the selected rows and items. isEditingCell is kept by the BeginningEdit
 * and CellEditEnding handlers and read by the key handling and by ForceDataGridRefresh. A paste
 * runs in this order: parse, find the start cell, grow the collection, open the edit, assign
 * values, RefreshGridItemsSource, commit, then raise CustomPasteEvent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using LORRAVIA;

namespace LORRAVIA
{
    public class RFCDataGrid : DataGrid
    {
        public const int BIG_MAX_ROWS_CUTOFF = 1000000;
        /// <summary>
        /// Row limit checked in two places. Paste refuses pastes above it that also need more rows
        /// than exist, and column-header clicks skip selecting the column when the grid holds more
        /// items than this.
        /// </summary>
        public int MAX_ROWS_CUTOFF { get; set; } = 100000;
        public PasteInfo lastPasteInfo = new PasteInfo();

        /// <summary>
        /// Raised with empty EventArgs by PastePostProcess once a paste has been committed; with no
        /// handler attached nothing is raised.
        /// </summary>
        public EventHandler CustomPasteEvent;

        public RFCDataGrid()
        {
            // Single-click editing starts off; OnCurrentCellChanged reads this property.
            this.CanSingleClickEdit = false;
            // These two handlers keep isEditingCell in step with the grid's edit state, which
            // OnPreviewKeyDown and ForceDataGridRefresh rely on.
            this.BeginningEdit += OnBeginningEdit;
            this.CellEditEnding += OnEndingEdit;
            this.isEditingCell = false;
            this.PreviewMouseLeftButtonDown += OnMouseLeftDown;
            this.CopyingRowClipboardContent += OnCopyToClipboard;
            this.KeyDown += OnKeyDown;
        }

        public static readonly DependencyProperty CanSingleClickEditProperty = DependencyProperty.Register("CanSingleClickEdit", typeof (bool), typeof (RFCDataGrid), new PropertyMetadata(false));

        public bool CanSingleClickEdit
        {
            get { return (bool)GetValue(CanSingleClickEditProperty); }
            set { SetValue(CanSingleClickEditProperty, value); }
        }

        public class PasteInfo
        {
            public int min_col, max_col, min_row, max_row;

            public PasteInfo()
            {
            }
        }

        /// <summary>
        /// True between BeginningEdit and CellEditEnding as set by the handlers wired in the
        /// constructor.
        /// </summary>
        public bool isEditingCell { get; set; }

        protected void OnBeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            this.isEditingCell = true;
        }

        protected void OnEndingEdit(object sender, DataGridCellEditEndingEventArgs e)
        {
            this.isEditingCell = false;
        }

        private void OnCopyToClipboard(object sender, DataGridRowClipboardEventArgs e)
        {
        }

        /* Ctrl+V runs the custom Paste() instead of the built in one */
        public void OnKeyDown(object sender, KeyEventArgs e)
        {
            // The modifier test masks Control, so Ctrl+Shift+V also pastes; every other key goes
            // to the base DataGrid key handling.
            if (e.Key == Key.V && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                Paste();
            } else
            {
                base.OnKeyDown(e);
            }
        }

        public ICommand SelectAllCellsCommand
        {
            get
            {
                // Commands are created lazily on first get and cached in the private fields at the
                // end of the class; CanPaste and CanCopy return true, so the paste and copy
                // commands are always enabled.
                if (_selectAllCellsCommand == null)
                {
                    _selectAllCellsCommand =
                        new RelayCommand(param => this.SelectAllCells(), param => true);
                }
                return _selectAllCellsCommand;
            }
        }

        public ICommand PasteCommand
        {
            get
            {
                if (_pasteCommand == null)
                {
                    _pasteCommand =
                        new RelayCommand(param => this.PasteAllCells(), param => this.CanPaste());
                }
                return _pasteCommand;
            }
        }

        private bool CanPaste()
        {
            return true;
        }
       
        public void PasteAllCells()
        {
            this.Paste();
        }

        /* Pastes the clipboard text into the grid. The text is split into rows by new lines and into cells by tabs and commas.
         * Pasting starts at the upper left selected cell; rows are added when the pasted data is longer than the grid.
         * Read only columns are skipped, hidden columns don't use up a pasted value. Each value is converted to the bound
         * property's type, through the binding's converter if there is one, and set on the item.
         */
        public void Paste()
        {
            // Only the plain-text clipboard format is read; no text means nothing happens.
            string pasteText = Clipboard.GetData(DataFormats.Text) as string;
            if(pasteText == null)
            {
                return;
            }

            // Rows split on '\n' and cells on tab or comma, and a trailing '\r' is trimmed from
            // each cell. Rows whose cells are all empty are dropped. Example: "1,2\r\n3\t4\r\n"
            // gives ["1","2"] and ["3","4"], with the final empty row removed. A comma inside a
            // value therefore splits it into two cells.
            List<string[]> stringRows = pasteText.Split('\n').Select(row => row.Split(new char[] { '\t', ',' }).Select(cell => cell.Length > 0 && cell[cell.Length - 1] == '\r' ? cell.Substring(0, cell.Length - 1) : cell).ToArray()).Where(a => a.Any(b => b.Length > 0)).ToList();
            this.Focus();

            // Start row is the current item's index, or 0 with no current item; IndexOfReference
            // gives -1 if the item is not found in Items.
            int currentRowIndex = (CurrentItem == null ? 0 : this.Items.IndexOfReference(CurrentItem));
            int rowCountMax = this.Items.Count - 1;
            int columnPasted = int.MaxValue;
            int numColumns = this.Columns.Count - 1;

            int i = 0;
            // With selected cells, the first one sets the start. Its display index becomes the
            // start column, and the start row is the lower of its row and the current item's row.
            // Example: current item at row 5 and first selected cell at row 2, column 3 gives
            // start row 2, column 3. Without a selection pasting starts at column 0.
            if (SelectedCells != null && SelectedCells.Count > 0)
            {
                DataGridCellInfo firstCell = SelectedCells.First();
                int columnIndex = firstCell.Column.DisplayIndex;
                var currentItem = firstCell.Item;
                int rowIndex = this.Items.IndexOfReference(currentItem);
                currentRowIndex = (CurrentItem == null ? rowIndex : Math.Min(rowIndex, currentRowIndex));
                columnPasted = (CurrentItem == null ? columnIndex : Math.Min(columnIndex, columnPasted));
            }
            else
            {
                columnPasted = 0;
            }

            // The cutoff applies only when the paste also needs more rows than exist. With the
            // default of 100000, pasting 150000 rows into 200000 items passes, but into 50000
            // items it is refused.
            if (stringRows.Count > MAX_ROWS_CUTOFF && stringRows.Count > rowCountMax + 1)
            {
                MessageBox.Show(string.Format("You are trying to paste too much data. Please use the 'Import' functionality if available, or reduce the amount of rows pasted to less than {0}", MAX_ROWS_CUTOFF), "Warning", MessageBoxButton.OK);
                return;
            }

            int j;
            // First pass grows the collection: j walks the target rows from the start row, and
            // each one past the last index adds a new item through the default view. Example: 10
            // items, start row 8, 4 pasted rows: rows 8 and 9 exist, and 10 and 11 are added. A
            // failing AddNew ends the paste with nothing written.
            for (j = currentRowIndex; i < stringRows.Count; i++)
            {
                if (j > rowCountMax)
                {
                    var collectionView = CollectionViewSource.GetDefaultView(this.Items) as IEditableCollectionView;
                    if (collectionView != null)
                    {
                        try
                        {
                            collectionView.AddNew();
                        }
                        catch (Exception)
                        {
                            return;
                        }
                    }
                }
                j++;
            }
            // A start of -1 is moved to 0 only after the growth pass, so that pass counted from
            // -1.
            if (currentRowIndex == -1)
            {
                currentRowIndex = 0;
            }
            i = 0;

            // rowCountMax now holds Items.Count, so j == rowCountMax marks the position just after
            // the last item.
            rowCountMax = this.Items.Count;
            // The edit is opened before any value is written and committed only after the refresh
            // below.
            DataGrid.BeginEditCommand.Execute(null, this);

            // Second pass: j is the target item index and i the pasted row, advancing together.
            for (j = currentRowIndex; j <= rowCountMax && i < stringRows.Count; j++, i++)
            {
                // At the position after the last item, a grid with CanUserAddRows gets another new
                // item, and rowCountMax is recalculated only if pasted rows remain. A grid without
                // that option skips the position, and the following j++ ends the loop.
                if(this.CanUserAddRows && j == rowCountMax)
                {
                    var collectionView = CollectionViewSource.GetDefaultView(this.Items) as IEditableCollectionView;
                    if (collectionView != null) {
                        collectionView.AddNew();

                        // recalculate rowCountMax
                        if (i + 1 < stringRows.Count) {
                            rowCountMax = this.Items.Count - 1;
                        }
                    }
                } else if (j == rowCountMax)
                {
                    continue;
                } 
                // columnIndex2 indexes this row's pasted cells and x the target column's display
                // index. The loop starts at the start column and stops at the last column or the
                // last pasted cell.
                int columnIndex2 = 0;
                for (int x = columnPasted; x <= numColumns && columnIndex2 < stringRows[i].Length; x++, columnIndex2++)
                {
                    var dataGridColumn = this.ColumnFromDisplayIndex(x);
                    // A read-only column still uses up a pasted value, since the loop advances
                    // both counters.
                    if (!dataGridColumn.IsReadOnly)
                    {
                        if (dataGridColumn.Visibility != Visibility.Visible)
                        {
                            // Decrementing before continue leaves columnIndex2 unchanged overall,
                            // so the same value goes to the next visible column.
                            columnIndex2--;
                            continue;
                        }
                        // this sets the cell values
                        Binding binding = null;
                        string path = "";
                        // Bound columns supply their Binding; other columns fall back to
                        // ClipboardContentBinding and are skipped if that is not a Binding.
                        if (dataGridColumn is DataGridBoundColumn)
                        {
                            binding = ((DataGridBoundColumn)dataGridColumn).Binding as Binding;
                        }
                        else
                        {
                            binding = dataGridColumn.ClipboardContentBinding as Binding;
                            if (binding == null)
                                continue;
                        }
                        // The binding path, possibly dotted, names the property to set; with no
                        // binding it stays empty.
                        if (binding != null)
                        {
                            path = binding.Path.Path;
                        }
                        object item = this.Items[j];
                        object value = stringRows[i][columnIndex2];
                        PropertyInfo prop = null;
                        Tuple<PropertyInfo, object> objProp;
                        // The helper returns the PropertyInfo together with the object that owns
                        // it, so a nested path writes to the inner object instead of the row item;
                        // an exception along the path skips only this cell.
                        try
                        {
                            objProp = GetPropertyInfoFromBindingRecursive(item, path);
                        }
                        catch (Exception)
                        {
                            continue;
                        }
                        if (objProp != null) {
                            prop = objProp.Item1;
                            item = objProp.Item2;
                        }
                        // An empty pasted cell, or a property that could not be found, leaves the
                        // item as it was.
                        if (prop != null && value is string && (value as string) != "")
                        {
                            object convertedValue = Binding.DoNothing;
                            if (binding.Converter == null)
                            {
                                try
                                {
                                    // Nullable types are unwrapped first, so "3.5" for a double?
                                    // property becomes the double 3.5. Enum names go through
                                    // Enum.Parse, which is case-sensitive in this overload, and
                                    // everything else through Convert.ChangeType with the current
                                    // culture. A value that fails to convert skips the cell.
                                    Type targetType = Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType;
                                    convertedValue = targetType.IsEnum ? Enum.Parse(targetType, (string)value) : Convert.ChangeType(value, targetType);
                                }
                                catch (Exception)
                                {
                                    continue;
                                }
                            }
                            else
                            {
                                try
                                {
                                    // A converter receives the property type as declared, Nullable
                                    // included, together with the binding's converter parameter
                                    // and culture.
                                    convertedValue = binding.Converter.ConvertBack(value, prop.PropertyType, binding.ConverterParameter, binding.ConverterCulture);
                                }
                                catch (Exception)
                                {
                                    continue;
                                }
                            }
                            // Binding.DoNothing from a converter, or a property without a public
                            // setter, leaves the value unchanged.
                            if (convertedValue != Binding.DoNothing && prop.GetSetMethod() != null)
                            {
                                prop.SetValue(item, convertedValue, null);
                            }
                        }
                    }
                }
            }
            // Refreshing commits pending edits first, then the edit command commits, and only then
            // do CustomPasteEvent handlers run.
            this.RefreshGridItemsSource();
            DataGrid.CommitEditCommand.Execute(this, this);

            this.PastePostProcess();
        }

        public static Tuple<PropertyInfo, object> GetPropertyInfoFromBindingRecursive(object item, string propertyName)
        {
            // if prop is on the first level of item, return property info and current item
            //      otherwise, return null
            // if property is on items contained in item, recursively return property to item containing property
            //      with the new item passed as item

            if (propertyName.Split('.').Count() < 2)
            {
                PropertyInfo prop = null;
                try
                {
                    // GetProperty returns null when no public property has that name, and an
                    // ambiguous match is caught, so the tuple can carry a null PropertyInfo.
                    prop = item.GetType().GetProperty(propertyName);
                }
                catch (Exception)
                {
                    prop = null;
                }

                return new Tuple<PropertyInfo, object>(prop, item);
            }

            // Example: path "Address.City" splits into container "Address" and remaining "City",
            // and the item's Address value becomes the item for the next call. A missing container
            // property or a null value along the way throws, which Paste catches.
            string containerName = propertyName.Substring(0, propertyName.IndexOf('.'));
            string remainingPath = propertyName.Substring(propertyName.IndexOf('.') + 1);

            return RFCDataGrid.GetPropertyInfoFromBindingRecursive(item.GetType().GetProperty(containerName).GetValue(item), remainingPath);
        }

        public void PastePostProcess()
        {
            if (CustomPasteEvent == null)
            {
                return;
            }

            EventArgs postPasteArgs = new EventArgs();

            CustomPasteEvent(this, postPasteArgs);
        }

        public ICommand CopyCommand
        {
            get
            {
                if (_copyCommand == null)
                {
                    _copyCommand =
                        new RelayCommand(param => this.CopyCells(), param => this.CanCopy());
                }
                return _copyCommand;
            }
        }

        private bool CanCopy()
        {
            return true;
        }

        public void CopyCells()
        {
            // Delegates to the built-in Copy routed command with this grid as the target.
            ApplicationCommands.Copy.Execute(null, this);
        }

        // see https://stackoverflow.com/questions/4336948/how-do-i-refresh-itemssource-of-wpfdata-grid
        public void RefreshGridItemsSource()
        {
            // Items.Refresh throws while an add or edit transaction is open; the first CommitEdit
            // ends the cell edit and the second the row edit.
            this.CommitEdit();
            this.CommitEdit();
           
            try
            {
                this.Items.Refresh();
            }
            catch
            {
                // If refreshing still throws, an item is added through the editable view, and
                // ItemsSource is detached and reattached so the grid rebuilds its view of the
                // collection.
                var v = CollectionViewSource.GetDefaultView(this.Items) as IEditableCollectionView;
                v.AddNew();
                IEnumerable itemsSource = this.ItemsSource;
                this.ItemsSource = null;
                this.ItemsSource = itemsSource;
            }
        }

        public void ForceDataGridRefresh()
        {
            // Edit state, current cell and selected index are read before the refresh, which can
            // reset them, and restored afterwards.
            var editingStatus = this.isEditingCell;
            var cell = this.CurrentCell;
            var selected = this.SelectedIndex;

            this.RefreshGridItemsSource();

            this.SelectedIndex = selected;

            if (editingStatus)
            {
                this.CurrentCell = cell;
                // BeginEdit is queued at ApplicationIdle priority so it runs after the refresh and
                // its layout work instead of during them.
                this.Dispatcher.BeginInvoke(new Func<bool>(this.BeginEdit), DispatcherPriority.ApplicationIdle);
            }
        }

        /// When left mouse button is down, this gets call to handle the 
        /// action needed when a cell or column or row header is clicked
        /// 
        protected void OnMouseLeftDown(object sender, MouseEventArgs e)
        {
            // Find out what element the user clicked.
            var originalElement = (DependencyObject)e.OriginalSource;
            // Walks up the visual tree from the clicked element to the nearest cell, column header
            // or row header. It also stops at a non-Visual element, which then reaches the last
            // branch as no cell; a null result ends handling.
            while (originalElement != null
            && !(originalElement is DataGridCell)
            && !(originalElement is DataGridColumnHeader)
            && !(originalElement is DataGridRowHeader)
            && originalElement is Visual)
                originalElement = VisualTreeHelper.GetParent(originalElement);
            if (originalElement == null)
                return;

            // If the user clicked a column header, select
            // all cells in the column, except for column
            // heeader (from Ctrl+A)
            if (originalElement is DataGridColumnHeader header)
            {
                Focus();
                var grid = this;
                // Column selection happens only in cell-based selection units; in full-row mode
                // the header click gets the grid's default handling.
                if (grid.SelectionUnit == DataGridSelectionUnit.CellOrRowHeader ||
                grid.SelectionUnit == DataGridSelectionUnit.Cell)
                {
                    // Without Shift or Ctrl the click replaces the selection; with Ctrl the column
                    // is added to what is already selected.
                    if (!Keyboard.IsKeyDown(Key.LeftShift) && !Keyboard.IsKeyDown(Key.RightShift) && !Keyboard.IsKeyDown(Key.LeftCtrl) &&!Keyboard.IsKeyDown(Key.RightCtrl) && grid.SelectedCells != null)
                    {
                        grid.SelectedCells.Clear();

                    }
                    if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                    {
                        // Shift extends from the leftmost selected column to the clicked one,
                        // adding every column strictly between them. The clicked column is added
                        // by the loop below, and the leftmost is already selected. Example:
                        // leftmost 1 and clicked 4 gives dir -1 and adds columns 3 and 2.
                        int displayIndex = int.MaxValue;
                        foreach (DataGridCellInfo item in SelectedCells)
                        {
                            displayIndex = Math.Min(item.Column.DisplayIndex, displayIndex);
                        }
                        int newColIndex = header.DisplayIndex;
                        if (displayIndex != int.MaxValue && displayIndex != newColIndex)
                        {
                            int dir = newColIndex > displayIndex ? -1 : 1;

                            newColIndex += dir;
                            while (newColIndex != displayIndex)
                            {
                                foreach (var item in grid.Items)
                                {
                                    DataGridColumn currCol = null;
                                    try
                                    {
                                        // Adds that column's cell for each item; errors from
                                        // ColumnFromDisplayIndex or SelectedCells.Add are
                                        // swallowed so one cell does not stop the range.
                                        currCol = grid.ColumnFromDisplayIndex(newColIndex);

                                        try
                                        {
                                            grid.SelectedCells.Add(new DataGridCellInfo(item, currCol));
                                        }
                                        catch (Exception)
                                        {

                                        }
                                    }
                                    catch (Exception)
                                    {

                                    }
                                }
                                newColIndex+=dir;
                            }
                        }
                        


                    }
                    // Above the cutoff the clicked column is not selected, although the selection
                    // may already have been cleared or extended above.
                    if (grid.Items.Count > MAX_ROWS_CUTOFF)
                    { // prevent slow selections for big tables
                        return;
                    }

                    // Selects the clicked column's cell in every item, then makes the first
                    // selected cell current.
                    foreach (var item in grid.Items)
                    {
                        try { 
                        grid.SelectedCells.Add(new DataGridCellInfo(item, header.Column));
                         }
                        catch (Exception)
                        {

                        }
                    }
                    if (grid.SelectedCells.Count != 0) { 
                        grid.CurrentCell = grid.SelectedCells.First();
                    }
                }
            }
            // User clicked a row header left; 
            // select all cells in that row
            else if (originalElement is DataGridRowHeader)
            {
                // Row header clicks only take focus; leaving Handled false lets the grid's own row
                // selection run.
                Focus();
                e.Handled = false;
            }
            else if (!Keyboard.IsKeyDown(Key.LeftShift) && !Keyboard.IsKeyDown(Key.RightShift) && !Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl))
            {
                // User clicked on a cell
                var grid = this;
                // In cell-based selection units, a plain cell click without Shift or Ctrl replaces
                // the whole selection with that one cell. With a modifier held, the grid's default
                // handling applies.
                if ((grid.SelectionUnit == DataGridSelectionUnit.CellOrRowHeader ||
                grid.SelectionUnit == DataGridSelectionUnit.Cell))
                {
                    UnselectAllCells();
                    // Select cell only
                    DataGridCell cell = originalElement as DataGridCell;
                    if (cell != null)
                    {
                        SelectedCells.Add(new DataGridCellInfo(cell));
                    }
                }
            }
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            //This code handles the case in which we if you hit delete, and you currently are not editing a cell
            // it will allow you to edit the cell you currently are on, and already delete everything - this saves time
            DataGrid dataGrid = this;
            // Delete outside edit mode starts editing the current cell and returns without calling
            // the base preview handler.
            if(e.Key == Key.Delete && !isEditingCell)
            {
                dataGrid.BeginEdit();
                return;
            }
            base.OnPreviewKeyDown(e);
            // For either arrow while editing, after the base handling, a synthetic Return key-down
            // and then a synthetic Up key-down are raised on the grid.
            if (e.Key == Key.Down || e.Key == Key.Up)
            {
                if (isEditingCell)
                {
                    KeyEventArgs newEventArgs = new KeyEventArgs(e.KeyboardDevice, e.InputSource, e.Timestamp, Key.Return);
                    newEventArgs.RoutedEvent = Keyboard.KeyDownEvent;
                    this.RaiseEvent(newEventArgs);
                    KeyEventArgs finalEventArgs = new KeyEventArgs(e.KeyboardDevice, e.InputSource, e.Timestamp, Key.Up);
                    finalEventArgs.RoutedEvent = Keyboard.KeyDownEvent;
                    this.RaiseEvent(finalEventArgs);
                }
            }
        }

        protected override void OnCurrentCellChanged(EventArgs e)
        {
            base.OnCurrentCellChanged(e);
            // With CanSingleClickEdit set, every change of current cell starts editing it.
            if (this.CanSingleClickEdit)
            {
                this.BeginEdit();
            }
        }

        public List<int> GetSelectedRows()
        {
            // Descending order means removing items at these indexes in turn leaves the indexes
            // still to be removed valid.
            return GetSelectedRowsHashSet().OrderByDescending(x => x).ToList();
        }

        public HashSet<int> GetSelectedRowsHashSet()
        {
            HashSet<int> rows = new HashSet<int>(Items.Count);
            // Selected cells are used when SelectedIndex is -1 or any cell is selected; otherwise
            // the single SelectedIndex is the result.
            if (SelectedIndex == -1 || SelectedCells.Count > 0)
            {
                foreach (var cell in SelectedCells)
                {
                    // The row index comes from the cell's non-public ItemInfo.Index, read by
                    // reflection; Single throws if no property by that name exists.
                    var iteminfo = cell.GetType()
                                                 .GetProperties(BindingFlags.Instance | BindingFlags.NonPublic)
                                                 .Single(pi => pi.Name == "ItemInfo")
                                                 .GetValue(cell, null);
                    int rowIndex = (int)iteminfo.GetType()
                                           .GetProperties(BindingFlags.Instance | BindingFlags.NonPublic)
                                           .Single(pi => pi.Name == "Index")
                                           .GetValue(iteminfo, null);

                    var row = ItemContainerGenerator.ContainerFromItem(cell.Item) as DataGridRow;
                    if (!rows.Contains(rowIndex))
                        rows.Add(rowIndex);
                }
            }
            else
            {
                rows.Add(SelectedIndex);
            }
            return rows;
        }

        public List<object> GetSelectedItems()
        {
            var selItems = new List<object>();
            var rows = new HashSet<int>();
            // One entry per distinct selected cell, so an item with three selected cells is listed
            // three times. When SelectedIndex is set and no cells are selected, the list is empty.
            if (SelectedIndex == -1 || SelectedCells.Count > 0)
            {
                selItems = new List<object>(SelectedCells.Count);
                foreach (var cell in new HashSet<DataGridCellInfo>(SelectedCells))
                {
                    var item = cell.Item;
                    selItems.Add(item);
                }
            }
            return selItems;
        }




        private ICommand _selectAllCellsCommand;
        private ICommand _pasteCommand;
        private ICommand _copyCommand;
    }

}
