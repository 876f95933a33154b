/*
 * Builds per-element initial stresses for a staged 3D model from stress locations, per-stage
 * materials and ponded water loads. InitialFieldStressBuilder is used in a fixed order: Configure
 * first sets up the locations. When the mesh carries ponded water loads, Configure also casts a
 * ray along +Z from each location centre to record the nearest loaded face.
 * CalculateInitialFieldStress then walks the leaf NodeData, decides stage by stage whether a
 * stress is written, and appends either a constant field stress tensor or a gravity stress that
 * includes the ponded water value. StressBuilderForShansep sums layer thickness times the heaviest
 * body-loaded unit weight along a location's boundary intervals. StressLocation, NodeData and
 * StressComponents hold the shared state that these steps read and fill.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators;
using EntityOperators.Map;
using LORRAVIA;
using Dallatix.RTree;
using Serilog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace RS3
{
    /// <summary>
    /// Variant of StressBuilder whose stress is only a gravity stress without any ponded water
    /// contribution, and whose material lookup reads a geometry node's applied property for the
    /// stage.
    /// </summary>
    public class StressBuilderForRU : StressBuilder
    {
        public StressBuilderForRU(RS3Project project) : base(project)
        {
        }

        /// <summary>
        /// Returns null when there is no material, or when its initial element loading is neither
        /// BODY_FORCE_ONLY nor BOTH_FIELD_AND_BODY, so such elements get no stress record. The
        /// explicit ground surface flag is passed straight to gravity_stress.
        /// </summary>
        protected override StressComponents calculate(StressLocation location, NodeData node_data, MaterialData material, bool explicit_ground_surface_control)
        {
            StressComponents result = null;
            
            if (material != null)
            {
                if ((material.InitialConditions.InitialElementLoading == InitialElementLoading.BODY_FORCE_ONLY || material.InitialConditions.InitialElementLoading == InitialElementLoading.BOTH_FIELD_AND_BODY))
                {
                    if (_project.FldStress.StressType == FieldStress.FieldStressType.FIELD_STRESS_GRAVITY)
                    {
                        result = gravity_stress(location, node_data, material, explicit_ground_surface_control, 0.0);
                    }
                    else
                    {
                        // Any field stress type other than gravity yields an all-zero
                        // StressComponents rather than null, so a record is still produced.
                        result = new StressComponents();
                    }
                }
            }           
            return result;
        }

        /// <summary>
        /// Succeeds only when both arguments are present and the node's property for that stage is
        /// a MaterialData. Otherwise mat is null and the result is false.
        /// </summary>
        protected override bool getMaterial(GeometryNode gn, Stage stg, out MaterialData mat)
        {
            mat = null;
            if (gn != null && stg != null)
            {
                return (mat = gn.AppliedProperties[stg] as MaterialData) != null;
            }
            return false;
        }
    }
    /// <summary>
    /// Adds a vertical stress sum for SHANSEP strength on top of the common StressBuilder setup.
    /// Configure must run before calc_vertical_stress_shansep, because the sum reads
    /// shansepStrength whenever it finds a heavier material.
    /// </summary>
    public class StressBuilderForShansep : StressBuilder
    {
        /// <summary>
        /// Set only by Configure. It supplies the switch for material-dependent stress and the
        /// per-material vertical stress factors.
        /// </summary>
        private ShansepStrength shansepStrength;
        public StressBuilderForShansep(RS3Project project) : base(project)
        {
        }
        /// <summary>
        /// Stores the strength settings, then runs the base Configure with the same arguments that
        /// InitialFieldStressBuilder uses.
        /// </summary>
        public void Configure( ShansepStrength shansepStrength)
        {
            this.shansepStrength = shansepStrength;
            Configure(true, null);
        }
        /// <summary>
        /// Uses only the first stress location of element eID. If there is no location or no
        /// project, both outputs stay 0. Each boundary interval adds its thickness to totaldepth
        /// and adds thickness times unit weight times factor to vertical_stress.
        /// </summary>
        public void calc_vertical_stress_shansep(int eID, int stage_id, out double vertical_stress, out double totaldepth)
        {
            
            StressLocation location = Locations[eID].FirstOrDefault();

            vertical_stress = 0;
            totaldepth = 0;

            if (location != null && _project != null)
            {
                var stg = _project.Stages[stage_id];
                // Each key of the reverse map is one interval, a pair of values along the
                // location's depth. The ids mapped to it index _leaves, and each such leaf gives
                // the material found on that interval in this stage.
                foreach (var boundary in location.BoundaryDistance.Reverse.Select(v => v.Key))
                {
                    double max_unit_weight = 0;
                    double factor = 1;

                    // Among the materials on one interval, only the heaviest body-loaded one
                    // counts. If none qualifies, max_unit_weight stays 0, so the interval adds
                    // thickness to totaldepth but nothing to vertical_stress.
                    foreach (var boundary_id in location.BoundaryDistance.Reverse[boundary])
                    {
                        var cur_mat = _leaves[boundary_id].AppliedProperties[stg] as MaterialData;

                        if (cur_mat != null)
                        {
                            // Materials whose initial loading has no body force are skipped
                            // entirely, in the same way check_write_element_stress excludes them.
                            if (cur_mat.InitialConditions.InitialElementLoading != InitialElementLoading.BODY_FORCE_ONLY &&
                                cur_mat.InitialConditions.InitialElementLoading != InitialElementLoading.BOTH_FIELD_AND_BODY)
                            {
                                continue;
                            }

                            // The comparison is strictly greater, so when two materials have equal
                            // unit weight the first one found keeps its factor.
                            if (cur_mat.InitialConditions.UnitWeightToUse() > max_unit_weight)
                            {
                                max_unit_weight = cur_mat.InitialConditions.UnitWeightToUse();
                                factor = 1;
                                // The factor is reset to 1 for every new heaviest material. It is
                                // replaced only when material-dependent stress is on and a
                                // vertical stress point exists for that material's ID.
                                if(shansepStrength.UseMaterialDependantStress)
                                {
                                    ShansepVerticalStressPoints vspoint =  shansepStrength.VerticalStressPoints
                                    .Where(x => x.MaterialID == cur_mat.ID).FirstOrDefault();

                                    if(vspoint != null)
                                    {
                                        factor = vspoint.VerticalStressFactor;

                                    }
                                }

                              
                            }
                        }

                    }

                    // Thickness is the absolute gap between the interval ends, so their order does
                    // not matter. Example: an interval (10, 4) is 6 thick; with unit weight 20 and
                    // factor 0.5 it adds 60 to vertical_stress and 6 to totaldepth.
                    double boundary_total = Math.Abs(boundary.Item2 - boundary.Item1);
                    vertical_stress += (boundary_total) * max_unit_weight * factor;
                    totaldepth += boundary_total;
                }
            }
        }
    }
    /// <summary>
    /// Builds initial field stress for every leaf element and stage. Gravity stresses include a
    /// ponded water value taken from the nearest ponded water load found above each element centre.
    /// </summary>
    public class InitialFieldStressBuilder : StressBuilder
    {
        public InitialFieldStressBuilder(RS3Project project) : base(project)
        {

        }
        /// <summary>
        /// Order matters here: ConfigureNearestPondedWater reads the mesh and the project after the
        /// base configuration has run.
        /// </summary>
        public void Configure()
        {
            Configure(true, null);
            ConfigureNearestPondedWater();
        }
        /// <summary>
        /// First clears every stored calculation, then refills Calculations for the leaf NodeData.
        /// For each stage that check_write_element_stress selects, it adds one StressComponents.
        /// The leaves come from AllData under key -1; if Locations or AllData is missing, or that
        /// entry is absent, nothing is cleared or computed.
        /// </summary>
        public void CalculateInitialFieldStress()
        {
            List<NodeData> leaves = null;
            if (Locations != null && AllData != null)
            {
                leaves = AllData.Get(-1);
            }

            if (leaves == null) return;

            // Clearing covers every entry in AllData, not only the leaves, so stale results from
            // an earlier run never mix with new ones.
            foreach (var data in AllData.Values)
            {
                foreach (var d in data)
                {
                    d.Calculations.Clear();
                }
            }

            IMesh3D m3d = null;
            if (_project != null)
            {
                m3d = _project.GetFEMesh;
            }

            for (int i = 0; i < leaves.Count; i++)
            {
                int element_id = leaves[i].ElementID;

                List<StressLocation> locations = Locations.Get(element_id);
                StressLocation location = null;
                if (locations != null && locations.Any())
                {

                    // Only the first stress location of the element is used, for both the constant
                    // and the gravity paths.
                    location = locations.First();

                    // LocationAppliedInPW is null when no ponded water load existed at
                    // configuration time. In that case locationInPW stays null and the ponded
                    // water value stays 0.
                    List<StressLocation> locationsInPW = LocationAppliedInPW?.Get(element_id);
                    StressLocation locationInPW = null;
                    if (locationsInPW != null && locationsInPW.Count > 0)
                    {
                        locationInPW = locationsInPW.First();
                    }

                    var nd = leaves[i];

                    if (location != null && nd != null)
                    {
                        for (int stage_id = 0; stage_id < _project.Stages.Count; stage_id++)
                        {
                            var stg = _project.Stages[stage_id];
                            if (nd.StageMaterial.TryGetValue(stage_id, out var mat))
                            {
                                bool reset_stress = false;
                                bool write_this_element = false;

                                // This call decides both whether a record is written for this
                                // stage and the StageReset value stored on it.
                                check_write_element_stress(stage_id, nd, out write_this_element, out reset_stress);

                                if (write_this_element)
                                {
                                    // in order to calculate external ponded water loads on FL as a part of field stress
                                    double ponded_water_depth = 0.0;
                                    // The ponded water lookup needs the FE mesh and a nearest hit
                                    // recorded by distanceToPondedWaterLoad. Item1 of that hit is
                                    // the load node's UID, Item2 the hit point, and Item3 the
                                    // three vertices of the hit triangle.
                                    if (m3d != null && locationInPW != null &&
                                        locationInPW.NearestPondedWaterLoad != null)
                                    {
                                        var pw_id = locationInPW.NearestPondedWaterLoad.Item1;
                                        var node = _project.RS3ModelGraph.getNodeFromID(pw_id);

                                        LoadGeometryNode pw_loadGeoNode = null;
                                        // Each stage of the chain (load geometry node, its load
                                        // conditions, the PondedWaterLoad) is checked, so a node
                                        // of another kind leaves the value at 0.
                                        if (node != null && node is LoadGeometryNode)
                                        {
                                            pw_loadGeoNode = (node as LoadGeometryNode);
                                        }

                                        RS3LoadConditions pw_loadCond = null;
                                        if (pw_loadGeoNode != null)
                                        {
                                            pw_loadCond = (pw_loadGeoNode.ParentOperation as PropertyApplicatorNode).AppliedProperty as RS3LoadConditions;
                                        }

                                        PondedWaterLoad pw_load = null;
                                        if (pw_loadCond != null)
                                        {
                                            pw_load = pw_loadCond.Load as PondedWaterLoad;

                                        }

                                        // A non-null pw_load implies that pw_loadGeoNode and
                                        // pw_loadCond were both resolved, so both branches below
                                        // can use them.
                                        if (pw_load != null)
                                        {
                                            var point = locationInPW.NearestPondedWaterLoad.Item2;
                                            if (pw_load.isDerived())
                                            {
                                                var points = locationInPW.NearestPondedWaterLoad.Item3;
                                                // For a derived load, the value at the hit point is
                                                // interpolated from values at the hit triangle's
                                                // three vertices. Each vertex must map to an FE node
                                                // index through Vertex_To_NodeIdx.
                                                if (point != null && points != null && points.Count == 3)
                                                {
                                                    var node_indeces = new List<int>();
                                                    foreach(var pt in points)
                                                    {
                                                        int node_index = -1;
                                                        // A vertex with no node index is dropped, so fewer
                                                        // than three samples reach the count check below,
                                                        // and the value stays 0.
                                                        if(m3d.Vertex_To_NodeIdx.TryGetValue(pt, out node_index))
                                                        {
                                                            node_indeces.Add(node_index);
                                                        }
                                                    }

                                                    var node_data_for_PW_force = ComputeFileWriter.GetDerivedPondedWaterLoad(_project, pw_loadGeoNode, stg, node_indeces);
                                                    List<Tuple<Point3D, double>> input_data = null;
                                                    // Values are paired with points by position in
                                                    // node_indeces, and a sample is kept only when its
                                                    // node index has an entry in the returned map.
                                                    if (node_data_for_PW_force != null && node_data_for_PW_force.Keys.Count == 3)
                                                    {
                                                        input_data = new List<Tuple<Point3D, double>>();
                                                        for (int j = 0; j< node_indeces.Count; j++)
                                                        {
                                                            var ind = node_indeces[j];
                                                            double f;
                                                            if(node_data_for_PW_force.TryGetValue(ind, out f))
                                                            {
                                                                input_data.Add(new Tuple<Point3D, double>(points[j], f));
                                                            }
                                                        }
                                                    }
                                                    // Linear interpolation over the triangle runs only
                                                    // with exactly three samples; otherwise
                                                    // ponded_water_depth stays 0.
                                                    if(input_data!=null && input_data.Count == 3)
                                                    {
                                                        ponded_water_depth = (Interpolation.LinearInterpolation(input_data[0], input_data[1], input_data[2], point));
                                                    }
                                                }

                                            }
                                            else
                                            {

                                                // For a non-derived load, the staged change in
                                                // ponded water between the load's installation and
                                                // removal stages is evaluated at the hit point's
                                                // elevation.
                                                var app_duration = (pw_loadGeoNode.ParentOperation as PropertyApplicatorNode).Duration;



                                                var change = pw_loadCond.getChangeInStagedPondedWater(stg, app_duration.InstallationStage, app_duration.RemovalStage, true,
                                                                _project.GetElevationForLocation(point));
                                                if (change != null && change.Item1)
                                                {

                                                    // The stored value is the change's second item times
                                                    // the pore fluid weight, and only when the first
                                                    // item reports a change. Example: 2.0 with a pore
                                                    // fluid weight of 9.81 gives 19.62.
                                                    ponded_water_depth = change.Item2 * _project.GWSetting.PoreFluidWeight;
                                                }
                                            }

                                        }

                                        
                                    }

                                    StressComponents res = null;
                                    // The ponded water value is used only by the gravity path.
                                    // Constant field stress ignores it, and any other stress type
                                    // leaves res null, so no record is added.
                                    if (_project.FldStress.StressType == FieldStress.FieldStressType.FIELD_STRESS_CONSTANT)
                                    {
                                        if (mat != null)
                                        {

                                            // A block model constant field stress found at the
                                            // location centre takes precedence over the element's
                                            // own material. Either material uses the project-wide
                                            // constant stress unless it has UseCustomFieldStress
                                            // set.
                                            if (BlockModelInitialFieldStress.IsBlockModelConstantFieldStress(_project, location.Centre, mat, out var block_model_initfldstress_mat) && block_model_initfldstress_mat != null)
                                            {
                                                res = constant_stress(block_model_initfldstress_mat, !block_model_initfldstress_mat.UseCustomFieldStress);
                                            }
                                            else
                                            {
                                                res = constant_stress(mat, !mat.UseCustomFieldStress);
                                            }
                                        }
                                    }
                                    else if (_project.FldStress.StressType == FieldStress.FieldStressType.FIELD_STRESS_GRAVITY)
                                    {
                                        // The explicit ground surface flag is always false here.
                                        res = gravity_stress(location, nd, mat, false, ponded_water_depth);
                                    }

                                    if (res != null)
                                    {
                                        // The stage index and node ID are stamped on the record
                                        // after calculation, so the record can be matched to its
                                        // stage and node later.
                                        res.StageReset = reset_stress;
                                        res.StageID = stage_id;
                                        res.NodeID = nd.NodeID;
                                        nd.Calculations.Add(res);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Writes a record for stage 0 whenever the material is present, not excavated and
        /// body-loaded. For later stages it writes only when the stage's material differs from the
        /// previous stage's and ResetElementStressOnMaterialChange is set. Every path that sets
        /// write_this_element to true also sets stage_reset to false.
        /// </summary>
        private void check_write_element_stress(int stage_index, NodeData node_data, out bool write_this_element, out bool stage_reset)
        {

            write_this_element = false;
            stage_reset = true;

            // The defaults, no write and reset true, are what every early exit returns.
            if (node_data == null || stage_index < 0) return;

            node_data.StageMaterial.TryGetValue(stage_index, out var mat);
            // Excavated materials and materials without body force loading never receive an
            // initial stress.
            if (mat == null || mat.isExcavated || (mat.InitialConditions.InitialElementLoading != InitialElementLoading.BODY_FORCE_ONLY &&
                                                   mat.InitialConditions.InitialElementLoading != InitialElementLoading.BOTH_FIELD_AND_BODY))
            {
                return;
            }

            if (stage_index == 0)
            {
                write_this_element = true;
                stage_reset = false;
                return;
            }


            // A missing entry for the previous stage gives null, which counts as a material
            // change.
            node_data.StageMaterial.TryGetValue(stage_index - 1, out var mat_prev);

            if (mat != mat_prev && stage_index > 0 && mat.ResetElementStressOnMaterialChange)
            {
                write_this_element = true;
                stage_reset = false;
            }
        }

        /// <summary>
        /// Builds a constant stress tensor from three principal magnitudes and the orientations of
        /// sigma1 and sigma3. The sigma2 axis is derived from those two. Returns null only when the
        /// material or project is missing.
        /// </summary>
        private StressComponents constant_stress(MaterialData material, bool use_global)
        {
            var local_res = new StressComponents();

            if (local_res == null || material == null || _project == null)
            {
                return null;
            }

            // use_global selects the project-wide constant stress; otherwise the material's custom
            // field stress is used.
            ConstantFieldStress constant_field_stress = use_global ? _project.FldStress.ConstantStress : material.CustomFieldStress.ConstantStress;

            double abs_sigma1 = constant_field_stress.Sigma1;
            double abs_sigma2 = constant_field_stress.Sigma2;
            double abs_sigma3 = constant_field_stress.Sigma3;

            var sigma1_orientation_west_is_zero = get_sigma_from_direction(constant_field_stress.Sigma1Orientation);

            var sigma3_orientation_west_is_zero = get_sigma_from_direction(constant_field_stress.Sigma3Orientation);

            // The sigma2 axis is the cross product sigma1 × sigma3. Example: sigma1 along (0,0,1)
            // and sigma3 along (1,0,0) give (0,1,0).
            var third_direction = Vector3D.Cross(new Vector3D(sigma1_orientation_west_is_zero[0], sigma1_orientation_west_is_zero[1], sigma1_orientation_west_is_zero[2]),
                                                 new Vector3D(sigma3_orientation_west_is_zero[0], sigma3_orientation_west_is_zero[1], sigma3_orientation_west_is_zero[2]));

            third_direction.Normalize();

            // The derived axis goes in the middle direction slot, between the sigma1 and sigma3
            // directions, and all three magnitudes are passed negated.
            double[] third = new double[] { third_direction.X, third_direction.Y, third_direction.Z };

            // In compression +ve
            get_stress_tensor(-abs_sigma1, -abs_sigma2, -abs_sigma3, sigma1_orientation_west_is_zero, third, sigma3_orientation_west_is_zero, out local_res.sigxx, out local_res.sigyy,
                                        out local_res.sigzz, out local_res.sigxy, out local_res.sigxz, out local_res.sigyz);

            return local_res;
        }

        
        /// <summary>
        /// Stress locations used only for the ponded water search. Set by
        /// ConfigureNearestPondedWater when the mesh has ponded water loads; otherwise it keeps its
        /// previous value, initially null.
        /// </summary>
        public IndexedCollection<StressLocation> LocationAppliedInPW { get; protected set; }
        /// <summary>
        /// Recomputed on every read from the model graph's leaves. It keeps load geometry nodes
        /// whose applied load conditions have load type PONDED_WATER.
        /// </summary>
        public IList<LoadGeometryNode> PondedWaterLoadNodes
        {
            get
            {
                // A missing project, graph or leaf list makes the result null, which
                // ConfigureNearestPondedWater treats the same as an empty list.
                return _project?.RS3ModelGraph?.getLeaves(false)?
                    .OfType<LoadGeometryNode>()?
                    .Where(gn =>
                    {
                        var _pan = gn?.ParentOperation as PropertyApplicatorNode;
                        if (_pan != null)
                        {
                            var _rs3 = _pan.AppliedProperty as RS3LoadConditions;
                            if (_rs3 != null)
                                return _rs3.LoadTypeIndex == LoadConditions.LoadType.PONDED_WATER;
                        }
                        return false;
                    })?.ToArray();
            }
        }
        /// <summary>
        /// By default only element centres are configured and no element filter is passed on to
        /// ConfigureNodes.
        /// </summary>
        public void ConfigureNearestPondedWater (bool centre_only = true, List<int> element_ids = null)
        {
            var m3d = _project?.GetFEMesh;
            var pw_nodes = PondedWaterLoadNodes;

            // Without a mesh or any ponded water load, the method returns before touching
            // LocationAppliedInPW or any location.
            if (m3d == null || pw_nodes == null|| !pw_nodes.Any())
            {
                return;
            }

            LocationAppliedInPW = ConfigureNodes(m3d, centre_only, element_ids);

            distanceToPondedWaterLoad(pw_nodes, m3d);
        }
        
        /// <summary>
        /// Finds, for each ponded water location, the nearest ponded water face hit by a ray along
        /// +Z from its centre. The result is stored in NearestPondedWaterLoad. A location with no
        /// hit keeps its earlier value.
        /// </summary>
        protected void distanceToPondedWaterLoad(IEnumerable<LoadGeometryNode> pw_nodes, IMesh3D m3d)
        {
            if (LocationAppliedInPW?.Values == null || !LocationAppliedInPW.Values.Any() || pw_nodes==null || !pw_nodes.Any() || m3d == null || _project == null)
            {
                return;
            }

            // Collects mesh triangle indices per pair of source geometry UID and load node UID, so
            // each pair gets its own search tree below.
            KeyedHashset <Tuple <string, string>, int>  pw_indices_by_key = new KeyedHashset<Tuple<string, string>, int>();




            // Only loads applied on faces are used, and only face pieces with a valid RefID. Each
            // face is mapped back to its mesh triangles through the reverse face map.
            foreach (var gn in pw_nodes)
            {
                var _pan = gn?.ParentOperation as PropertyApplicatorNode;
                if (_pan?.SubEntityPieces != null &&
                    gn.AppliedOn == EntityLevel.FACE)
                {
                    foreach (var piece in _pan.SubEntityPieces.Where(
                        piece =>
                        {
                            return piece != null && piece.EntityLevel == EntityLevel.FACE;
                        }))
                    {
                        var src = piece.ViewIndependentNode;
                        if (src?.Sub?.MTtoFace != null && piece.RefID != -1)
                        {
                            foreach (var mt in src.Sub.MTtoFace.Reverse[(piece.RefID)])
                            {
                                pw_indices_by_key.Add(new Tuple<string, string>(src.UID, gn.UID), mt);
                            }
                        }
                    }
                }
            }

            // One R-tree per key, built over that key's triangles in the source geometry's input
            // mesh. A key whose geometry node has no mesh is skipped.
            var trees = new List< Tuple<Tuple<string, string>, Mesh, RTree<int>> >();

            foreach (var kvp in pw_indices_by_key)
            {
                var geo_id = kvp.Key.Item1;
                var mesh = (_project.RS3ModelGraph.getNodeFromID(geo_id) as GeometryNode)?.Sub?.Mesh?.Input;
                if (mesh != null)
                {
                    var tree = RTreeUtility.BuildTree(mesh.Triangles, kvp.Value, mesh.Vertices);
                    if (tree != null)
                    {
                        trees.Add(new Tuple<Tuple<string, string>, Mesh, RTree<int>>(kvp.Key, mesh, tree));
                    }
                }
            }
            
            // Runs in parallel over instanced locations. min_dist is local to each location, and
            // each iteration writes only to its own location.
            LocationAppliedInPW.Values.SelectMany(locs => locs).
                WhereInstanced().ToArray().AsParallel().ForAll(location =>
                {
                    // The query box comes from the location centre and _box_size_z; a null box
                    // leaves the location unchanged.
                    var rect = getRect(location.Centre, _box_size_z);

                    if (rect == null)
                    {
                        return;
                    }

                    // The nearest hit is tracked across all trees, so with several ponded water
                    // loads the closest face along the ray wins.
                    var min_dist = double.MaxValue;

                    for (int i = 0; i < trees.Count; i++)
                    {
                        var data = trees[i];
                        var key = data.Item1;
                        var mesh = data.Item2;
                        var tree = data.Item3;

                        // The tree query narrows the ray test to triangles overlapping the box.
                        // AxisZ is passed as the ray direction.
                        if (pondedWaterBoundaryDistance(location, Vector3D.AxisZ, mesh, tree.Intersects(rect), out var mt_index, out Point3D pt, out var dist)
                         && dist < min_dist )
                        {
                            var pts = MeshUtility.Vert.GetPoints(mesh.Triangles[mt_index],mesh.Vertices);
                            if (pts != null)
                            {
                                // The stored tuple holds the load node's UID, the hit point and
                                // the hit triangle's vertices, which CalculateInitialFieldStress
                                // reads in that order.
                                location.NearestPondedWaterLoad = new Tuple<string, Point3D, List<Point3D>>(key.Item2, pt, pts);
                                min_dist = dist;
                            }
                        }
                    }
                    
                });

            
        }
        
        /// <summary>
        /// Casts a ray from the location centre along the given direction against the listed
        /// triangles and keeps the closest hit. Example: hits 3 and 7 units from the centre keep
        /// the one at 3. Returns true only when some triangle was hit.
        /// </summary>
        protected static bool pondedWaterBoundaryDistance(StressLocation location, Vector3D negative_gravity, Mesh mesh, IList<int> mtids,
                                               out int mt_index, out Point3D pt, out double min_distance)
        {
            mt_index = -1;
            pt = null;
            min_distance = double.MaxValue;

            if (location?.Centre == null || negative_gravity == null || 
                mesh?.Triangles == null || mesh.Vertices== null || mtids == null || !mtids.Any())
            {
                return false;
            }


            Point3D start_pt = location.Centre;
            Vector3 start_vec = start_pt.to_vector3();




            // Triangle indices outside the mesh's triangle list are skipped rather than indexed.
            foreach (var mt in mtids.Where(mtid => mesh.Triangles.IsValidIndex(mtid)))
            {
                var tri = mesh.Triangles[mt];

                Vector3 vec = default(Vector3);
                if (LORRAVIAIntersection.ray_triangle(start_vec, negative_gravity.to_vector3(), mesh.Vertices[tri.V1].to_vector3(), mesh.Vertices[tri.V2].to_vector3(), mesh.Vertices[tri.V3].to_vector3(), out vec))
                {
                    var dist = vec.distance(start_vec);
                    if (dist < min_distance)
                    {
                        pt = vec.to_point3d();
                        mt_index = mt;
                        min_distance = dist;
                    }
                }
            }

            // All three outputs are checked, so false always comes with mt_index -1 and pt null.
            return (mt_index != -1) && (pt != null) && min_distance != double.MaxValue;
        }
    }
    /// <summary>
    /// One stress record for a node and stage: six tensor components plus further values, and the
    /// direction used as vertical. The constructor sets every number to 0 and the IDs to -1.
    /// </summary>
    public class StressComponents
    {
        public int NodeID;
        public int StageID;

        public double sigxx;
        public double sigyy;
        public double sigzz;
        public double sigxy;
        public double sigyz;
        public double sigxz;
        public double kh1;
        public double kh2;
        public double lockedIn1;
        public double lockedIn2;

        public Point3D H1Vector;
        public bool StageReset;
        public Vector3D VerticalStress;
        public StressComponents()
        {
            NodeID = -1;
            StageID = -1;
            sigxx = 0;
            sigyy = 0;
            sigzz = 0;
            sigxy = 0;
            sigyz = 0;
            sigxz = 0;
            kh1 = 0;
            kh2 = 0;
            lockedIn1 = 0;
            lockedIn2 = 0;
            H1Vector = new Point3D(0, 0, 0);
            StageReset = false;
            // The default vertical direction points down the Z axis.
            VerticalStress = new Vector3D(0, 0, -1);
        }

        /// <summary>
        /// Copies every field from other; the point and the vector are rebuilt as new instances, so
        /// later changes to other's objects do not reach this record. other and both of its objects
        /// must not be null.
        /// </summary>
        public void Copy(StressComponents other)
        {
            NodeID = other.NodeID;
            StageID = other.StageID;
            sigxx = other.sigxx;
            sigyy = other.sigyy;
            sigzz = other.sigzz;
            sigxy = other.sigxy;
            sigyz = other.sigyz;
            sigxz = other.sigxz;
            kh1 = other.kh1;
            kh2 = other.kh2;
            lockedIn1 = other.lockedIn1;
            lockedIn2 = other.lockedIn2;
            H1Vector = new Point3D(other.H1Vector.X, other.H1Vector.Y, other.H1Vector.Z);
            StageReset = other.StageReset;
            VerticalStress = new Vector3D(other.VerticalStress.X, other.VerticalStress.Y, other.VerticalStress.Z);
        }
    }


    /// <summary>
    /// A point with an integer ID; both are set once in the constructor.
    /// </summary>
    public class ProbeLocation
    {
        public ProbeLocation(Point3D centre, int id)
        {

            Centre = centre;
            ID = id;
        }

        public Point3D Centre { get; private set; }
        public int ID { get; private set; }

    }


    /// <summary>
    /// A probe point that also holds its boundary intervals, their summed length, and the nearest
    /// ponded water hit found by distanceToPondedWaterLoad.
    /// </summary>
    public class StressLocation : ProbeLocation
    {
        public StressLocation(Point3D centre, int id) : base(centre, id)
        {

            // The nearest ponded water hit starts as null and stays null until a ray search finds
            // a hit.
            BoundaryDistance = new MtoN<int, Tuple<double, double>>();
            NearestPondedWaterLoad = null;
        }

        /// <summary>
        /// Set only by UpdateTotal; it stays 0 until that runs.
        /// </summary>
        public double Total { get; private set; }

        /// <summary>
        /// Maps boundary ids to depth intervals. Reverse maps each interval to the ids on it, and
        /// the builders read it that way.
        /// </summary>
        public MtoN<int, Tuple<double, double>> BoundaryDistance { get; private set; }

        public Tuple<string, Point3D, List<Point3D>> NearestPondedWaterLoad { get; set; }


        /// <summary>
        /// Sums the absolute length of each interval. Example: (0,3) and (5,3) give 3 + 2 = 5. When
        /// Reverse is null, Total keeps its old value.
        /// </summary>
        public void UpdateTotal()
        {
            if (BoundaryDistance.Reverse != null)
            {
                Total = 0;

                var boundaries = BoundaryDistance.Reverse.Select(v => v.Key);
                var count = boundaries.Count();
                for (int i = 0; i < count; i++)
                {
                    Total += Math.Abs(boundaries.ElementAt(i).Item2 - boundaries.ElementAt(i).Item1);
                }

            }
        }

        /// <summary>
        /// Recomputes Total, then compares it with exact equality and no tolerance.
        /// </summary>
        public bool CheckDistance(double input)
        {
            UpdateTotal();
            return Total == input;
        }

    }



    /// <summary>
    /// Per-node data for one element: its material for each stage, and the stress records produced
    /// for it.
    /// </summary>
    public class NodeData
    {

        public NodeData(int element_id, int node_id)
        {
            NodeID = node_id;
            ElementID = element_id;
            Calculations = new List<StressComponents>();
            StageMaterial = new Dictionary<int, MaterialData>();
        }

        /// <summary>
        /// Keyed by stage index. CalculateInitialFieldStress looks up each stage from 0 to the
        /// stage count, and check_write_element_stress also reads the previous stage.
        /// </summary>
        public Dictionary<int, MaterialData> StageMaterial { get; private set; }
        public int NodeID { get; private set; }
        public int ElementID { get; private set; }
        /// <summary>
        /// Cleared and refilled on each run of CalculateInitialFieldStress, with at most one record
        /// per stage.
        /// </summary>
        public List<StressComponents> Calculations { get; private set; }
    }

    public class StageMaterial
    {

        public StageMaterial(List<Tuple<int, MaterialData>> stage_and_material_data)
        {
            if (stage_and_material_data != null && stage_and_material_data.Any())
            {
                foreach (var data in stage_and_material_data)
                {
                }
            }
        }

    }
}
