/*
 * Turns the selected CAD geometry nodes into a tetrahedral volume mesh and then builds the
 * element, node, face, owner and quality tables from it. Mesh runs the stages in order: PreMesh
 * checks the external shell's triangle orientation and recomputes unreliable volumes, DoMesh
 * merges the nodes into one coloured surface mesh, refines it, tetrahedralises it and checks the
 * result, construct_maps converts the tetrahedra into elements and lookup maps, and PostMesh
 * finishes. The stages share state through _tm, _map, _fid2tri and _tetid2uid, which DoMesh fills
 * and construct_maps reads, so construct_maps depends on a successful DoMesh. Several stages start
 * parallel tasks that write separate results and are all awaited before those results are
 * combined.
 */
namespace LORRAVIA {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using CM2Interop;
    using CM2Util;
    using static CM2Util.Boolean;
    using EntityOperators;
    using EntityOperators.Map;
    using static Mesher3D;

    using devDept.Geometry;
    using devDept.Eyeshot;
    using devDept.Eyeshot.Entities;

    using static CM2Util.Misc;


    public class CM2IGLMesher : TetrahedralMesher {

        /// <summary>
        /// Tetrahedral mesh created inside DoMesh's meshing task; construct_maps later reads its
        /// output points, tetrahedra, domain lists, triangle-to-tet adjacency and per-tet quality.
        /// </summary>
        private TetraMesh _tm;

        /// <summary>
        /// Links geometry nodes, UIDs and face colours, set through ResolveConstraints' out
        /// parameter in DoMesh and read by every later mapping step.
        /// </summary>
        private FaceColouredBoundaryMap _map;

        /// <summary>
        /// Maps each (UID, face index) key to the set of input mesh triangles carrying it;
        /// construct_maps and mapAdditionalConstraintsToVolume read it directly and also invert it
        /// to get the keys of a given triangle.
        /// </summary>
        private KeyedHashset<(string, int), (int, int, int)> _fid2tri;

        /// <summary>
        /// Tetrahedron index to geometry UID, filled by the diagnostics step in DoMesh;
        /// construct_eid_uid_maps requires it and compares its size with the element map it
        /// produces.
        /// </summary>
        private Dictionary<int, string> _tetid2uid;

        /// <summary>
        /// Assigned only by the constructor that accepts mesh refinements; DoMesh uses it for
        /// boundary refinement and, when refinements exist, for volume refinement.
        /// </summary>
        private readonly BoundaryRefiner _refiner;

        /// <summary>
        /// Volumes with an absolute value below this count as zero: approximateVolume recomputes
        /// such nodes, and check_volume rejects an expected total below it before dividing by that
        /// total.
        /// </summary>
        private const double _min_volume = 1.0e-12;

        public CM2IGLMesher(Project                 proj,
                            IStagedProject          staged_proj,
                            CAD3DGraph              cad_geometry_graph,
                            List<GeometryNode>      geometry_nodes,
                            MeshSettings            mesh_settings,
                            MeshPreProcessingOptions preprocessing,
                            List<IMeshRefinement>   mesh_refinement = null) :
            base(proj, staged_proj, cad_geometry_graph, geometry_nodes, mesh_settings, preprocessing) {
            // The refinement list defaults to null and is passed on together with the settings.
            _refiner = new BoundaryRefiner(mesh_refinement, mesh_settings);
        }

        public CM2IGLMesher(Project                 proj,
                            IStagedProject          staged_proj,
                            CAD3DGraph              cad_geometry_graph,
                            MeshSettings            mesh_settings)
            : base(proj, staged_proj, cad_geometry_graph, mesh_settings) { }

        public override void addMeshFileVersion(SerialHierarchicalDocumentWithMetadata shDoc) {
            // Stamps the document with the mesher's version label and number so that saved meshes
            // record which mesher format they use.
            shDoc.addVersionMetadata(MESHER3D_FILE_VERSION_LABEL, MESHER3D_FILE_VERSION, "F3");
        }

        // Meshing

