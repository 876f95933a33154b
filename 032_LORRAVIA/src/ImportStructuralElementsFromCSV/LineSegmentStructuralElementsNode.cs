/*
 * Draws a batch of previewed line segments as one entity, where each segment is two consecutive
 * entries of Vertices with matching entries in VertexColors. Segments whose color is InvalidColor
 * stay in the arrays but are left out of drawing. FinalizeDrawers groups the remaining consecutive
 * segments into runs and packs them into compact arrays, which Draw sends to the render context in
 * a single call. LineSegmentEntity carries a replacement segment's points and color into
 * UpdateSegmentByIndex. After any update, FinalizeDrawers must run again, because Draw reads only
 * the copies it made. PreviewedLineSegmentsRenderer pushes a stored line weight onto a view's
 * entity and invalidates the viewport.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Labels;
using devDept.Geometry;
using devDept.Graphics;
using LORRAVIA.CSVControls;

namespace LORRAVIA.ImportStructuralElementsFromCSV
{
    /// <summary>
    /// A Line that also holds the color its segment takes when it is passed to
    /// UpdateSegmentByIndex.
    /// </summary>
    public class LineSegmentEntity : Line
    {
        public Color PropertyColor { get; set; }

        public LineSegmentEntity(Point3D startPt, Point3D endPt, Color propertyColor) : base(startPt, endPt) {
            PropertyColor = propertyColor;
        }
    }


    public class PreviewedLineSegmentsCollectionEntity : Entity
    {
        /// <summary>
        /// when a line segment has at least one invalid coordinate, its color (both endpoints) should be InvalidColor
        /// and the coordinates should be added appropriately 
        /// </summary>
        public const int LINE_VERTEX_NUM = 2;
        public const float DefaultPreviewLineWeight = 4f;

        /// <summary>
        /// Marks a segment as not drawn. FinalizeDrawers compares by Color equality, so only this
        /// exact value counts, not some other color that also has zero alpha.
        /// </summary>
        public static readonly Color InvalidColor = Color.Transparent;

        /// <summary>
        /// Must keep the same length as Vertices. Changing either array has no effect on drawing
        /// until FinalizeDrawers rebuilds the renderable copies.
        /// </summary>
        public Color[] VertexColors { get; set; }  // parallel to Vertices 

        /// <summary>
        /// Compact copies of the drawable runs, rebuilt by FinalizeDrawers. Draw sends these, not
        /// Vertices.
        /// </summary>
        private Point3D[] _renderableVertices;
        private Color[] _renderableVertexColors;

        /// <summary>
        /// One entry per run of consecutive drawable segments, each holding a start index into
        /// Vertices and a vertex count.
        /// </summary>
        protected List<Drawer> Drawers { get; } = new List<Drawer>();

        /// <summary>
        /// Copies both arrays, so replacing elements in the caller's arrays does not reach this
        /// entity, then builds the draw data. For example, 6 vertices with 5 colors throws, and so
        /// do 5 vertices.
        /// </summary>
        public PreviewedLineSegmentsCollectionEntity(Point3D[] vertices, Color[] vertexColors) : base(entityNatureType.Curve) { 
            if (vertices == null) {
                throw new ArgumentNullException(nameof(vertices));
            }
            if (vertices.Length % LINE_VERTEX_NUM != 0) {
                throw new ArgumentException($"Vertices length must be a multiple of LINE_VERTEX_NUM ({LINE_VERTEX_NUM}).", nameof(vertices));
            }
            if (vertexColors == null) {
                throw new ArgumentNullException(nameof(vertexColors));
            }
            if (vertices.Length != vertexColors.Length) {
                throw new ArgumentException("Vertices and vertexColors length must match.");
            }

            Vertices = new Point3D[vertices.Length];
            vertices.CopyTo(Vertices, 0);

            VertexColors = new Color[vertexColors.Length];
            vertexColors.CopyTo(VertexColors, 0);

            FinalizeDrawers();
        }

        /// <summary>
        /// Gives every vertex the same color. The array from GetVerticesFromSegments must have even
        /// length or the constructor throws. If color is InvalidColor, nothing is drawn.
        /// </summary>
        public static PreviewedLineSegmentsCollectionEntity CreateFromSegments(IEnumerable<LineSegmentStructuralElementGeometry> segments, Color color, float lineWeight = DefaultPreviewLineWeight) {
            var vertices = LineSegmentStructuralElementCollectionEntityCreator.GetVerticesFromSegments(segments);

            var colors = new Color[vertices.Length];
            for (int i = 0; i < colors.Length; i++) {
                colors[i] = color;
            }

            return new PreviewedLineSegmentsCollectionEntity(vertices, colors) {
                ColorMethod = colorMethodType.byEntity,
                Color = color,
                LineWeightMethod = colorMethodType.byEntity,
                LineWeight = lineWeight,
            };
        }

        /// <summary>
        /// Sets the GL line width from LineWeight, then draws each consecutive pair of renderable
        /// vertices as a line with per-vertex colors.
        /// </summary>
        protected override void Draw(DrawParams data) {
            OpenGL.gl.LineWidth(LineWeight);
            ((GfxEnvironmentParams)data).RenderContext.DrawLines(_renderableVertices, _renderableVertexColors);
        }

        /// <summary>
        /// The constructor copies both arrays and rebuilds the drawers, so the clone's draw data
        /// matches the current colors.
        /// </summary>
        public override object Clone() {
            return new PreviewedLineSegmentsCollectionEntity(Vertices, VertexColors);
        }

        public override devDept.Serialization.EntitySurrogate ConvertToSurrogate() {
            return new devDept.Serialization.EntitySurrogate(this);
        }

        /// <summary>
        /// Computes the box on first use, when either corner is still null; otherwise returns the
        /// stored corners.
        /// </summary>
        public override Point3D[] EstimateBoundingBox(BlockKeyedCollection blocks, LayerKeyedCollection layers) {
            if (BoxMin == null || BoxMax == null) {
                UpdateBoundingBox(null);
            }
            return new Point3D[] { BoxMin, BoxMax };
        }

        /// <summary>
        /// The Draw can't be called if ComputeBoundingBox returns false
        /// called from Entity.UpdateBoundingBox()
        /// </summary>
        protected override bool ComputeBoundingBox(TraversalParams data, out Point3D boxMin, out Point3D boxMax) {
            // Uses every vertex, drawn or not, so the vertices of hidden segments still widen the
            // box.
            Utility.ComputeBoundingBox(data.Transformation, Vertices, out boxMin, out boxMax);
            return true;
        }

        #region utility

        /// <summary>
        /// Segment n owns vertices 2n and 2n+1; for example, segment 3 maps to (6, 7).
        /// </summary>
        private static (int startIdx, int endIdx) GetIndicesBySegmentIndex(int segmentIdx) {
            return (segmentIdx * 2, segmentIdx * 2 + 1);
        }

        private void SetVerticesBySegmentIndex((int startIdx, int endIdx) indices, Point3D startPt, Point3D endPt) {
            Vertices[indices.startIdx] = startPt;
            Vertices[indices.endIdx] = endPt;
        }

        private void SetVertexColorsBySegmentIndex((int startIdx, int endIdx) indices, Color color) {
            VertexColors[indices.startIdx] = color;
            VertexColors[indices.endIdx] = color;
        }

        private bool IsSegmentIndexValid(int segmentIdx) {
            // With 6 colors, segments 0 to 2 pass and segment 3 fails, since 3*2 = 6 is not below
            // 6.
            return segmentIdx >= 0 && segmentIdx * 2 < VertexColors.Length;
        }

        #endregion

        #region public

        /// <summary>
        /// Update this.Vertices[segmentIdx * 2] and this.Vertices[segmentIdx * 2 + 1] vertices based on the Start and End of the given segment
        /// and update this.VertexColors[segmentIdx * 2] and this.VertexColors[segmentIdx * 2 + 1] to match the segment's PropertyColor.
        /// </summary>
        /// <param name="segment">Caution: if invalid make sure to pass null; its colors are then set to InvalidColor</param>
        public void UpdateSegmentByIndex(LineSegmentEntity segment, int segmentIdx) {
            if (!IsSegmentIndexValid(segmentIdx)) {
                throw new ArgumentOutOfRangeException(nameof(segmentIdx));
            }

            var indices = GetIndicesBySegmentIndex(segmentIdx);
            // A null segment keeps its old vertices and only gets InvalidColor, so it is hidden
            // after the next FinalizeDrawers.
            if (segment != null) {
                SetVerticesBySegmentIndex(indices, segment.StartPoint, segment.EndPoint);
                SetVertexColorsBySegmentIndex(indices, segment.PropertyColor);
            } else {
                SetVertexColorsBySegmentIndex(indices, InvalidColor);
            }
        }

        /// <summary>
        /// Update this.VertexColors[segmentIdx * 2] and this.VertexColors[segmentIdx * 2 + 1] to the given color
        /// </summary>
        public void UpdateVertexColorsByIndex(Color color, int segmentIdx) {
            if (!IsSegmentIndexValid(segmentIdx)) {
                throw new ArgumentOutOfRangeException(nameof(segmentIdx));
            }

            var indices = GetIndicesBySegmentIndex(segmentIdx);
            SetVertexColorsBySegmentIndex(indices, color);
        }

        /// <summary>
        /// Walks the colors one segment at a time, checking only the start vertex's color. A
        /// drawable segment opens a run or extends the current one, and an invalid one ends it. For
        /// per-segment colors [A, A, invalid, A] this gives runs (0, 4) and (6, 2), with renderable
        /// arrays of 6 entries.
        /// </summary>
        public void FinalizeDrawers() {
            Drawers.Clear();

            Drawer currDrawer = null;
            int allRenderableCount = 0;
            for (int i = 0; i < VertexColors.Length; i += LINE_VERTEX_NUM) {
                if (VertexColors[i] != InvalidColor) {
                    if (currDrawer == null) {
                        currDrawer = new Drawer(i, LINE_VERTEX_NUM);
                        Drawers.Add(currDrawer);
                    } else {
                        currDrawer.DrawCount += LINE_VERTEX_NUM;
                    }

                    allRenderableCount += LINE_VERTEX_NUM;
                } else if (currDrawer != null) {
                    // Ending the run here makes the next drawable segment start a new Drawer at
                    // its own index.
                    currDrawer = null;
                }
            }

            _renderableVertices = new Point3D[allRenderableCount];
            _renderableVertexColors = new Color[allRenderableCount];

            // Runs are packed back to back, so the gaps left by invalid segments do not appear in
            // the renderable arrays.
            int copyOffset = 0;
            foreach (var drawer in Drawers) {
                Array.Copy(Vertices, drawer.FirstDrawIndex, _renderableVertices, copyOffset, drawer.DrawCount);
                Array.Copy(VertexColors, drawer.FirstDrawIndex, _renderableVertexColors, copyOffset, drawer.DrawCount);

                copyOffset += drawer.DrawCount;
            }
        }
        #endregion

        /// <summary>
        /// A run of drawable vertices. FirstDrawIndex indexes into Vertices and DrawCount is the
        /// vertex count, a multiple of LINE_VERTEX_NUM as FinalizeDrawers builds it.
        /// </summary>
        protected class Drawer
        {
            public Drawer(int firstDrawIndex, int drawCount) {
                FirstDrawIndex = firstDrawIndex;
                DrawCount = drawCount;
            }

            public int FirstDrawIndex { 
                get; 
                set; 
            }

            public int DrawCount { 
                get; 
                set; 
            }
        }
    }

    /// <summary>
    /// Applies a chosen line weight to a view's viewed entity and sets its visibility. It offers no
    /// entities for selection.
    /// </summary>
    public class PreviewedLineSegmentsRenderer : IViewEntitiesRenderable {
        /// <summary>
        /// Write-only from outside; only RenderViewGeometriesByMode reads it.
        /// </summary>
        private float _lineWeight; 
        public float LineWeight {
            set => _lineWeight = value; 
        }

        public PreviewedLineSegmentsRenderer(float lineWeight) {
            _lineWeight = lineWeight;
        }

        public bool AnyEntitiesVisible(GeometryViewModel view) {
            // False for a null view.
            return view != null && view.IsVisible;
        }

        public IEnumerable<Entity> GetSelectableAndVisibleEntities(GeometryNodeView view) {
            return Enumerable.Empty<Entity>();
        }

        /// <summary>
        /// Ignores renderMode and stage. Sets the weight on the viewed entity when there is one,
        /// and asks the viewport layout to redraw whenever one exists.
        /// </summary>
        public void RenderViewGeometriesByMode(CADProjectViewContext viewContext, GeometryNodeView view, IRenderMode renderMode, Stage stage) {
            if (view?.ViewedGeometry?.Entity != null) {
                view.ViewedGeometry.Entity.LineWeight = _lineWeight;
            }
            viewContext?.ViewportLayout?.Invalidate();
        }

        public void SetViewGeometriesVisibility(CADProjectViewContext viewContext, GeometryViewModel view, bool visible, bool invalidViewport) {
            if (view?.ViewedGeometry?.Entity != null) {
                view.ViewedGeometry.Entity.Visible = visible;
            }

            // The viewport is redrawn only when invalidViewport is true.
            if (invalidViewport) {
                viewContext?.ViewportLayout?.Invalidate();
            }
        }
    }

}
