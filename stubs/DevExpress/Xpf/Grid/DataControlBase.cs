// Stand-in for DevExpress.Xpf.Grid.DataControlBase (outside library not served by any registry):
// the base of the grid and the tree list. It holds the rows of ItemsSource as nodes (a tree
// when the view is a TreeListView), the columns, the filter and the selection, and shows them
// through its View. A row handle is the place of a row in the list of all rows (depth first for
// a tree); rows that the filter hides or that sit under a collapsed node are not visible.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using DevExpress.Data.Filtering;
using DevExpress.StandIn;

namespace DevExpress.Xpf.Grid
{
    public abstract class DataControlBase : Control
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            nameof(ItemsSource), typeof(object), typeof(DataControlBase),
            new PropertyMetadata(null, (d, e) => ((DataControlBase)d).OnItemsSourceChanged(e.OldValue, e.NewValue)));

        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register(
            nameof(SelectedItem), typeof(object), typeof(DataControlBase),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((DataControlBase)d).OnSelectedItemChanged(e.OldValue, e.NewValue)));

        /// <summary>
        /// The selected rows: the control's own list of them, or a list bound to the selection,
        /// into which the rows the user selects are written and whose rows put into it are
        /// selected (without a selection-changed event).
        /// </summary>
        public static readonly DependencyProperty SelectedItemsProperty = DependencyProperty.Register(
            nameof(SelectedItems), typeof(IList), typeof(DataControlBase),
            new PropertyMetadata(null, (d, e) => ((DataControlBase)d).OnBoundSelectionChanged(e.OldValue, e.NewValue)));

        public static readonly DependencyProperty CurrentItemProperty = DependencyProperty.Register(
            nameof(CurrentItem), typeof(object), typeof(DataControlBase),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty SelectionModeProperty = DependencyProperty.Register(
            nameof(SelectionMode), typeof(MultiSelectMode), typeof(DataControlBase), new PropertyMetadata(MultiSelectMode.None));

        public static readonly DependencyProperty FilterCriteriaProperty = DependencyProperty.Register(
            nameof(FilterCriteria), typeof(CriteriaOperator), typeof(DataControlBase),
            new PropertyMetadata(null, (d, e) => ((DataControlBase)d).RefreshData()));

        private readonly List<TreeListNode> _nodes = new List<TreeListNode>();
        private readonly Dictionary<object, TreeListNode> _nodeByContent = new Dictionary<object, TreeListNode>();
        private readonly ObservableCollection<object> _selectedItems = new ObservableCollection<object>();
        private INotifyCollectionChanged _observedSource;
        private readonly List<INotifyCollectionChanged> _observedChildren = new List<INotifyCollectionChanged>();
        private bool _selectingFromBound;
        private bool _writingToBound;
        private int _dataUpdateLocks;
        private int _selectionLocks;
        private bool _selectionChangedPending;
        private bool _syncingSelection;

        static DataControlBase()
        {
            TemplateProperty.OverrideMetadata(typeof(DataControlBase), new FrameworkPropertyMetadata(StandInTemplates.Parse(
                "<ControlTemplate><ContentPresenter Content='{Binding ViewCore, RelativeSource={RelativeSource TemplatedParent}}'/></ControlTemplate>")));
        }

        protected DataControlBase()
        {
            RootNodes = new List<TreeListNode>();
            VisibleRows = new ObservableCollection<object>();
            _selectedItems.CollectionChanged += OnSelectedItemsChanged;
            SetCurrentValue(SelectedItemsProperty, _selectedItems);
        }

        #region Properties

        public object ItemsSource
        {
            get { return GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public object CurrentItem
        {
            get { return GetValue(CurrentItemProperty); }
            set { SetValue(CurrentItemProperty, value); }
        }

        public MultiSelectMode SelectionMode
        {
            get { return (MultiSelectMode)GetValue(SelectionModeProperty); }
            set { SetValue(SelectionModeProperty, value); }
        }

        /// <summary>Rows that do not fit the criteria are hidden; null shows every row.</summary>
        public CriteriaOperator FilterCriteria
        {
            get { return (CriteriaOperator)GetValue(FilterCriteriaProperty); }
            set { SetValue(FilterCriteriaProperty, value); }
        }

        /// <summary>The selected rows; setting it selects the rows of the given list.</summary>
        public IList SelectedItems
        {
            get { return _selectedItems; }
            set
            {
                BeginSelection();
                _selectedItems.Clear();
                if (value != null)
                {
                    foreach (var item in value.Cast<object>().ToList())
                        _selectedItems.Add(item);
                }
                EndSelection();
            }
        }

        /// <summary>Whether a row gets the focus when the control is first shown.</summary>
        public bool AllowInitiallyFocusedRow { get; set; } = true;

        /// <summary>The number of rows shown.</summary>
        public int VisibleRowCount
        {
            get { return VisibleRows.Count; }
        }

        /// <summary>The view shown by the control (GridControl.View or TreeListControl.View).</summary>
        public abstract DataViewBase ViewCore { get; }

        /// <summary>The columns of the control.</summary>
        internal abstract IEnumerable<ColumnBase> ColumnsCore { get; }

        /// <summary>The rows shown, in their order on screen.</summary>
        internal ObservableCollection<object> VisibleRows { get; }

        internal List<TreeListNode> RootNodes { get; }

        /// <summary>The column the rows are sorted by, or null.</summary>
        internal ColumnBase SortColumn { get; private set; }

        internal bool SortAscending { get; private set; }

        #endregion

        #region Columns

        /// <summary>Makes the columns children of the control, so their bindings see its DataContext.</summary>
        internal void OnColumnsChanged(NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (ColumnBase column in e.OldItems)
                {
                    column.Owner = null;
                    RemoveLogicalChild(column);
                }
            }
            if (e.NewItems != null)
            {
                foreach (ColumnBase column in e.NewItems)
                {
                    column.Owner = this;
                    AddLogicalChild(column);
                }
            }
            ViewCore?.Presenter.ShowColumns();
        }

        protected override IEnumerator LogicalChildren
        {
            get { return ColumnsCore.ToList().GetEnumerator(); }
        }

        #endregion

        #region Events

        public event ItemsSourceChangedEventHandler ItemsSourceChanged;

        public event SelectedItemChangedEventHandler SelectedItemChanged;

        /// <summary>Raises the selection-changed event of the control.</summary>
        protected abstract void RaiseSelectionChanged();

        #endregion

        #region Data

        /// <summary>Reads the rows of the data source again and shows them.</summary>
        public void RefreshData()
        {
            if (_dataUpdateLocks > 0)
                return;
            BuildNodes();
            UpdateVisibleRows();
        }

        public void BeginDataUpdate()
        {
            _dataUpdateLocks++;
        }

        public void EndDataUpdate()
        {
            if (_dataUpdateLocks > 0 && --_dataUpdateLocks == 0)
                RefreshData();
        }

        public object GetRow(int rowHandle)
        {
            return IsValidRowHandle(rowHandle) ? _nodes[rowHandle].Content : null;
        }

        /// <summary>The handle of the row, or int.MinValue when the row is not in the data source.</summary>
        public int FindRow(object row)
        {
            return GetNodeByContent(row)?.RowHandle ?? int.MinValue;
        }

        public int GetRowHandleByVisibleIndex(int visibleIndex)
        {
            return visibleIndex >= 0 && visibleIndex < VisibleRows.Count ? FindRow(VisibleRows[visibleIndex]) : int.MinValue;
        }

        /// <summary>The position of the row among the rows shown, or -1 when it is not shown.</summary>
        public int GetRowVisibleIndexByHandle(int rowHandle)
        {
            return IsValidRowHandle(rowHandle) ? VisibleRows.IndexOf(_nodes[rowHandle].Content) : -1;
        }

        /// <summary>The handle of the row at the index of the data source (the top level of a tree).</summary>
        public int GetRowHandleByListIndex(int listIndex)
        {
            return listIndex >= 0 && listIndex < RootNodes.Count ? RootNodes[listIndex].RowHandle : int.MinValue;
        }

        public bool IsRowVisible(int rowHandle)
        {
            return IsValidRowHandle(rowHandle) && _nodes[rowHandle].IsVisibleRow;
        }

        /// <summary>Rows are never grouped here, so no handle is a group row.</summary>
        public bool IsGroupRowHandle(int rowHandle)
        {
            return false;
        }

        /// <summary>The number of rows under the row (its child nodes in a tree).</summary>
        public int GetChildRowCount(int rowHandle)
        {
            return IsValidRowHandle(rowHandle) ? _nodes[rowHandle].Nodes.Count : 0;
        }

        public int GetChildRowHandle(int rowHandle, int childIndex)
        {
            if (!IsValidRowHandle(rowHandle) || childIndex < 0 || childIndex >= _nodes[rowHandle].Nodes.Count)
                return int.MinValue;
            return _nodes[rowHandle].Nodes[childIndex].RowHandle;
        }

        public object GetCellValue(int rowHandle, ColumnBase column)
        {
            return GetCellValue(GetRow(rowHandle), column);
        }

        public object GetCellValue(int rowHandle, string fieldName)
        {
            return RowValues.Get(GetRow(rowHandle), fieldName);
        }

        public void SetCellValue(int rowHandle, ColumnBase column, object value)
        {
            var row = GetRow(rowHandle);
            if (row == null || column == null)
                return;
            if (column.Binding is Binding binding && binding.Path != null)
                RowValues.Set(row, binding.Path.Path, value);
            else
                RowValues.Set(row, column.FieldName, value);
        }

        internal object GetCellValue(object row, ColumnBase column)
        {
            if (row == null || column == null)
                return null;
            if (column.Binding is Binding binding && binding.Path != null)
                return RowValues.Get(row, binding.Path.Path);
            return RowValues.Get(row, column.FieldName);
        }

        private bool IsValidRowHandle(int rowHandle)
        {
            return rowHandle >= 0 && rowHandle < _nodes.Count;
        }

        internal TreeListNode GetNodeByRowHandle(int rowHandle)
        {
            return IsValidRowHandle(rowHandle) ? _nodes[rowHandle] : null;
        }

        internal TreeListNode GetNodeByContent(object content)
        {
            TreeListNode node;
            return content != null && _nodeByContent.TryGetValue(content, out node) ? node : null;
        }

        internal IEnumerable<TreeListNode> AllNodes
        {
            get { return _nodes; }
        }

        private void OnItemsSourceChanged(object oldValue, object newValue)
        {
            if (_observedSource != null)
                _observedSource.CollectionChanged -= OnSourceCollectionChanged;
            _observedSource = newValue as INotifyCollectionChanged;
            if (_observedSource != null)
                _observedSource.CollectionChanged += OnSourceCollectionChanged;
            RefreshData();
            ItemsSourceChanged?.Invoke(this, new ItemsSourceChangedEventArgs(oldValue, newValue));
        }

        private void OnSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            int selectedIndex = VisibleRows.IndexOf(SelectedItem);
            RefreshData();
            // Where the selection is the focused row (one row at a time), a selected row removed
            // from the data passes the focus and selection to the row shown in its place, else to
            // the last row; the change reports the removed row as the old item.
            if (SelectionMode == MultiSelectMode.None && selectedIndex >= 0 && FindRow(SelectedItem) == int.MinValue)
                SelectedItem = VisibleRows.Count > 0 ? VisibleRows[Math.Min(selectedIndex, VisibleRows.Count - 1)] : null;
        }

        /// <summary>Builds the nodes of the rows; the view says how a row's children are found.</summary>
        private void BuildNodes()
        {
            foreach (var children in _observedChildren)
                children.CollectionChanged -= OnSourceCollectionChanged;
            _observedChildren.Clear();
            var expanded = new HashSet<object>(_nodes.Where(n => n.IsExpanded).Select(n => n.Content));
            _nodes.Clear();
            _nodeByContent.Clear();
            RootNodes.Clear();
            var source = ItemsSource as IEnumerable ?? (ItemsSource as IListSource)?.GetList();
            if (source == null)
                return;
            var items = source.Cast<object>().ToList();
            var view = ViewCore as TreeListView;
            if (view != null && !string.IsNullOrEmpty(view.KeyFieldName) && !string.IsNullOrEmpty(view.ParentFieldName))
            {
                var byKey = new Dictionary<object, TreeListNode>();
                var all = items.Select(i => new TreeListNode(i)).ToList();
                foreach (var node in all)
                {
                    var key = RowValues.Get(node.Content, view.KeyFieldName);
                    if (key != null && !byKey.ContainsKey(key))
                        byKey[key] = node;
                }
                foreach (var node in all)
                {
                    var parentKey = RowValues.Get(node.Content, view.ParentFieldName);
                    TreeListNode parent;
                    if (parentKey != null && byKey.TryGetValue(parentKey, out parent) && parent != node)
                    {
                        node.ParentNode = parent;
                        parent.Nodes.Add(node);
                    }
                    else
                    {
                        RootNodes.Add(node);
                    }
                }
            }
            else
            {
                foreach (var item in items)
                    RootNodes.Add(BuildNode(item, null, view, 0));
            }
            foreach (var root in RootNodes)
                Number(root, expanded);
        }

        private TreeListNode BuildNode(object item, TreeListNode parent, TreeListView view, int depth)
        {
            var node = new TreeListNode(item) { ParentNode = parent };
            if (view != null && depth < 64)
            {
                var children = view.GetChildren(item, this);
                if (children is INotifyCollectionChanged observed)
                {
                    // A row's children that come and go show at once, as the rows do.
                    observed.CollectionChanged += OnSourceCollectionChanged;
                    _observedChildren.Add(observed);
                }
                if (children != null)
                {
                    foreach (var child in children.Cast<object>())
                        node.Nodes.Add(BuildNode(child, node, view, depth + 1));
                }
            }
            return node;
        }

        private void Number(TreeListNode node, HashSet<object> expanded)
        {
            node.RowHandle = _nodes.Count;
            node.IsExpandedCore = expanded.Contains(node.Content);
            node.Owner = this;
            _nodes.Add(node);
            if (node.Content != null && !_nodeByContent.ContainsKey(node.Content))
                _nodeByContent[node.Content] = node;
            foreach (var child in node.Nodes)
                Number(child, expanded);
        }

        /// <summary>Lists the rows to show: those that fit the filter, under expanded nodes, in sort order.</summary>
        internal void UpdateVisibleRows()
        {
            var rows = new List<object>();
            foreach (var node in _nodes)
                node.IsVisibleRow = false;
            foreach (var node in Sort(RootNodes))
                AddVisible(node, rows);
            VisibleRows.Clear();
            foreach (var row in rows)
                VisibleRows.Add(row);
            ViewCore?.OnRowsChanged();
        }

        private void AddVisible(TreeListNode node, List<object> rows)
        {
            if (!IsNodeVisible(node))
                return;
            rows.Add(node.Content);
            node.IsVisibleRow = true;
            if (node.IsExpanded)
            {
                foreach (var child in Sort(node.Nodes))
                    AddVisible(child, rows);
            }
        }

        private bool IsNodeVisible(TreeListNode node)
        {
            bool visible = FilterCriteria == null || FilterCriteria.Fit(node.Content);
            return ViewCore?.FilterNode(node, visible) ?? visible;
        }

        private IEnumerable<TreeListNode> Sort(IEnumerable<TreeListNode> nodes)
        {
            if (SortColumn == null)
                return nodes;
            Func<TreeListNode, object> key = n => GetCellValue(n.Content, SortColumn);
            var comparer = Comparer<object>.Create(CompareValues);
            return SortAscending ? nodes.OrderBy(key, comparer) : nodes.OrderByDescending(key, comparer);
        }

        private static int CompareValues(object a, object b)
        {
            if (a == null || b == null)
                return a == null ? (b == null ? 0 : -1) : 1;
            if (a is IComparable comparable && a.GetType() == b.GetType())
                return comparable.CompareTo(b);
            return string.Compare(Convert.ToString(a, CultureInfo.CurrentCulture), Convert.ToString(b, CultureInfo.CurrentCulture), StringComparison.CurrentCulture);
        }

        /// <summary>Sorts by the column, ascending first and then the other way at each call.</summary>
        internal void SortBy(ColumnBase column)
        {
            SortAscending = SortColumn != column || !SortAscending;
            SortColumn = column;
            UpdateVisibleRows();
        }

        #endregion

        #region Selection

        public void SelectItem(int rowHandle)
        {
            var row = GetRow(rowHandle);
            if (row != null && !_selectedItems.Contains(row))
                _selectedItems.Add(row);
        }

        public void UnselectAll()
        {
            _selectedItems.Clear();
        }

        /// <summary>Selection changes until EndSelection raise one selection-changed event at the end.</summary>
        public void BeginSelection()
        {
            _selectionLocks++;
        }

        public void EndSelection()
        {
            if (_selectionLocks > 0 && --_selectionLocks == 0 && _selectionChangedPending)
            {
                _selectionChangedPending = false;
                OnSelectionDone();
            }
        }

        private void OnSelectedItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (_selectionLocks > 0)
            {
                _selectionChangedPending = true;
                return;
            }
            OnSelectionDone();
        }

        private void OnSelectionDone()
        {
            _syncingSelection = true;
            try
            {
                // A selected row removed from the data stays the selected item until the data change
                // that removed it passes the selection on, which reports it as the old item.
                if (_selectedItems.Count > 0 || FindRow(SelectedItem) != int.MinValue)
                    SelectedItem = _selectedItems.Count > 0 ? _selectedItems[0] : null;
                CurrentItem = SelectedItem;
            }
            finally { _syncingSelection = false; }
            ViewCore?.OnSelectionChanged();
            if (_selectingFromBound)
                return;
            if (GetValue(SelectedItemsProperty) is IList bound && bound != _selectedItems)
            {
                _writingToBound = true;
                try
                {
                    bound.Clear();
                    foreach (var item in _selectedItems)
                        bound.Add(item);
                }
                finally { _writingToBound = false; }
            }
            RaiseSelectionChanged();
        }

        private void OnBoundSelectionChanged(object oldValue, object newValue)
        {
            if (oldValue is INotifyCollectionChanged oldList)
                oldList.CollectionChanged -= OnBoundSelectionCollectionChanged;
            if (newValue == _selectedItems)
                return;
            if (newValue is INotifyCollectionChanged newList)
                newList.CollectionChanged += OnBoundSelectionCollectionChanged;
            SelectFromBound();
        }

        private void OnBoundSelectionCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (!_writingToBound)
                SelectFromBound();
        }

        private void SelectFromBound()
        {
            _selectingFromBound = true;
            try { SelectedItems = ((IList)GetValue(SelectedItemsProperty))?.Cast<object>().Distinct().ToList(); }
            finally { _selectingFromBound = false; }
        }

        private void OnSelectedItemChanged(object oldValue, object newValue)
        {
            if (!_syncingSelection)
            {
                BeginSelection();
                _selectedItems.Clear();
                if (newValue != null)
                    _selectedItems.Add(newValue);
                EndSelection();
            }
            SelectedItemChanged?.Invoke(this, new SelectedItemChangedEventArgs(oldValue, newValue));
        }

        #endregion
    }
}