        public override bool Mesh(out string errmsg, GeomProcArgs gpa = null, RFCBackgroundWorker bw = null) {
            // Every Misc.Abort call below reports a percentage and optional message through this
            // callback, and a true result is treated as a request to stop with failure.
            var cb = GeomProcArgs.ProgressUpdateCallBack(bw);

            try {
                // A failed PreMesh has already filled errmsg from the normal check.
                if (!PreMesh(out errmsg, bw))
                    return false;

                // DoMesh sets errmsg itself; a cancellation at the 90% report returns with
                // whatever DoMesh left, which is empty after a successful run.
                if (!DoMesh(out errmsg, gpa, bw) || Misc.Abort(cb, 90, "Preparing Geometry > Meshing Done > Post-processing"))
                    return false;

                // When mapping fails, errmsg is still empty after a successful DoMesh, so the
                // result starts with two blank lines followed by the mapping error.
                if (!construct_maps(out var mapping_errs) || Misc.Abort(cb, 95, null)) {
                    errmsg += "\n\n" + mapping_errs;
                    return false;
                }

                if (!PostMesh(out var postemsg, bw)) {
                    // The post-processing message replaces any earlier text, with a generic text
                    // when it is empty.
                    errmsg = string.IsNullOrEmpty(postemsg) ? "Error in mesh post-processing" : postemsg;
                    return false;
                }
            }
            catch (Exception ex) when (ex is OutOfMemoryException ||
                                       ex is AggregateException ae &&
                                       ae.Flatten().InnerExceptions.Any(e => e is OutOfMemoryException)) {
                // The filter catches memory exhaustion raised directly or wrapped inside an
                // AggregateException from the awaited tasks, flattened so nested aggregates count
                // too; other exceptions propagate to the caller.
                errmsg = "Mesher has encountered a problem with memory usage";
                return false;
            }

            // Even after every stage succeeds, a cancellation at the final 100% report turns the
            // result into failure.
            return !Misc.Abort(cb, 100, null);
        }

        /// <summary>
        /// Short-circuit order matters: normals are checked only after the base checks pass, and
        /// volumes are recomputed only after normals pass; approximateVolume sets no message, so
        /// its failure leaves errmsg empty.
        /// </summary>
        protected override bool PreMesh(out string errmsg, RFCBackgroundWorker bw = null) =>
            base.PreMesh(out errmsg, bw) && validateNormalOfExternal(out errmsg, bw) && approximateVolume(bw);

        /// <summary>
        /// Recomputes the volume of solid nodes whose stored volume cannot be relied on: children
        /// of extrusions, NaN or near-zero volumes and primitive shapes. Returns false only when
        /// there are no nodes or the user cancels.
        /// </summary>
        protected bool approximateVolume(RFCBackgroundWorker bw = null) {
            if (_geometry_nodes == null)
                return false;

            var cb = GeomProcArgs.ProgressUpdateCallBack(bw);

            // Persistent surfaces are left out of every category because they bound no volume.
            var p = _geometry_nodes.Where(gn => !(gn is IPersistentSurface));

            var extrusion_geometries = p.Where(gn => gn.ParentOperation is ExtrusionNode);
            var gns = p.Where(gn => double.IsNaN(gn.Volume) || Math.Abs(gn.Volume) < _min_volume);
            var shape_geometries = p.Where(gn => gn is PrimitiveGeomNode);

            // Union removes duplicates, so a node that falls into several categories is
            // approximated only once.
            var geometry_throws_same_error = extrusion_geometries.Union(gns).Union(shape_geometries);

            if (!geometry_throws_same_error.Any())
                return true;

            // Posts the stage message; its cancellation result is ignored, so only the loop below
            // can stop the run.
            Misc.Abort(cb, -1, "Validating the external pieces");

            var i = 0;
            var ct = geometry_throws_same_error.Count();
            foreach (var gn in geometry_throws_same_error) {
                // Progress counts up to 100 over the nodes: with ct = 4 the reports are 25, 50, 75
                // and 100.
                if (Misc.Abort(cb, (int)((++i)*100.0/ct), null)) return false;
                gn.ApproximateVolume();
            }

            return true;
        }

        /// <summary>
        /// Makes the triangles of the first geometry node's mesh consistently oriented and flips
        /// them all when the check reports them reversed. Fails with a message when there is no
        /// graph or node, or no mesh to check.
        /// </summary>
        protected bool validateNormalOfExternal(out string errmsg, RFCBackgroundWorker bw = null) {
            errmsg = "";

            if (_cad_graph == null || _geometry_nodes == null || !_geometry_nodes.Any()) {
                errmsg = "There is no external for meshing";
                return false;
            }

            // The graph flag is read on the GUI thread when possible; a divided external skips the
            // orientation check entirely.
            if (RFCBackgroundWorker.RunOnGUIIfPossible(new Func<bool>(() => _cad_graph.IsExternalDivided), bw))
                return true;

            // Only the first node is checked, as the external.
            var gn = _geometry_nodes.First();
            var threed = gn?.Sub?.Mesh;
            if (threed == null) {
                errmsg = "The geometry type of external is not valid";
                return false;
            }

            // Orientation is made consistent first so that the single reverse decision below
            // applies correctly to every triangle.
            if (MeshUtility.AnyFlip(threed.Ts))
                MeshUtility.OrientTriangles(threed.Ts);

            if (!IsInsideVolumeCheckExtension.FlipOutward(threed.Input, out var reverseness)) {
                errmsg = "Error validating the triangle normals";
                return false;
            }

            // Every triangle is flipped together, which keeps the consistency established above.
            if (reverseness) {
                foreach (var t in threed.Ts)
                    MeshUtility.FlipNormal(t); //invert
            }

            return true;
        }

