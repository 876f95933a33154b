/*
 * Fills the gaps between the selected geometries with new meshes. run wraps the selection in a
 * virtual external mesh, colours each boundary by its source node, tetrahedralizes the combined
 * boundary into domains, and finds the domain touching the external shell. After clustering with
 * tol, tets from absorbed domains are regrouped into connected pieces with fresh domain ids, and
 * each domain's skin becomes a coloured mesh. Gap pieces touching fewer than two real geometries
 * are merged into the external domain, and the rest is collapsed and added to the graph as
 * "filler". Failures stop the run early, some with a message and some silently.
 */
using CM2Util;

using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

using EntityOperators;
using EntityOperators.Map;

using MathNet.Numerics.LinearAlgebra;

using RFCCollections;

using LORRAVIA.UserInterface;

using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;

namespace LORRAVIA
{
    public class SpaceFillerUIC : ModelCleaningUIC
    {
        #region Constructor
        public SpaceFillerUIC(Workspace context) : base(context) { }
        #endregion

        #region Execution

        /// <summary>
        /// tol defaults to 0.1 and is only passed to cluster.
        /// </summary>
        protected override void run(double tol = 0.1)
        {
            #region Init
            var uid2gn = this.UID2GN;

            Mesh ext;
            // The external mesh is built around all selected nodes, with 5.0 passed as its last
            // argument; it then needs its own node so the boundary map can give it separate
            // colours.
            if (!VirtualExternalDivider.CreateVirtualExternalMesh(uid2gn.Values, out ext, null, 5.0))
            {
                MessageBox.Show("Error creating the virtual external mesh");
                return;
            }
            if (!VirtualExternalDivider.CreateVirtualExternalGeometryNode(this.GeomGraph, ext, out GeometryNode ext_gn))
            {
                MessageBox.Show("Error creating the virtual external geometry node");
                return;
            }

            // The external node comes first, then the selected nodes; each node's colour set is
            // looked up later through IGN2Colr.
            FaceColouredBoundaryMap boundaryMap = FaceColouredBoundaryMap.Create(EntityOperators.IEnumerableExtension.GetEnumerable(ext_gn), uid2gn.Values, null);

            // Concatenates all coloured boundaries into one triangle list with a triangle-index to
            // colour map; on failure the run ends silently.
            if (!boundaryMap.CleanConcat(out List<IndexTriangle> tris, out List<Point3D> pts, out KeyedHashset<int, int> idx2Colr))
            {
                return;
            }

            #endregion

            TetraMesh tet = new TetraMesh(tris, pts);
            tet.Idx2Colr = idx2Colr;
            // The mesh receives both directions of the index/colour map before Run.
            tet.Colr2Idx = idx2Colr.InverseMap(0);

            if (!tet.Run(pSet))
            {
                return;
            }

            var dom2tetIDs = tet.Dom2TetIDs;
            // Domain ids present right after meshing form the pivot set; ids created later are
            // never in it, which is how the merge and filler steps tell them apart.
            HashSet<int> pivots = new HashSet<int>(dom2tetIDs.Keys);

            if (!boundaryMap.IGN2Colr.TryGetValue(ext_gn, out HashSet<int> colrs))
            {
                MessageBox.Show("Error getting the colour of virtual external");
                return;
            }

            var colr2tri = tet.Tri2Colr?.InverseMap(0);
            var tri2tetids = tet.Tri2TetIDs;
            var tetid2d = tet.TetID2Dom;
            if (colr2tri == null || tri2tetids == null || tetid2d == null)
            {
                MessageBox.Show("Data Error");
                return;
            }

            // Walks the external colours, then their triangles, then the tets on those triangles,
            // and returns the domain of the first tet with a valid index; -1 means none was found.
            int findExternalDomain()
            {
                foreach (var colr in colrs)
                {
                    if (!colr2tri.TryGetValue(colr, out var ext_tris)) continue;

                    foreach (var tri in ext_tris)
                    {
                        if (!tri2tetids.TryGetValue(tri, out var tetIDs)) continue;

                        foreach (var tetID in tetIDs)
                        {
                            if (EntityOperators.IndexExtension.IsValidIndex(tetid2d, tetID))
                                return tetid2d[tetID];
                        }
                    }
                }
                return -1;
            }

            int ext_d = findExternalDomain();
            if (ext_d == -1)
            {
                MessageBox.Show("Error getting the domain of virtual external");
                return;
            }

            var org_pts = tet.OPts.ToArray();
            if (!cluster(pivots, ext_d, tol, tet, org_pts, out KeyedHashset<int, int> domMap))
            {
                MessageBox.Show("Error clustering");
                return;
            }
            // Read again after cluster, which receives the tet mesh, so later lookups see the
            // state after clustering.
            dom2tetIDs = tet.Dom2TetIDs;

            HashSet<int> tetsToCheck = new HashSet<int>();
            // For each domMap key other than the external domain, the tets of its member domains,
            // excluding the key itself, are collected.
            foreach (var kvp in domMap)
            {
                if (kvp.Key == ext_d) continue;

                foreach (var v in kvp.Value)
                {
                    if (kvp.Key == v) continue;
                    if (dom2tetIDs.TryGetValue(v, out var ids))
                    {
                        CollectionUtil.AddRange(tetsToCheck, ids);
                    }
                }
            }

            // Keyed by the tet's four vertex indices, so each group returned by FindDisjoint can
            // be mapped back to tet ids.
            Dictionary<(int, int, int, int), int> tets = new Dictionary<(int, int, int, int), int>();
            foreach (var id in tetsToCheck)
            {
                if (EntityOperators.IndexExtension.IsValidReadOnlyCollectionIndex(tet.Tets, id))
                    tets.Add(tet.Tets[id], id);
            }

            List<List<(int, int, int, int)>> tetGs = default;
            if (!EntityOperators.MeshUtility.Tet.FindDisjoint(tets.Keys.ToArray(), ref tetGs, null, null, int.MaxValue))
            {
                MessageBox.Show("Error finding disjoint tets");
                return;
            }

            tet.TetID2CorrectedDom = new List<(int, int)>();
            // New ids start above every pivot: with pivots {0,1,2}, the disjoint groups get 3, 4
            // and so on, one id per group.
            int new_dom_id = pivots.Max() + 1;
            foreach (var tl in tetGs)
            {
                foreach (var t in tl)
                {
                    if (tets.TryGetValue(t, out int id))
                        tet.TetID2CorrectedDom.Add((id, new_dom_id));
                }
                ++new_dom_id;
            }

            Dictionary<int, ColouredMesh> id2m = new Dictionary<int, ColouredMesh>();
            KeyedHashset<(int, int, int), int> skinMap = default;
            // Each domain's tets are reduced to their outer skin, trimmed of unused vertices
            // against org_pts, and stored as a coloured mesh keyed by domain id; a domain whose
            // skin or filter fails is left out.
            foreach (var kvp in tet.Dom2Tets)
            {
                var tris2 = EntityOperators.MeshUtility.Tri.FindSkin(kvp.Value, ref skinMap, true);

                if (tris2 != null && EntityOperators.Filter.FilterOutUnusedVertices(tris2, org_pts, out tris2, out List<Point3D> pts2, out _))
                    id2m.Add(kvp.Key, ColouredMesh.Create(tris2, pts2, CM2Util.Misc.IdxToColour(tris2.Count, 0), double.NaN));
            }

            // Merges each non-pivot domain that borders fewer than two non-external pivots into
            // the external mesh. A piece touching only pivot 1 and the external shell is absorbed,
            // while one touching pivots 1 and 2 stays as filler. A failed Merge or FastUnion
            // leaves id2m unchanged.
            void mergeIntoExternal()
            {
                if (!CM2Util.Boundary.Merge(id2m.ToDictionary<KeyValuePair<int, ColouredMesh>, int, Mesh>(pair => pair.Key, pair => pair.Value),
                    out List<Point3D> merged_pts, out KeyedHashset<(int, int, int), int> tri2doms))
                {
                    return;
                }

                var dom2dom = EntityOperators.MeshUtility.Dom.DomToDomMap(tri2doms, true, 0);
                var other_pivots = pivots.Except(EntityOperators.IEnumerableExtension.GetEnumerable(ext_d));

                List<int> to_merge = new List<int>();
                foreach (var entry in dom2dom)
                {
                    if (!pivots.Contains(entry.Key) && entry.Value.Intersect(other_pivots).Count() < 2)
                        to_merge.Add(entry.Key);
                }

                if (!CM2Util.Boolean.Conformal.FastUnion(EntityOperators.IEnumerableExtension.GetEnumerable(id2m[ext_d]).Concat(to_merge.Select(dom => id2m[dom])),
                    out ColouredMesh united, null))
                {
                    return;
                }

                id2m[ext_d] = united;
                foreach (var removed in to_merge)
                {
                    id2m.Remove(removed);
                }
            }

            mergeIntoExternal();

            // Collapse combines the pivot set with id2m to produce reduced, and each result then
            // has its normals fixed with 0.001.
            if (!CM2Util.Boundary.Collapse(pivots, id2m, out Dictionary<int, ColouredMesh> reduced, out KeyedHashset<int, int> i_bin, null, null))
            {
                return;
            }

            foreach (var m in reduced)
            {
                EntityOperators.MeshUtility.FixNormal(m.Value, 0.001);
            }

            // A deferred query over id2m: the non-pivot meshes left after merging are the filler,
            // and with none the run stops before anything is added.
            var non_ext_msh = from kvp in id2m where !pivots.Contains(kvp.Key) select kvp;
            if (!non_ext_msh.Any())
            {
                MessageBox.Show("No gaps found between the selected geometries. Do nothing.");
                return;
            }

            #region New Conversion Method
            // All additions sit between beginLongNodeListOperation and endLongNodeListOperation,
            // and no return occurs between the two calls.
            this.GeomGraph.beginLongNodeListOperation();

            var GM = from m in reduced where m.Key != ext_d select m;

            // Each reduced mesh except the external domain's is added as "filler" with role
            // "Geology", grouped into one "Model Cleaning" action.
            var uActs = from kvp in GM
                        select new AddPrimitiveGeomAction(this.GeomGraph, "filler", null, kvp.Value, "Geology", null, null);

            var new_uActs = uActs.ToArray();
            MultipleUndoableActions mult_undo = new MultipleUndoableActions("Model Cleaning", new_uActs);
            this.UndoRedo.DoAction(mult_undo);

            // The non-pivot meshes are also concatenated, cleaned and added as one more "filler"
            // mesh in a separate undo step.
            CM2Util.Misc.Concat(non_ext_msh.Select(kv => kv.Value), out List<IndexTriangle> mult_tris, out List<Point3D> mult_pts);

            var msh = EntityOperators.MeshUtility.CleanMesh(mult_pts, mult_tris, true);

            AddPrimitiveGeomAction sm_addGeomAction = new AddPrimitiveGeomAction(this.GeomGraph, "filler", null, msh, "Geology", null, null);
            this.UndoRedo.DoAction(sm_addGeomAction);

            this.GeomGraph.endLongNodeListOperation();
            #endregion
        }
        #endregion
    }
}
