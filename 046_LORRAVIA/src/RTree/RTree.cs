using System;
using System.Collections.Generic;
using System.Linq;
using Dallatix.RTree.RStarTree;

namespace Dallatix.RTree
{
    /// <summary>
    /// Spatial index of items by axis-aligned box (an R-tree with R*-tree splits). The same item
    /// may be added more than once, under the same or other boxes. Queries return candidates by
    /// box only, so callers still test the exact geometry.
    /// </summary>
    public class RTree<T>
    {
        private const int MAX_ENTRIES = 10;
        private const int MIN_ENTRIES = 4;

        private Node<T> _root = new Node<T>(0);
        private readonly Dictionary<T, int> _itemCounts = new Dictionary<T, int>();
        private int _nullItems;

        /// <summary>
        /// Number of entries in the tree.
        /// </summary>
        public int Count { get; private set; }

        /// <summary>
        /// Adds the item under a copy of the box, so later changes to r do not move the entry.
        /// </summary>
        public void Add(Rectangle r, T item)
        {
            insert(new Node<T>.Entry(r.copy(), item), 0);
            Count++;
            if (item == null)
                _nullItems++;
            else
                _itemCounts[item] = _itemCounts.TryGetValue(item, out int n) ? n + 1 : 1;
        }

        /// <summary>
        /// Removes one entry of the item whose box meets r; false when there is none.
        /// </summary>
        public bool Delete(Rectangle r, T item)
        {
            var comparer = EqualityComparer<T>.Default;
            Node<T> leaf = null;
            Node<T>.Entry found = null;
            visit(r.intersects, (node, e) =>
            {
                if (comparer.Equals(e.Item, item))
                {
                    leaf = node;
                    found = e;
                    return false;
                }
                return true;
            });
            if (found == null)
                return false;

            leaf.Entries.Remove(found);
            condense(leaf);
            Count--;
            if (item == null)
                _nullItems--;
            else if (--_itemCounts[item] == 0)
                _itemCounts.Remove(item);
            return true;
        }

        public bool hasItem(T item)
        {
            return item == null ? _nullItems > 0 : _itemCounts.ContainsKey(item);
        }

        /// <summary>
        /// Items whose boxes meet r, touching included.
        /// </summary>
        public List<T> Intersects(Rectangle r)
        {
            var result = new List<T>();
            visit(r.intersects, (node, e) => { result.Add(e.Item); return true; });
            return result;
        }

        /// <summary>
        /// Items whose boxes the plane passes through, touching included.
        /// </summary>
        public List<T> Intersects(RTreePlane plane)
        {
            var result = new List<T>();
            visit(plane.intersects, (node, e) => { result.Add(e.Item); return true; });
            return result;
        }

        /// <summary>
        /// Items whose boxes lie wholly inside r.
        /// </summary>
        public List<T> Contains(Rectangle r)
        {
            var result = new List<T>();
            visit(r.intersects, (node, e) =>
            {
                if (r.contains(e.Rect))
                    result.Add(e.Item);
                return true;
            });
            return result;
        }

        /// <summary>
        /// Items whose boxes come within furthestDistance of p, nearest first.
        /// </summary>
        public List<T> Nearest(Point p, double furthestDistance)
        {
            var found = new List<(double dist, T item)>();
            visit(rect => rect.distance(p) <= furthestDistance, (node, e) => { found.Add((e.Rect.distance(p), e.Item)); return true; });
            return found.OrderBy(f => f.dist).Select(f => f.item).ToList();
        }

        /// <summary>
        /// Offers every item whose box meets r to the filter and returns how many it accepted.
        /// </summary>
        public int Search(Rectangle r, Func<T, bool> filter)
        {
            int accepted = 0;
            visit(r.intersects, (node, e) =>
            {
                if (filter(e.Item))
                    accepted++;
                return true;
            });
            return accepted;
        }

        /// <summary>
        /// Box of all entries; null for an empty tree.
        /// </summary>
        public Rectangle getBounds()
        {
            return _root.Bounds?.copy();
        }

        /// <summary>
        /// Calls the action for each leaf entry whose box, and whose nodes' boxes, pass the test,
        /// until it returns false.
        /// </summary>
        private void visit(Func<Rectangle, bool> meets, Func<Node<T>, Node<T>.Entry, bool> action)
        {
            var stack = new Stack<Node<T>>();
            if (_root.Bounds != null && meets(_root.Bounds))
                stack.Push(_root);
            while (stack.Count > 0)
            {
                Node<T> node = stack.Pop();
                foreach (var e in node.Entries)
                {
                    if (!meets(e.Rect))
                        continue;
                    if (!node.IsLeaf)
                        stack.Push(e.Child);
                    else if (!action(node, e))
                        return;
                }
            }
        }

        /// <summary>
        /// Puts the entry into a node of the given level (0 for items), choosing at each level the
        /// child whose box grows least, then the smaller one; overfull nodes are split upwards.
        /// </summary>
        private void insert(Node<T>.Entry entry, int level)
        {
            Node<T> node = _root;
            while (node.Level > level)
            {
                Node<T>.Entry best = null;
                double bestGrowth = double.MaxValue, bestArea = double.MaxValue;
                foreach (var e in node.Entries)
                {
                    double growth = e.Rect.enlargement(entry.Rect);
                    double area = e.Rect.area();
                    if (growth < bestGrowth || (growth == bestGrowth && area < bestArea))
                    {
                        best = e;
                        bestGrowth = growth;
                        bestArea = area;
                    }
                }
                node = best.Child;
            }

            node.AddEntry(entry);
            while (node != null)
            {
                Node<T> sibling = node.Entries.Count > MAX_ENTRIES ? node.Split(MIN_ENTRIES) : null;
                Node<T> parent = node.Parent;
                if (sibling != null)
                {
                    if (parent == null)
                    {
                        _root = new Node<T>(node.Level + 1);
                        _root.AddEntry(new Node<T>.Entry(node));
                        _root.AddEntry(new Node<T>.Entry(sibling));
                        return;
                    }
                    parent.AddEntry(new Node<T>.Entry(sibling));
                }
                parent?.RecomputeBounds();
                node = parent;
            }
        }

        /// <summary>
        /// After a removal from the leaf: nodes left with too few entries are taken out and their
        /// entries put back at their own level; bounds shrink along the path, and a root with a
        /// single child gives way to that child.
        /// </summary>
        private void condense(Node<T> leaf)
        {
            var orphans = new List<Node<T>.Entry>();
            Node<T> node = leaf;
            while (node.Parent != null)
            {
                Node<T> parent = node.Parent;
                if (node.Entries.Count < MIN_ENTRIES)
                {
                    parent.Entries.RemoveAll(e => e.Child == node);
                    orphans.AddRange(node.Entries);
                }
                else
                {
                    node.RecomputeBounds();
                }
                node = parent;
            }
            _root.RecomputeBounds();

            foreach (var e in orphans)
            {
                insert(e, e.Child == null ? 0 : e.Child.Level + 1);
            }

            while (!_root.IsLeaf && _root.Entries.Count == 1)
            {
                _root = _root.Entries[0].Child;
                _root.Parent = null;
            }
            if (!_root.IsLeaf && _root.Entries.Count == 0)
            {
                _root = new Node<T>(0);
            }
        }
    }
}
