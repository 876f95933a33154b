/*
 * Merges the planar faces of several volumes into one triangle mesh in which every triangle
 * carries the set of (string, int) identifiers of the source faces it came from. connect_volumes
 * calls connect_breps, which turns each geometry node into planar regions tagged with a GID and an
 * interior point. Regions that overlap regions already held in earlier AABBTrees are split there
 * by separate_regions into pieces with merged identifiers; the remaining regions start a new tree.
 * All stored regions are then meshed and merged. If the result is open, repair_open_mesh
 * re-triangulates triangles whose edges have other mesh vertices lying on them. The R-tree _pts is
 * shared by every collapse_near_pts call on one instance, so vertices snapped for earlier regions
 * also attract vertices of later ones.
 */
using devDept.Eyeshot;
using Environment = System.Environment;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators;
using Dallatix.RTree;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace LORRAVIA
{
    /// <summary>
    /// An instance keeps its snapping R-tree across calls because _pts is never cleared, so points
    /// registered in one merge stay as snap targets for the next merge on the same object.
    /// </summary>
    public class GeometryMerger
    {
        /// <summary>
        /// When true, region vertices are snapped before and after overlap removal, and the tags of
        /// the merged mesh are rebuilt by GID.PostProcess.
        /// </summary>
        private bool _do_simple_preprocessing = false;
        /// <summary>
        /// Compared against squared distances in collapse_near_pts, so 1e-6 collapses points closer
        /// than 1e-3 to each other.
        /// </summary>
        private double _merge_vertices_tol = 1e-6;
        /// <summary>
        /// Holds one representative copy of each snapped vertex; collapse_near_pts both queries it
        /// and adds to it.
        /// </summary>
        private RTree<Point3D> _pts = new RTree<Point3D>();

        public GeometryMerger(bool do_simple_preprocessing, double tol)
        {
            _do_simple_preprocessing = do_simple_preprocessing;
            _merge_vertices_tol = tol;
        }

        /// <summary>
        /// Returns false with msh null and a message on any failure; on success err_msg is empty
        /// and msh.EntityData holds one identifier set per triangle, in triangle order, ready for
        /// the caller to pair with Triangles by index.
        /// </summary>
        public bool connect_volumes(List<GeometryNode> geometry, out Mesh msh, out string err_msg)
        {
            try
            {
                // Exceptions from splitting, meshing or Delaunay triangulation surface here and
                // are turned into err_msg instead of propagating.
                if (!connect_breps(geometry, out msh))
                {
                    msh = null;
                    err_msg = "can not connect geometry!";
                    return false;
                }
            }
            catch (Exception ex)
            {
                err_msg = ex.Message;
                msh = null;
                return false;
            }

            // Repair only runs on a mesh that is not closed, so a closed merge result keeps the
            // tags built by connect_breps.
            if (!msh.IsClosed)
            {
                try
                {
                    repair_open_mesh(ref msh);
                }
                catch (Exception ex)
                {
                    err_msg = ex.Message;
                    msh = null;
                    return false;
                }
            }


            if (msh.EntityData != null)
            {
                List<Tuple<Tuple<Point3D, Point3D, Point3D>, GID>> gid = msh.EntityData as List<Tuple<Tuple<Point3D, Point3D, Point3D>, GID>>;

                // Tags are paired with triangles by position only, so when the final triangle
                // count differs from the tag count the pairing is lost; the method then clears
                // EntityData and fails.
                if (gid.Count != msh.Triangles.Count())
                {
                    msh.EntityData = null;
                    err_msg = "Problem: problem associating all constraint surfaces before meshing. ";
                    return false;
                }

                // Each entry keeps only the identifier set, copied into a new SortedSet, and drops
                // the triangle corner points that were needed only while building the mesh.
                var gids = new List<SortedSet<(string, int)>>(gid.Count());
                gid.ForEach(g => gids.Add(new SortedSet<(string, int)>(g.Item2.ID)));

                msh.EntityData = gids; // use this for callback to create ms with uids
            }

            err_msg = "";
            return true;
        }

        /// <summary>
        /// Builds one AABBTree per geometry node from its faces that overlap no earlier tree. Faces
        /// that do overlap are absorbed by every earlier tree they touch, which splits them against
        /// its stored regions and keeps the pieces, so each node either adds a tree or enlarges
        /// existing ones. Afterwards the regions of all trees are meshed and merged into msh, and a
        /// parallel list of (corner points, GID) pairs is stored in EntityData.
        /// </summary>
        private bool connect_breps(List<GeometryNode> geometry, out Mesh msh)
        {
            // Assigned before the empty check so the out parameter is set on the early false
            // return.
            msh = new Mesh();
            if (geometry.Count < 1)
            {
                return false;
            }

            double vtol = _merge_vertices_tol;

            var trees = new List<AABBTree>(geometry.Count());
            for (int i = 0; i < geometry.Count; i++)
            {
                var g = geometry[i];

                // Each returned region has EntityData set to a two-element array: its GID first
                // and a point inside it second.
                var faces = RegionOperations.get_faces(g);


                // simple preprocessing
                if (_do_simple_preprocessing)
                {
                    foreach (var r in faces)
                    {
                        // Snapping edits the region's vertices in place and registers unmatched
                        // ones in _pts for later regions.
                        collapse_near_pts(r, vtol);
                    }
                }


                // remove overlapping regions

                var idxs_to_remove = new HashSet<int>();
                // Each earlier tree records the indices of faces it absorbed; a face touching
                // several trees is split by each of them, and the HashSet keeps its index once.
                for (int k = 0; k < trees.Count; k++)
                {
                    trees[k].Intersect(ref faces, ref idxs_to_remove);
                }
                // Removing in descending index order keeps the remaining indices valid; removing
                // {1, 3} in ascending order would shift the face at 3 to position 2 before it is
                // removed.
                List<int> idxs = idxs_to_remove.ToList();
                idxs.Sort();
                idxs.Reverse();
                foreach (var idx in idxs)
                {
                    faces.RemoveAt(idx);
                }




                // A node whose faces were all absorbed adds no tree, because a tree built from no
                // regions would have no root.
                if (faces.Any())
                {
                    trees.Add(new AABBTree(faces));
                }

            }


            List<Region> unique_regions = new List<Region>();
            // GetValues yields the leaf regions, which after splitting are the pieces with merged
            // identifiers.
            trees.ForEach(a => unique_regions.AddRange(a.GetValues()));

            // The second pass snaps vertices of the pieces created by splitting against the same
            // R-tree that the first pass filled.
            if (_do_simple_preprocessing)
            {
                // simple preprocessing
                foreach (var r in unique_regions)
                {
                    collapse_near_pts(r, vtol);
                }
            }


            if (!unique_regions.Any())
            {
                return false;
            }

            // merge all unique_regions into one mesh
            int ntris = 0;
            // The total triangle count only sizes the tag list so it does not grow while being
            // filled.
            for (int i = 0; i < unique_regions.Count; i++)
            {
                ntris += unique_regions[i].Triangles.Count();
            }

            List<Tuple<Tuple<Point3D, Point3D, Point3D>, GID>> gids = new List<Tuple<Tuple<Point3D, Point3D, Point3D>, GID>>(ntris);
            for (int i = 0; i < unique_regions.Count; i++)
            {
                var reg = unique_regions[i];
                // A region whose mesh has triangles contributes one tag per triangle, in the same
                // order in which its triangles join msh, which keeps list index and triangle index
                // aligned before any welding.
                var mesh = new Mesh(reg.Vertices, reg.Triangles);

                // A region whose mesh has no triangles adds neither triangles nor identifier
                // entries, so both lists stay in step.
                if (mesh.Triangles != null && mesh.Triangles.Length > 0)
                {
                    mesh.Triangles.ToList().ForEach(

                          (t) =>
                          {

                              // The GID is read from the first slot of the region's EntityData and
                              // cloned per triangle, so later unions on one triangle's set do not
                              // change another's.
                              var gid = (reg.EntityData as object[])[0] as GID;
                              var tri = new Tuple<Point3D, Point3D, Point3D>(mesh.Vertices[t.V1].Clone() as Point3D, mesh.Vertices[t.V2].Clone() as Point3D, mesh.Vertices[t.V3].Clone() as Point3D);
                              gids.Add(new Tuple<Tuple<Point3D, Point3D, Point3D>, GID>(tri, gid.Clone() as GID));
                          }); // end foreach ts


                    // The first region with triangles replaces the empty starting mesh only when
                    // it is region 0; otherwise the empty mesh from the start receives every
                    // region through MergeWith.
                    if (i == 0)
                    {
                        msh = mesh;
                    }
                    else
                    {
                        msh.MergeWith(mesh, i == unique_regions.Count - 1, true);
                    }
                }
            } // end for i unique regions

            msh.Regen(0.0);
            // The list is assigned after Regen and is positional, so it describes triangles in
            // merge order.
            msh.EntityData = gids;



            // simple postprocessing
            if (_do_simple_preprocessing)
            {


                // PostProcess rebuilds the tags against the merged mesh's own vertex indices and
                // merges tags of triangles that share the same three vertices.
                List<Tuple<Tuple<Point3D, Point3D, Point3D>, GID>> gids2 = GID.PostProcess(msh, gids);
                msh.EntityData = gids2;
            }

            return true;
        }


        /// <summary>
        /// For each triangle with three distinct corners, walks the vertex adjacency from each
        /// edge's endpoints to find mesh vertices that are collinear with the edge and strictly
        /// between its endpoints. If any edge has such vertices, the polygon made of the corners
        /// and those vertices in order is Delaunay-triangulated and the pieces replace the
        /// triangle; otherwise the triangle is kept. Triangles with the same three vertex indices
        /// in any order are added once, and each keeps a clone of its source tag. msh is replaced
        /// by a new mesh and its tag list.
        /// </summary>
        private void repair_open_mesh(ref Mesh msh)
        {
            // get stuff
            List<Point3D> pts = msh.Vertices.ToList();
            IndexTriangle[] tris = msh.Triangles;
            List<Tuple<Tuple<Point3D, Point3D, Point3D>, GID>> gid = msh.EntityData as List<Tuple<Tuple<Point3D, Point3D, Point3D>, GID>>;


            // vertex and adjacency data
            Dictionary<Point3D, int> ptid = new Dictionary<Point3D, int>();
            foreach (var p in pts)
            {
                if (!ptid.ContainsKey(p))
                {
                    ptid[p] = ptid.Count;
                }
            }

            // Undirected adjacency: every triangle edge is stored in both directions, so each
            // vertex maps to all vertices it shares an edge with.
            Dictionary<int, HashSet<int>> ptadj = new Dictionary<int, HashSet<int>>();
            foreach (var t in tris)
            {
                for (int i = 0; i < 3; i++)
                {
                    // For i = 0, 1, 2 the edge runs V1 to V2, V2 to V3 and V3 to V1; the -1 branch
                    // is never taken.
                    int idr = i == 0 ? t.V1 : i == 1 ? t.V2 : i == 2 ? t.V3 : -1;
                    int idc = i == 2 ? t.V1 : i == 0 ? t.V2 : i == 1 ? t.V3 : -1;

                    if (ptadj.ContainsKey(idr))
                    {
                        ptadj[idr].Add(idc);
                    }
                    else
                    {
                        ptadj[idr] = new HashSet<int> { idc };
                    }


                    if (ptadj.ContainsKey(idc))
                    {
                        ptadj[idc].Add(idr);
                    }
                    else
                    {
                        ptadj[idc] = new HashSet<int> { idr };
                    }
                }
            }




            // now, go through tris, if t.v1 != t.v2, t.v2 != t.v3, t.v1 != t.v3, fill.
            // make comparer for counterclockwise ordering comparison
            TripleCombinatorialEqualityComparer comp = new TripleCombinatorialEqualityComparer();
            // The comparer treats any ordering of the same three indices as equal, so (3, 5, 9)
            // and (9, 5, 3) count as one triangle here.
            var __cur_tris = new HashSet<(int, int, int)>(comp);


            // Capacity leaves a tenth extra for triangles that get split; 1000 input triangles
            // reserve 1100 slots.
            var tris2 = new List<IndexTriangle>(tris.Count() + tris.Count() / 10);
            var gid2 = new List<Tuple<Tuple<Point3D, Point3D, Point3D>, GID>>(tris.Count() + tris.Count() / 10);

            for (int i = 0; i < tris.Count(); i++)
            {
                var t = tris[i];
                // Tags are paired with triangles by index; when EntityData is not the expected
                // list every new triangle gets a null tag.
                var g = gid != null ? gid[i] : null;

                // Triangles with a repeated index are dropped together with their tag.
                if (t.V1 == t.V2 || t.V2 == t.V3 || t.V1 == t.V3)
                {
                    continue;
                }

                bool any_rebuilt = false;
                var rebuilt_mesh = new List<List<int>>();
                for (int e = 0; e < 3; e++)
                {
                    // For edge e the endpoints are v_1 and v_2 and v_3 is the opposite corner.
                    int v_1 = e == 0 ? t.V1 : e == 1 ? t.V2 : e == 2 ? t.V3 : -1;
                    int v_2 = e == 0 ? t.V2 : e == 1 ? t.V3 : e == 2 ? t.V1 : -1;
                    int v_3 = e == 0 ? t.V3 : e == 1 ? t.V1 : e == 2 ? t.V2 : -1;

                    if ((v_1 >= 0) && (v_2 >= 0))
                    {
                        // edges already considered, stored with sorted indices
                        HashSet<(int, int)> lcomp = new HashSet<(int, int)>();
                        // Seeding with the triangle's own three edges keeps the walk from treating
                        // those edges as segments lying along v_1 to v_2.
                        lcomp.Add(v_1 < v_2 ? (v_1, v_2) : (v_2, v_1));
                        lcomp.Add(v_1 < v_3 ? (v_1, v_3) : (v_3, v_1));
                        lcomp.Add(v_2 < v_3 ? (v_2, v_3) : (v_3, v_2));


                        // find points exactly overlapping line segment
                        var clv = new Segment3D(pts[v_1], pts[v_2]);


                        // The set serves as the work queue; it starts with both endpoints so the
                        // walk can reach on-edge vertices from either end.
                        HashSet<int> ptvisited = new HashSet<int> { v_1, v_2 }; // keep track of visited ids

                        var clp = new List<Tuple<double, int>>(); // keep track of collinear points for early termination of v_1-v_2 line

                        // Only vertices collinear with the edge and projecting strictly inside it
                        // enter the queue, so the walk follows chains of edges lying on the
                        // segment. For v_1 at (0,0,0) and v_2 at (2,0,0), an adjacent vertex at
                        // (1,0,0) projects to 0.5 and is collected, while one at (3,0,0) projects
                        // past 1 and is not.
                        while (ptvisited.Any()) // while not all points have been searched
                        {
                            // get id of next point in queue
                            int pid = ptvisited.First();

                            // A vertex with no adjacency entry has no edges to follow and is
                            // simply dropped from the queue.
                            if (!ptadj.ContainsKey(pid))
                            {
                                ptvisited.Remove(pid);
                                continue;
                            }


                            // get jds for current points
                            var jds = ptadj[pid];

                            // add pts on line between v_1, v_2 to queue
                            var clp_next = new List<Tuple<double, int>>();

                            foreach (var j in jds)
                            {
                                // Edge keys use the smaller index first so both directions of an
                                // edge map to one entry.
                                var lcp = pid < j ? (pid, j) : (j, pid); // get line between current point and j
                                var clint = new Segment3D(pts[pid], pts[j]);

                                // check if current line is between v1, v2, pt is not already clp, and if areCollinear
                                if (!lcomp.Contains(lcp) && !clp.Exists(x => x.Item2 == j) && Segment3D.AreCollinear(clv, clint))
                                {
                                    // check if point is between p1-p2
                                    var t0 = clv.Project(pts[j]);
                                    if (0.0 < t0 && t0 < 1.0)
                                    {
                                        clp_next.Add(new Tuple<double, int>(t0, j)); // add point to set
                                    }
                                }

                                // Marking every examined edge ensures each edge is tested at most
                                // once across the whole walk for this side.
                                lcomp.Add(lcp);
                            }

                            ptvisited.Remove(pid);

                            // add new pts
                            if (clp_next.Any())
                            {
                                foreach (Tuple<double, int> ti in clp_next)
                                {
                                    // A point reachable along several edges is collected only
                                    // once, keyed by its vertex index.
                                    if (!clp.Exists(x => x.Item2 == ti.Item2))
                                    {
                                        clp.Add(ti);
                                    }
                                }

                                foreach (Tuple<double, int> ti in clp_next)
                                {
                                    ptvisited.Add(ti.Item2);
                                } // end foreach j in clp
                            }
                        }


                        //construct mesh
                        var new_edge = new List<int> { v_1 };
                        clp.Sort((x, y) => x.Item1.CompareTo(y.Item1));
                        clp.ForEach(x => new_edge.Add(x.Item2));
                        new_edge.Add(v_2);

                        rebuilt_mesh.Add(new_edge);

                        // One edge with interior points is enough to rebuild the whole triangle.
                        any_rebuilt |= clp.Any();
                    }
                }






                // now need to build points and tris from the set of all points
                if (any_rebuilt)
                {

                    // Each side chain is added without its last point, since that point starts the
                    // next chain. A triangle with one point m on its first side gives V1, m, V2,
                    // V3, and the first point is then repeated to close the polygon.
                    var new_pts = new List<Point3D>();
                    foreach (var edge in rebuilt_mesh)
                    {
                        for (var j = 0; j < edge.Count - 1; j++)
                        {
                            new_pts.Add(pts[edge[j]]);
                        }
                    }
                    new_pts.Add(new_pts.First().Clone() as Point3D);

                    Point3D[] pp;
                    IndexTriangle[] pt;

                    try
                    {
                        // A failed triangulation is reported with every polygon point and its
                        // distance to the next one, and the exception reaches connect_volumes.
                        DelaunayPlanar delaunay = new DelaunayPlanar(new_pts, null);
                        delaunay.Triangulate(out pp, out pt);
                    }
                    catch (Exception ex)
                    {
                        // The original exception message is discarded; only the polygon listing
                        // forms the new message.
                        string err = ex.Message;
                        err = "";

                        for (int k = 0; k < new_pts.Count(); k++)
                        {
                            int next_k = (k + 1) % new_pts.Count();

                            Point3D a = new_pts[k];
                            Point3D b = new_pts[next_k];
                            err = err + "(" + a + "), δ = " + a.DistanceTo(b) + Environment.NewLine;
                        }

                        throw new Exception("Problem merging:" + Environment.NewLine + err);
                    }


                    // Output points equal to known points reuse their existing number; new points
                    // are appended to pts and numbered by the new list length.
                    foreach (var p in pt)
                    {
                        var tri = new List<Point3D> { pp[p.V1], pp[p.V2], pp[p.V3] };

                        foreach (var q in tri)
                        {
                            if (!ptid.ContainsKey(q))
                            {
                                ptid[q] = pts.Count();
                                pts.Add(q);
                            }
                        }

                        int id0 = ptid[tri[0]];
                        int id1 = ptid[tri[1]];
                        int id2 = ptid[tri[2]];

                        // A piece already produced by another triangle, in any vertex order, is
                        // skipped together with its tag.
                        if (!__cur_tris.Contains((id0, id1, id2)))
                        {

                            tris2.Add(new IndexTriangle(id0, id1, id2));
                            __cur_tris.Add((id0, id1, id2));
                            // Every piece inherits a clone of the source triangle's tag; with null
                            // tags the clone is null too.
                            gid2.Add(new Tuple<Tuple<Point3D, Point3D, Point3D>, GID>(new Tuple<Point3D, Point3D, Point3D>(tri[0].Clone() as Point3D, tri[1].Clone() as Point3D, tri[2].Clone() as Point3D), g?.Item2.Clone() as GID));
                        }


                    }

                }
                else


                {

                    // A triangle with no on-edge vertices keeps its original vertex indices.
                    int id0 = t.V1;
                    int id1 = t.V2;
                    int id2 = t.V3;
                    if (!__cur_tris.Contains((id0, id1, id2)))
                    {

                        tris2.Add(new IndexTriangle(id0, id1, id2));
                        __cur_tris.Add((id0, id1, id2));
                        gid2.Add(new Tuple<Tuple<Point3D, Point3D, Point3D>, GID>(new Tuple<Point3D, Point3D, Point3D>(pts[t.V1].Clone() as Point3D, pts[t.V2].Clone() as Point3D, pts[t.V3].Clone() as Point3D), g?.Item2.Clone() as GID));
                    }
                }



            }

            // Vertices include points of dropped triangles and points appended by triangulation;
            // the tag list must still match the final triangle count, which connect_volumes
            // checks.
            msh = new Mesh(pts.Count(), tris2.Count(), Mesh.natureType.Plain);
            msh.Vertices = pts.ToArray();
            msh.Triangles = tris2.ToArray();
            msh.Weld();

            msh.Regen(0.0);

            msh.EntityData = gid2;
        }



        /// <summary>
        /// Snaps each vertex of r to the closest point stored in _pts when their squared distance
        /// is positive and below tol; a vertex with no such neighbour is added to _pts unless an
        /// equal point is already stored. Vertices are replaced in place by clones, so r keeps no
        /// reference into the R-tree.
        /// </summary>
        private void collapse_near_pts(Region r, double tol)
        {
            if (r.Vertices == null)
            {
                // Regen produces the vertex array when the region has none yet.
                r.Regen(0.0);
            }


            for (int i = 0; i < r.Vertices.Count(); i++)
            {
                var p = r.Vertices[i].Clone() as Point3D;


                // check if near another point
                Point3D near = null;
                double dist = double.MaxValue;

                // The search radius covers the distance matched by the squared test: tol 1e-6
                // gives sqrt 1e-3 and a radius of 2e-3.
                double sqrt_tol = Math.Sqrt(tol);
                var nearby_pts = _pts.Nearest(new Dallatix.RTree.Point(p.X, p.Y, p.Z), 2 * sqrt_tol);
                foreach (var other_p in nearby_pts)
                {
                    if (other_p == null)
                    {
                        continue;
                    }

                    var other_dist = Point3D.DistanceSquared(p, other_p);
                    if (other_dist < dist) // if there are multiple cadidates, use the closest
                    {
                        near = other_p;
                        dist = other_dist;
                    }
                }


                // if there's a near point, collapse this point, otherwise try to add to rtree
                if (near != null && dist > 0.0 && dist < tol)
                {
                    r.Vertices[i] = near.Clone() as Point3D;
                }
                else if (!_pts.hasItem(p))
                {
                    // Rectangle arguments are X min, Y min, X max, Y max, Z min, Z max, forming a
                    // cube of half-width tol around the point.
                    Dallatix.RTree.Rectangle rect = new Dallatix.RTree.Rectangle(p.X - tol, p.Y - tol, p.X + tol, p.Y + tol, p.Z - tol, p.Z + tol);
                    _pts.Add(rect, p.Clone() as Point3D);
                }
            }
        }


        /// <summary>
        /// Carries a sorted set of (string, int) identifiers for a region or triangle.
        /// </summary>
        private class GID : ICloneable
        {
            public object Clone()
            {
                // MemberwiseClone would share the ID set, so the copy receives its own set; unions
                // on the copy leave the source unchanged.
                GID copy = MemberwiseClone() as GID;
                copy.ID = new SortedSet<(string, int)>(ID);
                return copy;
            }

            public SortedSet<(string, int)> ID = new SortedSet<(string, int)>();

            /// <summary>
            /// Rebuilds the tags for the triangles of m. Each input tag's corner points are mapped
            /// to vertex indices of m, by exact lookup first and otherwise through the nearest
            /// R-tree point within tol, and tags landing on the same three indices in any order
            /// have their identifiers unioned. Each triangle of m then takes the merged tag for its
            /// own indices, or, if none exists, the tag found by nearestID, falling back to the
            /// input tag at the same position. The input list must have at least one entry per
            /// triangle of m.
            /// </summary>
            public static List<Tuple<Tuple<Point3D, Point3D, Point3D>, GID>> PostProcess(Mesh m, List<Tuple<Tuple<Point3D, Point3D, Point3D>, GID>> gid)
            {
                List<Tuple<Tuple<Point3D, Point3D, Point3D>, GID>> ret = new List<Tuple<Tuple<Point3D, Point3D, Point3D>, GID>>(gid.Count());

                if (m.Vertices == null)
                {
                    return ret;
                }


                // The tolerance scales with model size: a bounding box diagonal of 100 gives 1e-4.
                double tol = m.BoxSize.Diagonal * (1e-6);


                Dictionary<Point3D, int> ptid = new Dictionary<Point3D, int>(m.Vertices.Count());
                RTree<Point3D> pts = new RTree<Point3D>();
                // The R-tree keeps one copy of each distinct point, while ptid maps a point to the
                // last index at which it occurs.
                for (int i = 0; i < m.Vertices.Count(); i++)
                {
                    var c = m.Vertices[i].Clone() as Point3D;

                    if (!pts.hasItem(c))
                    {
                        Dallatix.RTree.Rectangle r = new Dallatix.RTree.Rectangle(c.X - tol, c.Y - tol, c.X + tol, c.Y + tol, c.Z - tol, c.Z + tol);
                        pts.Add(r, c.Clone() as Point3D);
                    }

                    ptid[c] = i;
                }


                var zipped = new Dictionary<(int, int, int), GID>(new TripleCombinatorialEqualityComparer());
                foreach (var key_val in gid)
                {
                    var p1 = key_val.Item1.Item1;
                    var p2 = key_val.Item1.Item2;
                    var p3 = key_val.Item1.Item3;

                    var p_near = nearestPt(pts, p1, tol);
                    var q_near = nearestPt(pts, p2, tol);
                    var r_near = nearestPt(pts, p3, tol);


                    // Exact matches use their own index; otherwise the index of the nearest stored
                    // point stands in.
                    var id1 = ptid.ContainsKey(p1) ? ptid[p1] : ptid[p_near];
                    var id2 = ptid.ContainsKey(p2) ? ptid[p2] : ptid[q_near];
                    var id3 = ptid.ContainsKey(p3) ? ptid[p3] : ptid[r_near];

                    var key = (id1, id2, id3);
                    // The first tag for an index triple is stored by reference, so later unions
                    // also change that entry of the input list.
                    if (zipped.ContainsKey(key))
                    {
                        zipped[key].ID.UnionWith(key_val.Item2.ID);
                    }
                    else
                    {
                        zipped[key] = key_val.Item2;
                    }
                }



                // create mesh, and iterate through it to build up gids, and correct local identifiers
                var vrt = m.Vertices; // not cloning, as we'll be cloning individual points anyway
                // The edge-to-triangle map is built once and shared by every neighbour search
                // below.
                var adjT = Adj(m);
                for (int i = 0; i < m.Triangles.Count(); i++)
                {
                    var t = m.Triangles[i];

                    // save computation, case where all tri points are the same
                    var t_key = (t.V1, t.V2, t.V3);


                    Point3D p1 = vrt[t.V1].Clone() as Point3D;
                    Point3D p2 = vrt[t.V2].Clone() as Point3D;
                    Point3D p3 = vrt[t.V3].Clone() as Point3D;

                    var t_cur = m.Triangles[i].Clone() as IndexTriangle;
                    // The fallback tag comes from the input entry at the same position as the
                    // triangle.
                    var g_cur = gid[i].Item2.Clone() as GID;

                    var g_new = zipped.ContainsKey(t_key) ? zipped[t_key].Clone() as GID : nearestID(m, adjT, zipped, t_cur, g_cur);


                    var test = new Tuple<Tuple<Point3D, Point3D, Point3D>, GID>(Tuple.Create(vrt[t.V1].Clone() as Point3D, vrt[t.V2].Clone() as Point3D, vrt[t.V3].Clone() as Point3D), g_new);
                    ret.Add(test);
                }


                return ret;
            }


            /// <summary>
            /// Returns the stored point closest to p among those the R-tree reports within twice
            /// the radius, or p itself when there is none.
            /// </summary>
            private static Point3D nearestPt(RTree<Point3D> pts, Point3D p, double radius)
            {
                Point3D ptr = null;
                double min_dist = double.MaxValue;

                var pt_geo = new Dallatix.RTree.Point(p.X, p.Y, p.Z);
                var pis = pts.Nearest(pt_geo, 2 * radius);
                foreach (var q in pis)
                {
                    if (q == null)
                    {
                        continue;
                    }

                    var dist = Point3D.DistanceSquared(p, q);
                    if (dist < min_dist)
                    {
                        ptr = q;
                        min_dist = dist;
                    }
                }


                if (ptr == null)
                {
                    return p;
                }
                return ptr;
            }

            /// <summary>
            /// Searches outwards from triangle t for the closest neighbour with a stored tag,
            /// allowing at most 30 recursive visits, and returns gid_default when the search finds
            /// nothing.
            /// </summary>
            private static GID nearestID(Mesh m, Dictionary<(int, int), HashSet<(int, int, int)>> adj, Dictionary<(int, int, int), GID> gid, IndexTriangle t, GID gid_default)
            {
                int itr = 0;
                int max_itr = 30;

                // set of tri idx already visited
                HashSet<(int, int, int)> tvisited = new HashSet<(int, int, int)>(new TripleCombinatorialEqualityComparer());

                var recurse_out = nearestID(gid, adj, m.Vertices, t, t, tvisited, max_itr, ref itr);
                if (recurse_out != null)
                {
                    return recurse_out;
                }

                return gid_default;
            }

            /// <summary>
            /// t stays the target whose orientation is matched, while s is the triangle whose edges
            /// are being expanded. Neighbours across s's edges are tested first; the first one that
            /// is parallel to t within 1e-3 and has a stored tag is returned at once. Otherwise the
            /// neighbours are explored depth-first in increasing angle to t. The iteration counter
            /// is passed by ref, so the limit covers the whole recursion, not each branch.
            /// </summary>
            private static GID nearestID(Dictionary<(int, int, int), GID> gid, Dictionary<(int, int), HashSet<(int, int, int)>> _edges_to_adjT, Point3D[] pts, IndexTriangle t, IndexTriangle s, HashSet<(int, int, int)> tvisited, int max_itr, ref int itr)
            {
                var p1 = pts[t.V1].Clone() as Point3D;
                var p2 = pts[t.V2].Clone() as Point3D;
                var p3 = pts[t.V3].Clone() as Point3D;


                itr++;
                // A degenerate target fails on the first visit, so the caller returns the default
                // tag.
                if (itr > max_itr || IsDegenerate(t, p1, p2, p3))
                {
                    return null;
                }

                tvisited.Add((t.V1, t.V2, t.V3));

                // The target's vector is built from its three corners and normalized once, then
                // compared with the vector built the same way for each neighbour.
                var nt = new Vector3D(p1, p2, p3);
                nt.Normalize();

                // Edges are looked up in the order they occur in s, but the adjacency map ignores
                // direction.
                var typ1 = (s.V1, s.V2);
                var typ2 = (s.V2, s.V3);
                var typ3 = (s.V3, s.V1);


                List<(int, int)> _typs = new List<(int, int)>();
                _typs.Add(typ1);
                _typs.Add(typ2);
                _typs.Add(typ3);


                // sorted set of angles to prioritize what to search next...
                SortedSet<Tuple<double, (int, int, int)>> priority = new SortedSet<Tuple<double, (int, int, int)>>();


                foreach (var typ in _typs)
                {
                    if (!_edges_to_adjT.ContainsKey(typ) || !_edges_to_adjT[typ].Any())
                    {
                        continue;
                    }

                    var typlist = _edges_to_adjT[typ];
                    foreach (var tyn in typlist)
                    {
                        Point3D n1 = pts[tyn.Item1].Clone() as Point3D;
                        Point3D n2 = pts[tyn.Item2].Clone() as Point3D;
                        Point3D n3 = pts[tyn.Item3].Clone() as Point3D;


                        // s appears under each of its own edges, but it is already in tvisited, so
                        // it is never its own neighbour.
                        if (tvisited.Contains(tyn) || IsDegenerate(new IndexTriangle(tyn.Item1, tyn.Item2, tyn.Item3), n1, n2, n3))
                        {
                            continue;
                        }



                        var nn = new Vector3D(n1, n2, n3);
                        nn.Normalize();


                        if (Vector3D.AreParallel(nt, nn, 1e-3) && gid.ContainsKey(tyn))
                        {
                            return gid[tyn];
                        }

                        // Marking the neighbour before recursing keeps sibling branches from
                        // visiting it again.
                        tvisited.Add(tyn);
                        var angle = Vector3D.AngleBetween(nt, nn);
                        // Candidates are ordered by angle, with ties broken by index triple, so
                        // the most nearly parallel neighbour is explored first.
                        priority.Add(Tuple.Create(angle, tyn));
                    }
                }


                GID recurse_out = null;
                foreach (Tuple<double, (int, int, int)> key_val in priority)
                {
                    IndexTriangle tx = new IndexTriangle(key_val.Item2.Item1, key_val.Item2.Item2, key_val.Item2.Item3);
                    recurse_out = nearestID(gid, _edges_to_adjT, pts, t, tx, tvisited, max_itr, ref itr);


                    if (recurse_out != null)
                    {
                        return recurse_out;
                    }


                    // Once the shared budget is spent, the remaining candidates are abandoned.
                    if (itr > max_itr)
                    {
                        return null;
                    }
                }

                return recurse_out;
            }

            /// <summary>
            /// Maps each undirected edge to the triangles containing it; triangles (0,1,2) and
            /// (2,1,3) both appear under the key (1,2), which also matches (2,1).
            /// </summary>
            private static Dictionary<(int, int), HashSet<(int, int, int)>> Adj(Mesh m)
            {
                Dictionary<(int, int), HashSet<(int, int, int)>> dictAdjT = new Dictionary<(int, int), HashSet<(int, int, int)>>(new DoubleCombinatorialEqualityComparer());
                foreach (var t in m.Triangles)
                {
                    var e1 = (t.V1, t.V2);
                    var e2 = (t.V2, t.V3);
                    var e3 = (t.V3, t.V1);
                    var k = (t.V1, t.V2, t.V3);

                    if (!dictAdjT.ContainsKey(e1))
                    {
                        dictAdjT.Add(e1, new HashSet<(int, int, int)>(new TripleCombinatorialEqualityComparer()));
                    }
                    if (!dictAdjT.ContainsKey(e2))
                    {
                        dictAdjT.Add(e2, new HashSet<(int, int, int)>(new TripleCombinatorialEqualityComparer()));
                    }
                    if (!dictAdjT.ContainsKey(e3))
                    {
                        dictAdjT.Add(e3, new HashSet<(int, int, int)>(new TripleCombinatorialEqualityComparer()));
                    }

                    dictAdjT[e1].Add(k);
                    dictAdjT[e2].Add(k);
                    dictAdjT[e3].Add(k);

                }

                return dictAdjT;
            }

            /// <summary>
            /// A triangle counts as degenerate when two indices repeat or when the segments from p1
            /// to p2 and from p1 to p3 are collinear, which covers zero-area triangles with
            /// distinct indices.
            /// </summary>
            private static bool IsDegenerate(IndexTriangle t, Point3D p1, Point3D p2, Point3D p3)
            {
                Segment3D l1 = new Segment3D(p1, p2);
                Segment3D l2 = new Segment3D(p1, p3);
                return (t.V1 == t.V2 || t.V1 == t.V3 || t.V2 == t.V3 || Segment3D.AreCollinear(l1, l2));
            }
        }



        /// <summary>
        /// Two triples are equal when they hold the same three integers in any of the six orders,
        /// so (1,2,3) equals (3,1,2) and (2,1,3). Triples that MeshUtility.IsInvalid rejects never
        /// compare equal, not even to themselves.
        /// </summary>
        private class TripleCombinatorialEqualityComparer : IEqualityComparer<(int, int, int)>
        {
            public bool Equals((int, int, int) c1, (int, int, int) c2)
            {
                if (MeshUtility.IsInvalid(c1) || MeshUtility.IsInvalid(c2))
                {
                    return false;
                }


                bool ret = false;



                ret = c1.Item1 == c2.Item1 && c1.Item2 == c2.Item2 && c1.Item3 == c2.Item3 ? true : ret;
                ret = c1.Item1 == c2.Item1 && c1.Item2 == c2.Item3 && c1.Item3 == c2.Item2 ? true : ret;

                ret = c1.Item1 == c2.Item2 && c1.Item2 == c2.Item1 && c1.Item3 == c2.Item3 ? true : ret;
                ret = c1.Item1 == c2.Item2 && c1.Item2 == c2.Item3 && c1.Item3 == c2.Item1 ? true : ret;

                ret = c1.Item1 == c2.Item3 && c1.Item2 == c2.Item1 && c1.Item3 == c2.Item2 ? true : ret;
                ret = c1.Item1 == c2.Item3 && c1.Item2 == c2.Item2 && c1.Item3 == c2.Item1 ? true : ret;


                return ret;
            }

            public int GetHashCode((int, int, int) c)
            {
                // A sum does not depend on order, so every ordering that Equals accepts produces
                // the same hash.
                return 0 + c.Item1.GetHashCode() + c.Item2.GetHashCode() + c.Item3.GetHashCode();
            }
        }

        /// <summary>
        /// Pairs are equal in either order, so (4,7) equals (7,4); pairs rejected by
        /// MeshUtility.IsInvalid never compare equal.
        /// </summary>
        private class DoubleCombinatorialEqualityComparer : IEqualityComparer<(int, int)>
        {
            public bool Equals((int, int) c1, (int, int) c2)
            {
                if (MeshUtility.IsInvalid(c1) || MeshUtility.IsInvalid(c2))
                {
                    return false;
                }


                bool ret = false;


                ret = c1.Item1 == c2.Item1 && c1.Item2 == c2.Item2 ? true : ret;
                ret = c1.Item1 == c2.Item2 && c1.Item2 == c2.Item1 ? true : ret;


                return ret;
            }

            public int GetHashCode((int, int) c)
            {
                return 0 + c.Item1.GetHashCode() + c.Item2.GetHashCode();
            }
        }




        private class RegionOperations
        {
            /// <summary>
            /// Converts a node's entity into planar regions: each face of each portion of a Solid,
            /// or each polygon face of a Mesh; any other entity gives an empty list. Each region
            /// gets an empty GID and an interior point, and then the identifier of the
            /// best-overlapping face piece of the node, when one is found, is added to that GID.
            /// </summary>
            public static List<Region> get_faces(GeometryNode gn)
            {
                List<Region> regions = new List<Region>();
                RTree<Region> ids;

                if (gn.CleanEntity is Solid)
                {

                    var s = gn.CleanEntity as Solid;

                    for (int i = 0; i < s.Portions.Count; i++)
                    {
                        for (int j = 0; j < s.Portions[i].FaceCount; j++)
                        {
                            LinearPath[] outer = new LinearPath[1];
                            LinearPath[] inner;
                            s.Portions[i].GetFace(j, out outer[0], out inner, 1e-6);

                            // Hole loops follow the outer loop in the contour array passed to the
                            // Region.
                            var cs = inner != null && inner.Any() ? outer.Concat(inner).ToArray() : outer;
                            var r = new Region(cs);
                            r.Regen(0.0);

                            // Faces that produce no triangles are skipped, so every returned
                            // region can be meshed and has an interior point.
                            if (r.Triangles.Count() > 0)
                            {
                                r.EntityData = new object[2]; // first element is selection id, 2nd is point guaranteed to be inside the region
                                (r.EntityData as object[])[0] = new GID();
                                (r.EntityData as object[])[1] = get_point_in_region(r);
                                regions.Add(r);
                            }
                        }
                    }
                }
                else if (gn.CleanEntity is Mesh)
                {
                    var m = gn.CleanEntity as Mesh;
                    m.Regen(0.0);
                    var ms = Mesher3D.GetFacesAsPolygons(m, 1e-6);
                    regions = new List<Region>(ms.Count());

                    foreach (var r in ms)
                    {
                        r.EntityData = new object[2]; // first element is selection id, 2nd is point guaranteed to be inside the region
                        (r.EntityData as object[])[0] = new GID();
                        (r.EntityData as object[])[1] = get_point_in_region(r);

                        regions.Add(r);
                    }
                }
                else
                {
                    // No selection identifiers are looked up for other entity types.
                    return regions;
                }


                // construct object with selection id
                ids = ConstructSelectionIDs(gn);


                // Construct a map between selection ids, for faster lookup in the future
                Dictionary<int, SortedSet<int>> map_ids = new Dictionary<int, SortedSet<int>>();
                List<Tuple<SortedSet<int>, SortedSet<int>>> related_ids = new List<Tuple<SortedSet<int>, SortedSet<int>>>();

                // assign entity data for volumes from faces
                for (int i = 0; i < regions.Count; i++)
                {
                    var r = regions[i];

                    // The chosen identifier belongs to the face piece whose intersection with r
                    // has the largest area.
                    var rid = GetSelectionID(ids, r);
                    // When no piece overlaps, the region keeps an empty identifier set.
                    if (MeshUtility.IsInvalid(rid))
                    {
                        continue;
                    }

                    var g_ids = (r.EntityData as object[])[0] as GID;
                    g_ids.ID.Add(rid);

                    var hash = g_ids.ID.First().Item2;
                    if (map_ids.ContainsKey(hash))
                    {
                        map_ids[hash].Add(i);
                    }
                    else
                    {
                        map_ids.Add(hash, new SortedSet<int>(new List<int> { i }));
                    }
                }

                return regions;
            }


            /// <summary>
            /// Builds an R-tree of one-triangle regions, one per triangle of every mesh face piece
            /// of the node, each tagged with the node's UID and the piece's RefID. Pieces whose
            /// entity is not a Mesh add nothing.
            /// </summary>
            private static RTree<Region> ConstructSelectionIDs(GeometryNode gn)
            {
                List<EntityPiece> facepieces = gn.Sub.GetFaceEntityPieces(null);
                RTree<Region> ids = new RTree<Region>();

                foreach (var pair in facepieces)
                {
                    var e = pair.Entity;
                    var nid = pair.RefID;

                    if (e is Mesh)
                    {
                        var m = (e as Mesh).Clone() as Mesh;

                        foreach (var t in m.Triangles)
                        {
                            // The path repeats its first vertex so the triangle contour is closed.
                            LinearPath l = new LinearPath(new List<Point3D> {
                                   (m.Vertices[t.V1].Clone() as Point3D),
                                   (m.Vertices[t.V2].Clone() as Point3D),
                                   (m.Vertices[t.V3].Clone() as Point3D),
                                   (m.Vertices[t.V1].Clone() as Point3D) });

                            Region r = new Region(l);
                            r.Regen(0.0);
                            if (r.Triangles.Count() > 0)
                            {
                                // Unlike the two-element arrays used elsewhere, EntityData here is
                                // a (string, int) tuple, which GetSelectionID casts back.
                                r.EntityData = (gn.UID, nid);

                                Point3D boxmin;
                                Point3D boxmax;
                                var tol = Geometer.getTolerance(r);
                                // The box gets a minimum size from the region's tolerance, so a
                                // flat triangle still has an R-tree box with some thickness.
                                Geometer.ComputeBoundingBoxMinSize(l.Vertices, tol, out boxmin, out boxmax);


                                Dallatix.RTree.Rectangle rect = new Dallatix.RTree.Rectangle(boxmin.X, boxmin.Y, boxmax.X, boxmax.Y, boxmin.Z, boxmax.Z);
                                ids.Add(rect, r);
                            }
                        }
                    }
                }

                return ids;
            }

            /// <summary>
            /// Finds the one-triangle regions whose boxes meet r's box and returns the identifier
            /// of the one with the largest positive overlap area, or MeshUtility.InvalidUIDx when
            /// none has any.
            /// </summary>
            private static (string, int) GetSelectionID(RTree<Region> ids, Region r)
            {
                // get bounding box
                Dallatix.RTree.Rectangle rbox = getRBox(r.BoxMin, r.BoxMax);
                var pot_ids = ids.Intersects(rbox);

                // sometimes, point instersects slightly with other surrounding point, ovlc should be 0.., but its not - box is actually degenerate (length ~0 on one dimm) add a small number (to the z dim, bc surfaces are normally xy->) and then check again
                if (!pot_ids.Any())
                {
                    // The retry widens the box by a hundredth of its diagonal on every side; a
                    // diagonal of 5 adds 0.05 on each axis.
                    var diam = r.BoxSize.Diagonal / 100.0;

                    var diff = new Point3D(diam, diam, diam);
                    rbox = getRBox(r.BoxMin - diff, r.BoxMax + diff);
                    pot_ids = ids.Intersects(rbox);
                }




                var rid = (index: -1.0, id: MeshUtility.InvalidUIDx);
                foreach (var pot in pot_ids)
                {
                    // covarage index, we want this close to 1
                    double ovlc = area_overlap(pot, r);

                    if (ovlc > 0.0)
                    {
                        // The first candidate with positive area is taken, and later ones replace
                        // it only with a larger area.
                        if (MeshUtility.IsInvalid(rid.id) || rid.index < ovlc)
                        {
                            rid.id = ((string, int))pot.EntityData;
                            rid.index = ovlc;
                        }
                    }
                }

                return rid.id;
            }


            /// <summary>
            /// Returns -1 when the planes differ, the boxes miss each other or the intersection
            /// throws; 0 when either intersection order is empty; otherwise the summed area of the
            /// r1-with-r2 intersection pieces.
            /// </summary>
            private static double area_overlap(Region r1, Region r2)
            {
                // check if bounds and the planes are similar enough


                if (is_same_plane(r1.Plane, r2.Plane) && BoundingBoxOperations.do_overlap(r1.BoxMin, r1.BoxMax, r2.BoxMin, r2.BoxMax))
                {
                    // calculating the intersection of essentially spatially overlapping boxes of the projections, so they could be degenerate in one dimension...
                    try
                    {
                        var r1r2 = Region.Intersection(r1, r2);
                        var r2r1 = Region.Intersection(r2, r1);

                        // compute the area of the intersection
                        if (r1r2 != null && r1r2.Any() && r2r1 != null && r2r1.Any())
                        {
                            double hm = 0.0;

                            foreach (var r1r in r1r2)
                            {
                                r1r.Regen(0.0);
                                if (r1r.Triangles.Any())
                                {
                                    AreaProperties a = new AreaProperties(r1r.Vertices, r1r.Triangles);
                                    hm += a.Area;
                                }
                            }

                            return hm;
                        }
                        else
                        {
                            return 0.0;
                        }
                    }
                    catch (Exception ex)
                    {
                        var asdfas = ex.Message;
                    }
                }


                return -1.0;
            }

            /// <summary>
            /// Converts a box into the R-tree rectangle form, whose argument order is X min, Y min,
            /// X max, Y max, Z min, Z max.
            /// </summary>
            private static Dallatix.RTree.Rectangle getRBox(Point3D BoxMin, Point3D BoxMax)
            {
                return new Dallatix.RTree.Rectangle(BoxMin.X, BoxMin.Y, BoxMax.X, BoxMax.Y, BoxMin.Z, BoxMax.Z);
            }


            /// <summary>
            /// Builds one region per solid face in the same way as get_faces, tagging each with
            /// (uid, nid) only when uid is non-empty and nid is not negative.
            /// </summary>
            public static List<Region> get_regions(Solid s, string uid = "", int nid = -1)
            {
                List<Region> regions = new List<Region>();

                for (int i = 0; i < s.Portions.Count; i++)
                {
                    for (int j = 0; j < s.Portions[i].FaceCount; j++)
                    {
                        LinearPath[] outer = new LinearPath[1];
                        LinearPath[] inner;
                        s.Portions[i].GetFace(j, out outer[0], out inner, 1e-6);

                        var cs = inner != null && inner.Any() ? outer.Concat(inner).ToArray() : outer;
                        var r = new Region(cs);
                        r.Regen(0.0);

                        if (r.Triangles.Count() > 0)
                        {
                            r.EntityData = new object[2]; // first element is selection id, 2nd is point guaranteed to be inside the region
                            (r.EntityData as object[])[0] = new GID();
                            (r.EntityData as object[])[1] = get_point_in_region(r);
                            regions.Add(r);


                            if (uid != "" && nid >= 0)
                            {
                                ((r.EntityData as object[])[0] as GID).ID.Add((uid, nid));
                            }
                        }
                    }
                }


                return regions;
            }


            /// <summary>
            /// Builds at most one region from a planar mesh face: its outer contour plus hole
            /// contours. A boundary that is not a LinearPath, or a region that yields no triangles,
            /// gives an empty list.
            /// </summary>
            public static List<Region> get_regions(Mesh face, string uid = "", int nid = -1)
            {

                var rs = new List<Region>();

                ICurve boundary;
                List<ICurve> voids;

                Geometer.GetContoursPlanarEntity(face, out boundary, out voids);

                if (!(boundary is LinearPath))
                {
                    return rs;
                }



                var ls = new List<LinearPath>();
                ls.Add(boundary as LinearPath);

                voids.ForEach(x => ls.Add(x as LinearPath));
                ICurve[] cs = ls.ToArray();

                var r = new Region(cs);
                r.Regen(0.0);

                if (r.Triangles.Count() <= 0)
                {
                    return rs;
                }

                r.EntityData = new object[2]; // first element is selection id
                (r.EntityData as object[])[0] = new GID();
                (r.EntityData as object[])[1] = get_point_in_region(r);
                rs.Add(r);

                if (uid != "" && nid >= 0)
                {
                    ((r.EntityData as object[])[0] as GID).ID.Add((uid, nid));
                }

                return rs;
            }


            /// <summary>
            /// Regions overlap only when every vertex of r2 lies within 1e-4 of r1's plane, the
            /// boxes overlap, both intersection orders are non-empty and some contour of the
            /// r1-with-r2 intersection is closed. An exception during intersection counts as no
            /// overlap.
            /// </summary>
            public static bool do_regions_overlap(Region r1, Region r2)
            {
                if (in_same_plane(r1.Plane, r2.Vertices, 1e-4) && BoundingBoxOperations.do_overlap(r1.BoxMin, r1.BoxMax, r2.BoxMin, r2.BoxMax))
                {
                    try
                    {
                        var r1r2 = Region.Intersection(r1, r2);
                        var r2r1 = Region.Intersection(r2, r1);



                        // if loops
                        if (r1r2 != null && r1r2.Any() && r2r1 != null && r2r1.Any())
                        {
                            foreach (var r1r in r1r2)
                            {
                                r1r.SortAndOrient();
                                foreach (var c in r1r.ContourList)
                                {
                                    if (c.IsClosed)
                                    {
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        string blah = ex.Message;
                    }
                }

                return false;
            }


            /// <summary>
            /// Splits the new region r against the stored regions. Each stored r1 yields its
            /// intersection with r, tagged with both identifier sets, and its part outside r,
            /// tagged by an interior-point test; if both are empty, r1 itself is kept. The part of
            /// r outside every stored region keeps r's identifiers. Finally, output vertices closer
            /// than 1e-9 squared to an input vertex snap onto it.
            /// </summary>
            public static List<Region> separate_regions(Region r, List<Region> regions)
            {
                List<Region> seps = new List<Region>();

                foreach (var r1 in regions)
                {
                    var seps_reg = Region.Intersection(r1, r);
                    // The difference is taken as r1 minus r, so only the leftover of each stored
                    // region is produced here; the part of r outside all stored regions is
                    // added after this loop.
                    var seps_min = Region.Difference(r1, r);


                    var r1_gids = (r1.EntityData as object[])[0] as GID;
                    var r_gids = (r.EntityData as object[])[0] as GID;


                    if (seps_reg != null)
                    {
                        seps_reg.ToList().ForEach(x =>
                        {
                            x.Regen(0.0);
                        });

                        // Intersection pieces carry both identifier sets: r1 with {("A",1)} and r
                        // with {("B",4)} give a piece tagged {("A",1), ("B",4)}.
                        seps_reg.ToList().ForEach(
                            x => { x.EntityData = new object[2]; // first element is selection id, 2nd for inside point..
                              (x.EntityData as object[])[0] = new GID();
                              (x.EntityData as object[])[1] = get_point_in_region(x);

                              var t = (x.EntityData as object[])[0] as GID;
                              t.ID.UnionWith(r1_gids.ID);
                              t.ID.UnionWith(r_gids.ID);
                            });




                        seps.AddRange(seps_reg);
                    }

                    // for differences, it can end up that has 0 triangles, which is not appropriate for a visual representation i think...
                    if (seps_min != null)
                    {
                        seps_min.ToList().ForEach(x =>
                        {
                            x.Regen(0.0);
                        });


                        //remove any regions that have 0 triangles...

                        List<int> removal_index = new List<int>();
                        // Indices are gathered in ascending order and reversed, so each removal
                        // leaves the indices still to be removed in place.
                        for (int i = 0; i < seps_min.Count(); i++)
                        {
                            if (seps_min[i].Triangles == null || seps_min[i].Triangles.Count() == 0)
                            {
                                removal_index.Add(i);
                            }
                        }
                        removal_index.Reverse();
                        foreach (var i in removal_index)
                        {
                            var list = seps_min.ToList();
                            list.RemoveAt(i);
                            seps_min = list.ToArray();
                        }


                        seps_min.ToList().ForEach(x =>
                        {
                            x.EntityData = new object[2]; // first element is selection id, 2nd for inside point..
                              (x.EntityData as object[])[0] = new GID();
                            (x.EntityData as object[])[1] = get_point_in_region(x);


                            var pt = (x.EntityData as object[])[1] as Point3D;
                            var t = (x.EntityData as object[])[0] as GID;
                            var r1_test = r1.IsPointInside(pt); // this is the previous clone of r1
                            var r_test = r.IsPointInside(pt); // this is the clone of r1r

                            // A piece whose interior point lies in r1 takes r1's identifiers; any
                            // other piece takes r's.
                            t.ID.UnionWith(r1_test ? r1_gids.ID : r_gids.ID);
                        });


                        seps.AddRange(seps_min);
                    }


                    // A stored region that produced neither intersection nor difference pieces is
                    // passed through with its existing EntityData.
                    if (seps_reg == null || seps_reg.Count() == 0)
                    {
                        if (seps_min == null || seps_min.Count() == 0)
                        {
                            seps.Add(r1);
                        }
                    }
                }



                // The part of r outside every region of the list keeps r's identifiers.
                var r_rest = new List<Region> { r };
                // r is subtracted from each stored region in turn; a piece that the current region
                // does not overlap is kept whole, and an overlapped piece is replaced by its
                // difference pieces.
                foreach (var r1 in regions)
                {
                    var r_next = new List<Region>();
                    foreach (var x in r_rest)
                    {
                        // A piece that r1 does not overlap is kept whole.
                        if (!do_regions_overlap(r1, x))
                        {
                            r_next.Add(x);
                            continue;
                        }
                        var d = Region.Difference(x, r1);
                        if (d != null)
                        {
                            foreach (var y in d)
                            {
                                y.Regen(0.0);
                            }
                            r_next.AddRange(d);
                        }
                    }
                    r_rest = r_next;
                }
                foreach (var x in r_rest)
                {
                    // Leftover pieces without triangles are dropped, and with no stored regions
                    // nothing is added here because r alone is returned below.
                    if (regions.Any() && x.Triangles != null && x.Triangles.Count() > 0)
                    {
                        x.EntityData = new object[2]; // first element is selection id, 2nd for inside point..
                        (x.EntityData as object[])[0] = new GID();
                        (x.EntityData as object[])[1] = get_point_in_region(x);
                        ((x.EntityData as object[])[0] as GID).ID.UnionWith(((r.EntityData as object[])[0] as GID).ID);
                        seps.Add(x);
                    }
                }

                // try to snap the points onto what is possible. seems to at least help a little bit
                HashSet<Point3D> sp = new HashSet<Point3D>();
                // Snap candidates are the vertices of r and of every stored region, with equal
                // points collapsed by the HashSet.
                foreach (var bb in r.Vertices)
                {
                    sp.Add(bb.Clone() as Point3D);
                }

                foreach (var r1 in regions)
                {
                    if (r1.Vertices == null)
                    {
                        r1.Regen(0.0);
                    }

                    foreach (var bb in r1.Vertices)
                    {
                        sp.Add(bb.Clone() as Point3D);
                    }
                }


                foreach (var r1 in seps)
                {
                    for (int i = 0; i < r1.Vertices.Count(); i++)
                    {
                        var p = r1.Vertices[i].Clone() as Point3D;

                        // find nearest candidate pt from other raw starting regions
                        Point3D near = null;
                        double dist = double.MaxValue;
                        foreach (var q in sp)
                        {
                            var other_dist = Point3D.DistanceSquared(p, q);
                            if (other_dist < dist)
                            {
                                near = q;
                                dist = other_dist;
                            }
                        }


                        // The squared threshold 1e-9 corresponds to a distance of about 3.2e-5;
                        // points that already coincide are left as they are.
                        if (near != null && dist > 0.0 && dist < 1e-9) // a sufficiently small perturbation to joing similarly shared vertices together...
                        {
                            r1.Vertices[i] = near.Clone() as Point3D;
                        }

                    }
                }



                // if it doesnt overlap with anything, it is itself
                if (!regions.Any())
                {
                    return new List<Region> { r };
                }


                return seps;
            }


            /// <summary>
            /// Returns a point inside r for use as its side-test point: the centroid of the
            /// triangle of r's mesh closest to r's area centroid, skipping centroids already in
            /// existing_pts. A triangle's centroid lies inside that triangle, so the point lies
            /// within r's triangulation. If conversion fails, the first vertex of r is returned, or
            /// the origin when r has no vertices.
            /// </summary>
            public static Point3D get_point_in_region(Region r, HashSet<Point3D> existing_pts = null)
            {
                // convert to mesh
                Mesh m = null;
                try
                {
                    m = r.ConvertToMesh(0, Mesh.natureType.Plain);
                }
                catch (Exception ex)
                {
                    string blah = ex.Message;
                    m = null;
                }

                if (m == null || m.Triangles == null || m.Triangles.Length == 0)
                {
                    if (r.Vertices != null && r.Vertices.Any())
                    {
                        return r.Vertices.First();
                    }
                    else
                    {
                        return new Point3D();
                    }
                }

                var v = m.Vertices;

                // compute the centroid of the mesh
                Point3D ctr = (r.BoxMin + r.BoxMax) / 2.0;
                try
                {
                    var p_ar = new AreaProperties(r.Vertices, r.Triangles);
                    if (p_ar.Centroid != null && p_ar.Area > 0.0) // compute centroid, which wont work when not planar
                    {
                        ctr = p_ar.Centroid;
                    }
                }
                catch (Exception ex)
                {
                    string blah = ex.Message;
                }



                // find the closest triangle centroid to the centroid of the region
                double ctr_dist = -1.0;
                Point3D ctr_minT = null;
                foreach (var t in m.Triangles)
                {
                    // get the midpoint of the triangle
                    var mid1 = (v[t.V1] + v[t.V2] + v[t.V3]) / 3.0;
                    var dist1 = Point3D.DistanceSquared(mid1, ctr);

                    // A negative distance marks that no candidate has been accepted yet, so the
                    // first triangle always qualifies unless its centroid is excluded.
                    if (ctr_dist < 0.0 || dist1 < ctr_dist)
                    {
                        // check if it has already been assigned a label
                        if (existing_pts != null && existing_pts.Contains(mid1)) // can't be the same midpt
                        {
                            continue;
                        }

                        ctr_dist = dist1;
                        ctr_minT = mid1;
                    }
                }


                // if we cant find a single closest triangle
                if (ctr_minT == null)
                {
                    // find an instance of a kinda large triangle of the mesh, and try to get an interior point of it
                    Random random = new Random();
                    // Any triangle of the mesh may be chosen.
                    var idx = random.Next(0, m.Triangles.Count());

                    var t = m.Triangles[idx];
                    var tBmin = (v[t.V1] + v[t.V2] + v[t.V3]) / 3.0;

                    var len_1 = Point3D.DistanceSquared(v[t.V1], tBmin);
                    var len_2 = Point3D.DistanceSquared(v[t.V2], tBmin);
                    var len_3 = Point3D.DistanceSquared(v[t.V3], tBmin);
                    var max_len = Math.Max(len_1, Math.Max(len_2, len_3));

                    // direction from the triangle centroid to its farthest vertex
                    Vector3D vr = new Vector3D(((len_1 == max_len ? v[t.V1] : len_2 == max_len ? v[t.V2] : v[t.V3]) - tBmin).ToArray());
                    // The fixed seed makes the sequence of sample offsets the same on every call.
                    random = new Random(0);


                    int itr = 0;
                    int max_itr = 1000;
                    do
                    {
                        var dd = random.NextDouble();
                        // Offsets near 0 or 1 are rejected, and a skipped draw goes straight to
                        // the loop condition without counting toward the limit.
                        if (dd < 0.01 || 0.99 < dd)
                        {
                            continue;
                        }

                        itr++;
                        // The sample moves from the triangle centroid toward its farthest vertex;
                        // an offset of 0.5 lands halfway.
                        var nPt = tBmin + dd * vr;

                        // check if its included in r
                        if (m.IsPointInside(nPt))
                        {
                            ctr_minT = nPt;
                        }

                    } while (!existing_pts.Contains(ctr_minT) && itr < max_itr);
                }


                return ctr_minT;
            }




            /// <summary>
            /// True when every point lies within tol of the plane, and also for an empty array.
            /// </summary>
            private static bool in_same_plane(Plane pln, Point3D[] pts, double tol = 1e-6)
            {
                bool b = true;
                foreach (Point3D pt in pts)
                {
                    var ds = Math.Abs(pln.DistanceTo(pt));
                    b &= ds < tol;
                }
                return b;
            }

            /// <summary>
            /// Two planes match when their normals are parallel or opposite within 1e-4 radians and
            /// their offsets differ by less than 1e-2. For opposite normals the second offset is
            /// negated, because a plane with normal -n and offset -D holds the same points as one
            /// with n and D.
            /// </summary>
            private static bool is_same_plane(Plane p1, Plane p2, double tol = 1e-4, double dtol = 1e-2)
            {
                var v1 = new Vector3D(p1.Equation.X, p1.Equation.Y, p1.Equation.Z);
                v1.Normalize();

                var v2 = new Vector3D(p2.Equation.X, p2.Equation.Y, p2.Equation.Z);
                v2.Normalize();

                var a = Math.Abs(Vector3D.AngleBetween(v1, v2));
                bool is_parallel = a < tol, is_antiparallel = Math.Abs(a - Math.PI) < tol;



                var e1 = p1.Equation.D;


                var ds = is_antiparallel ? -p2.Equation.D : p2.Equation.D;
                var e2 = Math.Abs(e1 - ds);

                return (is_parallel || is_antiparallel) && e2 < dtol;
            }
        }


        /// <summary>
        /// Box overlap tests that also handle boxes flat in one axis, as produced by planar
        /// regions.
        /// </summary>
        private class BoundingBoxOperations
        {
            private const double ABS_TOL = 1e-9;
            /// <summary>
            /// Boxes count as flat when any extent is below 1e-9. Two flat boxes are compared as 2D
            /// rectangles; a flat box against a full box passes if the 3D boxes overlap or if its
            /// rectangle meets any face of the full box; two full boxes use a plain 3D test.
            /// </summary>
            public static bool do_overlap(Point3D box_min1, Point3D box_max1, Point3D box_min2, Point3D box_max2)
            {
                // test equality
                if (box_min1 == box_min2 && box_max1 == box_max2)
                {
                    return true;
                }

                Size3D s1 = new Size3D(box_min1, box_max1);
                Size3D s2 = new Size3D(box_min2, box_max2);


                bool is_degenerate1 = s1.X < ABS_TOL || s1.Y < ABS_TOL || s1.Z < ABS_TOL;
                bool is_degenerate2 = s2.X < ABS_TOL || s2.Y < ABS_TOL || s2.Z < ABS_TOL;

                // if both are degenerate, compare them as rectangles
                if (is_degenerate1 && is_degenerate2)
                {
                    Point2D r1_min, r2_min, r1_max, r2_max;
                    // A box flat in more than one axis cannot be turned into a rectangle, so the
                    // pair is reported as not overlapping.
                    if (!convert_degenerate_boundingbox_to_rectangle(box_min1, box_max1, out r1_min, out r1_max) | !convert_degenerate_boundingbox_to_rectangle(box_min2, box_max2, out r2_min, out r2_max))
                    {
                        return false;
                    }


                    return Utility.DoOverlap2D(r1_min, r1_max, r2_min, r2_max);
                }
                else if (is_degenerate1 | is_degenerate2)
                {
                    if (Utility.DoOverlap(box_min1, box_max1, box_min2, box_max2)) // if overlapping (the boundaries are both on the same plane or something...)
                    {
                        return true;
                    }

                    // The flat box and the full box are identified so the code below does not
                    // depend on argument order.
                    var dg_bmin = is_degenerate1 ? box_min1 : box_min2;
                    var dg_bmax = is_degenerate1 ? box_max1 : box_max2;
                    var fd_bmin = is_degenerate1 ? box_min2 : box_min1;
                    var fd_bmax = is_degenerate1 ? box_max2 : box_max1;


                    // construct a 2d bounding box of each box set contained within the projection
                    Point2D r1_min, r2_min, r1_max, r2_max;
                    Point2D r3_min, r4_min, r3_max, r4_max;
                    Point2D r5_min, r6_min, r5_max, r6_max;
                    Point2D r7_min, r7_max;
                    // Each of the six faces of the full box is reduced to a rectangle in the two
                    // axes it spans: the two Z faces in X and Y, the two Y faces in X and Z, and
                    // the two X faces in Z and Y.
                    if (!convert_degenerate_boundingbox_to_rectangle(dg_bmin, dg_bmax, out r1_min, out r1_max) || // the first surface is contained within the rectangle
                         !convert_degenerate_boundingbox_to_rectangle(new Point3D(fd_bmin.X, fd_bmin.Y, fd_bmin.Z), new Point3D(fd_bmax.X, fd_bmax.Y, fd_bmin.Z), out r2_min, out r2_max) || // now going over the faces of the other box
                         !convert_degenerate_boundingbox_to_rectangle(new Point3D(fd_bmin.X, fd_bmin.Y, fd_bmax.Z), new Point3D(fd_bmax.X, fd_bmax.Y, fd_bmax.Z), out r3_min, out r3_max) ||
                         !convert_degenerate_boundingbox_to_rectangle(new Point3D(fd_bmin.X, fd_bmin.Y, fd_bmin.Z), new Point3D(fd_bmax.X, fd_bmin.Y, fd_bmax.Z), out r4_min, out r4_max) ||
                         !convert_degenerate_boundingbox_to_rectangle(new Point3D(fd_bmin.X, fd_bmax.Y, fd_bmin.Z), new Point3D(fd_bmax.X, fd_bmax.Y, fd_bmax.Z), out r5_min, out r5_max) ||
                         !convert_degenerate_boundingbox_to_rectangle(new Point3D(fd_bmin.X, fd_bmin.Y, fd_bmin.Z), new Point3D(fd_bmin.X, fd_bmax.Y, fd_bmax.Z), out r6_min, out r6_max) ||
                         !convert_degenerate_boundingbox_to_rectangle(new Point3D(fd_bmax.X, fd_bmin.Y, fd_bmin.Z), new Point3D(fd_bmax.X, fd_bmax.Y, fd_bmax.Z), out r7_min, out r7_max))
                    {
                        return false;
                    }


                    // overlapping if the rectangle meets any face of the other box
                    return Utility.DoOverlap2D(r1_min, r1_max, r2_min, r2_max) ||
                            Utility.DoOverlap2D(r1_min, r1_max, r3_min, r3_max) ||
                            Utility.DoOverlap2D(r1_min, r1_max, r4_min, r4_max) ||
                            Utility.DoOverlap2D(r1_min, r1_max, r5_min, r5_max) ||
                            Utility.DoOverlap2D(r1_min, r1_max, r6_min, r6_max) ||
                            Utility.DoOverlap2D(r1_min, r1_max, r7_min, r7_max);
                }

                return Utility.DoOverlap(box_min1, box_max1, box_min2, box_max2);
            }

            /// <summary>
            /// Succeeds only when exactly one extent is below 1e-9 and the other two exceed it,
            /// returning the rectangle in the two remaining axes. A box from (0,0,5) to (1,2,5)
            /// gives (0,0) to (1,2) in X and Y.
            /// </summary>
            private static bool convert_degenerate_boundingbox_to_rectangle(Point3D box_min, Point3D box_max, out Point2D min, out Point2D max)
            {
                Size3D len = new Size3D(box_min, box_max);

                if (len.X < ABS_TOL && len.Y > ABS_TOL && len.Z > ABS_TOL)
                {
                    min = new Point2D(box_min.Z, box_min.Y);
                    max = new Point2D(box_max.Z, box_max.Y);
                    return true;
                }
                else if (len.X > ABS_TOL && len.Y < ABS_TOL && len.Z > ABS_TOL)
                {
                    min = new Point2D(box_min.X, box_min.Z);
                    max = new Point2D(box_max.X, box_max.Z);
                    return true;
                }
                else if (len.X > ABS_TOL && len.Y > ABS_TOL && len.Z < ABS_TOL)
                {
                    min = new Point2D(box_min.X, box_min.Y);
                    max = new Point2D(box_max.X, box_max.Y);
                    return true;
                }

                min = new Point2D();
                max = new Point2D();
                return false;
            }
        }

        #region aabb

        /// <summary>
        /// Node of the region tree: a leaf holds one value with its box, while an inner node holds
        /// a null value, the split plane chosen by partition and its children.
        /// </summary>
        private class AABBNode<T>
        {
            private readonly T _value;
            private readonly List<AABBNode<T>> _children;
            private Point3D _bmin;
            private Point3D _bmax;
            private Plane _pln;

            // Constructors and Values
            #region ctors


            public AABBNode(T value, Point3D bmin, Point3D bmax)
            {
                _value = value;
                _bmin = bmin;
                _bmax = bmax;
                _pln = null;
                _children = new List<AABBNode<T>>();
                Parent = null;
            }

            public AABBNode(T value, Point3D bmin, Point3D bmax, AABBNode<T> parent)
            {
                _value = value;
                _bmin = bmin;
                _bmax = bmax;
                _pln = null;
                _children = new List<AABBNode<T>>();
                Parent = parent;
            }


            public AABBNode<T> this[int i]
            {
                get { return _children[i]; }
            }

            public AABBNode<T> Parent { get; set; }

            public T Value
            {
                get { return _value; }
            }

            public Point3D BoxMin
            {
                get { return _bmin; }
                set { _bmin = value; }
            }
            public Point3D BoxMax
            {
                get { return _bmax; }
                set { _bmax = value; }
            }
            public Plane Pln
            {
                get { return _pln; }
                set { _pln = value; }
            }

            public ReadOnlyCollection<AABBNode<T>> Children
            {
                get { return _children.AsReadOnly(); }
            }


            #endregion ctors


            // Public Methods

            public AABBNode<T> AddChild(T value, Point3D bmin, Point3D bmax)
            {
                // The new node is built without a parent and then linked to this node through the
                // initializer.
                AABBNode<T> node = new AABBNode<T>(value, bmin, bmax) { Parent = this };
                _children.Add(node);
                return node;
            }


            public AABBNode<T> AddChild(AABBNode<T> node)
            {
                _children.Add(node);
                _children.Last().Parent = this;
                return node;
            }


            public AABBNode<T> UpdateChild(int i, AABBNode<T> node)
            {
                // Replacing a child slot also re-parents the incoming node, which delete_node and
                // insert_region rely on.
                _children[i] = node;
                _children[i].Parent = this;
                return node;
            }

            public bool RemoveChild(AABBNode<T> node)
            {
                return _children.Remove(node);
            }

            public void RemoveChildren()
            {
                _children.Clear();
            }

            /// <summary>
            /// Visits in pre-order, so inner nodes report their null value before their children.
            /// </summary>
            public void Traverse(Action<T> action)
            {
                action(Value);
                foreach (var child in _children)
                {
                    child.Traverse(action);
                }
            }

            public void Traverse(Action<AABBNode<T>> action)
            {
                action(this);
                foreach (var child in _children)
                {
                    child.Traverse(action);
                }
            }

            public bool IsLeaf()
            {
                return _children.Any() == false;
            }

            /// <summary>
            /// Union with an empty list concatenates the children's leaf values, dropping repeats
            /// under the default equality of T.
            /// </summary>
            public IEnumerable<T> Flatten()
            {
                return !IsLeaf()
                    ? new List<T>().Union(_children.SelectMany(x => x.Flatten()))
                    : new List<T> { Value };
            }

            public int numValues()
            {
                return IsLeaf() ? 1 : _children[0].numValues() + _children[1].numValues();
            }
        }



        /// <summary>
        /// Bounding-volume tree over regions: leaves hold single regions, and inner nodes split
        /// their regions by an axis plane through the mean of the regions' interior points.
        /// </summary>
        private class AABBTree
        {
            private AABBNode<Region> root;


            public AABBTree()
            {
            }

            /// <summary>
            /// The root box is the union of all region boxes, and partition then builds the tree
            /// beneath it.
            /// </summary>
            public AABBTree(List<Region> regions)
            {

                Point3D bmin = null, bmax = null;
                update_bounding_box(regions, ref bmin, ref bmax);

                initialize(regions, bmin, bmax);
            }

            public List<Region> GetValues()
            {
                if (root == null)
                {
                    return new List<Region>();
                }

                return root.Flatten().ToList();
            }

            /// <summary>
            /// Leaves overlapping r are replaced by the pieces separate_regions produces from
            /// clones of them; without an overlap r is inserted as is. The method returns true in
            /// every case.
            /// </summary>
            public bool Add(Region r)
            {
                // construct boundaries they might interact with, fill
                _ = ((r.EntityData as object[])[1] as Point3D);
                List<AABBNode<Region>> reg = new List<AABBNode<Region>>();
                intersect_region(ref root, r, ref reg);




                // if there's an intersection, we need to split the intersecting region, or actually the box
                List<Region> insert_regions = new List<Region>();
                if (reg.Any())
                {
                    var rxr = new List<Region>();
                    reg.ForEach(a => rxr.Add(a.Value.Clone() as Region));
                    insert_regions = RegionOperations.separate_regions(r, rxr);
                    reg.ForEach(b => delete_node(ref root, node: b));
                }
                else
                {
                    insert_regions.Add(r);
                }
                insert_regions.ForEach(s => insert_region(ref root, s));


                return true;
            }

            public bool Add(GeometryNode geometry)
            {
                var regions = RegionOperations.get_faces(geometry);
                foreach (var r in regions)
                {
                    this.Add(r);
                }
                return true;
            }

            public bool DoIntersect(Region r, out List<Region> x)
            {
                List<AABBNode<Region>> reg = new List<AABBNode<Region>>();
                intersect_region(ref root, r, ref reg);

                x = new List<Region>();
                foreach (var a in reg)
                {
                    x.Add(a.Value);
                }

                return x.Any();
            }

            /// <summary>
            /// For each region in the list, the overlapped leaves are replaced by split pieces,
            /// which also cover the region's part outside them, and its index is recorded so the
            /// caller can drop it. Regions with no overlap are left to the caller, and the list
            /// itself is not modified.
            /// </summary>
            public bool Intersect(ref List<Region> regions, ref HashSet<int> region_idxs)
            {
                for (int i = 0; i < regions.Count; i++)
                {
                    List<AABBNode<Region>> reg = new List<AABBNode<Region>>();
                    intersect_region(ref root, regions[i], ref reg);




                    // if there's an intersection, we need to split the intersecting region, or actually the box
                    List<Region> insert_regions = new List<Region>();
                    if (reg.Any())
                    {
                        var rxr = new List<Region>();
                        // Cloning keeps the stored leaf regions independent of the pieces that
                        // separate_regions creates and snaps.
                        reg.ForEach(a => rxr.Add(a.Value.Clone() as Region));
                        insert_regions = RegionOperations.separate_regions(regions[i], rxr);



                        reg.ForEach(b => delete_node(ref root, node: b));
                        insert_regions.ForEach(s => insert_region(ref root, s));

                        region_idxs.Add(i);
                    }

                }
                return true;

            }


            /// <summary>
            /// The placeholder root is replaced by partition, which builds a leaf or an inner node
            /// with children.
            /// </summary>
            private bool initialize(List<Region> regions, Point3D bmin, Point3D bmax)
            {
                if (regions.Count < 1)
                {
                    return false;
                }


                root = new AABBNode<Region>(null, bmin, bmax);
                partition(ref root, regions);
                return true;
            }

            /// <summary>
            /// Collects every leaf whose region overlaps r under do_regions_overlap, skipping any
            /// subtree whose box misses r's box. Returns whether anything was found.
            /// </summary>
            private bool intersect_region(ref AABBNode<Region> a, Region r, ref List<AABBNode<Region>> rx)
            {
                if (a == null)
                {
                    return false;
                }

                // if bounding box of AABBNode and bounding box of r don't overlap, return false
                if (!GeometryMerger.BoundingBoxOperations.do_overlap(a.BoxMin, a.BoxMax, r.BoxMin, r.BoxMax))
                {
                    return false;
                }

                if (a.IsLeaf()) // type, otherwise, returns as overlaped even tho not.. this case only happens when being built from 1 region
                {
                    if (a.Value == null) // if note, below leads to error when checking planes
                    {
                        return false;
                    }

                    // if Direct_region_intersect = true returns true, else false
                    if (!GeometryMerger.RegionOperations.do_regions_overlap(a.Value, r))
                    {
                        return false;
                    }

                    rx.Add(a);
                    return true;
                }

                // otherwise, check for intersection bet children or children children
                bool isIntersect = false;
                foreach (var child in a.Children)
                {
                    // The foreach variable cannot be passed by ref, so a local copy is passed;
                    // reassignments inside the call do not reach the child list.
                    var child_call = child;
                    isIntersect |= intersect_region(ref child_call, r, ref rx);
                }

                return isIntersect;
            }

            /// <summary>
            /// An empty slot becomes a new leaf, and a leaf is rebuilt with r by add_node. At an
            /// inner node, r's interior point is measured against the split plane and r descends to
            /// the same side that partition uses, with distances of zero or less going to child 0,
            /// and the result is written back into that slot.
            /// </summary>
            private bool insert_region(ref AABBNode<Region> a, Region r)
            {
                if (a == null)
                {
                    a = new AABBNode<Region>(r, r.BoxMin, r.BoxMax);
                    return true;
                }
                else if (a.IsLeaf())
                {
                    add_node(ref a, new List<Region> { r });
                    return true;
                }
                // otherwise, 
                else // if is a node and 
                {
                    if (a.Children.Count < 2)
                    {
                        return false;
                    }

                    // find which side r is on
                    var c = (r.EntityData as object[])[1] as Point3D; // component of r
                    var test = a.Pln.DistanceTo(c);

                    // if dist <= 0, early child, else late child
                    AABBNode<Region> b = test <= 0 ? a[0] : a[1];
                    insert_region(ref b, r);
                    a.UpdateChild(!(test <= 0) ? 1 : 0, b);
                }
                return true;
            }

            /// <summary>
            /// Rebuilds node a over its own values plus r, inside a box enlarged to cover r,
            /// keeping a's parent link, then enlarges the boxes of all ancestors. The box corners
            /// are cloned first, so the old node's box is not altered.
            /// </summary>
            private bool add_node(ref AABBNode<Region> a, List<Region> r)
            {
                // first, refit node...
                var cur = new List<Region>();
                cur.AddRange(a.Flatten());
                cur.AddRange(r);


                Point3D bmin = a.BoxMin.Clone() as Point3D;
                Point3D bmax = a.BoxMax.Clone() as Point3D;

                update_bounding_box(r, ref bmin, ref bmax);



                a = new AABBNode<Region>(null, bmin, bmax, parent: a.Parent);
                partition(ref a, cur);


                var par = a.Parent;
                update_parent(ref par, r);

                return true;
            }

            /// <summary>
            /// Finds the leaf by reference, pruning subtrees whose box misses it, and unlinks it
            /// from its parent. A remaining sibling takes the parent's place in the grandparent or
            /// becomes the root, and removing a parentless leaf empties the tree. Ancestor boxes
            /// keep their previous extent.
            /// </summary>
            private bool delete_node(ref AABBNode<Region> a, AABBNode<Region> node)
            {
                // if root = null
                if (a == null)
                {
                    return true;
                }

                // if is leaf node, 
                if (a.IsLeaf())
                {
                    if (a != node)
                    {
                        return false; // node was not terminal
                    }


                    AABBNode<Region> parent = a.Parent;
                    if (parent == null)
                    {
                        root = null;
                        return true;
                    }

                    // otherwise, remove node from children, and regen aabb
                    parent.RemoveChild(node);
                    // In a two-child node one child remains after removal, and it replaces the now
                    // redundant parent.
                    if (parent.Children.Count >= 1) // if is 1 then other child will become parent child 
                    {
                        AABBNode<Region> other = parent[0];

                        AABBNode<Region> pparent = parent.Parent;
                        if (pparent == null)
                        {
                            root = other;
                            root.Parent = null;
                        }
                        else
                        {
                            if (pparent[0] == parent)
                            {
                                pparent.UpdateChild(0, other);
                            }
                            else
                            {
                                pparent.UpdateChild(1, other);
                            }
                        }
                    }

                    return true;
                }

                if (!GeometryMerger.BoundingBoxOperations.do_overlap(a.BoxMin, a.BoxMax, node.BoxMin, node.BoxMax))
                {
                    return false;
                }


                // otherwise, recursively call function for each children
                foreach (var child in a.Children)
                {
                    var child_call = child;
                    if (delete_node(ref child_call, node))
                    {
                        return true;
                    }
                }

                return false;
            }

            /// <summary>
            /// Enlarges the box of a and of each ancestor up to the root so it covers every region
            /// in r. The stored corner points are modified in place.
            /// </summary>
            private bool update_parent(ref AABBNode<Region> a, List<Region> r)
            {
                // if not node, return error
                if (a == null)
                {
                    return false;
                }

                // otherwise, update parent
                Point3D bmin = a.BoxMin;
                Point3D bmax = a.BoxMax;
                update_bounding_box(r, ref bmin, ref bmax);

                a.BoxMin = bmin;
                a.BoxMax = bmax;

                var par = a.Parent;
                update_parent(ref par, r);

                return true;
            }

            /// <summary>
            /// With no regions nothing is built; one region becomes a leaf. With more, the mean and
            /// bounding box of the regions' interior points define a plane normal to the axis of
            /// largest spread, regions with signed distance of zero or less go left and the rest
            /// right, and each side is partitioned recursively. The return value is true only when
            /// every branch succeeds.
            /// </summary>
            private bool partition(ref AABBNode<Region> a, List<Region> r)
            {
                switch (r.Count)
                {
                    case 0:
                        return false;
                    case 1:
                        // build leaf
                        a = new AABBNode<Region>(r.First(), r.First().BoxMin, r.First().BoxMax);
                        return true;
                    default: // split r into left/right by a plane through the centroids across their largest extent, then partition each side


                        // compute the centroids for efficiency..
                        // compute the center of the transformed points
                        Point3D ctr = new Point3D(0, 0, 0);
                        var centroids = new List<Point3D>(r.Count);
                        r.ForEach(g =>
                        {
                            // Regions that lack an interior point get one computed here and stored
                            // in their EntityData, so later routing in insert_region finds it.
                            if ((g.EntityData as object[])[1] == null)
                            {
                                (g.EntityData as object[])[1] = RegionOperations.get_point_in_region(g);
                            }


                            Point3D cmp = (g.EntityData as object[])[1] as Point3D;
                            ctr += cmp;
                            centroids.Add(cmp);
                        });
                        ctr /= (double)(r.Count);


                        // compute new bounding box
                        Point3D gmin;
                        Point3D gmax;
                        Utility.BoundingBox(centroids, out gmin, out gmax);


                        // compute partition plane
                        var h = get_partition_plane(ctr, gmin, gmax);


                        // segregate new_r based on geometry
                        Point3D lbmin = null, lbmax = null;
                        Point3D rbmin = null, rbmax = null;
                        List<Region> rLeft = new List<Region>();
                        List<Region> rRght = new List<Region>();



                        // convert all region entity data to stored midpoints

                        foreach (var i in r)
                        {
                            _ = (i.EntityData as object[])[1] as Point3D; // cmp component of i
                            var test = h.DistanceTo((i.EntityData as object[])[1] as Point3D);

                            if (test <= 0)
                            {
                                rLeft.Add(i);
                                // Child boxes accumulate the full region boxes, not just the
                                // interior points, so they enclose the regions on their side.
                                update_bounding_box(new List<Region> { i }, ref lbmin, ref lbmax);
                            }
                            else
                            {
                                rRght.Add(i);
                                update_bounding_box(new List<Region> { i }, ref rbmin, ref rbmax);
                            }

                        }


                        if (!rLeft.Any() || !rRght.Any())
                        {
                            // Both sides can only be empty when the input list is, so this branch
                            // fails only for an empty list.
                            if (!rLeft.Any() && !rRght.Any())
                            {
                                return false;
                            }
                            else
                            {
                                if (rRght.Any())
                                {
                                    a = new AABBNode<Region>(rRght.First(), rRght.First().BoxMin, rRght.First().BoxMax);
                                }

                                if (rLeft.Any())
                                {
                                    a = new AABBNode<Region>(rLeft.First(), rLeft.First().BoxMin, rLeft.First().BoxMax);
                                }

                                return true;
                            }
                        }


                        // create node
                        var a_l = new AABBNode<Region>(value: null, bmin: lbmin, bmax: lbmax);
                        var a_r = new AABBNode<Region>(value: null, bmin: rbmin, bmax: rbmax);

                        // partition left and right
                        var l = partition(ref a_l, rLeft);
                        var ll = partition(ref a_r, rRght);

                        // The plane is stored so insert_region can route later regions with the
                        // same side rule.
                        a.Pln = h;
                        a.AddChild(a_l);
                        a.AddChild(a_r);

                        return l && ll;
                }
            }

            /// <summary>
            /// Chooses the axis along which the interior points spread most; extents (4, 1, 2) give
            /// the X axis, so the plane x = pt.X separates them. Ties prefer X, then Y.
            /// </summary>
            private Plane get_partition_plane(Point3D pt, Point3D bmin, Point3D bmax)
            {
                Size3D s = new Size3D(bmin, bmax);

                var axis = s.Max == s.X ? Vector3D.AxisX : s.Max == s.Y ? Vector3D.AxisY : Vector3D.AxisZ;
                var plane = new Plane(pt, axis);

                return plane;
            }



            /// <summary>
            /// Expands bmin and bmax to cover every region's box; an empty list changes nothing.
            /// Null corners start from a clone of the first region's box, while non-null corners
            /// are modified in place. A box (0,0,0)-(1,1,1) with a region box (-1,0.5,0)-(0.5,2,1)
            /// becomes (-1,0,0)-(1,2,1).
            /// </summary>
            private void update_bounding_box(List<Region> r, ref Point3D bmin, ref Point3D bmax)
            {
                if (!r.Any())
                {
                    return;
                }

                // create tmp arrays for bounding box buildup
                Point3D rmin = bmin == null ? r.First().BoxMin.Clone() as Point3D : bmin;
                Point3D rmax = bmax == null ? r.First().BoxMax.Clone() as Point3D : bmax;



                r.ForEach(g =>
                {
                    rmin.X = Math.Min(rmin.X, g.BoxMin.X);
                    rmin.Y = Math.Min(rmin.Y, g.BoxMin.Y);
                    rmin.Z = Math.Min(rmin.Z, g.BoxMin.Z);

                    rmax.X = Math.Max(rmax.X, g.BoxMax.X);
                    rmax.Y = Math.Max(rmax.Y, g.BoxMax.Y);
                    rmax.Z = Math.Max(rmax.Z, g.BoxMax.Z);
                });



                bmin = rmin;
                bmax = rmax;
            }
        }
        #endregion
    }
}
