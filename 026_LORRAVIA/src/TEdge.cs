using System;

/* class TEdgeEnd represents one end of a TEdge
 * This information includes
 *     V the Index of the point in the point array
 *     T a pointer to the Triangle that is associated with this TEdge
 *     Previous the Previous Edge of Triangle in the triangular mesh
 *     Next the next Pointer of Triangle in the triangular mesh
 */
namespace LORRAVIA
{
    /// <summary>
    /// One end of a TEdge: the point index, the triangle on that side, and the edges linked before
    /// and after it.
    /// </summary>
    public class TEdgeEnd
    {
        public int V { get; set; }
        public Triangle T { get; set; }
        public TEdge Previous { get; set; }
        public TEdge Next { get; set; }

        public TEdgeEnd(int V_, Triangle T_, TEdge prev, TEdge nxt)
        {
            V = V_;
            T = T_;
            Previous = prev;
            Next = nxt;
        }

        public TEdgeEnd(int V_)
        {
            V = V_;
            Previous = null;
            Next = null;
            T = null;
        }
    }

    /* class TEdge based on TAble of code, pp 73-78, in
     * TRIANGLE:Engineering a 2d QUality Mesh Generator and Delaunay Triangulator
     * JR Shewchuk
     * is defined as an structure of two ends an ignores all intermediate space
     * the i-th point is described by the index of the table of points
     * ends bear label t and are described as
     * Tail
     * Head
     */
    public class TEdge
    {
        /// <summary>
        /// Exchanges two values in place; used to put the two indices in a fixed order before
        /// comparing.
        /// </summary>
        public static void Swap<T>(ref T lhs, ref T rhs)
        {
            T temp;      // temp used for swapping
            temp = lhs;
            lhs = rhs;
            rhs = temp;
        }

        /// <summary>
        /// P starts at -1 until the edge is assigned a point.
        /// </summary>
        public TEdge(int TailP, int HeadP)
        {
            P = -1;
            Head = new TEdgeEnd(HeadP);
            Tail = new TEdgeEnd(TailP);
        }

        public TEdgeEnd Head { get; set; }
        public TEdgeEnd Tail { get; set; }
        public int P { get; set; }
        public bool is_visited { get; set; }

        /// <summary>
        /// Two edges are equal when they join the same two point indices in either direction, so
        /// edge (3,7) equals edge (7,3).
        /// </summary>
        public static bool operator ==(TEdge e1, TEdge e2)
        {
            if (Object.ReferenceEquals(e1, e2)) { return true; }
            if (((object)e1 == null) || ((object)e2 == null)) { return false; }
            int head1 = e1.Head.V;
            int tail1 = e1.Tail.V;
            if (head1 > tail1) { Swap(ref head1, ref tail1); } // order should not be relevant
            int head2 = e2.Head.V;
            int tail2 = e2.Tail.V;
            if (head2 > tail2) { Swap(ref head2, ref tail2); }  // order should not be relevant
            return (head1 == head2) && (tail1 == tail2);
        }

        public static bool operator !=(TEdge e1, TEdge e2) { return !(e1 == e2); }

        public override bool Equals(object obj)
        {
            bool ret_val = false;
            if ((obj == null) || !this.GetType().Equals(obj.GetType()))
            {
                ret_val = false; // if event type is not the same, we are not equal
            }
            else
            {
                ret_val = (this == (TEdge)obj); // otherwise we compare the items in the vectors
            }
            return ret_val;
        }

        public bool Equals(TEdge other) { return this == other; }

        /// <summary>
        /// The hash uses the two vertex indices regardless of their order, so two edges that compare
        /// equal hash the same.
        /// </summary>
        public override int GetHashCode() { return (Math.Min(Head.V, Tail.V) * 31 + Math.Max(Head.V, Tail.V)); }
    }

    /// <summary>
    /// A pair of node indices; both default to 0.
    /// </summary>
    public struct BADEDGE
    {
        public BADEDGE(int _n1 = 0, int _n2 = 0)
        {
            n1 = _n1;
            n2 = _n2;
        }

        public int n1 { get; set; }
        public int n2 { get; set; }
    }
}
