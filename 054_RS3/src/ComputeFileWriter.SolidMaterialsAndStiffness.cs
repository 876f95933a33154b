/*
 * Turns the project's solid materials into compute-mode input text and pairs mesh nodes with a
 * pore-pressure interpolation surface. get_used_solid_materials orders the used solid materials.
 * get_material_stiffness and get_material_user_defined_parameters build each material's text for
 * one stage. get_node_pairings_from_pwp_interpolation_surface builds a surface mesh from femsh
 * faces and casts rays along the project's gravity direction to link volume nodes to surface
 * nodes. Both public static entry points make a writer for the project and then call
 * initialize_anisotropic_function_dictionary, initialize_node_lists and initialize_used_properties
 * in that order. Only then do they read writer state such as femsh and usedSolidMaterials.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using LORRAVIA;
using EntityOperators;
using System.IO;
using System.Windows.Controls;
using devDept.Geometry;
using devDept.Eyeshot.Entities;
using System.Windows.Threading;

namespace RS3
{
    /// <summary>
    /// Source of conversion processes to transform an RS3Project instance 
    /// into an input file for RS3's compute mode (CLI).
    /// </summary>
    public partial class ComputeFileWriter
    {
        /// <summary>
        /// Maps each mesh node inside the given volumes to a node on the pore-pressure
        /// interpolation surface and a signed distance. The surface node is the hit triangle's
        /// corner nearest the hit point, whose vertex index the ray returns. The distance is
        /// positive along gravity and negative when only the opposite ray hits. An empty dictionary
        /// is returned for no volumes, a surface of another type, no surface faces, any exception
        /// while building the surface mesh, or a volume whose nodes cannot be fetched.
        /// </summary>
        private Dictionary<int, Tuple<int, double>> get_node_pairings_from_pwp_interpolation_surface( GeometryNode wn, 
            List<GeometryNode> gn )
        {
            // Keyed by femsh node index. Each value holds the femsh node of the matched surface
            // corner and the signed ray distance. Every early exit returns this same dictionary,
            // so callers get an empty map rather than null.
            Dictionary<int, Tuple<int, double>> DNs = new Dictionary<int, Tuple<int, double>>();
            if ( gn == null || !gn.Any() )
            {
                return DNs;
            }

            // Any other kind of geometry node ends the method here with the empty map.
            if ( !(wn is PWPInterpolationSurfaceGeometryNode) )
            {
                return DNs;
            }

            // E stays null unless the surface build below completes. EDwkNds maps a vertex index
            // of the cleaned surface mesh back to the femsh node it was copied from.
            Mesh E = null;
            Dictionary<int, int> EDwkNds = new Dictionary<int, int>();
            try
            {
                // Each entry of facesToDraw indexes three corners, 0 to 2, into femsh.Nodes. A
                // false return or an empty face list gives the empty result.
                if (!femsh.GetFacesOn(wn as BoundaryApplicationGeometryNode, out var facesToDraw) || !facesToDraw.Any())
                {
                    return DNs;
                }

                // Assemble triangle vertices a list of points and rearrange
                // faces list to index new vertices
                List<Point3D> pnts = new List<Point3D>(facesToDraw.Count * 3);
                // origNes runs in parallel with pnts: entry k is the femsh node whose copy sits at
                // pnts[k]. This is what lets cleaned indices be traced back to mesh nodes later.
                List<int> origNes = new List<int>(facesToDraw.Count * 3);
                List<IndexTriangle> itrs = new List<IndexTriangle>(facesToDraw.Count);
                foreach (var iFacerToDraw in facesToDraw)
                {
                    // CC is the index the first corner of this face will get, so each face adds
                    // three new points and refers only to them. For the second face CC is 3 and
                    // its triangle is (3, 4, 5). Corners shared by neighbouring faces are
                    // therefore duplicated until cleaning.
                    int CC = pnts.Count();

                    foreach (int iFace in Enumerable.Range(0, 3))
                    {
                        // Cloning gives the surface mesh its own point objects, so work on pnts or
                        // on the mesh built from them leaves femsh.Nodes unchanged.
                        devDept.Geometry.Point3D P = femsh.Nodes[iFacerToDraw[iFace]].Clone() as Point3D;
                        pnts.Add(P);
                        origNes.Add(iFacerToDraw[iFace]);
                    }

                    IndexTriangle itr = new IndexTriangle(CC, CC + 1, CC + 2);
                    itrs.Add(itr);
                }

                // idxMap is read below as pre-clean vertex index to index in cleaned_ps. The Mesh
                // is built in that cleaned numbering, which is the numbering the ray hits report.
                Utility.CleanTriangles(itrs, pnts, out var cleaned_trs, out var cleaned_ps, out var idxMap);
                E = new Mesh(cleaned_ps, cleaned_trs) { Color = System.Drawing.Color.Purple };
                // The surface mesh is regenerated with tolerance 0.01 before any ray is cast
                // against it.
                E.Regen(0.01);

                // Walks every pre-clean vertex. When several collapse onto one cleaned vertex,
                // only the first one's femsh node is kept, because later ones fail the ContainsKey
                // check.
                foreach (int i in Enumerable.Range(0, origNes.Count()))
                {
                    int origidx = origNes[i];

                    int mappedidx = idxMap[i];
                    if (!EDwkNds.ContainsKey(mappedidx))
                    {
                        EDwkNds.Add(mappedidx, origidx);
                    }
                }
            }
            catch (System.Exception SE)
            {
                string msg = SE.Message;
                // A failure anywhere in building the surface gives the empty map, never a partly
                // built one.
                return DNs;
            }

            if (E == null)
            {
                return DNs;
            }

            // The HashSet merges nodes shared by several volumes, so each node is ray-tested once.
            HashSet<int> nodesInVolumes = new HashSet<int>();
            foreach (var iGN in gn)
            {
                if (!femsh.GetNodesInVolume(iGN, out var ns))
                {
                    // If any one volume's nodes cannot be fetched, the empty map is returned for
                    // all volumes, since no pairing has been added yet.
                    return DNs;
                }
                foreach (var iX in ns)
                {
                    nodesInVolumes.Add(iX);
                }
            }
            foreach (var ni in nodesInVolumes)
            {
                var np = femsh.Nodes[ni];

                // Project a ray through gravity
                // Long way: Determine intersection of ray through delta Line space and triangles from pwp surface
                // Short way: Just fast forward all nodes in volume to gravity equilibrum gw levels. Cheating hack, but it should
                // work without all the projection mess.

                double prjnMag = -1;
                bool rayHit = false;
                Point3D IXN;
                int IXT;
                try
                {
                    // Cloned so that negating it for the upward ray leaves the project's gravity
                    // direction unchanged.
                    var rayDir = project.AnalysisSetting.GravityDirection.Clone() as Vector3D;
                    rayHit = Geometer.DoesRayFromPointIntersectMesh(E, np, rayDir, out prjnMag, out IXN, out IXT, out var _, false);
                    if ( !rayHit )
                    {
                        // Tried only when the gravity ray misses. A surface 2 units above the node
                        // is hit by this ray and gives prjnMag -2. If both rays miss, rayHit stays
                        // false and the node gets no entry.
                        var upDir = rayDir.Clone() as Vector3D;
                        upDir.Negate();
                        rayHit = Geometer.DoesRayFromPointIntersectMesh(E, np, upDir, out prjnMag, out IXN, out IXT, out var _, false);
                        prjnMag *= -1;
                    }
                }
                catch (System.Exception E2)
                {
                    string msg = E2.Message;
                    // A node whose ray test throws is left unpaired, and the remaining nodes are
                    // still processed.
                    continue;
                }

                // IXT is the vertex index of the hit triangle's nearest corner, and EDwkNds is keyed
                // by the same cleaned vertex indices. A pairing is recorded only when that key exists.
                if ( rayHit && EDwkNds.ContainsKey(IXT) )
                {
                    // Organize GW nodes by depth.
                    if ( DNs.ContainsKey(ni) )
                    {
                        // Replaces any earlier pairing for this node, so the latest result wins.
                        DNs[ni] = new Tuple<int, double>(EDwkNds[IXT], prjnMag);
                    }
                    else
                    {
                        DNs.Add(ni, new Tuple<int, double>(EDwkNds[IXT], prjnMag));
                    }
                }
            }

            return DNs;
        }

        /// <summary>
        /// Fills _anisotropic_functions from this writer's project; both static entry points call
        /// it first. It throws through create_anisotropic_function_dictionary when the project or
        /// its function list is null.
        /// </summary>
        private void initialize_anisotropic_function_dictionary()
        {
            _anisotropic_functions = create_anisotropic_function_dictionary(this.project);
        }

        private static Dictionary<string, GeneralizedAnisotropicStrengthFunction> create_anisotropic_function_dictionary(RS3Project project)
        {
            // The null-coalescing throw turns a null project, PropertyFunctions or function list
            // into a NullReferenceException with a fixed message, rather than returning an empty
            // dictionary.
            var anisotropic_functions = project?.PropertyFunctions?.GeneralizedAnisotropicFunctions ?? throw new System.NullReferenceException("null anisotropic functions");

            var anisotropicFunctions = new System.Collections.Generic.Dictionary<string, GeneralizedAnisotropicStrengthFunction>();
            foreach (var item in anisotropic_functions.WhereInstanced())
            {
                // Keyed by UUID: when two functions share one, the first in list order is kept and
                // the rest are ignored.
                if (!anisotropicFunctions.ContainsKey(item.UUID))
                {
                    anisotropicFunctions.Add(item.UUID, item);
                }
            }
            return anisotropicFunctions;
        }

        /// <summary>
        /// Returns a solids material swatch collection from the current stage data.
        /// </summary>
        /// <param name="p">Current project with stage assignements.</param>
        /// <param name="initializeStressForRu">Initializes initial stress (ignore ru) for consolidaton routine.</param>
        /// <param name="isResults">True if getting solid materials in results mode.</param>
        /// <returns>View-models containing select model material assignments.</returns>
        public static System.Collections.Generic.IReadOnlyList<SolidMaterialEntry> GetSolidMaterials(RS3Project p, bool initializeStressForRu, bool isResults = false)
        {
            // The writer is built for p with null as its first constructor argument. The three
            // initialize calls then fill its state, in this order, before get_solid_materials
            // reads it.
            var writer = new ComputeFileWriter(null, p);
            writer.initialize_anisotropic_function_dictionary();
            writer.initialize_node_lists();
            writer.initialize_used_properties(initializeStressForRu, isResults);
            int numMaterials;
            int numLiners;
            // Only the first stage is used, and First throws when the project has no stages. The
            // material and liner counts are discarded.
            return writer.get_solid_materials(p.Stages.First(), out numMaterials, out numLiners);
        }

        /// <summary>
        /// Tells, for each mesh element, whether the compute file gives it the extra elastic copy of
        /// its material: the SSR elastic copy, or the elastic copy of a plastic study region. The
        /// same rules as write_mesh are applied, to the material of the first stage.
        /// </summary>
        /// <param name="p">Current project with a finite element mesh.</param>
        /// <returns>One flag per element, indexed by zero-based element ID.</returns>
        public static bool[] GetExtraElasticElements(RS3Project p)
        {
            // Same setup as GetSolidMaterials, but used-property initialization runs without the
            // ru stress option and in results mode.
            var writer = new ComputeFileWriter(null, p);
            writer.initialize_anisotropic_function_dictionary();
            writer.initialize_node_lists();
            writer.initialize_used_properties(false, true);

            IMesh3D mesh = writer.femsh;
            // A new bool array starts all false, so every element skipped below reports no extra
            // elastic copy.
            var extraElastic = new bool[mesh.Elements.Count];
            for (int i = 0; i < mesh.Elements.Count; i++)
            {
                // Elements with no geometry mapping have no material to check.
                if (!mesh.ElementID_To_GeometryUID.ContainsKey(i))
                    continue;
                // The element's geometry node is found through its geometry UID. A missing node,
                // or a first-stage property that is not MaterialData, leaves mat_applied null.
                var mat_applied = (p.RS3ModelGraph.getNodeFromID(mesh.GetGeometryNodeUID(i)) as GeometryNode)?.AppliedProperties[p.Stages.First()] as MaterialData;
                // Matches by ID against the writer's used solid materials. A material missing from
                // that list is skipped just like an unassigned one.
                var mat = mat_applied == null ? null : writer.usedSolidMaterials.Find(a => (a.ID == mat_applied.ID));
                if (mat == null)
                    continue;
                // Block-model elements keep their material and only get the elastic flag, so they
                // are not counted as using a copy.
                extraElastic[i] = (writer.use_SSR_Elastic_Material(mat, mesh, i) && !mat.IsBlockModel)
                    || writer._PlasticStudyRegion.UseElasticMaterial(mat, i, out _);
            }
            return extraElastic;
        }

        /// <summary>
        /// Returns the used solid materials in compute-file order. Derived materials are left out
        /// unless results mode is on and the version read from the project's .rs3compute file falls
        /// below the cut-off checked below.
        /// </summary>
        private static System.Collections.Generic.IReadOnlyList<MaterialData> get_used_solid_materials(RS3Project p, bool isResults = false)
        {
            //Solids
            var usedMats = p.UsedProperties.OfType<MaterialData>().Where(m => m.isDerivedMaterial == false).ToList();

            //Derived Materials no longer used, but RS2 required it, keeping related code in 4.0
            if (p.UsedProperties.OfType<MaterialData>().Any(m => m.isDerivedMaterial == true) && isResults)
            {
                var usedModelerVersion = GetUsedModelerVersion(p); //look at project file to see what modeler was used for this run
                var noDerivedMatsVersion = new System.Version("4.0.3.5"); //compute mode doesn't expect derived mats past this version
                var currentModelerVersion = new System.Version("1.0.0"); //this is true starting with v4.0.3. The compute mode for introduced for 4.0.0 v1.0.0 and 4.0.2 v1.0.0 processes derived materials like 4.0.3
                if(usedModelerVersion.CompareTo(currentModelerVersion) != 0 && usedModelerVersion.CompareTo(noDerivedMatsVersion) < 0)
                {
                    
                    usedMats = p.UsedProperties.OfType<MaterialData>().ToList(); //if previous version include derived materials because they may be results of consolidation
                }
            }
            //Block Models
            var ret = new List<MaterialData>(usedMats.Count);
            // Materials with no block type come first, then block-model masters, then children. A
            // material with any other BlockType value is not added.
            ret.AddRange(usedMats.Where(m => m.BlockType == MaterialData.BlockModelType.NONE));
            ret.AddRange(usedMats.Where(m => m.BlockType == MaterialData.BlockModelType.MASTER));
            ret.AddRange(usedMats.Where(m => m.BlockType == MaterialData.BlockModelType.CHILD));

            //Attempted, but insufficient, quick-sort solution to get anisotropic materials to run last on compute

            ret.Sort(
                (x, y) =>
                {
                    // The comparer ranks a non-anisotropic material before a generalized
                    // anisotropic one and treats two non-anisotropic materials as equal.
                    if (x.StrengthType != MaterialStrengthType.GENERALIZED_ANISOTROPIC && y.StrengthType == MaterialStrengthType.GENERALIZED_ANISOTROPIC)
                    {
                        return -1;
                    }
                    else if (x.StrengthType != MaterialStrengthType.GENERALIZED_ANISOTROPIC && y.StrengthType != MaterialStrengthType.GENERALIZED_ANISOTROPIC)
                    {
                        return 0;
                    }
                    else
                    {
                        return 1;
                    }
                });

            // ret2 holds the order left by the first sort and is handed to the anisotropic
            // comparer.
            var ret2 = new List<MaterialData>(ret); //backup before sorting

            // This is the first generalized anisotropic material in the list, or null when there
            // is none, in which case the second sort is skipped.
            var firstAnisoMatIdx = ret.FirstOrDefault(m => m.StrengthType == MaterialStrengthType.GENERALIZED_ANISOTROPIC);
            if (firstAnisoMatIdx != null)
            {
                var anisotropic_functions = create_anisotropic_function_dictionary(p);
                var startIdx = ret.IndexOf(firstAnisoMatIdx);
                // The tail from startIdx to the end is sorted as the anisotropic block. For
                // example, with 5 materials and the first anisotropic one at index 3, cnt is 2.
                var cnt = ret.Count - startIdx; //number of anisotropic mats.  The ones where order matters.
                // This static method has no writer state, so OrderAnisotropicStrength gets a
                // dictionary built fresh from p together with the ret2 order.
                ret.Sort(startIdx, cnt, new OrderAnisotropicStrength(anisotropic_functions, ret2));
            }
            return ret;
        }

        private static Version GetUsedModelerVersion(RS3Project p)
        {
            // Returned when the compute file is missing, or holds no usable version line before a
            // line containing solver.
            var ret = new Version("4.0.2.2");

            // The compute file is expected beside the project file, with the .rs3compute
            // extension.
            var file = Path.ChangeExtension(p.Location, "rs3compute");
            if (!File.Exists(file)) return ret;

            using (var fileStream = File.OpenRead(file))
            {
                using (var reader = new StreamReader(fileStream))
                {
                    String line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        // Scanning stops at the first line containing solver, so only a version
                        // line above it counts.
                        if (line.Contains("solver"))
                        {
                            break;
                        }
                        else if (line.StartsWith("version"))
                        {
                            // The version value is read from the line after the one starting with
                            // version.
                            string v = reader.ReadLine();
                            if (String.IsNullOrEmpty(v))
                            {
                                break; // Shouldn't be possible to have a solver-modeler executable version whose fields are less than 4 chars.
                            }
                            // At least five characters are needed, because indices 0, 2, 3 and 4
                            // are read.
                            if (v.Length < 5)
                            {
                                break;
                            }
                            // The characters at positions 0, 2, 3 and 4 become the four fields,
                            // skipping position 1. For example, 4.035 gives 4.0.3.5.
                            ret = new Version(string.Format("{0}.{1}.{2}.{3}", v[0], v[2], v[3], v[4])); 
                            break;
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Builds the user-defined block: a header line with the user-defined material's name, then
        /// each stage parameter as two spaces, its name with spaces turned to underscores, a colon
        /// and its value. No line break is placed between parameters.
        /// </summary>
        private string get_material_user_defined_parameters(MaterialData m, LORRAVIA.Stage stage)
        {
            string S = " User Defined: " + m.UserDefinedMaterialData.Name +
                       System.Environment.NewLine;
            foreach (var pair in m.getUserDefinedMaterialParametersAtStage(stage))
            {
                string name = pair.Name.Replace(' ', '_'); ;
                S += "  " + name + ": " + pair.Value.ToString();
            }

            return S;
        }

        /// <summary>
        /// Returns the stiffness text for one material at a stage: a header ending in the model
        /// keyword, a line break, the parameters on one line after two spaces, and an optional
        /// block-model line. unloading picks UnloadingData over LoadingData for the isotropic,
        /// transversely isotropic, orthotropic, non-linear and custom types; the remaining types
        /// read the same values either way.
        /// </summary>
        private string get_material_stiffness( MaterialData m, LORRAVIA.Stage stage, bool blockModelImported, bool unloading = false )
        {
            var mSt = m.Stiffness;
            string S = " Elastic Properties: ";
            // opt collects extra options. Only the isotropic case fills it, and it is appended at
            // the very end.
            string opt = string.Empty;

            switch (m.StiffnessType)
            {
                case MaterialStiffnessType.ISOTROPIC:
                    var stiffness_ISOT = mSt as IsotropicStiffness;
                    var data_ISOT = unloading ? stiffness_ISOT.UnloadingData : stiffness_ISOT.LoadingData;

                    // This section added to output Youngs Modulus with depth dependency option
                    // Youngs Modulus Depth Dependency
                    if (m.IsAnyDatumDependencyInUse() && (unloading && m.DatumDependencyUnloadingYoungsModulus.inuse == true || !unloading && m.DatumDependencyYoungModulus.inuse == true))
                    {
                        // Youngs Modulus Datum-depth dependency option chosen
                        YoungsModulusDatumDependency ymDatumDepend = unloading ? m.DatumDependencyUnloadingYoungsModulus : m.DatumDependencyYoungModulus;
                        // Depth mode writes the reference depth, and Radial mode writes the centre
                        // coordinates. Both write the peak change and peak cutoff, and
                        // EResChangePlaceholder is written as a literal 0.
                        var pksrc = ymDatumDepend.datum_type;
                        var refdpth = ymDatumDepend.datum;
                        var dpthX = ymDatumDepend.Center.X;
                        var dpthY = ymDatumDepend.Center.Y;
                        var dpthZ = ymDatumDepend.Center.Z;
                        var peakchnge = ymDatumDepend.peak_change;
                        var residualchnge = ymDatumDepend.residual_change;
                        var cputsrcpk = ymDatumDepend.peak_cutoff;
                        var cputsrcres = ymDatumDepend.residual_cutoff;
                        var cutofvalpk = ymDatumDepend.peak_cutoff_value;
                        var cutofvalres = ymDatumDepend.residual_cutoff_value;

                        // Output Youngs Modulus with options
                        if (pksrc == DepthRadial.Depth)
                        {
                            // E and nu here come from the base values, not the per-stage values
                            // used by the constant option. The cutoff flag is written as 0 or 1.
                            S += "Datum_Depth" + System.Environment.NewLine +
                                 "  nu: " + Nu(data_ISOT.PoissonsRatio).ToString() +
                                 " E: " + data_ISOT.YoungsModulus.ToString() +
                                 " RefDepth: " + refdpth.ToString() +
                                 " EChange: " + peakchnge.ToString() +
                                 " EResChangePlaceholder: " + "0" +
                                 " ECutFlag: " + Convert.ToInt32(cputsrcpk).ToString() +
                                 " ECut: " + cutofvalpk.ToString();
                        }
                        else if (pksrc == DepthRadial.Radial)
                        {
                            S += "Datum_Radius" + System.Environment.NewLine +
                                 "  nu: " + Nu(data_ISOT.PoissonsRatio).ToString() +
                                 " E: " + data_ISOT.YoungsModulus.ToString() +
                                 " ECenterX: " + dpthX.ToString() +
                                 " ECenterY: " + dpthY.ToString() +
                                 " ECenterZ: " + dpthZ.ToString() +
                                 " EChange: " + peakchnge.ToString() +
                                 " EResChangePlaceholder: " + "0" +
                                 " ECutFlag: " + cputsrcpk.ToString() +
                                 " ECut: " + cutofvalpk.ToString();
                        }
                    }
                    else
                    {
                        // Youngs Modulus Constant option (no depth dependency)
                        S += "LinearElastic" + System.Environment.NewLine +
                             "  nu: " + Nu(data_ISOT.PoissonsRatioAtStage(stage)).ToString() +
                             " E: " + data_ISOT.YoungsModulusAtStage(stage).ToString() +
                             (data_ISOT.UsesYoungsModulusResidual ? " Er: " + data_ISOT.YoungsModulusResidualAtStage(stage).ToString() : "");
                    }

                    // Block-model options are added only when BlockModel finds them applicable to
                    // this stiffness and import state. They go on their own line at the end.
                    if (BlockModel.LinearElasticBlockDataOptionApplicable(stiffness_ISOT, blockModelImported))
                    {
                        opt += BlockModel.GetLinearElasticOptions(stiffness_ISOT, true);
                    }
                    break;

                case MaterialStiffnessType.TRANSVERSELY_ISOTROPIC:
                    var stiffness_TI = mSt as TransverselyIsotropicStiffness;
                    var data_TI = unloading ? stiffness_TI.UnloadingData : stiffness_TI.LoadingData;
                    // E2Direction is cloned before normalizing so the material's stored vector is
                    // not rescaled. The assert checks for a zero vector only in debug builds.
                    var e2dir_TI = data_TI.E2Direction.Clone() as Vector3D;
                    Debug.Assert(!(e2dir_TI.X == 0 && e2dir_TI.Y == 0 && e2dir_TI.Z == 0));
                    e2dir_TI.Normalize();
                    S += "Transversely_Isotropic" + System.Environment.NewLine +
                         "  E1: " + data_TI.E1E3AtStage(stage).ToString() +
                         " E2: " + data_TI.E2AtStage(stage).ToString() +
                         " nu12: " + Nu(data_TI.V12AtStage(stage)).ToString() +
                         " nu1z: " + Nu(data_TI.V13AtStage(stage)).ToString() +
                         " G12: " + data_TI.ShearModulusAtStage(stage).ToString() +
                         " N1x: " + e2dir_TI.X.ToString() +
                         " N1y: " + e2dir_TI.Y.ToString() +
                         " N1z: " + e2dir_TI.Z.ToString();
                    break;

                case MaterialStiffnessType.ORTHOTROPIC:
                    var stiffness_ORT = mSt as OrthotropicStiffness;
                    var data_ORT = unloading ? stiffness_ORT.UnloadingData : stiffness_ORT.LoadingData;
                    var d1 = data_ORT.E1Direction.Clone() as Vector3D;
                    d1.Normalize();
                    var d2 = data_ORT.E2Direction.Clone() as Vector3D;
                    d2.Normalize();
                    // The third axis is the normalized cross product of the first two; for
                    // example, d1 (1,0,0) and d2 (0,1,0) give d3 (0,0,1). d1 and d2 are written as
                    // normalized but are not forced perpendicular.
                    var d3 = Vector3D.Cross(d1, d2);
                    d3.Normalize();
                    // nu21, nuz2 and nuz1 come from the reciprocal relation nu_ji = nu_ij * E_j /
                    // E_i before Nu is applied. For example, nu12 0.3, E1 20 and E2 10 give nu21
                    // 0.15.
                    S += "Orthotropic" + System.Environment.NewLine +
                         "  E1: " + data_ORT.E1AtStage(stage).ToString() +
                         " E2: " + data_ORT.E2AtStage(stage).ToString() +
                         " Ez: " + data_ORT.E3AtStage(stage).ToString() +
                         " nu12: " + Nu(data_ORT.V12AtStage(stage)).ToString() +
                         " nu21: " + Nu(data_ORT.V12AtStage(stage) * data_ORT.E2AtStage(stage) / data_ORT.E1AtStage(stage)).ToString() +
                         " nu2z: " + Nu(data_ORT.V23AtStage(stage)).ToString() +
                         " nuz2: " + Nu(data_ORT.V23AtStage(stage) * data_ORT.E3AtStage(stage) / data_ORT.E2AtStage(stage)).ToString() +
                         " nu1z: " + Nu(data_ORT.V13AtStage(stage)).ToString() +
                         " nuz1: " + Nu(data_ORT.V13AtStage(stage) * data_ORT.E3AtStage(stage) / data_ORT.E1AtStage(stage)).ToString() +
                         " G12: " + data_ORT.G12AtStage(stage).ToString() +
                         " G23: " + data_ORT.G23AtStage(stage).ToString() +
                         " G31: " + data_ORT.G13AtStage(stage).ToString() +
                         " Ix: " + d1.X.ToString() +
                         " Iy: " + d1.Y.ToString() +
                         " Iz: " + d1.Z.ToString() +
                         " mx: " + d2.X.ToString() +
                         " my: " + d2.Y.ToString() +
                         " mz: " + d2.Z.ToString() +
                         " nx: " + d3.X.ToString() +
                         " ny: " + d3.Y.ToString() +
                         " nz: " + d3.Z.ToString();
                    break;

                case MaterialStiffnessType.DUNCAN_CHANG_HYPERBOLIC:
                    // only valid when used with Mohr-Coulomb strength and is enforced in the GUI
                    var stiffness_DC = mSt as DuncanChangHyperbolicStiffness;
                    // The strength is cast to MohrCoulombStrength; the friction angle, cohesion
                    // and plastic flag are all read from it.
                    var strength_DC = m.Strength as MohrCoulombStrength;
                    int plasticBehaviorFlag = strength_DC.IsPlastic == true ? 1 : 0;
                    // nu_variable is 1 when Poisson's ratio is stress dependent and 0 otherwise,
                    // and is passed through Nu like the other ratios.
                    S += "Duncan_Chang" + System.Environment.NewLine +
                         "  ke: " + stiffness_DC.ModulusNumberAtStage(stage).ToString() +
                         " nExp: " + stiffness_DC.ModulusExponentNAtStage(stage).ToString() +
                         " Kur: " + stiffness_DC.UnloadingModulusNumberAtStage(stage).ToString() +
                         " nu_variable: " + Nu(stiffness_DC.PoissonRatioSource == DuncanChangHyperbolicStiffness.PoissonsRatioType.STRESS_DEPENDENT ? 1u : 0).ToString() +
                         " nu: " + Nu(stiffness_DC.PoissonsRatioAtStage(stage)).ToString() +
                         " kb: " + stiffness_DC.BulkModulusNumberAtStage(stage).ToString() +
                         " mExp: " + stiffness_DC.BulkModulusExponentMAtStage(stage).ToString() +
                         " Patm: " + stiffness_DC.AtmosphericPressureAtStage(stage).ToString() +
                         " Rf: " + stiffness_DC.FailureRatioRFAtStage(stage).ToString() +
                         " phi: " + strength_DC.FrictionAngleAtStage(stage).ToString() +
                         " C: " + strength_DC.CohesionAtStage(stage).ToString() +
                         " Plastic_Behavior: " + plasticBehaviorFlag.ToString();
                    break;

                case MaterialStiffnessType.ISOTROPIC_FOR_CAMCLAY_STRENGTH:
                    var strength_CC = m.Strength as CamClayStrength;
                    var stiffness_ISOC = mSt as IsotropicStiffnessForCamClay;
                    // useOCR is 0 when the initial state is given by preconsolidation pressure,
                    // which is then written as Pc/OCR. Otherwise useOCR is 1 and the
                    // overconsolidation ratio is written.
                    uint useOCR = strength_CC.InitialStateOfConsolidation == CamClayStrength.InitialStateOfConsolidationType.PRECONSOLIDATION_PRESSURE_PO ? 0u : 1u;
                    double ocrOrPo = strength_CC.InitialStateOfConsolidation == CamClayStrength.InitialStateOfConsolidationType.PRECONSOLIDATION_PRESSURE_PO ? strength_CC.PreconsolidationStressAtStage(stage) : strength_CC.OverconsolidationRatioAtStage(stage);
                    // N is the normal compression line value when that source is chosen. Otherwise
                    // it is derived from the critical state line: Gamma + lambda for Cam Clay, and
                    // Gamma + ln 2 * lambda for the modified model. For example, Gamma 2.0 and
                    // lambda 0.1 give 2.1 or about 2.069.
                    double SPV = strength_CC.SpecificVolumeAtUnitPressure == CamClayStrength.SpecificVolumeAtUnitPressureType.NORMAL_COMPRESSION_LINE_N
                        ? strength_CC.NormalCompressionLineNAtStage(stage)
                        : m.StrengthType == MaterialStrengthType.CAM_CLAY
                            ? strength_CC.CriticalStateLineGammaAtStage(stage) + strength_CC.LambdaAtStage(stage)
                            : strength_CC.CriticalStateLineGammaAtStage(stage) + Math.Log(2.0) * strength_CC.LambdaAtStage(stage);

                    // GModulus is written as 0.0 when constant Poisson's ratio is chosen, and as
                    // the stage shear modulus otherwise. p1 is fixed at 1.0, and the water unit
                    // weight comes from the project's groundwater setting.
                    S += (m.StrengthType == MaterialStrengthType.CAM_CLAY ? "Cam_Clay" : "ModCam_Clay") + System.Environment.NewLine +
                         "  MSlope: " + strength_CC.CriticalStateLineSlopeMAtStage(stage).ToString() +
                         " lambda: " + strength_CC.LambdaAtStage(stage).ToString() +
                         " Kappa: " + strength_CC.KappaAtStage(stage).ToString() +
                         " p1: " + 1.0.ToString() +
                         " N: " + SPV.ToString() +
                         " Pc/OCR: " + ocrOrPo.ToString() +
                         " useOCR: " + useOCR.ToString() +
                         " GModulus: " + (stiffness_ISOC.ElasticParameters == IsotropicStiffnessForCamClay.ElasticParameterType.CONSTANT_POISSON_RATIO ? 0.0 : stiffness_ISOC.ShearModulusAtStage(stage)).ToString() +
                         " nu: " + Nu(stiffness_ISOC.PoissonsRatioAtStage(stage)).ToString() +
                         " UnitWeightWater: " + project.GWSetting.PoreFluidWeight.ToString();
                    break;

                case MaterialStiffnessType.NON_LINEAR_ISOTROPIC:
                    var stiffness_NL = mSt as NonLinearStiffness;
                    var nlData = unloading ? stiffness_NL.UnloadingData : stiffness_NL.LoadingData;
                    // Only the three listed formulas write anything; another FormulaSource value
                    // leaves just the header.
                    var nlSrc = stiffness_NL.FormulaSource;
                    switch (nlSrc)
                    {
                        case NonLinearStiffness.FormulaType.FORMULA_1:
                            var nlf1 = nlData.Formula as StiffnessFormula1;
                            S += "NonLinear_1" + System.Environment.NewLine +
                                 "  nu: " + Nu(nlData.PoissonsRatioAtStage(stage)).ToString() +
                                 " E0: " + nlf1.InitialEAtStage(stage).ToString() +
                                 " RefPressure: " + nlf1.PrefAtStage(stage).ToString() +
                                 " Alpha: " + nlf1.AlphaAtStage(stage).ToString() +
                                 " E_Residual: " + nlData.YoungsModulusResidualAtStage(stage).ToString();
                            break;
                        case NonLinearStiffness.FormulaType.FORMULA_2:
                            var nlf2 = nlData.Formula as StiffnessFormula2;
                            S += "NonLinear_2" + System.Environment.NewLine +
                                 "  nu: " + Nu(nlData.PoissonsRatioAtStage(stage)).ToString() +
                                 " E0: " + nlf2.InitialEAtStage(stage).ToString() +
                                 " RefPressure: " + nlf2.PrefAtStage(stage).ToString() +
                                 " a: " + nlf2.AAtStage(stage).ToString() +
                                 " b: " + nlf2.BAtStage(stage).ToString() +
                                 " m: " + nlf2.MAtStage(stage).ToString() +
                                 " E_Residual: " + nlData.YoungsModulusResidualAtStage(stage).ToString();
                            break;
                        case NonLinearStiffness.FormulaType.FORMULA_3:
                            var nlf3 = nlData.Formula as StiffnessFormula3;
                            S += "NonLinear_3" + System.Environment.NewLine +
                                 "  nu: " + Nu(nlData.PoissonsRatioAtStage(stage)).ToString() +
                                 " Alpha: " + nlf3.AAtStage(stage).ToString() +
                                 " G_Max: " + nlf3.GMaxAtStage(stage).ToString() +
                                 " Gama_Y: " + nlf3.TaoYAtStage(stage).ToString() +
                                 " r: " + nlf3.RAtStage(stage).ToString() +
                                 " E_Residual: " + nlData.YoungsModulusResidualAtStage(stage).ToString();
                            break;
                    }
                    break;

                case MaterialStiffnessType.CUSTOM:
                    var stiffness_CUST = mSt as CustomFunctionStiffness;
                    var data_CUST = unloading ? stiffness_CUST.UnloadingData : stiffness_CUST.LoadingData;
                    // The header line carries the function description, with spaces turned to
                    // underscores, and the point count. Each data point then goes on its own line,
                    // with no line break after the last one.
                    S += EnumViewConverter.GetEnumDescription(stiffness_CUST.FunctionSource).Replace(' ', '_') +
                        " nPoints: " + data_CUST.Function.DataPoints.Count.ToString() +
                        System.Environment.NewLine;

                    foreach (var F in data_CUST.Function.DataPoints)
                    {
                        // A constant Poisson's ratio set on the function replaces each point's own
                        // value.
                        double nuX = data_CUST.Function.IsConstantPoissonsRatio
                                   ? data_CUST.Function.PoissonsRatio
                                   : F.PoissonsRatio;
                        S += "  q: " + F.Q.ToString() +
                             " E: " + F.YoungsModulus.ToString() +
                             " nu: " + Nu(nuX).ToString() +
                             (F == data_CUST.Function.DataPoints.Last() ? "" : System.Environment.NewLine);
                    }
                    break;

                case MaterialStiffnessType.BARCELONA_BASIC:
                    var stiffness_BASC = mSt as BarcelonaBasicStiffness;
                    var strength_BASC = m.Strength as BarcelonaBasicStrength;
                    // These values are read directly rather than per stage. useConstantG is 1
                    // whenever ElasticParameters differs from its enum's default value.
                    S += "Barcelona_Basic" + System.Environment.NewLine +
                         "  MSlope: " + strength_BASC.SlopeCritStateLines.ToString() +
                         " use_Lode: " + (strength_BASC.IncludeLodesAngle ? 1 : 0).ToString() +
                         " lambda: " + strength_BASC.Lambda.ToString() +
                         " Kappa: " + strength_BASC.Kappa.ToString() +
                         " p1: " + 1.ToString() +
                         " N: " + strength_BASC.SpecificVolAtUnitPressure.ToString() +
                         " useOCR: " + (strength_BASC.InitialStateOfConsolidation == CamClayStrength.InitialStateOfConsolidationType.PRECONSOLIDATION_PRESSURE_PO ? 0 : 1).ToString() +
                         " OCR: " + strength_BASC.OverConsolidationratio.ToString() +
                         " P0: " + strength_BASC.PreConsolidationPressure.ToString() +
                         " useConstantG: " + (stiffness_BASC.ElasticParameters != default ? 1 : 0).ToString() +
                         " GModulus: " + stiffness_BASC.ShearModulus.ToString() +
                         " nu: " + Nu(stiffness_BASC.PoissonsRatio).ToString() +
                         " useAutoAlfa: " + (strength_BASC.AutoCalcAlfaFactor ? 1 : 0).ToString() +
                         " Alfa: " + strength_BASC.AlfaFactor.ToString() +
                         " MinBulkModulus: " + strength_BASC.MinBulkModulus.ToString() +
                         " _K_Tension_Suction: " + strength_BASC.KTensionSuction.ToString() +
                         " _kapa_Suction: " + strength_BASC.KappaSuction.ToString() +
                         " _r: " + strength_BASC.RParameter.ToString() +
                         " _beta: " + strength_BASC.BetaParameter.ToString() +
                         " _RefPressure: " + strength_BASC.RefMeanStress.ToString() +
                         " _pAtm: " + strength_BASC.AtmosphericPressure.ToString();
                    break;
                case MaterialStiffnessType.MANZARI_AND_DAFALIAS_STIFFNESS:
                case MaterialStiffnessType.CH_SOIL_STIFFNESS:
                case MaterialStiffnessType.CY_SOIL_STIFFNESS:
                case MaterialStiffnessType.DOUBLE_YIELD_STIFFNESS:
                case MaterialStiffnessType.HARDENING_SOIL_STIFFNESS:
                case MaterialStiffnessType.HARDENING_SOIL_STIFFNESS_SMALL_STRAIN:
                case MaterialStiffnessType.SOFT_SOIL:
                case MaterialStiffnessType.SOFT_SOIL_CREEP:
                case MaterialStiffnessType.SWELLING_ROCK:
                case MaterialStiffnessType.NORSAND_STIFFNESS:
                    // These types return an empty string, since S is cleared and opt stays empty.
                    // A stiffness type with no case at all keeps only the header text.
                    S = string.Empty;
                    break;
            }
            // opt is added on a new line, indented two spaces, only when it is non-empty.
            S += String.IsNullOrEmpty(opt) ? "" : System.Environment.NewLine + "  " + opt;

            return S;
        }
    }
}
