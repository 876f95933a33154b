/*
 * Static helpers that append several meshes into one vertex list, clean it with
 * MeshUtility.CleanMesh, and key every triangle by an ordered vertex triple mapped to the set of
 * input ids that own it. That triple-to-owners map drives the rest of the code: disjoint grouping
 * (FindDisjoint), neighbour lookup by face, edge or vertex (Adjacent), and clustering followed by
 * conformal union (Collapse). The point checks choose a probe point near a triangle of one mesh
 * and test it against another mesh. Boundary instances only carry a coloured mesh and its triangle
 * maps, built through Create. The nested X class splits each input mesh into triangle groups by
 * which meshes share them.
 */
using CM2Interop;
using EntityOperators;
using EntityOperators.Map;
using devDept.Geometry;
using devDept.Eyeshot.Entities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CM2Util
{
   public class Boundary
   {
      /// <summary>
      /// Private so that instances come only from Create, which has already rejected null
      /// arguments.
      /// </summary>
      private Boundary(int id, ColouredMesh m, KeyedList<int, IndexTriangle> colr2mts, Dictionary<IndexTriangle, int> mt2ov)
      {
         ID = id;
         Mesh = m;
         Colr2GlobalMTs = colr2mts;
         MT2OV = mt2ov;
      }

      /// <summary>
      /// Returns null when the mesh or either map is null; the id is not checked. The map
      /// references are stored as passed, so later changes to them by the caller show through the
      /// properties.
      /// </summary>
      public static Boundary Create(int d, ColouredMesh m, KeyedList<int, IndexTriangle> colr2mts, Dictionary<IndexTriangle, int> mt2ov)
      {
         if (m == null || colr2mts == null || mt2ov == null)
         {
            return null;
         }
         return new Boundary(d, m, colr2mts, mt2ov);
      }

      /// <summary>
      /// Builds the shared-face map. For example, a 4-vertex first mesh followed by a second mesh
      /// shifts the second mesh's triangle (0,1,2) to (4,5,6). After cleaning, dom2v maps each
      /// concatenated index to its cleaned index, and each shifted triangle is re-keyed through it.
      /// A face present in two inputs then gets one key holding both dictionary keys. Null meshes,
      /// and meshes without triangle or vertex arrays, are skipped. The method returns true only
      /// when both outputs are non-empty.
      /// </summary>
      public static bool Merge(Dictionary<int, Mesh> id2m, out List<Point3D> opts, out KeyedHashset<(int, int, int), int> vvv2d)
      {
         opts = null;
         vvv2d = null;

         if (id2m == null)
         {
            return false;
         }

         var id2imts = new List<Tuple<int, IEnumerable<IndexTriangle>>>();
         var mts = new List<IndexTriangle>();
         var vs = new List<Point3D>();
         int[] dom2v = null;

         foreach (var kv in id2m)
         {
            Mesh m = kv.Value;
            if (m == null)
            {
               continue;
            }

            IndexTriangle[] its = m.Triangles;
            Point3D[] pts = m.Vertices;

            if (its == null || pts == null)
            {
               continue;
            }

            //      Reset the index offset each time
            var offset = vs.Count;
            // This query is deferred and is enumerated twice: by AddRange and again in the second
            // loop. offset is declared inside the loop, so each query captures its own value. If
            // offset were moved outside the loop, every later enumeration would use the final
            // vertex count.
            var new_itris = from t in its
                        select new IndexTriangle(t.V1 + offset, t.V2 + offset, t.V3 + offset);

            id2imts.Add(new Tuple<int, IEnumerable<IndexTriangle>>(kv.Key, new_itris));
            mts.AddRange(new_itris);
            vs.AddRange(pts);
         }

         // Flatten
         if (!MeshUtility.CleanMesh(vs, mts, ref opts, ref mts, ref dom2v, false))
         {
            return false;
         }

         // Each key is an ordered, cleaned vertex triple, and its value is the set of dictionary
         // keys whose meshes contain that face.
         vvv2d = new KeyedHashset<(int, int, int), int>(0);

         foreach (var kv in id2imts)
         {
            foreach (IndexTriangle t in kv.Item2)
            {
               // Triangles whose shifted indices fall outside dom2v cannot be remapped and are
               // dropped.
               if (t == null || !dom2v.IsValidIndex(t.V1, t.V2, t.V3))
               {
                  continue;
               }

               var key = MeshUtility.Tri.Ordered(dom2v[t.V1], dom2v[t.V2], dom2v[t.V3]);

               // Remapped triples rejected by MeshUtility.IsInvalid are not recorded.
               if (MeshUtility.IsInvalid(key))
               {
                  continue;
               }

               vvv2d.Add(key, kv.Item1);
            }
         }

         return opts != null && opts.Count > 0 && vvv2d != null && vvv2d.Count > 0;
      }

      /// <summary>
      /// Concatenates the meshes through Misc.Concat, then cleans the result in place by passing
      /// the same lists as input and output; the index map is discarded. Duplicate triangles are
      /// removed only when rmv_duplicate is set.
      /// </summary>
      public static bool Merge(IEnumerable<Mesh> ms, out List<IndexTriangle> mts, out List<Point3D> pts, bool rmv_duplicate = false)
      {
         mts = null;
         pts = null;

         if (ms == null)
         {
            return false;
         }

         Misc.Concat(ms, out mts, out pts);

         int[] idx = null;

         if (!MeshUtility.CleanMesh(pts, mts, ref pts, ref mts, ref idx, false))
         {
            return false;
         }

         if (rmv_duplicate)
         {
            mts = MeshUtility.Tri.UniqueIndexTriangles(mts);
         }

         return mts != null && mts.Count > 0 && pts != null && pts.Count > 0;
      }

      /// <summary>
      /// Casts each ColouredMesh to Mesh to build the shared-face map, then runs the core Collapse.
      /// The &amp;&amp; chain stops at the first failing step, so d2cl stays null unless both Merge
      /// and clustering succeed.
      /// </summary>
      public static bool Collapse(HashSet<int> pivots, Dictionary<int, ColouredMesh> id2m, out Dictionary<int, ColouredMesh> od2m, out KeyedHashset<int, int> d2cl, HashSet<int> excluded = null, Misc.UpdateProgressCallBack pcb = null)
      {
         od2m = null;
         d2cl = null;

         if (pivots == null || pivots.Count == 0 || id2m == null || id2m.Count == 0)
         {
            return false;
         }

         return Merge(id2m.ToDictionary(kv => kv.Key, kv => (Mesh)kv.Value), out List<Point3D> pts, out KeyedHashset<(int, int, int), int> vvv2d) &&
            Collapse(pivots, pts, id2m, vvv2d, out od2m, out HashSet<Cluster> cs, excluded, pcb) && cs.D2Cluster(out d2cl);
      }

      /// <summary>
      /// Uses the points, meshes and face map already stored in Domain.Info. A null di passes null
      /// points and meshes to the core overload, which then returns false. d2cl is cleared first
      /// because D2Cluster is skipped when Collapse fails.
      /// </summary>
      public static bool Collapse(HashSet<int> pivots, Domain.Info di, out Dictionary<int, ColouredMesh> od2m, out KeyedHashset<int, int> d2cl, HashSet<int> excluded = null, Misc.UpdateProgressCallBack pcb = null)
      {
         d2cl = null;

         return Collapse(pivots, di?.Pts, di?.D2ColouredMesh, di?.VVVToDom, out od2m, out HashSet<Cluster> cs, excluded, pcb) && cs.D2Cluster(out d2cl);
      }

      /// <summary>
      /// Core collapse. Domain.Cluster groups domains starting from the pivots. For each cluster,
      /// the meshes of its members are looked up by member ID, joined with
      /// Boolean.Conformal.FastUnion, and stored under the cluster's ID. The method succeeds only
      /// if every cluster produced a union and no abort was reported at the end.
      /// </summary>
      public static bool Collapse(HashSet<int> pivots, IList<Point3D> ipts, Dictionary<int, ColouredMesh> id2m, KeyedHashset<(int, int, int), int> vvv2d, out Dictionary<int, ColouredMesh> od2m, out HashSet<Cluster> cs, HashSet<int> excluded = null, Misc.UpdateProgressCallBack pcb = null)
      {
         od2m = null;
         cs = null;

         if (pivots == null || pivots.Count == 0 || ipts == null || id2m == null || id2m.Count == 0)
         {
            return false;
         }

         if (!Domain.Cluster(pivots, vvv2d, ipts, out cs, excluded: excluded, pcb))
         {
            return false;
         }

         od2m = new Dictionary<int, ColouredMesh>();

         //      Int to track progress. 
         var counter = 0;

         foreach (Cluster c in cs)
         {
            // Null or empty clusters, and clusters whose ID is already in od2m, add nothing. That
            // leaves od2m smaller than cs, so the final check returns false.
            if (c == null || c.Count == 0 || od2m.ContainsKey(c.ID))
            {
               continue;
            }

            // Progress is a percentage over all clusters; with 4 clusters the reported values are
            // 0, 25, 50 and 75. When Misc.Abort reports true, the cluster is skipped rather than
            // unioned, so od2m ends short and the method returns false.
            if (Misc.Abort(pcb, (100 * counter++) / cs.Count, "Collapsing"))
            {
               continue;
            }

            // Members with no entry in id2m are left out of the union instead of failing the
            // cluster. A failed union adds nothing for that cluster.
            if (Boolean.Conformal.FastUnion(c.Select(m =>
            {
               if (!id2m.TryGetValue(m.ID, out ColouredMesh cm))
               {
                  return null;
               }

               return cm;
            }).Where(cm => cm != null), out ColouredMesh csc, null))
            {
               od2m.Add(c.ID, csc);
            }
         }

         // Requires one union per cluster; a final abort check at 100 can still turn the result to
         // false.
         return od2m != null && od2m.Count == cs.Count && !Misc.Abort(pcb, 100, null);
      }

      /// <summary>
      /// Looks for a probe point on the self side of one face. For a face with one entry in
      /// VVVToOVs, it uses the centroid of the tetrahedron that face forms with that vertex, if the
      /// centroid is inside self. For a face with two entries, it needs exactly one of the two
      /// centroids inside self, which gives both an interior and an exterior point. The target must
      /// contain the interior point and, when an exterior point was found, must not contain it. The
      /// first face that yields a point ends the search.
      /// </summary>
      public static bool InteriorExteriorPointsCheck(IList<IndexTriangle> mts, Domain.Info di, Mesh self, Mesh target, double scalar = 0.1, Misc.UpdateProgressCallBack pcb = null)
      {
         if (di?.Pts == null || di.VVVToOVs == null)
         {
            return false;
         }

         Point3D interior = null;
         Point3D exterior = null;

         // Both entities are regenerated before any IsPointInside query is made on them.
         MeshUtility.EntityRegen(self, 0);
         MeshUtility.EntityRegen(target, 0);

         foreach (var t in mts)
         {
            // Passing -1 only polls for an abort without reporting progress; an abort returns
            // false.
            if (Misc.Abort(pcb, -1, null))
            {
               return false;
            }

            //      Check point inside the maxtri
            if (!di.Pts.IsValidIndex(t.V1, t.V2, t.V3))
            {
               continue;
            }

            // The key is built from the triangle's own indices without remapping, so mts must
            // already index into di.Pts.
            var ovop = MeshUtility.Tri.Ordered(t.V1, t.V2, t.V3);

            if (MeshUtility.IsInvalid(ovop))
            {
               continue;
            }

            // ods holds point indices that are used below as the fourth corner of a tetrahedron on
            // this face.
            if (!di.VVVToOVs.TryGetValue(ovop, out HashSet<int> ods) || ods == null || ods.Count == 0)
            {
               continue;
            }

            if (ods.Count == 1)
            {
               if (!di.Pts.IsValidIndex(ods.First()))
               {
                  continue;
               }

               //   use the centroid of the tetrahedron
               Point3D p = (di.Pts[t.V1] + di.Pts[t.V2] + di.Pts[t.V3] + di.Pts[ods.First()]) / 4.0;

               if (!self.IsPointInside(p))
               {
                  continue;
               }

               interior = p;
               break;
            }
            else if (ods.Count == 2)
            {
               if (!di.Pts.IsValidIndex(ods.First(), ods.Last()))
               {
                  continue;
               }

               // Example: face corners (0,0,0), (1,0,0) and (0,1,0) with fourth corner (0,0,1)
               // give the centroid (0.25,0.25,0.25).
               Point3D p1 = (di.Pts[t.V1] + di.Pts[t.V2] + di.Pts[t.V3] + di.Pts[ods.First()]) / 4.0;
               Point3D p2 = (di.Pts[t.V1] + di.Pts[t.V2] + di.Pts[t.V3] + di.Pts[ods.Last()]) / 4.0;

               var b1 = self.IsPointInside(p1);
               var b2 = self.IsPointInside(p2);

               // If both centroids are on the same side of self, this face cannot separate inside
               // from outside, so the next face is tried.
               if (b1 == b2)
               {
                  continue;
               }

               interior = b1 ? p1 : p2;
               exterior = b1 ? p2 : p1;

               break;
            }
         }

         if (interior == null)
         {
            return false;
         }
         // With only an interior point, containment in target is the whole test.
         return exterior != null ? target.IsPointInside(interior) && !target.IsPointInside(exterior) : target.IsPointInside(interior);
      }

      /// <summary>
      /// Tries each triangle in turn. It shifts the triangle's centroid against its unit Vector3D,
      /// scaled by scalar, and takes the first such point inside self. The result is whether target
      /// also contains that point. For example, if v normalises to (0,0,1) and scalar is 0.1, the
      /// centroid (1/3,1/3,0) becomes (1/3,1/3,-0.1).
      /// </summary>
      public static bool InteriorPointCheck(IList<IndexTriangle> mts, IList<Point3D> pts, Mesh self, Mesh target, double scalar = 0.1, Misc.UpdateProgressCallBack pcb = null)
      {
         Point3D interior = null;

         foreach (var t in mts)
         {
            if (Misc.Abort(pcb, -1, null))
            {
               return false;
            }

            //      Check point inside the maxtri
            if (pts.IsValidIndex(t.V1, t.V2, t.V3))
            {
               Point3D pt0 = pts[t.V1];
               Point3D pt1 = pts[t.V2];
               Point3D pt2 = pts[t.V3];

               var v = new Vector3D(pt0, pt1, pt2);
               //      Possible for v to be zero because of badly formed geometry
               if (v.IsZero)
               {
                  continue;
               }

               v.Normalize();
               v *= scalar;

               //      Take barycenter, and projecting v onto the point
               Point3D p = (pt0 + pt1 + pt2) / 3.0 - v;

               if (!self.IsPointInside(p))
               {
                  continue;
               }

               interior = p;

               break;
            }
         }

         if (interior == null)
         {
            return false;
         }

         return target.IsPointInside(interior);
      }

      /// <summary>
      /// Builds one mesh per disjoint group. The members' meshes are merged without duplicate
      /// removal, reduced to their skin triangles, and stripped of unused vertices. A group whose
      /// Merge fails is skipped. A failure in FindSkin or FilterOutUnusedVertices returns false at
      /// once, leaving dms with the groups built so far.
      /// </summary>
      public static bool FindDisjoint(IEnumerable<Mesh> ms, out Dictionary<int, Mesh> id2m, out List<Mesh> dms, bool permit_isolated = true)
      {
         dms = null;

         if (!FindDisjoint(ms, out id2m, out List<List<int>> d_ds, permit_isolated))
         {
            return false;
         }

         dms = new List<Mesh>();

         foreach (var l in d_ds.WhereInstanced())
         {
            //      accumulate disjoint meshes
            var ms_ = new List<Mesh>();

            foreach (var id in l)
            {
               if (id2m.TryGetValue(id, out Mesh m))
               {
                  ms_.Add(m);
               }
            }

            //      merge the disjoint meshes of interest - but don't flatten
            if (!Merge(ms_, out List<IndexTriangle> mts, out List<Point3D> ogpts, false))
            {
               continue;
            }

            //      Filter out only surface triangles of the domain
            if (!MeshUtility.Tri.FindSkin(mts, out List<IndexTriangle> sktris) || !Filter.FilterOutUnusedVertices(sktris, ogpts, out List<IndexTriangle> mts_, out List<Point3D> vs, out int[] _))
            {
               return false;
            }

            //      The mesh is guaranteed to be disjoint wrt. e.. Can pass to the domain 
            dms.Add(new Mesh(vs, mts_));
         }

         return dms.Count > 0;
      }

      /// <summary>
      /// Ids are positions in enumeration order, starting at 0. Null meshes still receive an id;
      /// Merge skips them later.
      /// </summary>
      public static bool FindDisjoint(IEnumerable<Mesh> ms, out Dictionary<int, Mesh> id2m, out List<List<int>> d_ds, bool permit_isolated = true)
      {
         id2m = null;
         d_ds = null;

         if (ms == null)
         {
            return false;
         }

         id2m = new Dictionary<int, Mesh>();
         var counter = 0;

         foreach (Mesh m in ms)
         {
            id2m.Add(counter, m);

            counter++;
         }

         return FindDisjoint(id2m, out d_ds, permit_isolated);
      }

      /// <summary>
      /// Builds the shared-face map, turns it into a domain-to-domain map with DomToDomMap, and
      /// splits its keys into groups with MeshUtility.Dom.FindDisjoint.
      /// </summary>
      public static bool FindDisjoint(Dictionary<int, Mesh> id2m, out List<List<int>> d_ds, bool permit_isolated = true)
      {

         d_ds = null;

         if (!Merge(id2m, out List<Point3D> pts, out KeyedHashset<(int, int, int), int> vvv2d))
         {
            return false;
         }

         KeyedHashset<int, int> d2d = MeshUtility.Dom.DomToDomMap(vvv2d, permit_isolated);

         if (!MeshUtility.Dom.FindDisjoint(d2d?.Keys?.ToArray(), d2d, ref d_ds))
         {
            return false;
         }

         return d_ds != null && d_ds.Count > 0;
      }

      /// <summary>
      /// Collects every id that shares a face, edge or vertex with pivot. The pivot's own id is in
      /// each set that contains it, so it is added too. This means the result is true whenever
      /// pivot owns any recorded triangle, even with no neighbours.
      /// </summary>
      public static bool Adjacent(int pivot, Dictionary<int, Mesh> id2m, Adjacency type, out HashSet<int> adjs)
      {
         adjs = null;

         if (!Merge(id2m, out _, out KeyedHashset<(int, int, int), int> vvv2d))
         {
            return false;
         }

         adjs = new HashSet<int>();

         switch (type)
         {
            case Adjacency.ByFace:
               foreach (var kv in vvv2d)
               {
                  HashSet<int> v = kv.Value;

                  if (v != null && v.Contains(pivot))
                  {
                     foreach (int a in v)
                     {
                        adjs.Add(a);
                     }
                  }
               }
               break;
            // Edges are taken from each triple as (1,2), (1,3) and (2,3). If Ordered puts the same
            // vertices in the same order every time, an edge shared by two faces yields the same
            // tuple and gathers the owners of both faces.
            case Adjacency.ByEdge:
               KeyedHashset<(int, int), int> edgevdom = new KeyedHashset<(int, int), int>(0);
               foreach (var kv in vvv2d)
               {
                  (int, int, int) tri = kv.Key;
                  HashSet<int> ods = kv.Value;

                  if (!MeshUtility.IsInvalid(tri) && ods != null)
                  {
                     (int, int) e1 = (tri.Item1, tri.Item2);
                     (int, int) e2 = (tri.Item1, tri.Item3);
                     (int, int) e3 = (tri.Item2, tri.Item3);

                     foreach (var i in ods)
                     {
                        edgevdom.Add(e1, i);
                        edgevdom.Add(e2, i);
                        edgevdom.Add(e3, i);
                     }
                  }
               }

               foreach (var kv in edgevdom)
               {
                  HashSet<int> v = kv.Value;

                  if (v != null && v.Contains(pivot))
                  {
                     foreach (int a in v)
                     {
                        adjs.Add(a);
                     }
                  }
               }
               break;
            // Each vertex index of every face collects that face's owners, so domains touching at
            // one point become adjacent.
            case Adjacency.ByVertex:
               KeyedHashset<int, int> vdom = new KeyedHashset<int, int>(0);
               foreach (var kv in vvv2d)
               {
                  (int, int, int) tri = kv.Key;
                  HashSet<int> ods = kv.Value;

                  if (!MeshUtility.IsInvalid(tri) && ods != null)
                  {
                     foreach (var i in ods)
                     {
                        vdom.Add(tri.Item1, i);
                        vdom.Add(tri.Item2, i);
                        vdom.Add(tri.Item3, i);
                     }
                  }
               }

               foreach (var kv in vdom)
               {
                  HashSet<int> v = kv.Value;

                  if (v != null && v.Contains(pivot))
                  {
                     foreach (int a in v)
                     {
                        adjs.Add(a);
                     }
                  }
               }
               // Any other enum value leaves adjs empty, and the method returns false.
               break;
         }

         return adjs.Count > 0;
      }

      /// <summary>
      /// Each index that maps to two or more colours links every pair of those colours in both
      /// directions. For example, index 7 with colours {1,3} adds 1→3 and 3→1.
      /// </summary>
      public static bool ConnectedByFace(IList<IndexTriangle> mts, KeyedHashset<int, int> idx2colr, out KeyedHashset<int, int> colr2colrs)
      {
         colr2colrs = null;

         if (mts == null || idx2colr == null)
         {
            return false;
         }

         colr2colrs = new KeyedHashset<int, int>(0);

         foreach (var kv in idx2colr.Where(kv => kv.Value != null && kv.Value.Count > 1))
         {
            foreach (int c in kv.Value)
            {
               foreach (int cc in kv.Value)
               {
                  if (c != cc)
                  {
                     colr2colrs.Add(c, cc);
                  }
               }
            }
         }

         return colr2colrs != null && colr2colrs.Count > 0;
      }

      /// <summary>
      /// For each edge from EdgeToMTMap, gathers the colours of all triangles on it and links each
      /// distinct pair in both directions. The count check includes repeats, so a single colour
      /// seen twice passes it but adds no pair, because c equals cc.
      /// </summary>
      public static bool ConnectedByEdge(IList<IndexTriangle> mts, KeyedHashset<int, int> idx2colr, out KeyedHashset<int, int> colr2colrs)
      {
         colr2colrs = null;

         if (mts == null || idx2colr == null)
         {
            return false;
         }

         KeyedHashset<(int, int), int> edge2idx = MeshUtility.Edge.EdgeToMTMap(mts);

         if (edge2idx == null)
         {
            return false;
         }

         colr2colrs = new KeyedHashset<int, int>(0);

         foreach (var kv in edge2idx.Where(kv => kv.Value != null && kv.Value.Count > 0))
         {
            var colrs = new List<int>();

            foreach (int i in kv.Value)
            {
               if (idx2colr.TryGetValue(i, out HashSet<int> cs) && cs != null)
               {
                  colrs.AddRange(cs);
               }
            }

            if (colrs.Count >= 2)
            {
               var distinct_colrs = colrs.Distinct();

               foreach (int c in distinct_colrs)
               {
                  foreach (int cc in distinct_colrs)
                  {
                     if (c != cc)
                     {
                        colr2colrs.Add(c, cc);
                     }
                  }
               }
            }
         }

         return colr2colrs != null && colr2colrs.Count > 0;
      }

      /// <summary>
      /// Same as ConnectedByEdge, but the colours are gathered per vertex from VertToMTMap, so
      /// triangles that meet only at a point connect their colours.
      /// </summary>
      public static bool ConnectedByVert(IList<IndexTriangle> mts, KeyedHashset<int, int> idx2colr, out KeyedHashset<int, int> colr2colrs)
      {
         colr2colrs = null;

         if (mts == null || idx2colr == null)
         {
            return false;
         }

         KeyedHashset<int, int> vert2idx = MeshUtility.Vert.VertToMTMap(mts);

         if (vert2idx == null)
         {
            return false;
         }

         colr2colrs = new KeyedHashset<int, int>(0);

         foreach (var kv in vert2idx.Where(kv => kv.Value != null && kv.Value.Count > 0))
         {
            var colrs = new List<int>();

            foreach (int i in kv.Value)
            {
               if (idx2colr.TryGetValue(i, out HashSet<int> cs) && cs != null)
               {
                  colrs.AddRange(cs);
               }
            }

            if (colrs.Count >= 2)
            {
               var distinct_colrs = colrs.Distinct();

               foreach (int c in distinct_colrs)
               {
                  foreach (int cc in distinct_colrs)
                  {
                     if (c != cc)
                     {
                        colr2colrs.Add(c, cc);
                     }
                  }
               }
            }
         }

         return colr2colrs != null && colr2colrs.Count > 0;
      }

      /// <summary>
      /// Set only by the constructor, like the other properties here.
      /// </summary>
      public ColouredMesh Mesh
      {
         get;
         private set;
      }
      public int ID
      {
         get;
         private set;
      }
      /// <summary>
      /// Holds the reference passed to Create.
      /// </summary>
      public KeyedList<int, IndexTriangle> Colr2GlobalMTs
      {
         get;
         private set;
      }

      /// <summary>
      /// Holds the reference passed to Create.
      /// </summary>
      public Dictionary<IndexTriangle, int> MT2OV
      {
         get;
         private set;
      }

      /// <summary>
      /// Finds, inside each mesh, groups of triangles shared with the same set of other meshes.
      /// </summary>
      public class X
      {
         /// <summary>
         /// Ids are enumeration positions. Null meshes reach ColouredMesh.Create with null arrays,
         /// and the other overload filters any entry whose Triangles or Vertices is null.
         /// </summary>
         public static IReadOnlyDictionary<int, KeyedHashset<int, int>> ConformalMeshComponents(IEnumerable<Mesh> ms, out IReadOnlyDictionary<int, ColouredMesh> id2m)
         {
            id2m = ms?.Select((m, id) => new { id, m })?.ToDictionary(kv => kv.id, kv => ColouredMesh.Create(kv.m?.Triangles, kv.m?.Vertices));

            return ConformalMeshComponents(id2m);
         }

         /// <summary>
         /// Result: mesh id → component number → local triangle indices. The meshes are flattened
         /// with vertex offsets and cleaned, and each original (mesh, triangle) pair is traced to a
         /// cleaned face key. The owners of each key are collected in ovs. Each mesh's triangles
         /// are then added to conf2otm under their owner set, and each entry is numbered from 0.
         /// For example, if mesh 0's triangles 2 and 3 also occur in mesh 1 and that puts them
         /// under one entry, they form a component apart from triangles 0 and 1.
         /// </summary>
         public static IReadOnlyDictionary<int, KeyedHashset<int, int>> ConformalMeshComponents(IReadOnlyDictionary<int, ColouredMesh> id2m)
         {
            if (id2m?.Values == null)
            {
               return null;
            }

            // Entries lacking triangle or vertex arrays are excluded from flattening; if none
            // remain, the result is null.
            var local_id2m = id2m.Where(kv => kv.Value?.Triangles != null && kv.Value.Vertices != null).ToArray();

            if (local_id2m.Length == 0)
            {
               return null;
            }

            var dict = new Dictionary<int, (int, int)>();

            var flat_ts = new List<IndexTriangle>();
            var flat_ps = new List<Point3D>();

            foreach (var kv in local_id2m)
            {
               var offset = flat_ps.Count;
               IndexTriangle[] ts = kv.Value.Triangles;

               for (int i = 0; i < ts.Length; i++)
               {
                  IndexTriangle t = ts[i];
                  if (t == null)
                  {
                     continue;
                  }

                  // The local index i still advances past null triangles, so (mesh id, i) keeps
                  // pointing into the original Triangles array.
                  dict.Add(flat_ts.Count, (kv.Key, i));
                  flat_ts.Add(new IndexTriangle(t.V1 + offset, t.V2 + offset, t.V3 + offset));
               }

               // The vertices are appended after the triangles because offset had to be the vertex
               // count before this mesh.
               flat_ps.AddRange(kv.Value.Vertices);
            }

            if (!MeshUtility.CleanMesh(flat_ps, flat_ts, out List<Point3D> vs, out List<IndexTriangle> mts, out int[] mt2om, out Dictionary<int, int> om2mt, true))
            {
               return null;
            }

            Dictionary<(int, int), (int, int, int)> otm2ov = new Dictionary<(int, int), (int, int, int)>();
            KeyedHashset<(int, int, int), int> ovs = new KeyedHashset<(int, int, int), int>(0);

            foreach (var kv in dict)
            {
               var om = kv.Key;
               (int, int) mesh_tri = kv.Value;

               // om2mt maps a flat triangle index to its cleaned triangle; flat triangles with no
               // cleaned counterpart are skipped.
               if (MeshUtility.IsInvalid(mesh_tri) || !om2mt.TryGetValue(om, out int mt) || !mts.IsValidIndex(mt))
               {
                  continue;
               }

               IndexTriangle t = mts[mt];
               if (t == null)
               {
                  continue;
               }

               var ov = MeshUtility.Tri.Ordered(t.V1, t.V2, t.V3);

               if (MeshUtility.IsInvalid(ov))
               {
                  continue;
               }

               ovs.Add(ov, mesh_tri.Item1);

               // If one (mesh, triangle) pair were seen twice, the first face key would be kept.
               if (!otm2ov.ContainsKey(mesh_tri))
               {
                  otm2ov.Add(mesh_tri, ov);
               }
            }

            var id2conf_idx = new Dictionary<int, KeyedHashset<int, int>>();

            // This loops over the unfiltered id2m. A mesh with triangles but no vertices has no
            // otm2ov entries, so it still gets an empty component map, while one with null
            // Triangles gets no entry.
            foreach (var kv in id2m)
            {
               ColouredMesh m = kv.Value;

               if (m?.Triangles == null)
               {
                  continue;
               }

               var conf2otm = new MKHashSet<int, int>(0);

               for (int t = 0; t < m.Triangles.Length; t++)
               {
                  if (!otm2ov.TryGetValue((kv.Key, t), out (int, int, int) ov) || MeshUtility.IsInvalid(ov) || !ovs.TryGetValue(ov, out HashSet<int> ods) || ods == null)
                  {
                     continue;
                  }

                  conf2otm.Add(ods, t);
               }

               var conf_id = 0;
               var id2conf_otm = new KeyedHashset<int, int>(0);

               foreach (var skv in conf2otm)
               {
                  id2conf_otm.Add(conf_id++, skv.Value);
               }

               id2conf_idx.Add(kv.Key, id2conf_otm);
            }

            return id2conf_idx;
         }
      }
      /// <summary>
      /// Selects what Adjacent counts as shared: a whole face, one of its edges, or one of its
      /// vertices.
      /// </summary>
      public enum Adjacency { ByFace, ByEdge, ByVertex }
   }
}
