/*
 * Draws boundary applications and loads in a 2D WPF view and answers selection hit tests for them.
 * The abstract boundary entity reports extents from either a linear polyline or a set of attached
 * points. While the application is still being constructed, it draws a small cross at each pick
 * point. The load layer adds arrow drawing: a shaft runs from an application point along the
 * normalized load direction, scaled by magnitude, with an arrowhead near that point. The line load
 * entity draws one arrow at its first attached point, and the distributed load entity draws three
 * arrows per polyline segment joined across their tips; the triangular and induced entities only
 * choose a colour.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace LORRAVIA
{
    public abstract class BoundaryApplicationEntity : RFC2DEntity
    {
        /// <summary>
        /// Frozen pen in the application colour, used for construction crosses, arrow shafts,
        /// arrowheads and the distributed-load tip line.
        /// </summary>
        protected Pen _crossPen;
        protected Pen _linePen;
        /// <summary>
        /// Called from the base constructor before any subclass constructor body runs, so overrides
        /// must return a brush without relying on subclass fields.
        /// </summary>
        protected abstract Brush getApplicationBrush();
        protected BoundaryApplicationNode _boundaryApplicationNode { get => (BoundaryApplicationNode)Node; }

        public BoundaryApplicationEntity(BoundaryApplicationNode node, CAD2DViewContext context) : base(node, context)
        {
            // pen for the crosses, arrows and such
            _crossPen = new Pen(getApplicationBrush(), 1);
            // Freezing makes the pen immutable, so WPF can share it between draws without tracking
            // changes.
            _crossPen.Freeze();
        }

        /// <summary>
        /// Chooses the extents source by the runtime type of the application definition; a
        /// definition that is neither linear nor point-based gives an empty rectangle.
        /// </summary>
        public override LORRAVIA2DRect Extents()
        {
            if (_boundaryApplicationNode.ApplicationDefinition is LinearBoundaryApplication linearLoad)
            {
                return linearLoad.GetPolyline().GetExtents();
            }
            else if (_boundaryApplicationNode.ApplicationDefinition is PointBoundaryApplication pointLoad)
            {
                var pts = pointLoad.GetAttachedPoints();
                // Starting from an empty rectangle means the result covers exactly the attached
                // points, with no stray origin included.
                LORRAVIA2DRect rect = new LORRAVIA2DRect(true); // make an empty rect

                rect.ExpandToContain(pts); // expand
                return rect;

            }
            return LORRAVIA2DRect.Empty;
        }

        /// <summary>
        /// Draws nothing unless the application is under construction; the second pick point is
        /// only checked once a first one exists.
        /// </summary>
        protected void drawCrosses(System.Windows.Media.DrawingContext context, DBTransform transform)
        {
            if(_boundaryApplicationNode.ApplicationDefinition.IsConstructing)
            {
                GluePoly gluePoly = _boundaryApplicationNode.ApplicationDefinition.BoundaryConstruction;

                if(gluePoly.FirstPoint is not null)
                {
                    drawPointCross(gluePoly.FirstPoint.GetDevicePoint(transform),context);
                    
                    if(gluePoly.SecondPoint is not null)
                    {
                        drawPointCross(gluePoly.SecondPoint.GetDevicePoint(transform), context);
                    }
                }
            }
        }

        /// <summary>
        /// Crosses are sized in device units, so they keep the same screen size at any zoom; a
        /// point at (100,50) gives a horizontal line from (90,50) to (110,50) and a vertical one
        /// from (100,40) to (100,60).
        /// </summary>
        protected void drawPointCross(System.Windows.Point point, DrawingContext context)
        {
            context.DrawLine(_crossPen, new System.Windows.Point(point.X - 10, point.Y),
                                new System.Windows.Point(point.X + 10, point.Y));

            context.DrawLine(_crossPen, new System.Windows.Point(point.X, point.Y - 10),
                                            new System.Windows.Point(point.X, point.Y + 10));
        }
    }

    public abstract class LoadEntity : BoundaryApplicationEntity
    {
        protected LoadNode _loadNode
        {
            get
            {
                return (LoadNode)Node;
            }
        }

        protected LoadEntity(LoadNode node, CAD2DViewContext context) : base(node, context)
        {
        }

        /// <summary>
        /// Every load first draws its construction crosses; subclasses call this base and then add
        /// their own arrows.
        /// </summary>
        public override void DrawEntity(DrawingContext context, DBTransform transform)
        {
            drawCrosses(context, transform);
        }

        /// <summary>
        /// Returns the view's highlight pen for this entity when there is one, otherwise the plain
        /// cross pen.
        /// </summary>
        protected Pen getCurrentPen()
        {
            return _viewContext.GetHighlightPenForEntity(this) ?? _crossPen;
        }

        /// <summary>
        /// Callers pass a normalized vector so the shaft length equals magnitude in model units;
        /// for example pt (0,0), vector (0,1) and magnitude 5 give a shaft from (0,0) to (0,5). The
        /// arrowhead spans from pt to a point 0.1 model units along the vector, whatever the
        /// magnitude.
        /// </summary>
        protected void DrawLoadingArrow(LORRAVIA2DPoint pt, LORRAVIA2DVector loadVector, double magnitude, DrawingContext context, DBTransform transform)
        {
            // start at the original point and move along the vector
                LORRAVIA2DPoint loadEnd = pt + magnitude * loadVector;

                // draw a line from the original point to the load terminus
                context.DrawLine(_crossPen, pt.GetDevicePoint(transform), loadEnd.GetDevicePoint(transform));

                // move a tenth along the vector for the start of the arrowhead
                LORRAVIA2DPoint arrowStart = pt + .1 * loadVector;

                // draw the arrowhead
                DrawingContextExtensions.DrawArrowHead(context, arrowStart.GetDevicePoint(transform), pt.GetDevicePoint(transform),getApplicationBrush(),_crossPen);
        }
    }

    public class LineLoadEntity : LoadEntity
    {
        protected LineLoadNode _lineLoadNode
        {
            get
            {
                return (LineLoadNode)Node;
            }
        }

        public LineLoadEntity(LineLoadNode node, CAD2DViewContext context) : base(node, context)
        {
        }

        protected override Brush getApplicationBrush()
        {
            return Brushes.Red;
        }

        /// <summary>
        /// Only the first attached point is used, so a load attached to several points still shows
        /// a single arrow.
        /// </summary>
        public override void DrawEntity(DrawingContext context, DBTransform transform)
        {
            base.DrawEntity(context, transform);

            // draw the line representing the load itself
            var pts = _lineLoadNode.PointApplicationDefinition.GetAttachedPoints();

            if (pts is not null && pts.Any())
            {
                // load vector
                LORRAVIA2DVector loadVector = _loadNode.Definition.GetLoadVector();
                // Normalizing first makes the drawn length depend only on the magnitude, not on
                // the stored vector length.
                loadVector.Normalize();

                DrawLoadingArrow(pts.First(),loadVector,_lineLoadNode.MagnitudeDefinition.Magnitude,context, transform);
            }
        }

        /// <summary>
        /// Adds to the base results an endpoint context when the application point lies in the box,
        /// and a general context when the arrow shaft crosses the box; both can be added for one
        /// query.
        /// </summary>
        public override List<EntityIntersectionContext> Crosses(LORRAVIA2DRect rect, bool insideOnly)
        {
            // call the base method first
            List<EntityIntersectionContext> baseContext = base.Crosses(rect, insideOnly);

            LORRAVIACrossingBox box = new LORRAVIACrossingBox(rect, insideOnly);

            // the points the load is attached to
            var pts = _lineLoadNode.PointApplicationDefinition.GetAttachedPoints();

            if (pts is not null && pts.Any())
            {
                LORRAVIA2DPoint origPt = pts.First();

                if( box.IsPointInsideBox(origPt))
                {
                    baseContext.Add(new EndPointIntersectionContext(this, true));
                }

                // load vector
                LORRAVIA2DVector loadVector = _loadNode.Definition.GetLoadVector();
                loadVector.Normalize();

                // start at the original point and move along the vector
                LORRAVIA2DPoint loadEnd = origPt + _lineLoadNode.MagnitudeDefinition.Magnitude * loadVector;

                if (box.LineCrosses(origPt, loadEnd))
                {
                    baseContext.Add(new EntityIntersectionContext(this));
                }
            }

            return baseContext;
        }


    }

    public class DistributedLoadEntity : LoadEntity
    {
        protected DistributedLoadNode _distributedLoadNode
        {
            get
            {
                return (DistributedLoadNode)Node;
            }
        }

        public DistributedLoadEntity(DistributedLoadNode node, CAD2DViewContext context) : base(node, context)
        {
        }

        protected override Brush getApplicationBrush()
        {
            return Brushes.Red;
        }

        /// <summary>
        /// For each segment, arrows are drawn at both vertices and the midpoint, then a line joins
        /// the two vertex arrow tips. Interior vertices are drawn twice, as the end of one segment
        /// and the start of the next; three vertices give two segments and six arrows.
        /// </summary>
        public override void DrawEntity(DrawingContext context, DBTransform transform)
        {
            base.DrawEntity(context, transform);

            // draw the line representing the load itself
            LORRAVIA2DPolyline pl = _distributedLoadNode.LinearApplicationDefinition.GetPolyline();

            // A polyline with fewer than two vertices has no segment, so nothing beyond the
            // crosses is drawn.
            if (pl is not null && pl.GetNumVertices() > 1)
            {
                for(int i = 1; i < pl.GetNumVertices(); i ++)
                {

                    // load vector
                    LORRAVIA2DVector loadVector = _loadNode.Definition.GetLoadVector();
                    loadVector.Normalize();

                    LORRAVIA2DPoint prevPt = pl.GetVertex(i-1);
                    LORRAVIA2DPoint currPt = pl.GetVertex(i);

                    LORRAVIA2DPoint midPt = (prevPt + currPt) / 2;

                    // get the magnitude
                    double magnitude = _distributedLoadNode.DistributedDefinition.Magnitude;

                    
                    // start at the original points and move along the vectors at each location
                    DrawLoadingArrow(prevPt,loadVector, magnitude,context,transform);
                    DrawLoadingArrow(currPt, loadVector, magnitude, context,transform);
                    DrawLoadingArrow(midPt, loadVector, magnitude, context, transform);

                    // calclated end pts
                    LORRAVIA2DPoint prevPtEnd = prevPt + magnitude * loadVector;
                    LORRAVIA2DPoint currPtEnd = currPt + magnitude * loadVector;

                    // draw the straight lines at the end of the arrows
                    context.DrawLine(_crossPen, prevPtEnd.GetDevicePoint(transform), currPtEnd.GetDevicePoint(transform));

                }
            }
        }

        /// <summary>
        /// Reports at most one endpoint context, preferring the first vertex over the last, plus
        /// one general context if any arrow shaft crosses the box; the tip line is not tested.
        /// </summary>
        public override List<EntityIntersectionContext> Crosses(LORRAVIA2DRect rect, bool insideOnly)
        {
            // call the base method first
            List<EntityIntersectionContext> baseContext = base.Crosses(rect, insideOnly);

            LORRAVIACrossingBox box = new LORRAVIACrossingBox(rect, insideOnly);

            // the polyline the load is applied along
            LORRAVIA2DPolyline pl = _distributedLoadNode.LinearApplicationDefinition.GetPolyline();

            if(pl is not null && pl.GetNumVertices() > 1)
            {
                var origPts = pl.Points;

                // The flag passed to the endpoint context is true for the first vertex and false
                // for the last.
                if (box.IsPointInsideBox(origPts.First()))
                {
                    baseContext.Add(new EndPointIntersectionContext(this, true));
                }
                else if (box.IsPointInsideBox(origPts.Last()))
                {
                    baseContext.Add(new EndPointIntersectionContext(this, false));
                }

                bool lineFound = false;
                for (int i = 1; i < pl.GetNumVertices(); i++)
                {
                    // load vector
                    LORRAVIA2DVector loadVector = _loadNode.Definition.GetLoadVector();
                    loadVector.Normalize();

                    LORRAVIA2DPoint prevPt = pl.GetVertex(i - 1);
                    LORRAVIA2DPoint currPt = pl.GetVertex(i);

                    LORRAVIA2DPoint midPt = (prevPt + currPt) / 2;

                    // get the magnitude
                    double magnitude = _distributedLoadNode.DistributedDefinition.Magnitude;
                    // SetLength gives the same shaft as scaling the normalized vector by magnitude
                    // in the drawing code.
                    loadVector.SetLength(magnitude);

                    // Shafts are tested in the order start, middle, end; the first hit ends the
                    // loop, since one match is enough to add the single entity context.
                    if (box.LineCrosses(prevPt, prevPt + loadVector))
                    {
                        lineFound = true;
                    }
                    else if (box.LineCrosses(midPt, midPt + loadVector))
                    {
                        lineFound = true;
                    }
                    else if(box.LineCrosses(currPt, currPt + loadVector))
                    {
                        lineFound = true;
                    }

                    if (lineFound)
                        break;
                }
                    

                if (lineFound)
                {
                    baseContext.Add(new EntityIntersectionContext(this));
                }
            }

            return baseContext;
        }


    }


    public class TriangularLoadEntity : LoadEntity
    {
        protected TriangularLoadNode _triangularLoadNode
        {
            get
            {
                return (TriangularLoadNode)Node;
            }
        }

        public TriangularLoadEntity(TriangularLoadNode node, CAD2DViewContext context) : base(node, context)
        {
        }

        protected override Brush getApplicationBrush()
        {
            return Brushes.Red;
        }
    }


    public class InducedLoadEntity : LoadEntity
    {
        protected InducedLoadNode _inducedLoadNode
        {
            get
            {
                return (InducedLoadNode)Node;
            }
        }

        public InducedLoadEntity(InducedLoadNode node, CAD2DViewContext context) : base(node, context)
        {
        }

        protected override Brush getApplicationBrush()
        {
            return Brushes.Brown;
        }
    }
}
