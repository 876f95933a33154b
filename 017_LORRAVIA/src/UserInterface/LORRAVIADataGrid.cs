using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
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


namespace LORRAVIA.UserInterface
{
    /// <summary>
    /// DataGrid for bulk editing: pastes tab- or comma-separated clipboard rows into bound records,
    /// copies one edited value down a column selection, and selects whole columns from the header.
    /// </summary>
    public class LORRAVIADataGrid : DataGrid
    {
        /// <summary>
        /// A fixed upper bound kept next to the adjustable MAX_ROWS_CUTOFF below.
        /// </summary>
        public const int BIG_MAX_ROWS_CUTOFF = 1000000;
        /// <summary>
        /// Paste refuses more rows than this unless the grid already holds that many items, and a
        /// header click stops selecting whole columns once Items.Count goes past it.
        /// </summary>
        public int MAX_ROWS_CUTOFF { get; set; } = 100000;
        
        /// <summary>
        /// Copy and Paste (and Undo - be it you own worker or built in will definatly help)
        /// Paste Event Handler. Assign your own post paste worker to this event if you are see fit
        /// </summary>
        public EventHandler CustomPasteEvent;

        /// <summary>
        /// (row index, column DisplayIndex) pairs captured at the start of an edit so the committed
        /// text can be copied to every one of those rows.
        /// </summary>
        private List<Tuple<int, int>> OldSelectedCells;

        /// <summary>
        /// Copy and Paste (and Undo - be it you own worker or built in will definatly help)
        /// </summary>
        public class PasteInfo
        {
            /// <summary>
            /// Bounds of a paste area in display columns and item rows.
            /// </summary>
            public int min_col;
            public int max_col;
            public int min_row;
            public int max_row;
        }

        
        /// <summary>
        /// Always non-null, so subscribers can read it without a null check.
        /// </summary>
        public PasteInfo lastPasteInfo = new PasteInfo();
        public LORRAVIADataGrid()
        {
            // Set before any binding applies, so the dependency property starts false even if its
            // metadata default changes.
            CanSingleClickEdit = false;
            BeginningEdit += OnBeginningEdit;            
            CellEditEnding += OnEndingEdit;

            // The Preview mouse handlers run before the grid's own selection handling, so header
            // clicks can swap in whole-column selection first.
            isEditingCell = false;
            PreviewMouseLeftButtonDown += OnMouseLeftDown;
            PreviewMouseRightButtonDown += OnMouseRightDown;

            // Copy and Paste (and Undo - be it you own worker or built in will definatly help)
            CopyingRowClipboardContent += OnCopyToClipboard;
            KeyDown += OnKeyDown;
        }


        public static readonly DependencyProperty CanSingleClickEditProperty = DependencyProperty.Register(
            "CanSingleClickEdit", typeof (bool), typeof (LORRAVIADataGrid), new PropertyMetadata(false));

        public bool CanSingleClickEdit
        {
            get
            {
                return (bool) GetValue(CanSingleClickEditProperty);
            }
            set
            {
                SetValue(CanSingleClickEditProperty, value);
            }
        }

        /// <summary>
        /// Brush of the border drawn round each selected cell; it goes into an implicit
        /// DataGridCell style of this grid (based on the current one), and null takes it out.
        /// </summary>
        public static readonly DependencyProperty SelectedItemBorderColorProperty = DependencyProperty.Register(
            "SelectedItemBorderColor", typeof (Brush), typeof (LORRAVIADataGrid), new PropertyMetadata(null, OnSelectedItemBorderColorChanged));

        public Brush SelectedItemBorderColor
        {
            get
            {
                return (Brush) GetValue(SelectedItemBorderColorProperty);
            }
            set
            {
                SetValue(SelectedItemBorderColorProperty, value);
            }
        }

        private static void OnSelectedItemBorderColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var grid = (LORRAVIADataGrid) d;
            grid.Resources.Remove(typeof (DataGridCell));
            if (e.NewValue == null)
                return;
            var cellStyle = new Style(typeof (DataGridCell), grid.TryFindResource(typeof (DataGridCell)) as Style);
            var selected = new Trigger { Property = DataGridCell.IsSelectedProperty, Value = true };
            selected.Setters.Add(new Setter(BorderBrushProperty, e.NewValue));
            cellStyle.Triggers.Add(selected);
            grid.Resources[typeof (DataGridCell)] = cellStyle;
        }
        
