/*
 * Finds where a bolt pattern lands on the model. The primitive operand is imprinted onto each
 * external volume leaf whose bounding box overlaps it. Faces from the operand's component are
 * collected, and faces shadowed by another collected face along the wizard's search direction are
 * dropped. The wizard's preview points, or a path between its start and end points in UV mode, are
 * then projected along the counter search direction onto the remaining faces. Results go out
 * through the out parameters and through fields of wizard_win and AppProps.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Eyeshot3DView;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace LORRAVIA
{
    public static class SearchHelper
    {
        /// <summary>
        /// All outputs are created first, so the early null return leaves them empty with a null
        /// imprinted_operand. Later returns keep whatever has been built by then. selectedFaces
        /// ends as the filtered face list, pattern_points as the preview points or the generated
        /// pattern vertices, and sub_indx maps a point index to an index into selectedFaces.
        /// </summary>
        public static void SpatialBoltSearch(LORRAVIAViewportLayout vl_, GeometryNode primitive_action, CAD3DProject proj, AddBoltPatternUCVM wizard_win, in BoltApplicationProperties AppProps, out HashSet<GeometryNode> selectedNodes, out List<EntityPiece> selectedFaces
                                                                                    , out GeometryNode imprinted_operand, out List<GeometryNode> imprinted_nodes, out List<Point3D> pattern_points, out Dictionary<int, int> sub_indx
                                     )
        {
            selectedNodes = new HashSet<GeometryNode>();
            selectedFaces = new List<EntityPiece>();
            imprinted_operand = null;
            imprinted_nodes = new List<GeometryNode>();
            pattern_points = new List<Point3D>();
            var proj_ = proj;
            sub_indx = new Dictionary<int, int>();
            

            GeometryNode primitive_operand_ = primitive_action;
            // With no primitive there is nothing to imprint, so every output stays empty.
            if (primitive_operand_ == null) return;

            PrimitiveGeomNode primitive_operand = primitive_operand_ as PrimitiveGeomNode;

            

            var wiz_params = wizard_win.params_;
            var spill = wiz_params.spill;

            


            var ext_leaves = new HashSet<GeometryNode>(proj_.GeomGraph.getExternalVolumeLeaves());
            // In volume projection only the leaf whose UID matches the picked node is searched. If
            // none matches, every external leaf stays in the set.
            if (wiz_params.bc_application_mode == BCGeometryProjectionMode.VollumeProjection)
            {
                var ext_leaf_list = ext_leaves.Where(i => i.UID == wizard_win.picked_geometry_node.UID).ToList();
                if (ext_leaf_list.Count > 0)
                {
                    ext_leaves.Clear();
                    ext_leaves.Add(ext_leaf_list.First());
                }
            }
            // Regen runs before the boxes are read for the overlap test. Further down, a null
            // BoxMax is the cue this method uses to call Regen.
            primitive_operand.CleanEntity.Regen(0);
            imprinted_operand = primitive_operand;
            var to_process = new HashSet<IViewIndependentEntityWrapper>();
            var overlap = new List<GeometryNode>();
            

            foreach (var entity in ext_leaves)
            {
                // An imprint surface node is replaced by its first parent, so the imprint works on
                // the owning node while selectedNodes still records the leaf itself.
                GeometryNode sub_class = entity;
                if (entity is SurfaceImprintGeometryNode)
                    sub_class = entity.Parents[0] as GeometryNode;

                entity.CleanEntity.Regen(0);

                // Construction geometry is skipped, as are leaves whose material in the first
                // stage is the excavated material and leaves whose box does not overlap the
                // operand's box.
                if (entity.Role == CAD3DGraph.CONSTRUCTION_ROLE) continue;
                if (entity.AppliedProperties[proj_.Stages.First()] == proj_.ExcavatedMaterialOb()) continue;

                if (!Utility.DoOverlap(entity.CleanEntity.BoxMin, entity.CleanEntity.BoxMax, primitive_operand.CleanEntity.BoxMin, primitive_operand.CleanEntity.BoxMax))
                    continue;

                List<int> mapping_face_inverse = null;
                // A null Item1 from the imprint means this leaf contributes nothing, and it is not
                // recorded in imprinted_nodes.
                var result = AuxiliaryImprinter.DoImprint(proj_.GeomGraph, primitive_operand, sub_class, out mapping_face_inverse);
                if (result.Item1 == null)
                    continue;

                imprinted_nodes.Add(sub_class);

                var new_complex = result.Item1;
                var face_pieces = new_complex.Sub.GetFaceEntityPieces().ToList();
                overlap.Add(new_complex);

                // Each mapping entry is shifted by the operand mesh's triangle count. With 120
                // operand triangles, entry 5 becomes 125, which points past the operand's own
                // triangles.
                var num_triangles_before = (primitive_operand.Entity as Mesh).Triangles.Count();

                for (int j = 0; j < mapping_face_inverse.Count; ++j)
                    mapping_face_inverse[j] = mapping_face_inverse[j] + num_triangles_before; // so this item belongs to ext_class traiangle

                to_process = new HashSet<IViewIndependentEntityWrapper>();
                foreach (var entity2 in proj_.GeomGraph.GeometryDisplayControl.SelectedGeometry)
                {
                    if (ReferenceEquals(entity2.ViewIndependentNode, entity))
                    {
                        if (!proj_.GeomGraph.GetIsExternalVolumeLeaf(entity2.ViewIndependentNode)) continue;
                        var level = entity2.EntityLevel;
                    }
                }

                var face_component_map = entity.Sub.FaceToComponentMap;
                
                if (to_process.Count > 0)
                {
                    var total_mesh = entity.Sub.Mesh.Ts.Count;
                    var pieces = new List<EntityPiece>();

                    if (new_complex.Entity.BoxMax == null)
                        new_complex.Entity.Regen(0);

                }

                selectedNodes.Add(entity);
                selectedNodes.Add(new_complex);
                selectedNodes.Add(primitive_operand);

                // face_pieces and FaceToComponentMap share indices, so j selects the piece for
                // face j. Pieces without an entity are dropped.
                var new_complex_face_map = new_complex.Sub.FaceToComponentMap;
                for (var j = 0; j < new_complex_face_map.Count; ++j)
                {
                    if (new_complex_face_map[j] != 0) continue; // only take pieces originating from the random mesh

                    var piece = face_pieces[j];

                    if (piece.Entity == null) continue;

                    selectedFaces.Add(piece);
                }
            }

            var all_possible_faces = new HashSet<EntityPiece>();

            // Each tuple holds a face's plane, boundary curves and region at the same index as
            // that face in selectedFaces, so the list is rebuilt whenever selectedFaces changes.
            var curves = new List<Tuple<Plane, List<ICurve>, Region>>();
            Plane plane = null;
            List<ICurve> curve_segs = null;
            Region region = null;
            for (int i = 0; i < selectedFaces.Count; ++i)
            {
                Geometer.getFaceGeometry(selectedFaces[i], out plane, out curve_segs, out region);
                curves.Add(new Tuple<Plane, List<ICurve>, Region>(plane, curve_segs, region));
            }

            // Face i is kept only if no triangle center of it, cast along search_direction,
            // reaches another selected face j ahead of it. Example: with direction (0,0,-1), a
            // center at z=10 and face j's plane at z=4, the ray meets the plane at z=4. The
            // connection vector is (0,0,-6) and the dot is 6 > 0, so the hit counts if it falls in
            // j's region.
            for (var i = 0; i < selectedFaces.Count; ++i)
            {
                var f_has_contact = false;
                for (var j = 0; j < selectedFaces.Count; ++j)
                {
                    if (i == j) continue;
                    var face_points = selectedFaces[i].GetUnfilteredFace();
                    var opening_plane = curves[j].Item1;
                    foreach (var fpp in face_points.Item1)
                    {
                        var tri_center = (face_points.Item2[fpp.V1] + face_points.Item2[fpp.V2] + face_points.Item2[fpp.V3]) / 3f;
                        var search_vertor = wiz_params.search_direction;


                        if (!Utility.LinePlaneIntersection(tri_center, tri_center + search_vertor, opening_plane.Equation, out Point3D intersection)) continue;

                        var connection_line = new Vector3D(tri_center, intersection);
                        var dot = Vector3D.Dot(search_vertor, connection_line);

                        // Without spill, a hit within 0.001 of j's boundary curves also counts as
                        // contact. With spill, only IsPointInside counts, so a hit that lies only
                        // on j's outline leaves face i in play.
                        if (!spill)
                        {
                            if (0 >= dot) continue;
                            if (!(curves[j].Item3.IsPointInside(intersection) ||
                          BCApplicationWizard.is_on_side(curves[j].Item2, intersection, 0.001))) continue;
                            f_has_contact = true;
                            break;
                        }
                        else
                        {
                            if (0 < dot && curves[j].Item3.IsPointInside(intersection))
                            {
                                f_has_contact = true;
                                break;
                            }
                        }
                    }

                    if (f_has_contact) break;
                }

                if (!f_has_contact)
                    all_possible_faces.Add(selectedFaces[i]);
            }

            // Every vertex of the unshadowed faces feeds one bounding box.
            var full_list = new List<Point3D>();
            foreach (var face in all_possible_faces)
            {
                var face_points = face.GetUnfilteredFace();
                foreach (var fpp in face_points.Item1)
                {
                    full_list.Add(face_points.Item2[fpp.V1]);
                    full_list.Add(face_points.Item2[fpp.V2]);
                    full_list.Add(face_points.Item2[fpp.V3]);
                }
            }

            var mcorner = new Point3D();
            var Mcorner = new Point3D();
            Utility.BoundingBox(full_list, out mcorner, out Mcorner);


            // A selected face whose triangle centers all lie inside that box (zero tolerance) is
            // added back even if it was shadowed. The set absorbs faces that are already present.
            foreach (var face in selectedFaces)
            {
                var face_points = face.GetUnfilteredFace();
                bool belongs = true;
                foreach (var fpp in face_points.Item1)
                {
                    var tri_center = (face_points.Item2[fpp.V1] + face_points.Item2[fpp.V2] + face_points.Item2[fpp.V3]) / 3f;
                    belongs = belongs && Utility.IsPointInside(tri_center, mcorner, Mcorner, 0);
                    if (!belongs) break;
                }

                if (belongs)
                    all_possible_faces.Add(face);
            }

            // The set's enumeration order decides the face indices that curves and sub_indx refer
            // to from here on.
            selectedFaces = all_possible_faces.ToList();

            // With no face left, the operation is cancelled: the active operation name is cleared
            // and the primitive's subtree is removed from the graph. selectedNodes and
            // imprinted_nodes keep what they recorded.
            if (selectedFaces.Count < 1)
            {
                proj_.ActiveOperation = "";
                proj_.GeomGraph.removeSubTreeFromGraph(primitive_operand, null);

                return;
            }

            pattern_points = new List<Point3D>(wizard_win.bolt_preview_points);

            // selectedFaces has been replaced, so the plane, curve and region tuples are rebuilt
            // to keep their indices aligned.
            curves.Clear();
            for (int i = 0; i < selectedFaces.Count; ++i)
            {
                Geometer.getFaceGeometry(selectedFaces[i], out plane, out curve_segs, out region);
                curves.Add(new Tuple<Plane, List<ICurve>, Region>(plane, curve_segs, region));
            }

            var selected_pattern_points = new List<Point3D>();

            var sub_c = 0;

            // Each preview point is cast along the counter search direction and stops at the first
            // face that accepts the hit. The face's plane must be reached and the hit must lie
            // inside or on its region. Its mesh is then searched triangle by triangle, and the
            // first triangle whose own region contains the hit gives the final coordinates.
            if (wiz_params.bc_spacing_mode != BCGeometrySpacingMode.UVParametrization)
            {
                for (var i = 0; i < pattern_points.Count; ++i)
                {
                    var sample = pattern_points[i];
                    for (var j = 0; j < selectedFaces.Count; ++j)
                    {
                        var fpp = curves[j].Item1;
                        var originl = sample;
                        var direction = wiz_params.conter_serach_direction;

                        if (!Utility.LinePlaneIntersection(originl, originl + direction, fpp.Equation,
                                out Point3D intersection)) continue;

                        var connection_line = new Vector3D(originl, intersection);
                        var dot = Vector3D.Dot(direction, connection_line);

                        // The small negative allowance lets rounding pass, so a point that already
                        // lies on the plane is accepted.
                        if (-1e-10 > dot) continue;

                        if (!(curves[j].Item3.IsPointInside(intersection) ||
                              curves[j].Item3.IsPointOnContour(intersection, 1e-08))) continue;

                        var triangles = (selectedFaces[j].Entity as Mesh);

                        if (triangles == null) continue;

                        var entities = triangles.Vertices;
                        var idxz = triangles.Triangles;

                        bool found = false;
                        if (idxz != null)
                            for (int l = 0; l < idxz.Length; l++)
                            {
                                var f = idxz[l];
                                // A closed path over the triangle's three corners gives a Region
                                // whose plane and containment test serve for that triangle.
                                var spl_plane = new Region(new LinearPath(new List<Point3D>(){ entities[f.V1], entities[f.V2], entities[f.V3], entities[f.V1]}));
                                _ = Utility.LinePlaneIntersection(originl, originl + direction, spl_plane.Plane.Equation, out Point3D inters);
                                _ = spl_plane.Plane.DistanceTo(inters);
                                if (!spl_plane.IsPointInside(inters) && !spl_plane.IsPointOnContour(intersection, 1e-08)) continue;
                                sample.X = inters.X;
                                sample.Y = inters.Y;
                                sample.Z = inters.Z;
                                found = true;
                                break;
                            }

                        if (!found) continue;
                        selected_pattern_points.Add(sample);
                        // sub_indx is keyed by the preview point's index, so points that hit no
                        // face leave gaps in its keys. selected_pattern_points gathers the moved
                        // samples.
                        sub_indx[i] = j;
                        sub_c++;

                        break;
                    }
                }

                // Non-UV modes end here, so everything below runs only for UVParametrization.
                return;
            }

            if (wiz_params.bc_spacing_mode == BCGeometrySpacingMode.UVParametrization)
            {
                

                curves.Clear();

                for (int j = 0; j < selectedFaces.Count; ++j)
                {
                    Geometer.getFaceGeometry(selectedFaces[j], out plane, out curve_segs, out region);
                    curves.Add(new Tuple<Plane, List<ICurve>, Region>(plane, curve_segs, region));
                }

                // The start point is projected onto the first face the counter search ray reaches
                // inside its region or within 0.1 of its contour. The projected point is written
                // back to the wizard.
                var start_point = wizard_win.parametrization_start;
                var num_finds = 0;
                for (var j = 0; j < selectedFaces.Count; ++j)
                {
                    var fpp = curves[j].Item1;
                    var originl = start_point;
                    var direction = wiz_params.conter_serach_direction;

                    if (!Utility.LinePlaneIntersection(originl, originl + direction, fpp.Equation,
                            out Point3D intersection)) continue;

                    var connection_line = new Vector3D(originl, intersection);
                    var dot = Vector3D.Dot(direction, connection_line);

                    if (-1e-10 > dot) continue;

                    if (!(curves[j].Item3.IsPointInside(intersection) ||
                          curves[j].Item3.IsPointOnContour(intersection, 0.1))) continue;

                    start_point.X = intersection.X;
                    start_point.Y = intersection.Y;
                    start_point.Z = intersection.Z;
                    wizard_win.parametrization_start = new Point3D(start_point.X, start_point.Y, start_point.Z);
                    num_finds++;
                    break;
                }

                // The end point is projected in the same way. Only when both projections succeed
                // does num_finds reach 2.
                var end_point = wizard_win.parametrization_end;
                for (var j = 0; j < selectedFaces.Count; ++j)
                {
                    var fpp = curves[j].Item1;
                    var originl = end_point;
                    var direction = wiz_params.conter_serach_direction;

                    if (!Utility.LinePlaneIntersection(originl, originl + direction, fpp.Equation,
                            out Point3D intersection)) continue;

                    var connection_line = new Vector3D(originl, intersection);
                    var dot = Vector3D.Dot(direction, connection_line);

                    if (-1e-10 > dot) continue;

                    if (!(curves[j].Item3.IsPointInside(intersection) ||
                          curves[j].Item3.IsPointOnContour(intersection, 0.1))) continue;

                    end_point.X = intersection.X;
                    end_point.Y = intersection.Y;
                    end_point.Z = intersection.Z;
                    wizard_win.parametrization_end = new Point3D(end_point.X, end_point.Y, end_point.Z);
                    num_finds++;
                    break;
                }

                if (num_finds != 2)
                {
                    MessageBox.Show("Did not find path points");
                    return;
                }


                // AppProps is set up for a pattern with unit spacings, zero offsets and
                // int.MaxValue row counts. ConvertToPatternSpecification later reads these values,
                // and the wizard's spacings and the GRID type override the result.
                AppProps.Orientation = LineElementProperty.OrientationType.NORMAL;
                AppProps.vector = new Vector3D(0, 0, 1);
                AppProps.Length = 50;
                AppProps.AutoRemoveInExcavated = false;
                AppProps.UseSecondary = false;

                AppProps.IsPattern = true;
                AppProps.HorizontalOffset = 0;
                AppProps.VerticalOffset = 0;
                AppProps.VerticalSpacing = 1;
                AppProps.HorizontalSpacing = 1;
                AppProps.HorizontalRows = int.MaxValue;
                AppProps.VerticalRows = int.MaxValue;

                // The two projected points form the primary path that the pattern is laid along
                // over the selected faces. A non-empty status from ConfigurePrimary is shown but
                // does not stop the run.
                var source_path = new List<Point3D> { wizard_win.parametrization_start, wizard_win.parametrization_end };
                AppProps.PrimaryPath = new LinearPath(source_path);
                AppProps.FlipOrientation = true;
                var base_path = new LinearPath(source_path);
                var applyTo = new PatternApplication(selectedFaces);

                

                PatternSpecification pattern = new PatternSpecification();

                pattern.Type = PatternSpecification.PatternType.PATH;
                pattern.HorizontalOffset = 0;
                pattern.VerticalOffset = 0;
                pattern.VerticalSpacing = wizard_win.bolt_application_prop.VerticalSpacing;
                pattern.HorizontalSpacing = wizard_win.bolt_application_prop.HorizontalSpacing;
                pattern.HorizontalRows = int.MaxValue;
                pattern.VerticalRows = int.MaxValue;
                

                string comm_stat = null;
                applyTo.ConfigurePrimary(base_path, out comm_stat);
                if (!string.IsNullOrEmpty(comm_stat))
                {
                    MessageBox.Show(comm_stat);
                }

                PatternSpecification patternSpec = AppProps.ConvertToPatternSpecification();

                patternSpec.HorizontalSpacing = wizard_win.bolt_application_prop.HorizontalSpacing;
                patternSpec.VerticalSpacing = wizard_win.bolt_application_prop.VerticalSpacing;
                patternSpec.Type = PatternSpecification.PatternType.GRID;
                applyTo.CreatePattern(patternSpec);

                // A pattern with vertices replaces pattern_points, takes its point-to-piece map
                // from the application, and ends the method.
                if (applyTo.Pattern != null && applyTo.Pattern.Vertices.Count() != 0)
                {
                    var points_to_project = applyTo.Pattern.Vertices.ToList();
                    pattern_points = points_to_project;
                    sub_indx = applyTo.PointIndexToPieceIndex;
                    return;
                }

                // The fallback projects each preview point onto the first matching face plane, as
                // the non-UV branch does, but without the per-triangle pass and with a looser 0.1
                // contour tolerance. Here sub_indx is keyed by the running hit count rather than
                // by the point index.
                MessageBox.Show("parametrization failed. Will do equal spaced.");
                foreach (var sample in pattern_points)
                {
                    for (int j = 0; j < selectedFaces.Count; ++j)
                    {
                        var fpp = curves[j].Item1;
                        var originl = sample;
                        var direction = wiz_params.conter_serach_direction;

                        if (!Utility.LinePlaneIntersection(originl, originl + direction, fpp.Equation,
                                out Point3D intersection)) continue;

                        var connection_line = new Vector3D(originl, intersection);
                        var dot = Vector3D.Dot(direction, connection_line);

                        if (-1e-10 > dot) continue;

                        if (!(curves[j].Item3.IsPointInside(intersection) ||
                              curves[j].Item3.IsPointOnContour(intersection, 0.1))) continue;


                        sample.X = intersection.X;
                        sample.Y = intersection.Y;
                        sample.Z = intersection.Z;

                        selected_pattern_points.Add(sample);

                        sub_indx[sub_c] = j;
                        sub_c++;

                        break;
                    }
                }
            }
            

        }
    }

}