        /// <summary>
        /// Resolves constraints into one coloured surface mesh, then meshes it on a worker task
        /// while a second task checks the map, and finally assigns an owning solid to each
        /// tetrahedron.
        /// </summary>
        protected override bool DoMesh(out string errmsg, GeomProcArgs gpa = null, RFCBackgroundWorker bw = null) {
            errmsg = "";

            // Only MeshProcArgs carries the refinement set; any other argument type becomes null
            // and stops meshing here.
            var mpa = gpa as MeshProcArgs;

            if (_mesh_settings == null || mpa?.BRSet == null) {
                errmsg = "No user setting available for meshing";
                return false;

            }

            var pcb = GeomProcArgs.ProgressUpdateCallBack(bw);
            if (Misc.Abort(pcb, 5, "Preparing Geometry (Merging) ..."))
                return false;

            // No additional constraints are passed, so ResolveConstraints takes its plain
            // concatenation path; the coloured mesh is then trimmed of persistent surface parts
            // and replaced in place.
            if (!ResolveConstraints(_geometry_nodes, null, out var cm, out _map, pcb) ||
                !discardIPersistentSurfacePartsOutsideOfROI(cm, out cm, pcb)) {
                errmsg = "Error resolving constraints";
                return false;
            }

            if (_map?.VolumeIGNs == null || _map.UID2IGN == null) {
                errmsg = "Error preparing data for processing";
                return false;
            }

            var msg = new Messenger();
            var err = "";

            // Boundary refinement, tetrahedral meshing, checks and face mapping run as one task;
            // err is written only by this task and copied to errmsg after both tasks finish.
            var task_refine_boundary_and_mesh = Task.Factory.StartNew(() => {
                // The refiner receives the negated centre so meshing happens near the origin: with
                // a centre of (100, 0, 0), a point at (101, 0, 0) is meshed at (1, 0, 0) and moved
                // back by the translation after volume refinement.
                var bb_center = GetBoundingBoxCentre(cm.Vertices);

                // The refined mesh supplies the triangles, points and colour-to-index map used to
                // build the tetrahedral mesh.
                if (!_refiner.RefineBoundaries(cm, mpa.BRSet, out var brm, -1.0*bb_center, msg, pcb)) {
                    err = "Boundary refiner has run into an error";
                    return false;
                }
                _tm = new TetraMesh(brm.OMTs, brm.OPts) {
                    Settings = configure_mesh_setting(mpa.TSet, _mesh_settings)
                };
                // Kept on the mesh so later steps can turn domain indices back into colours.
                _tm.Colr2Idx = brm.Colr2Idx;

                if (Misc.Abort(pcb, 15, "Preparing Geometry > Meshing ..."))
                    return false;

                if (!_tm.Run(msg)) {
                    err = "Mesh has run into an error";
                    return false;
                }

                // The mesh is rejected only when both checks fail; a volume within 0.1% of the
                // expected total or an unenforced triangle area below 0.1% of the input area is
                // enough.
                if (!check_volume() && !check_area_of_unenforced_constraints()) {
                    err = "Mesh Error: Meshed volume and area do not match with inputs'";
                    return false;
                }

                if (_refiner.HasAnyMeshRefinement())
                    if (!_refiner.RefineVolume(_tm, -1.0*bb_center, msg, pcb)) {
                        err = msg.Msg;
                        return false;
                    }

                // go back to the old origin
                _tm.TranslateOPts(bb_center, 1.0);

                // The inverse of the colour-to-index map lets the map turn input triangles back
                // into (UID, face index) keys.
                if (!_map.FID2Tri(_tm.IMTs, brm.Colr2Idx?.InverseMap(), out _fid2tri)) {
                    err = "Mesh Error: Problem mapping geometries to meshed domains";
                    return false;
                }

                return true;
            });

            // This task only confirms that the map holds its volume data.
            var task_unenforced_constraints = Task.Factory.StartNew(() => {
                return _map?.VolumeIGN2FWNs != null;
            });

            // Result holds both booleans in task order; Wait rethrows task exceptions as an
            // AggregateException, which Mesh's filter handles when memory ran out.
            var tasks = Task.WhenAll(task_refine_boundary_and_mesh, task_unenforced_constraints);
            tasks.Wait();

            // If only the second task failed, err is still empty and so is the message.
            if (tasks.Result.Any(r => !r)) {
                errmsg = err;
                return false;
            }

            // Diagnostics need the triangle-to-face inverse of _fid2tri to check each element's
            // material.
            var diag = CM2IGLMeshDiagnostics.Create(_tm, _map, _fid2tri?.InverseMap());
            if (diag == null || Misc.Abort(pcb, -1, "Verifying material assignment of each element")) {
                errmsg += "\nError validating volume mesh";
                return false;
            }

            // Only solid nodes take part, so tetrahedra are assigned to volumes and never to
            // persistent surfaces.
            if (!diag.UpdateElementUIDMapping(_map.ESNs?.OfType<GeometryNode>().Where(gn => !(gn is IPersistentSurface)),
                                               out _tetid2uid, out var emsg, pcb)) {
                errmsg += string.IsNullOrEmpty(emsg) ? "Error mapping elements to solids" : emsg;
                return false;
            }

            // Success clears any text appended above.
            errmsg = "";

            return !Misc.Abort(pcb, -1, null);
        }

