/*
 * Combines a minimal renderer with a custom entity that draws many bolts as one batched line list.
 * The entity keeps full Vertices and VertexColors arrays with two slots per bolt index, and a bolt
 * coloured InvalidColor is hidden. FinalizeDrawers groups runs of consecutive visible bolts into
 * Drawer ranges and copies them into compact renderable arrays, which Draw passes to the render
 * context in one call. Callers must run FinalizeDrawers after any colour or vertex edit before the
 * change appears. The renderer itself only applies its line weight and invalidates the viewport.
 */
using devDept.Graphics;
using System.Collections.Generic;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Serialization;
using OpenGL;
using System.Drawing;
using devDept.Geometry;
using System.Linq;
using System;

namespace LORRAVIA.Bolts
{
    public class PreviewedBoltsRenderer : IViewEntitiesRenderable
    {
        private readonly float _lineWeight;

        public PreviewedBoltsRenderer(float lineWeight)
        {
            _lineWeight = lineWeight;
        }

        public bool AnyEntitiesVisible(GeometryViewModel view)
        {
            return view.IsVisible;
        }

        /// <summary>
        /// Returns no entities, so the previewed bolts are not offered for individual selection.
        /// </summary>
        public IEnumerable<Entity> GetSelectableAndVisibleEntities(GeometryNodeView view)
        {
            return Enumerable.Empty<Entity>();
        }

        public void RenderViewGeometriesByMode(CADProjectViewContext viewContext, GeometryNodeView view, IRenderMode renderMode, Stage stage)
        {
            // The render mode and stage are not used; only the viewed entity's line weight is set
            // before the viewport is invalidated.
            if (view.ViewedGeometry?.Entity != null) view.ViewedGeometry.Entity.LineWeight = _lineWeight;
            viewContext.ViewportLayout?.Invalidate();
        }

        public void SetViewGeometriesVisibility(CADProjectViewContext viewContext, GeometryViewModel view, bool visible, bool invalidViewport)
        {
            view.ViewedGeometry.Entity.Visible = visible;
            if (invalidViewport) viewContext.ViewportLayout?.Invalidate();
        }
    }

    public class PreviewedBoltsCollectionEntity : Entity
    {
        /// <summary>
        /// Transparent serves as the hidden marker, so any bolt given Color.Transparent as its real
        /// colour is also left out.
        /// </summary>
        public static readonly Color InvalidColor = Color.Transparent;
        private Point3D[] _renderableVertices;
        private Color[] _renderableVertexColors;
        public Color[] VertexColors { get; set; }

        protected List<Drawer> Drawers { get; } = new List<Drawer>();

        public const int LINE_VERTEX_NUM = 2;

        public PreviewedBoltsCollectionEntity(Point3D[] vertices, Color[] vertexColors) : base(entityNatureType.Curve)
        {
            if (vertices == null) throw new ArgumentNullException(nameof(vertices));
            if (vertices.Length % 2 != 0) throw new ArgumentException("The size of vertices cannot be odd number.", nameof(vertices));
            if (vertexColors == null) throw new ArgumentNullException(nameof(vertices));
            if (vertices.Length != vertexColors.Length) throw new ArgumentException("The size of vertices and vertices color does not match.");
            
            // The input arrays are copied so later edits by the caller do not reach this entity.
            Vertices = new Point3D[vertices.Length];
            vertices.CopyTo(Vertices, 0);

            VertexColors = new Color[vertexColors.Length];
            vertexColors.CopyTo(VertexColors, 0);

            // Builds the initial renderable arrays; Draw depends on them being non-null.
            FinalizeDrawers();
        }

        protected override void Draw(DrawParams data)
        {
            // Draws only the compact arrays built by FinalizeDrawers, never the full Vertices.
            gl.LineWidth(LineWeight);
            data.RenderContext.DrawLines(_renderableVertices, _renderableVertexColors);
        }

        /// <summary>
        /// The clone rebuilds its own renderable arrays through the constructor.
        /// </summary>
        public override object Clone()
        {
            return new PreviewedBoltsCollectionEntity(Vertices, VertexColors);
        }

        public override EntitySurrogate ConvertToSurrogate()
        {
            return new EntitySurrogate(this);
        }

        public override Point3D[] EstimateBoundingBox(BlockKeyedCollection blocks, LayerKeyedCollection layers)
        {
            // The box is computed lazily on first request if it has not been set yet.
            if (BoxMin == null || BoxMax == null) UpdateBoundingBox();
            return new Point3D[] { BoxMin, BoxMax };
        }

