using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dallatix.RTree;
using devDept.Geometry;
using LORRAVIA;

namespace RS3
{
    /// <summary>
    /// The entry of the compute file writer: the state the section writers share, and the order in
    /// which they write the file, stage by stage.
    /// </summary>
    public partial class ComputeFileWriter
    {
        #region shared state

        /// <summary>
        /// Outcome of the write; section writers append warnings to it.
        /// </summary>
        ComputeFileWriterResult Result;

        IMesh3D femsh;

        /// <summary>
        /// Count of the elements written so far, that is the next 0-based element id; an id is
        /// written one-based as eID + 1.
        /// </summary>
        int eID;

        List<GWBCGeometryNode> gwBC = new List<GWBCGeometryNode>();
        List<GWBCData> usedGWBCProperties = new List<GWBCData>();
        Dictionary<int, int> usedGWBCPlanePropIdx_to_usedWickDrainMatIdx = new Dictionary<int, int>();
        Dictionary<int, int> usedGWBCLinePropIdx_to_usedWickDrainMatIdx = new Dictionary<int, int>();

        List<MaterialData> usedSolidMaterials = new List<MaterialData>();
        List<Tuple<MaterialData, MaterialData>> usedSolidBaseMaterials = new List<Tuple<MaterialData, MaterialData>>();
        Dictionary<MaterialData, Tuple<int, MaterialData>> usedSolidMaterials_to_ssrSolidMaterials = new Dictionary<MaterialData, Tuple<int, MaterialData>>();
        Dictionary<Stage, HashSet<MaterialData>> stage_to_usedSolidMaterial = new Dictionary<Stage, HashSet<MaterialData>>();
        List<GeometryNode> ssrAreas = new List<GeometryNode>();

        Dictionary<string, GeneralizedAnisotropicStrengthFunction> _anisotropic_functions = new Dictionary<string, GeneralizedAnisotropicStrengthFunction>();
        Dictionary<string, int> usedAnisotropicSurfaceID = new Dictionary<string, int>();
        Dictionary<string, List<Point3D>> anisotropicSurfaceID_to_Ctr = new Dictionary<string, List<Point3D>>();
        Dictionary<string, RTree<List<Point3D>>> anisotropicSurfaceID_to_Tri = new Dictionary<string, RTree<List<Point3D>>>();

        List<InterfaceData> usedInterfaces = new List<InterfaceData>();
        Dictionary<InterfaceData, Tuple<int, InterfaceData>> usedInterfaceData_to_ssrInterfaceData = new Dictionary<InterfaceData, Tuple<int, InterfaceData>>();
        Dictionary<Stage, List<InterfaceData>> stage_to_usedInterfaces = new Dictionary<Stage, List<InterfaceData>>();

        List<LinerLayerData> usedLinerLayers = new List<LinerLayerData>();
        Dictionary<Stage, List<LinerLayerData>> stage_to_usedLinerLayers = new Dictionary<Stage, List<LinerLayerData>>();
        List<(Stage, string, LinerLayerData, int, int)> usedRelativeLiners = new List<(Stage, string, LinerLayerData, int, int)>();
        Dictionary<Stage, HashSet<int>> stage_to_usedRelativeLiners = new Dictionary<Stage, HashSet<int>>();

        List<RS3BoltData> usedBolts = new List<RS3BoltData>();
        Dictionary<int, int> usedBoltMatIdx_to_usedBoltInterfaceIdx = new Dictionary<int, int>();

        List<BeamData> usedBeams = new List<BeamData>();
        Dictionary<Stage, List<BeamData>> stage_to_usedBeams = new Dictionary<Stage, List<BeamData>>();

        List<PFPData> usedForepolePile = new List<PFPData>();
        Dictionary<PFPData, List<int>> usedForepolePileIDs = new Dictionary<PFPData, List<int>>();
        Dictionary<Stage, List<PFPData>> stage_to_usedPiles = new Dictionary<Stage, List<PFPData>>();

        /// <summary>
        /// Load removals noted while a stage is written, keyed by the stage they are written in.
        /// </summary>
        Dictionary<Stage, List<string>> stage_to_rm_load = new Dictionary<Stage, List<string>>();
        Dictionary<string, List<IReadOnlyList<int>>> rm_load_to_nids = new Dictionary<string, List<IReadOnlyList<int>>>();
        Dictionary<LoadGeometryNode, int> spring_to_topId = new Dictionary<LoadGeometryNode, int>();

        /// <summary>
        /// The restraints written in the previous stage, so a stage writes only the changed ones.
        /// </summary>
        IReadOnlyDictionary<int, string> displacement_prev = new Dictionary<int, string>();
        Dictionary<int, string> displacement_restraint_state = new Dictionary<int, string>();

        Dictionary<int, int> dynamic_bc_ids;
        Dictionary<int, int> dynamic_freefield_bc_ids;
        HashSet<int> taken_nodes;
        Dictionary<int, Tuple<List<string>, DynamicLoadType>> seen_dynamic_nodes = new Dictionary<int, Tuple<List<string>, DynamicLoadType>>();

        /// <summary>
        /// Sections held back until the end of the stage (element deletions).
        /// </summary>
        List<string> _buffered_txts = new List<string>();

        #endregion

        #region construction

        /// <summary>
        /// A writer with a null file name only prepares the used properties (see GetSolidMaterials).
        /// </summary>
        public ComputeFileWriter(string fileName, RS3Project p)
        {
            this.fileName = fileName;
            this.project = p;
            this.Result = new ComputeFileWriterResult();
            this.femsh = p?.GetFEMesh;
        }

        #endregion

        #region entry