        /// <summary>
        /// Removes from the coloured mesh the parts of persistent surfaces that lie outside the
        /// region built from the map.
        /// </summary>
        protected bool discardIPersistentSurfacePartsOutsideOfROI(ColouredMesh cm_in, out ColouredMesh cm_out,
                                                                  Misc.UpdateProgressCallBack pcb = null) {
            // Starting with the input means the early true return hands the mesh on unchanged.
            cm_out = cm_in;

            if (_map?.IGN2Colr == null)
                return false;

            // Without any persistent surface there is nothing to trim.
            if (!_map.ESNs.Any(ign => ign is IPersistentSurface))
                return true;

            if (!_map.CreateROI(out var roi, null) || roi.Colrs == null)
                return false;

            // Colours owned by persistent surfaces are removed from the region's colour set before
            // trimming.
            roi.Colrs = new HashSet<int>(roi.Colrs.Except(_map.IGN2Colr.Where(kv => kv.Key is IPersistentSurface)
                                                          .SelectMany(kv => kv.Value)));

            List<IndexTriangle> trimmed_mts = null;
            List<Point3D> trimmed_pts = null;
            KeyedHashset<int, int> trim_colr_from_old = null;
            if (!VolumeSkin.Trim(roi, cm_in.Triangles, out trimmed_mts, cm_in.Vertices, out trimmed_pts,
                                 cm_in.Idx2Colr?.InverseMap(), out trim_colr_from_old, true, null, null))
                return false;

            // Trim returns new-to-old colour links; inverting them gives the colour map
            // ColouredMesh.Create expects.
            cm_out = ColouredMesh.Create(trimmed_mts, trimmed_pts, trim_colr_from_old.InverseMap());

            return cm_out != null;
        }

