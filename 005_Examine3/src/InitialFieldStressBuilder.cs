/*
 * Computes an initial stress tensor for every mesh node, field point and joint point, at each
 * stage where that point's volume first receives a real material, from either a constant field
 * stress or a gravity field stress. Initialize must run first: it builds the staged-volume table,
 * the geometric tolerances, the spatial indexes and the vertical column intersections, and it adds
 * duplicate field points where one location touches several material zones.
 * CalculateInitialFieldStress then writes each point's `sc` entry per stage, reading shared state
 * such as Volumes, Nodes, FieldPoints, JointPoints and staged_volumes. ReadFromFile and
 * WriteToFile store the point lists and the duplicate table in matching order.
 */
using System;
using System.Collections.Generic;
using devDept.Geometry;
using devDept.Eyeshot.Entities;
using System.Linq;
using LORRAVIA;

namespace Examine3
{
    /// <summary>
    /// Adds initial-field-stress setup and calculation to the shared StressBuilder state. Each
    /// public step can stop early on cancellation, which leaves later state unset.
    /// </summary>
    public class InitialFieldStressBuilder : StressBuilder
    {
        public InitialFieldStressBuilder(Examine3Project project,
            LORRAVIA.RFCCancellationToken cancellationToken) :
            base(project, cancellationToken)
        {
        }

        /// <summary>
        /// Fills staged_volumes with (stage, volume index) pairs that mark where a volume's
        /// material should get an initial stress. Every volume is listed at the first stage. At a
        /// later stage a volume is listed only when its previous-stage material was empty or
        /// excavated and its current material is neither. For example, a volume excavated at stage
        /// 1 and backfilled at stage 2 gets the pair (stage 2, j).
        /// </summary>
        private void build_volume_initialization_info()
        {
            for (int i = 0; i < _project.Stages.Count; ++i)
            {
                Stage stage = _project.Stages[i];
                for (int j = 0; j < Volumes.Count; ++j)
                {
                    // Returning here leaves staged_volumes partly filled, so later lookups miss
                    // the stages that were never visited.
                    if (_cancellationToken.NullSafeCancellationRequested())
                    {
                        return;
                    }
                    string current_mat_id = Volumes[j].staged_mat_id[stage];
                    // Despite its name, this is true when the current material is empty or
                    // excavated, so the test below needs it to be false.
                    bool can_be_initial_vol = current_mat_id == "" || current_mat_id == _project.ExcavatedMaterialOb().ID;
                    bool is_initial_vol = i == 0;
                    if (i > 0)
                    {
                        string prev_mat_id = Volumes[j].staged_mat_id[_project.Stages[i - 1]];
                        is_initial_vol = prev_mat_id == "" || prev_mat_id == _project.ExcavatedMaterialOb().ID;
                    }
                    // At the first stage the material is not checked here;
                    // mat_appears_at_stage_for_vol_ind filters out empty and excavated materials
                    // later.
                    if (i == 0 ||
                        (is_initial_vol && !can_be_initial_vol))
                    {
                        staged_volumes.Add(new Tuple<Stage, int>(stage, j));
                    }
                }
            }
        }

        /// <summary>
        /// Returns true and outputs the material only when a solid material starts at this stage
        /// for the given volume index. An index inside Volumes counts only if it has an entry in
        /// staged_volumes. The index Volumes.Count stands for host rock and counts only at the
        /// first stage. Any other index, such as -1, yields no material.
        /// </summary>
        private bool mat_appears_at_stage_for_vol_ind(int vol_ind, Stage s, bool is_first_stage, out MaterialData mat)
        {
            string mat_id = "";
            if (vol_ind >= 0 && vol_ind < Volumes.Count)
            {
                // Tuple compares by value, so a newly built pair matches the stored one. This is a
                // linear search of the list.
                if (staged_volumes.Contains(new Tuple<Stage, int>(s, vol_ind)))
                {
                    mat_id = Volumes[vol_ind].staged_mat_id[s];
                }
            }
            else if (vol_ind == Volumes.Count)
            {
                if (is_first_stage)
                {
                    mat_id = HostRockMaterialID;
                }
            }
            mat = null;
            // Empty and excavated ids carry no stress. An id missing from UsedSolidMaterials also
            // leaves mat null and returns false.
            if (mat_id != "" && mat_id != _project.ExcavatedMaterialOb().ID)
            {
                mat = UsedSolidMaterials.Find(x => x.ID == mat_id);
            }
            return mat != null;
        }


