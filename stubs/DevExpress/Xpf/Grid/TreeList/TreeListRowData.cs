// Stand-in for DevExpress.Xpf.Grid.TreeList.TreeListRowData (outside library not served by any
// registry): a row of a tree list with its node.
namespace DevExpress.Xpf.Grid.TreeList
{
    public class TreeListRowData : RowData
    {
        internal TreeListRowData(DataViewBase view, object row, TreeListNode node)
            : base(view, row)
        {
            Node = node;
        }

        public TreeListNode Node { get; }

        /// <summary>How deep the row's node sits: 0 for a top-level node.</summary>
        public int RowLevel
        {
            get { return Node?.Level ?? 0; }
        }
    }
}
