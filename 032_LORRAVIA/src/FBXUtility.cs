/*
 * Turns meshes, contour surface meshes and borehole entities into indexed polygon lists, flat
 * point lists and per-colour material maps, and passes them to an FBXExporter. Every path ends in
 * the AddMesh overload that takes polygons, points and a list of (ARGB doubles, polygon indices)
 * pairs. Single-colour callers build a one-entry map that covers every polygon. Contour meshes are
 * grouped by interval colour, and borehole meshes by triangle RGB. Colour channels are scaled from
 * 0–255 to 0–1 in A, R, G, B order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using devDept.Geometry;
using System.Drawing;
using devDept.Eyeshot.Entities;
using EntityOperators;
using EntityOperators.Map;
using System.Windows.Media;
using Dallatix.RTree;
using FBXExportDLLInterop;

namespace LORRAVIA
{
    public class FBXUtility
    {
        #region exporters
        public static bool AddMesh(FBXExporter exp, Mesh m, string name, System.Windows.Media.Color colour)
            => AddMesh(exp, m, name, System.Drawing.Color.FromArgb(colour.A, colour.R, colour.G, colour.B));

        /// <summary>
        /// When m is null the count passed on is 0, and the next overload then returns false.
        /// </summary>
        public static bool AddMesh(FBXExporter exp, Mesh m, string name, System.Drawing.Color colour)
            => AddMesh(exp, m, name, convert_colour_to_material_list(m != null ? m.Triangles.Length : 0, colour));

        public static bool AddMesh(FBXExporter exp, Mesh m, string name, List<Tuple<List<double>, List<int>>> argb_to_mt_index_map)
        {
            if (m == null) return false;

            // Each triangle becomes a three-index polygon, so polygon i lines up with triangle i
            // in any index map.
            var polys = m.Triangles.Select(mt => new List<int>(3) { mt.V1,mt.V2,mt.V3 }).ToList();
            var spts = m.Vertices.Serialize().ToList();
            return AddMesh(exp, polys, spts, name, argb_to_mt_index_map);
        }

        public static bool AddMesh(FBXExporter exp, List<List<int>> polys, List<double> spts, string name, System.Drawing.Color colour)
            => AddMesh(exp, polys, spts, name, convert_colour_to_material_list(polys.Count, colour));

        public static bool AddMesh(FBXExporter exp, List<List<int>> polys, List<double> spts, string name, List<Tuple<List<double>, List<int>>> argb_to_poly_index_map)
        {
            // Each material's indices are counted without duplicates, and these counts are summed;
            // the sum must equal polys.Count. For example, {0,1,1} and {2} give 2+1=3, which
            // matches three polygons. An index repeated across two materials counts twice, and a
            // null map skips the check.
            if (polys != null
                && argb_to_poly_index_map != null)
            {
                var np0 = 0;
                foreach(var argb_pindex_map in argb_to_poly_index_map)
                {
                    if (argb_pindex_map != null) { 
                        var p_indx = argb_pindex_map.Item2;
                        if(p_indx!=null) np0 += new HashSet<int>(p_indx).Count;
                    }
                }

                if (np0 != polys.Count) return false;
            }

            // The method returns true even when exp, polys or spts is null and nothing is
            // exported; only a count mismatch returns false here.
            if (polys != null && spts != null) { 
                exp?.AddMesh(name, polys, spts, name + " material colour", argb_to_poly_index_map);
            }

            return true;
        }

        static List<Tuple<List<double>, List<int>>> convert_colour_to_material_list(int n, System.Drawing.Color colour)
        {
            // For example, n=3 gives the indices [0,1,2], so every polygon gets the one colour.
            var idxs = Enumerable.Range(0, n).ToList();
            // Multiplying by 1/255 maps 255 to 1.0 and 128 to about 0.502.
            var argb = color2doubles(colour, 1.0/255);
            return new List<Tuple<List<double>, List<int>>>() { new Tuple<List<double>, List<int>>(argb, idxs) };
        }

        static List<double> color2doubles(System.Windows.Media.Color colour, double scalar) => new List<double>(4) { colour.A * scalar, colour.R * scalar, colour.G * scalar, colour.B * scalar };
        static List<double> color2doubles(System.Drawing.Color colour, double scalar)
            => new List<double>(4) { colour.A * scalar, colour.R * scalar, colour.G * scalar, colour.B * scalar };
        #endregion


        #region Contour Plot
        public static bool AddContourSurfaceMesh(FBXExporter exp, string name, ContourSurfaceMesh csm, int max_vs = -1)
        {
            if (csm == null) return false;

            var cr = csm.GetContourRange();
            // A max_vs of 2 or less, including the default -1, exports the polygons unsplit; any
            // larger value splits at max_vs.
            if(max_vs <= 2) return AddContourSurfaceMesh(exp, name, csm.ContourPolygons, cr);

            return AddContourSurfaceMesh(exp, name, ContourSurfaceMesh.SplitContourPolygons(csm.ContourPolygons, cr, max_vs), cr);
        }

        public static bool AddContourSurfaceMesh(FBXExporter exp, string name, IList<IReadOnlyDictionary<int, List<ContourPolygon>>> cpolys, ContourRange range)
        {
            if (cpolys == null) return false;
            // Parts are named name0, name1 and so on; All stops at the first part that fails, so
            // later parts are not exported.
            return cpolys.Select((cpoly, id) => new { cpoly, id }).All(cpoly_id => AddContourSurfaceMesh(exp, name + cpoly_id.id.ToString(), cpoly_id.cpoly, range));
            
        }

        public static bool AddContourSurfaceMesh(FBXExporter exp, string name, IReadOnlyDictionary<int, List<ContourPolygon>> cpolys, ContourRange range)
        {
            if (range == null || cpolys == null) return false;
            // Nothing is exported when the range holds no data or there are no intervals.
            if (range.ThisStageDistr.num_data == 0 || cpolys.Count==0) return false;

            var scalar = 1.0 / 255;
            var ps = new List<Point3D>();
            foreach(var kv in cpolys){
                foreach(var cp in kv.Value)
                {
                    foreach(var v in cp.Vertices)
                    {
                        if (v == null) continue;
                        ps.Add(v);
                    }
                }
            }

            // The tree and unique_ps form the shared point table, and each polygon's vertices are
            // later looked up in it with the same 1e-6 tolerance, so polygon indices point into
            // spts.
            var rt = RTreeUtility.BuildTree(ps, out var unique_ps, true, 1e-6);
            var spts = unique_ps.Serialize().ToList();
            var polys = new List<List<int>>();
            var mt_argb_mtIndex_map = new List<Tuple<List<double>, List<int>> >();
            int mt_index = 0;
            foreach(var kv in cpolys)
            {
                var key = kv.Key;
                // The dictionary key is the interval index that selects this material's colour.
                var argb = color2doubles(range.getColourForIntervalIndex(key), scalar);
                var mt_poly_indices = new List<int>();
                foreach(var cp in kv.Value)
                {
                    var p0 = RTreeUtility.FindPoints(rt, cp.Vertices, unique_ps, true, false, 1e-6);
                    // Polygons with fewer than three found points are dropped without using a
                    // material index, so mt_index stays equal to polys.Count and AddMesh's count
                    // check holds.
                    if (p0 != null && p0.Count >= 3)
                    {
                        polys.Add(p0);
                        mt_poly_indices.Add(mt_index++);
                    }
                }
                // An interval whose polygons were all dropped still adds a material with an empty
                // index list.
                mt_argb_mtIndex_map.Add(new Tuple<List<double>, List<int>>(argb, mt_poly_indices));
            }
            return AddMesh(exp, polys, spts, name, mt_argb_mtIndex_map);
        }
        #endregion


        #region borehole
        public static bool AddBoreholeEntity(FBXExporter exp, string name, BoreholeEntity bh)
        {
            // Unlike the other overloads, this one requires a non-empty name and a non-null
            // exporter.
            if (exp == null || string.IsNullOrEmpty(name) || bh?.Triangles == null || bh?.Vertices == null) return false;
            // Every triangle must be a ColorTriangle; one plain triangle rejects the whole entity.
            if (!bh.Triangles.All(mt => mt is ColorTriangle)) return false;
            // Triangle indices are grouped by their RGB triple, which gives one material for each
            // distinct colour.
            var map = new KeyedHashset<Tuple<int, int, int>, int>();
            for(int i = 0; i < bh.Triangles.Length; i++)
            {
                var ct = bh.Triangles[i] as ColorTriangle;
                var key = new Tuple<int, int, int>(ct.R, ct.G, ct.B);
                map.Add(key, i);
            }

            var scalar = 1.0 / 255;
            var argb_mt_map = new List<Tuple<List<double>, List<int>>>();
            foreach(var kv in map)
            {
                var key = kv.Key;
                var value = kv.Value;

                if(key!=null && value != null)
                {
                    // Alpha is fixed at 255, which becomes 1.0 after scaling.
                    var argb = color2doubles(System.Drawing.Color.FromArgb(255, key.Item1, key.Item2, key.Item3), scalar);
                    argb_mt_map.Add(new Tuple<List<double>, List<int>>(argb, value.ToList()));
                }
            }
            
            
            // Polygon i is triangle i, which matches the indices stored in the colour map.
            var polys = bh.Triangles.Select(mt => new List<int>(3) { mt.V1, mt.V2, mt.V3 }).ToList();
            var spts = bh.Vertices.Serialize().ToList();
            return AddMesh(exp, polys, spts, name, argb_mt_map);
        }

        #endregion
    }
}