        /// <summary>
        /// Builds the constant stress tensor for one material. A material with a custom field
        /// stress uses its own constant stress; any other material uses the project's. When no
        /// constant stress is set, it returns an all-zero StressComponents, and it returns null
        /// only when there is no project.
        /// </summary>
        private StressComponents constant_stress(MaterialData material)
        {
            StressComponents sc = new StressComponents();
            if (_project == null)
            {
                return null;
            }
            ConstantFieldStress constStress = _project.FldStress.ConstantStress;
            if (material != null && material.UseCustomFieldStress)
            {
                constStress = material.CustomFieldStress.ConstantStress;
            }
            if (constStress == null)
            {
                return sc;
            }
            double s1 = constStress.Sigma1;
            double s2 = constStress.Sigma2;
            double s3 = constStress.Sigma3;
            // The second principal direction is not stored. It is derived as the normalized cross
            // product of the sigma1 and sigma3 directions, which gives a right-handed, orthogonal
            // set when those two directions are perpendicular.
            double[] s1_dir = get_sigma_from_direction(constStress.Sigma1Orientation);
            double[] s3_dir = get_sigma_from_direction(constStress.Sigma3Orientation);
            Vector3D norm_d2 = Vector3D.Cross(new Vector3D(s1_dir[0], s1_dir[1], s1_dir[2]),
                new Vector3D(s3_dir[0], s3_dir[1], s3_dir[2]));
            norm_d2.Normalize();
            double[] s2_dir = { norm_d2.X, norm_d2.Y, norm_d2.Z };
            // Principal values are negated before the tensor is built, so positive input
            // magnitudes become negative tensor components, which is the same convention
            // gravity_stress uses.
            get_stress_tensor(-s1, -s2, -s3, s1_dir, s2_dir, s3_dir,
                out sc.sigxx, out sc.sigyy, out sc.sigzz, out sc.sigxy,
                out sc.sigxz, out sc.sigyz);

            sc.round_to_zero();
            return sc;
        }

