/*
 * Renders a triangle mesh in a 2D view, filling each triangle with the brush mapped to its
 * material at the current stage, and answers tooltip, context menu and hit-test queries. The
 * constructor allocates one StreamGeometry per triangle, and every draw refills it, so the
 * triangle and geometry lists stay the same length. Brushes come from the dictionary passed to
 * updateColors, which has to be set before a non-empty mesh is drawn. Material lookups for
 * tooltips and menus go through the node viewed as a materials mesh node.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace LORRAVIA
{
    public class Mesh2DEntity : RFC2DEntity
    {
        protected Dictionary<string, Brush> idToBrushDictionary;
        protected Dictionary<string, Pen> idToPenDictionary;
        protected List<MaterialsOnlyMeshTriangle> Triangles;
        protected List<StreamGeometry> streams;
        protected IPropertyProject proj { set; get; }
        /// <summary>
        /// Selects which entry of each triangle's valid materials is shown, and is passed to
        /// material lookups for tooltips and menus.
        /// </summary>
        public Stage currentStage { get; set; }
        /// <summary>
        /// When true, outlines use the pen built from lineColor; until lineColor is set that pen is
        /// null and no stroke is drawn.
        /// </summary>
        public bool drawLines { get; set; }
        private Color _lineColor;
        public Color lineColor
        {
            set
            {
                // The pen is rebuilt and frozen only when the colour actually changes, so setting
                // the same colour repeatedly allocates nothing.
                if (_lineColor != value)
                {
                    _lineColor = value;

                    linePen = new Pen(new SolidColorBrush(_lineColor), 1);
                    linePen.Freeze();
                }
            }
            get { return _lineColor; }
        }
        private Pen linePen;

        /// <summary>
        /// Returns null rather than an empty rectangle when there is no node.
        /// </summary>
        public override LORRAVIA2DRect Extents()
        {
            if (Node != null)
            {
                return (Node as Mesh2D).GetExtents();
            }
            else
                return null;
        }

        public Mesh2DEntity(List<MaterialsOnlyMeshTriangle> triangles, CAD2DGeometryNode node, IPropertyProject proj_, CAD2DViewContext viewContext) : base(node, viewContext)
        {
            proj = proj_;
            Triangles = triangles;

            // create separate stream geometries for each triangle

            streams = new List<StreamGeometry>(Triangles.Count);

            for(int i = 0; i < Triangles.Count; i ++)
            {
                streams.Add(new StreamGeometry());
            }

            currentStage = null;
            drawLines = false;
        }

        /// <summary>
        /// Builds an entity with no node, so node-based extents, tooltips and menus fall back to
        /// null or the base tooltip.
        /// </summary>
        public Mesh2DEntity(List<MaterialsOnlyMeshTriangle> triangles, IPropertyProject proj_, CAD2DViewContext viewContext) : this(triangles, null, proj_, viewContext)
        {
        }

        public void updateColors(Dictionary<string, Brush> idToBrushDictionary_, Dictionary<string, Pen> idToPenDictionary_)
        {
            idToPenDictionary = idToPenDictionary_;
            idToBrushDictionary = idToBrushDictionary_;
        }

        /// <summary>
        /// Looks up the material under the point at the current stage, counting all edges; with no
        /// material, or a node that is not a materials mesh node, the base tooltip is returned.
        /// </summary>
        public override FrameworkElement GetTooltip(System.Windows.Point pt)
        {
            //check if point is inside geometry
            PropertyData prop = null;
            (Node as MaterialsMeshNode)?.GetMaterial(pt.X, pt.Y, currentStage, out prop, BCGeometry.eBCEdgeFlags.eBCEdgeFlagAll);
            if (prop != null)
            {
                return LORRAVIAPropertyGenerator.GetDataTipFromProperty(prop as IRFCProperty, proj as IStagedProject, prop.Name, new LORRAVIA2DPropertyGeneratorContext(), true);
            }
            return base.GetTooltip(pt);
        }

        /// <summary>
        /// Returns the node's menu string for the material under the point, or null when there is
        /// none.
        /// </summary>
        public override String GetContextMenu(System.Windows.Point pt)
        {
            PropertyData prop = null;
            (Node as MaterialsMeshNode)?.GetMaterial(pt.X, pt.Y, currentStage, out prop, BCGeometry.eBCEdgeFlags.eBCEdgeFlagAll);
            if (prop != null)
            {
                return ((Node as MaterialsMeshNode)?.GetContextMenu(prop, pt));
            }
            return null;
        }

        public override void DrawEntity(DrawingContext context, DBTransform transform)
        {
            SolidColorBrush defaultBrush = Brushes.LightBlue;
            Brush activeBrush = null;
            Pen activePen = null;

            if (Triangles is not null && Triangles.Count > 0)
            {
                // loop over triangles
                for (int i = 0; i < Triangles.Count; i++)
                {
                    // get the property for this particular triangle
                    PropertyData currentTriProp = Triangles[i].valid_materials[currentStage];

                    // use it to find the proper brush
                    activeBrush = idToBrushDictionary[currentTriProp.ID];

                    // draw outlines?
                    activePen = drawLines ? linePen : null;

                    if (activeBrush is null)
                    {
                        // The fallback fills light blue and always outlines the triangle, even
                        // when drawLines is false.
                        activeBrush = defaultBrush;
                        activePen = linePen;
                    }

                    // streamgeometry for this triangle
                    StreamGeometry stream = streams[i];
                    // Clearing drops the previous draw's figure, since the device coordinates
                    // change with the transform.
                    stream.Clear();

                    // draw triangle 
                    using (var ctx = stream.Open())
                    {
                        // start point
                        ctx.BeginFigure(transform.to_device_point(Triangles[i].p1), true, true);

                        // lines through other pts and back to start
                        ctx.PolyLineTo(new List<System.Windows.Point>() { transform.to_device_point(Triangles[i].p2), transform.to_device_point(Triangles[i].p3) }, true, true);
                    }

                    // actually draw
                    context.DrawGeometry(activeBrush, activePen, stream);
                }
            }
        }

        /// <summary>
        /// A window selection never picks the mesh; a crossing selection picks it whenever the mesh
        /// extents overlap the rectangle, and NaN extents never match.
        /// </summary>
        public override List<EntityIntersectionContext> Crosses(LORRAVIA2DRect rect, bool insideOnly)
        {
            if (insideOnly)
                return null;

            var myExtents = (Node as MaterialsMeshNode)?.GetExtents();

            if (myExtents is not null && myExtents.AnyNaN())
                return null;

            if (myExtents?.DoesRectOverlap(rect) == true)
            {
                return new List<EntityIntersectionContext>() { new EntityIntersectionContext(this) };
            }

            return null;
        }

        /// <summary>
        /// Always false, so the mesh is never treated as fully enclosed by a selection.
        /// </summary>
        public override bool IsFullyContained(IEnumerable<EntityIntersectionContext> intersectionContexts)
        {
            return false;
        }
    }
}
