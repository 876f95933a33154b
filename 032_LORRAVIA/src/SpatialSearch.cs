/*
 * Finds the faces of external volumes that a projected boundary-condition primitive covers along a
 * search direction. DoSpatialSearch regenerates the primitive and gathers the external volume
 * leaves, keeping only the picked volume in volume projection. It hands them to an imprint search,
 * which fills the selected nodes, faces and imprinted nodes. It then reads each face's plane,
 * edges and region and drops faces that another selected face lies ahead of along the direction.
 * Faces lying along the direction inside the bounding box of the kept faces are added back. When
 * no face survives, the primitive is removed from the geometry graph and null is returned.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
    public class SpatialSearch : ISpatialSearch
    {
        /// <summary>
        /// Returns null without changing the project when the action is not a PrimitiveGeomNode.
        /// </summary>
        public SpatialSearchOutput DoSpatialSearch(GeometryNode primitive_action, CAD3DProject proj, 
            BCApplicationWizardParameters wizard_params, string picked_geometry_node_uid,
            BoundaryApplicationDuration duration)
        {
            if (primitive_action is PrimitiveGeomNode projection_primitive)
            {
                // Regenerated first so the primitive's entity is current before the searches read
                // its box and geometry.
                projection_primitive.CleanEntity.Regen(0);
            }
            else return null;

            // Get external boundaries
            var externals = FindExternals(proj, wizard_params.bc_application_mode, picked_geometry_node_uid);

            var selected_nodes = new HashSet<GeometryNode>();
            var selected_faces = new List<EntityPiece>();
            var imprinted_nodes = new List<GeometryNode>();
            FindEntitiesInProjection(externals, projection_primitive, proj.GeomGraph, wizard_params, picked_geometry_node_uid, duration,
                ref selected_nodes, ref selected_faces, ref imprinted_nodes);

            // Filter faces
            var face_geometry = RetrieveGeometryFromFaces(selected_faces);
            // face_geometry is index-aligned with selected_faces, and FilterSelectedFaces relies
            // on that when it pairs face j with its plane and region.
            var filter_faces = FilterSelectedFaces(selected_faces, face_geometry, wizard_params.search_direction, wizard_params.spill);

            // Retrieve missed faces
            RetrieveMissedFaces(selected_faces, wizard_params.search_direction, ref filter_faces);

            // Update selected faces
            selected_faces = filter_faces.ToList();

            // With no faces left, the active operation is reset to empty and the primitive's
            // subtree is removed from the graph before returning null.
            if (selected_faces.Count < 1)
            {
                proj.ActiveOperation = "";
                proj.GeomGraph.removeSubTreeFromGraph(projection_primitive);
                return null;
            }
            else return new SpatialSearchOutput(selected_nodes, selected_faces, projection_primitive, imprinted_nodes);
        }

        protected HashSet<GeometryNode> FindExternals(CAD3DProject proj, BCGeometryProjectionMode projection_mode, string picked_geometry_node_uid)
        {
            // Starts from all external volume leaves; outside volume projection every one of them
            // is kept.
            var external_nodes = new HashSet<GeometryNode>(proj.GeomGraph.getExternalVolumeLeaves());
            if (projection_mode == BCGeometryProjectionMode.VollumeProjection)
            {
                var found = (from object i in external_nodes
                             where (i as GeometryNode)?.UID == picked_geometry_node_uid
                             select i as GeometryNode).ToList();
                // When the picked UID matches no leaf, the full set stays; when several match,
                // only the first found is kept.
                if (found.Count > 0)
                {
                    external_nodes.Clear();
                    external_nodes.Add(found.First());
                }
            }
            return external_nodes;
        }

        protected void FindEntitiesInProjection(HashSet<GeometryNode> externals, PrimitiveGeomNode projection_primitive,
            CAD3DGraph geom_graph, BCApplicationWizardParameters bcParams, string pickedGeometryID, BoundaryApplicationDuration duration,
            ref HashSet<GeometryNode> selected_nodes, ref List<EntityPiece> selected_faces, ref List<GeometryNode> imprinted_nodes)
        {
            try
            {
                // The overlap checker is always used, and terrain projection also adds the
                // excavation-material checker.
                var impringting_checker = new List<IImprintable>() { new ExternalImprinterOverlappingChecker() };
                if (bcParams.bc_application_mode == BCGeometryProjectionMode.TerrainProjection)
                {
                    impringting_checker.Add(new ExternalExcavationMaterialAppliedChecker());
                }
                var imprint_search = new ImprintSpatialSearch(impringting_checker);
                imprint_search.FindEntitiesInProjection(externals, projection_primitive, geom_graph, duration.InstallationStage, bcParams, pickedGeometryID,
                    ref selected_nodes, ref selected_faces, ref imprinted_nodes);
            }
            catch (Exception)
            {
                // An exception discards only the faces; nodes already added to selected_nodes and
                // imprinted_nodes stay.
                selected_faces.Clear();
            }
        }

        /// <summary>
        /// Overload that imprints directly. Each external whose role is not construction and whose
        /// box overlaps the primitive's box gets the primitive imprinted, and the faces of the
        /// imprinted result are collected.
        /// </summary>
        protected void FindEntitiesInProjection(HashSet<GeometryNode> externals, PrimitiveGeomNode projection_primitive,
            CAD3DGraph geom_graph, BCGeometryProjectionMode projection_mode, BoundaryApplicationDuration duration, 
            ref HashSet<GeometryNode> selected_nodes, ref List<EntityPiece> selected_faces, ref List<GeometryNode> imprinted_nodes)
        {
            List<int> imprint_indices = null;
            foreach (var external_node in externals)
            {
                var node = external_node;
                if (external_node is SurfaceImprintGeometryNode surface_imprint_geometry_node)
                {
                    // A surface imprint node is imprinted through its first parent, while the role
                    // and box tests below still use the surface node itself.
                    node = external_node.Parents[0] as GeometryNode;
                }
                external_node.CleanEntity.Regen(0);
                if (external_node.Role != CAD3DGraph.CONSTRUCTION_ROLE &&
                    Utility.DoOverlap(external_node.CleanEntity.BoxMin, external_node.CleanEntity.BoxMax,
                    projection_primitive.CleanEntity.BoxMin, projection_primitive.CleanEntity.BoxMax))
                {
                    var imprint_info = AuxiliaryImprinter.DoImprint(geom_graph, projection_primitive, node, out imprint_indices);
                    if (imprint_info.Item1 != null)
                    {
                        imprinted_nodes.Add(node);
                        var imprinted_external_node = imprint_info.Item1;
                        // selected_nodes is a set, so the primitive appears only once even though
                        // it is added for every imprinted external.
                        selected_nodes.Add(external_node);
                        selected_nodes.Add(imprinted_external_node);
                        selected_nodes.Add(projection_primitive);
                        // In terrain projection, an external whose applied property at the
                        // installation stage is ExcavationMaterial contributes its nodes but no
                        // faces.
                        if (projection_mode != BCGeometryProjectionMode.TerrainProjection ||
                            !(external_node.AppliedProperties[duration.InstallationStage] is ExcavationMaterial)
                           )
                        {
                            var external_face_pieces = imprinted_external_node.Sub.GetFaceEntityPieces(null);
                            var fromFacetoComponentMap = imprinted_external_node.Sub.FaceToComponentMap;
                            for (int fi = 0; fi < fromFacetoComponentMap.Count; fi++)
                            {
                                // Only faces mapped to component 0 are taken, and pieces without
                                // an entity are skipped.
                                if (fromFacetoComponentMap[fi] == 0)
                                {
                                    var entityPiece = external_face_pieces[fi];
                                    if (entityPiece.Entity != null)
                                    {
                                        selected_faces.Add(entityPiece);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds one (plane, edges, region) tuple per face, in the same order as the input list.
        /// </summary>
        protected List<Tuple<Plane, List<ICurve>, Region>> RetrieveGeometryFromFaces(List<EntityPiece> faces)
        {
            var geometry = new List<Tuple<Plane, List<ICurve>, Region>>();
            for (int i = 0; i < faces.Count; i++)
            {
                Plane plane;
                List<ICurve> edges;
                Region face;
                Geometer.getFaceGeometry(faces[i], out plane, out edges, out face);
                geometry.Add(new Tuple<Plane, List<ICurve>, Region>(plane, edges, face));
            }
            return geometry;
        }

        /// <summary>
        /// Keeps a face only if no other selected face lies ahead of it along the direction. For
        /// each triangle of face i, a line is cast from its centroid along the direction and
        /// intersected with face j's plane, and a positive dot product means the hit lies ahead.
        /// For example, with direction (0,0,-1), a centroid at z 5 and face j at z 0, the hit is at
        /// z 0, pc is (0,0,-5) and the dot product is 5. Face i is then dropped if that hit falls
        /// in j's region. The cost grows with the square of the face count times the triangles per
        /// face.
        /// </summary>
        protected HashSet<EntityPiece> FilterSelectedFaces(List<EntityPiece> selected_faces, List<Tuple<Plane, List<ICurve>, Region>> selected_face_geometry, 
            Vector3D projection_direction, bool spill)
        {
            var fitered_faces = new HashSet<EntityPiece>();
            for (int i = 0; i < selected_faces.Count; i++)
            {
                Boolean found = false;
                for (int j = 0; j < selected_faces.Count; j++)
                {
                    if (i != j)
                    {
                        var si = selected_faces[i].GetUnfilteredFace();
                        var plane = selected_face_geometry[j].Item1;
                        foreach (var triangle in si.Item1)
                        {
                            Point3D centroid = (si.Item2[triangle.V1] + si.Item2[triangle.V2] + si.Item2[triangle.V3]) / 3;
                            Point3D p;
                            if (Utility.LinePlaneIntersection(centroid, (centroid + projection_direction), plane.Equation, out p))
                            {
                                Vector3D pc = new Vector3D(centroid, p);
                                double dot_product = Vector3D.Dot(projection_direction, pc);
                                // Without spill, a hit on face j's edges also counts, so more
                                // faces are dropped; with spill, only hits inside the region
                                // count.
                                if (!spill)
                                {
                                    if (dot_product > 0 && (selected_face_geometry[j].Item3.IsPointInside(p) || BCApplicationWizard.is_on_side(selected_face_geometry[j].Item2, p)))
                                    {
                                        found = true;
                                        break;
                                    }
                                }
                                else
                                {
                                    if (dot_product > 0 && selected_face_geometry[j].Item3.IsPointInside(p))
                                    {
                                        found = true;
                                        break;
                                    }
                                }
                            }
                        }
                        if (found) break;
                    }
                }
                if (!found)
                {
                    fitered_faces.Add(selected_faces[i]);
                }
            }
            return fitered_faces;
        }

        /// <summary>
        /// Collects three vertices per triangle and repeats shared ones; the list only feeds a
        /// bounding box, so the repeats do not change the result.
        /// </summary>
        protected List<Point3D> RetrievePointsInFaces(HashSet<EntityPiece> faces)
        {
            var points = new List<Point3D>();

            foreach (EntityPiece face in faces)
            {
                var face_triangles = face.GetUnfilteredFace();
                foreach (var indextriangle in face_triangles.Item1)
                {
                    points.Add(face_triangles.Item2[indextriangle.V1]);
                    points.Add(face_triangles.Item2[indextriangle.V2]);
                    points.Add(face_triangles.Item2[indextriangle.V3]);
                }
            }
            return points;
        }

        /// <summary>
        /// Adds back faces for which every triangle has a normal orthogonal to the direction within
        /// the given tolerance and a centroid inside the bounding box of the kept faces. Adding a
        /// face that is already in the set leaves the set unchanged.
        /// </summary>
        protected void RetrieveMissedFaces(List<EntityPiece> selected_faces, Vector3D projection_direction, ref HashSet<EntityPiece> filtered_selected_faces)
        {
            var selected_points = RetrievePointsInFaces(filtered_selected_faces);
            Point3D min_bb, max_bb;
            // The box is computed once from the filtered faces, so faces added below do not widen
            // it.
            Utility.BoundingBox(selected_points, out min_bb, out max_bb);

            for (int i = 0; i < selected_faces.Count; i++)
            {
                var face = selected_faces[i].GetUnfilteredFace();
                var isFaceValid = true;
                // The loop stops at the first triangle that fails either test, leaving isFaceValid
                // false.
                for (int j = 0; j < face.Item1.Count && isFaceValid; j++)
                {
                    var triangle = face.Item1[j];
                    Point3D v1 = face.Item2[triangle.V1];
                    Point3D v2 = face.Item2[triangle.V2];
                    Point3D v3 = face.Item2[triangle.V3];
                    // The normal's sign depends on vertex order, but the orthogonality test does
                    // not.
                    Vector3D normal = Vector3D.Cross(v2 - v1, v3 - v1);
                    normal.Normalize();
                    isFaceValid = Vector3D.AreOrthogonal(projection_direction, normal, 0.1308996938995747);
                    if (isFaceValid)
                    {
                        Point3D centroid = (face.Item2[triangle.V1] + face.Item2[triangle.V2] + face.Item2[triangle.V3]) / 3;
                        isFaceValid &= Utility.IsPointInside(centroid, min_bb, max_bb);
                    }
                }
                if (isFaceValid) filtered_selected_faces.Add(selected_faces[i]);
            }
        }
    }
}
