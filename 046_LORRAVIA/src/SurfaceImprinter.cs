/*
 * Imprints the triangles of one color onto the rest of a colored triangle mesh. Run first checks
 * that the main color is present, then resolves intersections with CM2Util.Intersect.RunHybrid. It
 * collects non-manifold edges that touch main-color triangles and keeps only the main-color
 * triangles as output. It then cleans that output and remaps the imprinted edges to the cleaned
 * vertex numbering. Partitions then cuts the output along those edges into patches and labels each
 * triangle with the uid of a winding-number volume that contains its patch, or with a default uid.
 * A mesh must be given through the constructor or SetMesh, and Run must succeed before the
 * instance Partitions, which reads _omts, _opts and ImprintedEdges.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using EntityOperators;
using EntityOperators.Map;
using CM2Util;
using static CM2Util.Boolean;
using devDept.Geometry;
using devDept.Eyeshot.Entities;
using static CM2Util.Misc;
using GeometryNode = LORRAVIA.GeometryNode;
using DerivedGeometryNode = LORRAVIA.DerivedGeometryNode;
using IGLUtil;
using ProjNet.CoordinateSystems;
using IGL_Interop;
using static IGLUtil.WindingNumberBase;
using devDept.Eyeshot;
using CM2Interop;

namespace LORRAVIA
{
    public class SurfaceImprinter : CM2Base
    {
        /// <summary>
        /// Color key whose triangles form the output and whose edges count as imprinted.
        /// </summary>
        public int MainColr = 0;
        /// <summary>
        /// Triangles and points after intersection resolution, exposed as ResolvedMTs and
        /// ResolvedPts; null until resolveIntersections has run.
        /// </summary>
        protected List<IndexTriangle> _xmts;
        protected List<Point3D> _xpts;

        /// <summary>
        /// Vertex pairs that index the cleaned output points; set only once cleanOutput gets past
        /// both cleaning passes.
        /// </summary>
        public HashSet<(int,int)> ImprintedEdges { get; protected set; }

        public IReadOnlyList<IndexTriangle> ResolvedMTs => _xmts;
        public IReadOnlyList<Point3D> ResolvedPts => _xpts;

        public SurfaceImprinter()
            : base()
        {
        }
        
        public SurfaceImprinter(IEnumerable<IndexTriangle> mts, IEnumerable<Point3D> pts, KeyedHashset<int,int> idx2colr)
            : base(mts, pts)
        {
            Idx2Colr = idx2colr;
        }

        public void SetMesh(IEnumerable<IndexTriangle> mts, IEnumerable<Point3D> pts, KeyedHashset<int,int> idx2colr)
        {
            Idx2Colr = idx2colr;
            setMesh(mts, pts);
        }


        
        /// <summary>
        /// Each stage returns false on failure, so a false result does not say which stage failed.
        /// </summary>
        public override bool Run(Messenger msg = null)
        {
            // Checking the input coloring first avoids running the intersection when the main
            // color is absent.
            if (Idx2Colr == null || (!Idx2Colr.ContainsKey(MainColr)))
                return false;

            if (!resolveIntersections(out var edges, msg: null))
                return false;

            // Colr2Idx is refilled by the intersection, so these ids index the resolved triangles
            // in _xmts, not the input triangles.
            if (Colr2Idx == null || (!Colr2Idx.TryGetValue(MainColr, out var mtids)))
                return false;

            return finalizeOutput(mtids, edges);
        }

        protected virtual bool resolveIntersections(out HashSet<(int i0, int i1)> edges, Messenger msg = null)
        {
            edges = null;

            {
                var settings = new IntersectSettings(IntersectSettings.Mode.Once)
                {
                    ToleranceOption = IntersectSettings.ToleranceOptions.Custom,
                    Tol = 1e-12
                };

                if (!CM2Util.Intersect.RunHybrid(
                    imts: IMTs,
                    out _xmts,
                    ipts: IPts,
                    out _xpts,
                    idx2colr: Idx2Colr,
                    colr2idx: out Colr2Idx,
                    settings,
                    out int _,
                    out int _,
                    msg: msg))
                {
                    return false;
                }
            }

            // If the intersection left Colr2Idx null, a null map is passed and FindImprintedEdges
            // returns false.
            return FindImprintedEdges(
                _xmts, Colr2Idx?.InverseMap(0), MainColr, out edges);
        }

        protected virtual bool finalizeOutput(IEnumerable<int> mtids, HashSet<(int,int)> edges)
        {
            if (mtids == null)
                return false;

            // All resolved points are kept here; cleanOutput then drops the ones no kept triangle
            // uses.
            _omts = _xmts.SubSet(mtids);
            _opts = _xpts;

            return cleanOutput(edges);
        }

        /// <summary>
        /// The two passes give two vertex maps; an old vertex v ends up at vmap2[vmap1[v]]. For
        /// example, if 7 merges into 3 and 3 is renumbered to 1, an edge end at 7 becomes 1.
        /// </summary>
        protected virtual bool cleanOutput(HashSet<(int i0, int i1)> edges)
        {
            if (!MeshUtility.CleanMesh(
                _opts, _omts,
                    out _opts, out _omts, out var vmap1, out _, true)
                ||
                !Filter.FilterOutUnusedVertices(_omts, _opts,
                    out _omts, out _opts, out var vmap2))
            {
                return false;
            }

            ImprintedEdges = new HashSet<(int i0, int i1)>();

            if (edges != null)
            {
                foreach (var e in edges)
                {
                    // Edges with an endpoint outside either map are silently dropped, not reported
                    // as failures.
                    if (vmap1.IsValidIndex(e.i0, e.i1) && vmap2.IsValidIndex(vmap1[e.i0], vmap1[e.i1]))
                    {
                        var ei0 = vmap2[vmap1[e.i0]];
                        var ei1 = vmap2[vmap1[e.i1]];

                        if (MeshUtility.Edge.IsEdgeValid(ei0, ei1))
                        {
                            var edge = MeshUtility.Edge.Ordered(ei0, ei1);
                            if (!MeshUtility.IsInvalid(edge))
                            {
                                ImprintedEdges.Add(edge);
                            }
                        }
                    }
                }
            }

            // Success needs non-empty triangles and points; an empty ImprintedEdges set still
            // counts as success.
            return _omts != null && _omts.Count > 0 && _opts != null && _opts.Count > 0;
        }

        /// <summary>
        /// An edge counts as imprinted when it is non-manifold and at least one of its triangles
        /// carries main_colr; the break stops after the first such triangle.
        /// </summary>
        public static bool FindImprintedEdges(
            IList<IndexTriangle> mts,
            KeyedHashset<int, int> idx2colr,
            int main_colr,
            out HashSet<(int,int)> imprintedEdges)
        {
            imprintedEdges = null;

            if (mts == null || idx2colr == null)
                return false;

            MeshUtility.Edge.FindNonManifoldEdges(
                mts, out var nm_edges, out var edge2tri, false);

            if (nm_edges == null || edge2tri == null)
            {
                return false;
            }

            imprintedEdges = new HashSet<(int, int)>();

            foreach (var e in nm_edges)
            {
                if (!MeshUtility.IsInvalid(e)
                    && edge2tri.TryGetValue(e, out var idxs))
                {
                    foreach (var idx in idxs)
                    {
                        if (idx2colr.TryGetValue(idx, out var colrs) && colrs.Contains(main_colr))
                        {
                            imprintedEdges.Add(e);
                            break;
                        }
                    }
                }
            }

            // The set was created just above, so this returns true even when no edge qualified.
            return imprintedEdges != null;
        }

        /// <summary>
        /// With no soft constraints this returns true and leaves eout null; otherwise eout is the
        /// union of every edge-map value, and the result is false if that union is empty.
        /// </summary>
        public static bool GetAllSoftConstraintEdges(Remesh r, out HashSet<(int i0, int i1)> eout)
        {
            eout = null;

            if (r == null)
                return false;

            if (r.SoftEdgeConstraints == null || (!r.SoftEdgeConstraints.Any()))
                return true;

            var map = r.GetEdgeMap(out var _);
            if (map == null)
                return false;

            eout = new HashSet<(int i0, int i1)>(
                map.SelectMany((kv) => kv.Value));

            return eout.Any();
        }

        /// <summary>
        /// Unlike GetAllSoftConstraintEdges, only the remesh's own constraint edges are looked up,
        /// invalid mapped edges are skipped, and an empty result still returns true.
        /// </summary>
        public static bool GetMappedSoftConstraintEdges(Remesh r, out HashSet<(int i0, int i1)> eout)
        {
            eout = null;

            if (r == null)
                return false;

            if (r.SoftEdgeConstraints == null || (!r.SoftEdgeConstraints.Any()))
                return true;

            var map = r.GetEdgeMap(out var _);
            if (map == null)
                return false;

            eout = new HashSet<(int i0, int i1)>();

            foreach (var e in r.SoftEdgeConstraints)
            {
                if (map.TryGetValue(e, out var es))
                {
                    eout.AddRange(es.Where((mapped) => !MeshUtility.IsInvalid(mapped)));
                }
            }

            return true;
        }

        /// <summary>
        /// Split the surface mesh into partitions with respect to the imprints, and associate each partition
        /// with the relevant uid, using the winding number criterion.
        /// </summary>
        public virtual bool Partitions(
            IEnumerable<Tuple<Mesh, string>> mesh_uids,
            string default_uid,
            out string[] triangle_index_to_uid)
        {
            triangle_index_to_uid = null;

            // UID2WN builds winding-number testers per uid; the mesh and edges come from the last
            // successful Run.
            if (!mesh_uids.UID2WN<IsInsideVolumeCheck>(out var uid2wns)
                || !Partitions(_omts, _opts, ImprintedEdges, uid2wns, default_uid, out triangle_index_to_uid))
            {
                return false;
            }

            return true;
        }

        public static bool Partitions(
            IList<IndexTriangle> mts,
            IList<Point3D> pts,
            HashSet<(int,int)> es,
            KeyedList<string, WindingNumberBase> uid2wns,
            string default_uid,
            out string[] triangle_index_to_uid)
        {
            triangle_index_to_uid = null;

            if (uid2wns == null || default_uid == null || pts == null)
                return false;

            // The imprinted edges act as cuts, so each disjoint set is a patch of triangles
            // bounded by imprints.
            if (!MeshUtility.Tri.FindDisjoint(mts, out var disjointset, null, es, int.MaxValue))
            {
                return false;
            }

            // Query points are chosen per patch, so the winding-number result indices below refer
            // to patches, not triangles.
            if (!WindingNumberBaseExtension.DetermineQueryPoints(disjointset, mts, pts, out var queries))
            {
                return false;
            }

            if (!WindingNumberBaseExtension.CreateQueryData(
                queries, out var queryData))
            {
                return false;
            }

            var changed = false;

            // Every triangle starts with the default uid and keeps it unless some volume contains
            // its patch.
            triangle_index_to_uid = Enumerable.Repeat(default_uid, mts.Count).ToArray();

            // Later uids overwrite earlier ones: if a patch is inside both A and B, and B comes
            // later in uid2wns, its triangles end with B.
            foreach (var kv_uid_wns in uid2wns.Where((kv) => kv.Value != null))
            {
                foreach (var wn in kv_uid_wns.Value.WhereInstanced())
                {
                    if (wn.Run(queryData) && wn.QueryPointsOf(Side.Inside, out var idxs1))
                    {
                        foreach (var disjointseg in disjointset.SubSet(idxs1).WhereInstanced())
                        {
                            foreach (var i in disjointseg)
                            {
                                if (triangle_index_to_uid.IsValidIndex(i))
                                {
                                    changed |= triangle_index_to_uid[i] != default_uid;
                                    triangle_index_to_uid[i] = kv_uid_wns.Key;
                                }
                            }
                        }
                    }
                }
            }

            // default_uid was checked for null above, so this fails only if a uid key written into
            // the array is null.
            return !triangle_index_to_uid.Any(uid => uid == null);
        }
    }
}
