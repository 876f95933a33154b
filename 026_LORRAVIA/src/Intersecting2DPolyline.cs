using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using RFCJson;

namespace LORRAVIA
{
    /// <summary>
    /// Class representing a PolyLine 2D which is also capable of storing intersected points.
    /// </summary>
    public class Intersecting2DPolyline : Polyline2D
    {
        #region members

        [RFCJson.Serializable]
        private List<LORRAVIA2DPoint> _baseGeometry;

        [RFCJson.Serializable]
        private Dictionary<int, List<Tuple<double, LORRAVIA2DPoint>>> _intersectedPoints = new Dictionary<int, List<Tuple<double, LORRAVIA2DPoint>>>();

        /// <summary>
        /// Event indicating to remap intersection points to polyline on which this is drawn.
        /// </summary>
        public IntersectionRemapEventHandler IntersectionRemap;

        /// <summary>
        /// Gets the Polyline points including intersected points.
        /// </summary>
        public override List<LORRAVIA2DPoint> Points
        {
            get
            {
                // Each base vertex is followed by the intersections keyed by its index, which
                // gives the drawing order along that segment.
                List<LORRAVIA2DPoint> points = new List<LORRAVIA2DPoint>();
                for (int i = 0; i < _baseGeometry.Count; ++i)
                {
                    points.Add(_baseGeometry[i]);
                    if (_intersectedPoints.TryGetValue(i, out var intersections))
                    {
                        foreach (var pair in intersections)
                        {
                            points.Add(pair.Item2);
                        }
                    }
                }
                return formatPoints(points);
            }
        }

        /// <summary>
        /// Gets the Polyline points including intersected points.
        /// These are the points used for drawing.
        /// </summary>
        public override List<LORRAVIA2DPoint> PointsForDrawing
        {
            get
            {
                List<LORRAVIA2DPoint> points = new List<LORRAVIA2DPoint>();
                for (int i = 0; i < _baseGeometry.Count; ++i)
                {
                    points.Add(_baseGeometry[i]);
                    if (_intersectedPoints.TryGetValue(i, out var intersections))
                    {
                        foreach (var pair in intersections)
                        {
                            points.Add(pair.Item2);
                        }
                    }
                }
                return points;
            }
        }

        /// <summary>
        /// Gets the Polyline points for drawing without intersection points.
        /// </summary>
        public List<LORRAVIA2DPoint> BasePointsForDrawing
        {
            get
            {
                return _baseGeometry;
            }
        }

