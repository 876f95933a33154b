using System.Collections.Generic;
using System.Linq;

namespace Dallatix.RTree.RStarTree
{
    /// <summary>
    /// A node of the R-tree. Leaves (level 0) hold items with their boxes; inner nodes hold child
    /// nodes, whose boxes are the children's bounds. An overfull node is split the R*-tree way.
    /// </summary>
    internal sealed class Node<T>
    {
        /// <summary>
        /// One slot of a node: an item with its box in a leaf, a child node in an inner node.
        /// </summary>
        internal sealed class Entry
        {
            private readonly Rectangle _rect;
            internal readonly Node<T> Child;
            internal readonly T Item;

            internal Entry(Rectangle rect, T item)
            {
                _rect = rect;
                Item = item;
            }

            internal Entry(Node<T> child)
            {
                Child = child;
            }

            internal Rectangle Rect => Child != null ? Child.Bounds : _rect;
        }

        internal readonly int Level;
        internal Node<T> Parent;
        internal readonly List<Entry> Entries = new List<Entry>();

        /// <summary>
        /// Box of all entries; null while the node is empty.
        /// </summary>
        internal Rectangle Bounds { get; private set; }

        internal Node(int level)
        {
            Level = level;
        }

        internal bool IsLeaf => Level == 0;

        internal void AddEntry(Entry e)
        {
            Entries.Add(e);
            if (e.Child != null)
                e.Child.Parent = this;
            if (Bounds == null)
                Bounds = e.Rect.copy();
            else
                Bounds.add(e.Rect);
        }

        internal void RecomputeBounds()
        {
            Bounds = null;
            foreach (Entry e in Entries)
            {
                if (Bounds == null)
                    Bounds = e.Rect.copy();
                else
                    Bounds.add(e.Rect);
            }
        }

        /// <summary>
        /// Splits the entries of an overfull node between this node and a new sibling, which is
        /// returned. The split axis is the one whose candidate distributions have the least total
        /// margin; along it, the distribution with the least overlap, then the least total
        /// volume, is taken. Each side keeps at least minEntries.
        /// </summary>
        internal Node<T> Split(int minEntries)
        {
            List<Entry> all = new List<Entry>(Entries);
            int count = all.Count;

            List<Entry>[] bestAxisSorts = null;
            double bestMargin = double.MaxValue;
            for (int d = 0; d < Rectangle.DIMENSIONS; d++)
            {
                int axis = d;
                var sorts = new[]
                {
                    all.OrderBy(e => e.Rect.min[axis]).ThenBy(e => e.Rect.max[axis]).ToList(),
                    all.OrderBy(e => e.Rect.max[axis]).ThenBy(e => e.Rect.min[axis]).ToList()
                };
                double margin = 0.0;
                foreach (var sorted in sorts)
                {
                    for (int k = minEntries; k <= count - minEntries; k++)
                    {
                        margin += bounds(sorted, 0, k).margin() + bounds(sorted, k, count).margin();
                    }
                }
                if (margin < bestMargin)
                {
                    bestMargin = margin;
                    bestAxisSorts = sorts;
                }
            }

            List<Entry> bestSort = null;
            int bestK = -1;
            double bestOverlap = double.MaxValue, bestArea = double.MaxValue;
            foreach (var sorted in bestAxisSorts)
            {
                for (int k = minEntries; k <= count - minEntries; k++)
                {
                    Rectangle b1 = bounds(sorted, 0, k), b2 = bounds(sorted, k, count);
                    double overlap = b1.overlap(b2);
                    double area = b1.area() + b2.area();
                    if (overlap < bestOverlap || (overlap == bestOverlap && area < bestArea))
                    {
                        bestOverlap = overlap;
                        bestArea = area;
                        bestSort = sorted;
                        bestK = k;
                    }
                }
            }

            Entries.Clear();
            Bounds = null;
            Node<T> sibling = new Node<T>(Level);
            for (int i = 0; i < count; i++)
            {
                if (i < bestK)
                    AddEntry(bestSort[i]);
                else
                    sibling.AddEntry(bestSort[i]);
            }
            return sibling;
        }

        private static Rectangle bounds(List<Entry> entries, int from, int to)
        {
            Rectangle b = entries[from].Rect.copy();
            for (int i = from + 1; i < to; i++)
                b.add(entries[i].Rect);
            return b;
        }
    }
}
