// Part of the stand-in for the outside library DevExpress WPF (not served by any registry): shows
// the visible rows of a grid or tree list in a WPF DataGrid, one RowControl per row, and passes
// the user's selection, header clicks and double clicks on to the view and its control.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.TreeList;

namespace DevExpress.StandIn
{
    internal class GridPresenter : DataGrid
    {
        private readonly DataViewBase _view;
        private DataControlBase _control;
        private bool _syncing;

        public GridPresenter(DataViewBase view)
        {
            _view = view;
            AutoGenerateColumns = false;
            CanUserAddRows = false;
            CanUserDeleteRows = false;
            SelectionUnit = DataGridSelectionUnit.FullRow;
            Sorting += OnSorting;
            AddHandler(DataGridColumnHeader.MouseRightButtonUpEvent, new MouseButtonEventHandler(OnMouseRightButtonUp), true);
            MouseDoubleClick += OnMouseDoubleClick;
        }

        public void Attach(DataControlBase control)
        {
            _control = control;
            ItemsSource = control?.VisibleRows;
            ShowColumns();
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new RowControl();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is RowControl;
        }

        /// <summary>Makes a DataGrid column for each shown column (one showing the rows themselves when there is none).</summary>
        public void ShowColumns()
        {
            Columns.Clear();
            if (_control == null)
                return;
            HeadersVisibility = _view.ShowIndicator ? DataGridHeadersVisibility.All : DataGridHeadersVisibility.Column;
            IsReadOnly = !_view.AllowEditing;
            SelectionMode = _control.SelectionMode == MultiSelectMode.None ? DataGridSelectionMode.Single : DataGridSelectionMode.Extended;
            var columns = _control.ColumnsCore.Where(c => c.Visible).ToList();
            if (columns.Count == 0)
                Columns.Add(new Column(this, null, true));
            for (int i = 0; i < columns.Count; i++)
                Columns.Add(new Column(this, columns[i], i == 0));
        }

        /// <summary>Sizes the DataGrid column of the grid's column to its content.</summary>
        public void FitColumn(ColumnBase source)
        {
            var column = Columns.OfType<Column>().FirstOrDefault(c => c.Source == source);
            if (column != null)
            {
                column.Width = 0;
                column.Width = DataGridLength.Auto;
            }
        }

        public void ShowRows()
        {
            ShowSelection();
        }

        /// <summary>Selects on screen the rows selected in the control.</summary>
        public void ShowSelection()
        {
            if (_control == null || _syncing)
                return;
            _syncing = true;
            try
            {
                if (SelectionMode == DataGridSelectionMode.Single)
                {
                    SelectedItem = _control.SelectedItems.Count > 0 ? _control.SelectedItems[0] : null;
                }
                else
                {
                    SelectedItems.Clear();
                    foreach (var item in _control.SelectedItems.Cast<object>().Where(i => _control.IsRowVisible(_control.FindRow(i))))
                        SelectedItems.Add(item);
                }
            }
            finally { _syncing = false; }
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            if (_control == null || _syncing)
                return;
            // Rows taken off the screen while still in the data (the rows shown again, a node
            // collapsed) stay selected in the control; ShowRows selects them again.
            if (e.AddedItems.Count == 0 && e.RemovedItems.Cast<object>().All(item => !Items.Contains(item) && _control.FindRow(item) != int.MinValue))
                return;
            _syncing = true;
            try { _control.SelectedItems = SelectedItems.Cast<object>().ToList(); }
            finally { _syncing = false; }
        }

        private void OnSorting(object sender, DataGridSortingEventArgs e)
        {
            e.Handled = true;
            if (e.Column is Column column && column.Source != null)
                _view.ColumnHeaderClick(column.Source);
        }

        private void OnMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            var header = FindParent<DataGridColumnHeader>(e.OriginalSource as DependencyObject);
            if (header?.Column is Column column && column.Source != null)
            {
                var args = new GridMenuEventArgs(GridMenuType.Column, new GridMenuInfo(column.Source));
                _view.RaiseShowGridMenu(args);
                e.Handled = args.Handled;
            }
        }

