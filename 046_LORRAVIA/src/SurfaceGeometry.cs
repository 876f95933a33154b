using System.Collections.Generic;
using System.Linq;
using System;
using static EntityOperators.MeshUtility;
using ECol = System.Collections;
using Geom = devDept.Geometry;
using Eyeshot = devDept.Eyeshot.Entities;
using System.IO;
using devDept.Eyeshot.Entities;
using CM2Util;
using IGLUtil;
using EntityOperators;
using CM2Interop;

/// <summary>
/// Collection of algorithms related to identifying surface geometry on a 3D mesh.
/// </summary>
namespace LORRAVIA
{
    public static class SurfaceGeometry
    {
        #region Find the faces that are on the surface of a stage perturbation

        /// <summary>
        /// Find the faces of the external volumes that lie on the top surface of the model.
        /// </summary>
        public static IEnumerable<Tuple<GeometryNode, int>> getFacesOnTopSurface(CAD3DGraph graph, out string log)
        {
            IEnumerable<Tuple<GeometryNode, int>> retVal = null;
            log = "";

            if (get_skin(graph, out Eyeshot.Mesh skin))
            {
                // Construction-role volumes are excluded, so their faces are never reported.
                IEnumerable<GeometryNode> gns = graph.getExternalVolumeLeaves().Where(gn => gn.Role != CAD3DGraph.CONSTRUCTION_ROLE);

                // Find the face ids of all external faces for each GeometryNode. External faces will be faces on the
                // outside of the model, or is a face, where the neighbouring triangle is on a subEntity (i.e. some stage)
                // with req_perturb == null.
                List<Tuple<GeometryNode, List<int>>> gn_fids_all_external;
                string log_tmp;
                // The first pass uses all default settings: no terrain exclusion and no overhang
                // removal, so every external skin face is kept.
                FindAllExternalSkinFacesSetting find_all_ext_surf_setts = new FindAllExternalSkinFacesSetting { };
                FindAllExternalSkinFaces(skin, gns, find_all_ext_surf_setts, out gn_fids_all_external, out log_tmp);
                if (!string.IsNullOrEmpty(log_tmp)) log = log_tmp;


                // Find the face ids of all external faces for each GeometryNode that excludes what is considered terrain.
                FindAllExternalSkinFacesSetting setting_new = new FindAllExternalSkinFacesSetting
                {
                    ExcludeSurface = true, AngleTolerance = 0.1, RemoveOverhang = true
                };
                List<Tuple<GeometryNode, List<int>>> gn_fids_all_ext_mesh_no_surf;
                FindAllExternalSkinFaces(skin, gns, setting_new, out gn_fids_all_ext_mesh_no_surf, out log_tmp);
                // When both passes log, only the second message survives.
                if (!string.IsNullOrEmpty(log_tmp)) log = log_tmp;
                if (gn_fids_all_ext_mesh_no_surf == null)
                {
                    log = "Could not exclude terrain from outer skin.";
                    return retVal;
                }


                // Determine the external faces that are on the surface.
                var fids_all_ext = gn_fids_all_external.SelectMany(gn => gn.Item2, (gn, fid) => Tuple.Create(gn.Item1, fid));
                var fids_all_ext_no_surf_pert = gn_fids_all_ext_mesh_no_surf.SelectMany(gn => gn.Item2, (gn, fid) => Tuple.Create(gn.Item1, fid));
                // Top-surface faces are the external faces that disappear once terrain is
                // excluded, so the result is the first set minus the second. Tuple equality is by
                // value, so identical (node, face) pairs match across the two sets.
                HashSet<Tuple<GeometryNode, int>> ans = new HashSet<Tuple<GeometryNode, int>>(fids_all_ext);
                HashSet<Tuple<GeometryNode, int>> all_ext_no_surf_ignore_rp = new HashSet<Tuple<GeometryNode, int>>(fids_all_ext_no_surf_pert);

                ans.ExceptWith(all_ext_no_surf_ignore_rp);

                retVal = ans;
            }
            else
            {
                log = "Could not compute outer skin.";
            }

            return retVal;
        }

        #endregion

        #region Find the faces that are on the outer skin

