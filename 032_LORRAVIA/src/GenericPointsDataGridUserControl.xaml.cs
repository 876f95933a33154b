/*
 * Code-behind of a points grid control whose DataContext is expected to be a
 * GenericDataGridUserControlViewModel. Its paste, cut, insert, delete, row-loading,
 * column-generation and editing handlers forward to that view model and refresh the grid items
 * where rows change. Seven bool dependency properties, all defaulting to true, are registered for
 * the button visibilities. ShowHideColumn and UpdateColumnHeader let the owner adjust columns
 * after the grid has generated them.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace LORRAVIA
{
    public partial class GenericPointsDataGridUserControl : UserControl
    {
        public static readonly DependencyProperty CopyButtonVisibilityProperty =
            DependencyProperty.Register("CopyButtonVisibility", typeof(bool), typeof(GenericPointsDataGridUserControl), new PropertyMetadata(true));

        public static readonly DependencyProperty SelectButtonVisibilityProperty =
            DependencyProperty.Register("SelectButtonVisibility", typeof(bool), typeof(GenericPointsDataGridUserControl), new PropertyMetadata(true));

        public static readonly DependencyProperty CutButtonVisibilityProperty =
            DependencyProperty.Register("CutButtonVisibility", typeof(bool), typeof(GenericPointsDataGridUserControl), new PropertyMetadata(true));

        public static readonly DependencyProperty PasteButtonVisibilityProperty =
            DependencyProperty.Register("PasteButtonVisibility", typeof(bool), typeof(GenericPointsDataGridUserControl), new PropertyMetadata(true));

        public static readonly DependencyProperty InsertButtonVisibilityProperty =
            DependencyProperty.Register("InsertButtonVisibility", typeof(bool), typeof(GenericPointsDataGridUserControl), new PropertyMetadata(true));

        public static readonly DependencyProperty DeleteButtonVisibilityProperty =
            DependencyProperty.Register("DeleteButtonVisibility", typeof(bool), typeof(GenericPointsDataGridUserControl), new PropertyMetadata(true));

        public static readonly DependencyProperty AppendButtonVisibilityProperty =
            DependencyProperty.Register("AppendButtonVisibility", typeof(bool), typeof(GenericPointsDataGridUserControl), new PropertyMetadata(true));

        /// <summary>
        /// Re-read on every access, so it follows DataContext changes. It is null when the context
        /// is not this view model type.
        /// </summary>
        private GenericDataGridUserControlViewModel _viewModel => this.DataContext as GenericDataGridUserControlViewModel;
        public GenericPointsDataGridUserControl()
        {
            InitializeComponent();
        }

        private void DataGridPaste(object sender, EventArgs args)
        {
            // Counting rows before and after the paste tells whether it appended rows. For
            // example, 5 rows growing to 8 calls PointsAppendedFromPaste(5), and the new rows are
            // at indices 5 to 7.
            int countBefore = _viewModel.GetPoints().Cast<object>().Count();
            pointsDataGrid.Paste();
            if (_viewModel.GetPoints().Cast<object>().Count() > countBefore)
            {
                _viewModel.PointsAppendedFromPaste(countBefore);
            }
            // Runs even when the paste added no rows, because pasted values may have overwritten
            // existing cells.
            _viewModel.CutPastePostProcess();
        }

        private void DataGridCut(object sender, EventArgs args)
        {
            // Copies the selection to the clipboard before deleting it, so the deleted rows can be
            // pasted again.
            ApplicationCommands.Copy.Execute(null, pointsDataGrid);
            DataGridDelete(null, null);
        }

        private void DataGridInsert(object sender, EventArgs args)
        {
            var _sr = pointsDataGrid.GetSelectedRows();
            
            // With nothing selected, the blank row is inserted at the top.
            if (_sr.Count == 0)
                _sr.Add(0);

            if (_sr.Count > 0)
            {
                int rowToInsert = _sr[0];

                if (_viewModel != null && pointsDataGrid != null)
                {                   
                    _viewModel.AddPointToData(rowToInsert);
                    // Items.Refresh makes the grid re-read the collection so the new row and the
                    // row numbers appear.
                    pointsDataGrid.Items.Refresh();
                }
            }
        }

        public bool CopyButtonVisibility
        {
            get { return (bool)GetValue(CopyButtonVisibilityProperty); }
            set { SetValue(CopyButtonVisibilityProperty, value); }
        }

        public bool SelectButtonVisibility
        {
            get { return (bool)GetValue(SelectButtonVisibilityProperty); }
            set { SetValue(SelectButtonVisibilityProperty, value); }
        }

        public bool CutButtonVisibility
        {
            get { return (bool)GetValue(CutButtonVisibilityProperty); }
            set { SetValue(CutButtonVisibilityProperty, value); }
        }

        public bool PasteButtonVisibility
        {
            get { return (bool)GetValue(PasteButtonVisibilityProperty); }
            set { SetValue(PasteButtonVisibilityProperty, value); }
        }

        public bool InsertButtonVisibility
        {
            get { return (bool)GetValue(InsertButtonVisibilityProperty); }
            set { SetValue(InsertButtonVisibilityProperty, value); }
        }

        public bool DeleteButtonVisibility
        {
            get { return (bool)GetValue(DeleteButtonVisibilityProperty); }
            set { SetValue(DeleteButtonVisibilityProperty, value); }
        }

        public bool AppendButtonVisibility
        {
            get { return (bool)GetValue(AppendButtonVisibilityProperty); }
            set { SetValue(AppendButtonVisibilityProperty, value); }
        }

        private void DataGridDelete(object sender, EventArgs args)
        {
            if (_viewModel != null && pointsDataGrid != null)
            {
                // Passes all selected row indices at once, so the view model removes them
                // together.
                _viewModel.DeletePointsFromData(pointsDataGrid.GetSelectedRowsHashSet());
                pointsDataGrid.Items.Refresh();
                _viewModel.CutPastePostProcess();
            }
        }

        private void dataGridLoadingRows(object sender, DataGridRowEventArgs e)
        {
            // Row headers are 1-based; the row at index 0 shows "1".
            e.Row.Header = (e.Row.GetIndex() + 1).ToString();
        }

        private void DataGridGeneratingColumns(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            _viewModel?.DataGridGeneratingColumns(sender, e);
        }

        protected void FunctionDataGridEditing(object sender, EventArgs e)
        {
            _viewModel?.DataGridEditing();
        }

        /// <summary>
        /// Matches the first column whose header contains identifier as a substring, so only that
        /// one column changes.
        /// </summary>
        public void ShowHideColumn(string identifier, bool show)
        {
            if (pointsDataGrid.Columns.Any())
            {
                var _dgColumn = pointsDataGrid.Columns.FirstOrDefault(e => ((string)e.Header).Contains(identifier));
                if (_dgColumn != null)
                {
                    _dgColumn.Visibility = show ? Visibility.Visible : Visibility.Collapsed;                    
                }
            }
        }

        public void UpdateColumnHeader(string header, int display_index)
        {
            // Does nothing when display_index is beyond the existing columns.
            if (pointsDataGrid.Columns.Count > display_index)
            {
                DataGridColumn _dgColumn = pointsDataGrid.ColumnFromDisplayIndex(display_index);
                if (_dgColumn != null)
                {
                    _dgColumn.Header = header;
                }
            }
        }
    }
}
