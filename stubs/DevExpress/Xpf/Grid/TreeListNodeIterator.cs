// Stand-in for DevExpress.Xpf.Grid.TreeListNodeIterator (outside library not served by any
// registry): walks nodes and all their descendants depth first; with visibleOnly it does not
// go into collapsed nodes.
using System.Collections;
using System.Collections.Generic;

namespace DevExpress.Xpf.Grid
{
    /// <summary>
    /// Here the iterator can start only from a sequence of nodes with a visibleOnly flag, while
    /// DevExpress also lets it start from a single node.
    /// </summary>
    public class TreeListNodeIterator : IEnumerator<TreeListNode>
    {
        private readonly IEnumerable<TreeListNode> _roots;
        private readonly bool _visibleOnly;
        private Stack<TreeListNode> _pending;

        public TreeListNodeIterator(IEnumerable<TreeListNode> nodes, bool visibleOnly)
        {
            _roots = nodes;
            _visibleOnly = visibleOnly;
            Reset();
        }

        public TreeListNode Current { get; private set; }

        object IEnumerator.Current
        {
            get { return Current; }
        }

        public bool MoveNext()
        {
            if (_pending.Count == 0)
            {
                Current = null;
                return false;
            }
            Current = _pending.Pop();
            if (!_visibleOnly || Current.IsExpanded)
                PushAll(Current.Nodes);
            return true;
        }

        public void Reset()
        {
            _pending = new Stack<TreeListNode>();
            PushAll(_roots);
            Current = null;
        }

        public void Dispose()
        {
        }

        private void PushAll(IEnumerable<TreeListNode> nodes)
        {
            var list = new List<TreeListNode>(nodes);
            for (int i = list.Count - 1; i >= 0; i--)
                _pending.Push(list[i]);
        }
    }
}
