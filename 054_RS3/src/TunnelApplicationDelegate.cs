/*
 * Turns the supports of a tunnel design into operations on the project's model graph, one tunnel
 * piece at a time, and works out the stages in which each acts. ApplyBC drives the work:
 * DoOnePiecePrep first splits the piece's faces for every sector support, caching component and
 * edge splits per geometry node; ApplyBC then snaps bolt locations, collects beam edges or takes
 * the support's faces, and adds bolt, beam, liner or load operations. GetDuration and its stage
 * helpers give each operation its stage range, and the Configure methods set its orientation.
 * State persists between calls: the seen sets stop a face support or a bolt location from going on
 * twice, and the public dictionaries record each operation's sequence, region planes and beam
 * edges.
 */
using LORRAVIA;
using EntityOperators.Map;
using System;
using System.Collections.Generic;
using System.Linq;
using BM = BlockModel;
using TDM = TunnelDesigner;
using TPM = TunnelProfiler;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace RS3
{
    /// <summary>
    /// Holds a project's groundwater, unit and analysis settings together; the analysis settings
    /// are built from the same Units instance held in units.
    /// </summary>
    public class ProjectSettingsTransport {
        public GroundwaterSettings gw_settings;
        public Units units;
        public AnalysisSettings analysis_settings;
        /// <summary>
        /// Starts from RS3 groundwater defaults and fresh units, and units must exist before
        /// analysis_settings is made from it.
        /// </summary>
        public ProjectSettingsTransport() {
            gw_settings = new RS3GroundwaterSettings();
            units = new Units();
            analysis_settings = new AnalysisSettings(units);
        }
    }

    /// <summary>
    /// Holds a stage's name, time and pore-pressure method.
    /// </summary>
    public class StageTransport {
        public string Name;
        public double time;
        public GWMethod pwp_method;

        /// <summary>
        /// Defaults are no pore-pressure method, the name "Stage" and time zero.
        /// </summary>
        public StageTransport() {
            pwp_method = GWMethod.GW_NONE;
            Name = "Stage";
            time = 0.0d;
        }
    }

    /// <summary>
    /// Keeps the state shared by successive ApplyBC calls on one project, so one instance should
    /// serve all pieces of a tunnel for the seen sets to stop repeats across pieces.
    /// </summary>
    public class TunnelApplicationDelegate
    {
        RS3Project _proj;
        public TDM.TunnelApplicationSettings _application_data { get; private set; }
        /// <summary>
        /// Maps each added operation to the piece's region id and its front and back planes.
        /// </summary>
        public Dictionary<OperationNode, ReapplicationFlat> operation_to_region;
        /// <summary>
        /// Maps each beam operation to the edges it was placed on and the beam section regions used
        /// to find them.
        /// </summary>
        public Dictionary<OperationNode, BeamAux> beam_subs;
        /// <summary>
        /// Maps each added operation to the support sequence that made it.
        /// </summary>
        public Dictionary<OperationNode, TDM.TestSequenceModel> operation_to_model;



        /// <summary>
        /// Per geometry node, the face-component lookup built up by DoOnePiecePrep over every
        /// sector support, so each rebuild of the node's sub-entities keeps the earlier splits.
        /// </summary>
        Dictionary<CAD3DNode, KeyedHashset<int, int>> component_lookups = new Dictionary<CAD3DNode, KeyedHashset<int, int>>();
        /// <summary>
        /// Per geometry node, the contour point lists of surface supports, added to on each call
        /// and passed as patch contours when the node's sub-entities are rebuilt.
        /// </summary>
        Dictionary<CAD3DNode, IList<IList<Point3D>>> edge_lookups = new Dictionary<CAD3DNode, IList<IList<Point3D>>>();

        /// <summary>
        /// Face supports already applied, keyed by support ID, region id and front plane; ApplyBC
        /// compares planes with isSamePlane rather than by equality.
        /// </summary>
        HashSet<Tuple<string, int, Plane>> seen = new HashSet<Tuple<string, int, Plane>>();
        /// <summary>
        /// Bolt locations already placed, per support, so a location found on two neighbouring
        /// pieces yields one bolt.
        /// </summary>
        HashSet<Tuple<TDM.TestSequenceModel, Point3D>> seen_locations = new HashSet<Tuple<TDM.TestSequenceModel, Point3D>>();
        /// <summary>
        /// Only stores the project and settings and makes empty maps; no geometry is touched until
        /// ApplyBC.
        /// </summary>
        public TunnelApplicationDelegate(RS3Project proj, TDM.TunnelApplicationSettings application_data)
        {
            _proj = proj;
            _application_data = application_data;
            operation_to_region = new Dictionary<OperationNode, ReapplicationFlat>();
            beam_subs = new Dictionary<OperationNode, BeamAux>();
            operation_to_model = new Dictionary<OperationNode, TDM.TestSequenceModel>();
        }
        /// <summary>
        /// Applies the supports of the tunnel design to one tunnel piece, the piece_id-th of the
        /// tessellation. Every defined sequence of the design's support collections counts when the
        /// piece starts within its offsets: a side support goes on the piece's triangles inside its
        /// sector, a face support on the piece's front face when it belongs to the piece's region.
        /// All side supports first split the piece's faces at their boundaries, since a later split
        /// would renumber the faces that operations already made hold. Stages count from the
        /// tunnel's install stage and follow the piece's staging, or that of the same piece of the
        /// sync region. Each operation is recorded with its sequence, the piece's region and its
        /// front and back planes.
        /// </summary>
        public void ApplyBC(TunnelGeometryNode tsNode, int piece_id, TDM.TunnelDesignModel tunnel_model, bool is_pre_material_sequence_present, List<TDM.TunnelSequenceAuxilaryData> tsec) {
            // tsec is indexed by piece_id and gives the region and the material sequence within it
            // that this piece comes from.
            int region_id = tsec[piece_id].region_id_;
            int sequence_id = tsec[piece_id].sequence_id_;
            var regions = tunnel_model.Materials.MaterialSequences;
            // With pre-material sequences the piece is one sequence inside the region and starts
            // at its D0; otherwise the whole region is the piece and starts at TruncateStartDepth.
            TDM.SequenceModel piece = is_pre_material_sequence_present ? regions[region_id].MaterialSequence[sequence_id] : regions[region_id];
            double depth = is_pre_material_sequence_present ? regions[region_id].MaterialSequence[sequence_id].D0 : regions[region_id].TruncateStartDepth;

            // The piece's front and back sections, placed like the piece itself.
            List<Region> ends = piece.Planar3D.Select(e => e.Clone() as Region).ToList();
            // The clones are moved by the global offset and the application settings so the planes
            // match the placed tunnel geometry.
            BCPropagation.OrientWithGlobalTransformations(_proj.GeomGraph.GlobalOffset, ref ends, _application_data, tunnel_model.SmallFeatureTol);
            // The first section is taken as the front and the last as the back.
            Plane front = ends.First().Plane;
            Plane back = ends.Last().Plane;

            // The offsets are tested on the piece's start depth with 0.01 either side, as the
            // designer's preview does.
            List<TDM.TestSequenceModel> models = tunnel_model.Sequences.OfType<TDM.TestCollectionModel>().SelectMany(c => c.TestSequences)
                .Where(m => m.ApplicationDefined && m._bc_model != null && m.application_mode_ != TDM.TunnelBCApplication.None
                    && !(depth < m.offset_start - 0.01) && !(depth > m.offset_end + 0.01)).ToList();
            // This loop must end before any operation is added, because DoOnePiecePrep may replace
            // tsNode.Sub and renumber its faces.
            foreach (var model in models) {
                DoOnePiecePrep(_application_data, tunnel_model, tsNode, model, front, back);
            }

            // Stage numbers in the supports are relative to the tunnel's install stage; this is
            // its index in the project's stage list.
            int reference_stage = _proj.getIndex(_application_data.install_stage);
            BCPropagation bcprop = new BCPropagation();
            // Every operation gets the tunnel piece as its only parent.
            List<GeometryNode> parents = new List<GeometryNode> { tsNode };
            foreach (var model in models) {
                PropertyData prop = GetProp(model);
                // Sector models are side supports on the tunnel's surface; any other model is
                // handled as a face support.
                bool is_side = model._bc_model is LORRAVIA.SectorBCModel;
                // Surface supports have no property and only split the faces. A face support
                // belongs to one region and goes once on a plane.
                if (prop == null || (!is_side && (model._bc_model.region_ref != region_id
                    || seen.Any(s => s.Item1 == model.ID && s.Item2 == region_id && isSamePlane(s.Item3, front))))) {
                    continue;
                }
                if (!is_side) {
                    // Recording the plane here means a second piece sharing this front plane, or a
                    // second call for it, skips this support.
                    seen.Add(Tuple.Create(model.ID, region_id, front));
                }

                // The faces were split above, so the components found here are thrown away.
                KeyedHashset<int, int> no_split = new KeyedHashset<int, int>();
                // No face-to-component map is passed, so this call only finds the triangles and
                // the mesh of the support on this piece.
                var triangles = new HashSet<IndexTriangle>(bcprop.GetTrianglesAndPointsOnModel(tsNode, model, tunnel_model.SmallFeatureTol,
                    out List<Entity> on_model, null, ref no_split, _application_data, front, back));
                // Indices into the piece mesh's triangle list whose triangles fall on the support;
                // a missing mesh or triangle list gives no indices and the support is skipped.
                List<int> mtids = Enumerable.Range(0, tsNode.Sub.Mesh?.Ts?.Count ?? 0).Where(mt => triangles.Contains(tsNode.Sub.Mesh.Ts[mt])).ToList();
                if (mtids.Count == 0) {
                    continue;
                }
                // The chosen mesh triangles are turned into the piece's face entities, which
                // liners and loads use directly.
                List<EntityPiece> faces = tsNode.Sub.GetFaceEntityPiecesByMTIDs(mtids, true);

                // With ByRegion sync the staging comes from the same sequence index in SyncRegion,
                // otherwise from the piece's own region.
                var sync = regions[model.syncMode == TDM.SyncMode.ByRegion ? model.SyncRegion : region_id].MaterialSequence;
                // A sync region with fewer sequences gives empty staging, so GetInstallStage
                // shifts by -1 and GetRemoveStage finds no excavation.
                var staging = sequence_id < sync.Count ? sync[sequence_id].Staging : new List<Tuple<int, string>>();
                BoundaryApplicationDuration duration = GetDuration(model, reference_stage, staging);
                // A face support goes with its face when the piece is excavated.
                int excavated = GetRemoveStage(staging);
                // For example with reference_stage 3 and the excavation material at staging stage
                // 2, the face support is removed at stage 5 when the project has more than five
                // stages.
                if (!is_side && model.IsAutoRemoveInExcavation && excavated != int.MaxValue && reference_stage + excavated < _proj.Stages.Count) {
                    duration.RemovalStage = _proj.Stages[reference_stage + excavated];
                }

                List<OperationNode> ops = new List<OperationNode>();
                switch (model.ent_type_) {
                    case TDM.BCSType.Bolt: {
                        // Side bolts are laid out over the whole support surface and kept where
                        // they meet this piece; face bolts follow the designer's pattern on the
                        // piece's front section, drilled along the path.
                        List<Point3D> locations = new List<Point3D>();
                        List<Vector3D> directions = new List<Vector3D>();
                        if (is_side) {
                            var side = model.get_3d_side_bolt_inflated_locations(tunnel_model.Path.Path, model.getBCBOUndary().First());
                            locations = side.Item1;
                            directions = side.Item2;
                        } else {
                            // Face bolts are placed on every design section at this piece's start
                            // depth, with the path parameter of each section in ts.
                            var ts = model.GetAllT(region_id, depth, depth);
                            var sections = model.GetAllPlanes(region_id, depth, depth);
                            for (int k = 0; k < ts.Count && k < sections.Count; k++) {
                                Region section = sections[k].Clone() as Region;
                                Vector3D tangent = tunnel_model.Path.Path.TangentAt(ts[k]);
                                // The section is flipped when its normal points against the path
                                // tangent, so directions are built from a normal that does not
                                // point backwards along the path.
                                if (Vector3D.Dot(tangent, section.Plane.Equation) <= 0) {
                                    section.FlipNormal();
                                }
                                foreach (Point3D p in model.GetPreview3D(tunnel_model.Profile.ReferencePt, tunnel_model.Path.Path.PointAt(ts[k]), tangent, section).Vertices) {
                                    locations.Add(p);
                                    directions.Add(section.Plane.Equation.Clone() as Vector3D);
                                }
                            }
                        }
                        // Locations and directions are moved into the placed tunnel's frame before
                        // they are matched against the piece's mesh.
                        ApplyGlobalTransformation(_proj.GeomGraph.GlobalOffset, ref locations, _application_data);
                        ApplyGlobalTransformation(ref directions, _application_data);

                        // The mesh of the support on this piece, from the triangle search above;
                        // triangle indices into it are used below as indices into mtids.
                        Mesh on_piece = on_model.First() as Mesh;
                        // A padded box around the piece's support mesh rules out far-off locations
                        // before any snapping is tried.
                        var box = RealBoundingBox(on_piece);
                        List<Point3D> pattern = new List<Point3D>();
                        Dictionary<int, int> point_to_face = new Dictionary<int, int>();
                        List<EntityPiece> bolt_faces = new List<EntityPiece>();
                        for (int k = 0; k < locations.Count; k++) {
                            var key = Tuple.Create(model, locations[k]);
                            // A location already placed for this support, or outside the box, is
                            // skipped.
                            if (seen_locations.Contains(key) || !Utility.IsPointInside(locations[k], box.Item1, box.Item2, 0)) {
                                continue;
                            }
                            int triangle_id = -1;
                            // The snap first looks along the bolt direction onto each triangle,
                            // and falls back to the nearest triangle edge within 0.1 of the point.
                            var snap = SnapPointFaces(on_piece, directions[k], locations[k], ref triangle_id);
                            if (!snap.Item1) {
                                snap = SnapPointEdges(on_piece, directions[k], locations[k], ref triangle_id);
                            }
                            if (!snap.Item1) {
                                continue;
                            }
                            // A bolt on the joint of two pieces goes on the first piece only.
                            seen_locations.Add(key);
                            // The snapped triangle is mapped back through mtids to the face of the
                            // piece it lies on.
                            EntityPiece face = tsNode.Sub.GetFaceEntityPiecesByMTIDs(new[] { mtids[triangle_id] }, true).First();
                            if (!bolt_faces.Contains(face)) {
                                bolt_faces.Add(face);
                            }
                            // point_to_face maps each pattern point's index to its face's index in
                            // bolt_faces, which is what GetDisjointedPoints groups by.
                            point_to_face[pattern.Count] = bolt_faces.IndexOf(face);
                            pattern.Add(snap.Item3);
                        }
                        // Splits the faces and points per underlying entity, since one bolt
                        // pattern is added for each group.
                        GetDisjointedPoints(bolt_faces, pattern, point_to_face, out var subs, out var points, out var dicts);
                        // The copied design properties are marked as a pattern and carry the
                        // support's auto-remove setting.
                        var bolt_props = new BoltApplicationProperties(model.bolt_application_prop) { IsPattern = true, AutoRemoveInExcavated = model.IsAutoRemoveInExcavation };
                        // Face bolts go into the piece, against its front face's normal.
                        ConfigureBoltOrientation(model, bolt_props, model.linear_direction, !is_side);
                        for (int k = 0; k < subs.Count; k++) {
                            ops.Add(_proj.RS3ModelGraph.addBoltPatternToGraph(parents, subs[k], points[k], dicts[k], bolt_props, prop as RS3BoltData, duration));
                        }
                        break;
                    }
                    case TDM.BCSType.Beam: {
                        // Beams run along the edges of the support's faces that lie on the beam
                        // sections.
                        List<Region> surfs = model.get_3d_side_beam_inflated_regions(tunnel_model.Path.Path).Cast<Region>().ToList();
                        BCPropagation.OrientWithGlobalTransformations(_proj.GeomGraph.GlobalOffset, ref surfs, _application_data, tunnel_model.SmallFeatureTol);
                        var face_edges = new HashSet<EntityPiece>(faces.SelectMany(f => tsNode.Sub.GetEdgesOnFace(f)));
                        // Only the section edges that bound one of this support's faces on the
                        // piece are kept.
                        List<EntityPiece> edges = bcprop.GetEdgeSubents(tsNode, surfs).Where(face_edges.Contains).ToList();
                        if (edges.Count > 0) {
                            // The graph may return null; that beam is not stored, and null
                            // operations are dropped before recording.
                            var beam = _proj.RS3ModelGraph.addBeamToGraph(parents, edges, new BeamApplicationProperties(model.beam_application_prop), model.beam_prop, duration);
                            if (beam != null) {
                                beam_subs[beam] = new BeamAux { ents = edges, surfs = surfs };
                            }
                            ops.Add(beam);
                        }
                        break;
                    }
                    case TDM.BCSType.Liner: {
                        // The liner goes on all faces of the support on this piece; its
                        // orientation is set on the operation's liner nodes afterwards.
                        var liner = _proj.RS3ModelGraph.addLiningToGraph(parents, faces, prop as LiningData, duration);
                        ConfigureLinerOrientation(model, liner, model.linear_direction);
                        ops.Add(liner);
                        break;
                    }
                    default:
                        // Loads and any other support type are applied as surface loads on the
                        // support's faces, with no edges or vertices.
                        ConfigureLoadOrientation(model, prop, model.linear_direction);
                        ops.Add(_proj.RS3ModelGraph.AddLoad(parents, faces, new List<EntityPiece>(), new List<EntityPiece>(), prop, duration,
                            params_: new BCApplicationWizardParameters { mode = BCGeometryApplicationMode.Surface }));
                        break;
                }
                foreach (var op in ops.Where(o => o != null)) {
                    operation_to_model[op] = model;
                    // Every operation of this support on this piece gets the same region and plane
                    // pair.
                    operation_to_region[op] = new ReapplicationFlat(region_id, new List<Plane> { front, back });
                }
            }
        }
        /// <summary>
        /// Reports overlap when any vertex of sub_r lies inside r; sub_r is regenerated first when
        /// its vertices are not built yet.
        /// </summary>
        private bool isRegionOverlap(Region r, Region sub_r) {
            if (sub_r.Vertices == null) {
                sub_r.Regen(0);
            }
            var concatenated = sub_r.Vertices;
            foreach (var c in concatenated) {
                if (r.IsPointInside(c)) {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Two planes count as the same when b's origin lies within 0.2 of a and their normals are
        /// parallel.
        /// </summary>
        private bool isSamePlane(Plane a, Plane b) { 
            if (Math.Abs(a.DistanceTo(b.Origin)) > 0.2) {
                return false;
            }
            if (!Vector3D.AreParallel(a.Equation, b.Equation)) {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Splits the host's faces along one sector support's boundaries between plane and plane2;
        /// other supports return at once. The split is cumulative: component and edge lookups are
        /// cached per host and the host's sub-entities are rebuilt with all of them.
        /// </summary>
        private void DoOnePiecePrep(TDM.TunnelApplicationSettings global_application_data, TDM.TunnelDesignModel tunnel_model, LORRAVIA.GeometryNode host, TDM.TestSequenceModel one_bc_application, Plane plane, Plane plane2) {
            if (!(one_bc_application._bc_model is LORRAVIA.SectorBCModel)) {
                return;
            }
            BCPropagation bcprop = new BCPropagation();


            KeyedHashset<int, int> component_lookup = new KeyedHashset<int, int>();
            // The host's current face-to-component map lets the triangle search assign support
            // faces to components.
            Dictionary<int, int> face_to_component_id = host.Sub.FaceToComponentMap;

            IEnumerable<Tuple<int, int>> edge_pairs = null;
            IList<IList<Point3D>> points = null;



            List<Region> sel_outer = new List<Region>();
            // Starts from the components earlier supports already found on this host, so they
            // survive the rebuild below.
            if (component_lookups.ContainsKey(host)) {
                component_lookup = component_lookups[host];
            }

            // Adds this support's faces to component_lookup through the ref argument; its returned
            // triangles are used only for the surface-support contours.
            var indexTriangle = bcprop.GetTrianglesAndPointsOnModel(host, one_bc_application,
                tunnel_model.SmallFeatureTol, out List<Entity> outSelectedFaces, face_to_component_id, ref component_lookup, global_application_data, plane, plane2);
            if (component_lookup.Count > 0) {
                component_lookups[host] = component_lookup;
            }

            // Surface supports (no element type) split along their own mesh region outlines,
            // traced as point contours over the triangles found above.
            if (one_bc_application.ent_type_ == TDM.BCSType.None && one_bc_application._bc_model is LORRAVIA.SectorBCModel) {
                sel_outer = one_bc_application._mesh_region.Cast<Region>().ToList();
                BCPropagation.OrientWithGlobalTransformations(_proj.GeomGraph.GlobalOffset, ref sel_outer, global_application_data, tunnel_model.SmallFeatureTol);
                points = bcprop.GetEdges(host, sel_outer, new HashSet<IndexTriangle>(indexTriangle));
                if (points.Count > 0) {
                    if (edge_lookups.ContainsKey(host)) {
                        foreach (var point_list in points) {
                            edge_lookups[host].Add(point_list);
                        }                        
                    } else {
                        // The first contour list found on a host is stored as it is; later ones
                        // are appended to it.
                        edge_lookups[host] = points;
                    }
                }
            }
            if (edge_lookups.ContainsKey(host)) {
                points = edge_lookups[host];
            }
            if (component_lookups.ContainsKey(host)) {
                component_lookup = component_lookups[host];
            }
            // Rebuilds only when there is more than one component or some contour, since one
            // component and no contour would not split anything.
            if (component_lookup.Count > 1 || (points != null && points.Any()) || (edge_pairs != null && edge_pairs.Any())) {
                // Replacing host.Sub renumbers faces, which is why ApplyBC runs this for every
                // support before adding any operation.
                host.Sub = new SubEntityList(host, false, component_lookup, udes: new UserDefinedEdges {
                    PatchContours = points,
                    PatchEdges = edge_pairs != null ? (from edge in edge_pairs
                                   where edge != null
                                   select (edge.Item1, edge.Item2)) : null
                }, included: false);
            }
        }
        /// <summary>
        /// Groups the selected faces by the entity they come from and gives each group its own
        /// faces, pattern points and point-to-face map. For example, faces [A, B] of one entity
        /// with p0 on face 1 and p1 on face 0 give points [p1, p0] and map {0:0, 1:1}, since points
        /// follow face order.
        /// </summary>
        private void GetDisjointedPoints(List<EntityPiece> selectedFaces, List<Point3D> pattern_points,
            Dictionary<int, int> sub_indx,
            out List<List<EntityPiece>> subs,
            out List<List<Point3D>> points,
            out List<Dictionary<int, int>> dicts) {
            subs = new List<List<EntityPiece>>();
            points = new List<List<Point3D>>();
            dicts = new List<Dictionary<int, int>>();
            // Each tuple holds an entity, its level and the indices into selectedFaces of that
            // entity's faces.
            List<Tuple<Entity, EntityLevel, List<int>>> entities_to_extract_from = Geometer.getEntityFromEntityPieces(selectedFaces);
            foreach (var entEntitiesIdxTuple in entities_to_extract_from) {
                List<EntityPiece> new_sub = new List<EntityPiece>();
                List<Point3D> pnts = new List<Point3D>();
                Dictionary<int, int> dict = new Dictionary<int, int>();
                for (int i = 0; i < entEntitiesIdxTuple.Item3.Count; i++) {
                    new_sub.Add(selectedFaces[entEntitiesIdxTuple.Item3[i]]);
                    foreach (var kvp in sub_indx) {
                        var j = kvp.Key;
                        // sub_indx maps a pattern point index to a face index; keys outside
                        // pattern_points are ignored.
                        if (entEntitiesIdxTuple.Item3[i] == kvp.Value && j >= 0 && j < pattern_points.Count) {
                            pnts.Add(pattern_points[j]);
                            // Maps the point's index in this group to its face's index in this
                            // group.
                            dict[pnts.Count - 1] = new_sub.Count - 1;
                        }
                    }
                }
                // Groups with no pattern points are left out, so subs, points and dicts stay the
                // same length and line up.
                if (pnts.Count == dict.Count && pnts.Count >= 1) {
                    subs.Add(new_sub);
                    points.Add(pnts);
                    dicts.Add(dict);
                }
            }
        }
        /// <summary>
        /// Returns an axis-aligned box from the entity's vertices, grown by 2.0 on every side, as a
        /// min and max corner.
        /// </summary>
        public Tuple<Point3D, Point3D> RealBoundingBox(Entity ent) { 
            Point3D min = new Point3D(double.MaxValue, double.MaxValue, double.MaxValue), max = new Point3D(double.MinValue, double.MinValue, double.MinValue);
            // The entity is regenerated first when it has no bounding box yet, so its vertices are
            // available.
            if (ent.BoxMax == null) {
                ent.Regen(0);
            }
            foreach (var v in ent.Vertices) {
                min.X = Math.Min(min.X, v.X); min.Y = Math.Min(min.Y, v.Y); min.Z = Math.Min(min.Z, v.Z);
                max.X = Math.Max(max.X, v.X); max.Y = Math.Max(max.Y, v.Y); max.Z = Math.Max(max.Z, v.Z);
            }
            min.X -= 2.0; min.Y -= 2.0; min.Z -= 2.0;
            max.X += 2.0; max.Y += 2.0; max.Z += 2.0;
            return new Tuple<Point3D, Point3D>(min, max);
        }
        /// <summary>
        /// Finds the triangle of ent hit by the line through p along direction, trying every
        /// triangle and keeping the nearest hit to p. The result holds whether a hit was found, its
        /// distance and the hit point; triangle_id is set to the index of the kept triangle.
        /// </summary>
        private Tuple<bool, double, Point3D> SnapPointFaces(Mesh ent, Vector3D direction , Point3D p, ref int triangle_id) {
            if (ent == null) {
                // A null mesh gives no hit, at distance double.MaxValue.
                return new Tuple<bool, double, Point3D>(false, double.MaxValue, new Point3D());
            }
            var verts = ent.Vertices;
            var tris = ent.Triangles;
            Point3D pp = new Point3D(p.X, p.Y, p.Z);
            Point3D ps = new Point3D();
            double nearest_dist = double.MaxValue;
            bool result = false;
            for (int i = 0; i < tris.Length; i++) {
                var x = tris[i];
                // Each triangle is made into a closed three-sided polyline and a region so its
                // plane and inside tests can be used.
                LinearPath lp = new LinearPath(new Point3D[] { verts[x.V1], verts[x.V2], verts[x.V3], verts[x.V1] });
                Region r = new Region(lp);
                // The line is given by two points 0.12 either side of p along direction.
                Utility.LinePlaneIntersection(pp - 0.12 * direction, pp + 0.12 * direction, r.Plane.Equation, out var point_on_plane);
                if (point_on_plane == null) {
                    continue;
                }
                double dist = point_on_plane.DistanceTo(pp);

                if (dist >= nearest_dist) {
                    continue;
                }
                // A hit inside the triangle is taken as is.
                if (r.IsPointInside(point_on_plane)) {
                    ps.X = point_on_plane.X;
                    ps.Y = point_on_plane.Y;
                    ps.Z = point_on_plane.Z;
                    nearest_dist = dist;
                    triangle_id = i;
                    result = true;
                } else if (r.IsPointOnContour(point_on_plane, 0.1)) {
                    lp.ClosestPointTo(point_on_plane, out double param);
                    ps = lp.PointAt(param);
                    nearest_dist = ps.DistanceTo(pp);
                    triangle_id = i;
                    result = true;
                }


            }

            return new Tuple<bool, double, Point3D>(result, nearest_dist, ps);
        }
        /// <summary>
        /// Fallback for SnapPointFaces: among triangles whose outline is within 0.1 of p, takes the
        /// closest point on the nearest outline, with the same result form and triangle_id.
        /// </summary>
        private Tuple<bool, double, Point3D> SnapPointEdges(Mesh ent, Vector3D direction, Point3D p, ref int triangle_id) {
            if (ent == null) {
                return new Tuple<bool, double, Point3D>(false, double.MaxValue, new Point3D());
            }
            var verts = ent.Vertices;
            var tris = ent.Triangles;
            Point3D pp = new Point3D(p.X, p.Y, p.Z);
            Point3D ps = new Point3D();
            double nearest_dist = double.MaxValue;
            bool result = false;
            for (int i = 0; i < tris.Length; i++) {
                var x = tris[i];
                LinearPath lp = new LinearPath(new Point3D[] { verts[x.V1], verts[x.V2], verts[x.V3], verts[x.V1] });
                Region r = new Region(lp);
                // Unlike SnapPointFaces, p itself is tested, with no projection along direction.
                if (!r.IsPointOnContour(p, 0.1)) {
                    continue;
                }
                lp.ClosestPointTo(p, out double param);
                Point3D p_p = lp.PointAt(param);
                double dist = p_p.DistanceTo(p);

                if (nearest_dist <= dist) {
                    continue;
                }
                triangle_id = i;
                nearest_dist = dist;
                ps = p_p;
                result = true;
            }

            return new Tuple<bool, double, Point3D>(result, nearest_dist, ps);
        }


        /// <summary>
        /// Meant to place design points like the tunnel: the placement translation, then trend
        /// about Z and plunge about X at the reference point, then minus the global offset.
        /// </summary>
        private void ApplyGlobalTransformation(Vector3D global_offset, ref List<Point3D> points, TDM.TunnelApplicationSettings appdata) {
            var _translation = new Translation(appdata.placement.X, appdata.placement.Y, appdata.placement.Z);
            var trend_rot = new Rotation(appdata.orientation.Trend, Vector3D.AxisZ, appdata.ref_point);
            var plunge_rot = new Rotation(appdata.orientation.Plunge, Vector3D.AxisX, appdata.ref_point);

            var undo_ref_offset = new Translation(-global_offset.X, -global_offset.Y, -global_offset.Z);


            foreach (var p in points) {
                // Each point is handled through a Point2D variable, so the results depend on how
                // the conversion from Point3D works.
                Point2D p_ = p;
                p_.TransformBy(_translation);
                p_.TransformBy(trend_rot);
                p_.TransformBy(plunge_rot);
                p_.TransformBy(undo_ref_offset);

            }
        }
        /// <summary>
        /// Rotates direction vectors by the same trend and plunge as the points; vectors get no
        /// translations.
        /// </summary>
        private void ApplyGlobalTransformation(ref List<Vector3D> points, TDM.TunnelApplicationSettings appdata) {
            var trend_rot = new Rotation(appdata.orientation.Trend, Vector3D.AxisZ, appdata.ref_point);
            var plunge_rot = new Rotation(appdata.orientation.Plunge, Vector3D.AxisX, appdata.ref_point);

            foreach (var p in points) {
                Vector2D p_ = p;
                p_.TransformBy(trend_rot);
                p_.TransformBy(plunge_rot);

            }
        }

        /// <summary>
        /// Copies a linear direction into bolt properties: vector, trend and plunge are copied, and
        /// the orientation type and flip are set by the direction type. For example NORMAL with
        /// FlipDirection true and force_flip true gives false, and an inner sector support then
        /// flips it back to true.
        /// </summary>
        public void ConfigureBoltOrientation(TDM.TestSequenceModel model, BoltApplicationProperties bolt_application_prop, LinearDirection ld, bool force_flip = false) {
            bolt_application_prop.VectorX = ld.X;
            bolt_application_prop.VectorY = ld.Y;
            bolt_application_prop.VectorZ = ld.Z;
            bolt_application_prop.Trend = ld.DegTrend;
            bolt_application_prop.Plunge = ld.DegPlunge;
            bolt_application_prop.FlipOrientation = ld.FlipDirection;
            switch (ld.DirectionType) {
                // Explicit vector and trend-plunge directions are never flipped.
                case LinearDirectionType.LINEAR_DIRECTION_VECTOR:
                    bolt_application_prop.Orientation = LineElementProperty.OrientationType.VECTOR;
                    bolt_application_prop.FlipOrientation = false;
                    break;
                case LinearDirectionType.LINEAR_DIRECTION_TREND_PLUNGE:
                    bolt_application_prop.Orientation = LineElementProperty.OrientationType.TREND_PLUNGE;
                    bolt_application_prop.FlipOrientation = false;
                    break;
                case LinearDirectionType.LINEAR_DIRECTION_NORMAL:
                    bolt_application_prop.Orientation = LineElementProperty.OrientationType.NORMAL;
                    bolt_application_prop.FlipOrientation = ld.FlipDirection;
                    // force_flip inverts the flip only for normal-based directions.
                    if (force_flip) {
                        bolt_application_prop.FlipOrientation = !bolt_application_prop.FlipOrientation;
                    }
                    break;
                case LinearDirectionType.LINEAR_DIRECTION_LOCAL_X:
                    //tangent1
                    bolt_application_prop.Orientation = LineElementProperty.OrientationType.LocalX;
                    bolt_application_prop.FlipOrientation = ld.FlipDirection;
                    // Local axis directions use the matching unit vector in place of the copied
                    // one.
                    bolt_application_prop.VectorX = 1;
                    bolt_application_prop.VectorY = 0;
                    bolt_application_prop.VectorZ = 0;
                    break;
                case LinearDirectionType.LINEAR_DIRECTION_LOCAL_Y:
                    //tangent2
                    bolt_application_prop.Orientation = LineElementProperty.OrientationType.LocalY;
                    bolt_application_prop.FlipOrientation = ld.FlipDirection;
                    bolt_application_prop.VectorX = 0;
                    bolt_application_prop.VectorY = 1;
                    bolt_application_prop.VectorZ = 0;
                    break;
                case LinearDirectionType.LINEAR_DIRECTION_LOCAL_Z:
                    bolt_application_prop.Orientation = LineElementProperty.OrientationType.LocalZ;
                    bolt_application_prop.FlipOrientation = ld.FlipDirection;
                    bolt_application_prop.VectorX = 0;
                    bolt_application_prop.VectorY = 0;
                    bolt_application_prop.VectorZ = 1;
                    break;
            }
            // Inner sector supports with FlipDirection set get the flip inverted once more.
            if (model?._bc_model is LORRAVIA.SectorBCModel && !model.isOnOuter() && ld.FlipDirection) {
                // dont flip during the stage, but flip for the model.
                bolt_application_prop.FlipOrientation = !bolt_application_prop.FlipOrientation;
            }
        }
        /// <summary>
        /// Sets the flip on every liner geometry child of a liner operation; other operations, or
        /// ones without children, are left unchanged.
        /// </summary>
        public void ConfigureLinerOrientation(TDM.TestSequenceModel model, OperationNode op, LinearDirection ld) {
            if (!(op is LinerOperationNode) || op.Children == null) {
                return;
            }
            foreach (var x in op.Children) {
                if (x is LinerGeometryNode) {
                    (x as LinerGeometryNode).LinerAppProp.FlipLinerOrientation = ld.FlipDirection;
                    if (model?._bc_model is LORRAVIA.SectorBCModel && !model.isOnOuter() && ld.FlipDirection) {
                        // dont flip during the stage, but flip for the model.
                        (x as LinerGeometryNode).LinerAppProp.FlipLinerOrientation = !(x as LinerGeometryNode).LinerAppProp.FlipLinerOrientation;
                    }
                }
            }
        }
        /// <summary>
        /// Copies a linear direction into load properties like ConfigureBoltOrientation, without
        /// force_flip and without changing the vector for local axes; properties that are not
        /// LoadConditions are left unchanged.
        /// </summary>
        public void ConfigureLoadOrientation(TDM.TestSequenceModel model, PropertyData prop, LinearDirection ld) {
            if (!(prop is LoadConditions)) {
                return;
            }
            LoadConditions load_prop = prop as LoadConditions;
            load_prop.VectorX = ld.X;
            load_prop.VectorY = ld.Y;
            load_prop.VectorZ = ld.Z;
            load_prop.Trend = ld.DegTrend;
            load_prop.Plunge = ld.DegPlunge;
            load_prop.FlipOrientation = ld.FlipDirection;
            switch (ld.DirectionType) {
                // Explicit vector and trend-plunge loads are never flipped.
                case LinearDirectionType.LINEAR_DIRECTION_VECTOR:
                    load_prop.OrientationType = LoadConditions.LoadOrientationType.VECTOR_XYZ;
                    load_prop.FlipOrientation = false;
                    break;
                case LinearDirectionType.LINEAR_DIRECTION_TREND_PLUNGE:
                    load_prop.OrientationType = LoadConditions.LoadOrientationType.TREND_PLUNGE;
                    load_prop.FlipOrientation = false;
                    break;
                case LinearDirectionType.LINEAR_DIRECTION_NORMAL:
                    load_prop.OrientationType = LoadConditions.LoadOrientationType.NORMAL;
                    load_prop.FlipOrientation = ld.FlipDirection;
                    break;
                case LinearDirectionType.LINEAR_DIRECTION_LOCAL_X:
                    load_prop.OrientationType = LoadConditions.LoadOrientationType.LOCAL_X;
                    load_prop.FlipOrientation = ld.FlipDirection;
                    break;
                case LinearDirectionType.LINEAR_DIRECTION_LOCAL_Y:
                    load_prop.OrientationType = LoadConditions.LoadOrientationType.LOCAL_Y;
                    load_prop.FlipOrientation = ld.FlipDirection;
                    break;
                case LinearDirectionType.LINEAR_DIRECTION_LOCAL_Z:
                    load_prop.OrientationType = LoadConditions.LoadOrientationType.LOCAL_Z;
                    load_prop.FlipOrientation = ld.FlipDirection;
                    break;
            }
            // Inner sector supports with FlipDirection set get the flip inverted once more, as for
            // bolts and liners.
            if (model?._bc_model is LORRAVIA.SectorBCModel && !model.isOnOuter() && ld.FlipDirection) {
                // dont flip during the stage, but flip for the model.
                load_prop.FlipOrientation = !load_prop.FlipOrientation;
            }
        }


        /// <summary>
        /// Chooses the property a support is applied with by its element type; None gives null,
        /// which makes ApplyBC use the support only for face splitting.
        /// </summary>
        private PropertyData GetProp(TDM.TestSequenceModel model) {
            PropertyData prop = null;
            switch (model.ent_type_) {
                case TDM.BCSType.Bolt:
                    prop = model.bolt_prop;
                    break;
                case TDM.BCSType.Liner:
                    prop = model.liner_prop;
                    break;
                case TDM.BCSType.Load:
                    prop = model.load_prop;
                    // The stored load is replaced by a new uniform load that keeps only the
                    // uniform magnitude of model.load_prop; model.load_prop must be a
                    // LoadConditions or the cast throws.
                    prop = new RS3LoadConditions(_proj) { LoadTypeIndex = LoadConditions.LoadType.UNIFORM, UniformLoad = { Magnitude = (prop as LoadConditions).UniformLoad.Magnitude } };
                    break;
                case TDM.BCSType.None:
                    break;
                default:
                    // Any other element type uses the stored load property as it is.
                    prop = model.load_prop;
                    break;
            }
            return prop;
        }

        /// <summary>
        /// Returns the highest install stage, and removal stage for removed supports, over all
        /// supports that have a BC model and are applied. Supports with ByRegion sync only
        /// count for the material sequence whose index equals SyncRegion.
        /// </summary>
        public static int GetMaxStageFromBC(TDM.TunnelDesignModel _TunnelDesign) {
            // Collects every TestSequenceModel across the design's sequences that is applied and
            // has a BC model.
            var result = 0;
            List<TDM.TestSequenceModel> bcss = new List<TDM.TestSequenceModel>();
            foreach (var x in _TunnelDesign.Sequences) {
                foreach (var y in x.Sequences) {
                    if (!(y is TDM.TestSequenceModel z && z.application_mode_ != TDM.TunnelBCApplication.None && z._bc_model != null)) {
                        continue;
                    }
                    bcss.Add(z);
                }
            }
            for (int i = 0; i < _TunnelDesign.Materials.MaterialSequences.Count; i++) {
                // A region with material sequences shifts each support by the first staging stage
                // of each sequence in turn.
                if (_TunnelDesign.Materials.MaterialSequences[i].MaterialSequence.Count > 0) {
                    for (int j = 0; j < _TunnelDesign.Materials.MaterialSequences[i].MaterialSequence.Count; j++) {
                        var instal_ids = _TunnelDesign.Materials.MaterialSequences[i].MaterialSequence[j].Staging;
                        foreach (var bc in bcss) {
                            if (bc.SyncRegion != i && bc.syncMode == TDM.SyncMode.ByRegion) {
                                continue;
                            }

                            int instal_shift = GetInstallStage(instal_ids);

                            int relative_shift = 0;
                            
                            int install_stage_id = bc.InstallStage + relative_shift + instal_shift;
                            // For example InstallStage 2, RemoveStage 3 and a first staging stage
                            // of 4 give install stage 6 and removal stage 9.
                            int remove_stage_id = bc.InstallStage + bc.RemoveStage + relative_shift + instal_shift;


                            result = Math.Max(install_stage_id, result);
                            if (bc.isRemoved) {
                                result = Math.Max(remove_stage_id, result);
                            }
                        }
                    }
                } else {
                    // A region with no material sequences counts every collected support with no
                    // shift, whatever its sync settings.
                    foreach (var bc in bcss) {
                        var mat_shift = 0;
                        var relative_shift = 0;
                        int install_stage_id = bc.InstallStage + relative_shift + mat_shift;
                        int remove_stage_id = bc.InstallStage + bc.RemoveStage + relative_shift + mat_shift;
                        result = Math.Max(install_stage_id, result);
                        if (bc.isRemoved) {
                            result = Math.Max(remove_stage_id, result);
                        }

                    }
                }
            }

            return result;
        }
        /// <summary>
        /// True when the id is that of the project's excavated material.
        /// </summary>
        bool isExcavationMaterial(string mat_id) {
            return mat_id == _proj.ExcavatedMaterialOb().ID;
        }
        /// <summary>
        /// Returns the stage of the first staging entry, or -1 when staging is empty.
        /// </summary>
        static int GetInstallStage(List<Tuple<int, string>> staging_bc) {
            for (int i = 0; i < staging_bc.Count;) {
                return staging_bc[i].Item1;
            }

            return -1;
        }
        /// <summary>
        /// Returns the stage of the first staging entry whose material is the excavated material,
        /// or int.MaxValue when none is.
        /// </summary>
        int GetRemoveStage(List<Tuple<int, string>> staging_bc) {
            for (int i = 0; i < staging_bc.Count; i++) {
                var stage_id = staging_bc[i].Item1;
                if (!isExcavationMaterial(staging_bc[i].Item2)) {
                    continue;
                }

                return stage_id;
            }
            return int.MaxValue;
        }
        /// <summary>
        /// Converts a support's relative stages into project stages. For example InstallStage 2,
        /// reference_stage 3 and a first staging stage of 1 give install stage 6; with RemoveStage
        /// 4 removal is stage 10, which becomes AFTER_LAST when the project has eight stages.
        /// </summary>
        BoundaryApplicationDuration GetDuration(TDM.TestSequenceModel model, int reference_stage, List<Tuple<int, string>> staging_bc) {

            var instal_shift = GetInstallStage(staging_bc);
            var result = BoundaryApplicationDuration.AllStages;
            var installationStageId = model.InstallStage + reference_stage + instal_shift;
            var removalStageId = model.InstallStage + model.RemoveStage + reference_stage + instal_shift;

            // An install index outside the project's stage list falls back to BEFORE_FIRST.
            if (installationStageId >= 0 && installationStageId < _proj.Stages.Count) {
                result.InstallationStage = _proj.Stages[installationStageId];
            } else {
                result.InstallationStage = RS3Stage.BEFORE_FIRST;
            }
            // Supports that are not removed, or whose removal index lies outside the stage list,
            // stay until AFTER_LAST.
            if (!model.isRemoved) {
                result.RemovalStage = RS3Stage.AFTER_LAST;
            } else if (removalStageId >= 0 && removalStageId < _proj.Stages.Count) {
                result.RemovalStage = _proj.Stages[removalStageId];
            } else {
                result.RemovalStage = RS3Stage.AFTER_LAST;
            }
            return result;

        }
    }


}
