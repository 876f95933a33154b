/*
 * Decides, per mesh element, node set or point set, whether a compute file should swap a plastic
 * property for an elastic copy or treat an element as higher order. ComputeFilePlasticStudyRegion
 * first builds elastic copies of the plastic materials, interfaces, liners and beams and gives
 * each copy a new ID. It then tests element corners or node coordinates against the dominant
 * region nodes, minus any exception nodes, and the role string decides whether inside or outside
 * means elastic. ComputeFileHigherOrderRegion marks an element when its centroid lies inside a
 * higher-order entity or any of its corners touches a dynamic boundary face. BlockModel builds the
 * "BlockFlags" text of 1/0 switches for block-model parameters.
 */
using LORRAVIA;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RS3
{
    public partial class ComputeFileWriter
    {
        /// <summary>
        /// Holds the dominant region nodes, the exception nodes keyed by UID, and the maps from
        /// each plastic property to its ID and elastic copy; the maps are filled only by the longer
        /// constructor.
        /// </summary>
        public class ComputeFilePlasticStudyRegion : ComputeFileStudyRegion
        {
            /// <summary>
            /// Builds only the region data, with empty property maps. Duplicate UIDs in
            /// plastic_except_nodes make ToDictionary throw, and a null list throws too.
            /// </summary>
            public ComputeFilePlasticStudyRegion(RS3Project proj, string dominant_plastic_role, IReadOnlyList<GeometryNode> dominant_plastic_nodes, IReadOnlyList<GeometryNode> plastic_except_nodes) : base(proj)
            {
                _DominantRole = dominant_plastic_role;
                _DominantNodes = dominant_plastic_nodes;
                _ExceptNodes = plastic_except_nodes.ToDictionary(n => n.UID);
            }
            /// <summary>
            /// The region data is set through the chained constructor before Initialize reads it
            /// through IsOK.
            /// </summary>
            public ComputeFilePlasticStudyRegion(RS3Project proj, string dominant_plastic_role, IReadOnlyList<GeometryNode> dominant_plastic_nodes, IReadOnlyList<GeometryNode> plastic_except_nodes, int mID_start, IList<MaterialData> usedMaterials, IList<InterfaceData> usedInterfaceData, IList<LinerLayerData> usedLinerData, IList<Tuple<int, LinerLayerData, Stage>> usedRelativeLinerData, IList<BeamData> usedBeamData)
                : this(proj, dominant_plastic_role, dominant_plastic_nodes, plastic_except_nodes)
            {
                // Without a finite-element mesh the maps stay empty, so every UseElastic* query
                // then returns false.
                if (proj == null || proj.HasFEMesh == false)
                    return;
                Initialize(mID_start, usedMaterials, usedInterfaceData, usedLinerData,
                    usedRelativeLinerData, usedBeamData);
            }

            /// <summary>
            /// Maps each original plastic material to its elastic copy, paired with the material ID
            /// assigned to that copy.
            /// </summary>
            public IReadOnlyDictionary<MaterialData, Tuple<int, MaterialData>> ElasticMaterials
            {
                get { return this._UsedMaterials2ElasticMaterials; }
            }

            public IReadOnlyDictionary<InterfaceData, Tuple<int, InterfaceData>> NoSlipInterfaceData
            {
                get { return this._UsedInterfaceData2NoSlipInterfaceData; }
            }

            public IReadOnlyDictionary<LinerLayerData, Tuple<int, LinerLayerData>> ElasticLinerLayerData
            {
                get { return this._UsedLinerData2ElasticLinerData; }
            }
            /// <summary>
            /// Keyed by the relative liner's own index rather than by the liner data, because the
            /// same data can appear under several indices.
            /// </summary>
            public IReadOnlyDictionary<int, Tuple<int, LinerLayerData>> ElasticRelativeLinerLayerData
            {
                get { return this._UsedRelativeLinerData2ElasticRelativeLinerData; }
            }

            public IReadOnlyDictionary<BeamData, Tuple<int, BeamData>> ElasticBeamData
            {
                get { return this._UsedBeamData2ElasticBeamData; }
            }

            /// <summary>
            /// Every mesh-based query checks this first, so an empty dominant list or a missing
            /// mesh turns all answers into false.
            /// </summary>
            public bool IsOK()
            {
                return _DominantNodes.Any() && Msh != null && Msh.Nodes != null;
            }

            /// <summary>
            /// Combines the material eligibility test with the region test only; it does not check
            /// whether Initialize produced an elastic copy for m.
            /// </summary>
            public bool IsElasticMaterialDataUsed(MaterialData m, IReadOnlyList<devDept.Geometry.Point3D> pts)
            {
                if (IsEligiblePlasticMaterial(m) == false)
                    return false;
                return DoesUseElasticProperty(pts);
            }
            /// <summary>
            /// A point set counts as inside when it falls in a dominant region and in none of that
            /// region's own exception nodes. Exceptions that belong to other regions are ignored.
            /// </summary>
            public bool IsInStudyRegion(IReadOnlyList<devDept.Geometry.Point3D> pts)
            {
                if (IsInAnyRegion(_DominantNodes, pts, out var region))
                {
                    // With no exceptions at all, any dominant hit is enough.
                    if (_ExceptNodes.Any() == false)
                        return true;
                    // If exceptions exist but the matched region cannot list its associated nodes,
                    // the points are treated as outside.
                    if (!(region is IPlasticRegion region_node))
                    {
                        return false;
                    }
                    // Keeps only the associated IDs that are also exception UIDs, so the
                    // exceptions are limited to this region.
                    List<GeometryNode> exceptions = region_node.AssociatedNodeIDs.Where(id => _ExceptNodes.ContainsKey(id))
                        .Select(id => _ExceptNodes[id]).ToList();
                    return !IsInAnyRegion(exceptions, pts, out _);
                }
                return false;
            }
            /// <summary>
            /// The corner indices form a List&lt;int&gt;, so this call resolves to the node-index
            /// overload, which validates the range before it looks up coordinates.
            /// </summary>
            public bool UseElasticMaterial(MaterialData mat, int eIdx, out int mID_elastic)
            {
                mID_elastic = -1;
                if (IsOK() == false)
                    return false;
                var corners = Msh.GetElementCorners(eIdx).ToList();
                return UseElastic(_UsedMaterials2ElasticMaterials, mat, corners, out mID_elastic);
            }
            /// <summary>
            /// Unlike UseElasticMaterial, this answers purely by geometry and role, with no
            /// property lookup.
            /// </summary>
            public bool IsInElasticRegion(int eIdx)
            {
                if (IsOK() == false)
                    return false;
                var corners = Msh.GetElementCorners(eIdx).ToList();
                // Any corner index outside the mesh node list makes the element count as not
                // elastic rather than throw.
                if (corners.Any(n => n < 0 || Msh.Nodes.Count <= n))
                    return false;
                var pts = corners.Select(i => Msh.Nodes[i].Clone() as devDept.Geometry.Point3D).ToList();
                if (pts.Any() == false)
                    return false;
                return DoesUseElasticProperty(pts);
            }
            /// <summary>
            /// The interface, liner and beam queries below differ only in the map they pass and in
            /// whether they take node indices or points.
            /// </summary>
            public bool UseNoSlipInterfaceData(InterfaceData jmat, IReadOnlyList<int> nidx, out int jID_elastic)
            {
                return UseElastic(_UsedInterfaceData2NoSlipInterfaceData, jmat, nidx, out jID_elastic);
            }
            public bool UseElasticLinerData(LinerLayerData lmat, IReadOnlyList<int> nidx, out int jID_elastic)
            {
                return UseElastic(_UsedLinerData2ElasticLinerData, lmat, nidx, out jID_elastic);
            }
            public bool UseElasticBeamData(BeamData bmat, IReadOnlyList<devDept.Geometry.Point3D> pts, out int bID_elastic)
            {
                return UseElastic(_UsedBeamData2ElasticBeamData, bmat, pts, out bID_elastic);
            }
            public bool UseElasticRelativeLinerData(int ridx, IReadOnlyList<int> nidx, out int jID_elastic)
            {
                return UseElastic(_UsedRelativeLinerData2ElasticRelativeLinerData, ridx, nidx, out jID_elastic);
            }
            /// <summary>
            /// Relative liners without an elastic copy report AFTER_LAST as their install stage.
            /// </summary>
            public Stage GetElasticRelativeLinerDataInstallStage(int ridx)
            {
                if (!_UsedRelativeLinerIdx2Stage.ContainsKey(ridx))
                    return Stage.AFTER_LAST;
                return _UsedRelativeLinerIdx2Stage[ridx];
            }
            /// <summary>
            /// Checks that every node index lies within the mesh node list, clones those nodes to
            /// points, and then defers to the point overload.
            /// </summary>
            private bool UseElastic<K, T>(IDictionary<K, Tuple<int, T>> prop2elastic, K prop, IReadOnlyList<int> nidx, out int id_elastic) where T : PropertyData
            {
                id_elastic = -1;
                if (IsOK() == false || nidx.Any(n => n < 0 || Msh.Nodes.Count <= n))
                    return false;
                var pts = nidx.Select(i => Msh.Nodes[i].Clone() as devDept.Geometry.Point3D).ToList();
                return UseElastic(prop2elastic, prop, pts, out id_elastic);
            }
            /// <summary>
            /// Returns true only when the property has an elastic copy and the points call for
            /// elastic behaviour; otherwise id_elastic stays -1.
            /// </summary>
            private bool UseElastic<K, T>(IDictionary<K, Tuple<int, T>> prop2elastic, K prop, IReadOnlyList<devDept.Geometry.Point3D> pts, out int id_elastic) where T : PropertyData
            {
                id_elastic = -1;
                if (pts.Any() == false || prop == null)
                    return false;
                if (IsOK() == false)
                    return false;
                if (prop2elastic.ContainsKey(prop) == false)
                    return false;
                // The copy's ID is stored only when the region test says elastic. A mapped
                // property in a plastic area still returns false.
                if (DoesUseElasticProperty(pts))
                    id_elastic = prop2elastic[prop].Item1;
                return id_elastic >= 0;
            }

            /// <summary>
            /// Elastic means outside an include region or inside an exclude region. For example, an
            /// include role with points outside gives true, and the same points with an exclude
            /// role give false. Any other role string always gives false.
            /// </summary>
            private bool DoesUseElasticProperty(IReadOnlyList<devDept.Geometry.Point3D> pts)
            {
                var isInStudyRegion = IsInStudyRegion(pts);
                if ((isInStudyRegion == false && _DominantRole == RS3ModelGraph.PLASTIC_INCLUDE_REGION_ROLE) ||
                    (isInStudyRegion && _DominantRole == RS3ModelGraph.PLASTIC_EXCLUDE_REGION_ROLE))
                    return true;
                return false;
            }
            /// <summary>
            /// A material qualifies if it is not a block model and is plastic but not Cam-Clay, or
            /// is generalized anisotropic, or falls under the default-material setting for advanced
            /// models.
            /// </summary>
            private bool IsEligiblePlasticMaterial(MaterialData m)
            {
                if (m != null && m.IsBlockModel == false && ((m.Strength.IsPlastic && !IsCamClay(m)) || m.Strength is GeneralizedAnisotropicStrength || UseDefaultMaterialForAdvancedMaterials(m)))
                    return true;
                return false;
            }
            /// <summary>
            /// Applies only to strengths that implement IPlasticStrengthOnly, and only when the
            /// project's analysis setting enables the substitution.
            /// </summary>
            private bool UseDefaultMaterialForAdvancedMaterials(MaterialData m)
            {
                return m.Strength is IPlasticStrengthOnly && RS3Proj.AnalysisSetting.UseDefaultMaterialForAdvancedMaterialsInPlasticRegion;
            }
            private bool IsCamClay(MaterialData m)
            {
                return m.Strength is CamClayStrength;
            }
            /// <summary>
            /// Returns the first node whose inherited strictly-inside check accepts the points; an
            /// empty node list yields null and false.
            /// </summary>
            private bool IsInAnyRegion(IReadOnlyList<GeometryNode> nodes, IReadOnlyList<devDept.Geometry.Point3D> pts, out GeometryNode in_region)
            {
                in_region = nodes.FirstOrDefault(n => IsStrictlyInsideRegionClosed(n, pts));
                return in_region != null;
            }
            /// <summary>
            /// Numbers the elastic copies category by category, so the new IDs follow the
            /// originals' counts. Each category is copied with its plastic flag cleared, and copies
            /// keep the original as their dictionary key.
            /// </summary>
            private void Initialize(int mID_start, IList<MaterialData> usedMaterials, IList<InterfaceData> usedInterfaces, IList<LinerLayerData> usedLiner, IList<Tuple<int, LinerLayerData, Stage>> usedRelativeLiner, IList<BeamData> usedBeam)
            {
                if (IsOK() == false)
                    return;

                // Material IDs start at the caller's mID_start. If it is 10 and two of five
                // materials qualify, their copies get 10 and 11.
                int mID_elastic = mID_start;
                foreach (var m in usedMaterials)
                {
                    if (!IsEligiblePlasticMaterial(m))
                        continue;
                    var me = new MaterialData(RS3Proj);
                    me.copyProperties(m);

                    // An advanced material that uses the default substitute becomes an isotropic
                    // Mohr-Coulomb material in its elastic copy; the other properties are left as
                    // copied.
                    if (UseDefaultMaterialForAdvancedMaterials(m))
                    {
                        me.StrengthType = MaterialStrengthType.MOHR_COULOMB;
                        me.StiffnessType = MaterialStiffnessType.ISOTROPIC;
                    }

                    // Clearing IsPlastic on the copy is what makes it elastic; the original m
                    // stays unchanged.
                    me.Strength.IsPlastic = false;
                    // Multi-yield general-surface strengths also get the implicit SSR flag on the
                    // copy.
                    if (m?.Strength is IMultiYieldGeneralSurfaceStrength)
                    {
                        ((me.Strength as IMultiYieldGeneralSurfaceStrength)).IsImplicitSSRMaterial = true;
                    }
                    var mpair = new Tuple<int, MaterialData>(mID_elastic, me);
                    _UsedMaterials2ElasticMaterials[m] = mpair;
                    ++mID_elastic;
                }

                // Interface IDs start at the interface count. With three interfaces of which two
                // are not NONE, the no-slip copies get 3 and 4. Setting the type to NONE on a copy
                // is its no-slip form.
                int jID_elastic = usedInterfaces.Count;
                foreach (var j in usedInterfaces)
                {
                    if (j.InterfaceTypeIndex == InterfaceType.NONE)
                        continue;
                    var je = new InterfaceData(j, RS3Proj);
                    je.copyProperties(j);
                    je.InterfaceTypeIndex = InterfaceType.NONE;
                    var jpair = new Tuple<int, InterfaceData>(jID_elastic, je);
                    _UsedInterfaceData2NoSlipInterfaceData[j] = jpair;
                    ++jID_elastic;
                }
                // Plain and relative liners share one ID range, so elastic liner copies start
                // after both lists. With two liners and one relative liner, the first copy gets 3.
                int jridx_elastic = usedLiner.Count + usedRelativeLiner.Count;
                foreach (var l in usedLiner)
                {
                    if (l.LayerTypeProps.IsPlastic == false)
                        continue;
                    var le = new LinerLayerData(l, RS3Proj);
                    le.copyProperties(l);
                    le.LayerTypeProps.IsPlastic = false;
                    var lpair = new Tuple<int, LinerLayerData>(jridx_elastic, le);
                    _UsedLinerData2ElasticLinerData[l] = lpair;
                    ++jridx_elastic;
                }

                // Beam copies start at the beam count, in the same way as interfaces.
                int bID_elastic = usedBeam.Count;
                foreach (var b in usedBeam)
                {
                    if (b.IsPlasticMaterial == false)
                        continue;
                    var be = new BeamData(b, RS3Proj);
                    be.copyProperties(b);
                    be.IsPlasticMaterial = false;
                    var bpair = new Tuple<int, BeamData>(bID_elastic, be);
                    _UsedBeamData2ElasticBeamData[b] = bpair;
                    ++bID_elastic;
                }
                // Relative-liner copies follow the elastic liner copies. In the example above,
                // with two plastic liners taking 3 and 4, the first relative copy gets 5.
                int relativeLiner_idx_start = usedLiner.Count + usedRelativeLiner.Count + _UsedLinerData2ElasticLinerData.Count();
                foreach (var (idx_rel, r, rli_st) in usedRelativeLiner)
                {
                    if (r.LayerTypeProps.IsPlastic == false)
                        continue;
                    var pl = new LinerLayerData(r, RS3Proj);
                    pl.copyProperties(r);
                    pl.LayerTypeProps.IsPlastic = false;
                    var rpair = new Tuple<int, LinerLayerData>(relativeLiner_idx_start, pl);
                    _UsedRelativeLinerData2ElasticRelativeLinerData[idx_rel] = rpair;
                    // The install stage is kept per relative index so the elastic copy can be
                    // installed at the same stage as its original.
                    _UsedRelativeLinerIdx2Stage[idx_rel] = rli_st;
                    ++relativeLiner_idx_start;
                }
            }

            /// <summary>
            /// Filled only for eligible materials; each value pairs the assigned ID with the
            /// elastic copy.
            /// </summary>
            private readonly Dictionary<MaterialData, Tuple<int, MaterialData>>
                _UsedMaterials2ElasticMaterials = new Dictionary<MaterialData, Tuple<int, MaterialData>>();
            /// <summary>
            /// Holds only interfaces whose type was not NONE, each mapped to a copy with the type
            /// set to NONE.
            /// </summary>
            private readonly Dictionary<InterfaceData, Tuple<int, InterfaceData>>
                _UsedInterfaceData2NoSlipInterfaceData = new Dictionary<InterfaceData, Tuple<int, InterfaceData>>();
            /// <summary>
            /// Holds only plastic liners, numbered after the liner and relative-liner counts.
            /// </summary>
            private readonly Dictionary<LinerLayerData, Tuple<int, LinerLayerData>>
                _UsedLinerData2ElasticLinerData = new Dictionary<LinerLayerData, Tuple<int, LinerLayerData>>();
            /// <summary>
            /// Keyed by relative liner index; the IDs follow the elastic plain-liner copies.
            /// </summary>
            private readonly Dictionary<int, Tuple<int, LinerLayerData>>
                _UsedRelativeLinerData2ElasticRelativeLinerData = new Dictionary<int, Tuple<int, LinerLayerData>>();
            /// <summary>
            /// Has the same keys as the relative-liner map and stores the stage of each original.
            /// </summary>
            private readonly Dictionary<int, Stage>
                _UsedRelativeLinerIdx2Stage = new Dictionary<int, Stage>();
            /// <summary>
            /// Holds only plastic beams, numbered from the beam count.
            /// </summary>
            private readonly Dictionary<BeamData, Tuple<int, BeamData>>
                _UsedBeamData2ElasticBeamData = new Dictionary<BeamData, Tuple<int, BeamData>>();
            /// <summary>
            /// Compared against the include and exclude role constants; this decides whether inside
            /// or outside the region means elastic.
            /// </summary>
            private string _DominantRole { get; set; }
            private IReadOnlyList<GeometryNode> _DominantNodes { get; set; }
            /// <summary>
            /// Keyed by node UID so that a region's AssociatedNodeIDs can be turned back into
            /// nodes.
            /// </summary>
            private IReadOnlyDictionary<string, GeometryNode> _ExceptNodes { get; set; }
        }
        /// <summary>
        /// Marks elements either by centroid inclusion in higher-order entities or by contact with
        /// dynamic boundary faces; it applies only to meshes that have mid-side nodes.
        /// </summary>
        public class ComputeFileHigherOrderRegion : ComputeFileStudyRegion
        {
            /// <summary>
            /// Initialize collects the dynamic boundary node indices right away, so the mesh from
            /// the base class must be ready at construction.
            /// </summary>
            public ComputeFileHigherOrderRegion(RS3Project proj, IReadOnlyList<GeometryNode> higher_order_nodes, IReadOnlyList<GeometryNode> dynamic_nodes = null) : base(proj)
            {
                _HigherOrderNodes = higher_order_nodes;
                _DynamicNodes = dynamic_nodes;
                Initialize();
            }
            /// <summary>
            /// Requires a complete mesh with mid-side nodes and at least one non-empty list of
            /// higher-order or dynamic nodes.
            /// </summary>
            public bool IsApplicable()
            {
                if (Msh == null || Msh.Nodes == null || Msh.Elements == null)
                    return false;
                if (Msh.HasMidSideNodes == false)
                    return false;
                if ((_HigherOrderNodes == null || _HigherOrderNodes.Any() == false) && (_DynamicNodes == null || _DynamicNodes.Any() == false))
                    return false;
                return true;
            }

            /// <summary>
            /// Returns null, not false, when the region does not apply, the index is out of range,
            /// or a corner point is missing, so callers can tell "undecided" from "no".
            /// </summary>
            public bool? IsHigherOrderElement(int eIdx)
            {
                if (IsApplicable() == false)
                    return null;
                if (eIdx < 0 || eIdx >= Msh.Elements.Count)
                    return null;
                var corners = Msh.GetElementCorners(eIdx).ToList();
                var pts = corners.Select(i => Msh.Nodes[i].Clone() as devDept.Geometry.Point3D).ToList();
                // Fewer points than the mesh's corner count per element means the element cannot
                // be judged.
                if (pts.Count < Msh.NumCornersPerElement || pts.Any(p => p == null))
                    return null;

                var is_in_ho = IsInHigherOrderRegion(pts);
                var is_dynamic_ho = IsDynamicApplication(corners);
                // Either source is enough: a centroid inside a higher-order entity or a corner on
                // a dynamic face.
                return (is_in_ho == true || is_dynamic_ho == true);
            }
            /// <summary>
            /// Sums the non-null valid points and divides by the full count to get a centroid, then
            /// tests that single point against each higher-order entity.
            /// </summary>
            public bool? IsInHigherOrderRegion(List<devDept.Geometry.Point3D> pts)
            {
                devDept.Geometry.Point3D ctr = new devDept.Geometry.Point3D(0, 0, 0);
                foreach (var p in pts)
                {
                    if (p != null && p.IsValid())
                        ctr += p;
                }
                ctr /= pts.Count();
                return _HigherOrderNodes != null && _HigherOrderNodes.Any(n => IsInsideSimple(n, ctr));
            }
            /// <summary>
            /// True when any given node index lies on a dynamic boundary face collected by
            /// Initialize.
            /// </summary>
            public bool? IsDynamicApplication(IReadOnlyList<int> nidxs)
            {
                return nidxs.Any(nidx => _DynamicNIdx.Contains(nidx));
            }

            /// <summary>
            /// Only boundary-application nodes for which the mesh reports faces add indices; other
            /// node types and null entries add nothing.
            /// </summary>
            private void Initialize()
            {
                if (_DynamicNodes == null)
                    return;
                foreach (var n in _DynamicNodes)
                {
                    if (n == null)
                        continue;
                    if (n is BoundaryApplicationGeometryNode bn
                        && Msh.GetFacesAndNormalsOn(bn, out var faces, out var normals) && faces.Any())
                    {
                        // Flattens the face groups into node indices; the HashSet drops repeats
                        // shared by neighbouring faces.
                        foreach (var nidx in faces.SelectMany(i => i).SelectMany(j => j.ToArray()))
                        {
                            _DynamicNIdx.Add(nidx);
                        }
                    }
                }
            }
            /// <summary>
            /// Accepts the point if the node's entity is a mesh or a solid that reports the point
            /// inside; any other entity type gives false.
            /// </summary>
            private bool IsInsideSimple(GeometryNode n, devDept.Geometry.Point3D pt)
            {
                if ((n.CleanEntity as devDept.Eyeshot.Entities.Mesh)?.IsPointInside(pt) == true)
                    return true;
                return (n.CleanEntity as devDept.Eyeshot.Entities.Solid)?.IsPointInside(pt) == true;
            }
            private IReadOnlyList<GeometryNode> _HigherOrderNodes { get; set; }
            private IReadOnlyList<GeometryNode> _DynamicNodes { get; set; }

            /// <summary>
            /// Node indices lying on dynamic boundary faces, filled once in the constructor.
            /// </summary>
            private HashSet<int> _DynamicNIdx = new HashSet<int>();
        }

        private static partial class BlockModel
        {
            /// <summary>
            /// Prefix that starts each flag string when include_header is true.
            /// </summary>
            const string BlockDataHeader = "BlockFlags: ";
            /// <summary>
            /// For example, with the header on and both block-model switches on, this returns
            /// "BlockFlags: nu: 1 E: 1". Unlike the strength strings, it has no trailing space.
            /// </summary>
            static public string GetLinearElasticOptions(IsotropicStiffness m, bool include_header = true)
            {
                if (!IsBlockDataOptionApplicable(m.material))
                {
                    return "";
                }
                return ""
                    + (include_header ? BlockDataHeader : "")
                    + "nu: " + (m.LoadingData.UseBlockModelPoissonsRatio ? "1" : "0") + " "
                    + "E: " + (m.LoadingData.UseBlockModelYoungsModulus ? "1" : "0");
            }
            /// <summary>
            /// Needs an imported block model, an applicable material and at least one elastic
            /// parameter present in the block model; plasticity is not checked here.
            /// </summary>
            static public bool LinearElasticBlockDataOptionApplicable(IsotropicStiffness m, bool bmImported)
            {
                if (!bmImported || !IsBlockDataOptionApplicable(m.material)) { return false; }
                var lr = m.LoadingData;
                return lr.YoungsModulusBlockModelParameterExist || lr.PoissonRatioBlockModelParameterExist;
            }

            /// <summary>
            /// Writes one "name: 1/0" pair for each cohesion, friction and tensile value, peak and
            /// residual, each followed by a space.
            /// </summary>
            static public string GetMohrCoulumbOptions(MohrCoulombStrength m, bool include_header = true)
            {
                if (!IsBlockDataOptionApplicable(m.material))
                {
                    return "";
                }
                return ""
                    + (include_header ? BlockDataHeader : "")
                    + "C: " + (m.UseBlockModelCohesion ? "1" : "0") + " "
                    + "phi: " + (m.UseBlockModelFrictionAngle ? "1" : "0") + " "
                    + "T: " + (m.DoesBlockModelTensileStrengthParameterExist == true && m.UseBlockModelTensileStrength ? "1" : "0") + " "
                    + "Cr: " + (m.UseBlockModelCohesionResidual ? "1" : "0") + " "
                    + "phir: " + (m.UseBlockModelFrictionAngleResidual ? "1" : "0") + " "
                    + "Tr: " + (m.DoesBlockModelResidualTensileStrengthParameterExist == true && m.UseBlockModelTensileStrengthResidual ? "1" : "0") + " ";
            }
            /// <summary>
            /// Base and joint materials are excluded. A plastic material also needs at least one of
            /// the six block-model parameters to exist.
            /// </summary>
            static public bool MohrCoulumbBlockDataOptionApplicable(MohrCoulombStrength m, bool bmImported, bool isBaseOrJointMaterial)
            {
                if (!bmImported || !IsBlockDataOptionApplicable(m.material) || isBaseOrJointMaterial) { return false; }

                var notNull = m.CohesionBlockModelParameterExist || m.TensileStrengthBlockModelParameterExist
                        || m.FrictionAngleBlockModelParameterExist || m.CohesionResidualBlockModelParameterExist
                        || m.TensileStrengthResidualBlockModelParameterExist || m.FrictionAngleResidualBlockModelParameterExist;
                return m.IsPlastic && notNull;
            }

            /// <summary>
            /// The UCS flag comes from the strength itself and the GSI, mi and D flags from its GSI
            /// parameters, both peak and residual.
            /// </summary>
            static public string GetGenHoekBrownOptions(GeneralizedHoekBrownStrength ghb, bool include_header = true)
            {
                if (!IsBlockDataOptionApplicable(ghb.material))
                {
                    return "";
                }
                return ""
                    + (include_header ? BlockDataHeader : "")
                    + "ucs: " + (ghb.UseBlockModelIntactCompressiveStrength ? "1" : "0") + " "
                    + "GSI: " + (ghb.GsiParameters.UseBlockModelGSI ? "1" : "0") + " "
                    + "mi: " + (ghb.GsiParameters.UseBlockModelIntactRockConstantMI ? "1" : "0") + " "
                    + "D: " + (ghb.GsiParameters.UseBlockModelDisturbanceFactorD ? "1" : "0") + " "
                    + "GSIr: " + (ghb.GsiParameters.UseBlockModelGSIResidual ? "1" : "0") + " "
                    + "mir: " + (ghb.GsiParameters.UseBlockModelIntactRockConstantMIResidual ? "1" : "0") + " "
                    + "Dr: " + (ghb.GsiParameters.UseBlockModelDisturbanceFactorDResidual ? "1" : "0") + " ";
            }
            /// <summary>
            /// Applies only when the GSI-mi-D calculation is in use, in addition to the same
            /// import, material, base/joint and plasticity rules as Mohr-Coulomb.
            /// </summary>
            static public bool GenHoekBrownBlockDataOptionApplicable(GeneralizedHoekBrownStrength ghb, bool bmImported, bool isBaseOrJointMaterial)
            {
                if (!bmImported || !IsBlockDataOptionApplicable(ghb.material) || isBaseOrJointMaterial || !ghb.UsingGSI_MI_D_Calc)
                {
                    return false;
                }
                var gsi_data = ghb.GsiParameters;
                // Any one of the seven block-model parameters existing is enough.
                var notNull = ghb.IntactCompressiveStrengthBlockModelParameterExist || gsi_data.GSIBlockModelParameterExist
                            || gsi_data.IntactRockConstantMIBlockModelParameterExist || gsi_data.DisturbanceFactorDBlockModelParameterExist
                            || gsi_data.GSIResidualBlockModelParameterExist || gsi_data.IntactRockConstantMIResidualBlockModelParameterExist
                            || gsi_data.DisturbanceFactorDResidualBlockModelParameterExit;
                return ghb.IsPlastic && notNull;
            }
        }
    }
}