        public static bool get_skin(CAD3DGraph graph, out Eyeshot.Mesh skin)
        {
            skin = null;

            IList<GeometryNode> gns = graph?.getExternalVolumeLeaves();
            if (gns == null || gns.Count == 0) return false;

            // Conformal volumes can be unioned directly into a single skin. A result of anything
            // other than exactly one shell counts as failure.
            if (Geometer.CheckConformity(gns, out Stats stats))
            {
                var skins = CM2Util.Boolean.Conformal.Union(gns.Where(gn => gn.Role != CAD3DGraph.CONSTRUCTION_ROLE)
                                                      .Select(ign => ign?.Sub?.Mesh)
                                                      .Where(cm => cm?.Ts != null && cm?.Vs != null)
                                                      .Select(cm => cm.Input), false, null);
                if (skins == null || skins.Count != 1) return false;
                skin = skins.First();
                // A normal-fixing failure discards the skin, even though a union was produced.
                if (!MeshUtility.FixNormal(skin, 0.001)) return false;
            }
            else
            {
                // slow operation                                                              v - requires stitching
                skin = Geometer.ConvertToMesh(CAD3DGraph.Legacy.ExternalShell(graph));
            }
            // In the non-conformal branch the legacy external shell is converted without a
            // conformity requirement. This is the slow path.
            return skin != null;
        }

        #endregion


        #region Find faces on a 3D mesh that is on the outer surface of a GeometryNode

        public struct FindAllExternalSkinFacesSetting
        {
            public bool ExcludeSurface;
            public double AngleTolerance;
            public bool RemoveOverhang;
        }

        public static Eyeshot.Mesh FindAllExternalSkinFaces(Eyeshot.Mesh skin, IEnumerable<GeometryNode> gns, FindAllExternalSkinFacesSetting settings,
                                                            out List<Tuple<GeometryNode, List<int>>> gn_fids, out string log)
        {
            log = null;
            gn_fids = null;

            if (gns == null) return null;

            // With ExcludeSurface set, terrain triangles are removed first, so only the remaining
            // faces can match. If that step fails, the wrapper is null and BuildTree receives
            // null.
            Eyeshot.Mesh wrapper = settings.ExcludeSurface ? find_non_terrain(skin, settings) : skin;

            Dallatix.RTree.RTree<int> rtree = RTreeUtility.BuildTree(wrapper);
            if (rtree == null) return null;

            gn_fids = new List<Tuple<GeometryNode, List<int>>>();

            // Nodes without a sub-mesh are skipped silently. Nodes with no matching faces are left
            // out of gn_fids rather than added with an empty list.
            foreach (var gn in gns.Where(gn => gn?.Sub?.Mesh?.Ts != null && gn?.Sub?.Mesh?.Vs != null))
            {
                List<int> fids = FindExternalSkinFacesOnNode(wrapper, rtree, gn, use_face_area_heuristic: true, check_on_a_vertex_on_face: true);
                if (fids != null && fids.Count > 0) gn_fids.Add(new Tuple<GeometryNode, List<int>>(gn, fids));
            }

            return wrapper;
        }