        /// <summary>
        /// Builds the boundary map from the geometry nodes and concatenates their surfaces into one
        /// coloured mesh; with additional constraints it also merges and trims the surfaces against
        /// the region shell. Either output may be null on failure.
        /// </summary>
        public static bool ResolveConstraints(IList<GeometryNode>     gns,
                                              IEnumerable<GeometryNode> iamcs, out ColouredMesh cm,
                                              out FaceColouredBoundaryMap map, Misc.UpdateProgressCallBack pcb = null) {
            cm = null;
            map = null;

            if (gns == null)
                return false;

            // Null or empty constraint lists both take the plain concatenation path.
            var is_iamcs = iamcs != null && iamcs.Any();

            // With constraints, the map also receives the instanced constraints and the UIDs of
            // every persistent surface among nodes and constraints.
            map = is_iamcs ?
                      FaceColouredBoundaryMap.Create(gns, iamcs.WhereInstanced(),
                                                     GeometryDivider.UIDsOfIPersistentSurface(gns.Concat(iamcs))) :
                      FaceColouredBoundaryMap.Create(gns);

            if (map?.IGNs == null || map.IGNs.Count == 0)
                return false;

            // Concatenation produces the triangles, points and colours of all nodes as one mesh.
            if (!map.CleanConcat(out var cm_mts, out var cm_pts, out var cm_colrs))
                return false;

            if (Misc.Abort(pcb, -1, null))
                return false;

            if (!is_iamcs)
                return (cm = ColouredMesh.Create(cm_mts, cm_pts, cm_colrs)) != null && map != null;

            if (!map.CreateROI(out var shell))
                return false;

            // Points are shifted to the bounding box centre for merging and the shell by the same
            // amount in the same direction: with an offset of (10, 20, 30), a point at (11, 20,
            // 30) becomes (1, 0, 0).
            var offset = GetBoundingBoxCentre(cm_pts);
            if (offset != null) {
                cm_pts = cm_pts.Select(pt => pt - offset).ToList();
                shell?.Translate(offset, -1.0);
            }

            KeyedHashset<int, int> cm_trim = null;
            if (!VolumeSkin.MergeAndTrim(shell, cm_mts, out cm_mts, cm_pts, out cm_pts, cm_colrs, out cm_trim,
                                         new IntersectSettings(default(IntersectSettings.Mode)), true, null, null, pcb))
                return false;

            // The inverse shift restores both points and shell to their original position.
            if (offset != null) {
                cm_pts = cm_pts.Select(pt => pt + offset).ToList();
                shell?.Translate(offset, 1.0);
            }

            // Merge and trim return colour links that are inverted into the colour map.
            cm_colrs = cm_trim.InverseMap();
            if (cm_colrs == null)
                return false;

            if (Misc.Abort(pcb, -1, null))
               return false;

            return (cm = ColouredMesh.Create(cm_mts, cm_pts, cm_colrs)) != null && map != null;
        }

        // Helpers

        private TetraSettings configure_mesh_setting(TetraSettings setting, MeshSettings user_setting) {
            // Without user settings no tetrahedral settings are produced.
            if (user_setting == null)
                return null;

            // A missing TetraSettings is replaced by a new one using the CM2TetMeshCLI engine.
            var result = setting ?? new TetraSettings(null) {
                TetraMesher = new CM2TetMeshCLI()
            };

            // These fixed values override any supplied settings; only the gradation comes from the
            // user's settings.
            result.Strict = false;
            result.SubDomainForcing = 1;

            result.MaxGradation = user_setting.ThreeDGradation;

            result.OptimLevel = 3;

            return result;
        }

        /// <summary>
        /// Passes when the triangles the mesher left unenforced cover a small fraction of the input
        /// surface area.
        /// </summary>
        private bool check_area_of_unenforced_constraints(double tol = 0.001) {
            var unenforced_tris = _tm?.UnEnforcedMTs;
            if (unenforced_tris == null)
                return false;

            // With nothing unenforced, the ratio is skipped.
            if (unenforced_tris.Count == 0)
                return true;

            // Volume (here area) check to make sure that all contraints are enforced
            if (!MeshUtility.Tri.GetArea(_tm.IMTs, _tm.IPts, out var ocA) ||
                !MeshUtility.Tri.GetArea(unenforced_tris, _tm.IPts, out var unA))
                return false;

            // With a total area of 1000 and 0.5 unenforced, the ratio is 0.0005, below the default
            // 0.001, so the check passes.
            return unA/ocA < tol;
        }

        /// <summary>
        /// Compares the mesher's total volume with the summed volumes of the solid nodes in the
        /// map.
        /// </summary>
        private bool check_volume(double tol = 0.001) {
            var meshtet = _tm?.TetraMesher;
            if (_map?.ESNs == null || meshtet == null)
                return false;

            var evol = 0.0;
            foreach (GeometryNode gn in _map.ESNs.OfType<GeometryNode>().Where(gn => !(gn is IPersistentSurface)))
                if (gn != null)
                    evol += gn.Volume;

            // Guards the relative error below against a zero or near-zero divisor.
            if (evol < _min_volume)
                return false;

            meshtet.Get(CM2TetMeshCLI.MeshDef.TotalVol, out double mvol);

            // With an expected 200 and a meshed 200.1, the relative error is 0.0005, within the
            // default 0.001.
            return Math.Abs(mvol-evol)/evol < tol;
        }

