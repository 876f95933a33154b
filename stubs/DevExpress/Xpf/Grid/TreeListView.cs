// Stand-in for DevExpress.Xpf.Grid.TreeListView (outside library not served by any registry):
// shows the rows as a tree of nodes. The children of a row come from ChildNodesSelector or the
// property ChildNodesPath, from the HierarchicalDataTemplate of the row's type
// (TreeDerivationMode HierarchicalDataTemplate), or from KeyFieldName/ParentFieldName.
using System.Collections;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using DevExpress.StandIn;
using DevExpress.Xpf.Grid.TreeList;

namespace DevExpress.Xpf.Grid
{
    /// <summary>
    /// Each read of Nodes here builds a new read-only snapshot of the top-level nodes, so nodes
    /// cannot be added through it, unlike DevExpress, whose Nodes collection takes added nodes in
    /// unbound mode.
    /// </summary>
    public class TreeListView : DataViewBase
    {
        public TreeListView()
        {
            FormatConditions = new ObservableCollection<FormatCondition>();
        }

        public ObservableCollection<FormatCondition> FormatConditions { get; }

        public bool AutoWidth { get; set; }

        // The settings below say how the rows' nodes are found: setting one builds the rows again
        // (XAML sets them once the view is already the control's), keeping the selection.
        private string _childNodesPath;
        private IChildNodesSelector _childNodesSelector;
        private string _keyFieldName;
        private string _parentFieldName;
        private TreeDerivationMode _treeDerivationMode;

        public string ChildNodesPath
        {
            get { return _childNodesPath; }
            set { _childNodesPath = value; DataControl?.RefreshData(); }
        }

        public IChildNodesSelector ChildNodesSelector
        {
            get { return _childNodesSelector; }
            set { _childNodesSelector = value; DataControl?.RefreshData(); }
        }

        public string KeyFieldName
        {
            get { return _keyFieldName; }
            set { _keyFieldName = value; DataControl?.RefreshData(); }
        }

        public string ParentFieldName
        {
            get { return _parentFieldName; }
            set { _parentFieldName = value; DataControl?.RefreshData(); }
        }

        public TreeDerivationMode TreeDerivationMode
        {
            get { return _treeDerivationMode; }
            set { _treeDerivationMode = value; DataControl?.RefreshData(); }
        }

        public KeyboardRowNavigationStyle KeyboardRowNavigationStyle { get; set; }

        public MultiSelectMode MultiSelectMode { get; set; }

        public MultiSelectMode SelectionMode { get; set; }

        public HorizontalAlignment SearchPanelHorizontalAlignment { get; set; }

        public bool ShowAutoFilterRow { get; set; }

        /// <summary>The top-level nodes.</summary>
        public ReadOnlyCollection<TreeListNode> Nodes
        {
            get { return new ReadOnlyCollection<TreeListNode>(DataControl?.RootNodes.ToList() ?? new System.Collections.Generic.List<TreeListNode>()); }
        }

        public event TreeListNodeFilterEventHandler CustomNodeFilter;

        public TreeListNode GetNodeByContent(object content)
        {
            return DataControl?.GetNodeByContent(content);
        }

        public void ExpandNode(int rowHandle)
        {
            ChangeNodeExpanded(rowHandle, true);
        }

        public void ChangeNodeExpanded(int rowHandle, bool isExpanded)
        {
            var node = DataControl?.GetNodeByRowHandle(rowHandle);
            if (node != null)
                node.IsExpanded = isExpanded;
        }

        /// <summary>Expands the nodes down to the level (0: the top-level nodes) and collapses the rest.</summary>
        public void ExpandToLevel(int level)
        {
            SetExpanded(node => node.Level <= level);
        }

        public void ExpandAllNodes()
        {
            SetExpanded(node => true);
        }

        public void CollapseAllNodes()
        {
            SetExpanded(node => false);
        }

        public TreeListViewHitInfo CalcHitInfo(DependencyObject element)
        {
            int rowHandle;
            ColumnBase column;
            bool inRow, onHeader;
            HitTest(element, out rowHandle, out column, out inRow, out onHeader);
            return new TreeListViewHitInfo(rowHandle, column, inRow);
        }

        private void SetExpanded(System.Func<TreeListNode, bool> expanded)
        {
            if (DataControl == null)
                return;
            foreach (var node in DataControl.AllNodes)
                node.IsExpandedCore = expanded(node);
            DataControl.UpdateVisibleRows();
        }

        internal override bool FilterNode(TreeListNode node, bool visible)
        {
            var handler = CustomNodeFilter;
            if (handler == null)
                return visible;
            var args = new TreeListNodeFilterEventArgs(node, visible);
            handler(this, args);
            return args.Handled ? args.Visible : visible;
        }

        /// <summary>The children of the row, or null when it has none.</summary>
        internal IEnumerable GetChildren(object item, FrameworkElement owner)
        {
            if (item == null)
                return null;
            if (ChildNodesSelector != null)
                return ChildNodesSelector.SelectChildren(item);
            if (!string.IsNullOrEmpty(ChildNodesPath))
                return RowValues.Get(item, ChildNodesPath) as IEnumerable;
            if (TreeDerivationMode == TreeDerivationMode.HierarchicalDataTemplate
                && owner.TryFindResource(new DataTemplateKey(item.GetType())) is HierarchicalDataTemplate template
                && template.ItemsSource != null)
            {
                var probe = new FrameworkElement { DataContext = item };
                BindingOperations.SetBinding(probe, TagProperty, template.ItemsSource);
                return probe.Tag as IEnumerable;
            }
            return null;
        }
    }
}