        protected override bool ComputeBoundingBox(TraversalParams data, out Point3D boxMin, out Point3D boxMax)
        {
            // The box covers all vertices, hidden ones included, which is why callers park hidden
            // bolts inside the visible extent.
            Utility.ComputeBoundingBox(data.Transformation, Vertices, out boxMin, out boxMax);
            return true;
        }

        /// <summary>
        /// Example: bolt 3 maps to vertex slots (6, 7).
        /// </summary>
        private static (int startPointIndex, int endPointIndex) GetIndicesByBoltIndex(int boltIdx)
        {
            return (boltIdx * LINE_VERTEX_NUM, boltIdx * LINE_VERTEX_NUM + 1);
        }

        private void SetVerticesByBoltIndex((int startPointIndex, int endPointIndex) indices, Point3D startPt, Point3D endPt)
        {
            Vertices[indices.startPointIndex] = startPt;
            Vertices[indices.endPointIndex] = endPt;
        }

        private void SetVertexColorsByBoltIndex((int startPointIndex, int endPointIndex) indices, Color color)
        {
            VertexColors[indices.startPointIndex] = color;
            VertexColors[indices.endPointIndex] = color;
        }

        private bool IsBoltIndexValid(int boltIdx)
        {
            // Example: with 10 colours, bolt indices 0 to 4 are valid and 5 is rejected.
            return boltIdx >= 0 && (boltIdx * LINE_VERTEX_NUM < VertexColors.Length);
        }
        public void UpdateBoltByIndex(BoltEntity bolt, int boltIdx)
        {
            if (!IsBoltIndexValid(boltIdx)) throw new ArgumentOutOfRangeException(nameof(boltIdx));
            var indices = GetIndicesByBoltIndex(boltIdx);
            // A null bolt only hides the slot; its old vertices are kept.
            if (bolt == null) SetVertexColorsByBoltIndex(indices, InvalidColor);
            else
            {
                SetVerticesByBoltIndex(indices, bolt.StartPoint, bolt.EndPoint);
                SetVertexColorsByBoltIndex(indices, bolt.PropertyColor);
            }
        }
        public void UpdateVertexColorsByIndex(Color color, int boltIdx)
        {
            if (!IsBoltIndexValid(boltIdx)) throw new ArgumentOutOfRangeException(nameof(boltIdx));
            var indices = GetIndicesByBoltIndex(boltIdx);
            SetVertexColorsByBoltIndex(indices, color);
        }

        /// <summary>
        /// Example: with bolts visible, visible, hidden, visible, visible, the loop yields drawers
        /// (0, 4) and (6, 4) and 8 renderable vertices.
        /// </summary>
        public void FinalizeDrawers()
        {
            Drawers.Clear();
            Drawer currDrawer = null;
            var renderableVertCount = 0;
            for (var i = 0; i < VertexColors.Length; i += LINE_VERTEX_NUM)
            {
                if (VertexColors[i] != InvalidColor)
                {
                    if (currDrawer == null)
                    {
                        currDrawer = new Drawer(i, LINE_VERTEX_NUM);
                        Drawers.Add(currDrawer);
                    }
                    else
                    {
                        currDrawer.DrawCount += LINE_VERTEX_NUM;
                    }

                    renderableVertCount += LINE_VERTEX_NUM;
                }
                else if (currDrawer != null)
                {
                    // A hidden bolt ends the current run, so the next visible bolt starts a new
                    // drawer.
                    currDrawer = null;
                }
            }

            _renderableVertices = new Point3D[renderableVertCount];
            _renderableVertexColors = new Color[renderableVertCount];
            // Packs the drawers back to back; the accumulator is the destination offset for each
            // range.
            Drawers.Aggregate(0, (accPrevDrawCount, drawer) =>
            {
                Array.Copy(Vertices, drawer.FirstDrawIndex, _renderableVertices, accPrevDrawCount, drawer.DrawCount);
                Array.Copy(VertexColors, drawer.FirstDrawIndex, _renderableVertexColors, accPrevDrawCount, drawer.DrawCount);
                return accPrevDrawCount += drawer.DrawCount;
            });
        }

        /// <summary>
        /// A range of the full arrays measured in vertices, i.e. two per bolt.
        /// </summary>
        protected class Drawer
        {
            public int FirstDrawIndex { get; set; }
            public int DrawCount { get; set; }
            public Drawer(int firstDrawIndex, int drawCount)
            {
                this.FirstDrawIndex = firstDrawIndex;
                this.DrawCount = drawCount;
            }
        }
    }
}