        /// <summary>
        /// Builds the elements and nodes first, because the three parallel mappings and the
        /// additional constraint step all need the tet-to-element map.
        /// </summary>
        private bool construct_maps(out string errmsg) {
            errmsg = "";
            if (_tm == null || _map == null)
                return false;

            var d2tets = _tm.Dom2Tets;

            if (!construct_elements_and_nodes(d2tets, out var tet2eid, out var edge2mid)) {
                errmsg = "Error constructing elements from mesh";
                return false;
            }

            var tri2tet = _tm.Tri2Tets;
            var tet2q = _tm.Tet2Q;
            // Only checks that the map holds the tables the mappings need.
            if (!populate_and_check_on_necessary_maps()) {
                errmsg = "Error getting the required data to construct the maps";
                return false;
            }

            var uid_err = "";
            var r1 = false;
            // Each task writes its own result flag and its own output fields; the flags are read
            // only after WaitAll returns.
            var task_mapping_uid = Task.Factory.StartNew(() => {
                r1 = construct_eid_uid_maps(tet2eid, out uid_err);
            });

            var r2 = false;
            var task_mapping_fid = Task.Factory.StartNew(() => {
                r2 = construct_fid_faces_and_eid_maps(tri2tet, tet2eid, edge2mid);
            });

            var r3 = false;
            var task_mapping_mq = Task.Factory.StartNew(() => {
                r3 = construct_mesh_quality_map(tet2q, tet2eid);
            });

            Task.WaitAll(task_mapping_uid, task_mapping_fid, task_mapping_mq);
            if (r1 && r2 && r3)
                return mapAdditionalConstraintsToVolume(_map, tri2tet, tet2eid, edge2mid, HasMidSideNodes ? 6 : 3);

            return false;
        }

        private bool populate_and_check_on_necessary_maps() {
            if (_map?.Colr2Mesh == null || _map.Colr2IGN == null || _map.VolumeIGNs == null || _map.IGN2Mesh == null)
                return false;

            return true;
        }

        private bool construct_elements_and_nodes(KeyedList<int, ValueTuple<int, int, int, int>> d2tet, out Dictionary<ValueTuple<int, int, int, int>, int> tet2eid,
                                                  out Dictionary<ValueTuple<int, int>, int> edge2mid) {

            tet2eid = null;
            edge2mid = null;

            var otn = _tm?.OPts;
            if (otn == null || otn.Count == 0)
                return false;

            // Becomes the node list, with null output points left out.
            _nodes = otn.Where(opt => opt != null)
                        .Select(opt => (opt as Point2D).Clone() as Point3D)
                        .ToList();

            // Tetrahedra from every domain are flattened into one sequence.
            var tets = d2tet?.Where(kv => kv.Value != null).SelectMany(kv => kv.Value);
            if (tets == null)
                return false;

            // The ten-node conversion also produces the edge-to-mid-side-node map; the four-node
            // path leaves it null.
            if(HasMidSideNodes)
                CM2IGLMesherExtension.ConvertTH10(tets, _nodes, out _elements, out tet2eid, out edge2mid);
            else
                CM2IGLMesherExtension.ConvertTH4(tets, _nodes, out _elements, out tet2eid);

            return _elements != null && tet2eid != null;
        }

        /// <summary>
        /// Fills the element-to-UID and UID-to-elements maps from _tetid2uid, replacing imprinted
        /// UIDs with their loaded ones.
        /// </summary>
        private bool construct_eid_uid_maps(Dictionary<ValueTuple<int, int, int, int>, int> tet2eid, out string msg) {
            msg = "";
            var tets = _tm?.Tets;
            if (tets == null || _tetid2uid == null || tet2eid == null)
                return false;

            _eID_to_uID = new Dictionary<int, string>(_elements.Count);
            _uID_to_eID = new Dictionary<string, HashSet<int>>(_map.UID2IGN.Count);

            var imprinted_geometry = _cad_graph.GetInverseImprintedGeometryMap();

            foreach (var kv in _tetid2uid) {
                // Indices outside the tetrahedron list, invalid tetrahedra and tetrahedra with no
                // element are skipped.
                if (!tets.IsValidReadOnlyCollectionIndex(kv.Key))
                    continue;

                var tet = tets[kv.Key];
                if (tet.IsInvalid() || !tet2eid.TryGetValue(tet, out var ele_id))
                    continue;

                var guid = kv.Value;
                if (imprinted_geometry != null && imprinted_geometry.TryGetValue(guid, out var loaded_guid))
                    guid = loaded_guid;

                if (!_uID_to_eID.TryGetValue(guid, out var eID))
                    _uID_to_eID.Add(guid, eID = new HashSet<int>());

                eID.Add(ele_id);

                // An element keeps the first UID it receives.
                if (!_eID_to_uID.ContainsKey(ele_id))
                    _eID_to_uID.Add(ele_id, guid);
            }

            // Succeeds only when every entry of _tetid2uid produced a distinct element; any
            // skipped entry makes the counts differ.
            return _eID_to_uID.Count == _tetid2uid.Count;
        }

