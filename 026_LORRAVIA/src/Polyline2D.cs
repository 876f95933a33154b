using System;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
    /// <summary>
    /// Base of the 2D polylines. A polygon lists its first vertex once more at the end, so its
    /// vertex count and Points include the closing vertex; PointsForDrawing does not.
    /// Subclasses keep the vertices and raise GeometryChanged after every change.
    /// </summary>
    public abstract class Polyline2D : ICopyAssignable
    {
        [RFCJson.Serializable]
        protected bool _isPolygon;

        /// <summary>
        /// Raised with the polyline after its geometry changed.
        /// </summary>
        public RFCSenderEventHandler GeometryChanged;

        /// <summary>
        /// Raised with the polyline when its vertex list is replaced as a whole.
        /// </summary>
        public RFCSenderEventHandler PolylineReset;

        protected Polyline2D()
        {
        }

        protected Polyline2D(bool isPolygon)
        {
            _isPolygon = isPolygon;
        }

        public bool IsPolygon
        {
            get { return _isPolygon; }
        }

        /// <summary>
        /// The vertices, with the closing vertex of a polygon.
        /// </summary>
        public abstract List<LORRAVIA2DPoint> Points { get; }

        /// <summary>
        /// The vertices as drawn, without a closing vertex.
        /// </summary>
        public abstract List<LORRAVIA2DPoint> PointsForDrawing { get; }

        public abstract void SetNewPolyline(IList<LORRAVIA2DPoint> newLine);
        public abstract int GetNumVertices();
        public abstract LORRAVIA2DPoint GetVertex(int vertexIndex);
        public abstract void OrderVertices(bool counter_clock_wise = true);
        public abstract void Translate(LORRAVIA2DVector offset);
        public abstract bool TranslatePoints(HashSet<int> pointsToTranslate, LORRAVIA2DVector offset);
        public abstract bool TranslatePoint(int pointIndex, LORRAVIA2DVector offset);
        public abstract double GetMinX();
        public abstract double GetMaxX();
        public abstract double GetMinY();
        public abstract double GetMaxY();

        /// <summary>
        /// Takes over the geometry of other; points are copied, not shared.
        /// </summary>
        protected abstract void copyGeometry(Polyline2D other);

        public void CopyGeometry(Polyline2D other)
        {
            copyGeometry(other);
            GeometryChanged?.Invoke(this);
        }

        /// <summary>
        /// Takes back the geometry of a clone that was edited in its place, e.g. one moved as a
        /// translation preview.
        /// </summary>
        public void CopyGeometryFromClone(Polyline2D clone)
        {
            CopyGeometry(clone);
        }

        public virtual void CopyAssign(object from)
        {
            _isPolygon = ((Polyline2D)from)._isPolygon;
        }

        public virtual LORRAVIA2DRect GetExtents()
        {
            return GetExtents(PointsForDrawing);
        }

        public virtual double GetLength()
        {
            return GetLength(Points);
        }

        /// <summary>
        /// Segments between consecutive vertices, the closing segment of a polygon included.
        /// </summary>
        public virtual int GetNumSegments()
        {
            return Math.Max(0, GetNumVertices() - 1);
        }

        /// <summary>
        /// The points with the first one repeated at the end for a polygon.
        /// </summary>
        protected List<LORRAVIA2DPoint> formatPoints(List<LORRAVIA2DPoint> points)
        {
            if (_isPolygon && points.Count > 0)
            {
                points.Add(points[0]);
            }
            return points;
        }

        protected static LORRAVIA2DRect GetExtents(IEnumerable<LORRAVIA2DPoint> points)
        {
            var extents = new LORRAVIA2DRect(true);
            extents.ExpandToContain(points);
            return extents;
        }

        /// <summary>
        /// Sum of the distances between consecutive points.
        /// </summary>
        protected static double GetLength(IList<LORRAVIA2DPoint> points)
        {
            double length = 0.0;
            for (int i = 1; i < points.Count; i++)
            {
                length += points[i - 1].DistanceTo(points[i]);
            }
            return length;
        }

        protected static double getMinX(IEnumerable<LORRAVIA2DPoint> points) => points.Any() ? points.Min(p => p.X) : double.NaN;
        protected static double getMaxX(IEnumerable<LORRAVIA2DPoint> points) => points.Any() ? points.Max(p => p.X) : double.NaN;
        protected static double getMinY(IEnumerable<LORRAVIA2DPoint> points) => points.Any() ? points.Min(p => p.Y) : double.NaN;
        protected static double getMaxY(IEnumerable<LORRAVIA2DPoint> points) => points.Any() ? points.Max(p => p.Y) : double.NaN;
    }
}