        /// <summary>
        /// Gets the Polyline points without intersection points.
        /// </summary>
        public List<LORRAVIA2DPoint> BasePoints
        {
            get
            {
                return formatPoints(new List<LORRAVIA2DPoint>(_baseGeometry));
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Intersecting2DPolyline parameterless constructor.
        /// </summary>
        protected Intersecting2DPolyline()
        {
        }

        /// <summary>
        /// Intersecting2DPolyline constructor.
        /// </summary>
        /// <param name="isPolygon">Indicates whether the <see cref="Polyline2D"/> is a polygon.</param>
        public Intersecting2DPolyline(bool isPolygon) : base(isPolygon)
        {
            _baseGeometry = new List<LORRAVIA2DPoint>();
        }

        /// <summary>
        /// Intersecting2DPolyline copy constructor.
        /// </summary>
        /// <param name="other"><see cref="Intersecting2DPolyline"/> object to copy.</param>
        public Intersecting2DPolyline(Intersecting2DPolyline other) : this(other.IsPolygon)
        {
            CopyGeometry(other);
        }

        /// <summary>
        /// Intersecting2DPolyline copy constructor.
        /// </summary>
        /// <param name="other"><see cref="Polyline2D"/> object to copy.</param>
        public Intersecting2DPolyline(Polyline2D other) : this(other.PointsForDrawing, other.IsPolygon)
        {
        }

        /// <summary>
        /// Intersecting2DPolyline constructor.
        /// </summary>
        /// <param name="line"><see cref="List{LORRAVIA2DPoint}"/> Collection of points defining the geometry.</param>
        /// <param name="isPolygon">Indicates whether the <see cref="Polyline2D"/> is a polygon.</param>
        public Intersecting2DPolyline(IList<LORRAVIA2DPoint> line, bool isPolygon) : base(isPolygon)
        {
            _baseGeometry = new List<LORRAVIA2DPoint>(line);
        }
        #endregion Constructors

        /// <summary>
        /// <see cref="ICopyAssignable"/> interface
        /// </summary>
        /// <param name="from">Object whose state is assigned to this one.</param>
        public override void CopyAssign(object from)
        {
            base.CopyAssign(from);
            var otherPolyline = (Intersecting2DPolyline)from;
            // Lists are deep copied, so later changes to either object's lists are not seen by
            // the other.
            _baseGeometry = CollectionUtil.DeepClone(otherPolyline._baseGeometry);
            _intersectedPoints = CollectionUtil.DeepCopyClone(otherPolyline._intersectedPoints);
        }

        /// <summary>
        /// Copies geometry from another <see cref="Polyline2D"/> object.
        /// Points are deep cloned into this object.
        /// </summary>
        /// <param name="other">Object from which to copy geometry.</param>
        protected override void copyGeometry(Polyline2D other)
        {
            if (other is Intersecting2DPolyline otherIntersectingPolyline)
            {
                _baseGeometry = CollectionUtil.DeepClone(otherIntersectingPolyline._baseGeometry);
                var oldIntersections = _intersectedPoints;
                // Intersection points are copied one by one so the two objects never share lists
                // or points.
                _intersectedPoints = new Dictionary<int, List<Tuple<double, LORRAVIA2DPoint>>>(otherIntersectingPolyline._intersectedPoints.Count);
                foreach (var pair in otherIntersectingPolyline._intersectedPoints)
                {
                    _intersectedPoints[pair.Key] = new List<Tuple<double, LORRAVIA2DPoint>>(pair.Value.Count);
                    foreach (var intersection in pair.Value)
                    {
                        _intersectedPoints[pair.Key].Add(new Tuple<double, LORRAVIA2DPoint>(intersection.Item1, new LORRAVIA2DPoint(intersection.Item2)));
                    }
                }

                // Listeners get the old and new maps to remap the points drawn on this polyline; a
                // null new map in ClearIntersectedPoints means everything was removed.
                IntersectionRemap?.Invoke(this, oldIntersections, _intersectedPoints);
            }
            else
            {
                // A plain Polyline2D has no intersection data, so its drawing points become the
                // base geometry and existing intersections are dropped.
                _baseGeometry = CollectionUtil.DeepClone(other.PointsForDrawing);
                ClearIntersectedPoints();
            }
        }

        /// <summary>
        /// Sets new pointlist to the Polyline, clears intersection points.
        /// </summary>
        /// <param name="newLine">Collection of points defining the geometry.</param>
        public override void SetNewPolyline(IList<LORRAVIA2DPoint> newLine)
        {
            // Intersection keys index into the old base list, so they are cleared before it is
            // replaced.
            _intersectedPoints.Clear();
            _baseGeometry.Clear();
            _baseGeometry.AddRange(newLine);
            PolylineReset?.Invoke(this);
            GeometryChanged?.Invoke(this);
        }

        /// <summary>
        /// Clears the intersected points
        /// </summary>
        public void ClearIntersectedPoints()
        {
            // A deep copy is needed because the map is cleared in place, and listeners still need
            // to see what was removed.
            var oldIntersections = CollectionUtil.DeepCopyClone(_intersectedPoints);
            _intersectedPoints.Clear();
            IntersectionRemap?.Invoke(this, oldIntersections, null);
        }

        /// <summary>
        /// Adds pre-sorted intersection points to the current polyline.
        /// </summary>
        /// <param name="intersectionPoints">Intersection points keyed by the index of the preceding base vertex.</param>
        public void AddIntersectionPointsPreSorted(
            Dictionary<int, List<Tuple<double, LORRAVIA2DPoint>>> intersectionPoints)
        {
            // The given dictionary is stored as it is; keys must be indices of preceding base
            // vertices and each list must already be in segment order.
            var oldIntersections = _intersectedPoints;
            _intersectedPoints = intersectionPoints;
            IntersectionRemap?.Invoke(this, oldIntersections, _intersectedPoints);
        }

        /// <summary>
        /// Gets the bounding box of the <see cref="LORRAVIA2DShape"/> object.
        /// </summary>
        /// <returns>Bounding box of the object.</returns>
        public override LORRAVIA2DRect GetExtents()
        {
            // Extents and min/max use only base vertices; intersection points lie on segments, so
            // they do not change the bounds.
            return GetExtents(BasePointsForDrawing);
        }

        /// <summary>
        /// Gets the length of the Polyline 2D.
        /// </summary>
        /// <returns>Length of the polyline.</returns>
        public override double GetLength()
        {
            return GetLength(BasePoints);
        }

        /// <summary>
        /// Translates Polyline2D in the space.
        /// </summary>
        /// <param name="offset"><see cref="LORRAVIA2DVector"/> translation vector.</param>
        public override void Translate(LORRAVIA2DVector offset)
        {
            // PointsForDrawing is rebuilt on each loop test, and each translatePoint call may
            // promote intersection points; the combined count stays the same because promotion
            // keeps the order.
            for (int i = 0; i < PointsForDrawing.Count; ++i)
            {
                translatePoint(i, offset);
            }
            GeometryChanged?.Invoke(this);
        }

        /// <summary>
        /// Returns the number of vertices in the polyline.
        /// </summary>
        /// <returns>Number of vertices, including intersection points.</returns>
        public override int GetNumVertices()
        {
            int numVertices = 0;
            foreach (var pair in _intersectedPoints)
            {
                numVertices += pair.Value.Count;
            }
            // A polygon counts one extra closing vertex that repeats the first, matching the
            // wrap-around in getVertex.
            return numVertices + _baseGeometry.Count + (_isPolygon ? 1 : 0);
        }

        /// <summary>
        /// Reorder the vertices (including intersection points) based on ccw or cw ordering.
        /// </summary>
        /// <param name="counter_clock_wise">Whether to reorder clock or counter clock wise.</param>
        public override void OrderVertices(bool counter_clock_wise = true)
        {
            var intersectingLine = _baseGeometry;
            // IsClockwise takes the list by ref; the local copies the reference, so the same list
            // is examined.
            var isClockwise = BCGeometry.IsClockwise(ref intersectingLine);
            // Returns early when the order already matches the request, so intersection keys are
            // only remapped when the base list is really reversed.
            if (isClockwise && !counter_clock_wise || !isClockwise && counter_clock_wise) return;
            _baseGeometry.Reverse();

            int count = _baseGeometry.Count;
            var newIntersectionData = new Dictionary<int, List<Tuple<double, LORRAVIA2DPoint>>>();
            foreach (var pair in _intersectedPoints)
            {
                // After reversal the segment keyed k becomes the segment starting at count - 2 - k,
                // and a polygon's closing segment keeps the last key. The lists inside are
                // reversed, and each distance is measured from the other end, so they follow the
                // new direction along the segment.
                var reversedIntersections = pair.Value.Select(t => Tuple.Create(1 - t.Item1, t.Item2)).Reverse().ToList();
                newIntersectionData[(2 * count - 2 - pair.Key) % count] = reversedIntersections;
            }
            _intersectedPoints = newIntersectionData;
        }

        /// <summary>
        /// Translates 2D point vector by offset.
        /// </summary>
        /// <param name="pointsToTranslate">Collection of point indices to translate.</param>
        /// <param name="offset">Offset for translation of PolyLine2D object.</param>
        /// <returns>True if <paramref name="pointsToTranslate"/> are valid indices.</returns>
        public override bool TranslatePoints(HashSet<int> pointsToTranslate, LORRAVIA2DVector offset)
        {
            int numPoints = GetNumVertices();
            // Indices equal to numPoints pass this check; getVertex then returns null for them and
            // translatePoint reports false without stopping the loop.
            if (pointsToTranslate.Any(index => index > numPoints))
                return false;

            foreach (var i in pointsToTranslate)
            {
                translatePoint(i, offset);
            }
            GeometryChanged?.Invoke(this);
            return true;
        }

        /// <summary>
        /// Translates 2D point in the vector.
        /// </summary>
        /// <param name="pointIndex">Index of point to translate.</param>
        /// <param name="offset">Offset for translation.</param>
        public override bool TranslatePoint(int pointIndex, LORRAVIA2DVector offset)
        {
            bool success = translatePoint(pointIndex, offset);
            GeometryChanged?.Invoke(this);
            return success;
        }

        /// <summary>
        /// Translates 2D point in the vector.
        /// </summary>
        /// <param name="pointIndex">Index of point to translate.</param>
        /// <param name="offset">Offset for translation.</param>
        protected bool translatePoint(int pointIndex, LORRAVIA2DVector offset)
        {
            var point = getVertex(pointIndex, out var isIntersected, out var precIsVertex, out var nextIsVertex);
            if (point != null)
            {
                // Intersection neighbours are made permanent first so the moved point keeps fixed
                // corners next to it rather than points that a later remap could drop.
                if (precIsVertex)
                    SetIntersectedPointAsPermanent(pointIndex - 1);
                // pointIndex + 1 is still valid after promoting pointIndex - 1 only because that
                // promotion keeps the combined index order unchanged.
                if (nextIsVertex)
                    SetIntersectedPointAsPermanent(pointIndex + 1);
                if (isIntersected)
                {
                    // The intersection itself is promoted so the translation moves a real base
                    // vertex, not the stored intersection copy.
                    point = SetIntersectedPointAsPermanent(pointIndex);
                    if (point == null)
                        return false;
                }
                point.Translate(offset);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets a point with specific index.
        /// </summary>
        /// <param name="vertexIndex">Index of the point.</param>
        /// <returns>Point if the index is valid, else null.</returns>
        public override LORRAVIA2DPoint GetVertex(int vertexIndex)
        {
            return getVertex(vertexIndex);
        }

        /// <summary>
        /// Gets a point with specific index.
        /// </summary>
        /// <param name="vertexIndex">Index of the point.</param>
        /// <returns>Point if the index is valid, else null.</returns>
        protected LORRAVIA2DPoint getVertex(int vertexIndex)
        {
            return getVertex(vertexIndex, out _, out _, out _);
        }

        /// <summary>
        /// Gets a point with specific index.
        /// </summary>
        /// <param name="vertexIndex">Index of the point.</param>
        /// <param name="isIntersectedPoint">Indicates whether input point is an intersection point.</param>
        /// <param name="isPreviousVertexIntersected">Indicates whether the previous vertex is an intersection point.</param>
        /// <param name="isNextVertexIntersected">Indicates whether the next vertex is an intersection point.</param>
        /// <returns>Point if the index is valid, else null.</returns>
        protected LORRAVIA2DPoint getVertex(int vertexIndex, out bool isIntersectedPoint, out bool isPreviousVertexIntersected, out bool isNextVertexIntersected)
        {
            // If last vertex of polygon, return first vertex.
            if (vertexIndex == GetNumVertices() - 1 && _isPolygon)
            {
                vertexIndex = 0;
            }
            int i = 0;
            LORRAVIA2DPoint result = null;
            isIntersectedPoint = false;
            isPreviousVertexIntersected = false;
            isNextVertexIntersected = false;
            for (int a = 0; a < _baseGeometry.Count; ++a)
            {
                // Both i and vertexIndex count intersection points, so a base vertex matches only
                // when i reaches its combined position.
                if (i == vertexIndex)
                {
                    result = _baseGeometry[a];
                }
                if (_intersectedPoints.TryGetValue(a, out var intersections))
                {
                    foreach (var pair in intersections)
                    {
                        ++i;
                        if (i == vertexIndex)
                        {
                            isIntersectedPoint = true;
                            result = pair.Item2;
                        }
                        else if (i == vertexIndex - 1)
                        {
                            isPreviousVertexIntersected = true;
                        }
                        else if (i == vertexIndex + 1)
                        {
                            isNextVertexIntersected = true;
                            // Leaving the inner loop early is fine because the target is already
                            // found and no later match can happen.
                            break;
                        }
                    }
                }
                ++i;
            }

            // An index past the end yields null, and all flags are reset so callers never act on
            // partial results.
            if (result == null)
            {
                isIntersectedPoint = false;
                isPreviousVertexIntersected = false;
                isNextVertexIntersected = false;
            }
            return result;
        }

        /// <summary>
        /// Turns the intersection point at the given index into a base vertex of the polyline.
        /// </summary>
        /// <param name="vertexIndex">Index of the vertex, counting intersection points.</param>
        /// <returns>The base vertex at that index, or null if the index is not valid.</returns>
        public LORRAVIA2DPoint SetIntersectedPointAsPermanent(int vertexIndex)
        {
            int i = 0;
            int resultIndex = -1;
            List<Tuple<double, LORRAVIA2DPoint>> intersectionsLater = new List<Tuple<double, LORRAVIA2DPoint>>();
            LORRAVIA2DPoint result = null;
            for (int a = 0; a < _baseGeometry.Count; ++a)
            {
                // Index already names a base vertex, so nothing changes and that vertex is
                // returned.
                if (i == vertexIndex)
                {
                    return _baseGeometry[a];
                }
                if (_intersectedPoints.TryGetValue(a, out var intersections) && intersections.Any())
                {
                    for(int b = 0; b < intersections.Count; ++b)
                    {
                        ++i;
                        if (i == vertexIndex)
                        {
                            // resultIndex is always at least 1 here, which is why resultIndex > 0
                            // works as the found flag below.
                            resultIndex = a + 1;
                            // A copy is inserted rather than the stored intersection point, so the
                            // moved corner no longer shares an instance with the intersection
                            // data.
                            result = new LORRAVIA2DPoint(intersections[b].Item2);
                            // Intersections after the promoted one belong to the segment that now
                            // starts at the new vertex, so they are moved out and re-keyed under
                            // resultIndex.
                            int itemsAfter = intersections.Count - (b + 1);
                            intersections.RemoveAt(b);
                            for (int c = 0; c < itemsAfter; ++c)
                            {
                                // RemoveAt(b) shifts the next item down to index b, so index b is
                                // read on every pass.
                                intersectionsLater.Add(intersections[b]);
                                intersections.RemoveAt(b);
                            }
                            break;
                        }
                    }
                }

                if (resultIndex > 0)
                    break;
                ++i;
            }
            if (resultIndex > 0)
            {
                _baseGeometry.Insert(resultIndex, result);
                Dictionary<int, List<Tuple<double, LORRAVIA2DPoint>>> newIntersections = new Dictionary<int, List<Tuple<double, LORRAVIA2DPoint>>>();
                // Key resultIndex is taken before the shift below, so the later loop writes the
                // shifted old key resultIndex to resultIndex + 1 and does not overwrite it.
                newIntersections[resultIndex] = intersectionsLater;
                foreach (var pair in _intersectedPoints)
                {
                    int newKey = pair.Key;
                    // Every key at or after the inserted position moves up by one so it still
                    // names its preceding base vertex.
                    if(newKey >= resultIndex)
                    {
                        ++newKey;
                    }
                    newIntersections[newKey] = pair.Value;
                }
                _intersectedPoints = newIntersections;
                return result;
            }
            return null;
        }

        /// <summary>
        /// Gets the minimum x coordinate.
        /// </summary>
        /// <returns>Minimum x coordinate.</returns>
        public override double GetMinX()
        {
            return getMinX(_baseGeometry);
        }

        /// <summary>
        /// Gets the maximum x coordinate.
        /// </summary>
        /// <returns>Maximum x coordinate.</returns>
        public override double GetMaxX()
        {
            return getMaxX(_baseGeometry);
        }

        /// <summary>
        /// Gets the minimum y coordinate.
        /// </summary>
        /// <returns>Minimum y coordinate.</returns>
        public override double GetMinY()
        {
            return getMinY(_baseGeometry);
        }

        /// <summary>
        /// Gets the maximum y coordinate.
        /// </summary>
        /// <returns>Maximum y coordinate.</returns>
        public override double GetMaxY()
        {
            return getMaxY(_baseGeometry);
        }

        /// <summary>
        /// Gets connected vertices, including intersected points.
        /// </summary>
        /// <param name="otherLine">Other line to compare.</param>
        /// <param name="epsilon">Epsilon value for comparing distance.</param>
        public Dictionary<int, List<int>> GetConnectedVertices(Intersecting2DPolyline otherLine, double epsilon)
        {
            Dictionary<int, List<int>> result = new Dictionary<int, List<int>>();
            var thisPoints = Points;
            var otherPoints = otherLine.Points;
            for (int i = 0; i < thisPoints.Count; ++i)
            {
                for (int j = 0; j < otherPoints.Count; ++j)
                {
                    if(thisPoints[i].IsEqualTo(otherPoints[j], epsilon))
                    {
                        // One vertex here can match several vertices of the other line, so each
                        // index maps to a list.
                        result.AddValue(i, j);
                    }
                }
            }
            return result;
        }
    }
}