        /// <summary>
        /// Find a list of face ids on mesh m, where the face on the mesh is part of volume gn.
        /// </summary>
        private static List<int> FindExternalSkinFacesOnNode(Eyeshot.Mesh mesh, Dallatix.RTree.RTree<int> rtree_of_mesh, GeometryNode gn,
                                                             bool use_face_area_heuristic, bool check_on_a_vertex_on_face)
        {
            List<int> retVal = new List<int>();
            if (mesh == null || rtree_of_mesh == null || gn?.Sub?.Mesh?.Ts == null || gn?.Sub?.Mesh?.Vs == null || gn?.Sub?.FaceToEdgesMap == null)
                return retVal;

            
            SubEntityList se = gn.Sub;
            double eps = 1E-6;
            // Find the face ids in the exterior mesh that are on the surface of gn.
            foreach (int found_fid in se.FaceToEdgesMap.Keys)
            {
                int count = 0;
                int hits = 0;

                // One representative triangle is tested per face. The heuristic picks the largest
                // one, whose centre is least likely to sit near an edge of the skin.
                int t_rep = -1;
                double max_area = 0;

                if (use_face_area_heuristic)
                {
                    // Find all the veritices that form found_fid
                    foreach (int t_rep_new in se.MTtoFace.Reverse[found_fid])
                    {
                        Geom.IndexTriangle m_t = se.Mesh.Ts[t_rep_new];
                        Geom.Point3D v_c0 = se.Mesh.Vs[m_t.V1];
                        Geom.Point3D v_c1 = se.Mesh.Vs[m_t.V2];
                        Geom.Point3D v_c2 = se.Mesh.Vs[m_t.V3];
                        double area = Geom.Utility.TriangleArea(v_c0, v_c1, v_c2);
                        if (max_area < area)
                        {
                            max_area = area;
                            t_rep = t_rep_new;
                        }
                    }
                }
                else se.MTtoFace.GetReverse(found_fid, ref t_rep);
                
                if (t_rep != -1)
                {
                    if (check_on_a_vertex_on_face)
                    {
                        count++;
                        Geom.IndexTriangle m_t = se.Mesh.Ts[t_rep];
                        Geom.Point3D v_c0 = se.Mesh.Vs[m_t.V1];
                        Geom.Point3D v_c1 = se.Mesh.Vs[m_t.V2];
                        Geom.Point3D v_c2 = se.Mesh.Vs[m_t.V3];
                        Geom.Point3D centre = (v_c0 + v_c1 + v_c2) / 3;
                        
                        if (is_point_on_a_face(mesh, rtree_of_mesh, centre, eps))
                        {
                            hits++;
                        }
                    }
                }

                // count is at most one, so a face is accepted only when its representative
                // triangle's centre lies on the mesh.
                if (count > 0 && count == hits)
                    retVal.Add(found_fid);
            }


            return retVal;
        }

        /// <summary>
        /// Check to see if a 3D point is on a face in the spatial indexer.
        /// </summary>
        /// <param name="mesh">The 3D mesh in which 'faces' was built on.</param>
        /// <param name="faces">A spatial indexer containing IndexTriangles.</param>
        /// <param name="pt">A 3D point.</param>
        /// <param name="tol">Tolerance to check whether the distance from the point to the face is zero.</param>
        /// <returns>false if 'pt' is not on a face in 'faces', true otherwise.</returns>
        private static bool is_point_on_a_face(Eyeshot.Mesh mesh, Dallatix.RTree.RTree<int> faces, Geom.Point3D pt, double tol)
        {
            bool foundHit = false;

            if (faces == null || pt == null)
                return foundHit;

            // The search box extends tol on every axis, so candidate triangles come from a cube 2
            // × tol wide around the point.
            Dallatix.RTree.Rectangle rect = new Dallatix.RTree.Rectangle(pt.X - tol, pt.Y - tol, pt.X + tol, pt.Y + tol, pt.Z - tol, pt.Z + tol);

            var temp = faces.Intersects(rect);
            foreach (int tri_id in temp)
            {
                Geom.IndexTriangle tri = mesh.Triangles[tri_id];
                List<Geom.Point3D> pts = new List<Geom.Point3D>();
                pts.Add(mesh.Vertices[tri.V1]);
                pts.Add(mesh.Vertices[tri.V2]);
                pts.Add(mesh.Vertices[tri.V3]);
                pts.Add(pt);
                Geom.Plane pl = new Geom.Plane(mesh.Vertices[tri.V1], mesh.Vertices[tri.V2], mesh.Vertices[tri.V3]);


                // Both tests must pass: the point projects inside the triangle, and it lies within
                // tol of the triangle's plane.
                foundHit = RTreeUtility.ArePointsInTriangle(pts, pl, 1E-6, 6, false, true) && Math.Abs(pl.DistanceTo(pt)) < tol;

                if (foundHit) break;
            }

            return foundHit;
        }