        /// <summary>
        /// Assigns constant stress to nodes, then field points, then joint points, with one
        /// progress step per list. Only points whose volume's material starts at a stage get an
        /// entry for that stage. Tensors are cached per material, so each material's tensor is
        /// computed once and the same StressComponents object is shared by every point that uses
        /// it.
        /// </summary>
        private void constant_stress()
        {
            Dictionary<MaterialData, StressComponents> material_constant_stress = new Dictionary<MaterialData, StressComponents>();
            List<NodeData>[] stress_nodes = { Nodes, FieldPoints, JointPoints };
            for (int j = 0; j < stress_nodes.Count(); j++)
            {
                NotifyOfStepChange(j, stress_nodes.Count());
                // A null point list is skipped rather than causing an error.
                foreach (NodeData node_data in stress_nodes[j] ?? new List<NodeData>())
                {
                    if (_cancellationToken.NullSafeCancellationRequested())
                    {
                        return;
                    }
                    for (int i = 0; i < _project.Stages.Count; i++)
                    {
                        Stage stage = _project.Stages[i];
                        MaterialData material;
                        if (node_data.volume_ind != -1 &&
                            mat_appears_at_stage_for_vol_ind(node_data.volume_ind, stage, i == 0, out material))
                        {
                            StressComponents sc;
                            // The key is never null, because a true result from
                            // mat_appears_at_stage_for_vol_ind guarantees a material was found.
                            if (material_constant_stress.ContainsKey(material))
                            {
                                sc = material_constant_stress[material];
                            }
                            else
                            {
                                sc = constant_stress(material);
                                material_constant_stress[material] = sc;
                            }
                            // A null result, which happens when there is no project, is cached as
                            // well, so no entry is written for that material.
                            if (sc != null)
                            {
                                node_data.sc[stage] = sc;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gravity counterpart of the constant pass: same list order, progress steps and stage
        /// filter. Each qualifying point and stage is computed fresh by the overload below. There
        /// is no volume_ind == -1 guard because mat_appears_at_stage_for_vol_ind already returns
        /// false for -1.
        /// </summary>
        private void gravity_stress()
        {
            List<NodeData>[] stress_nodes = { Nodes, FieldPoints, JointPoints };
            for (int j = 0; j < stress_nodes.Count(); j++)
            {
                NotifyOfStepChange(j, stress_nodes.Count());
                foreach (NodeData node_data in stress_nodes[j] ?? new List<NodeData>())
                {
                    if (_cancellationToken.NullSafeCancellationRequested())
                    {
                        return;
                    }
                    for (int i = 0; i < _project.Stages.Count; i++)
                    {
                        Stage stage = _project.Stages[i];
                        MaterialData material;
                        if (mat_appears_at_stage_for_vol_ind(node_data.volume_ind, stage, i == 0, out material))
                        {
                            gravity_stress(node_data, stage, material);
                        }
                    }
                }
            }
        }

        //for static analysis initial stress, 
        //no groundwater is considered, presumably because the groundwater downstream of the excavation should be
        //playing a part in the initial stress field.
        protected void gravity_stress(NodeData node_data, Stage stage, MaterialData material)
        {
            // Builds one point's gravity stress tensor for one stage and stores it in
            // node_data.sc. It throws when the material, the project gravity stress, or a required
            // custom gravity stress is missing.
            if (material == null)
            {
                throw new ArgumentException("Null material passed during gravity stress construction");
            }

            StressComponents sc = new StressComponents();
            bool default_stress = !material.UseCustomFieldStress;
            GravityFieldStress fieldStress = new GravityFieldStress();
            if (_project?.FldStress?.GravityStress == null)
            {
                throw new ArgumentException("Found null project gravity field stress");
            }
            if (default_stress)
            {
                fieldStress.copyFrom(_project.FldStress.GravityStress);
            }
            else
            {
                if (material.CustomFieldStress?.GravityStress != null)
                {
                    fieldStress.copyFrom(material.CustomFieldStress.GravityStress);
                }
                else
                {
                    throw new ArgumentException("Found null material gravity field stress in a material specified to use custom field stress");
                }
            }
            // These three switches always come from the project-level gravity stress, even for a
            // material with a custom field stress, so every material follows the same depth method
            // and K0 setting.
            fieldStress.UseActualGroundSurface = _project.FldStress.GravityStress.UseActualGroundSurface;
            fieldStress.UseNonlinearVariableStressRatio = _project.FldStress.GravityStress.UseNonlinearVariableStressRatio;
            fieldStress.K0Condition = _project.FldStress.GravityStress.K0Condition;
            // Under the K0 condition the first horizontal direction is zeroed, and every
            // second-horizontal ratio and locked-in value is set equal to the first. Both
            // horizontal stresses then come out equal.
            fieldStress.SigmaH1Orientation.Trend = fieldStress.K0Condition ? 0.0 : fieldStress.SigmaH1Orientation.Trend;
            fieldStress.SigmaH1Orientation.Plunge = fieldStress.K0Condition ? 0.0 : fieldStress.SigmaH1Orientation.Plunge;
            fieldStress.SigmaH2LockedIn = fieldStress.K0Condition ? fieldStress.SigmaH1LockedIn : fieldStress.SigmaH2LockedIn;
            fieldStress.SigmaH2K2 = fieldStress.K0Condition ? fieldStress.SigmaH1K1 : fieldStress.SigmaH2K2;
            fieldStress.SigmaH2K2a = fieldStress.K0Condition ? fieldStress.SigmaH1K1a : fieldStress.SigmaH2K2a;
            fieldStress.SigmaH2K2b = fieldStress.K0Condition ? fieldStress.SigmaH1K1b : fieldStress.SigmaH2K2b;
            fieldStress.SigmaH2K2c = fieldStress.K0Condition ? fieldStress.SigmaH1K1c : fieldStress.SigmaH2K2c;
            double K1 = fieldStress.SigmaH1K1;
            double K2 = fieldStress.SigmaH2K2;
            double K3 = 0.0;
            double unit = fieldStress.UnitWeight;
            double gseElev = fieldStress.GroundSurfaceElevation;
            double[] left = get_sigma_from_direction(fieldStress.SigmaH1Orientation); //direction cosines array
            // The third principal value, the vertical stress, is paired with this direction. The
            // second horizontal stress is paired with the normalized cross product of the first
            // horizontal direction and this one.
            double[] forward = get_sigma_from_direction(null); //direction cosines array
            Vector3D yaw = Vector3D.Cross(new Vector3D(left[0], left[1], left[2]),
                new Vector3D(forward[0], forward[1], forward[2]));
            yaw.Normalize();
            double[] down = {yaw.X, yaw.Y, yaw.Z};
            double totaldepth = 0;
            if (fieldStress.UseActualGroundSurface)
            {
                // With the actual ground surface, the vertical stress is the weight of every
                // material segment above the point in this stage, and the depth is the total
                // column length.
                calc_vertical_stress(node_data, stage, out K3, out totaldepth, fieldStress);
            }
            else
            {
                // Otherwise the depth is measured from a flat ground surface elevation and clamped
                // at zero above it. For example, elevation 100, node Z 60 and unit weight 0.027
                // give depth 40 and K3 = 1.08.
                totaldepth = gseElev - node_data.pt.Z;
                totaldepth = totaldepth < 0 ? 0 : totaldepth;
                K3 = unit * totaldepth;
            }
            if (fieldStress.UseNonlinearVariableStressRatio)
            {
                // Nonlinear ratio K = a + b·depth^c. At zero depth with a negative exponent the
                // power would diverge, so only a is used there. For example, a = 0.5, b = 10, c =
                // -0.5 and depth 100 give 0.5 + 10·0.1 = 1.5.
                K1 = Math.Abs(totaldepth) < SMALL_DISTANCE_TOLERANCE && (fieldStress.SigmaH1K1c < 0.0) ?
                    fieldStress.SigmaH1K1a : fieldStress.SigmaH1K1a + 
                    fieldStress.SigmaH1K1b * Math.Pow(totaldepth, fieldStress.SigmaH1K1c);
                K2 = Math.Abs(totaldepth) < SMALL_DISTANCE_TOLERANCE && (fieldStress.SigmaH2K2c < 0.0) ?
                    fieldStress.SigmaH2K2a : fieldStress.SigmaH2K2a + 
                    fieldStress.SigmaH2K2b * Math.Pow(totaldepth, fieldStress.SigmaH2K2c);
            }
            // Horizontal stress = vertical stress × ratio + locked-in stress. For example, K3 =
            // 1.08, ratio 1.5 and locked-in 0.5 give 2.12.
            K1 = K3 * K1 + fieldStress.SigmaH1LockedIn;
            K2 = K3 * K2 + fieldStress.SigmaH2LockedIn;
            get_stress_tensor(-K1, -K2, -K3, left, down, forward,
                out sc.sigxx, out sc.sigyy, out sc.sigzz, out sc.sigxy, out sc.sigxz, out sc.sigyz);
            node_data.sc[stage] = sc;
        }

        /// <summary>
        /// Sums segment length × unit weight down the precomputed column in node_data.seg_vol,
        /// using each segment's material at the given stage. Segments with no volume (-1), an empty
        /// material or an excavated material add depth but no weight. For example, 10 of rock at
        /// 0.027 plus 5 excavated gives stress 0.27 and depth 15. Without a node or a project, both
        /// outputs stay zero.
        /// </summary>
        protected void calc_vertical_stress(NodeData node_data,
            Stage stage, out double vertical_stress, out double totaldepth, GravityFieldStress fieldStress)
        {
            vertical_stress = 0.0;
            totaldepth = 0.0;
            if (node_data != null && _project != null)
            {
                //segment vertical vs.same dirction but not overlapping
                foreach (DistInVol segvol in node_data.seg_vol)
                {
                    if (segvol.v != -1)
                    {
                        string mat_id = "";
                        // Volume index Volumes.Count is the host rock slot, the same convention
                        // used by mat_appears_at_stage_for_vol_ind and the field point setup.
                        if (segvol.v == Volumes.Count)
                        {
                            mat_id = HostRockMaterialID;
                        }
                        else
                        {
                            mat_id = Volumes[segvol.v].staged_mat_id[stage];
                        }
                        if (mat_id != "" && mat_id != _project.ExcavatedMaterialOb().ID)
                        {
                            MaterialData material = UsedSolidMaterials.Find(x => x.ID == mat_id);
                            if (material == null)
                            {
                                // Unlike mat_appears_at_stage_for_vol_ind, which just returns
                                // false, a material id that cannot be found is an error here.
                                throw new ArgumentException("Failed to find a valid material for a node during field stress construction");
                            }
                            // The unit weight comes from the field stress passed in, unless this
                            // segment's own material uses a custom field stress, in which case
                            // that material's unit weight applies.
                            double unit = fieldStress.UnitWeight;
                            if (material.UseCustomFieldStress)
                            {
                                if (material.CustomFieldStress?.GravityStress == null)
                                {
                                    throw new ArgumentException("Null custom field stress for material that specifies to use custom field stress");
                                }
                                unit = material.CustomFieldStress.GravityStress.UnitWeight;
                            }
                            double vs = segvol.dist * unit;
                            vertical_stress += vs;
                        }
                    }
                    totaldepth += segvol.dist; 
                }
            }
        }

        /// <summary>
        /// Returns one new NodeData for each given point, with an all-zero stress entry at the
        /// first stage only and no volume data. It needs at least one stage.
        /// </summary>
        public List<NodeData> generate_ground_surf_zero_stresses_list(List<Point3D> pts)
        {
            Dictionary<MaterialData, StressComponents> material_constant_stress = new Dictionary<MaterialData, StressComponents>();

            List<NodeData> gse_node_data = new List<NodeData>(pts.Count);
            foreach (Point3D p in pts)
            {
                NodeData gse_zeros = new NodeData();
                
                gse_zeros.sc[_project.Stages[0]] = new StressComponents();

                gse_zeros.pt = p;
                gse_node_data.Add(gse_zeros);
            }
            return gse_node_data;
        }

        public void Initialize()
        {
            // Progress runs through steps 0 to 7 of 8. A cancellation check follows each step and
            // returns at once, skipping everything after it.
            NotifyOfStepChange(0, 8);
            if (_cancellationToken.NullSafeCancellationRequested())
            {
                return;
            }

            // staged_volumes must be filled before CalculateInitialFieldStress, because
            // mat_appears_at_stage_for_vol_ind reads it.
            build_volume_initialization_info();

            NotifyOfStepChange(1, 8);
            if (_cancellationToken.NullSafeCancellationRequested())
            {
                return;
            }

            //compute the problem domain and determine the proper tolerances
            Point3D min = new Point3D(double.MaxValue, double.MaxValue, double.MaxValue);
            Point3D max = new Point3D(double.MinValue, double.MinValue, double.MinValue);

            //compute proper stress field tolerances based on a rough estimate of the domain size.
            double max_dist = double.MinValue;
            foreach (ZoneVol plotvol in Volumes)
            {
                if (_cancellationToken.NullSafeCancellationRequested())
                {
                    return;
                }
                min.X = Math.Min(plotvol.BoxMin.X, min.X);
                max_dist = Math.Max(max_dist, Math.Abs(min.X));
                min.Y = Math.Min(plotvol.BoxMin.Y, min.Y);
                max_dist = Math.Max(max_dist, Math.Abs(min.Y));
                min.Z = Math.Min(plotvol.BoxMin.Z, min.Z);
                max_dist = Math.Max(max_dist, Math.Abs(min.Z));

                max.X = Math.Max(plotvol.BoxMax.X, max.X);
                max_dist = Math.Max(max_dist, Math.Abs(max.X));
                max.Y = Math.Max(plotvol.BoxMax.Y, max.Y);
                max_dist = Math.Max(max_dist, Math.Abs(max.Y));
                max.Z = Math.Max(plotvol.BoxMax.Z, max.Z);
                max_dist = Math.Max(max_dist, Math.Abs(max.Z));
            }

            // Joint points are included in the bounds; nodes and field points are not.
            if (JointPoints != null)
            {
                foreach (NodeData jtp in JointPoints)
                {
                    if (_cancellationToken.NullSafeCancellationRequested())
                    {
                        return;
                    }
                    min.X = Math.Min(jtp.pt.X, min.X);
                    max_dist = Math.Max(max_dist, Math.Abs(min.X));
                    min.Y = Math.Min(jtp.pt.Y, min.Y);
                    max_dist = Math.Max(max_dist, Math.Abs(min.Y));
                    min.Z = Math.Min(jtp.pt.Z, min.Z);
                    max_dist = Math.Max(max_dist, Math.Abs(min.Z));

                    max.X = Math.Max(jtp.pt.X, max.X);
                    max_dist = Math.Max(max_dist, Math.Abs(max.X));
                    max.Y = Math.Max(jtp.pt.Y, max.Y);
                    max_dist = Math.Max(max_dist, Math.Abs(max.Y));
                    max.Z = Math.Max(jtp.pt.Z, max.Z);
                    max_dist = Math.Max(max_dist, Math.Abs(max.Z));
                }
            }

            if (_cancellationToken.NullSafeCancellationRequested())
            {
                return;
            }

            // The domain size is the diagonal of the combined box from volume boxes and joint
            // points.
            m_domain_size = min.DistanceTo(max);
            m_abs_toler = max_dist * DISTANCE_TOLERANCE; //tolerance for ray tracing and tetrahedron hull faces
            m_abs_small_toler = max_dist * SMALL_DISTANCE_TOLERANCE; //used for precision around geometry

            NotifyOfStepChange(2, 8);
            if (_cancellationToken.NullSafeCancellationRequested())
            {
                return;
            }

            //rtree precomputations
            if (volumes_rtree == null)
            {
                volumes_rtree = init_vol_tri_rtree();
            }
            if (_cancellationToken.NullSafeCancellationRequested())
            {
                return;
            }
            if (gsurf_rtree == null && _GroundSurf != null)
            {
                gsurf_rtree = init_gsurf_rtree();
            }

            NotifyOfStepChange(3, 8);
            if (_cancellationToken.NullSafeCancellationRequested())
            {
                return;
            }

            if (z_bounds == null)
            {
                z_bounds = get_z_bounds();
            }

            NotifyOfStepChange(4, 8);
            if (_cancellationToken.NullSafeCancellationRequested())
            {
                return;
            }

            // This runs before any column intersection below, which relies on the spatial data
            // prepared above.
            build_vertical_triangle_list();

            #region load_fields

            //get all material nodes and calculate their stress (balance the forces of the vertical stress of all the material layers)
            //can make this stress partition either K0 condition or not
            //also make an option to ignore groundwater or not
            //this should be ignored when using constant stress
            NotifyOfStepChange(5, 8);
            // Node columns are traced only for gravity stress, since constant stress needs only
            // each node's volume index.
            if (_project.FldStress.StressType == FieldStress.FieldStressType.FIELD_STRESS_GRAVITY)
            {
                for (int j = 0; j < Nodes.Count; ++j)
                {
                    if (_cancellationToken.NullSafeCancellationRequested())
                    {
                        return;
                    }
                    //these intersections and orientations can be saved and used later for field points and joint points
                    HashSet<int> vol_list1;
                    bool intersects_gsurf1;
                    bool is_external1;
                    // Only the segment list is kept; the other outputs are discarded for nodes.
                    Nodes[j].seg_vol = get_volume_intersections_from_pt(Nodes[j].pt, false, 
                        out vol_list1, out intersects_gsurf1, out is_external1);
                }
            }


            NotifyOfStepChange(6, 8);
            if (_cancellationToken.NullSafeCancellationRequested())
            {
                return;
            }
            // Field points are processed for both stress types; InitializeFieldPointNodes decides
            // per point whether to trace a column.
            if (FieldPoints != null)
            {
                InitializeFieldPointNodes(FieldPoints);
            }

            NotifyOfStepChange(7, 8);
            if (_cancellationToken.NullSafeCancellationRequested())
            {
                return;
            }
            if (JointPoints != null)
            {
                // Joint point columns are traced for both stress types.
                for (int j = 0; j < JointPoints.Count; j++)
                {
                    if (_cancellationToken.NullSafeCancellationRequested())
                    {
                        return;
                    }
                    //these intersections and orientations can be saved and used later for field points and joint points
                    HashSet<int> vol_list2;
                    bool intersects_gsurf2;
                    bool is_external2;
                    JointPoints[j].seg_vol = get_volume_intersections_from_pt(JointPoints[j].pt, false, out vol_list2, out is_external2, out intersects_gsurf2);
                }

            }
            #endregion
        }

        /// <summary>
        /// Gives each field point a volume and a column, and collects duplicates for points that
        /// touch more than one material zone. Duplicates are appended to FieldPoints only after the
        /// loop, so the loop never visits them and the original indices stay fixed. Cancellation
        /// returns before the append, so the duplicates collected so far are dropped.
        /// </summary>
        private void InitializeFieldPointNodes(List<NodeData> points)
        {
            List<NodeData> duplicate_filed_points = new List<NodeData>();
            for(int j = 0; j < points.Count; j++)
            {
                if (_cancellationToken.NullSafeCancellationRequested())
                {
                    return;
                }

                NodeData field_pt = points[j];
                // Under constant stress, a point that already has a volume skips tracing and goes
                // straight to duplication in the else branch.
                if (_project.FldStress.StressType == FieldStress.FieldStressType.FIELD_STRESS_GRAVITY ||
                    field_pt.volume_ind == -1)
                {
                    //for both gravity and constant because we
                    //  want to know whether the field point overlaps multiple material volumes
                    //  for both cases, we want to be able to output 
                    //  mohr columbs calcs for single and multi-material cases
                    //  and, we need to compute whether this is an external field point.
                    //  for multi-material cases, it does not matter whether
                    //  material A or material B is inside or outside
                    //  for mohr-columb column calculations. So, can reuse the above calcs
                    //  because the mohr column assumes a column of these material properties.

                    //get all field points and determine which ones correspond to the initial stress field
                    //these intersections and orientations can be saved and used later for field points and joint points
                    HashSet<int> vol_list3;
                    bool intersects_gsurf3;
                    bool is_external3;
                    //adding is_external3 so we can 
                    //remove field point materials for external field points and above gound surface
                    field_pt.seg_vol = get_volume_intersections_from_pt(field_pt.pt, true, out vol_list3, 
                        out is_external3, out intersects_gsurf3);

                    // When a ground surface exists and the column does not reach it, the point is
                    // stripped of its volume and column data. No material then appears for it at
                    // any stage, so it gets no stress.
                    if(_GroundSurf != null && !intersects_gsurf3)
                    {
                        //just clear the field point all together
                        //and all exernal points due to the gravity gradient gets ignored
                        field_pt.volume_ind = -1;
                        field_pt.multi_vol = null;
                        field_pt.seg_vol = null;
                    }
                    else if (field_pt.volume_ind != -1)
                    {
                        //already set as not computed stress, so just add it to the nodes
                        add_to_duplicate_field_points_list(duplicate_filed_points, j, field_pt, field_pt.multi_vol);
                    }
                    else if (field_pt.seg_vol.Count > 0)
                    {
                        //if we ran into a closed volume, then we must be internal, 
                        //the material is the internal volume otherwise it is the first volume encountered.
                        if (is_external3)
                        {
                            // External points take the host rock slot; internal points take the
                            // first volume the column meets.
                            field_pt.volume_ind = Volumes.Count;
                        }
                        else
                        {
                            field_pt.volume_ind = field_pt.seg_vol[0].v;
                        }
                        add_to_duplicate_field_points_list(duplicate_filed_points, j, field_pt, vol_list3);
                    }
                    else if (is_external_less && _GroundSurf == null)
                    {
                        //all field points outside show assume the host rock stress
                        field_pt.volume_ind = Volumes.Count;
                    }

                }
                else //constant with material at the point has already been mapped
                {
                    add_to_duplicate_field_points_list(duplicate_filed_points, j, field_pt, field_pt.multi_vol);
                }
            }

            if (duplicate_filed_points.Count > 0)
            {
                FieldPoints.AddRange(duplicate_filed_points);
            }
        }

        /// <summary>
        /// Creates one extra point at the same location for each volume in vol_list whose material
        /// zone differs from that of fp's own volume, and records (ind_fp, the kept volumes) in
        /// DuplicateFieldPointList. The record is added whenever vol_list is non-empty, even if no
        /// volume is kept. For example, fp in volume 2 with list {2, 5} and different zones for 2
        /// and 5 gives one copy with volume_ind 5 and the record (ind_fp, {5}).
        /// </summary>
        protected void add_to_duplicate_field_points_list(List<NodeData> duplicate_filed_points, int ind_fp, 
            NodeData fp, HashSet<int> vol_list)
        {
            if (vol_list != null && vol_list.Count > 0)
            {
                //create duplicated field point objects referencing the same field point at the same location
                //make sure they are actually in a different material otherwise do not duplicate them
                HashSet<int> vol_list_filt = new HashSet<int>();
                List<NodeData> dup_fps = new List<NodeData>(vol_list.Count);
                foreach (int vol in vol_list)
                {
                    if (Vol2Mzone[vol] != Vol2Mzone[fp.volume_ind])
                    {
                        NodeData dup_fp = new NodeData();
                        dup_fp.pt = fp.pt;
                        // The duplicate gets the same seg_vol reference as the original point
                        // rather than a copy of the list.
                        dup_fp.seg_vol = fp.seg_vol;
                        dup_fp.volume_ind = vol;
                        dup_fps.Add(dup_fp);
                        vol_list_filt.Add(vol);
                    }
                }
                DuplicateFieldPointList.Add(new Tuple<int, HashSet<int>>(ind_fp, vol_list_filt));
                duplicate_filed_points.AddRange(dup_fps);
            }
        }

        /// <summary>
        /// Must run after Initialize. Any stress type other than constant or gravity leaves every
        /// point unchanged.
        /// </summary>
        public void CalculateInitialFieldStress()
        {
            if (_project.FldStress.StressType == FieldStress.FieldStressType.FIELD_STRESS_CONSTANT)
            {
                constant_stress();
            }
            else if (_project.FldStress.StressType == FieldStress.FieldStressType.FIELD_STRESS_GRAVITY)
            {
                gravity_stress();
            }
        }

        public void ReadFromFile(LORRAVIA.SerialHierarchicalObjectElement shRootObject, LORRAVIA.SerialHierarchicalDocumentWithMetadata shDoc)
        {
            double version = shDoc.getVersionMetadata("EXAMINE3_FILE_VERSION");

            // Reading order must match WriteToFile exactly: nodes, field points, joint points,
            // then the duplicate table, each list preceded by its count.
            int num_nodes = shRootObject.ReadInt32();
            Nodes = new List<NodeData>(num_nodes);
            for (int i = 0; i < num_nodes; i++)
            {
                NodeData nd = new NodeData();
                nd.ReadFromFile(shRootObject, shDoc, _project);
                Nodes.Add(nd);
            }

            int num_fields = shRootObject.ReadInt32();
            FieldPoints = new List<NodeData>(num_fields);
            for (int i = 0; i < num_fields; i++)
            {
                NodeData nd = new NodeData();
                nd.ReadFromFile(shRootObject, shDoc, _project);
                FieldPoints.Add(nd);
            }

            int num_joints = shRootObject.ReadInt32();
            JointPoints = new List<NodeData>(num_joints);
            for (int i = 0; i < num_joints; i++)
            {
                NodeData nd = new NodeData();
                nd.ReadFromFile(shRootObject, shDoc, _project);
                JointPoints.Add(nd);
            }

            //only want to run this chunk if loading a file of specific version
            //otherwise, it can/will cause an out of range exception when reading newer files
            if (version >= 1.024)
            {
                // Files below this version have no duplicate table, and DuplicateFieldPointList is
                // left unchanged for them.
                int num_dup = shRootObject.ReadInt32();
                DuplicateFieldPointList = new List<Tuple<int, HashSet<int>>>(num_dup);
                for (int i = 0; i < num_dup; i++)
                {
                    int ind_fp = shRootObject.ReadInt32();
                    int set_size = shRootObject.ReadInt32();
                    // Each entry is stored as a field point index, then a set size, then that many
                    // volume indices.
                    HashSet<int> dup_list = new HashSet<int>(set_size);
                    for(int j = 0; j < set_size; j++)
                    {
                        dup_list.Add(shRootObject.ReadInt32());
                    }
                    DuplicateFieldPointList.Add(new Tuple<int, HashSet<int>>(ind_fp, dup_list));
                }                
            }

        }

        public LORRAVIA.SerialHierarchicalObjectElement WriteToFile(LORRAVIA.SerialHierarchicalObjectElement shRootObject,
            LORRAVIA.SerialHierarchicalDocumentWithMetadata shDoc)
        {
            // Nodes must be non-null. Null field point, joint point and duplicate lists are
            // written as a count of zero, so a reader rebuilds them as empty lists.
            shRootObject.Write(Nodes.Count);
            foreach (NodeData nd in Nodes)
            {
                nd.WriteToFile(shRootObject, shDoc);
            }
            shRootObject.Write(FieldPoints != null ? FieldPoints.Count : 0);
            if (FieldPoints != null)
            {
                foreach (NodeData nd in FieldPoints)
                {
                    nd.WriteToFile(shRootObject, shDoc);
                }
            }
            shRootObject.Write(JointPoints != null ? JointPoints.Count : 0);
            if (JointPoints != null)
            {
                foreach (NodeData nd in JointPoints)
                {
                    nd.WriteToFile(shRootObject, shDoc);
                }
            }
            // The duplicate table is written for every file, which matches reading only when the
            // file version metadata is at least the threshold ReadFromFile checks.
            shRootObject.Write(DuplicateFieldPointList != null ? DuplicateFieldPointList.Count : 0);
            if (DuplicateFieldPointList != null)
            {
                foreach(Tuple<int, HashSet<int>> dup in DuplicateFieldPointList)
                {
                    shRootObject.Write(dup.Item1);
                    shRootObject.Write(dup.Item2.Count);
                    foreach(int vol in dup.Item2)
                    {
                        shRootObject.Write(vol);
                    }
                }
            }

            return shRootObject;
        }
    }
}
