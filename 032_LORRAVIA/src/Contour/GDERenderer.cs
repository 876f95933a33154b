/*
 * Draws a contour mesh by grouping its triangles by RGB colour into graphics data objects, one per
 * distinct colour. Normal and yield triangles are kept in separate maps, and a third map holds
 * contour outline lines keyed by interval colour. UpdateContours rebuilds everything in a fixed
 * order: it creates one object per colour, assigns each triangle index to its colour's object,
 * compiles the triangle buffers and then builds the outline line buffers. Render draws the filled
 * polygons, the outlines or both, depending on the DrawWorks flags, through the viewport's render
 * context.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Graphics;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace LORRAVIA.Contour
{
    public class GDERenderer : IContourRenderer
    {
        /// <summary>
        /// Outline line data keyed by interval colour, filled by UpdateLineContours and drawn by
        /// DrawContourOutline.
        /// </summary>
        private Dictionary<Tuple<byte, byte, byte>, EntityOperators.GDE> _colr2_gde_outlines;

        public delegate void BaseCompileFunction(CompileParams data);

        /// <summary>
        /// Filled-triangle data keyed by RGB with alpha left out; each entry's Ts holds indices
        /// into the triangle list passed to CompileGDEs.
        /// </summary>
        private Dictionary<Tuple<byte, byte, byte>, EntityOperators.GDE> _colr2_gde;
        /// <summary>
        /// Same as _colr2_gde but for yield triangles, whose indices follow all of the colour
        /// triangles in that list.
        /// </summary>
        private Dictionary<Tuple<byte, byte, byte>, EntityOperators.GDE> _yield_colr2_gde;
        private readonly BaseCompileFunction _compile_function;
        private readonly BaseDrawFunction _draw_function;
        private CADProjectViewContext _view_context;
        // Set by CopyGDEs, whose graphics data the source renderer still draws, so the next
        // UpdateContours replaces them without disposing them.
        private bool _shares_gdes;

        public GDERenderer(CADProjectViewContext view_context, BaseCompileFunction compile_function, BaseDrawFunction draw_function)
        {
            _colr2_gde = new Dictionary<Tuple<byte, byte, byte>, EntityOperators.GDE>();
            _colr2_gde_outlines = new Dictionary<Tuple<byte, byte, byte>, EntityOperators.GDE>();
            _yield_colr2_gde = new Dictionary<Tuple<byte, byte, byte>, EntityOperators.GDE>();

            _view_context = view_context;
            _compile_function = compile_function;
            _draw_function = draw_function;
        }

        /// <summary>
        /// Rebuilds the triangle buffers from the mesh's own triangles, vertices and normals,
        /// reusing the colour grouping set by the last UpdateContours; the base compile function
        /// runs first only when requested.
        /// </summary>
        public void Compile(CompileParams data, ref EntityGraphicsData draw_data, LORRAVIAContourMesh mesh, bool shaded, bool draw_contour_lines, bool allow_values_greater_than_max, bool allow_values_less_than_min, bool compile_base_function = false)
        {
            if (mesh == null) 
            {
                Console.WriteLine("Input parameters are invalid.");
                return; 
            }

            if (compile_base_function)
            {
                _compile_function(data);
            }

            CompileGDEs(mesh.Triangles, mesh.Vertices, mesh.Normals);
        }

        public void SetShader(DrawParams data)
        {
        }

        /// <summary>
        /// Null when there is no view context or viewport layout, in which case the compile helpers
        /// return without doing anything.
        /// </summary>
        private RenderContextBase RC => _view_context?.ViewportLayout?.renderContext;

        public void Render(RenderParams data, DrawWorks draw_works, LORRAVIAContourMesh mesh, CADMaterialShadingSettings settings)
        {
            if (mesh == null || settings == null) 
            {
                Console.WriteLine("Input parameters are invalid.");
                return; 
            }

            // The flags are tested independently, so one call can draw both polygons and outlines,
            // with the polygons first.
            if ((draw_works & DrawWorks.POLYGON) != 0)
            {
                Draw(data, _draw_function, settings);
            }
            if ((draw_works & DrawWorks.CONTOUR_OUTLINE) != 0)
            {
                DrawContourOutline(data, settings, mesh);
            }
        }

        public void Draw(DrawParams data, BaseDrawFunction draw_function, CADMaterialShadingSettings settings)
        {
            if (settings == null)
            {
                return;
            }

            // Works on a clone of the context's current material; drawing stops here if the clone
            // is not a Material.
            var mat = RC.CurrentMaterial.Clone() as Material;

            if (mat == null)
            {
                return;
            }

            // The base drawing runs before the contour fills, and the yield fills are drawn after
            // the normal fills, all with the stencil flag set.
            draw_function(data);

            foreach (var gde in this._colr2_gde.Values)
            {
                DrawGDEs(gde, mat, settings, true);
            }

            foreach (var yield_gde in this._yield_colr2_gde.Values)
            {
                DrawGDEs(yield_gde, mat, settings, true);
            }
        }

        public void Dispose()
        {
            DisposeGDEs();
        }

        /// <summary>
        /// Copies the maps but not the graphics data objects in them, which both renderers then
        /// hold.
        /// </summary>
        private void CopyGDEs(GDERenderer other)
        {
            this._colr2_gde = new Dictionary<Tuple<byte, byte, byte>, EntityOperators.GDE>(other._colr2_gde);
            this._colr2_gde_outlines = new Dictionary<Tuple<byte, byte, byte>, EntityOperators.GDE>(other._colr2_gde_outlines);
            this._yield_colr2_gde = new Dictionary<Tuple<byte, byte, byte>, EntityOperators.GDE>(other._yield_colr2_gde);
            _view_context = other._view_context;
            _shares_gdes = true;
        }

        /// <summary>
        /// Disposes the fill and yield objects but leaves them in their maps.
        /// </summary>
        public void DisposeGDEs()
        {
            foreach (var gde in this._colr2_gde.Values)
            {
                gde.Dispose();
            }
            foreach (var gde in this._yield_colr2_gde.Values)
            {
                gde.Dispose();
            }
        }

        /// <summary>
        /// Each object is disposed and then recompiled from its own triangle indices, so the
        /// triangles list must be the one those indices were built against.
        /// </summary>
        private void CompileGDEs(IList<IndexTriangle> triangles, IList<Point3D> vertices, IList<Vector3D> normals)
        {
            this.DisposeGDEs();

            foreach (var gde in this._colr2_gde.Values)
            {
                CompileGED(gde.Ts, gde, triangles, vertices, normals);
            }

            foreach (var gde in this._yield_colr2_gde.Values)
            {
                CompileGED(gde.Ts, gde, triangles, vertices, normals);
            }
        }

        private void CompileGED(IEnumerable<int> mtids, EntityGraphicsData egd, IList<IndexTriangle> triangles, IList<Point3D> vertices, IList<Vector3D> normals)
        {
            if (RC == null || mtids == null || egd == null)
            {
                return;
            }

            var vbo = EntityOperators.GraphicsUtility.CreateVBOForTriangles(mtids, triangles, vertices, normals);
            if (vbo != null)
            {
                RC.CompileVBO(egd, EntityOperators.GraphicsUtility.DrawFacesCallback, vbo);
            }
        }
        
        /// <summary>
        /// Starts new maps with one object per distinct RGB colour; alpha is dropped because each
        /// colour is rebuilt from R, G and B only. The old objects are disposed first unless they
        /// were copied from another renderer.
        /// </summary>
        private void UpdateGDEColors(IReadOnlyList<ColorTriangle> colTri, IReadOnlyList<ColorTriangle> yield_tris)
        {
            if (colTri == null)
            {
                return;
            }

            if (!_shares_gdes) this.DisposeGDEs();
            this._colr2_gde.Clear();
            foreach (var mt in colTri)
            {
                this.AddToGDE(Color.FromArgb(mt.R, mt.G, mt.B));
            }

            _yield_colr2_gde.Clear();
            if (yield_tris != null)
            {
                foreach (var mt in yield_tris)
                {
                    AddToYieldGDE(Color.FromArgb(mt.R, mt.G, mt.B));
                }
            }
        }

        /// <summary>
        /// Fills each colour object's index list: colour triangle i gets index i and yield triangle
        /// i gets mts.Count + i. Example: with 10 colour triangles, yield triangle 2 becomes index
        /// 12, so the triangle list must hold the colour triangles first and then the yield
        /// triangles. Triangles whose colour has no object are skipped.
        /// </summary>
        private void SetupColr2GDE(IReadOnlyList<ColorTriangle> mts, IReadOnlyList<ColorTriangle> yield_mts)
        {
            if (mts == null)
            {
                return;
            }

            for (int i = 0; i < mts.Count; ++i)
            {
                var key = MakeColourKey(mts[i]);
                if (key == null || !this._colr2_gde.TryGetValue(key, out var gde) || gde == null)
                {
                    continue;
                }

                gde.Ts.Add(i);
            }

            if (yield_mts != null)
            {
                for (int i = 0; i < yield_mts.Count; ++i)
                {
                    var key = MakeColourKey(yield_mts[i]);
                    if (key == null || !this._yield_colr2_gde.TryGetValue(key, out var gde) || gde == null)
                    {
                        continue;
                    }

                    gde.Ts.Add(mts.Count + i);
                }
            }
        }

        /// <summary>
        /// Rebuilds the outline line buffers from each interval's contour polygons; with no range,
        /// no range data or no polygons, the old outlines are dropped and nothing is drawn.
        /// </summary>
        private void UpdateLineContours(ContourRange range, IReadOnlyDictionary<int, List<ContourPolygon>> contour_polygons)
        {
            foreach (var outline_gde in this._colr2_gde_outlines.Values)
            {
                if (!_shares_gdes) outline_gde.Dispose();
            }
            this._colr2_gde_outlines.Clear();

            if (range == null || contour_polygons == null || range.ThisStageDistr.num_data == 0 || contour_polygons.Count == 0)
            {
                return;
            }

            // vertBase is the index in vertices of the first point of the current polygon copy,
            // used to turn local edge indices into global ones.
            int numVerts = 0;
            int vertBase = 0;
            foreach (var pair in contour_polygons)
            {
                foreach (var poly in pair.Value)
                {
                    numVerts += poly.Vertices.Length;
                }
            }

            var vertices = new List<Point3D>(numVerts);

            foreach (var pair in contour_polygons)
            {
                var intervalColr = range.getColourForIntervalIndex(pair.Key);

                EntityOperators.GDE contourGDE = null;

                // Intervals that share a colour add their edges to the same outline object.
                var key = new Tuple<byte, byte, byte>(intervalColr.R, intervalColr.G, intervalColr.B);

                this._colr2_gde_outlines.TryGetValue(key, out contourGDE);

                if (contourGDE == null)
                {
                    contourGDE = new EntityOperators.GDE(
                        InfoFile.MediaColorToSystemColor(intervalColr),
                        InfoFile.MediaColorToSystemColor(intervalColr),
                        InfoFile.MediaColorToSystemColor(intervalColr));

                    this._colr2_gde_outlines.Add(key, contourGDE);
                }

                foreach (var poly in pair.Value)
                {
                    for (int i = 0; i < poly.Vertices.Length; ++i)
                    {
                        // Each polygon is emitted twice, shifted 0.005 along and against its
                        // normal, giving one line on each side of the surface. Only vertices
                        // flagged as a contour boundary start an edge to the next vertex, and the
                        // last vertex never starts one. Example: a first polygon of 4 points uses
                        // indices 0-3 for its front copy and 4-7 for its back copy, and the next
                        // polygon starts at 8.
                        var temp_vert = poly.Vertices[i] + 0.005 * poly.Normal;
                        vertices.Add(temp_vert);
                        if (i != poly.Vertices.Length - 1 && poly.IsContourBoundary[i])
                        {
                            contourGDE.Edges.Add((vertBase + i, vertBase + i + 1));
                        }
                    }

                    vertBase += poly.Vertices.Length;

                    for (int i = 0; i < poly.Vertices.Length; ++i)
                    {
                        var temp_vert = poly.Vertices[i] - 0.005 * poly.Normal;
                        vertices.Add(temp_vert);
                        if (i != poly.Vertices.Length - 1 && poly.IsContourBoundary[i])
                        {
                            contourGDE.Edges.Add((vertBase + i, vertBase + i + 1));
                        }
                    }

                    vertBase += poly.Vertices.Length;
                }
            }

            // Each edge becomes two consecutive points in the list that is compiled into that
            // colour's line buffer.
            foreach (var contour_jom in this._colr2_gde_outlines.Values)
            {
                var jomEdges = new List<Point3D>(contour_jom.Edges.Count * 2);

                foreach (var edge in contour_jom.Edges)
                {
                    jomEdges.Add(vertices[edge.Item1]);
                    jomEdges.Add(vertices[edge.Item2]);
                }

                CompileLineEgd(jomEdges, contour_jom);
            }
        }

        /// <summary>
        /// Ignores a colour that is already present, so duplicate colours among the triangles share
        /// one object.
        /// </summary>
        private void AddToGDE(Color colr)
        {
            var key = MakeColourKey(colr);
            if (this._colr2_gde != null && !this._colr2_gde.ContainsKey(key))
            {
                this._colr2_gde.Add(key, new EntityOperators.GDE(colr, colr, colr));
            }
        }

        private void AddToYieldGDE(Color colr)
        {
            var key = MakeColourKey(colr);
            if (this._yield_colr2_gde != null && !this._yield_colr2_gde.ContainsKey(key))
            {
                this._yield_colr2_gde.Add(key, new EntityOperators.GDE(colr, colr, colr));
            }
        }
        
        private void CompileLineEgd(IEnumerable<Point3D> verts, EntityGraphicsData egd)
        {
            if (RC == null || verts == null || egd == null)
            {
                return;
            }

            var vbo = EntityOperators.GraphicsUtility.CreateVBOForEdges(verts.ToArray());
            if (vbo != null)
            {
                RC.CompileVBO(egd, EntityOperators.GraphicsUtility.DrawEdgesCallback, vbo);
            }
        }

        /// <summary>
        /// Empties all three maps without disposing anything.
        /// </summary>
        public void Clear()
        {
            this._colr2_gde.Clear();
            this._colr2_gde_outlines.Clear();
            this._yield_colr2_gde.Clear();
        }

        /// <summary>
        /// Uses the mesh's custom contour line material when it has one, else a clone of the
        /// current material. The line width is set to the mesh's weight for the outlines and
        /// restored afterwards, and outlines are drawn without the stencil flag.
        /// </summary>
        public void DrawContourOutline(DrawParams data, CADMaterialShadingSettings settings, LORRAVIAContourMesh mesh)
        {
            if (settings == null || mesh == null)
            {
                return;
            }

            Material mat = null;
            Material mat_feature = mesh.getCustomContourLineMaterial();
            if (mat_feature == null)
            {
                mat = RC.CurrentMaterial.Clone() as Material;
                if (mat == null)
                {
                    return;
                }
            }
            else
            {
                mat = mat_feature;
            }

            float orig_line_width = RC.CurrentLineWidth;

            RC.SetLineSize(mesh.LineWeight, false);
            foreach (var gde in this._colr2_gde_outlines.Values)
            {
                DrawGDEs(gde, mat, settings, false);
            }
            RC.SetLineSize(orig_line_width, false);
        }

        private void DrawGDEs(EntityOperators.GDE gde, Material mat, CADMaterialShadingSettings settings, bool use_stencil)
        {
            // The black contour line material is compared by reference and drawn as it is; any
            // other material is shaded with the object's face colour and the material's own alpha.
            if(mat != LORRAVIAContourMesh.CONTOUR_LINE_BLACK)
            {
                CADMaterialShadingSettings.ApplyShadingSettingsToMaterial(ref mat, settings, gde.FaceColr, mat.Diffuse.A);
            }

            EntityOperators.GraphicsUtility.DrawMaterialGraphicsData(RC, gde, mat, use_stencil);
        }

        /// <summary>
        /// Does nothing when other is a different renderer type.
        /// </summary>
        public void Copy(IContourRenderer other)
        {
            if (other is GDERenderer gde_r)
            {
                CopyGDEs(gde_r);
            }
        }

        public void UpdateContours(
            IReadOnlyList<ColorTriangle> color_triangles,
            IReadOnlyList<ColorTriangle> yield_triangles,
            IReadOnlyDictionary<int, List<ContourPolygon>> contour_polygons,
            IList<IndexTriangle> triangles,
            IList<Point3D> vertices,
            IList<Vector3D> normals,
            ContourRange range)
        {
            // The order matters: colour objects must exist before indices are assigned, and
            // indices must be assigned before buffers are compiled; afterwards this renderer owns
            // its objects again.
            this.UpdateGDEColors(color_triangles, yield_triangles);
            this.SetupColr2GDE(color_triangles, yield_triangles);
            this.CompileGDEs(triangles, vertices, normals);
            this.UpdateLineContours(range, contour_polygons);
            _shares_gdes = false;
        }

        private Tuple<byte, byte, byte> MakeColourKey(Color c) => new Tuple<byte, byte, byte>(c.R, c.G, c.B);
        /// <summary>
        /// Returns null for a null triangle, which SetupColr2GDE then skips.
        /// </summary>
        private Tuple<byte, byte, byte> MakeColourKey(ColorTriangle mt)
        {
            return mt == null ? null : new Tuple<byte, byte, byte>(mt.R, mt.G, mt.B);
        }

        public bool AreAllResourcesValid()
        {
            return true;
        }
    }
}