        /// <summary>
        /// For each face key, converts its triangles into face node lists and records the elements
        /// on either side of each face.
        /// </summary>
        private bool construct_fid_faces_and_eid_maps(KeyedHashset<(int, int, int), (int, int, int, int)> tri2tet,
                                                      Dictionary<ValueTuple<int, int, int, int>, int> tet2eid,
                                                      Dictionary<(int, int), int> edge2mid) {
            if (_fid2tri == null || tri2tet == null || tet2eid == null || HasMidSideNodes && edge2mid == null)
                return false;

            // Capacity is the total number of triangles over all face keys.
            var cap = _fid2tri.Select(kv => kv.Value.Count).Sum();
            var num_face_nodes = HasMidSideNodes ? 6 : 3;

            _fID_to_faces = new Dictionary<(string, int), List<List<int>>>(cap);
            // Face node lists are compared with IntOrderEqualityComparer rather than by reference.
            _face_to_eID = new Dictionary<List<int>, List<int>>(cap, new IntOrderEqualityComparer());

            foreach (var kv1 in _fid2tri) {
                var fid = kv1.Key;

                if (fid.IsInvalid() || kv1.Value == null || kv1.Value.Count == 0)
                    continue;

                foreach (var tri in kv1.Value) {
                    // Triangles with no adjacent tetrahedra or no convertible node list are
                    // skipped.
                    if (!tri2tet.TryGetValue(tri, out var tets) ||
                        !CM2IGLMesherExtension.TriToIntArray(tri, num_face_nodes, HasMidSideNodes, edge2mid, out var faceNd))
                        continue;

                    var el = new List<int>();
                    foreach (var tet in tets) {
                        if (tet2eid.TryGetValue(tet, out var ele_id))
                            el.Add(ele_id);
                    }

                    if (el.Count == 0)
                        continue;

                    // A face shared by several keys keeps the element list it was first given.
                    if (!_face_to_eID.ContainsKey(faceNd))
                        _face_to_eID.Add(faceNd, el);

                    if (!_fID_to_faces.TryGetValue(fid, out var face_list))
                        _fID_to_faces.Add(fid, face_list = new List<List<int>>());

                    face_list.Add(faceNd);
                }
            }
            return true;
        }

        /// <summary>
        /// Stores one shape quality value per element, indexed by element id, with a range from the
        /// smallest and largest tetrahedron quality.
        /// </summary>
        private bool construct_mesh_quality_map(Dictionary<ValueTuple<int, int, int, int>, double> tet2q,
                                                Dictionary<ValueTuple<int, int, int, int>, int> tet2eid) {
            if (tet2q == null || tet2q.Count == 0 || tet2eid == null || tet2eid.Count == 0)
                return false;

            var num_qmd = 1;
            _quality_name = new List<string>(num_qmd) {"Shape Quality"};
            _quality_range = new List<Tuple<double, double>>(num_qmd);

            // One single-value list per element starts at zero, so elements without a quality
            // value read 0.
            _quality_measure = tet2eid.Select(kv => new List<double>(1) { 0.0 }).ToList();

            foreach (var kv in tet2eid) {
                var tri = kv.Key;

                if (tri.IsInvalid() || !tet2q.TryGetValue(tri, out var val))
                    continue;

                var ele_id = kv.Value;
                if (_quality_measure.IsValidIndex(ele_id))
                    _quality_measure[ele_id][0] = val;
            }

            _default_quality_range = new List<Tuple<double, double>>();
            // The range covers every tetrahedron in the quality map, including any not matched to
            // an element.
            _quality_range.Add(Tuple.Create(tet2q.Values.Min(), tet2q.Values.Max()));

            SetQualityDefaults();
            return true;
        }

        protected override void SetQualityDefaults() {
            // Default display range for the single quality measure.
            _default_quality_range.Add(new Tuple<double, double>(0, +0.1));
        }

