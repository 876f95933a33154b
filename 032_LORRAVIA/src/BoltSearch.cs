/*
 * Places bolt points on faces found by a spatial search, then splits the result by owning entity.
 * BoltSpatialSearch runs the inherited DoSpatialSearch with the wizard's parameters and passes the
 * found faces to AddBoltsToFaces. That method takes one of two routes. In most modes it projects
 * each wizard preview point along the wizard's search direction onto the first face it lands on.
 * In UV parametrization mode it projects the path's start and end and has a PatternApplication lay
 * points along that path. ConstructBoltPatterns then regroups the resulting points and faces per
 * entity and renumbers both.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace LORRAVIA
{
    public class BoltSearch : SpatialSearch
    {
        /// <summary>
        /// Search output plus bolt locations. In point_to_entity_piece each key is an index into
        /// locations and each value an index into the inherited faces list, so {3: 1} means
        /// locations[3] lies on faces[1].
        /// </summary>
        public class BoltPattern : SpatialSearchOutput
        {
            public List<devDept.Geometry.Point3D> locations { get; set; }
            public Dictionary<int,int> point_to_entity_piece { get; set; }

            public BoltPattern(HashSet<GeometryNode> parent_nodes,
                        List<EntityPiece> faces,
                        GeometryNode imprint_operand,
                        List<GeometryNode> imprint_nodes,
                        List<Point3D> locations,
                        Dictionary<int, int> point_to_entity_piece) : base(parent_nodes, faces, imprint_operand, imprint_nodes)
            {
                this.locations = locations;
                this.point_to_entity_piece = point_to_entity_piece;
            }
        }

        /// <summary>
        /// Returns null when the spatial search finds nothing. Otherwise the faces, parent nodes
        /// and imprint data from the search go unchanged into the BoltPattern.
        /// is_point_inside_contour_eps is the tolerance for counting a projected point on a face
        /// boundary as a hit.
        /// </summary>
        public BoltPattern BoltSpatialSearch(GeometryNode primitive_action, CAD3DProject proj, AddBoltPatternUCVM wizard_win, double is_point_inside_contour_eps = 1e-1)
        {
            SpatialSearchOutput search_results = DoSpatialSearch(primitive_action, proj, wizard_win.params_, wizard_win.picked_geometry_node.UID, wizard_win.duration_);
            if (search_results == null)
            {
                return null;
            }

            return AddBoltsToFaces(wizard_win, search_results.faces, wizard_win.params_, is_point_inside_contour_eps, search_results.parent_nodes, search_results.imprint_operand, search_results.imprint_nodes);
        }

        private BoltPattern AddBoltsToFaces(AddBoltPatternUCVM wizard_win, List<EntityPiece> selected_faces, BCApplicationWizardParameters wizard_params, double is_point_inside_contour_eps, HashSet<GeometryNode> selected_nodes, GeometryNode imprinted_operand, List<GeometryNode> imprinted_nodes)
        {
            // geom_objs is indexed in step with selected_faces: Item1 is the face plane used for
            // the ray intersection, and Item3 is the region used for the inside/on-contour test.
            var geom_objs = RetrieveGeometryFromFaces(selected_faces);
            var construct_points = new List<Point3D>(wizard_win.bolt_preview_points);
            // Filled only for points that land on a face, so its keys can be a sparse subset of
            // the point indices.
            var point_to_entity_piece = new Dictionary<int, int>();

            // Any mode except UVParametrization projects each preview point separately. The first face
            // it hits wins, and a point that hits nothing keeps its position and gets no map
            // entry.
            if (wizard_win.params_.bc_spacing_mode != BCGeometrySpacingMode.UVParametrization)
            {
                for (int i = 0; i < construct_points.Count; i++)
                {
                    Point3D pt = construct_points[i];
                    for (int j = 0; j < selected_faces.Count; j++)
                    {
                        var plane = geom_objs[j].Item1;
                        Vector3D dir =wizard_params.conter_serach_direction;

                        Point3D p_guess;
                        // The line through pt and pt+dir is intersected with the face plane. A
                        // false result, such as a line parallel to the plane, just moves on to the
                        // next face.
                        if (Utility.LinePlaneIntersection(pt, pt + dir, plane.Equation, out p_guess))
                        {
                            Vector3D ray = new Vector3D(pt, p_guess);

                            // Rejects hits behind the point. With dir (0,0,-1) and pt at z=10, a
                            // plane at z=0 gives ray (0,0,-10) and a dot product of 10, so it is
                            // accepted; a plane at z=20 gives -10 and is rejected. The -1e-10
                            // slack lets a point already lying on the plane, where the ray is near
                            // zero, still count.
                            if (!(Vector3D.Dot(dir, ray) < -1e-10))
                            {
                                // Passing the face's region test is not enough in this branch. The
                                // triangle loop below must also find a containing triangle, and a
                                // face whose Entity is not a Mesh never gets a mapping here.
                                if (geom_objs[j].Item3.IsPointInside(p_guess) || geom_objs[j].Item3.IsPointOnContour(p_guess, is_point_inside_contour_eps))
                                {
                                    Mesh m = selected_faces[j].Entity as Mesh;
                                    if (m != null)
                                    {
                                        var vertices = m.Vertices;
                                        var triangles = m.Triangles;
                                        bool is_inside = false;
                                        if (triangles != null)
                                        {
                                            for (int f_i = 0; f_i < triangles.Length; f_i++)
                                            {
                                                var t = triangles[f_i];

                                                // Each triangle becomes a closed three-point region
                                                // so that its own plane can be intersected. The
                                                // point snaps to that triangle's intersection, which
                                                // can differ from p_guess when the triangle is not
                                                // coplanar with the face plane.
                                                var reg = new Region(new LinearPath(new Point3D[] { vertices[t.V1], vertices[t.V2], vertices[t.V3], vertices[t.V1] }));
                                                Point3D location;
                                                if (!Utility.LinePlaneIntersection(pt, pt + dir, reg.Plane.Equation, out location))
                                                {
                                                    continue;
                                                }
                                                if (reg.IsPointInside(location) || reg.IsPointOnContour(p_guess, is_point_inside_contour_eps))
                                                {
                                                    pt.X = location.X;
                                                    pt.Y = location.Y;
                                                    pt.Z = location.Z;
                                                    is_inside = true;
                                                    break;
                                                }
                                            }
                                        }
                                        // The first face whose mesh contains a hit wins, and later
                                        // faces are not tried for this point. If no triangle
                                        // matches, the search goes on to the next face.
                                        if (is_inside)
                                        {
                                            point_to_entity_piece[i] = j;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

            }else if(wizard_win.params_.bc_spacing_mode == BCGeometrySpacingMode.UVParametrization)
            {

                // Counts how many path ends landed on a face. Each loop breaks at its first hit,
                // so the count reaches 2 only when both start and end landed.
                int in_smes_count = 0;
                var start = wizard_win.parametrization_start;
                for (int j = 0; j < selected_faces.Count; j++)
                {
                    var plane = geom_objs[j].Item1;
                    Vector3D dir = wizard_params.conter_serach_direction;

                    Point3D p_guess;
                    if (Utility.LinePlaneIntersection(start, start + dir, plane.Equation, out p_guess))
                    {
                        Vector3D ray = new Vector3D(start, p_guess);

                        if (!(Vector3D.Dot(dir, ray) < -1e-10))
                        {
                            if (geom_objs[j].Item3.IsPointInside(p_guess) || geom_objs[j].Item3.IsPointOnContour(p_guess, is_point_inside_contour_eps))
                            {
                                start.X = p_guess.X;
                                start.Y = p_guess.Y;
                                start.Z = p_guess.Z;
                                // The snapped start is written back to the wizard as a new
                                // Point3D, so later reads of parametrization_start see the
                                // projected position.
                                wizard_win.parametrization_start = new Point3D(start.X,start.Y,start.Z);
                                ++in_smes_count;
                                break;
                            }
                        }
                    }
                }
                var end = wizard_win.parametrization_end;
                for (int j = 0; j < selected_faces.Count; j++)
                {
                    var plane = geom_objs[j].Item1;
                    Vector3D dir = wizard_params.conter_serach_direction;

                    Point3D p_guess;
                    if (Utility.LinePlaneIntersection(end, end + dir, plane.Equation, out p_guess))
                    {
                        Vector3D ray = new Vector3D(end, p_guess);

                        if (!(Vector3D.Dot(dir, ray) < -1e-10))
                        {
                            if (geom_objs[j].Item3.IsPointInside(p_guess) || geom_objs[j].Item3.IsPointOnContour(p_guess, is_point_inside_contour_eps))
                            {
                                end.X = p_guess.X;
                                end.Y = p_guess.Y;
                                end.Z = p_guess.Z;
                                wizard_win.parametrization_end = new Point3D(end.X, end.Y, end.Z);
                                ++in_smes_count;
                                break;
                            }
                        }
                    }
                }
                // If either end is missing, a message box is shown and null is returned before any
                // pattern is built.
                if (in_smes_count != 2)
                {
                    MessageBox.Show("Did not find path points");
                    return null;
                }

                var points = new List<Point3D>(){wizard_win.parametrization_start, wizard_win.parametrization_end};

                // These bolt settings are fixed here rather than read from the wizard. After
                // conversion, the spacings are replaced with the wizard's bolt_application_prop
                // values and the type is forced to PATH.
                var bolt_app = new BoltApplicationProperties();
                bolt_app.Orientation = LineElementProperty.OrientationType.VECTOR;
                bolt_app.vector = new Vector3D(0.0,0.0,1.0);
                bolt_app.Length = 50.0;
                bolt_app.AutoRemoveInExcavated = false;
                bolt_app.UseSecondary = false;
                bolt_app.IsPattern = true;
                bolt_app.HorizontalOffset = 0.0;
                bolt_app.VerticalOffset = 0.0;
                bolt_app.VerticalSpacing = 1.0;
                bolt_app.HorizontalSpacing = 1.0;

                bolt_app.HorizontalRows = int.MaxValue;
                bolt_app.VerticalRows = int.MaxValue;
                bolt_app.FlipOrientation = true;

                // PrimaryPath and linear_path are separate LinearPath objects built from the same
                // two points; ConfigurePrimary receives linear_path.
                bolt_app.PrimaryPath = new LinearPath(points);

                LinearPath linear_path = new LinearPath(points);

                var pattern_app = new PatternApplication(selected_faces);

                string error_msg;
                // A configuration error is only shown and pattern creation still runs. A null or
                // empty pattern then falls through to the fallback below.
                pattern_app.ConfigurePrimary(linear_path, out error_msg);
                if (!string.IsNullOrEmpty(error_msg))
                {
                    MessageBox.Show(error_msg);
                }
                var spec = bolt_app.ConvertToPatternSpecification();
                spec.HorizontalSpacing = wizard_win.bolt_application_prop.HorizontalSpacing;
                spec.VerticalSpacing = wizard_win.bolt_application_prop.VerticalSpacing;
                spec.Type = PatternSpecification.PatternType.PATH;
                pattern_app.CreatePattern(spec);



                // On success, the pattern's vertices replace the preview points and its
                // PointIndexToPieceIndex becomes the point-to-face map, and the result is returned
                // at once.
                if (pattern_app.Pattern != null && pattern_app.Pattern.Vertices.Count() != 0)
                {
                    construct_points = pattern_app.Pattern.Vertices.ToList();
                    point_to_entity_piece = pattern_app.PointIndexToPieceIndex;

                    return new BoltPattern(selected_nodes, selected_faces, imprinted_operand, imprinted_nodes, construct_points, point_to_entity_piece);
                }
                else
                {
                    // The fallback projects the wizard preview points as the non-UV branch does,
                    // but it accepts the face region test alone, without the mesh triangle check,
                    // so faces that are not meshes can be mapped here.
                    MessageBox.Show("Parametrization failed. Will do equal spaced.");
                    for (int i = 0; i < construct_points.Count; i++)
                    {
                        Point3D pt = construct_points[i];
                        for (int j = 0; j < selected_faces.Count; j++)
                        {
                            var plane = geom_objs[j].Item1;

                            Point3D p_guess;
                            Vector3D dir = wizard_params.conter_serach_direction;
                            if (Utility.LinePlaneIntersection(pt, pt + dir, plane.Equation, out p_guess))
                            {
                                Vector3D ray = new Vector3D(pt, p_guess);

                                if (!(Vector3D.Dot(dir, ray) < -1e-10))
                                {
                                    if (geom_objs[j].Item3.IsPointInside(p_guess) || geom_objs[j].Item3.IsPointOnContour(p_guess, is_point_inside_contour_eps))
                                    {
                                        pt.X = p_guess.X;
                                        pt.Y = p_guess.Y;
                                        pt.Z = p_guess.Z;
                                        point_to_entity_piece[i] = j;
                                        break;
                                    }
                                }
                            }
                        }
                    }

                }
            }

            // On the non-UV and fallback routes, points that hit nothing stay in locations but
            // have no entry in point_to_entity_piece.
            return new BoltPattern(selected_nodes, selected_faces, imprinted_operand, imprinted_nodes, construct_points, point_to_entity_piece);
        }
        public static List<BoltPattern> ConstructBoltPatterns(BoltPattern in_pattern)
        {
            if (in_pattern == null)
            {
                MessageBox.Show("No underlying geometry was found.");
                return null;
            }
            // Groups the faces by entity; the third element of each group lists indices into
            // in_pattern.faces.
            var ent_id_level_faces = Geometer.getEntityFromEntityPieces(in_pattern.faces);
            List<BoltPattern> ents = new List<BoltPattern>();

            // A single entity with at least one location returns the input unchanged, map
            // included. No entities, or one entity with no locations, yields an empty list rather
            // than null.
            if (ent_id_level_faces.Count == 1 && in_pattern.locations.Count>0)
            {
                ents.Add(in_pattern);
            }
            else if (ent_id_level_faces.Count > 1)
            {
                //first section is to figure out where each linear pattern point goes.
                Dictionary<int, List<int>> linear_pattern_point_ids = new Dictionary<int, List<int>>();
                // Inverts the point-to-face map into face-to-points. For example, {0:2, 1:0, 2:2}
                // becomes {2:[0,2], 0:[1]}, with the order inside each list following enumeration
                // of the source map.
                foreach(var (piece, lpi) in in_pattern.point_to_entity_piece.Select(kvp => (kvp.Value, kvp.Key)))
                {
                    if(linear_pattern_point_ids.ContainsKey(piece))
                    {
                        linear_pattern_point_ids[piece].Add(lpi);
                    }
                    else
                    {
                        linear_pattern_point_ids[piece] = new List<int>() { lpi };
                    }
                }

                //loop through the entities and construct a pattern for each one.
                foreach (var (_, _, pieces) in ent_id_level_faces)
                {
                    // Each entity gets fresh local indices. With pieces [0,2] and the map above,
                    // faces become [faces[0], faces[2]], location 1 becomes local point 0 on local
                    // face 0, and locations 0 and 2 become local points 1 and 2 on local face 1.
                    List<EntityPiece> construct_faces = new List<EntityPiece>();
                    List<Point3D> construct_points = new List<Point3D>();
                    Dictionary<int, int> point_to_entity_piece = new Dictionary<int, int>();
                    foreach (int i in pieces)
                    {
                        construct_faces.Add(in_pattern.faces[i]);

                        if(linear_pattern_point_ids.ContainsKey(i))
                        {
                            //found all the points here.
                            foreach(var lpi in linear_pattern_point_ids[i].Where(lpi => lpi>=0 && lpi<in_pattern.locations.Count))
                            {
                                construct_points.Add(in_pattern.locations[lpi]);
                                point_to_entity_piece[construct_points.Count - 1] = construct_faces.Count - 1;
                            }
                        }
                    }
                    // Entities that received no points are left out, so the output can hold fewer
                    // patterns than there are entities.
                    if(construct_points.Count>=1)
                    {
                        BoltPattern pattern = new BoltPattern(in_pattern.parent_nodes, construct_faces, in_pattern.imprint_operand, in_pattern.imprint_nodes, construct_points, point_to_entity_piece) ;
                        ents.Add(pattern);
                    }
                }
            }
            return ents;
        }
    }
}
