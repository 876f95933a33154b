/*
 * Computes initial gravity-driven field stresses at finite-element mesh locations of a project.
 * Configure gathers the non-construction external volume leaves, builds Locations (element centres
 * or element nodes) and AllData (the material each location has in each stage), then distanceMap
 * casts a ray along +Z from every location through the leaves' surface meshes and records the
 * depth intervals that lie inside each leaf. CalculateStress matches each requested node, stage
 * and material to a NodeData and hands the first location to calculate. By default that builds the
 * stress from the project's gravity field settings, with depth taken either from a fixed ground
 * elevation or from the recorded intervals weighted by unit weight. Configure must run first;
 * before it, Locations and AllData are null and CalculateStress returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;
using devDept.Eyeshot.Entities;
using EntityOperators;
using EntityOperators.Map;
using LORRAVIA;

using Dallatix.RTree;

using RFCCollections;

#region rocmath
using Real = System.Double;
using Vector3 = devDept.Geometry.Vector3D;
using Vector2 = devDept.Geometry.Vector2D;
using Point3 = devDept.Geometry.Point3D;
using Point2 = devDept.Geometry.Point2D;
using Location = RS3.StressLocation;
#endregion

namespace RS3
{
    public class StressBuilder
    {
        /// <summary>
        /// Sentinel node index that stands for the element centre: ConfigureData uses it in place
        /// of real node indices in centre-only mode.
        /// </summary>
        public const int ELEMENT_CENTRE = -1;
        /// <summary>
        /// One tolerance shared by three tests: the R-tree query box padding, the point-in-triangle
        /// test, and the face-normal sign tests in elemmentToBoundaryDistance.
        /// </summary>
        private const double _material_distance_intersection_tolerance = 1.0e-6;

        protected RS3Project _project;

        /// <summary>
        /// Z extent of the external shell's bounding box; getRect reaches ten times this far above
        /// each location so the ray query covers the whole model.
        /// </summary>
        protected double _box_size_z;

        /// <summary>
        /// Index order matters: BoundaryDistance stores positions in this list, and
        /// calc_vertical_stress reads materials back through those same positions.
        /// </summary>
        protected List<GeometryNode> _leaves;

        protected IList<MaterialData> _usedBlockMaterials;
        protected bool _isAnyBlockMaterialApplied;

        public StressBuilder(RS3Project project)
        {
            _project = project;
            // Any null along the chain yields an empty list rather than null, so
            // InitBlockModelParameters and the block-model check always get a list.
            _usedBlockMaterials = _project?.UsedProperties?.OfType<MaterialData>()?.Where(m => m.IsBlockModel)?.ToList() ?? new List<MaterialData>();
            // Must follow the assignment above, since it reads _usedBlockMaterials.
            InitBlockModelParameters();
        }

        #region node/element configurator
        public static IndexedCollection<Location> ConfigureNodes(IMesh3D m, bool centre_only = true, List<int> element_ids = null)
        {
            if (m == null)
            { return null; }

            // && binds tighter than ||, so this rejects a missing element list only when no ids
            // are given, and a missing node list only when node locations are wanted.
            if (element_ids == null && m.Elements == null || !centre_only && m.Nodes == null)
            { return null; }

            var locs = new IndexedCollection<Location>();

            // Duplicate requested ids are dropped; any single bad id or element makes the whole
            // call return null instead of a partial collection.
            foreach (var id in element_ids != null ? element_ids.Distinct() : Enumerable.Range(0, m.Elements.Count))
            {
                if (!m.Elements.IsValidReadOnlyCollectionIndex(id))
                { return null; }
                var element = m.Elements[id];
                if (element == null)
                { return null; }

                if (centre_only)
                {
                    var centre = m.GetElementCentre(id);
                    if (centre == null)
                    { return null; }
                    // In centre mode each location is keyed by its element id.
                    locs.AddItem(id, new Location(centre, id));
                }
                else
                {
                    foreach (var n in element)
                    {
                        if (!m.Nodes.IsValidReadOnlyCollectionIndex(n))
                        { return null; }
                        // Keyed by node index; a node shared by several elements is added once per
                        // element, so Get can return several entries for one key.
                        locs.AddItem(n, new Location(m.Nodes[n], n));
                    }
                }
            }

            return locs;
        }

        public IndexedCollection<NodeData> ConfigureData(IMesh3D m, bool centre_only = true, List<int> element_ids = null)
        {
            if (m == null || _project == null)
            { return null; }

            if (element_ids == null && m.Elements == null || !centre_only && m.Nodes == null)
            { return null; }

            // Maps geometry node UIDs to external volume leaves; an element whose UID is absent
            // makes the whole result null.
            var dict = _project.GeomGraph?.UID2ExternalVolumeLeafNode();
            if (dict == null || !dict.Any())
            { return null; }

            var data = new IndexedCollection<NodeData>();
            foreach (var id in element_ids != null ? element_ids.Distinct() : Enumerable.Range(0, m.Elements.Count))
            {
                if (!m.Elements.IsValidReadOnlyCollectionIndex(id))
                { return null; }
                var element = m.Elements[id];
                if (element == null)
                { return null; }

                var key = m.GetGeometryNodeUID(id);
                if (string.IsNullOrEmpty(key) || !dict.TryGetValue(key, out GeometryNode gn))
                { return null; }

                // With centre_only the loop runs once with ELEMENT_CENTRE as n, so each record is
                // added under that key rather than the element id.
                foreach (var n in !centre_only ? element : ELEMENT_CENTRE.GetEnumerable())
                {
                    var node = new NodeData(id, n);
                    // Stage indices are positions in _project.Stages; stages with no material on
                    // the leaf are left out of StageMaterial.
                    for (var i = 0; i < _project.Stages.Count; i++)
                    {
                        if (getMaterial(gn, _project.Stages[i], out MaterialData mat))
                        { node.StageMaterial.Add(i, mat); }
                    }
                    data.AddItem(n, node);
                }
            }

            return data;
        }

        /// <summary>
        /// Succeeds only when the leaf has a property for this stage and that property is a
        /// MaterialData.
        /// </summary>
        protected virtual bool getMaterial(GeometryNode gn, Stage stg, out MaterialData mat)
        {
            mat = null;
            if (gn != null && stg != null && gn.AppliedProperties.TryGetValue(stg, out PropertyData prop))
            { return (mat = prop as MaterialData) != null; }
            return false;
        }

        public virtual void Configure(bool centre_only = true, List<int> element_ids = null)
        {
            var m = _project?.GetFEMesh;
            if (m == null)
            { return; }

            var box_size = _project.RS3ModelGraph?.ExternalShell?.BoxSize;
            if (box_size == null)
            { return; }

            // Construction-role leaves are excluded so they contribute no boundary intervals or
            // unit weight.
            _leaves = _project.RS3ModelGraph.getExternalVolumeLeaves().Where(g => !CAD3DGraph.IsConstructionRole(g.Role)).ToList();
            if (_leaves == null || !_leaves.Any())
            { return; }

            _box_size_z = box_size.Z;

            // _leaves and _box_size_z are set before this point because distanceMap, called last,
            // depends on both and on Locations.
            Locations = ConfigureNodes(m, centre_only, element_ids);
            AllData = ConfigureData(m, centre_only, element_ids);

            distanceMap();
        }

        /// <summary>
        /// Override point for other stress models; the default is pure gravity stress.
        /// </summary>
        protected virtual StressComponents calculate(Location location, NodeData node_data, MaterialData material, bool explicit_ground_surface_control)
        {
            return gravity_stress(location, node_data, material, explicit_ground_surface_control);
        }

        /// <summary>
        /// Each tuple is (node or element key, stage index, material). Returns null if the list is
        /// null or Configure has not built both collections.
        /// </summary>
        public Dictionary<int, StressComponents> CalculateStress(List<Tuple<int, int, MaterialData>> node_stg_and_materials, bool explicit_ground_surface_control = true)
        {
            Dictionary<int, StressComponents> results = null;
            if (node_stg_and_materials == null)
            { return results; }

            if (Locations != null && AllData != null)
            {
                results = new Dictionary<int, StressComponents>();
                foreach (var tup in node_stg_and_materials)
                {
                    var node_id = tup.Item1;
                    var stg_id = tup.Item2;
                    var material = tup.Item3;

                    var data = AllData.Get(node_id);
                    if (data == null || !data.Any())
                    { continue; }

                    NodeData node = null;
                    foreach (var gd in data)
                    {
                        // Picks the first NodeData whose material for this stage equals the
                        // requested one; if none matches, node stays null and gravity_stress
                        // returns null, so the tuple yields no result.
                        if (gd.StageMaterial.ContainsKey(stg_id))
                        {
                            var stg_mat = gd.StageMaterial[stg_id];
                            if (stg_mat != null && stg_mat == material)
                            {
                                node = gd;
                                break;
                            }
                        }
                    }

                    var locs = Locations.Get(node_id);
                    if (locs == null || !locs.Any())
                    { continue; }
                    // Only the first location under the key is used, even when a shared node has
                    // several entries.
                    var loc = locs.First();
                    var stress = calculate(loc, node, material, explicit_ground_surface_control);
                    if (stress != null)
                    {
                        stress.NodeID = node_id;
                        stress.StageID = stg_id;
                        // The first stress computed for a key wins; later tuples for the same key
                        // are dropped.
                        if (!results.ContainsKey(node_id))
                        { results.Add(node_id, stress); }
                    }
                }
            }

            return results;
        }

        protected StressComponents gravity_stress(Location location, NodeData node_data, MaterialData material, bool explicit_ground_surface_control,
                                                    double pw_stress = 0)
        {
            var kxx = new StressComponents();
            if (location == null || node_data == null || kxx == null || material == null || _project == null)
            { return null; }

            // Material-specific custom field stress replaces the project defaults only for the
            // ratio and orientation values; the flags below always come from the project.
            var initial_grav_stress = !material.UseCustomFieldStress;

            var grav = new GravityFieldStress();
            grav.copyFrom(initial_grav_stress ? _project.FldStress.GravityStress : material.CustomFieldStress.GravityStress);

            grav.UseActualGroundSurface = _project.FldStress.GravityStress.UseActualGroundSurface;
            grav.UseEffectiveStressRatio = _project.FldStress.GravityStress.UseEffectiveStressRatio;
            grav.UseNonlinearVariableStressRatio = _project.FldStress.GravityStress.UseNonlinearVariableStressRatio;

            grav.K0Condition = _project.FldStress.GravityStress.K0Condition;
            // Under K0Condition the second horizontal direction takes all of the first direction's
            // coefficients, making horizontal stress equal in both directions.
            grav.SigmaH2LockedIn = grav.K0Condition ? grav.SigmaH1LockedIn : grav.SigmaH2LockedIn;
            grav.SigmaH2K2 = grav.K0Condition ? grav.SigmaH1K1 : grav.SigmaH2K2;
            grav.SigmaH2K2a = grav.K0Condition ? grav.SigmaH1K1a : grav.SigmaH2K2a;
            grav.SigmaH2K2b = grav.K0Condition ? grav.SigmaH1K1b : grav.SigmaH2K2b;
            grav.SigmaH2K2c = grav.K0Condition ? grav.SigmaH1K1c : grav.SigmaH2K2c;

            //Calculate stress
            Real sigma1 = grav.SigmaH1K1;
            // sigma1 and sigma2 start as horizontal-to-vertical ratios; sigma3 becomes the
            // vertical stress below.
            Real sigma2 = grav.SigmaH2K2;
            Real sigma3 = 0;
            Real unit_weight = grav.OverburdenUnitWeight;
            Real ground_surface = grav.GroundSurfaceElevation;

            double[] _sigma1 = get_sigma_from_direction(grav.SigmaH1Orientation);
            double[] _vsigma = get_sigma_from_direction(grav.VerticalStressOrientation);

            // The second horizontal direction is the normalised cross product of the first
            // horizontal and the vertical orientations.
            var cross = Vector3.Cross(new Vector3(_sigma1[0], _sigma1[1], _sigma1[2]), new Vector3(_vsigma[0], _vsigma[1], _vsigma[2]));
            cross.Normalize();

            var _sigma2 = new double[3] { cross.X, cross.Y, cross.Z };

            double depth = 0;
            if (grav.UseActualGroundSurface || explicit_ground_surface_control)
            {
                // Block-model materials get their own vertical stress routine; otherwise the
                // intervals from distanceMap are summed for stage 0.
                if (BlockModelInitialFieldStress.IsBlockModelUnitWeightApplicable(_project, _usedBlockMaterials, _isAnyBlockMaterialApplied))
                { BlockModelInitialFieldStress.DoGravityStress(_project, _leaves, location, 0, out sigma3, out depth); }
                else
                { calc_vertical_stress(location, node_data, 0, out sigma3, out depth); }
            }
            else
            {
                // Fixed-elevation mode: ground 100, centre Z 80, unit weight 0.027 gives depth 20
                // and sigma3 0.54; points above the ground are clamped to depth 0.
                depth = ground_surface - location.Centre.Z;
                if (depth < 0)
                { depth = 0; }
                sigma3 = unit_weight * depth;
            }
            // The optional pore-water stress is added to the vertical stress before ratios are
            // applied.
            sigma3 += pw_stress;

            if (grav.UseNonlinearVariableStressRatio)
            {
                // Ratio is a + b·depth^c; with a=0.5, b=2, c=-0.5 and depth 4 that is 1.5. At zero
                // depth with c negative the power is unbounded, so only a is used.
                sigma1 = Math.Abs(depth) < 1E-9 && grav.SigmaH1K1c < 0 ? grav.SigmaH1K1a : grav.SigmaH1K1a + grav.SigmaH1K1b * Math.Pow(depth, grav.SigmaH1K1c);
                sigma2 = Math.Abs(depth) < 1E-9 && grav.SigmaH2K2c < 0 ? grav.SigmaH2K2a : grav.SigmaH2K2a + grav.SigmaH2K2b * Math.Pow(depth, grav.SigmaH2K2c);
            }

            // In this mode only the vertical stress, ratios, locked-in values and orientations are
            // stored; no global tensor is formed here.
            if (grav.UseEffectiveStressRatio)
            {
                kxx.sigzz = -sigma3;
                kxx.kh1 = sigma1;
                kxx.kh2 = sigma2;
                kxx.lockedIn1 = grav.SigmaH1LockedIn;
                kxx.lockedIn2 = grav.SigmaH2LockedIn;
                kxx.H1Vector.X = _sigma1[0];
                kxx.H1Vector.Y = _sigma1[1];
                kxx.H1Vector.Z = _sigma1[2];
                // The vertical orientation's own X, Y and Z are copied, not the normalised _vsigma
                // vector.
                kxx.VerticalStress.X = grav.VerticalStressOrientation.X;
                kxx.VerticalStress.Y = grav.VerticalStressOrientation.Y;
                kxx.VerticalStress.Z = grav.VerticalStressOrientation.Z;
            }
            else
            {
                // Horizontal stress = vertical × ratio + locked-in: sigma3 0.54, ratio 0.5 and
                // locked-in 0.1 give 0.37.
                sigma1 = sigma3 * sigma1 + grav.SigmaH1LockedIn;
                sigma2 = sigma3 * sigma2 + grav.SigmaH2LockedIn;

                // Values are negated so compression is negative in the global tensor.
                get_stress_tensor(-sigma1, -sigma2, -sigma3, _sigma1, _sigma2, _vsigma,
                                  out kxx.sigxx, out kxx.sigyy, out kxx.sigzz, out kxx.sigxy, out kxx.sigxz, out kxx.sigyz);
            }
            return kxx;
        }

        /// <summary>
        /// Uses the intervals recorded by distanceMap; returns zeros when the location has no
        /// reverse table, so the stress becomes zero.
        /// </summary>
        protected void calc_vertical_stress(Location location, NodeData node_data, int stage_id, out Real vertical_stress, out double totaldepth)
        {
            vertical_stress = 0;
            totaldepth = 0;

            if (location?.BoundaryDistance?.Reverse == null || node_data == null || _project == null)
            { return; }

            var stage = _project.Stages[stage_id];
            // Each key is an interval (start, end) along the ray and maps to the leaf positions
            // that contain it.
            foreach (var b in location.BoundaryDistance.Reverse.Select(v => v.Key))
            {
                var unit_weight = 0.0;
                foreach (var id in location.BoundaryDistance.Reverse[b])
                {
                    var node = _leaves[id];
                    var mat = node.AppliedProperties[stage] as MaterialData;
                    if (mat != null)
                    {
                        // Materials whose initial element loading does not include body force
                        // contribute no weight.
                        if (mat.InitialConditions.InitialElementLoading != InitialElementLoading.BODY_FORCE_ONLY &&
                            mat.InitialConditions.InitialElementLoading != InitialElementLoading.BOTH_FIELD_AND_BODY) { continue; }
                        // When several leaves share an interval, the heaviest qualifying unit
                        // weight is used.
                        unit_weight = mat.InitialConditions.UnitWeightToUse() > unit_weight ? mat.InitialConditions.UnitWeightToUse() : unit_weight;
                    }
                }

                // Intervals (0,5) at 0.02 and (5,12) at 0.025 give stress 0.1 + 0.175 = 0.275 and
                // depth 12; an interval with no qualifying material still adds depth but no
                // stress.
                var top = Math.Abs(b.Item2 - b.Item1);

                vertical_stress += top * unit_weight;
                totaldepth += top;
            }
        }

        /// <summary>
        /// Rotates principal stresses into global axes: each component sums s_k times products of
        /// direction cosines of vector k. With the unit axes as vectors, sigxx, sigyy, sigzz equal
        /// s1, s2, s3 and the shears are zero.
        /// </summary>
        protected void get_stress_tensor(Real sigma1, Real sigma2, Real sigma3,
                                         double[] vsig1, double[] vsig2, double[] vsig3,
                                         out Real sigxx, out Real sigyy, out Real sigzz, out Real sigxy, out Real sigxz, out Real sigyz)
        {
            Real s1 = sigma1;
            Real l1 = vsig1[0];
            Real m1 = vsig1[1];
            Real n1 = vsig1[2];

            Real s2 = sigma2;
            Real l2 = vsig2[0];
            Real m2 = vsig2[1];
            Real n2 = vsig2[2];

            Real s3 = sigma3;
            Real l3 = vsig3[0];
            Real m3 = vsig3[1];
            Real n3 = vsig3[2];

            sigxx = l1 * l1 * s1 + l2 * l2 * s2 + l3 * l3 * s3;
            sigyy = m1 * m1 * s1 + m2 * m2 * s2 + m3 * m3 * s3;
            sigzz = n1 * n1 * s1 + n2 * n2 * s2 + n3 * n3 * s3;
            sigxy = l1 * m1 * s1 + l2 * m2 * s2 + l3 * m3 * s3;
            sigyz = m1 * n1 * s1 + m2 * n2 * s2 + m3 * n3 * s3;
            sigxz = l1 * n1 * s1 + l2 * n2 * s2 + l3 * n3 * s3;
        }

        /// <summary>
        /// Trend is measured from +Y toward +X and positive plunge points down; Math.Sin and
        /// Math.Cos take radians. Trend 0, plunge 0 gives (0,1,0).
        /// </summary>
        protected double[] sigma_vector(double trend, double plunge)
        {
            return new double[3] { Math.Cos(plunge) * Math.Sin(trend),
                                   Math.Cos(plunge) * Math.Cos(trend),
                                  -Math.Sin(plunge) };
        }

        protected double[] get_sigma_from_direction(LinearDirection dir)
        {
            // Default of straight down; it is kept when dir is null or of an unhandled direction
            // type.
            double[] vec = new double[3] { 0, 0, -1 };
            if (dir != null)
            {
                if (dir.DirectionType == LinearDirectionType.LINEAR_DIRECTION_TREND_PLUNGE)
                {
                    double trend = dir.Trend;
                    double plunge = dir.Plunge;
                    vec = sigma_vector(trend, plunge);
                }
                else if (dir.DirectionType == LinearDirectionType.LINEAR_DIRECTION_VECTOR)
                {
                    vec[0] = dir.Vector.X;
                    vec[1] = dir.Vector.Y;
                    vec[2] = dir.Vector.Z;
                }

                // Both direction forms are normalised so get_stress_tensor receives unit cosines.
                var versor = new Vector3(vec[0], vec[1], vec[2]);
                versor.Normalize();

                vec[0] = versor.X;
                vec[1] = versor.Y;
                vec[2] = versor.Z;
            }
            return vec;
        }

        protected void distanceMap()
        {
            if (Locations?.Values == null || !Locations.Values.Any() ||
                _leaves == null || !_leaves.Any())
            { return; }

            // Only leaves that have an input mesh and a non-empty face R-tree are searched;
            // leaf_ids maps each list position back to its index in _leaves.
            var m_wn_rtree = new List<Tuple<Mesh, RTree<int>>>();
            var leaf_ids = new List<int>();

            for (var k = 0; k < _leaves.Count; k++)
            {
                var node = _leaves[k];
                var mesh = node?.Sub?.Mesh?.Input;
                if (mesh != null && node.Sub.FaceTree != null && node.Sub.FaceTree.Count > 0)
                {
                    m_wn_rtree.Add(new Tuple<Mesh, RTree<int>>(mesh, node.Sub.FaceTree));
                    leaf_ids.Add(k);
                }
            }

            // Locations are processed in parallel; the shared lists are only read, and each
            // iteration writes only to its own location's BoundaryDistance.
            Locations.Values.SelectMany(locs => locs).ToArray().WhereInstanced().AsParallel().ForAll(location =>
            {
                //create rectangle
                Rectangle rect = getRect(location.Centre, _box_size_z);
                if (rect == null)
                { return; }

                var distance = 0.0;

                for (var i = 0; i < m_wn_rtree.Count; i++)
                {
                    var tup = m_wn_rtree[i];
                    // The R-tree returns candidate triangles whose boxes touch the vertical column
                    // above the location; +Z is passed as the ray direction.
                    var gn_distance = elemmentToBoundaryDistance(location, leaf_ids[i], Vector3.AxisZ, tup.Item1, tup.Item2.Intersects(rect));
                    if (!double.IsNaN(gn_distance) && distance < gn_distance)
                    { distance = gn_distance; }
                }

                // Called once per location, after every leaf has added its intervals.
                location.BoundaryDistance.UpdateTable();
            });
        }

        /// <summary>
        /// The box is degenerate in X and Y at the point and spans Z from pt.Z to pt.Z + 10·height;
        /// with Z 5 and height 20 it runs 5 to 205.
        /// </summary>
        protected static Rectangle getRect(Point3 pt, double height)
        {
            if (pt == null)
            { return null; }

            //locate min/ max nodes
            Point3 pmin = new Point3(double.MaxValue, double.MaxValue, double.MaxValue),
                   pmax = new Point3(double.MinValue, double.MinValue, double.MinValue);

            pmin.X = Math.Min(pmin.X, pt.X);
            pmin.Y = Math.Min(pmin.Y, pt.Y);
            pmin.Z = Math.Min(pmin.Z, pt.Z);

            pmax.X = Math.Max(pmax.X, pt.X);
            pmax.Y = Math.Max(pmax.Y, pt.Y);
            pmax.Z = Math.Max(pmax.Z, pt.Z + (10 * height));

            return LORRAVIA.RTreeUtility.BoxToRect(pmin, pmax, _material_distance_intersection_tolerance);
        }

        /// <summary>
        /// Casts a ray from the location centre along negative_gravity through the candidate
        /// triangles and records in BoundaryDistance each segment found to lie inside the leaf.
        /// Returns the farthest hit distance, or NaN when there are no usable hits.
        /// </summary>
        protected static double elemmentToBoundaryDistance(Location location, int node_index, Vector3 negative_gravity, Mesh mesh, List<int> mtids)
        {
            if (location?.Centre == null || negative_gravity == null ||
                mesh?.Triangles == null || mesh.Vertices == null || mtids == null || !mtids.Any())
            { return double.NaN; }

            Point3 node = location.Centre;

            var dists = new List<Tuple<float, Vector3>>();
            foreach (var mtid in mtids.Where(mtid => mesh.Triangles.IsValidIndex(mtid)))
            {
                IndexTriangle triangle = mesh.Triangles[mtid];

                if (!mesh.Vertices.IsValidIndex(new int[3] { triangle.V1, triangle.V2, triangle.V3 }))
                { continue; }

                Point3 p0 = mesh.Vertices[triangle.V1];
                Point3 p1 = mesh.Vertices[triangle.V2];
                Point3 p2 = mesh.Vertices[triangle.V3];
                Point3[] pts = new Point3[3] { p0, p1, p2 };
                var plane = new Plane(p0, p1, p2);

                // The intersection is with the triangle's infinite plane; the in-triangle test
                // below limits it to the face itself.
                if (!devDept.Geometry.Utility.LinePlaneIntersection(node, node + negative_gravity, plane.Equation, out Point3 intersec_pt))
                { continue; }

                var line_vec = new Vector3(node, intersec_pt);
                var dot = Vector3.Dot(negative_gravity, line_vec);
                // Hits behind the start point are ignored so only surfaces above the location
                // count.
                if (dot < 0) // if intersection point is in opposite direction
                { continue; }

                var pts_list = pts.ToList();
                pts_list.Add(intersec_pt);
                if (!LORRAVIA.RTreeUtility.ArePointsInTriangle(pts_list, plane, _material_distance_intersection_tolerance))
                { continue; }

                // Each hit keeps its distance (as float) and the face normal, used below to tell
                // entry from exit.
                var dist = (float)Point3.Distance(node, intersec_pt);
                dists.Add(new Tuple<float, Vector3>(dist, plane.AxisZ));
            }

            if (!dists.Any())
            { return double.NaN; }

            // Hits are sorted by distance, and hits at the same float distance, such as a ray
            // crossing a shared edge, are kept only once.
            dists = dists.OrderBy(v => v.Item1).Distinct(new BoundaryComparer()).ToList();
            var max_dist = dists.Last().Item1;

            var last_dist = 0.0f;
            for (var i = 0; i < dists.Count; i++)
            {
                if (dists[i].Item2.Length > 0)
                {
                    var dot = Vector3.Dot(negative_gravity, dists[i].Item2);
                    // A face whose normal points along the ray ends a segment that started at the
                    // previous hit; with outward normals that segment lay inside the mesh.
                    // Example: a location inside leaf A under its top at 3, below leaf B spanning
                    // 3 to 8, records (0,3) for A and (3,8) for B.
                    if (dot > _material_distance_intersection_tolerance)
                    { location.BoundaryDistance.Add(node_index, new Tuple<double, double>(last_dist, dists[i].Item1)); }
                    else if (dot > -_material_distance_intersection_tolerance) // mid-point test for coincident surfaces
                    {
                        // For faces nearly parallel to the ray the normal gives no answer, so the
                        // segment midpoint is tested for containment instead.
                        var mid_dist = (last_dist + dists[i].Item1) / 2;
                        var mid = node + Vector3.AxisZ * mid_dist;

                        if (mesh.IsPointInside(mid))
                        { location.BoundaryDistance.Add(node_index, new Tuple<double, double>(last_dist, dists[i].Item1)); }
                    }
                }

                // Advances even for zero-length normals, so the next segment starts at this hit.
                last_dist = dists[i].Item1;
            }

            return max_dist;
        }

        /// <summary>
        /// Hits are equal when their distances are equal, whatever their normals; the hash uses the
        /// same distance so it stays consistent with Equals.
        /// </summary>
        private class BoundaryComparer : IEqualityComparer<Tuple<float, Vector3>>
        {
            public bool Equals(Tuple<float, Vector3> x, Tuple<float, Vector3> y)
            {
                return x.Item1 == y.Item1;
            }

            public int GetHashCode(Tuple<float, Vector3> codeh)
            {
                return codeh.Item1.GetHashCode();
            }
        }

        #endregion

        #region properties
        /// <summary>
        /// Keyed by element id in centre mode or by node index otherwise; each key can hold several
        /// locations.
        /// </summary>
        public IndexedCollection<Location> Locations { get; protected set; }

        /// <summary>
        /// Each NodeData records its element, its node index or ELEMENT_CENTRE, and a map from
        /// stage index to material.
        /// </summary>
        public IndexedCollection<NodeData> AllData { get; protected set; }

        /// <summary>
        /// Flattens every stored record into one list; returns null if Configure has not built
        /// AllData.
        /// </summary>
        public List<NodeData> GetData()
        {
            List<NodeData> datum = null;
            if (AllData != null)
            {
                datum = new List<NodeData>();
                foreach (var data in AllData.Values)
                {
                    datum.AddRange(data);
                }
            }
            return datum;
        }

        public List<NodeData> GetData(int id)
        {
            List<NodeData> datum = null;
            if (AllData != null)
                datum = AllData.Get(id);
            return datum;
        }

        /// <summary>
        /// Ids with no stored records are skipped; the result is null only when AllData or ids is
        /// null.
        /// </summary>
        public List<NodeData> GetData(List<int> ids)
        {
            List<NodeData> datum = null;
            if (AllData != null && ids != null)
            {
                datum = new List<NodeData>();
                foreach (var id in ids)
                {
                    var data = AllData.Get(id);
                    if (data != null)
                        datum.AddRange(data);
                }
            }
            return datum;
        }

        /// <summary>
        /// Collects every record whose material for the stage equals the given one, unlike
        /// CalculateStress, which stops at the first match; repeated tuples add the same records
        /// again.
        /// </summary>
        public List<NodeData> GetData(List<Tuple<int, int, MaterialData>> id_stg_materials)
        {
            List<NodeData> datum = null;
            if (AllData != null && id_stg_materials != null)
            {
                datum = new List<NodeData>();
                foreach (var tup in id_stg_materials)
                {
                    var node_id = tup.Item1;
                    var stg_id = tup.Item2;
                    var material = tup.Item3;

                    var data = AllData.Get(node_id);
                    if (data != null)
                    {
                        foreach (var m in data)
                        {
                            if (m.StageMaterial != null && m.StageMaterial.ContainsKey(stg_id) && m.StageMaterial[stg_id] == material)
                            {
                                datum.Add(m);
                            }
                        }
                    }
                }
            }
            return datum;
        }
        #endregion

        /// <summary>
        /// True when any block-model material in use is applied in any stage to any external volume
        /// leaf.
        /// </summary>
        protected void InitBlockModelParameters()
        {
            var materials = _usedBlockMaterials;
            var gns = _project?.RS3ModelGraph?.getExternalVolumeLeaves();

            if (materials == null || gns == null)
            { return; }

            _isAnyBlockMaterialApplied = materials.Any(m => gns.Any(n => n.AppliedProperties.StageValues.ContainsValue(m)));
        }
    }
}
