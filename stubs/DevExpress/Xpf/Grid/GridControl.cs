// Stand-in for DevExpress.Xpf.Grid.GridControl (outside library not served by any registry):
// a grid of rows from ItemsSource and columns bound to the rows' fields, shown by its View.
// Rows are never grouped here, so the group calls have no groups to act on.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;

namespace DevExpress.Xpf.Grid
{
    public class GridControl : DataControlBase
    {
        public static readonly DependencyProperty ViewProperty = DependencyProperty.Register(
            nameof(View), typeof(DataViewBase), typeof(GridControl),
            new PropertyMetadata(null, (d, e) => ((GridControl)d).OnViewChanged((DataViewBase)e.OldValue, (DataViewBase)e.NewValue)));

        public GridControl()
        {
            Columns = new GridColumnCollection();
            Columns.CollectionChanged += (s, e) => OnColumnsChanged(e);
            View = new TableView();
        }

        public GridColumnCollection Columns { get; }

        public DataViewBase View
        {
            get { return (DataViewBase)GetValue(ViewProperty); }
            set { SetValue(ViewProperty, value); }
        }

        public override DataViewBase ViewCore
        {
            get { return View; }
        }

        internal override IEnumerable<ColumnBase> ColumnsCore
        {
            get { return Columns; }
        }

        /// <summary>The rows shown, in their order on screen.</summary>
        public IEnumerable VisibleItems
        {
            get { return VisibleRows.ToList(); }
        }

        public event CustomColumnDisplayTextEventHandler CustomColumnDisplayText;

        public event RowEventHandler GroupRowCollapsed;

        public event RowAllowEventHandler GroupRowCollapsing;

        public event RowEventHandler GroupRowExpanded;

        public event RowAllowEventHandler GroupRowExpanding;

        public event GridSelectionChangedEventHandler SelectionChanged;

        public void CollapseAllGroups()
        {
        }

        public void ExpandAllGroups()
        {
        }

        protected override void RaiseSelectionChanged()
        {
            SelectionChanged?.Invoke(this, new GridSelectionChangedEventArgs(View));
        }

        /// <summary>The text shown for a cell; CustomColumnDisplayText handlers may change it.</summary>
        internal string GetDisplayText(ColumnBase column, object row, object value)
        {
            var text = System.Convert.ToString(value, CultureInfo.CurrentCulture);
            var handler = CustomColumnDisplayText;
            if (handler == null)
                return text;
            var args = new CustomColumnDisplayTextEventArgs(column, FindRow(row), value, text);
            handler(this, args);
            return args.DisplayText;
        }

        private void OnViewChanged(DataViewBase oldView, DataViewBase newView)
        {
            oldView?.Attach(null);
            newView?.Attach(this);
            RefreshData();
        }
    }
}
