/*
 * Defines a triangle mesh that also carries a colour map Idx2Colr, a volume and patch edges, plus
 * helpers that merge several such meshes into one. Create refuses empty input, CreatePatchEdges
 * derives edges from the triangles and the inverted colour map, and Clone copies the colour map
 * and the valid patch edges.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using devDept.Geometry;
using devDept.Eyeshot.Entities;

using EntityOperators;
using EntityOperators.Map;

namespace CM2Util
{
    /// <summary>
    /// 有著色 mesh 表示式
    /// </summary>
    public class ColouredMesh : Mesh
    {
        /// <summary>
        /// The triangle and vertex lists are copied into new arrays, but the colour map is only
        /// assigned, so the caller and the mesh share the same map object.
        /// </summary>
        protected ColouredMesh(IList<IndexTriangle> mts, IList<Point3D> pts, KeyedHashset<int, int> idx2colr, double v) 
        {
            Triangles = mts?.ToArray();
            Vertices = pts?.ToArray();
            Idx2Colr = idx2colr;
            Volume = v;
        }
        /// <summary>
        /// Deep copy: the base copy runs first, then the colour map is cloned pair by pair, and any
        /// patch edge for which IsInvalid is true is dropped.
        /// </summary>
        protected ColouredMesh(ColouredMesh other) : base(other)
        {
            Idx2Colr = null;
            if (other.Idx2Colr != null)
                Idx2Colr = other.Idx2Colr.KeyValuePairClone();
            Volume = other.Volume;
            if (other.PatchEdges != null)
                PatchEdges = other.PatchEdges?.
                    Where(edge => !edge.IsInvalid()).
                    Select(edge=>(edge.Item1,edge.Item2)).ToArray();
        }
        /// <summary>
        /// 待加入著色資訊
        /// </summary>
        public KeyedHashset<int, int> Idx2Colr;
        /// <summary>
        /// 體積
        /// </summary>
        public double Volume { get; private set; }
        /// <summary>
        /// patch edges
        /// </summary>
        public IList<(int, int)> PatchEdges { get; private set; }

        /// <summary>
        /// Returns null when either list is null or empty; without an explicit volume the mesh
        /// reports NaN until UpdateVolume sets one.
        /// </summary>
        public static ColouredMesh Create(IList<IndexTriangle> mts, IList<Point3D> pts, KeyedHashset<int, int> idx2colr = null, double v = double.NaN)
        {
            if (mts == null || mts.Count == 0 || pts == null || pts.Count == 0)
                return null;
            return new ColouredMesh(mts, pts, idx2colr, v);
        }
        /// <summary>
        /// The inverted colour map, or null when Idx2Colr is null, goes to Remesh.PatchEdges;
        /// PatchEdges is replaced only when that call returns true, and otherwise the earlier value
        /// stays.
        /// </summary>
        public void CreatePatchEdges()
        {
            if (Remesh.PatchEdges(
                Triangles, Idx2Colr?.InverseMap(), out HashSet<(int, int)> edges2))
                PatchEdges = edges2.ToArray();
        }
        /// <remarks>支援包含著色資訊的 deep clone</remarks>
        public override object Clone()
        {
            return new ColouredMesh(this);
        }
        /// <summary>
        /// 手動添入新的 volume
        /// </summary>
        /// <param name="v"></param>
        public void UpdateVolume(double v)
        {
            Volume = v;
        }

    }

    /// <summary>
    /// 著色 mesh 的 extension
    /// </summary>
    public static class ColouredMeshExtension
    {
        /// <summary>
        /// Null meshes and meshes lacking triangles, vertices or a colour map are skipped; each
        /// remaining mesh is handed to Misc.Concat as a tuple, which fills the three merged
        /// outputs.
        /// </summary>
        public static void Concat(
            this IEnumerable<ColouredMesh> cms,
            out List<IndexTriangle> cmts,
            out List<Point3D> cpts,
            out KeyedHashset<int, int> idx2colr)
        {
            Misc.Concat(
                cms?.
                    Where(cm =>
                        cm?.Triangles != null &&
                        cm.Vertices != null &&
                        cm.Idx2Colr != null).
                    Select(cm =>
                        new Tuple<IList<IndexTriangle>,
                            IList<Point3D>,
                            KeyedHashset<int, int>>(
                                cm.Triangles,
                                cm.Vertices,
                                cm.Idx2Colr)), out cmts, out cpts, out idx2colr);
        }
        /// <summary>
        /// Uses the same filter as the overload above and wraps the merged lists in a new mesh.
        /// That mesh has a NaN volume and no patch edges, and it is null when the merge produces no
        /// triangles or no vertices.
        /// </summary>
        public static void Concat(
            this IEnumerable<ColouredMesh> cms_in,
            out ColouredMesh cm_out)
        {
            cm_out = null;

            Misc.Concat(
                cms_in?.
                    Where(cm =>
                        cm?.Triangles != null &&
                        cm.Vertices != null &&
                        cm.Idx2Colr != null).
                    Select(cm =>
                        new Tuple<IList<IndexTriangle>,
                            IList<Point3D>,
                            KeyedHashset<int, int>>(
                                cm.Triangles,
                                cm.Vertices,
                                cm.Idx2Colr)), out List<IndexTriangle> cmts,
                                               out List<Point3D> cpts,
                                               out KeyedHashset<int, int> idx2colr);
            cm_out = ColouredMesh.Create(cmts, cpts, idx2colr);
        }
    }
}
