// Stand-in for DevExpress.Xpf.Grid.TreeList.TreeListNodeFilterEventArgs (outside library not served
// by any registry): a node of a tree list; a handler may hide it (Visible) and set Handled.
using System;

namespace DevExpress.Xpf.Grid.TreeList
{
    public class TreeListNodeFilterEventArgs : EventArgs
    {
        public TreeListNodeFilterEventArgs(TreeListNode node, bool visible)
        {
            Node = node;
            Visible = visible;
        }

        public TreeListNode Node { get; }

        public bool Visible { get; set; }

        public bool Handled { get; set; }
    }
}
