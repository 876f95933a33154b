/*
 * Finds which vertices, edges and faces of a new geometry node match a placement given on an old
 * node, using geometric tests with small fixed tolerances. Vertices match by a coordinate lookup.
 * Edges match either by lying flat on one of a list of planar regions, or by having a centre point
 * inside thin tubes swept along old paths. Faces match either by probing triangle points against a
 * merged volume mesh or by chaining face-id maps through an index mapping. GetAuxPath and
 * GetAuxVolume build the helper meshes, while IsEdgeOnSurfs and GetMatchingFaces hold the
 * per-element tests; the only shared state is the two tolerance fields.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using Plane = devDept.Geometry.Plane;

namespace LORRAVIA
{
    public class MeshMapping
    {
        /// <summary>
        /// Angle tolerance in radians, compared against Vector3D.AngleBetween results in
        /// IsEdgeOnSurfs.
        /// </summary>
        double angle_tol = 0.010;
        /// <summary>
        /// Distance tolerance in model units, used in IsEdgeOnSurfs for the point-to-plane
        /// distance, the short-segment cutoff and the on-contour test.
        /// </summary>
        double distance_tol = 0.100;
        public MeshMapping()
        {

        }

        /// <summary>
        /// Adds one entry per old point that matches a new vertex, so repeated old points give
        /// repeated pieces and unmatched points are dropped silently; old_parent is not read.
        /// </summary>
        public List<EntityPiece> MapVertex(GeometryNode old_parent, FastPointCloud old_placement, IGraphGeometryNode new_parent)
        {
            List<EntityPiece> accepted = new List<EntityPiece>();
            List<EntityPiece> new_placement = new_parent.Sub.GetFaceEntityPieces();
            {
                // Keys compare through a PointEqualityComparer built with 0.010. A vertex shared
                // by several edges or faces is visited again, and each assignment with an equal
                // key replaces the earlier piece.
                Dictionary<Point3D, EntityPiece> mapper = new Dictionary<Point3D, EntityPiece>(new PointEqualityComparer(0.010));
                foreach (var one_new_face in new_placement)
                {
                    foreach (var one_new_edge in new_parent.Sub.GetEdgesOnFace(one_new_face))
                    {
                        foreach (var one_new_vert in new_parent.Sub.GetVerticesOnEdge(one_new_edge))
                        {
                            // The cast assumes every vertex piece carries a Point entity.
                            Point pp = one_new_vert.Entity as Point;
                            Point3D pp3 = pp.StartPoint;
                            mapper[pp3] = one_new_vert;
                        }
                    }
                }

                // PointArray is read as packed x,y,z triples: a length of 6 gives points
                // (a[0],a[1],a[2]) and (a[3],a[4],a[5]), so the length must be a multiple of
                // three.
                for (int i = 0; i < old_placement.PointArray.Length; i += 3)
                {
                    Point3D p3 = new Point3D(old_placement.PointArray[i], old_placement.PointArray[i + 1], old_placement.PointArray[i + 2]);
                    if (mapper.ContainsKey(p3))
                    {
                        accepted.Add(mapper[p3]);
                    }

                }

            }

            return accepted;
        }

        /// <summary>
        /// Returns the first region, in list order, on which the segment p→p2 lies, or null. Both
        /// ends must be within distance_tol of the region's plane, and the tests then run on their
        /// projections onto that plane.
        /// </summary>
        Region IsEdgeOnSurfs(Point3D p, Point3D p2, List<Region> surfs)
        {
            double dist = p.DistanceTo(p2);
            Vector3D path_edge = new Vector3D(p, p2);
            path_edge.Normalize();

            foreach (var one in surfs)
            {

                if (one.ContourList.Count >= 0)
                {
                    if (Math.Abs(one.Plane.DistanceTo(p)) > distance_tol) continue;
                    if (Math.Abs(one.Plane.DistanceTo(p2)) > distance_tol) continue;

                    double u1, v1;
                    // Projecting to plane coordinates and evaluating PointAt gives the foot of
                    // each endpoint on the plane, so the containment and direction tests use
                    // in-plane points.
                    one.Plane.Project(p, out u1, out v1);
                    Point3D p1 = one.Plane.PointAt(u1, v1);


                    double u2, v2;
                    one.Plane.Project(p2, out u2, out v2);
                    Point3D p12 = one.Plane.PointAt(u2, v2);

                    Vector3D surface_edge = new Vector3D(p1, p12);
                    surface_edge.Normalize();

                    // tolerance check
                    if (dist < distance_tol)
                    {
                        // A segment shorter than distance_tol has no reliable direction, so only
                        // its projected start is tested, either inside the region or within
                        // distance_tol of its contour. If that fails, the direction test below
                        // still runs.
                        if (one.IsPointInside(p1) || one.IsPointOnContour(p1, distance_tol))
                        {
                            return one;
                        }
                    }
                    double angle = Math.Abs(Vector3D.AngleBetween(path_edge, surface_edge));
                    bool angle_check = angle < angle_tol;
                    // Reversed segments count as well: an angle of 3.1366 gives |3.1366 − π| ≈
                    // 0.005 < 0.010, so inverse_angle_check passes.
                    bool inverse_angle_check = Math.Abs(angle - Math.PI) < angle_tol;

                    if (one.IsPointInside(p1) && one.IsPointInside(p12) && (angle_check || inverse_angle_check))
                    {
                        return one;
                    }
                    // If this region fails here the search goes on with the next region.
                }
            }

            return null;
        }

        /// <summary>
        /// Collects edges of the faces in accaptable that lie on the given regions and groups them
        /// by region. For each region it keeps only the largest connected chain of edges.
        /// used_planes receives every region that kept at least one edge.
        /// </summary>
        public List<EntityPiece> MapEdge(
            IGraphGeometryNode new_parent,
            List<Region> surfs,
            HashSet<EntityPiece> accaptable,
            out HashSet<Region> used_planes
                )
        {
            List<EntityPiece> accepted = new List<EntityPiece>();
            used_planes = new HashSet<Region>();
            Dictionary<Region, HashSet<EntityPiece>> plane_to_pieces = new Dictionary<Region, HashSet<EntityPiece>>();
            foreach (var one_piece in accaptable)
            {
                List<EntityPiece> subEdges = (new_parent.Sub.GetEdgesOnFace(one_piece));
                // A face with no edge list is skipped; edges with a null entity are skipped below,
                // and the casts assume every other edge entity is a LinearPath.
                if (subEdges == null) continue;

                foreach (var subEdge in subEdges)
                {
                    if (subEdge.Entity == null) continue;

                    // check of the paths are generated boxMax can be null. 
                    if ((subEdge.Entity as LinearPath).BoxMax == null)
                    {
                        (subEdge.Entity as LinearPath).Regen(1e-6);
                    }
                    // to be sure, we check on all 4 points and require that at least two conditions are met.
                    double p1 = Math.Min((subEdge.Entity as LinearPath).Domain.t0, (subEdge.Entity as LinearPath).Domain.t1);
                    double p2 = Math.Max((subEdge.Entity as LinearPath).Domain.t0, (subEdge.Entity as LinearPath).Domain.t1);

                    // Each edge is tested as two halves sampled just inside its domain ends. For a
                    // domain [0,10], v1..v4 are 0.01, 4.5, 5.001 and 9.99, giving the halves
                    // 0.01–4.5 and 5.001–9.99.
                    double v1 = p1 + (p2 - p1) * 0.001;
                    double v2 = p1 + (p2 - p1) * 0.45;

                    double v3 = p1 + (p2 - p1) * 0.5001;
                    double v4 = p1 + (p2 - p1) * 0.999;


                    Point3D pp1 = (subEdge.Entity as LinearPath).PointAt(v1);
                    Point3D pp2 = (subEdge.Entity as LinearPath).PointAt(v2);

                    Point3D pp3 = (subEdge.Entity as LinearPath).PointAt(v3);
                    Point3D pp4 = (subEdge.Entity as LinearPath).PointAt(v4);

                    Region ret1 = IsEdgeOnSurfs(pp1, pp2, surfs);
                    Region ret2 = IsEdgeOnSurfs(pp3, pp4, surfs);
                    int count = 0;
                    if (ret1 != null) count++;
                    if (ret2 != null) count++;
                    // count reaches 2 only when both halves hit a region. The edge is filed under
                    // ret1 alone, even when ret2 is a different region.
                    if (count >= 2)
                    {
                        if (!plane_to_pieces.ContainsKey(ret1))
                        {
                            plane_to_pieces[ret1] = new HashSet<EntityPiece>();

                        }
                        plane_to_pieces[ret1].Add(subEdge);
                    }
                }
            }

            foreach (var one_audience in plane_to_pieces)
            {
                List<LinearPath> arr = new List<LinearPath>();
                foreach (EntityPiece entityPiece in one_audience.Value)
                {
                    LinearPath entityInArray = (entityPiece.Entity as LinearPath);
                    if (entityInArray != null)
                    {
                        arr.Add(entityInArray);
                    }
                }

                {
                    // Paths filed under one region may form separate chains, and each inner list
                    // here is one such group.
                    List<List<LinearPath>> disjointed = MultiLinearPath.SplitIntoDisjointed(arr);


                    if (disjointed.Count > 1)
                    {
                        // OrderByDescending is a stable sort, so when two groups have the same
                        // count the one listed first by SplitIntoDisjointed wins.
                        disjointed = disjointed.OrderByDescending(x => x.Count).ToList();
                        // take the first one. 
                        foreach (var one_in_largest in disjointed[0])
                        {
                            // Pieces are matched to the kept paths by entity reference, not by
                            // geometry.
                            accepted.AddRange(one_audience.Value.Where(i => i.Entity == one_in_largest));
                        }
                    }
                    else
                    {
                        accepted.AddRange(one_audience.Value);

                    }

                    used_planes.Add(one_audience.Key);
                }
            }

            return accepted;
        }

        /// <summary>
        /// Accepts each new edge whose bounding-box centre falls inside one of the thin swept tubes
        /// built around the segments of old_placement; old_parent is not read.
        /// </summary>
        public List<EntityPiece> MapEdge(GeometryNode old_parent, MultiLinearPath old_placement, IGraphGeometryNode new_parent)
        {
            List<EntityPiece> accepted = new List<EntityPiece>();
            List<EntityPiece> new_placement = new_parent.Sub.GetFaceEntityPieces();
            List<Mesh> aux_bc_path = new List<Mesh>();

            // Builds one tube mesh per usable segment; segments with no start tangent yield no
            // tube and so never match.
            var bc_paths = GetAuxPath(old_placement);
            aux_bc_path.AddRange(bc_paths);

            foreach (var one_new_face in new_placement)
            {
                foreach (var one_new_edge in new_parent.Sub.GetEdgesOnFace(one_new_face))
                {
                    // check of the paths are generated boxMax can be null. 
                    if ((one_new_edge.Entity as LinearPath).BoxMax == null)
                    {
                        (one_new_edge.Entity as LinearPath).Regen(1e-6);
                    }
                    // This is the centre of the edge's bounding box, which for a bent path need
                    // not lie on the path itself.
                    Point3D ml = ((one_new_edge.Entity as LinearPath).BoxMax + (one_new_edge.Entity as LinearPath).BoxMin) / 2;

                    for (int id = 0; id < aux_bc_path.Count; id++)
                    {
                        Mesh one_path = aux_bc_path[id];
                        // The cheap box test filters out most tubes before the costlier mesh
                        // containment test.
                        if (Utility.IsPointInside(ml, one_path.BoxMin, one_path.BoxMax))
                        {
                            if (one_path.IsPointInside(ml))
                            {
                                accepted.Add(one_new_edge);
                                // Stopping at the first tube that contains the point keeps an edge
                                // from being added once per tube.
                                break;
                            }
                        }

                    }
                }
            }

            return accepted;
        }

        /// <summary>
        /// Maps faces in one of two ways. With is_projected, new faces are tested against a volume
        /// merged from the old pieces; otherwise face ids are traced through the node's mapping,
        /// and dir is not read.
        /// </summary>
        public List<EntityPiece> MapFaces(
            GeometryNode old_parent,
            List<EntityPiece> old_placement,
            EmbeddedImprintNode new_parent, bool is_projected, Vector3D dir)
        {
            List<int> one_bc_mapping = new_parent.GetMapping();
            HashSet<EntityPiece> mapped_faces = new HashSet<EntityPiece>();
            if (is_projected)
            {
                var new_placement = new_parent.Sub.GetFaceEntityPieces(); ;
                Mesh totalvol = GetAuxVolume(old_placement);
                // Without any old mesh to probe against, no face can match, so an empty list is
                // returned.
                if (totalvol == null) return mapped_faces.ToList();
                foreach (var one_new_face in new_placement)
                {
                    if (one_new_face.Entity is Mesh tmp_mesh)
                    {
                        if (tmp_mesh.Vertices?.Length < 3) continue;
                        if (tmp_mesh.Triangles?.Length < 1) continue;

                        for (int tr = 0; tr < tmp_mesh.Triangles.Length; tr++)
                        {

                            var triangle = tmp_mesh.Triangles[tr];
                            Point3D test_point = (tmp_mesh.Vertices[triangle.V1] + tmp_mesh.Vertices[triangle.V2] + tmp_mesh.Vertices[triangle.V3]) / 3;
                            // This point is pulled toward V1. For vertices (0,0,0), (6,0,0) and
                            // (0,6,0), test_point is (2,2,0) and test_point2 is (1,1,0), which
                            // gives a second chance when the centroid misses.
                            Point3D test_point2 = tmp_mesh.Vertices[triangle.V1] * 4.0 / 6.0 + tmp_mesh.Vertices[triangle.V2] * 1.0 / 6.0 + tmp_mesh.Vertices[triangle.V3] * 1.0 / 6.0;
                            // The || short-circuits, so the second point is probed only when the
                            // centroid fails; one matching triangle is enough to accept the whole
                            // face.
                            if (this.GetMatchingFaces(one_new_face, test_point, tr, totalvol, ref mapped_faces)
                                || this.GetMatchingFaces(one_new_face, test_point2, tr, totalvol, ref mapped_faces))
                            {
                                // found at least one, no need to continue -
                                break;
                            }
                        }

                    }

                }
            }
            else
            {
                // Receives each forward lookup's face ids through the out parameter below.
                IEnumerable<int> tmp = null;
                // currently works only for the revolved bc cases
                foreach (var one_old in old_placement)
                {
                    if (one_old.Node == old_parent)
                    {

                        // Reverse lookup turns the old piece's RefID into the old face ids it came
                        // from.
                        old_parent.Sub.MTtoFace.GetReverse(one_old.RefID, out IEnumerable<int> old_faces);
                        // now we have the faces, use them to find what was mapped to
                        List<int> mylist = new List<int>();
                        // one_bc_mapping is indexed by new id and holds the old id. For mapping
                        // [4,7,4] and old_faces {4}, mylist becomes {0,2}.
                        for (int newi = 0; newi < one_bc_mapping.Count; newi++)
                        {
                            // find all the new faces that came from the same old faces
                            if (old_faces.Contains(one_bc_mapping[newi]))
                            {
                                mylist.Add(newi);
                            }
                        }

                        HashSet<int> mapback = new HashSet<int>();
                        foreach (var one in mylist)
                        {
                            // Forward lookup turns each new id into face ids; ids with no entry
                            // add nothing.
                            if (new_parent.Sub.MTtoFace.GetForward(one, out tmp))
                            {
                                foreach (var tt in tmp)
                                {
                                    mapback.Add(tt);
                                }
                            }
                        }
                        // The HashSet drops faces that several old pieces lead to.
                        mapped_faces.AddRange(new_parent.Sub.GetFaceEntityPieces(mapback.ToList()));


                    }
                }
            }
            return mapped_faces.ToList();
        }

        /// <summary>
        /// Probes test_point along triangle tr's normal against placement_mesh. It adds one_new to
        /// mapped_subents and returns true when a nearby triangle faces the same way.
        /// </summary>
        private bool GetMatchingFaces(EntityPiece one_new, Point3D test_point, int tr, Mesh placement_mesh, ref HashSet<EntityPiece> mapped_subents)
        {
            Mesh args_mesh = one_new.Entity as Mesh;
            if (args_mesh == null) return false;



            {
                if (args_mesh?.Normals == null || args_mesh.Normals?.Length == 0)
                {
                    // Missing normals are rebuilt with Regen before they are indexed.
                    args_mesh.Regen(0);
                }
            }


            Vector3D normal;
            {
                // Normals is indexed by the triangle index, so it is read as one normal per
                // triangle; an index outside that range gives false.
                if (tr >= args_mesh.Normals.Length || tr < 0) return false;
                normal = args_mesh.Normals[tr].Clone() as Vector3D;
                normal.Normalize();
            }
            // The segment is 0.002 long and centred on the test point, so only triangles lying
            // almost on the face can be hit.
            Segment3D segment = new Segment3D(test_point - normal * 0.0010, test_point + normal * 0.0010);
            {
                if (placement_mesh.Normals == null || placement_mesh.Normals.Length == 0)
                {

                    placement_mesh.Regen(0);
                }
            }

            IList<HitTriangle> hitTriangles = placement_mesh.FindClosestTriangle(null, segment);
            if (hitTriangles != null && hitTriangles.Any())
            {

                foreach (var one_hit in hitTriangles)
                {
                    int hitime = one_hit.TriangleIndex;
                    if (hitime >= 0 && hitime < placement_mesh?.Normals?.Length)
                    {
                        Vector3D vectoooooor3D = placement_mesh.Normals[hitime].Clone() as Vector3D;
                        vectoooooor3D.Normalize();

                        // A dot product above 0.999 means the normals are within about 2.56° of
                        // each other; triangles facing the opposite way are rejected.
                        if (Vector3D.Dot(vectoooooor3D, normal) > 0.999)
                        {
                            mapped_subents.Add(one_new);
                            return true;

                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Sweeps a 0.010 by 0.010 rectangle along each line segment to make one thin tube mesh per
        /// segment, for point-containment tests.
        /// </summary>
        public List<Mesh> GetAuxPath(MultiLinearPath bc_path)
        {
            List<Mesh> aux_bc_path = new List<Mesh>();


            foreach (var one in bc_path.Line_segments)
            {
                Region rec = Region.CreateRectangle(Plane.XY, 0.010, 0.010, true);
                Transformation transformation = new Identity();
                {
                    Vector3D start_tangent = one.StartTangent;
                    // A null or zero start tangent cannot define the section's plane, so that
                    // segment gets no tube.
                    if (start_tangent is null || start_tangent.IsZero) continue;
                    // sweep for aux path
                    Plane targetPlane = new Plane(start_tangent);
                    targetPlane.Origin = one.StartPoint;
                    // Moves the rectangle from the XY plane onto the plane normal to the start
                    // tangent, centred on the start point, so the sweep begins square to the
                    // segment.
                    transformation.ChangeBasis(targetPlane, Plane.XY);
                    rec.TransformBy(transformation);
                    rec.Regen(0);
                }
                // The rotation-minimizing sweep keeps the section from twisting along the segment.
                Mesh mesh_sweep_x1 = rec.SweepAsMesh(one, 0.010, sweepMethodType.RotationMinimizing, Mesh.natureType.MulticolorSmooth);
                mesh_sweep_x1.Regen(1e-6);
                aux_bc_path.Add(mesh_sweep_x1);
            }

            return aux_bc_path;
        }

        /// <summary>
        /// Merges every non-null entity in placement into one mesh, starting from a Clone of the
        /// first so later merges go into that result. It returns null when none is found.
        /// </summary>
        public Mesh GetAuxVolume(List<EntityPiece> placement)
        {
            Mesh totalvol = null;
            // An exception while cloning or merging is swallowed, and whatever was merged before
            // it is still regenerated and returned.
            try
            {
                foreach (var main_placement in placement)
                {
                    if (main_placement.Entity != null)
                    {
                        if (totalvol is null)
                        {
                            totalvol = main_placement.Entity.Clone() as Mesh;
                        }
                        else
                        {
                            totalvol.MergeWith((main_placement.Entity as Mesh), true, true);
                        }
                    }
                }
            }
            catch { }
            if (totalvol is object)
            {
                totalvol.Regen(0);
            }
            return totalvol;
        }


    }
}
