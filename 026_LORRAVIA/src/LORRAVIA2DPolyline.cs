using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
    /// <summary>
    /// A plain 2D polyline: its vertices and nothing else. The vertex objects given are kept, not
    /// copied, so moving one of them moves the polyline.
    /// </summary>
    public class LORRAVIA2DPolyline : Polyline2D
    {
        [RFCJson.Serializable]
        private List<LORRAVIA2DPoint> _points = new List<LORRAVIA2DPoint>();

        protected LORRAVIA2DPolyline()
        {
        }

        public LORRAVIA2DPolyline(bool isPolygon) : base(isPolygon)
        {
        }

        /// <summary>
        /// An open polyline through the points.
        /// </summary>
        public LORRAVIA2DPolyline(IList<LORRAVIA2DPoint> line) : this(line, false)
        {
        }

        /// <summary>
        /// A closing vertex at the end of a polygon's points (as in Points) is dropped, since the
        /// polygon closes itself.
        /// </summary>
        public LORRAVIA2DPolyline(IList<LORRAVIA2DPoint> line, bool isPolygon) : base(isPolygon)
        {
            _points.AddRange(line);
            if (isPolygon && _points.Count > 1 && ReferenceEquals(_points[0], _points[_points.Count - 1]))
            {
                _points.RemoveAt(_points.Count - 1);
            }
        }

        /// <summary>
        /// A copy with copies of the vertices.
        /// </summary>
        public LORRAVIA2DPolyline(LORRAVIA2DPolyline other) : base(other.IsPolygon)
        {
            copyGeometry(other);
        }

        public override List<LORRAVIA2DPoint> Points => formatPoints(new List<LORRAVIA2DPoint>(_points));

        public override List<LORRAVIA2DPoint> PointsForDrawing => new List<LORRAVIA2DPoint>(_points);

        public override void CopyAssign(object from)
        {
            base.CopyAssign(from);
            _points = ((LORRAVIA2DPolyline)from)._points;
        }

        protected override void copyGeometry(Polyline2D other)
        {
            _points = other.PointsForDrawing.Select(p => (LORRAVIA2DPoint)p.Clone()).ToList();
        }

        public override void SetNewPolyline(IList<LORRAVIA2DPoint> newLine)
        {
            _points = new List<LORRAVIA2DPoint>(newLine);
            PolylineReset?.Invoke(this);
            GeometryChanged?.Invoke(this);
        }

        /// <summary>
        /// A polygon counts its closing vertex.
        /// </summary>
        public override int GetNumVertices()
        {
            return _points.Count + (_isPolygon && _points.Count > 0 ? 1 : 0);
        }

        /// <summary>
        /// The vertex object itself; the closing vertex of a polygon is the first vertex. Null for
        /// an index out of range.
        /// </summary>
        public override LORRAVIA2DPoint GetVertex(int vertexIndex)
        {
            if (_isPolygon && vertexIndex == _points.Count && _points.Count > 0)
            {
                vertexIndex = 0;
            }
            return vertexIndex >= 0 && vertexIndex < _points.Count ? _points[vertexIndex] : null;
        }

        /// <summary>
        /// Reverses the vertices when their winding is not the one asked for.
        /// </summary>
        public override void OrderVertices(bool counter_clock_wise = true)
        {
            double twiceArea = 0.0;
            for (int i = 0; i < _points.Count; i++)
            {
                LORRAVIA2DPoint a = _points[i], b = _points[(i + 1) % _points.Count];
                twiceArea += a.X * b.Y - b.X * a.Y;
            }
            bool isCounterClockwise = twiceArea > 0.0;
            if (isCounterClockwise != counter_clock_wise)
            {
                _points.Reverse();
            }
        }

        public override void Translate(LORRAVIA2DVector offset)
        {
            foreach (LORRAVIA2DPoint pt in _points)
            {
                pt.Translate(offset);
            }
            GeometryChanged?.Invoke(this);
        }

        /// <summary>
        /// Moves nothing and returns false when any index is not a vertex.
        /// </summary>
        public override bool TranslatePoints(HashSet<int> pointsToTranslate, LORRAVIA2DVector offset)
        {
            if (pointsToTranslate.Any(i => GetVertex(i) == null))
            {
                return false;
            }
            // The closing vertex of a polygon is the first one; it is moved once.
            foreach (LORRAVIA2DPoint pt in pointsToTranslate.Select(GetVertex).Distinct())
            {
                pt.Translate(offset);
            }
            GeometryChanged?.Invoke(this);
            return true;
        }

        public override bool TranslatePoint(int pointIndex, LORRAVIA2DVector offset)
        {
            LORRAVIA2DPoint pt = GetVertex(pointIndex);
            if (pt == null)
            {
                return false;
            }
            pt.Translate(offset);
            GeometryChanged?.Invoke(this);
            return true;
        }

        public override double GetMinX() => getMinX(_points);
        public override double GetMaxX() => getMaxX(_points);
        public override double GetMinY() => getMinY(_points);
        public override double GetMaxY() => getMaxY(_points);
    }
}