        /// <summary>
        /// Gives faces of additional face constraints new face keys when every triangle of the face
        /// belongs only to that constraint, keyed by the UID of the volume elements beside them.
        /// </summary>
        protected virtual bool mapAdditionalConstraintsToVolume(BoundaryMap map,
                                                                KeyedHashset<(int, int, int), (int, int, int, int)> tri2tet,
                                                                Dictionary<ValueTuple<int, int, int, int>, int> tet2eid,
                                                                Dictionary<ValueTuple<int, int>, int> edge2mid,
                                                                int num_face_nodes) {

            // Only external leaves that are additional face constraints take part.
            var iamcs = _cad_graph?.getExternalGeometryLeaves()?.Cast<GeometryNode>()
                                  .Where(gn => gn is IAdditionalFaceConstraint);

            if (iamcs == null)
                return false;

            // With no such constraints there is nothing to map.
            if (!iamcs.Any())
                return true;

            var uid2ign = map?.UID2IGN?.ToDictionary(kv => kv.Key, kv => kv.Value);
            if (uid2ign == null)
                return false;

            var tri2fid = _fid2tri?.InverseMap();
            if (tri2tet == null || tri2fid == null || tet2eid == null)
                return false;

            // Only process iamcs
            var iamc_uids = new HashSet<string>(iamcs.Select(iamc => iamc?.UID).WhereInstanced());
            // Constraints without a UID are dropped; if none remain the step fails.
            if (!iamc_uids.Any())
                return false;

            // Face keys whose UID is one of the constraint UIDs.
            var facenodes_sources =
                _fid2tri.Where(kv => kv.Key.Item1 != null && kv.Value != null && iamc_uids.Contains(kv.Key.Item1));

            // Gather fids on the hard constraint for hard constraints (Self-constraint)
            var iamc2weak_inds = new KeyedHashset<string, (string, int)>();

            // A face key is used only when the keys of all its triangles collapse to exactly one
            // key with the constraint's own UID.
            foreach (var kv_fnodes in facenodes_sources) {
                // all faces within the hard constraint should have the scid: src_constraint_id
                var src_fids = new HashSet<(string, int)>();
                foreach (var tri in kv_fnodes.Value) {
                    if (tri2fid.TryGetValue(tri, out var fids))
                        src_fids.AddRange(fids);
                }

                // fids with a single valence pertaining to the hard constraint
                if (src_fids.Count == 0 || src_fids.Count != 1 || src_fids.First().Item1 != kv_fnodes.Key.Item1) continue;

                // Of selected faces, Self-constraint volumes on either side will be given the treatment
                foreach (var tri in kv_fnodes.Value) {
                    // Each adjacent tetrahedron with an element and an owning UID records that UID
                    // against the constraint face key.
                    if (!tri2tet.TryGetValue(tri, out var tets)) continue;

                    foreach (var tet in tets) {
                        if (!tet2eid.TryGetValue(tet, out var eid) || !_eID_to_uID.TryGetValue(eid, out var uid))
                            continue;
                        iamc2weak_inds.Add(uid, kv_fnodes.Key);
                    }
                }
            }

            // Create fake mesh for the faces
            if (iamc2weak_inds.Count > 0) {
                // Record global id offset for each constraint
                var uid2scIDOffset = new Dictionary<string, int>();
                // Each non-constraint node's offset is one past its largest source face id, so new
                // ids cannot clash with existing ones.
                foreach (var gn in _geometry_nodes.Where(gn => gn?.UID != null && !(gn is IAdditionalMeshConstraint))) {
                    if (!uid2scIDOffset.ContainsKey(gn.UID))
                        if (gn.Sub?.MTtoFace?.ReverseKeys is IEnumerable<int> src_ids) {
                            // Source ids {0, 1, 5} give an offset of 6.
                            var offset = src_ids.Max() + 1;
                            uid2scIDOffset.Add(gn.UID, offset);
                        }
                }

                // Make a new global constraint id for each weak face, and give them to the volumes on either side
                foreach (var kv_iamcface in iamc2weak_inds) {
                    // Keys here are volume UIDs; volumes without a recorded offset are skipped.
                    if (!uid2scIDOffset.TryGetValue(kv_iamcface.Key, out var scid))
                        continue;

                    foreach (var iamc_fid in kv_iamcface.Value) {
                        if (!_fid2tri.TryGetValue(iamc_fid, out var tris)) continue;

                        // Each face key gets a new id from the running counter: an offset of 6
                        // gives ids 6, 7 and so on.
                        var scfid = (kv_iamcface.Key, scid++); // Make new scid

                        foreach (var tri in tris) {
                            if (!CM2IGLMesherExtension.TriToIntArray(tri, num_face_nodes, HasMidSideNodes,
                                                                     edge2mid, out var scface))
                                continue;

                            // The new key collects the node lists of all triangles of the original
                            // face.
                            if (!_fID_to_faces.TryGetValue(scfid, out var fface))
                                _fID_to_faces.Add(scfid, fface = new List<List<int>>());

                            fface.Add(scface);
                        }
                    }
                }
            }

            // Returns true even when no faces qualified.
            return true;
        }
    }
}
