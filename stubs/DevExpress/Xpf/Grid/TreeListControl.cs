// Stand-in for DevExpress.Xpf.Grid.TreeListControl (outside library not served by any registry):
// a tree of rows from ItemsSource, shown by its TreeListView.
using System.Collections.Generic;
using System.Windows;

namespace DevExpress.Xpf.Grid
{
    public class TreeListControl : DataControlBase
    {
        public static readonly DependencyProperty ViewProperty = DependencyProperty.Register(
            nameof(View), typeof(TreeListView), typeof(TreeListControl),
            new PropertyMetadata(null, (d, e) => ((TreeListControl)d).OnViewChanged((TreeListView)e.OldValue, (TreeListView)e.NewValue)));

        public TreeListControl()
        {
            Columns = new TreeListColumnCollection();
            Columns.CollectionChanged += (s, e) => OnColumnsChanged(e);
            View = new TreeListView();
        }

        public TreeListColumnCollection Columns { get; }

        public TreeListView View
        {
            get { return (TreeListView)GetValue(ViewProperty); }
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

        /// <summary>Columns are made only from the Columns collection here, so this only keeps the caller's choice.</summary>
        public AutoGenerateColumnsMode AutoGenerateColumns { get; set; }

        public bool EnableSmartColumnsGeneration { get; set; }

        public event TreeListSelectionChangedEventHandler SelectionChanged;

        protected override void RaiseSelectionChanged()
        {
            SelectionChanged?.Invoke(this, new TreeListSelectionChangedEventArgs(View));
        }

        private void OnViewChanged(TreeListView oldView, TreeListView newView)
        {
            oldView?.Attach(null);
            newView?.Attach(this);
            RefreshData();
        }
    }
}
