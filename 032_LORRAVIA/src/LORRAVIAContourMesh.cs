/*
 * Builds a contour-plot surface mesh entity for the Eyeshot viewport and hands compiling,
 * rendering and drawing to a pluggable renderer. The renderer is either a GDERenderer built from a
 * view context and contour range, or a TextureMappingRenderer built from a contour-range texture
 * plus explicit triangles, points, normals and texture coordinates. UpdateContours merges the
 * inherited column and yield point and triangle lists into one vertex and triangle array before
 * the renderer rebuilds its contour data. Compile recreates the renderer when its resources are
 * invalid. Render, Draw and the edge overrides depend on DrawContours, EnableDrawEdges and the
 * selection state of the wrapped geometry node, with each OpenGL line pass wrapped in
 * PushAttrib/PopAttrib so width and colour do not leak.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Graphics;
using EntityOperators;
using EyeshotExtensions;
using MathNet.Numerics.Distributions;
using OpenGL;
using LORRAVIA.Contour;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Point3D = devDept.Geometry.Point3D;

namespace LORRAVIA
{
    /// <summary>
    /// Extends the contour surface mesh base with renderer selection, draw-mode mapping and outline
    /// and edge drawing; the active renderer lives in _renderer and is replaced, not mutated, when
    /// its resources go stale.
    /// </summary>
    public class LORRAVIAContourMesh : ContourSurfaceMesh
    {
        /// <summary>
        /// Checked by both DrawEdges and DrawSilhouettes; when false, neither draws anything.
        /// </summary>
        private bool _enableDrawEdges = true;
        #region CONSTANTS
        public const int TRIANGLE_VERTICES_COUNT = 3;
        /// <summary>
        /// Width for an idle node; getLineWidth switches to LINE_WIDTH_SELECTED when the node is
        /// selected or highlighted.
        /// </summary>
        public const float LINE_WIDTH = 2f;
        public const float LINE_WIDTH_SELECTED = 4f;
        #endregion

        /// <summary>
        /// Readonly, so only the constructors set it; the texture constructor leaves it unset,
        /// which makes AllowValuesGreaterThanMax and AllowValuesLessThanMin read false.
        /// </summary>
        private readonly ContourRange m_CRange;

        public ContourRange CRange { get { return m_CRange; } }


        protected CADProjectViewContext _viewContext;
        public CADProjectViewContext ViewContext
        {
            get { return _viewContext; }
            set { if (_viewContext != null) _viewContext = value; }
        }

        /// <summary>
        /// Master switch: while false, Render hides the entity, Draw and DrawContourOutline draw
        /// nothing, and GetDrawWorksFromDrawMode ignores DrawMode.
        /// </summary>
        private bool m_drawContours = false;
        public bool DrawContours
        {
            get { return m_drawContours; }
            set { if (m_drawContours != value) m_drawContours = value; }
        }

        /// <summary>
        /// Method to allow for the material of contour edges to be overridden
        /// </summary>        
        public virtual Material getCustomContourLineMaterial()
        {
            //DEFAULT IS TO NOT USE THIS METHOD, however subclasses can overload it to offer more refined custom display outputs
            return null;
        }

        /// <summary>
        /// Turned into DrawWorks flags through s_DrawModeConversionMap each time Render runs.
        /// </summary>
        private ContourDrawMode _contourDrawMode;
        public ContourDrawMode DrawMode
        {
            get { return _contourDrawMode; }
            set { if (_contourDrawMode != value) { _contourDrawMode = value; } }
        }

        public bool EnableDrawEdges
        {
            get { return _enableDrawEdges; }
            set { if (_enableDrawEdges != value) { _enableDrawEdges = value; } }
        }

        /// <summary>
        /// With no contour range both Allow flags read false, and they are passed that way to the
        /// renderer's Compile.
        /// </summary>
        public bool AllowValuesGreaterThanMax
        {
            get
            {
                var range = GetContourRange();
                return range != null && range.AllowGreaterThanMax;
            }
        }

        public bool AllowValuesLessThanMin
        {
            get
            {
                var range = GetContourRange();
                return range != null && range.AllowLessThanMin;
            }
        }

        #region CONTOUR RENDERING MODES
        public static readonly Material CONTOUR_LINE_BLACK = new Material("ContourLineBlack", Color.Black, Color.Black, Color.Black, 0f);

        /// <summary>
        /// Filled once by the static constructor and never replaced afterwards.
        /// </summary>
        private static readonly Dictionary<ContourDrawMode, DrawWorks> s_DrawModeConversionMap = null;

        /// <summary>
        /// The concrete type drives behaviour in clearContours, UpdateContours, Opacity and
        /// CopyFrom; Compile rebuilds a renderer of the same kind when resources are invalid.
        /// </summary>
        protected IContourRenderer _renderer = null;
        #endregion

        /// <summary>
        /// FILLED_OUTLINES and OUTLINES map to CONTOUR_OUTLINE, while POLYGONS maps to OUTLINE, the
        /// flag getShowOutline checks; a mode missing from the map falls back to the default in
        /// GetDrawWorksFromDrawMode.
        /// </summary>
        static LORRAVIAContourMesh()
        {
            s_DrawModeConversionMap = new Dictionary<ContourDrawMode, DrawWorks>()
            {
                { ContourDrawMode.FILLED_OUTLINES, DrawWorks.POLYGON | DrawWorks.CONTOUR_OUTLINE },
                { ContourDrawMode.OUTLINES, DrawWorks.CONTOUR_OUTLINE },
                { ContourDrawMode.POLYGONS, DrawWorks.POLYGON | DrawWorks.OUTLINE }
            };
        }
        #region CONSTRUCTORS/COPY
        /// <summary>
        /// Contour-range path: the GDERenderer receives the base Compile and Draw as callbacks, and
        /// geometry arrives later through UpdateContours.
        /// </summary>
        public LORRAVIAContourMesh(CADProjectViewContext viewContext,
            IGeometryNodeWrapper ed, ContourRange CRange)
        {
            m_CRange = CRange;
            this.EntityData = ed;
            _viewContext = viewContext;

            _renderer = new GDERenderer(_viewContext, base.Compile, base.Draw);
        }


        public LORRAVIAContourMesh(LORRAVIAContourMesh mesh) : base(mesh)
        {
            _viewContext = mesh.ViewContext;
            m_CRange = mesh.GetContourRange();
            this.EntityData = mesh.EntityData;

            // _renderer is still null here, so CopyFrom builds a new renderer matching the
            // source's renderer type instead of copying into an existing one.
            CopyFrom(mesh);
        }

        /// <summary>
        /// Texture-mapping path: geometry, per-vertex normals and texture coordinates are supplied
        /// directly and no contour range is set.
        /// </summary>
        public LORRAVIAContourMesh(CADProjectViewContext viewContext,
            LORRAVIA.Contour.Texture contour_range_texture,
            List<IndexTriangle> mesh_triangles,
            List<Point3D> all_points,
            List<Vector3D> all_normals,
            List<PointF> tex_coords)
        {
            _viewContext = viewContext;
            _renderer = new TextureMappingRenderer(contour_range_texture, base.Render);

            SetGeometry(mesh_triangles, all_points, all_normals, tex_coords);
            // Runs after SetGeometry so the bounding box update sees the new vertices; it also
            // sets regen mode, by-layer colour and the texture material name.
            PrepareRenderingSettings();
        }

        public override Vector3D getOffset(ContourPolygon poly)
        {
            return new Vector3D(0, 0, 0); // probably not needed for 3D case
        }

        public virtual Vector3D GetPolygonOffset(Vector3D normal, int element_id)
        {
            return new Vector3D();
        }
        #endregion

        #region CONTOUR METHODS
        public override ContourRange GetContourRange()
        {
            return m_CRange;
        }

        /// <summary>
        /// The copy constructor has already run CopyFrom with no renderer; this second call finds
        /// the renderer set and takes the _renderer.Copy branch.
        /// </summary>
        public override object Clone()
        {
            LORRAVIAContourMesh m = new LORRAVIAContourMesh(this);
            m.CopyAttributes(this);
            m.CopyFrom(this);
            return m;
        }

        /// <summary>
        /// With no renderer yet, one of the source's kind is built, and the texture branch reads
        /// the current texture from this mesh's view context, so that context must be set;
        /// otherwise the existing renderer copies state from the source's renderer.
        /// </summary>
        public void CopyFrom(LORRAVIAContourMesh other)
        {
            base.CopyFrom(other);

            if(_renderer == null)
            {
                if(other._renderer is GDERenderer)
                {
                    _renderer = new GDERenderer(_viewContext, base.Compile, base.Draw);
                }
                else
                {
                    _renderer = new TextureMappingRenderer(_viewContext.CADViewContext.CurrentContourRangeTexture, base.Render);
                }
            }
            else
            {
                _renderer.Copy(other._renderer);
            }
            
            this.DrawContours = other.DrawContours;
            this.DrawMode = other.DrawMode;
            this.EnableDrawEdges = other.EnableDrawEdges;
        }
        #endregion

        #region MESH AND EDGE METHODS
        /// <summary>
        /// Pairs of indices into _refinedEdgePoints; when non-null, DrawEdges draws these segments
        /// instead of the base edges.
        /// </summary>
        private HashSet<(int,int)> _refinedEdges = null;
        private List<Point3D> _refinedEdgePoints = null;
        private const double EDGE_PATCH_SUGGESTED_ANGLE = 5d; //in degrees
        /// <summary>
        /// Builds a ControlMesh and keeps the edges PatchEdges returns for the given angle in
        /// degrees, 5 by default. The points list is stored by reference, so later changes to it
        /// appear in the drawn edges.
        /// </summary>
        public void GenerateBetterMeshEdges(List<devDept.Geometry.IndexTriangle> triangles, List<Point3D> points, double edge_patch_angle = EDGE_PATCH_SUGGESTED_ANGLE)
        {
            var mesh_control_tool = new ControlMesh(triangles, points, false);
            _refinedEdges = mesh_control_tool.PatchEdges(edge_patch_angle,false,true);
            _refinedEdgePoints = points;
        }
        #endregion

        public override void SectionCut(Plane plane)
        {
            // UpdateContours runs after the base cut so the vertex and triangle arrays are rebuilt
            // from the contour lists.
            base.SectionCut(plane);
            UpdateContours();
        }

        #region CONTOUR METHODS
        /// <summary>
        /// Empties every inherited contour list and the renderer's data; a texture-mapped mesh is
        /// also hidden until ResetGeometry shows it again.
        /// </summary>
        public virtual void clearContours()
        {
            _contourPolygons.Clear();
            _colPoints.Clear();
            _colTris.Clear();
            _yieldPoints.Clear();
            _yieldTris.Clear();
            _renderer?.Clear();
            if (_renderer is TextureMappingRenderer)
            {
                Visible = false;
            }
        }

        /// <summary>
        /// Acts only with a view context and a GDERenderer. Yield points are appended after column
        /// points, so every yield triangle index is shifted by ColPoints.Count: with 10 column
        /// points, yield triangle (0,1,2) becomes (10,11,12).
        /// </summary>
        public virtual void UpdateContours()
        {
            if (_viewContext == null) return;

            if (_renderer is GDERenderer renderer)
            {

                // Ensures a viewport material exists before the triangles are replaced.
                CreateMaterial();

                this.Vertices = ColPoints.Concat(YieldPoints).ToArray();

                var col_tris_as_richtris = ColTris.Select(mt => new RichTriangle(mt.V1, mt.V2, mt.V3));
                IEnumerable<RichTriangle> collapse_tris_as_richtris = null;
                // When YieldTris is null, only the column triangles are used.
                if (YieldTris != null)
                {
                    collapse_tris_as_richtris = YieldTris.Select(mt => new RichTriangle(mt.V1 + ColPoints.Count, mt.V2 + ColPoints.Count, mt.V3 + ColPoints.Count));
                }
                var all_tris_as_richtris = collapse_tris_as_richtris == null ? col_tris_as_richtris : col_tris_as_richtris.Concat(collapse_tris_as_richtris);

                var tris_as_richtris = all_tris_as_richtris.ToArray();

                this.Triangles = tris_as_richtris;

                // Normals are recomputed from the merged triangles because the renderer receives
                // them in the next call.
                UpdateNormals();

                renderer.UpdateContours(_colTris, _yieldTris, _contourPolygons, this.Triangles, Vertices, Normals, this.GetContourRange());

                // Rebuilds the entity's graphics from the new arrays.
                base.Regen(0);
            }
        }
        #region RENDERING METHODS
        /// <summary>
        /// Null whenever the view context or its viewport layout is missing.
        /// </summary>
        protected RenderContextBase RC
        {
            get { return _viewContext?.ViewportLayout?.renderContext; }
        }

        /// <summary>
        /// Compiles the entity's drawing attributes. The result is an array of DrawData: one
        /// per active drawing pass.
        /// </summary>
        public void compile_egds()
        {
            // Unlike Compile, passes no CompileParams and false as the last argument, and does not
            // check or rebuild the renderer first.
            _renderer.Compile(null, ref drawData, this, _viewContext.CADViewContext.ShadingContour, _viewContext.CADViewContext.ShowContourLines,
                AllowValuesGreaterThanMax, AllowValuesLessThanMin,false);
        }

        public override void Compile(CompileParams data)
        {

            
            // The bounding box is computed on demand when either corner is still unset.
            if (this.BoxMin == null || this.BoxMax == null)
            {
                this.UpdateBoundingBoxSafe(null, false);
            }

            //Ensure all necessary resources (such as shaders) for rendering are up-to-date
            if (_renderer == null || !_renderer.AreAllResourcesValid())
            {
                // A stale TextureMappingRenderer is replaced in kind using the view context's
                // current contour-range texture; a null or GDE renderer leads to a new
                // GDERenderer.
                if (_renderer is TextureMappingRenderer)
                {
                    _renderer = new TextureMappingRenderer(_viewContext.CADViewContext.CurrentContourRangeTexture, base.Render);
                }
                else
                {
                    _renderer = new GDERenderer(_viewContext, base.Compile, base.Draw);
                }
            }

            // A compile exception is written to the console and hides the entity instead of
            // propagating into the viewport.
            try
            {
                _renderer.Compile(data, ref drawData, this, _viewContext.CADViewContext.ShadingContour, _viewContext.CADViewContext.ShowContourLines,
                AllowValuesGreaterThanMax, AllowValuesLessThanMin, true);
            }
            catch(Exception e)
            {
                Console.WriteLine(e.Message);
                this.Visible = false;
            }

        }

        /// <summary>
        /// The renderer is disposed after the base and nulled, so a later Compile would build a new
        /// GDERenderer.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            _renderer?.Dispose();
            _renderer = null;
        }


        #endregion

        #region MATERIALS

        /// <summary>
        /// Starts fully opaque; CreateMaterial turns it into the material's diffuse alpha.
        /// </summary>
        private double _opacity = 1;

        public double Opacity
        {
            get => _opacity;
            set
            {
                if(_opacity != value)
                {
                    _opacity = value;
                    if(_renderer is GDERenderer)
                    {
                        this.MaterialName = null; //when we go on to rebuild with new opacity/alpha, reset material name to avoid adding additional default materials
                        CreateMaterial();
                    }
                }
            }
        }

        /// <summary>
        /// Reuses the material named by MaterialName if the viewport holds it; otherwise registers
        /// a uniquely named one whose diffuse alpha is Opacity scaled to 0–255 and clamped, e.g.
        /// 0.5 gives (int)127.5 = 127 and 1.2 gives 306, clamped to 255. Does nothing without a
        /// viewport layout. An existing material keeps its alpha, which is why the Opacity setter
        /// clears MaterialName first.
        /// </summary>
        public void CreateMaterial()
        {
            var vpl = _viewContext?.ViewportLayout;
            if (vpl == null) return;

            string materialName = this.MaterialName;
            Material material;
            if (materialName == null || !vpl.Materials.TryGetValue(materialName, out material))
            {
                // Create contour surface material
                materialName = "ContourSurfaceMeshMaterial_" + Guid.NewGuid().ToString();
                material = new Material(materialName);
                material.Description = "Material for contour surface";
                int alpha = (int)(Opacity * 255.0);
                if (alpha > 255) alpha = 255;
                if (alpha < 0) alpha = 0;
                material.Diffuse = Color.FromArgb(alpha, 0, 0, 0);
                vpl.Materials.AddOrReplace(material);
            }

            this.MaterialName = materialName;
        }

        /// <summary>
        /// Renderer shader setup runs before the base's.
        /// </summary>
        protected override void SetShader(DrawParams d)
        {
            _renderer.SetShader(d);
            base.SetShader(d);
        }
        #endregion

        #region CAD ENTITY DRAWING/RENDERING CONTROLS

        /// <summary>
        /// Skipped during a rebuild. With contours off or invalid renderer resources the entity is
        /// hidden instead of drawn; otherwise DrawMode becomes DrawWorks flags for the renderer,
        /// and the outline is drawn with its colour set when those flags include OUTLINE.
        /// </summary>
        protected override void Render(RenderParams data)
        {
            if (is_rebuilding) return;
            if (!DrawContours || !IsMeshRenderable())
            {
                this.Visible = false;
                return;
            }

            var material_shading = _viewContext?.DefaultDisplaySettings?.ViewportLayoutParams?.MaterialShading;
            var draw_works = GetDrawWorksFromDrawMode(DrawMode);
            _renderer.Render(data, draw_works, this, material_shading);

            if (getShowOutline(draw_works))
            {
                drawOutline(true);
            }
        }

        protected override void Draw(DrawParams data)
        {
            if (is_rebuilding) return;
            if (DrawContours == true)
            {
                var material_shading = _viewContext?.DefaultDisplaySettings?.ViewportLayoutParams?.MaterialShading;
                // base.Draw is passed so the renderer can invoke the base drawing itself.
                _renderer.Draw(data, base.Draw, material_shading);
            }
        }

        protected void DrawContourOutline(DrawParams data)
        {
            if (is_rebuilding) return;
            if (DrawContours == true)
            {
                var material_shading = _viewContext?.DefaultDisplaySettings?.ViewportLayoutParams?.MaterialShading;
                _renderer.DrawContourOutline(data, material_shading, this);
            }
        }

        protected override void DrawForSelection(GfxDrawForSelectionParams data)
        {
            // The outline is drawn without setting a colour, leaving the colour the selection pass
            // has in effect.
            base.DrawForSelection(data);
            drawOutline(false);
        }

        protected override void DrawSelected(DrawParams drawParams)
        {
            base.DrawSelected(drawParams);
        }

        protected override void DrawFlat(DrawParams drawParams)
        {
            base.DrawFlat(drawParams);
        }

        protected override void DrawFlatSelected(DrawParams drawParams)
        {
            base.DrawFlatSelected(drawParams);
        }

        protected override void DrawWireframe(DrawParams drawParams)
        {
            base.DrawWireframe(drawParams);
        }

        protected override void DrawForSelectionWireframe(GfxDrawForSelectionParams data)
        {
            base.DrawForSelectionWireframe(data);
            drawOutline(false);
        }

        protected override void DrawWireframeSelected(DrawParams drawParams)
        {
            base.DrawWireframeSelected(drawParams);
        }

        /// <summary>
        /// getLineColour(false) is transparent unless the node is selected or highlighted, so edges
        /// appear only in those states.
        /// </summary>
        protected override void DrawEdges(DrawParams d)
        {
            if (!EnableDrawEdges) return;
                var c = getLineColour(false);
            if (0 < c.A)
            {
                gl.PushAttrib(gl.GL_CURRENT_BIT | gl.GL_LINE_BIT);
                gl.LineWidth(getLineWidth());
                gl.Color4ub(c.R, c.G, c.B, c.A);
                //instead of rendering the conventional edges, we render our precomputed refined edges to avoid creating 'point' artifacts where mesh trucated
                if (_refinedEdges != null)
                {
                    // Each refined edge becomes one GL_LINES segment between its two stored
                    // points.
                    gl.PushMatrix();
                    gl.Begin(gl.GL_LINES);                                        
                    foreach(var edge_points in _refinedEdges)
                    {
                        var p1 = _refinedEdgePoints[edge_points.Item1];
                        var p2 = _refinedEdgePoints[edge_points.Item2];
                        gl.Vertex3d(p1.X, p1.Y, p1.Z);
                        gl.Vertex3d(p2.X, p2.Y, p2.Z);
                    }
                    gl.End();                    
                    gl.PopMatrix();
                }
                else
                {
                    base.DrawEdges(d);
                }

                gl.PopAttrib();
            }
        }

        /// <summary>
        /// Same colour rule as DrawEdges, but not gated by EnableDrawEdges.
        /// </summary>
        protected override void DrawIsocurves(DrawParams d)
        {
            var c = getLineColour(false);
            if (0 < c.A)
            {
                gl.PushAttrib(gl.GL_CURRENT_BIT | gl.GL_LINE_BIT);
                gl.LineWidth(getLineWidth());
                gl.Color4ub(c.R, c.G, c.B, c.A);
                base.DrawIsocurves(d);
                gl.PopAttrib();
            }

        }

        /// <summary>
        /// Same gating as DrawEdges, but always draws the base silhouettes.
        /// </summary>
        protected override void DrawSilhouettes(DrawSilhouettesParams data)
        {
            if (!EnableDrawEdges) return;
                var c = getLineColour(false);
            if (0 < c.A)
            {
                gl.PushAttrib(gl.GL_CURRENT_BIT | gl.GL_LINE_BIT);
                gl.LineWidth(getLineWidth());
                gl.Color4ub(c.R, c.G, c.B, c.A);
                base.DrawSilhouettes(data);
                gl.PopAttrib();
            }
        }

        /// <summary>
        /// Per contour interval, draws the polygon segments flagged as contour boundaries in that
        /// interval's colour, shifted by getOffset. Segment i joins vertices i and i+1, so a
        /// polygon of n vertices gives at most n-1 segments and none back to vertex 0. Returns
        /// early with no range, no polygons or an empty stage distribution.
        /// </summary>
        protected void drawContouredOutlineSurface(devDept.Eyeshot.Camera camera)
        {
            var CRange = GetContourRange();
            if (CRange == null || _contourPolygons == null) return;
            if (CRange.ThisStageDistr.num_data == 0 || _contourPolygons.Count == 0) return;
            gl.PushAttrib(gl.GL_CURRENT_BIT | gl.GL_LINE_BIT);
            gl.Disable(gl.GL_LIGHTING);

            foreach (var key in _contourPolygons.Keys)
            {
                var polys = _contourPolygons[key];
                System.Windows.Media.Color color = CRange.getColourForIntervalIndex(key);
                gl.Color4ub(color.R, color.G, color.B, color.A);
                foreach (var poly in polys)
                {
                    var offset = getOffset(poly);
                    gl.Begin(gl.GL_LINES);
                    for (int i = 0; i < poly.Vertices.Length - 1; i++)
                    {
                        if (poly.IsContourBoundary[i])
                        {
                            var p1 = poly.Vertices[i] + offset;
                            var p2 = poly.Vertices[i + 1] + offset;
                            gl.Vertex3d(p1.X, p1.Y, p1.Z);
                            gl.Vertex3d(p2.X, p2.Y, p2.Z);
                        }
                    }
                    gl.End();
                }
            }
            gl.PopAttrib();
        }
        #endregion
        #endregion

        #region OUTLINE METHODS

        /// <summary>
        /// Single-slot list reused by getOutline; each call overwrites slot 0, which may hold null.
        /// </summary>
        protected List<IReadOnlyList<Point3D>> _defaultOutlineList = new List<IReadOnlyList<Point3D>>(1) { null };

        /// <summary>
        /// Returns an outline in the form of a list of continuous lines, where each line is
        /// represented as a series of points on that line, in XY plane. By default, returns the
        /// value specified within the EntityData as the GeometryNode. Override this method to 
        /// define a custom outline. This does not necessarily need to be a simplified outline
        /// as well - the outline preparation method will be called where required. 
        /// </summary>
        public virtual IReadOnlyList<IReadOnlyList<Point3D>> getOutline()
        {
            // Null when EntityData is not a geometry wrapper or its node is not a QueryNode;
            // drawOutline skips null entries.
            _defaultOutlineList[0] = ((EntityData as IGeometryNodeWrapper)?.GeometryNode as QueryNode)?.Outline;
            return _defaultOutlineList;
        }
        /// <summary>
        /// Returns whether or not the outline should be displayed for the given draw works.
        /// By default, is DrawWorks.OUTLINE.
        /// </summary>
        public virtual bool getShowOutline(DrawWorks draw_works)
        {
            return (draw_works & DrawWorks.OUTLINE) != 0;
        }

        /// <summary>
        /// Needs a positive width and a colour with alpha above zero; getLineColour(true) gives
        /// black for an idle node, so the outline shows unless no node is wrapped. Each entry is
        /// drawn with lighting off as a closed GL_LINE_LOOP.
        /// </summary>
        protected void drawOutline(bool setColour)
        {
            float width = getLineWidth();
            if (0 < width)
            {
                var c = getLineColour(true);
                if (0 < c.A)
                {
                    var outline =
                        getOutline();
                    if (outline == null || !outline.Any()) return;
                    gl.PushAttrib(gl.GL_LINE_BIT | gl.GL_LIGHTING_BIT);
                    gl.LineWidth(width);
                    gl.Disable(gl.GL_LIGHTING);
                    // Selection passes pass false to keep the colour already set.
                    if (setColour)
                    {
                        gl.Enable(gl.GL_COLOR_MATERIAL);
                        gl.Color4ub(c.R, c.G, c.B, c.A);
                    }
                    for (int i = 0; i < outline.Count; i++)
                    {
                        if (outline[i] != null)
                        {
                            gl.Begin(gl.GL_LINE_LOOP);
                            for (int j = 0; j < outline[i].Count; j++)
                            {
                                gl.Vertex3d(outline[i][j].X, outline[i][j].Y, outline[i][j].Z);
                            }
                            gl.End();
                        }
                    }
                    gl.PopAttrib();
                }
            }
        }

        /// <summary>
        /// Returns a colour that should be used to display the object's outline. Based on 
        /// whether the object is selected or highlighted, 
        /// the value of drawIfIdle is returned if the object is 
        /// neither. Override this method for custom colourings.
        /// </summary>
        /// <param name="drawIfIdle">Determines if the method should only return a colour if 
        /// idle - when false returns Colors.TransparentBlack</param>
        /// <returns></returns>
        public virtual Color getLineColour(bool drawIfIdle)
        {

            // Transparent black means draw nothing; selection wins over highlight, and idle black
            // is returned only when drawIfIdle is true.
            Color color = Color.FromArgb(0, 0, 0, 0);
            var wrapper = EntityData as IGeometryNodeWrapper;
            GeometryNode node = wrapper?.GeometryNode;
            if (node == null)
            {
                return color;
            }

            if (node.IsSelected)
            {
                color = ColourManagement.SELECTED_COLOUR;
            }
            else if (node.IsHighlighted)
            {
                color = ColourManagement.HIGHLIGHT_COLOUR;
            }
            else if (drawIfIdle)
            {
                color = Color.Black;
            }

            return color;
        }

        /// <summary>
        /// Returns the specified width of the plot outline. Implement this method
        /// to customise the line width behavior of the plot.
        /// </summary>
        /// <returns></returns>
        public virtual float getLineWidth()
        {
            // E.g. a highlighted node gives 4 and an idle or unwrapped one gives 2.
            float width = LINE_WIDTH;
            var wrapper = EntityData as IGeometryNodeWrapper;
            GeometryNode node = wrapper?.GeometryNode;
            if (node == null)
            {
                return width;
            }

            if (node.IsSelected || node.IsHighlighted)
            {
                width = LINE_WIDTH_SELECTED;
            }
            return width;
        }
        #endregion

        #region HELPER METHODS
        /// <summary>
        /// Without DrawContours the result is OUTLINE whatever the mode; with it, a mapped mode
        /// uses its entry and an unmapped one gets POLYGON | OUTLINE. E.g. OUTLINES gives
        /// CONTOUR_OUTLINE only, so Render skips drawOutline.
        /// </summary>
        private DrawWorks GetDrawWorksFromDrawMode(ContourDrawMode draw_mode)
        {            
            var draw_works = DrawContours ? DrawWorks.POLYGON | DrawWorks.OUTLINE : DrawWorks.OUTLINE;
            if (s_DrawModeConversionMap.ContainsKey(draw_mode) && DrawContours)
            {
                draw_works = s_DrawModeConversionMap[draw_mode];
            }

            return draw_works;
        }

        /// <summary>
        /// Sets regenerate-and-compile mode and by-layer colour, and points MaterialName at the
        /// texture's contour-range material.
        /// </summary>
        private void PrepareRenderingSettings()
        {
            this.Opacity = 1.0;
            base.UpdateBoundingBox(null);
            this.RegenMode = regenType.RegenAndCompile;
            this.ColorMethod = colorMethodType.byLayer;
            this.MaterialName = LORRAVIA.Contour.Texture.ContourRangeMaterialName;
        }
        /// <summary>
        /// Render hides the entity when this check fails.
        /// </summary>
        private bool IsMeshRenderable()
        {
            return _renderer.AreAllResourcesValid();
        }

        /// <summary>
        /// Takes the cross product of the first two edges and flips it when its dot product with
        /// the vector built from vertexLocations[0] and mesh_centroid is negative, so the chosen
        /// side no longer depends on winding. E.g. (0,0,0), (1,0,0), (0,1,0) give e1 (1,0,0), e2
        /// (0,1,0) and cross (0,0,1) before that check.
        /// </summary>
        public static Vector3D getTriangleNormal(Point3D[] vertexLocations, Point3D mesh_centroid)
        {
            Vector3D e1 = vertexLocations[1] - vertexLocations[0];
            Vector3D e2 = vertexLocations[2] - vertexLocations[0];
            Vector3D normalSurfaceMesh = Vector3D.Cross(e1, e2);
            normalSurfaceMesh.Normalize();
            Vector3D vrtxLocMinusCntr = new Vector3D(vertexLocations[0], mesh_centroid);

            if (Vector3D.Dot(vrtxLocMinusCntr, normalSurfaceMesh) < 0)
                normalSurfaceMesh = -1 * normalSurfaceMesh;
            return normalSurfaceMesh;
        }

        /// <summary>
        /// Copies each list into an array; the normals and texture coordinates are meant to be one
        /// per point, and only ResetGeometry checks this.
        /// </summary>
        protected void SetGeometry(List<IndexTriangle> mesh_triangles,
            List<Point3D> all_points,
            List<Vector3D> all_normals,
            List<PointF> tex_coords)
        {
            this.Triangles = mesh_triangles.ToArray();
            this.Vertices = all_points.ToArray();
            this.Normals = all_normals.ToArray();
            this.TextureCoords = tex_coords.ToArray();
        }

        /// <summary>
        /// Bad input hides the entity and keeps the old geometry and renderer. Otherwise the old
        /// renderer is cleared and replaced by a texture renderer for the new texture, the arrays
        /// are replaced, and Regen(0) rebuilds before the entity is shown.
        /// </summary>
        public void ResetGeometry(LORRAVIA.Contour.Texture contour_range_texture,
            List<IndexTriangle> mesh_triangles,
            List<Point3D> all_points,
            List<Vector3D> all_normals,
            List<PointF> tex_coords)
        {
            if (!AreGeometryInputsValid(mesh_triangles, all_points, all_normals, tex_coords))
            {
                this.Visible = false;
                return;
            }

            // Destroy the old rendering resources so they get recreated when rendering
            if (_renderer != null)
            {
                _renderer.Clear();
                _renderer = null;
            }
            _renderer = new TextureMappingRenderer(contour_range_texture, base.Render);

            SetGeometry(mesh_triangles, all_points, all_normals, tex_coords);
            
            Regen(0);
            this.Visible = true;
        }

        /// <summary>
        /// Needs at least one triangle and one point, plus exactly one normal and one texture
        /// coordinate per point, e.g. 4 points need 4 of each; triangle indices are not
        /// range-checked.
        /// </summary>
        private bool AreGeometryInputsValid(List<IndexTriangle> mesh_triangles, List<Point3D> all_points, List<Vector3D> all_normals, List<PointF> tex_coords)
        {
            if (mesh_triangles == null || !mesh_triangles.Any())
            {
                return false;
            }

            if (all_points == null || !all_points.Any())
            {
                return false;
            }
            if (all_normals == null || all_normals.Count != all_points.Count)
            {
                return false;
            }

            if (tex_coords == null || tex_coords.Count != all_points.Count)
            {
                return false;
            }

            return true;
        }
        #endregion
    }
}