        private static Eyeshot.Mesh find_non_terrain(Eyeshot.Mesh m, FindAllExternalSkinFacesSetting settings)
        {
            // NonTerrainFinder picks the triangles to keep, using AngleTolerance. If it fails,
            // null is returned and no wrapper mesh exists.
            NonTerrainFinder nt_finder = new NonTerrainFinder(m?.Triangles, m?.Vertices, settings.AngleTolerance);
            if (!nt_finder.GetTriangleIndices(out List<int> inds))
                return null;

            List<Geom.IndexTriangle> dummy_tris = m.Triangles.SubSet(inds);
            List<Geom.Point3D> pts = m.Vertices.ToList();

            // Remove extremities like 'noses' and 'hats'
            if (settings.RemoveOverhang)
            {
                if (RemoveOverhang(dummy_tris, pts, out List<Geom.IndexTriangle> new_mts))
                {
                    dummy_tris = new_mts;
                }
            }

            // Remove the surface that may be discontinuous in the mesh. E.g. Big boulders that stick out
            // of the mesh, thus, I could not simply use "max_no_points_around_point".
            if (!MeshUtility.Tri.FindDisjoint(dummy_tris, out var disjoints))
                return null;

            // When several disjoint pieces remain, only the piece whose lowest vertex is lowest in
            // Z is kept. The others are dropped.
            if (disjoints.Count > 1)
            {
                double min = double.MaxValue;
                foreach (var disjoint in disjoints)
                {
                    // Find the lowest lying [fragment of the] surface.
                    var vs = pts.SubSet(disjoint?.SelectMany(mt => MeshUtility.Vert.ToVerts(mt)));
                    if (vs != null && vs.Any())
                    {
                        var min_new = vs.Select(pt => pt.Z).Min();
                        if (min_new < min)
                        {
                            dummy_tris = disjoint;
                            min = min_new;
                        }
                    }
                }
            }

            // Allows easier check between points and triangles
            if (!Repair.BasicCleanUp(dummy_tris, out dummy_tris, pts, out pts, null, out var _))
            {
                return null;
            }

            return new Eyeshot.Mesh(pts, dummy_tris);
        }

        /// <summary>
        /// Strips boundary triangles repeatedly until none qualify, because each pass exposes new
        /// contour edges. Returns false if every triangle was removed.
        /// </summary>
        public static bool RemoveOverhang(IList<Geom.IndexTriangle> mts, IList<Geom.Point3D> pts, out List<Geom.IndexTriangle> updated_mts)
        {
            updated_mts = mts.ToList();
            while (afs(updated_mts, pts, out var excluded))
            {
                // The excluded indices refer to the list from the current pass, so filtering
                // happens before the next pass renumbers the triangles.
                updated_mts = updated_mts.SubSet(Enumerable.Range(0, updated_mts.Count).Except(excluded));
            }

            return updated_mts.Any();
        }

        /// <summary>
        /// Check for contour edges.
        /// Check to see if any contour edges point away from the contour edge's triangle.
        /// If they do, remove 'tri': it will be seen as an overhang.
        /// </summary>
        internal static bool afs(IList<Geom.IndexTriangle> mts, IList<Geom.Point3D> pts, out HashSet<int> excluded)
        {
            excluded = null;

            // Find all the contour edges.
            var etmt_map = MeshUtility.Edge.EdgeToMTMap(mts);
            // A closed mesh, or one with no contour edges, stops the loop in RemoveOverhang.
            if (!MeshUtility.Edge.GetContourEdges(etmt_map, out var contour_edges) || !contour_edges.Any())
                return false;

            excluded = new HashSet<int>();

            // Get the contour edges of the face.
            foreach (var ce in contour_edges.Where(ce => !MeshUtility.IsInvalid(ce) && pts.IsValidIndex(ce.Item1, ce.Item2)))
            {
                // Only edges used by exactly one triangle are true boundary edges of that
                // triangle.
                if (etmt_map.TryGetValue(ce, out var tri_ids) && tri_ids != null && tri_ids.Count == 1 && mts.IsValidIndex(tri_ids.First()))
                {
                    var tri_cen = MeshUtility.Tri.GetCentre(mts[tri_ids.First()], pts);
                    if (tri_cen == null) continue;


                    var edge = new Geom.Segment3D(pts[ce.Item1], pts[ce.Item2]);
                    var pt_of_interest = edge.PointAt(edge.ClosestPointTo(tri_cen));
                    if (pt_of_interest == null) continue;


                    // A triangle is excluded when the closest point on its boundary edge is at or
                    // below its centre. For example, an edge at Z = 5 with a centre at Z = 6 is
                    // removed.
                    if (pt_of_interest.Z <= tri_cen.Z)
                    {
                        excluded.Add(tri_ids.First());
                    }
                }
            }

            return excluded != null && excluded.Any();
        }

        #endregion
    }
}