        /// <summary>
        /// True between BeginningEdit and CellEditEnding. Delete and the Up/Down keys act
        /// differently while it is set.
        /// </summary>
        public bool isEditingCell { get; set; }
        protected void OnBeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            isEditingCell = true;
            // Must run before the edit commits, because committing can change SelectedCells.
            SetOldSelectedCells();
        }

        //This will typically be the first cell that the user set the value down.
        //Other rows may be selected but one cell will have the edit value set (positioned in this OldSelectedCells)
        public void SetOldSelectedCells()
        {
            //If we have more than 1 cell selected then we want to clear the old ones and fill it with the current selection.
            OldSelectedCells?.Clear();
            // A single selected cell returns with the list already cleared, so a later commit
            // copies to no other rows.
            if (SelectedCells.Count == 1) return;
            List<Tuple<int, int>> newOldSelectedCells = new List<Tuple<int, int>>();
            for (int i = 0; i < SelectedCells.Count; i++)
            {
                DataGridCellInfo cell = SelectedCells[i];
                // The row is an index into Items, so it goes stale if rows are inserted or sorted
                // before the edit ends.
                int row = Items.IndexOf(cell.Item);
                int column = cell.Column.DisplayIndex;
                newOldSelectedCells.Add(new Tuple<int, int>(row, column));
            }

            OldSelectedCells = newOldSelectedCells;
        }

        protected void OnEndingEdit(object sender, DataGridCellEditEndingEventArgs e)
        {
            isEditingCell = false;
            
            //Get the edit box that was made and check the new value and try to put enter it into the selected cells above and below.
            try
            {
                TextBox textBox = e.EditingElement as TextBox;
                if (textBox != null)
                {
                    // Any edit that began without a multi-cell selection ends here.
                    if (OldSelectedCells == null) return;

                    string newValue = textBox.Text;
                    //Check to see if only one column has been selected each time.
                    for (int i=0; i < OldSelectedCells.Count-1;i++)
                    {
                        // Every captured cell must share one column. A selection that spans
                        // columns is left alone.
                        if (OldSelectedCells[i].Item2 != OldSelectedCells[i + 1].Item2) return;
                    }
                    // Reached with an empty list when the last multi-cell selection was cleared
                    // and then a single cell was edited.
                    if (OldSelectedCells.Count == 0) return;
                    // A cancelled edit is not copied to the other rows.
                    if (e.EditAction == DataGridEditAction.Cancel) return;
                    // Every entry shares the same column by this point, so the first entry stands
                    // for all of them.
                    int indexInComboList = OldSelectedCells[0].Item2;//hardcoded to only select the first one.
                    SetAllColumnText(indexInComboList, newValue);
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Handler swapped in while a programmatic refresh runs, so that commit does not loop back
        /// into SetAllColumnText.
        /// </summary>
        protected void ColumnOnEndingEdit(object sender, DataGridCellEditEndingEventArgs e)
        {
            isEditingCell = false;
        }


        // Copy and Paste

        private void OnCopyToClipboard(object sender, System.Windows.Controls.DataGridRowClipboardEventArgs e)
        {
        }

        // Required to overide default which is control V is Paste INTO this Grid.
        /// <summary>
        /// Copy and Paste
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnKeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+V is taken here and never passed to base. Any extra modifier such as Shift
            // still matches.
            if (e.Key == Key.V && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                Paste();
            }
            else
            {
                base.OnKeyDown(e);
            }
        }

        ICommand _selectAllCellsCommand;
        public ICommand SelectAllCellsCommand
        {
            get
            {
                if (this._selectAllCellsCommand == null)
                {
                    this._selectAllCellsCommand = new RelayCommand(
                        param => this.SelectAllCells(),
                        param => true
                        );
                }

                return _selectAllCellsCommand;
            }
        }

        ICommand _pasteCommand;
        public ICommand PasteCommand
        {
            get
            {
                if (this._pasteCommand == null)
                {
                    this._pasteCommand = new RelayCommand(
                        param => this.PasteAllCells(),
                        param => CanPaste()
                        );
                }

                return _pasteCommand;
            }
        }

        /// <summary>
        /// Always true, so the paste command never disables itself.
        /// </summary>
        private bool CanPaste()
        {
            return true;
        }

        public void PasteAllCells()
        {
            Paste();
        }

        /// <summary>
        /// Each line becomes a row and each tab or comma starts a new cell, so quoted commas inside
        /// a value still split it. A trailing '\r' is trimmed per cell to handle CRLF text. Rows
        /// whose cells are all empty are dropped, e.g. "a,b\r\n\r\n" gives one row {"a","b"}.
        /// </summary>
        public static List<string[]> parseClipboardData(string text)
        {
            return text.Split('\n').Select(row =>
                   row.Split('\t', ',').Select(cell =>
                       cell.Length > 0 && cell[cell.Length - 1] == '\r' ? cell.Substring(0, cell.Length - 1) : cell).ToArray()).Where(
                       a => a.Any(b => b.Length > 0)).ToList();
        }
        
        /// <summary>
        /// Write the contents of the clipboard directly into the DataGrid.
        /// And assign all the respective private variables.
        /// </summary>
        public void Paste()
        {
            {
                // Only plain text is read. Any other clipboard format leaves the grid untouched.
                string text = Clipboard.GetData(DataFormats.Text) as string;

                if (text == null)
                    return;

                List<string[]> rows = parseClipboardData(text);

                // If this code function called directly instead via Event then set focus now.
                // If Event we already have focus.
                Focus();

                // IndexOf returns -1 for a CurrentItem not found in Items, such as the placeholder
                // row. That is corrected to 0 after the rows are added.
                int Row = CurrentItem == null ? 0 : Items.IndexOf(CurrentItem);
                int items_last_row = Items.Count - 1;
                // Stays at MaxValue only until one of the branches below sets it.
                int Col = int.MaxValue;
                int paste_last_col = Columns.Count - 1; // Send for callback event handling only
                int ci;

                int r = 0;

                if (SelectedCells != null && SelectedCells.Count > 0)
                {
                    int firstSelectCellColumnIndex = SelectedCells.First().Column.DisplayIndex;
                    object firstSelectedRow = SelectedCells.First().Item;
                    int firstSelectRow = Items.IndexOf(firstSelectedRow);
                    // Pasting starts at the topmost of the current row and the first selected
                    // cell's row.
                    Row = CurrentItem == null ? firstSelectRow : Math.Min(firstSelectRow, Row);
                    // Col is MaxValue here, so Math.Min always picks the selected cell's column.
                    Col = CurrentItem == null ? firstSelectCellColumnIndex : Math.Min(firstSelectCellColumnIndex, Col);
                }
                else
                    Col = 0;

                // Too many rows are refused only when they would also outgrow the existing items,
                // so a large paste over an already large grid still goes through.
                if (rows.Count > MAX_ROWS_CUTOFF && rows.Count > (items_last_row + 1))
                {
                    MessageBox.Show(
                        $"You are trying to paste too much data. Please use the 'Import' functionality if available, or reduce the amount of rows pasted to less than {MAX_ROWS_CUTOFF}", "Warning", MessageBoxButton.OK);
                    return;
                }

                // If we are adding a new row index to this DataGrid directly instead of binding
                // paste in new rows into the ObservableCollection
                for (int i = Row; r < rows.Count; ++r, ++i)
                {
                    // First pass: grow the collection until it has enough rows for the paste. No
                    // values are written yet.
                    if (i > items_last_row)
                    {
                        // We need to add some new rows
                        if (CollectionViewSource.GetDefaultView(Items) is IEditableCollectionView cv)
                        {
                            try
                            {
                                cv.AddNew();
                            }
                            catch (Exception ex)
                            {
                                // This one message is treated as a read-only view and ignored. Any
                                // other AddNew failure stops the paste before anything is written.
                                if (ex.Message != "'AddNew' is not allowed for this view.")
                                {
                                    return;
                                }
                            }
                        }
                    }
                }

                if (Row == -1)
                    Row = 0;
                r = 0;

                // This is Count, not Count - 1, so the loop below can reach the new-item
                // placeholder index.
                items_last_row = Items.Count;

                // Open an edit so the reflection writes below happen inside a grid transaction
                // that CommitEditCommand closes.
                BeginEditCommand.Execute(null, this);
                for (int i = Row; i <= items_last_row && r < rows.Count; i++, r++)
                {
                    // This is very important otherwise if in bound data all we are doing is directly entering Reflection data, the
                    // AddNew() edit will not be commited and no row added.
                    if (CanUserAddRows && i == items_last_row)
                    {
                        if (CollectionViewSource.GetDefaultView(Items) is IEditableCollectionView cv)
                        {
                            cv.AddNew();

                            // Dont update 'items_last_row' until we have filled in the cv Row.
                            if ((r + 1) < rows.Count)
                                items_last_row = Items.Count - 1;
                        }

                    }
                    else if (i == items_last_row)
                        continue;
                    int c;
                    // c walks the clipboard cells and ci walks the display columns. Cells that run
                    // past the last column are dropped.
                    for (c = 0, ci = Col; ci <= paste_last_col && c < rows[r].Length; ci++, c++)
                    {
                        var column = ColumnFromDisplayIndex(ci);
                        if (!column.IsReadOnly)
                        {
                            if (column.Visibility != Visibility.Visible)
                            {
                                // Hidden columns use up no clipboard cell, so the value moves on
                                // to the next visible column.
                                c--;
                                continue;
                            }
                            Binding b = null;
                            string propertyPath = "";

                            if (column is DataGridBoundColumn dataGridBoundColumn)
                            {
                                b = dataGridBoundColumn.Binding as Binding;
                            }
                            else
                            {
                                // This is a DataGridTemplateColumn.  Note that you cannot modify
                                // the column's Binding property since the Binding property is
                                // stored in the template.
                                //
                                // The binding is stored in the ClipboardContentBinding property
                                b = column.ClipboardContentBinding as Binding;
                                // A template column without ClipboardContentBinding is skipped and
                                // still uses up its cell.
                                if (b == null)
                                    continue;
                            }

                            if (b != null)
                            {
                                propertyPath = b.Path.Path;
                            }

                            // First find property and also object that contains it, as the binding path may go more than one level deep.
                            var item = Items[i];
                            string val = rows[r][c];
                            PropertyInfo pi = null;
                            // Follows dotted paths such as "A.B" down to the object that actually
                            // owns the property.
                            Tuple<PropertyInfo, object> propertySearch = GetPropertyInfoFromBindingRecursive(item, propertyPath);
                            if (propertySearch != null)
                            {
                                pi = propertySearch.Item1;
                                item = propertySearch.Item2;
                            }

                            // Empty cells never overwrite the existing value.
                            if (pi != null && val is string && val != "")
                            {
                                object newVal = Binding.DoNothing;
                                if (b.Converter == null)
                                {
                                    try
                                    {
                                        newVal = Convert.ChangeType(val, pi.PropertyType);
                                    }
                                    catch (Exception cvtEx)
                                    {
                                        if (cvtEx is InvalidCastException)
                                        {
                                            try
                                            {
                                                // A retry for Nullable<T> and enum targets, which
                                                // Convert.ChangeType rejects directly. The value is
                                                // converted to T instead, e.g. "5" becomes 5 for
                                                // int?, and an enum is parsed from its name or number.
                                                Type t = Nullable.GetUnderlyingType(pi.PropertyType) ?? pi.PropertyType;

                                                newVal = val == null ? null : t.IsEnum ? Enum.Parse(t, val) : Convert.ChangeType(val, t);
                                            }
                                            catch (Exception ex2)
                                            {
                                                // Values that fail to convert are skipped one cell
                                                // at a time. The rest of the paste goes on.
                                                continue;
                                            }
                                        }
                                        else
                                        {
                                            continue;
                                        }
                                    }
                                }
                                else
                                {
                                    try
                                    { newVal = b.Converter.ConvertBack(val, pi.PropertyType, b.ConverterParameter, b.ConverterCulture); }
                                    catch (Exception)
                                    { continue; }
                                }

                                // Read-only properties are skipped silently.
                                if (newVal != Binding.DoNothing && pi.GetSetMethod() != null)
                                {
                                    pi.SetValue(item, newVal, null);
                                }
                            }
                        }

                    }

                }
                // Paste Event to notify on any additonal tasks to be made after the paste.
                this.CellEditEnding -= OnEndingEdit;
                this.CellEditEnding += ColumnOnEndingEdit;

                RefreshGridItemsSource();

                this.CellEditEnding -= ColumnOnEndingEdit;
                this.CellEditEnding += OnEndingEdit;

                // Closes the edit opened by BeginEditCommand before the paste.
                CommitEditCommand.Execute(this, this);

                PastePostProcess();
            }
        }
        /// <summary>
        /// Writes NewValue into columnDisplayIndex for every row captured in OldSelectedCells,
        /// using the same conversion rules as Paste but without the Nullable retry.
        /// </summary>
        public void SetAllColumnText(int columnDisplayIndex, string NewValue)
        {
            Focus();
            
            List<int> OldSelectedRows = new List<int>();
            foreach (var oscell in OldSelectedCells)
            {
                OldSelectedRows.Add(oscell.Item1);
            }

            BeginEditCommand.Execute(null, this);

            // Same as before, except use the selected rows instead of values from a clipboard
            foreach (int Row in OldSelectedRows)
            {
                DataGridColumn column = ColumnFromDisplayIndex(columnDisplayIndex);
                if (!column.IsReadOnly)
                {
                    Binding b = null;
                    string propertyPath = "";

                    // Template columns leave b null, so their path stays "" and nothing is
                    // written.
                    if (column is DataGridBoundColumn)
                    {
                        // Bound columns can have data edited as the constructor takes (Header, Binding)
                        // So directly edit that without the added abilities of editing template columns
                        // This is because you are borderline given a binding straight away, so we take this at face value
                        b = (column as DataGridBoundColumn).Binding as Binding;
                    }

                    if (b != null)
                    {
                        propertyPath = b.Path.Path;
                    }

                    
                    var item = Items[Row];
                    var val = NewValue;
                    PropertyInfo pi = null;
                    var propertySearch = GetPropertyInfoFromBindingRecursive(item, propertyPath);
                    if (propertySearch != null)
                    {
                        pi = propertySearch.Item1;
                        item = propertySearch.Item2;
                    }

                    if (pi != null && val is string && val != "")
                    {
                        object newVal = Binding.DoNothing;
                        if (b.Converter == null)
                        {
                            try
                            {
                                newVal = Convert.ChangeType(val, pi.PropertyType);
                            }
                            catch (Exception cvtEx)
                            {
                                // A value that does not convert is skipped for that row only. The
                                // other rows are still written.
                                continue;
                            }
                        }
                        else
                        {
                            try
                            {
                                newVal = b.Converter.ConvertBack(val, pi.PropertyType, b.ConverterParameter, b.ConverterCulture);
                            }
                            catch (Exception)
                            {
                                continue;
                            }
                        }

                        if (newVal != Binding.DoNothing && pi.GetSetMethod() != null)
                        {
                            pi.SetValue(item, newVal, null);
                        }
                    }
                }
            }
            // Paste Event to notify on any additonal tasks to be made after the paste.
            CellEditEnding -= OnEndingEdit;
            CellEditEnding += ColumnOnEndingEdit;

            RefreshGridItemsSource();

            // Reassign event handler.
            CellEditEnding -= ColumnOnEndingEdit;
            CellEditEnding += OnEndingEdit;

            CommitEditCommand.Execute(this, this);
        }
        
        //This wlll return the property and the item that holds it further down the tree.
        public static Tuple<PropertyInfo, object> GetPropertyInfoFromBindingRecursive(object item, string propertyName)
        {
            // A name with no dot is looked up directly. A missing property returns a null
            // PropertyInfo inside a non-null tuple.
            if (propertyName.Split('.').Count() < 2)
            {
                PropertyInfo pi = null;
                try
                {
                    pi = item.GetType().GetProperty(propertyName);
                }
                catch (Exception ex)
                {
                    pi = null;
                }

                return new Tuple<PropertyInfo, object>(pi, item);
            }
            //This property sits underneath the item we were given so we need to traverse down to it.
            var firstProperty = propertyName.Substring(0, propertyName.IndexOf('.'));
            var rest = propertyName.Substring(propertyName.IndexOf('.') + 1);

            // Returns null when an intermediate property is missing or its value is null.
            var newitem = item.GetType().GetProperty(firstProperty)?.GetValue(item);
            if (newitem == null) return null;
            return GetPropertyInfoFromBindingRecursive(newitem, rest);
        }
        /// <summary>
        /// Raises CustomPasteEvent, if assigned, so that additional tasks can be made after the paste.
        /// </summary>
        public void PastePostProcess()
        {
            if (CustomPasteEvent != null)
            {
                var params1 = new EventArgs();
                CustomPasteEvent(this, params1);
            }
        }
        ICommand _copyCommand;
        public ICommand CopyCommand
        {
            get
            {
                if (this._copyCommand == null)
                {
                    this._copyCommand = new RelayCommand(
                        param => this.CopyCells(),
                        param => CanCopy()
                        );
                }

                return _copyCommand;
            }
        }

        private bool CanCopy()
        {
            return true;
        }
        /// <summary>
        /// Uses the built-in DataGrid copy, so the content comes from each column's clipboard
        /// binding.
        /// </summary>
        public void CopyCells()
        {
            ApplicationCommands.Copy.Execute(null, this);
        }
        public void RefreshGridItemsSource()
        {
            //We have to do this in advance as we require the newly edited change to be in the incomplete sync for
            //the architecutre method of syncing to update its underlying types. However, if one of the pre-set values are different
            //to the currently edited form in the grid, the grid will throw an error that it cannot proceed.
            //In order to bypass this, we can force it to commit its current edit, and we can be sure that our edited cell is
            //in the incomplete sync.
            CommitEdit();
            CommitEdit();
            
            try {
                // Refresh throws while an item is still mid-edit or mid-add. The catch adds an
                // item and resets ItemsSource so the view rebuilds.
                Items.Refresh();
            } catch {
                //Sometimes you try to refresh the items whilst the currnetly edited object is in a 'partial' state
                //When the bound object is expecting the edited item to be a 'full' state to proceed.
                //To combat this, we need to make sure our edit is saved in the currently edited object then give it a push on refresh.
                
                //Check to see if the binding engine has pushed back the last edited and changed object
                IEditableCollectionView cv =
                    CollectionViewSource.GetDefaultView(Items) as IEditableCollectionView;

                //Give it a push
                cv.AddNew();

                //Do this weird incantation dance to get the gridview to work for now
                var newSource = ItemsSource;
                // Setting null first forces the grid to drop its old view and regenerate.
                ItemsSource = null;
                ItemsSource = newSource;
            }
        }
        /// <summary>
        /// Same as a refresh but required in DataGrid as Binding wont always
        /// perform the required change detection if we are editing a row
        /// </summary>
        public void ForceDataGridRefresh()
        {
            bool isEditingCell1 = isEditingCell;
            DataGridCellInfo cellInfo = CurrentCell;

            int SelectedItemIndex = SelectedIndex;

            RefreshGridItemsSource();

            SelectedIndex = SelectedItemIndex;

            if (isEditingCell1)
            {
                CurrentCell = cellInfo;

                // BeginEdit is deferred until the refresh has regenerated the rows. Called at
                // once, it would target containers that are not there yet.
                this.Dispatcher.BeginInvoke(new Func<bool>(BeginEdit), DispatcherPriority.ApplicationIdle, null);
            }
        }
        protected void OnMouseLeftDown(object sender, MouseEventArgs e)
        {
            DependencyObject originalSource = (DependencyObject)e.OriginalSource;

            // Climb from the hit element to the nearest cell or header. Non-Visual elements such
            // as Run stop the climb.
            while (originalSource != null &&
                    !(originalSource is DataGridCell) &&
                    !(originalSource is DataGridColumnHeader) &&
                    !(originalSource is DataGridRowHeader) && originalSource is Visual)
            {
                originalSource = VisualTreeHelper.GetParent(originalSource as Visual);
            }
            if (originalSource == null) return;
            // Test whether clicking on the column header
            if (originalSource is DataGridColumnHeader)
            {
                Focus();
                DataGridColumnHeader h = originalSource as DataGridColumnHeader;
                DataGrid d = this;

                // property that contains the DataGridColumn this header is for is called "Column", even if null
                // e.g. a blank header sitting next to the CheckBox header for IsSelected.

                if (d.SelectionUnit == DataGridSelectionUnit.CellOrRowHeader ||
                        d.SelectionUnit == DataGridSelectionUnit.Cell)
                {
                    if (!(Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift)) &&
                            !(Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
                    {
                        // A plain click replaces the selection. Shift or Ctrl adds to it.
                        if (d.SelectedCells != null)
                            d.SelectedCells.Clear();
                    }

                    if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                    {
                        // Shift selects every column strictly between the leftmost selected column
                        // and the clicked one. The clicked column is added below.
                        int firstSelectedColumn = Int32.MaxValue;
                        foreach (var cell in SelectedCells)
                        {
                            firstSelectedColumn = Math.Min(cell.Column.DisplayIndex, firstSelectedColumn);
                        }

                        var currentIndex = h.DisplayIndex;
                        if (firstSelectedColumn != Int32.MaxValue && firstSelectedColumn != currentIndex)
                        {
                            // The step points back toward firstSelectedColumn. The walk starts one
                            // column away from the click and ends before reaching
                            // firstSelectedColumn.
                            int direction = currentIndex  > firstSelectedColumn ? -1 : 1;
                            currentIndex = currentIndex + direction;
                            while (currentIndex != firstSelectedColumn)
                            {
                                foreach (var item in d.Items)
                                {
                                    try
                                    {
                                        var Column = d.ColumnFromDisplayIndex(currentIndex);
                                        try
                                        {
                                            d.SelectedCells.Add(new DataGridCellInfo(item, Column));
                                        }
                                        catch (Exception e1)

                                        {
                                        }
                                    }
                                    catch (Exception e1)
                                    {
                                    }
                                }
                                currentIndex = currentIndex + direction;
                            }
                        }
                    }

                    // Very large grids skip whole-column selection, since it adds one cell per
                    // item.
                    if (d.Items.Count > MAX_ROWS_CUTOFF)
                    {
                        return;
                    }

                    foreach (var item in d.Items)
                    {
                        try
                        {
                            // Fails when the header has no Column, as with a blank header.
                            d.SelectedCells.Add(new DataGridCellInfo(item, h.Column));
                        }
                        catch (Exception e1)
                        {
                        }
                    }

                    if (d.SelectedCells.Count != 0)
                    {
                        d.CurrentCell = d.SelectedCells.First();

                    }

                }
            }
            else if (originalSource is DataGridRowHeader)
            {
                Focus();
                e.Handled = false;
            }
            else
            {                
                // clicking the header causes the the DataGridColumnHeader OnMouseDown to cause reordering, so we need to ignore this...
                if (!Keyboard.IsKeyDown(Key.LeftShift) && !Keyboard.IsKeyDown(Key.RightShift))
                    e.Handled = false;
            }
        }
        public Tuple<int, string> ColumnHeaderRightMouse
        {
            get
            {
                return _columnHeaderRightMouse;
            }
            set
            {
                _columnHeaderRightMouse = value;
            }
        }

        Tuple<int, string> _columnHeaderRightMouse;

        protected void OnMouseRightDown(object sender, MouseEventArgs e)
        {
            DependencyObject originalSource = (DependencyObject)e.OriginalSource;

            while (originalSource != null &&
                    !(originalSource is DataGridCell) &&
                    !(originalSource is DataGridColumnHeader) &&
                    !(originalSource is DataGridRowHeader) && originalSource is Visual)
            {
                originalSource = VisualTreeHelper.GetParent(originalSource as Visual);
            }

            if (originalSource is DataGridColumnHeader DataGridColumnHeader)
            {
                try
                {
                    // Throws when Header is not a string or Column is null. The last stored value
                    // then stays.
                    ColumnHeaderRightMouse = new Tuple<int, string>(DataGridColumnHeader.Column.DisplayIndex, (string)DataGridColumnHeader.Column.Header);
                }
                catch (Exception cex)
                {
                }
            }
        }
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            DataGrid d = this;
            // Delete outside an edit only opens one. A second press clears the text inside the
            // editor.
            if (e.Key == Key.Delete && !isEditingCell)
            {
                // the datagrid for whatever reason doesn't allow us to delete the contents of the selected cells directly.
                // you actually have to edit those cells, and then afterwards press delete.
                d.BeginEdit();
                return;
            }

            base.OnPreviewKeyDown(e);

            // While editing, Up or Down first commits with Return and then sends Up, so the key
            // press ends the edit.
            if ((e.Key == Key.Down || e.Key == Key.Up) && isEditingCell)
            {
                var ev0 = new KeyEventArgs(e.KeyboardDevice, e.InputSource, e.Timestamp, Key.Return);
                ev0.RoutedEvent = KeyDownEvent;
                this.RaiseEvent(ev0);

                var ev1 = new KeyEventArgs(e.KeyboardDevice, e.InputSource, e.Timestamp, Key.Up);
                ev1.RoutedEvent = KeyDownEvent;
                this.RaiseEvent(ev1);
            }
        }

        protected override void OnCurrentCellChanged(EventArgs e)
        {

            base.OnCurrentCellChanged(e);
            
            // We get an exception if we change the source in OnEndingEdit.
            // This is called afterwards, so use it instead
            // Note that we need to allow Copy/Paste in cell
            if (CanSingleClickEdit)
                this.BeginEdit();

        }

        
        public List<int> GetSelectedRows()
        {
            // Highest index first, so callers can remove rows by index without shifting the ones
            // still to come.
            return GetSelectedRowsHashSet().OrderByDescending(x => x).ToList();
        }
        public System.Collections.Generic.HashSet<int> GetSelectedRowsHashSet()
        {
            var cells = new System.Collections.Generic.HashSet<int>(this.Items.Count);
            // Cell selection wins whenever any cells are selected. Otherwise only SelectedIndex is
            // used.
            if (this.SelectedIndex == -1 || this.SelectedCells.Count > 0)
            {
                foreach (var cell in SelectedCells)
                {
                    // This is all very long winded, but we have to forcibly use reflection to open up the row data
                    // Short version would be 'SelectedCellInfo.RowInfo.RowItem.Index'
                    object RowItem = cell.GetType().GetProperties(BindingFlags.NonPublic | BindingFlags.Instance).Single(pi => pi.Name == "ItemInfo").GetValue(cell, null);
                    int val = (int)RowItem.GetType().GetProperties(BindingFlags.NonPublic | BindingFlags.Instance).Single(pi => pi.Name == "Index").GetValue(RowItem, null);

                    
                    if (!cells.Contains(val))
                    {
                        cells.Add(val);
                    }
                }
            }
            else // if we only have selected one row
            {
                cells.Add(this.SelectedIndex);
            }

            return cells;
        }

        
        public List<Object> GetSelectedItems()
        {
            List<object> dataGridSelectedItems = new List<object>();

            if (this.SelectedIndex == -1 || this.SelectedCells.Count > 0)
            {
                dataGridSelectedItems = new List<object>(SelectedCells.Count);
                // Goes through a HashSet, so duplicates are dropped only where DataGridCellInfo
                // compares equal. Items can still repeat when several cells share a row.
                foreach (var selectedCell in new
#pragma warning disable S1643 
                    System.Collections.Generic.HashSet<DataGridCellInfo>(SelectedCells))
#pragma warning restore S1643 
                {
                    var item = selectedCell.Item;
                    dataGridSelectedItems.Add(item);
                }
            }
            return dataGridSelectedItems;
        }
    }
    /// <summary>
    /// Exposes SelectedItems as a bindable dependency property, since DataGrid.SelectedItems cannot
    /// be bound.
    /// </summary>
    public class SelectedItemsLORRAVIADataGrid : LORRAVIADataGrid
    {
        #region DependencyProperties

        public static readonly DependencyProperty SelectedItemsListProperty =
            DependencyProperty.Register("SelectedItemsList", typeof(System.Collections.IList), typeof(SelectedItemsLORRAVIADataGrid), new PropertyMetadata(null));
        
        #endregion // DependencyProperties
        
        public SelectedItemsLORRAVIADataGrid()
        {
            this.SelectionChanged += CustomDataGrid_SelectionChanged;
        }

        private void CustomDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The same live SelectedItems list is set each time, so bound targets may see no value
            // change after the first set.
            SelectedItemsList = SelectedItems;
        }

        public System.Collections.IList SelectedItemsList
        {
            get
            {
                return (System.Collections.IList)GetValue(SelectedItemsListProperty);
            }
            set
            {
                SetValue(SelectedItemsListProperty, value);
            }
        }
    }
}