        /// <summary>
        /// Writes the compute file of the project at fileName. A failure in any section is returned
        /// as an unsuccessful result carrying the error message; warnings are collected on the way.
        /// </summary>
        public static ComputeFileWriterResult SaveComputeFile(string fileName, RS3Project project)
        {
            var writer = new ComputeFileWriter(fileName, project);
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            try
            {
                // The engine reads numbers with a point as the decimal separator, so the file is
                // written in the invariant culture whatever the machine's settings.
                System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
                writer.write_compute_file();
                writer.Result.Success = true;
            }
            catch (Exception e)
            {
                writer.Result.Success = false;
                writer.Result.ErrorMessage = e.Message;
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
            return writer.Result;
        }

        /// <summary>
        /// Prepares the used properties and element lookups, then writes every stage: its header,
        /// the material sections, the mesh (first stage) and the elements added or changed in the
        /// stage, then its boundary conditions, loads, stresses and groundwater data.
        /// </summary>
        private void write_compute_file()
        {
            initialize_anisotropic_function_dictionary();
            initialize_node_lists();
            initialize_used_properties(true);
            initialize_support_elements();
            initialize_dynamic_load_library();
            initialize_gwbc_flux_writer();
            initialize_joint_element_generator();
            initialize_joint_traction_processor();
            remove_precomputed_dynamic();

            _transient_props = project.UsedProperties.OfType<GWBCData>().Where(g => g.is_transient).ToList();
            _unknown_bc_plane_writer = UnknownBCPlaneElementWriter.Create(project, IDX_BEGIN, usedGWBCPlanePropIdx_to_usedWickDrainMatIdx);
            _unknown_bc_line_writer = UnknownBCLineElementWriter.Create(project, IDX_BEGIN, usedGWBCLinePropIdx_to_usedWickDrainMatIdx);
            _Seepage_Element_Writer = SeepageElementWriter.Create(project, IDX_BEGIN, usedGWBCPlanePropIdx_to_usedWickDrainMatIdx);

            pwp_pointset_builder = new PWPPointSetBuilder(project);
            pwp_pointset_builder.RunComputation();

            var field_stress_builder = new InitialFieldStressBuilder(project);
            field_stress_builder.Configure();
            field_stress_builder.CalculateInitialFieldStress();
            List<NodeData> field_stress = field_stress_builder.AllData?.Get(StressBuilder.ELEMENT_CENTRE);

            var sjt = StagedJointTracker.Create((femsh as IJointedMesher3D)?.SolidJointer);

            using (fw = new StreamWriter(File.Create(fileName)))
            {
                foreach (Stage s in project.Stages)
                {
                    _buffered_txts.Clear();

                    write_stage_header(s);

                    // materials
                    write_solid_materials(s);
                    write_interface_properties(s);
                    write_lining_properties(s);
                    write_bolt_properties(s);
                    write_beam_properties(s);
                    write_pile_properties(s);
                    write_wick_drain_unknownBC_properties(s);
                    write_wick_drain_properties(s);
                    write_dynamic_functions(s);
                    write_gwbc_user_functions(s);

                    // elements
                    if (s == project.Stages.First())
                        write_mesh(project.RS3ModelGraph.FEMeshNode);
                    write_jointed_mesh(s, sjt, out Dictionary<int, ElementBase> updated_ses);
                    if (updated_ses == null)
                        updated_ses = new Dictionary<int, ElementBase>();
                    write_joints(s, sjt);
                    write_liners(s, updated_ses, sjt);
                    write_bolt_related(s);
                    write_beams(s);
                    write_pile_forepoles(s);
                    write_wick_drain_data(s);
                    write_unknown_bc(s, updated_ses, sjt);
                    write_seepage_gwbc(s, updated_ses, sjt);
                    init_element_index_helper();
                    precompute_dynamic(s);
                    write_dynamic_bcs(s);
                    write_dynamic_transmit_bcs(s);

                    // conditions
                    write_displacement_restraints(s, sjt);
                    write_springs(s, sjt);
                    write_loads(s, sjt);
                    write_ponded_water_loads(s, sjt);
                    write_joint_traction(s);
                    write_stresses(field_stress, s);
                    write_water_pore_pressures(s, sjt);
                    write_nodal_gwbc(s, sjt);
                    write_flux_gwbc(s, sjt);
                    write_dischargeSections(s);
                    write_dynamic_loads(s);
                    write_dynamic_time_queries(s);

                    foreach (var txt in _buffered_txts)
                        fw.WriteLine(txt);
                }
            }

            remove_precomputed_dynamic();
        }

        #endregion

        #region helpers

        /// <summary>
        /// Collects the boundary condition leaves the section writers go through.
        /// </summary>
        private void initialize_node_lists()
        {
            var leaves = project.RS3ModelGraph.getLeaves(false).ToList();
            gwBC = leaves.OfType<GWBCGeometryNode>().ToList();
            displacementBC = leaves.OfType<DisplacementGeometryNode>().ToList();
        }

        /// <summary>
        /// Holds lines back until the end of the stage being written.
        /// </summary>
        private void buffer_txts(IEnumerable<string> txts)
        {
            _buffered_txts.AddRange(txts);
        }

        /// <summary>
        /// The anisotropic surfaces used by the materials, in solver index order.
        /// </summary>
        private IEnumerable<string> get_ani_surface_list()
        {
            return usedAnisotropicSurfaceID.OrderBy(kv => kv.Value).Select(kv => kv.Key).ToList();
        }

        /// <summary>
        /// The used materials whose multi-yield strength is built on the given base material.
        /// </summary>
        private List<MaterialData> GetParentMaterials(MaterialData baseMaterial)
        {
            return usedSolidBaseMaterials.Where(pair => pair.Item2 == baseMaterial).Select(pair => pair.Item1).Distinct().ToList();
        }

        #endregion
    }
}
