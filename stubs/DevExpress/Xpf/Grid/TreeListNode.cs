// Stand-in for DevExpress.Xpf.Grid.TreeListNode (outside library not served by any registry):
// one row of a tree list: its data object, its parent and children, and whether it is expanded.
using System.Collections.Generic;
using System.Linq;

namespace DevExpress.Xpf.Grid
{
    public class TreeListNode
    {
        private bool _isExpanded;

        public TreeListNode(object content)
        {
            Content = content;
            Nodes = new List<TreeListNode>();
        }

        public object Content { get; }

        public TreeListNode ParentNode { get; internal set; }

        public List<TreeListNode> Nodes { get; }

        public int RowHandle { get; internal set; }

        public bool HasChildren
        {
            get { return Nodes.Any(); }
        }

        /// <summary>Expanding or collapsing a node shows or hides its children.</summary>
        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                if (_isExpanded == value)
                    return;
                _isExpanded = value;
                Owner?.UpdateVisibleRows();
            }
        }

        internal bool IsExpandedCore
        {
            set { _isExpanded = value; }
        }

        /// <summary>Whether the node's row is shown now.</summary>
        internal bool IsVisibleRow { get; set; }

        /// <summary>The grid or tree list the node belongs to.</summary>
        internal DataControlBase Owner { get; set; }

        /// <summary>How deep the node sits: 0 for a top-level node.</summary>
        internal int Level
        {
            get { return ParentNode == null ? 0 : ParentNode.Level + 1; }
        }
    }
}
