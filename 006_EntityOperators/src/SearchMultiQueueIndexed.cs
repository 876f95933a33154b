/*
 * Pairs data with index sets, hashes and compares 3D points within a tolerance, finds the point of
 * an Eyeshot entity under the mouse, and provides a queue and a stack that accept each item only
 * once. Point3DComparer hashes rounded coordinates and compares points by distance or by per-axis
 * difference. Point3DComparerByBin swaps both steps for grid cells of a given size. In Search, the
 * face lookup is built on the triangle hit search. UniqueQueue and UniqueStack remember every item
 * they have accepted in Visited, so an item that was already removed is refused until Clear.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Graphics;
using Point = System.Drawing.Point;

namespace EntityOperators
{
    public class IndexedData<DATA, INDEX>
    {
        /// <summary>
        /// Public and mutable, unlike Data, so callers can fill in or replace the index after
        /// construction.
        /// </summary>
        public INDEX Index;

        public IndexedData(DATA data, INDEX index)
        {
            Data = data;
            Index = index;
        }

        /// <summary>
        /// Only subclasses can replace the payload after construction.
        /// </summary>
        public DATA Data { get; protected set; }
    }

    public class PointToCoincidentMTidx : IndexedData<Point3D, HashSet<int>>
    {
        /// <summary>
        /// Index starts as null, so a set must be assigned before anything is added to it.
        /// </summary>
        public PointToCoincidentMTidx(Point3D pt) : base(pt, null) { }
    }

    public class MTidxToCoincidentMTidx : IndexedData<int, HashSet<int>>
    {
        public MTidxToCoincidentMTidx(int mt_index) : base(mt_index, null) { }
    }

    /// <summary>
    /// Equality and hashing for Point3D keys, for use in hash-based collections such as HashSet or
    /// Dictionary.
    /// </summary>
    public class Point3DComparer : IEqualityComparer<Point3D>
    {
        public readonly int Decimals;
        public readonly Double Tol;

        public Point3DComparer(int decimals = 12, ComparisonMethod comp = ComparisonMethod.ByDistance)
        {
            Decimals = decimals;
            // The tolerance is ten to the minus decimals: the default 12 gives 1e-12, and 3 gives
            // 0.001.
            Tol = Math.Pow(10, -1 * decimals);
            setComparisonDelegate(comp);
        }

        public enum ComparisonMethod { ByDistance, ByBound, ByDelta }
        delegate Boolean comparison(Point3D a, Point3D b);
        private comparison _comp = null;

        /// <summary>
        /// Goes through the virtual areEqual, so a subclass can replace the test without touching
        /// the delegate.
        /// </summary>
        public Boolean Equals(Point3D a, Point3D b)
        { return areEqual(a, b); }

        protected virtual Boolean areEqual(Point3D a, Point3D b)
        { return _comp(a, b); }

        public int GetHashCode(Point3D obj)
        {
            // A null point gets a fixed hash; the comparison delegates return false whenever
            // either side is null, so even two nulls are unequal.
            if (obj == null)
                return Int32.MinValue;
            return hashFunction(obj.X, obj.Y, obj.Z);
        }

        /// <summary>
        /// Rounds each coordinate to Decimals places before hashing, so points that round to the
        /// same values land in the same bucket. For example, with 3 decimals, 1.0004 and 1.0001
        /// both round to 1.0.
        /// </summary>
        protected virtual int hashFunction(double x, double y, double z)
        {
            var dx = Math.Round(x, Decimals);
            var dy = Math.Round(y, Decimals);
            var dz = Math.Round(z, Decimals);
            var tuple = new ValueTuple<double, double, double>(dx, dy, dz);
            return tuple.GetHashCode();
        }

        protected void setComparisonDelegate(ComparisonMethod method)
        {
            // ByBound has no case of its own, so it falls to the default distance test, the same
            // as ByDistance.
            switch (method)
            {
                case ComparisonMethod.ByDelta:
                    _comp = compare_delta;
                    break;
                default:
                    _comp = compare_distance;
                    break;
            }
        }

        private Boolean compare_distance(Point3D a, Point3D b)
        {
            if (a == null || b == null)
                return false;
            var dist = Math.Abs(a.DistanceTo(b));
            // Strict comparison: a distance exactly equal to Tol counts as unequal.
            return (dist < Tol);
        }

        private Boolean compare_delta(Point3D a, Point3D b)
        {
            if (a == null || b == null)
                return false;
            // This tests each axis on its own, so it accepts points up to about 1.73 times Tol
            // apart along a diagonal, where the distance test would not.
            return ((Math.Abs(a.X - b.X) < Tol)
                    && (Math.Abs(a.Y - b.Y) < Tol)
                    && (Math.Abs(a.Z - b.Z) < Tol)
                );
        }
    }

    /// <summary>
    /// Treats points as equal when they lie within the bin size on every axis. They are hashed by
    /// the grid cell that holds them.
    /// </summary>
    public class Point3DComparerByBin : Point3DComparer
    {
        protected Double _xBinSize;
        protected Double _yBinSize;
        protected Double _zBinSize;
        /// <summary>
        /// Only the hash and equality overrides use the bin sizes. The base still sets a delegate
        /// from comp, but the override of areEqual bypasses it.
        /// </summary>
        public Point3DComparerByBin(Double xbin_size, Double ybin_size, Double zbin_size, ComparisonMethod comp = ComparisonMethod.ByDelta) : base(12, comp)
        {
            _xBinSize = xbin_size;
            _yBinSize = ybin_size;
            _zBinSize = zbin_size;
        }
        protected override int hashFunction(double x, double y, double z)
        {
            // The int cast truncates toward zero. With a bin size of 1.0, x = 2.7 gives cell 2,
            // while both 0.5 and -0.5 give cell 0, so the cell at zero spans two bin widths.
            int bx = (int)(x / _xBinSize);
            int by = (int)(y / _yBinSize);
            int bz = (int)(z / _zBinSize);
            var tuple = new ValueTuple<int, int, int>(bx, by, bz);
            return tuple.GetHashCode();
        }

        protected override bool areEqual(Point3D a, Point3D b)
        { return compare_bound(a, b); }

        private Boolean compare_bound(Point3D a, Point3D b)
        {
            if (a == null || b == null)
                return false;
            return ((Math.Abs(a.X - b.X) < _xBinSize)
                    && (Math.Abs(a.Y - b.Y) < _yBinSize)
                    && (Math.Abs(a.Z - b.Z) < _zBinSize)
                );
        }
    }

    /// <summary>
    /// a class to subclassing other Searches
    /// </summary>
    public class Search
    {
        /// <summary>
        /// Returns true when a non-degenerate triangle of the face lies under the mouse. nearest
        /// then holds the face or portion index (0 for a Mesh), the triangle index, and the hit
        /// point of the triangle closest to the active camera's near plane.
        /// </summary>
        public static Boolean FindClosestTriangleByScreenToWorldDistance(Model v, Entity input, Point pt, out Tuple<Int32, Int32, Point3D> nearest)
        {
            nearest = null;
            Boolean result = false;
            // The entity must be an IFace and must belong to this model's entity list; otherwise
            // the result is false and nearest is null.
            if (v != null && input != null && input is IFace && v.Entities.Contains(input))
            {
                var triangles = v.FindClosestTriangle(input as IFace, pt);
                if (triangles != null && triangles.Count() > 0)
                {
                    Double minDist = Double.MaxValue;
                    foreach (var triangle in triangles)
                    {
                        Point3D v1 = null, v2 = null, v3 = null;
                        Int32 fi = -1;
                        if (input is Solid)
                        {
                            var s = input as Solid;
                            // For a Solid, FaceIndex selects the portion mesh, and TriangleIndex
                            // is taken within that portion.
                            var mesh = (devDept.Eyeshot.Entities.Mesh)s.Portions[triangle.FaceIndex];
                            var it = mesh.Triangles[triangle.TriangleIndex];
                            v1 = s.Portions[triangle.FaceIndex].Vertices[it.V1];
                            v2 = s.Portions[triangle.FaceIndex].Vertices[it.V2];
                            v3 = s.Portions[triangle.FaceIndex].Vertices[it.V3];
                            fi = triangle.FaceIndex;
                        }
                        else if (input is devDept.Eyeshot.Entities.Mesh)
                        {
                            var s = input as devDept.Eyeshot.Entities.Mesh as Entity;
                            var it = (input as devDept.Eyeshot.Entities.Mesh).Triangles[triangle.TriangleIndex];
                            v1 = s.Vertices[it.V1];
                            v2 = s.Vertices[it.V2];
                            v3 = s.Vertices[it.V3];
                            fi = 0;
                        }
                        Double area = 0.0;
                        if (v1 != null && v2 != null && v3 != null)
                        {
                            area = Utility.TriangleArea(v1, v2, v3);
                        }
                        // Skips sliver triangles. It also skips hits on entities that are neither
                        // Solid nor Mesh, because their vertices stay null and the area stays 0.
                        if (area < 1e-6)
                            continue;

                        // Ranks hits by their distance from the near plane, so the first surface
                        // the camera sees wins over surfaces behind it.
                        var dist = Math.Abs(v.Viewports[v.ActiveViewportIndex].Camera.NearPlane.DistanceTo(triangle.IntersectionPoint));
                        if (dist < minDist)
                        {
                            minDist = dist;
                            nearest = new Tuple<Int32, Int32, Point3D>(fi, triangle.TriangleIndex, triangle.IntersectionPoint);
                            result = true;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// The point of the path whose projection in the active viewport is closest to the mouse:
        /// on each segment the closest point of its projection, taken back along the segment. A
        /// point of NaN coordinates (see IsInvalid) when there is no viewport layout or segment.
        /// </summary>
        public static Point3D FindClosestPointOnLinearPathUnderMouse(Model v, Point pt, LinearPath lp)
        {
            Point3D[] vertices = lp?.Vertices;
            if (v == null || vertices == null || vertices.Length < 2)
                return new Point3D(Double.NaN, Double.NaN, Double.NaN);

            // Segments are projected with the active viewport only.
            Viewport viewport = v.Viewports[v.ActiveViewportIndex];
            // Screen Y of WorldToScreen is measured from the bottom, mouse Y from the top.
            Double mouseX = pt.X;
            Double mouseY = v.Size.Height - pt.Y;
            Point3D closest = null;
            Double minDist = Double.MaxValue;
            for (Int32 i = 0; i + 1 < vertices.Length; i++)
            {
                Point3D a = viewport.WorldToScreen(vertices[i]);
                Point3D b = viewport.WorldToScreen(vertices[i + 1]);
                Double dx = b.X - a.X, dy = b.Y - a.Y;
                Double len2 = dx * dx + dy * dy;
                // t is the parameter of the mouse's foot on the projected segment, clamped to
                // [0,1]. For example, a=(0,0), b=(10,0) and mouse (4,3) give t=40/100=0.4 and a
                // squared distance of 9. A segment that projects to a single point uses t=0.
                Double t = len2 > 0 ? ((mouseX - a.X) * dx + (mouseY - a.Y) * dy) / len2 : 0;
                t = Math.Max(0, Math.Min(1, t));
                Double ex = a.X + t * dx - mouseX, ey = a.Y + t * dy - mouseY;
                // Squared screen distances are enough to rank segments, so no square root is
                // taken.
                Double dist = ex * ex + ey * ey;
                if (dist < minDist)
                {
                    minDist = dist;
                    Point3D p0 = vertices[i], p1 = vertices[i + 1];
                    // The screen parameter t is applied to the world endpoints to get the 3D
                    // point.
                    closest = new Point3D(p0.X + t * (p1.X - p0.X), p0.Y + t * (p1.Y - p0.Y), p0.Z + t * (p1.Z - p0.Z));
                }
            }
            return closest;
        }

        /// <summary>
        /// The position of the point entity (a copy), the only point it has.
        /// </summary>
        public static Point3D FindClosestPointOnPointUnderMouse(Model v, Point pt, devDept.Eyeshot.Entities.Point point)
        {
            Point3D position = point?.Position;
            // A null point entity, or one with a null position, yields the NaN point, the same as
            // the other lookups.
            return position == null ? new Point3D(Double.NaN, Double.NaN, Double.NaN) : new Point3D(position.X, position.Y, position.Z);
        }

        /// <summary>
        /// The hit point of the face's triangle under the mouse that lies closest to the camera
        /// (see FindClosestTriangleByScreenToWorldDistance); a point of NaN coordinates when no
        /// triangle of the face is under the mouse.
        /// </summary>
        public static Point3D FindClosestPointOnFaceUnderMouse(Model v, Point pt, Entity face)
        {
            // When the call returns true, nearest is never null, so Item3 can be read directly.
            if (FindClosestTriangleByScreenToWorldDistance(v, face, pt, out Tuple<Int32, Int32, Point3D> nearest))
                return nearest.Item3;
            return new Point3D(Double.NaN, Double.NaN, Double.NaN);
        }
    }//Search

    /// <summary>
    /// A FIFO queue that accepts an item only once. Membership is judged by the default equality of
    /// T.
    /// </summary>
    public class UniqueQueue<T>
    {
        readonly Queue<T> _queue;

        /// <summary>
        /// Holds every item ever accepted, including those already dequeued. Callers can read it as
        /// the set of seen items.
        /// </summary>
        public HashSet<T> Visited { get; }

        public UniqueQueue()
        {
            _queue = new Queue<T>();
            Visited = new HashSet<T>();
        }

        public UniqueQueue(T first) : this()
        {
            Enqueue(first);
        }

        public UniqueQueue(IEnumerable<T> ts) : this()
        {
            if (ts != null)
                foreach (var t in ts)
                    Enqueue(t);
        }

        /// <summary>
        /// Returns false for an item already in Visited, even after that item has left the queue.
        /// </summary>
        public virtual Boolean Enqueue(T item)
        {
            var didAdd = Visited.Add(item);
            if (didAdd)
                _queue.Enqueue(item);
            return didAdd;
        }

        public int Count => _queue.Count;

        /// <summary>
        /// On an empty queue this returns default(T) instead of throwing. That value cannot be told
        /// apart from a stored default, so check Count first.
        /// </summary>
        public virtual T Dequeue()
        {
            if (_queue.Count > 0)
                return _queue.Dequeue();
            else
                return default(T);
        }

        /// <summary>
        /// Clears both the pending items and the history, so earlier items can be enqueued again.
        /// </summary>
        public virtual void Clear()
        {
            _queue.Clear();
            Visited.Clear();
        }
    }//UniqueQueue

    /// <summary>
    /// A LIFO counterpart of UniqueQueue with the same single-acceptance rule based on Visited.
    /// </summary>
    public class UniqueStack<T>
    {
        readonly Stack<T> _stack;

        public HashSet<T> Visited { get; }

        public UniqueStack()
        {
            _stack = new Stack<T>();
            Visited = new HashSet<T>();
        }

        public UniqueStack(T first) : this()
        {
            Push(first);
        }

        public UniqueStack(IEnumerable<T> ts) : this()
        {
            if (ts != null)
                foreach (var t in ts)
                    Push(t);
        }

        /// <summary>
        /// Refuses any item pushed before, whether or not it has been popped since.
        /// </summary>
        public virtual Boolean Push(T item)
        {
            var didAdd = Visited.Add(item);
            if (didAdd)
                _stack.Push(item);
            return didAdd;
        }

        public int Count => _stack.Count;

        /// <summary>
        /// Returns default(T) when empty, so callers should test Count first.
        /// </summary>
        public virtual T Pop()
        {
            if (_stack.Count > 0)
                return _stack.Pop();
            else
                return default(T);
        }

        /// <summary>
        /// Resets the history along with the stack.
        /// </summary>
        public virtual void Clear()
        {
            _stack.Clear();
            Visited.Clear();
        }
    }//UniqueStack
}//EntityOperators