        private void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var row = FindParent<DataGridRow>(e.OriginalSource as DependencyObject);
            if (row != null)
                _view.RowDoubleClick(row.Item);
        }

        public void HitTest(DependencyObject element, out int rowHandle, out ColumnBase column, out bool inRow, out bool onHeader)
        {
            var row = FindParent<DataGridRow>(element);
            var cell = FindParent<DataGridCell>(element);
            var header = FindParent<DataGridColumnHeader>(element);
            inRow = row != null && _control != null;
            rowHandle = inRow ? _control.FindRow(row.Item) : int.MinValue;
            column = ((cell?.Column ?? header?.Column) as Column)?.Source;
            onHeader = header != null;
        }

        private static T FindParent<T>(DependencyObject element) where T : DependencyObject
        {
            while (element != null && !(element is T))
                element = element is Visual || element is System.Windows.Media.Media3D.Visual3D
                    ? VisualTreeHelper.GetParent(element)
                    : LogicalTreeHelper.GetParent(element);
            return element as T;
        }

        /// <summary>The node of a row of a tree, or null.</summary>
        private TreeListNode NodeOf(object row)
        {
            return _view is TreeListView ? _control?.GetNodeByContent(row) : null;
        }

        private RowData RowDataOf(object row)
        {
            var node = NodeOf(row);
            return node != null ? new TreeListRowData(_view, row, node) : new RowData(_view, row);
        }

        /// <summary>A column of the DataGrid that shows a column of the grid (the first one of a tree with the node's expander).</summary>
        private class Column : DataGridColumn
        {
            private readonly GridPresenter _owner;
            private readonly bool _first;

            public Column(GridPresenter owner, ColumnBase source, bool first)
            {
                _owner = owner;
                _first = first;
                Source = source;
                Header = source == null ? null : source.Header ?? source.FieldName;
                HeaderTemplate = source?.HeaderTemplate;
                CanUserResize = source?.AllowResizing ?? true;
                IsReadOnly = source != null && !source.AllowEditing;
                Width = ToLength(source?.Width ?? GridColumnWidth.Auto);
            }

            public ColumnBase Source { get; }

            private static DataGridLength ToLength(GridColumnWidth width)
            {
                switch (width.UnitType)
                {
                    case GridUnitType.Pixel: return new DataGridLength(width.Value);
                    case GridUnitType.Star: return new DataGridLength(width.Value, DataGridLengthUnitType.Star);
                    default: return DataGridLength.Auto;
                }
            }

            protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
            {
                FrameworkElement content;
                if (Source != null && (Source.CellTemplate != null || Source.CellTemplateSelector != null))
                {
                    var value = _owner._control?.GetCellValue(dataItem, Source);
                    content = new ContentPresenter
                    {
                        Content = new EditGridCellData(_owner.RowDataOf(dataItem), Source, value),
                        ContentTemplate = Source.CellTemplate,
                        ContentTemplateSelector = Source.CellTemplateSelector
                    };
                }
                else
                {
                    var text = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
                    text.SetBinding(TextBlock.TextProperty, MakeBinding(dataItem, BindingMode.OneWay));
                    content = text;
                }
                return _first ? WithExpander(dataItem, content) : content;
            }

            protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
            {
                if (Source == null || Source.CellTemplate != null || Source.CellTemplateSelector != null)
                    return GenerateElement(cell, dataItem);
                var box = new TextBox();
                box.SetBinding(TextBox.TextProperty, MakeBinding(dataItem, BindingMode.TwoWay));
                return box;
            }

            /// <summary>Binds to the cell's value, through CustomColumnDisplayText for shown text.</summary>
            private BindingBase MakeBinding(object dataItem, BindingMode mode)
            {
                string path = Source == null ? null : (Source.Binding as Binding)?.Path?.Path ?? Source.FieldName;
                var binding = new Binding { Source = dataItem, Mode = mode, UpdateSourceTrigger = UpdateSourceTrigger.LostFocus };
                if (!string.IsNullOrEmpty(path))
                    binding.Path = new PropertyPath(path);
                if (mode == BindingMode.OneWay && _owner._control is GridControl grid)
                    binding.Converter = new DisplayTextConverter(grid, Source, dataItem);
                return binding;
            }

            /// <summary>Puts the node's indent and expander before the content of a tree's first column.</summary>
            private FrameworkElement WithExpander(object dataItem, FrameworkElement content)
            {
                var node = _owner.NodeOf(dataItem);
                if (node == null)
                    return content;
                var panel = new DockPanel { Margin = new Thickness(node.Level * 16, 0, 0, 0) };
                var toggle = new ToggleButton
                {
                    Width = 16,
                    Content = node.IsExpanded ? "\u25BE" : "\u25B8",
                    IsChecked = node.IsExpanded,
                    Focusable = false,
                    Background = Brushes.Transparent,
                    BorderThickness = new Thickness(0),
                    Visibility = node.HasChildren ? Visibility.Visible : Visibility.Hidden
                };
                toggle.Click += (s, e) => node.IsExpanded = toggle.IsChecked == true;
                DockPanel.SetDock(toggle, Dock.Left);
                panel.Children.Add(toggle);
                panel.Children.Add(content);
                return panel;
            }
        }

        /// <summary>Turns a cell's value into the text the grid shows for it.</summary>
        private class DisplayTextConverter : IValueConverter
        {
            private readonly GridControl _grid;
            private readonly ColumnBase _column;
            private readonly object _row;

            public DisplayTextConverter(GridControl grid, ColumnBase column, object row)
            {
                _grid = grid;
                _column = column;
                _row = row;
            }

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return _column == null ? System.Convert.ToString(value, culture) : _grid.GetDisplayText(_column, _row, value);
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return value;
            }
        }
    }
}
