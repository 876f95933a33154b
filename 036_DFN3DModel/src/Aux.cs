/*
 * Static geometry helpers that turn drawing entities into Eyeshot meshes and derive planar
 * outlines from them. Triangles, quads, meshes, solids, regions, Breps and surfaces are turned
 * into triangle meshes and then either kept apart in a Block, merged unwelded, or concatenated
 * with reindexed vertices. For an open mesh, edges used by only one triangle are found, linked
 * into closed index loops by walking an adjacency graph, and turned into LinearPath curves and
 * then a Region. Further helpers re-plane regions onto one shared orientation, close a composite
 * line contour and offset a plane along its normal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Tooler;

namespace DFN3DModel
{
    public static class Aux
    {
        /// <summary>
        /// Creates a throwaway Model only to call Unlock on it with the key string.
        /// </summary>
        public static void Unlock()
        {
            Model m = new Model();
            m.Unlock("YOUR-EYESHOT-LICENSE-KEY");
        }

        /// <summary>
        /// Takes each coordinate separately, so the result need not equal either input: (1,5,2) and
        /// (3,0,4) give (1,0,2).
        /// </summary>
        public static Point3D GetMinComponents(Point3D p1, Point3D p2)
        {
            return new Point3D(Math.Min(p1.X, p2.X), Math.Min(p1.Y, p2.Y), Math.Min(p1.Z, p2.Z));
        }

        public static Point3D GetMaxComponents(Point3D p1, Point3D p2)
        {
            return new Point3D(Math.Max(p1.X, p2.X), Math.Max(p1.Y, p2.Y), Math.Max(p1.Z, p2.Z));
        }

        /// <summary>
        /// Converts each entity into one or more meshes and collects them in a new Block under the
        /// given id. Null, invalid or unsupported entities, and any entity whose conversion throws,
        /// are skipped without notice, so the Block can hold fewer meshes than there were entities.
        /// </summary>
        internal static Block ToBlockOfMesh(string id, IList<Entity> ents, Mesh.natureType type = Mesh.natureType.Smooth)
        {
            Block b = new Block(id);
            var m_list = new List<Mesh>(ents.Count);
            foreach (Entity e in ents)
            {
                try
                {
                    if (!IsValidMeshConvertibleEntity(e)) continue;
                    if (e is Triangle t)
                        m_list.AddRange(t.GetPolygonMeshes());
                    else if (e is Quad q)
                        m_list.AddRange(q.GetPolygonMeshes());
                    else if (e is Mesh m)
                        m_list.Add(m);
                    else if (e is Solid s)
                        m_list.Add(s.ConvertToMesh(false));
                    else if (e is Region r)
                        m_list.Add(r.ConvertToMesh(0, Mesh.natureType.Smooth));
                    else if (e is Brep bp)
                    {
                        // GetArea also fills this centroid, which is not used. The meshing
                        // tolerance is the area divided by 10000, so an area of 200 gives 0.02,
                        // and a zero-area Brep is skipped.
                        Point3D dmy = new();
                        double Asup = bp.GetArea(ref dmy);
                        if (Asup > 0)
                            m_list.Add(bp.ConvertToMesh(Asup / 10000, 0, (Mesh.natureType)5, true, null, linearUnitsType.Unitless));
                    }
                    else if (e is Surface srf)
                    {
                        Point3D dmy = new();
                        double Asup = srf.GetArea(ref dmy);
                        if (Asup > 0)
                            m_list.Add(srf.ConvertToMesh(Asup / 10000, 0, Mesh.natureType.Smooth, false));
                    }
                    else
                        continue;
                }
                catch (Exception) { continue; }
            }
            b.Entities.AddRange(m_list);
            return b;
        }

        /// <summary>
        /// Builds a new smooth mesh whose triangles hold only the three vertex indices of each
        /// source triangle. The vertex array is assigned from the source rather than rebuilt here.
        /// </summary>
        internal static Mesh ToPlainMesh(this Mesh m)
        {
            Mesh plainMesh = new(Mesh.natureType.Smooth);
            List<IndexTriangle> dummyTriangles = new(m.Triangles.Count());
            foreach (IndexTriangle item in m.Triangles)
                dummyTriangles.Add(new IndexTriangle(item.V1, item.V2, item.V3));
            plainMesh.Vertices = m.Vertices;
            plainMesh.Triangles = dummyTriangles.ToArray();
            return plainMesh;
        }

        /// <summary>
        /// The first pass only counts vertices and triangles of valid meshes so both lists are
        /// allocated once. The second copies each point and shifts triangle indices by the number
        /// of points already added: if the first mesh has 3 vertices, a triangle (0,1,2) of the
        /// second becomes (3,4,5).
        /// </summary>
        internal static Mesh ConcatMeshes(IList<Mesh> ms)
        {
            int c_ps = 0;
            int c_tS = 0;
            foreach (var m in ms)
            {
                if (IsValidMeshConvertibleEntity(m))
                {
                    c_ps += m.Vertices.Count();
                    c_tS += m.Triangles.Count();
                }
            }
            List<Point3D> ps = new(c_ps);
            List<IndexTriangle> ts = new(c_tS);
            foreach (var m in ms)
            {
                if (IsValidMeshConvertibleEntity(m))
                {
                    int offset = ps.Count;
                    foreach (var p in m.Vertices)
                        ps.Add(new Point3D(p.X, p.Y, p.Z));
                    foreach (var t in m.Triangles)
                        ts.Add(new IndexTriangle(t.V1 + offset, t.V2 + offset, t.V3 + offset));
                }
            }
            return new Mesh(0, 0, Mesh.natureType.Smooth) { Vertices = ps.ToArray(), Triangles = ts.ToArray() };
        }

        /// <summary>
        /// Uses the same per-type conversion as ToBlockOfMesh, but merges every result into one
        /// mesh with welding turned off, so shared vertices stay duplicated. Entities that fail or
        /// are unsupported are skipped.
        /// </summary>
        internal static Mesh ToUnWeldMesh(this IList<Entity> ents, Mesh.natureType type = Mesh.natureType.Smooth)
        {
            Mesh m = new Mesh(0, 0, type);
            foreach (Entity e in ents)
            {
                try
                {
                    if (!IsValidMeshConvertibleEntity(e)) continue;
                    if (e is Triangle t)
                        m.MergeWith(t, false);
                    else if (e is Quad q)
                        m.MergeWith(q, false);
                    else if (e is Mesh me)
                        m.MergeWith(me, false, false);
                    else if (e is Solid s)
                        m.MergeWith(s.ConvertToMesh(false), false, false);
                    else if (e is Region r)
                        m.MergeWith(r.ConvertToMesh(0, Mesh.natureType.Smooth), false, false);
                    else if (e is Brep bp)
                    {
                        Point3D dmy = new();
                        double Asup = bp.GetArea(ref dmy);
                        if (Asup > 0)
                            m.MergeWith(bp.ConvertToMesh(Asup / 10000, 0, (Mesh.natureType)5, true, null, linearUnitsType.Unitless), false, false);
                    }
                    else if (e is Surface srf)
                    {
                        Point3D dmy = new();
                        double Asup = srf.GetArea(ref dmy);
                        if (Asup > 0)
                            m.MergeWith(srf.ConvertToMesh(Asup / 10000, 0, Mesh.natureType.Smooth, false), false, false);
                    }
                    else
                        continue;
                }
                catch (Exception) { continue; }
            }
            return m;
        }

        /// <summary>
        /// MeshToBoundingCurves returns null for a mesh without vertices or triangles, and an empty
        /// list when the boundary is not a single loop.
        /// </summary>
        internal static Region MeshToRegion(Mesh m_is_manifold)
        {
            return new Region(MeshToBoundingCurves(m_is_manifold));
        }

        /// <summary>
        /// The first region's axes are the reference. A region whose X or Y axis differs from the
        /// reference by 1e-03 or more is rebuilt from its contours on a plane with its own origin
        /// and the reference axes, then regenerated with regen_tol and kept only if valid. Aligned
        /// regions are returned unchanged, and an empty input gives an empty list.
        /// </summary>
        internal static List<Region> GetOrientedPolygons(IList<Region> base_plns, double regen_tol)
        {
            List<Region> reg_polys = new List<Region>();

            if (!base_plns.Any()) return reg_polys;

            var base_x = ((Vector2D)base_plns.First().Plane.AxisX).Clone() as Vector3D;
            var base_y = ((Vector2D)base_plns.First().Plane.AxisY).Clone() as Vector3D;
            var base_z = ((Vector2D)base_plns.First().Plane.AxisZ).Clone() as Vector3D;

            foreach (var pln in base_plns)
            {
                var x = ((Vector2D)pln.Plane.AxisX).Clone() as Vector3D;
                var y = ((Vector2D)pln.Plane.AxisY).Clone() as Vector3D;
                var z = ((Vector2D)pln.Plane.AxisZ).Clone() as Vector3D;

                var cond1 = Vector3D.AngleBetween(base_x, x) < 1e-03;
                var cond2 = Vector3D.AngleBetween(base_y, y) < 1e-03;
                var cond3 = Vector3D.AngleBetween(base_z, z) < 1e-03;

                if (!cond1 || !cond2)
                {
                    var dummyContours = pln.ContourList;
                    var dummyPlane = new Plane(pln.Plane.Origin, base_x, base_y);
                    var dummyProjectedRegion = new Region(dummyContours, dummyPlane);
                    dummyProjectedRegion.Regen(regen_tol);

                    if (dummyProjectedRegion is not null && dummyProjectedRegion.IsValid())
                        reg_polys.Add(dummyProjectedRegion);
                }
                else
                    reg_polys.Add(pln);
            }
            return reg_polys;
        }

        /// <summary>
        /// Only the first contour is looked at, and only if it is a CompositeCurve. The start
        /// vertex of each Line segment is taken, and segments of other curve types are ignored.
        /// </summary>
        internal static bool TryGetClosedContour(ICurve[] contours, out ICurve closed_contour)
        {
            closed_contour = null;
            if (!(contours.First() is CompositeCurve cc))
                return false;

            List<Point3D> dummyPts = new();
            foreach (var curve in cc.CurveList)
                if (curve is Line l)
                    dummyPts.Add(l.Vertices.First());

            // At least three points are needed for a closed polygon. A square of four lines yields
            // four points, plus a copy of the first, giving a five-point closed path.
            if (dummyPts.Count > 2)
                dummyPts.Add(dummyPts.First().Clone() as Point3D);
            else
                return false;

            closed_contour = new LinearPath(dummyPts);
            return true;
        }

        /// <summary>
        /// The plane equation's X, Y and Z form its normal, which is normalized and scaled by z. A
        /// normal of (0,0,2) with z = 3 gives a move of (0,0,3) on a clone, so base_pln is not
        /// changed.
        /// </summary>
        internal static Plane TranslatePlane(Plane base_pln, double z)
        {
            var new_plane = base_pln.Clone() as Plane;
            var offset_direction = new Vector3D(new_plane.Equation.X, new_plane.Equation.Y, new_plane.Equation.Z);
            offset_direction.Normalize();
            offset_direction *= z;
            new_plane.Translate(offset_direction);
            return new_plane;
        }

        /// <summary>
        /// Null or invalid entities are rejected before any conversion is tried.
        /// </summary>
        private static bool IsValidMeshConvertibleEntity(Entity e)
        {
            if (e is null)
                return false;
            if (!e.IsValid())
                return false;
            return true;
        }

        private static IList<ICurve> MeshToBoundingCurves(Mesh manifold_mesh_entity)
        {
            if (manifold_mesh_entity.Vertices is null || manifold_mesh_entity.Triangles is null || !manifold_mesh_entity.Triangles.Any())
                return null;

            IList<List<IndexLine>> indexed_edges = GetBoundingIndexedEdges(manifold_mesh_entity);
            if (indexed_edges is null || !indexed_edges.Any())
                return new List<ICurve>();
            // A mesh whose border splits into several loops, such as one with a hole, produces no
            // curves.
            if (indexed_edges.Count > 1)
            {
                return new List<ICurve>();
            }            

            Point3D[] po_l = manifold_mesh_entity.Vertices;

            List<ICurve> curve_l = new List<ICurve>(indexed_edges.Count);
            foreach (List<IndexLine> ln_l in indexed_edges)
            {

                List<Point3D> pt_l = new List<Point3D>();

                // Each edge adds its start vertex. Because the loop's edges are chained end to
                // start, this visits every boundary vertex once, and the first point is appended
                // again to close the path.
                foreach (IndexLine l in ln_l)
                    pt_l.Add(po_l[l.V1].Clone() as Point3D);
                pt_l.Add(po_l[ln_l.First().V1]);    // close the curve

                ICurve cc = new LinearPath(pt_l);

                curve_l.Add(cc);
            }
            return curve_l;
        }

        /// <summary>
        /// Get a list containing indexed curve lists representing the closed contours of a mesh.
        /// </summary>
        /// <param name="m"> Mesh to extract contours</param>
        private static IList<List<IndexLine>> GetBoundingIndexedEdges(Mesh m)
        {
            // Each boundary vertex maps to the set of its boundary neighbours, with every edge
            // stored in both directions.
            var bounding_edges = GetBoundingEdges(m);

            // Build a graph from the bounding edges
            Dictionary<int, HashSet<int>> m_graph = new Dictionary<int, HashSet<int>>(bounding_edges.Count() * 2);
            foreach (var bound_edg in bounding_edges)
            {
                if (!m_graph.ContainsKey(bound_edg.V1))
                    m_graph[bound_edg.V1] = new HashSet<int>();
                if (!m_graph.ContainsKey(bound_edg.V2))
                    m_graph[bound_edg.V2] = new HashSet<int>();
                m_graph[bound_edg.V1].Add(bound_edg.V2);
                m_graph[bound_edg.V2].Add(bound_edg.V1);
            }

            if (!m_graph.Any())
                return new List<List<IndexLine>>();

            // A vertex touching more than two boundary edges cannot be walked as a simple loop, so
            // the whole mesh is rejected.
            if (m_graph.Any(e => e.Value.Count > 2))
            {
                return new List<List<IndexLine>>();
            }
            var all_co = new List<List<IndexLine>>();
            List<IndexLine> co = new List<IndexLine>();
            List<IndexLine> dmy = new List<IndexLine>();
            // Each step takes an edge out of the last reached vertex and removes it from both
            // endpoints, dropping a vertex once it has no edges left. For the loop 0-1-2-3 the
            // walk adds (0,1), (1,2), (2,3), (3,0), and stops when an edge ends at the loop's
            // first vertex.
            do
            {
                IndexLine tmd;
                if (!co.Any())
                    tmd = new IndexLine(m_graph.First().Key, m_graph.First().Value.First());
                else
                {
                    // If the current end has no edges left, the open chain is set aside and a new
                    // walk starts from any vertex still in the graph. Set-aside chains are not
                    // returned.
                    var last_pt = co.Last().V2;
                    if (m_graph.ContainsKey(last_pt))
                        tmd = new IndexLine(last_pt, m_graph[last_pt].First());
                    else
                    {
                        dmy.AddRange(co);
                        co.Clear();
                        tmd = new IndexLine(m_graph.First().Key, m_graph.First().Value.First());
                    }
                }

                if (m_graph.ContainsKey(tmd.V1))
                {
                    m_graph[tmd.V1].Remove(tmd.V2);
                    if (!m_graph[tmd.V1].Any())
                        m_graph.Remove(tmd.V1);
                }
                if (m_graph.ContainsKey(tmd.V2))
                {
                    m_graph[tmd.V2].Remove(tmd.V1);
                    if (!m_graph[tmd.V2].Any())
                        m_graph.Remove(tmd.V2);
                }

                co.Add(tmd);

                if (co.Last().V2 == co.First().V1)  // reached a closed boundary
                {
                    all_co.Add(new List<IndexLine>(co));
                    co.Clear();
                }
            } while (m_graph.Any());

            if (co.Any())
            {
                dmy.AddRange(co);
                co.Clear();
            }

            return all_co;
        }

        /// <summary>
        /// This function will return the edges of m that belong to a single triangle face.
        /// </summary>
        private static IList<IndexLine> GetBoundingEdges(Mesh m)
        {

            // set the cmpr here to control output
            Dictionary<IndexLine, int> edge_counter = new Dictionary<IndexLine, int>(new IndexLineCombinatorialComparer());
            // Each triangle contributes its three edges, counted without regard to direction. In
            // triangles (0,1,2) and (2,1,3), edge 1-2 is counted twice and the other four edges
            // once, so those four are the boundary.
            foreach (var p in m.Triangles)
            {
                List<IndexLine> edges = new List<IndexLine>();
                edges.Add(new IndexLine(p.V1, p.V2));
                edges.Add(new IndexLine(p.V2, p.V3));
                edges.Add(new IndexLine(p.V3, p.V1));
                foreach (var e in edges)
                {
                    if (!edge_counter.ContainsKey(e))
                        edge_counter[e] = 0;
                    edge_counter[e] += 1;
                }
            }
            return edge_counter.Where(e => e.Value < 2).Select(g => g.Key).ToArray();
        }

        /// <summary>
        /// Treats (a,b) and (b,a) as the same edge.
        /// </summary>
        private sealed class IndexLineCombinatorialComparer : IEqualityComparer<IndexLine>
        {
            public bool Equals(IndexLine a, IndexLine b)
            {
                return (a.V1 == b.V1 && a.V2 == b.V2) || ((a.V1 == b.V2) && (a.V2 == b.V1));
            }
            /// <summary>
            /// XOR is symmetric, so both orientations of an edge hash alike: 1^2 equals 2^1.
            /// </summary>
            public int GetHashCode(IndexLine f)
            {
                return f.V1.GetHashCode() ^ f.V2.GetHashCode();
            }
        }
    }
}
