/*
 * Turns project and mesh data into the text header that starts each stage of the compute file,
 * written through the shared writer fw. One part indexes the mesh's support elements by support
 * UID, keeping only supports still present in the geometry graph, and groups added interface nodes
 * by install stage and dual node ID. The stage writer emits a full general and model block for the
 * first stage and a shorter solver block with a "STAGE: n" line for later stages. It then appends
 * a shared "stage data:" section with seismic loading, dynamic or transient time stepping and
 * natural frequencies. analysis_mode, hasWater and hasRuPressureCalc decide the analysis mode
 * keyword for a stage from its groundwater method, dynamic flags and material water conditions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORRAVIA;
using System.IO.Compression;
using System.Xml.Serialization;
using System.Reflection;

namespace RS3
{
    /// <summary>
    /// Writes java file
    /// </summary>
    public partial class ComputeFileWriter
    {
        /// <summary>
        /// Each map keeps only entries whose key is a node in project.GeomGraph, then regroups the
        /// element list as an ILookup: liners by layer, bolts and beams by bID, PFPs by pID. A
        /// lookup allows many elements per key and yields an empty sequence for a key it lacks.
        /// </summary>
        private void initialize_support_elements()
        {
            this.liner_elements =    femsh.SupportElements.LinerUID_To_LinerElements
                                     .Where(e => project.GeomGraph.hasNode(e.Key))
                                     .Select(e => new KeyValuePair<string, ILookup<int, ILiningElement>>(e.Key, e.Value.ToLookup(l => l.layer)))
                                     .ToDictionary(k => k.Key, k => k.Value);

            this.bolt_elements =    femsh.SupportElements.BoltUID_To_BoltElements
                                    .Where(e => project.GeomGraph.hasNode(e.Key))
                                    .Select(e => new KeyValuePair<string, ILookup<int, IBoltElement>>(e.Key, e.Value.ToLookup(b => b.bID)))
                                    .ToDictionary(k => k.Key, k => k.Value);

            this.pfp_elements = femsh.SupportElements.PFPUID_To_PFPElements
                                .Where(e => project.GeomGraph.hasNode(e.Key))
                                .Select(e => new KeyValuePair<string, ILookup<int, IPFPElement>>(e.Key, e.Value.ToLookup(p => p.pID)))
                                .ToDictionary(k => k.Key, k => k.Value);

            this.beam_elements = femsh.SupportElements.BeamUID_To_BeamElements
                                  .Where(e => project.GeomGraph.hasNode(e.Key))
                                  .Select(e => new KeyValuePair<string, ILookup<int, BeamElement>>(e.Key, e.Value.ToLookup(b => b.bID)))
                                  .ToDictionary(e => e.Key, e => e.Value);

            // Flattens every kept liner into one map keyed by element uID; Dictionary.Add throws
            // ArgumentException if the same uID occurs twice, whether in one liner or across
            // liners.
            var liner_uid_elements_dictionary = new Dictionary<string, ILiningElement>();
            foreach (var liner in femsh.SupportElements.LinerUID_To_LinerElements.Where(e => project.GeomGraph.hasNode(e.Key)))
            {
                foreach (var element in liner.Value)
                {
                    liner_uid_elements_dictionary.Add(element.uID, element);
                }
            }
            this.liner_elements_uID = liner_uid_elements_dictionary;


            // Nesting is install stage, then nID_dual, then a set of nodes; for example two added
            // nodes with install stage S2 and nID_dual 7 both end up in new_interfaces[S2][7].
            var new_interfaces = new Dictionary<Stage, Dictionary<int, HashSet<InterfaceNode>>>();
            var new_interface_nodes = femsh.SupportElements.GetAddedInterfaceNodes();
            foreach (var interface_node in new_interface_nodes)
            {
                // Inner containers are created the first time a stage or dual ID is seen, so the
                // Add below never meets a missing key; the HashSet drops nodes that compare equal.
                if (!new_interfaces.ContainsKey(interface_node.install_stage)) new_interfaces.Add(interface_node.install_stage, new Dictionary<int, HashSet<InterfaceNode>>());
                if (!new_interfaces[interface_node.install_stage].ContainsKey(interface_node.nID_dual))
                    new_interfaces[interface_node.install_stage].Add(interface_node.nID_dual, new HashSet<InterfaceNode>());
                new_interfaces[interface_node.install_stage][interface_node.nID_dual].Add(interface_node);
            }
            this.new_interface_nodes = new_interfaces;
        }

        /// <summary>
        /// The first stage is found by reference comparison with Stages.First(), which throws
        /// InvalidOperationException when the project has no stages; both branches then share the
        /// "stage data:" section.
        /// </summary>
        private void write_stage_header(Stage stage)
        {
            RS3Project projectLocal = project;
            AnalysisSettings analysis_settings = projectLocal.AnalysisSetting;
            GroundwaterSettings gw_setting = projectLocal.GWSetting;

            // Keeps "no defined" when Convergence matches none of the three cases; otherwise
            // energy maps to "energy", force to "local" and force plus energy to "global".
            string convergence = "no defined";

            switch (analysis_settings.Convergence)
            {
                case AnalysisSettings.ConvergenceCriteria.ABSOLUTE_ENERGY:
                    convergence = "energy";
                    break;
                case AnalysisSettings.ConvergenceCriteria.ABSOLUTE_FORCE:
                    convergence = "local";
                    break;
                case AnalysisSettings.ConvergenceCriteria.ABSOLUTE_FORCE_ENERGY:
                    convergence = "global";
                    break;
            }

            if (stage == projectLocal.Stages.First())
            {
                this.fw.WriteLine("#GENERAL DATA");
                this.fw.WriteLine("model description:");
                this.fw.WriteLine("title: RS3 2 compute file");
                this.fw.WriteLine("version: ");

                // lazy way of recording version information in the java file
                Version version = Assembly.GetExecutingAssembly().GetName().Version;
                string writeVersion = string.Format("{0}.{1}{2}{3}", version.Major, version.Minor, version.Build, version.Revision);

                this.fw.WriteLine(writeVersion);
                this.fw.WriteLine("description: ");

                this.fw.WriteLine("option: 3D");

                // The solver writer is chosen by solver type, and its formatted text opens a
                // single line of space-separated "key: value" tokens that stays open until the
                // steps_GW WriteLine.
                SolverWriter selected_solver = SolverWriter.GetSolverByType(analysis_settings.Solver);
                string solver_prop = selected_solver.WriteFormatedData(analysis_settings);

                this.fw.Write(solver_prop + " ");

                if (analysis_settings.AccelerateInitialStiffness)
                    this.fw.Write("Accelerate: 1 ");

                this.fw.Write("nCurveFit: " + analysis_settings.IterationsTrackConvergence + "  ");

                this.fw.Write("maxiter: " + analysis_settings.Iterations + "  ");
                // The fluid iteration limit is written only for coupled Biot analysis or a
                // transient or steady-state groundwater method.
                if (analysis_settings.Method == AnalysisSettings.AnalysisMethod.COUPLED_BIOT ||
                    gw_setting.Method == GWMethod.GW_TRANSIENT ||
                    gw_setting.Method == GWMethod.GW_STEADYSTATE)
                    this.fw.Write("maxiterfluid: " + gw_setting.max_num_iterations + "  ");

                this.fw.Write("miniter: " + analysis_settings.IterationsMin + "  ");
                this.fw.Write("maxalpha: " + analysis_settings.AlphaMax + "  ");
                this.fw.Write("minalpha: " + analysis_settings.AlphaMin + "  ");

                this.fw.Write("maxDeltaForce: " + analysis_settings.LoadIncrementMax + "  ");
                this.fw.Write("minDeltaForce: " + analysis_settings.LoadIncrementMin + "  ");
                this.fw.Write("initialDeltaForce: " + analysis_settings.LoadIncrementInitial + "  ");

                if (analysis_settings.ScaleForceIncrementUp)
                    this.fw.Write("scaleUp: " + analysis_settings.ScaleForceIncrementUpVal + "  ");
                if (analysis_settings.ScaleForceIncrementDown)
                    this.fw.Write("scaleDown: " + analysis_settings.ScaleForceIncrementDownVal + "  ");
                if (analysis_settings.AbortUponFailure)
                    this.fw.Write("abortWhenFail: 1 ");

                this.fw.Write("tolsolid: " + analysis_settings.Tolerance + "  ");
                this.fw.Write("tolfluid: " + project.GWSetting.Tolerance + "  ");

                // Adaptive stepping sets autoLoadStep to 1, and both auto and adaptive stepping
                // write 0 steps, so NumberLoadSteps appears only for the other step types.
                if (analysis_settings.load_step_type == AnalysisSettings.LoadStepType.LoadAdaptive)
                    this.fw.Write("autoLoadStep: 1  ");
                else this.fw.Write("autoLoadStep: 0  ");
                if (analysis_settings.load_step_type == AnalysisSettings.LoadStepType.LoadAuto || analysis_settings.load_step_type == AnalysisSettings.LoadStepType.LoadAdaptive)
                    this.fw.Write("steps: " + 0 + " ");
                else this.fw.Write("steps: " + analysis_settings.NumberLoadSteps + " ");

                // The groundwater auto flag is always 0 here; steps_GW is 0 for Auto stepping and
                // LoadSteps otherwise, and this WriteLine ends the solver parameter line.
                this.fw.Write("autoLoadStep_GW: " + 0 + " ");
                if (gw_setting.load_step_type == GroundwaterSettings.LoadStepType.Auto)
                    this.fw.WriteLine("steps_GW: " + 0);
                else this.fw.WriteLine("steps_GW: " + gw_setting.LoadSteps);

                // Strength reduction settings go on one line with flags written as on/off tokens;
                // the line ends at reduceNiteration.
                this.fw.Write("SSRanalysis: " + (projectLocal.SSRSetting.SRF_is_on ? "on " : "off "));
                this.fw.Write("auto_SRF: " + (projectLocal.SSRSetting.SRF_auto ? "on " : "off "));
                this.fw.Write("change_in_SRF: " + projectLocal.SSRSetting.SRF_step_size + " ");
                this.fw.Write("initial_SRF: " + projectLocal.SSRSetting.SRF_min + " ");
                this.fw.Write("final_SRF: " + projectLocal.SSRSetting.SRF_max + " ");
                this.fw.Write("maxiter_SRF: " + projectLocal.SSRSetting.SRF_iterations + " ");
                this.fw.Write("tolerance_SRF: " + projectLocal.SSRSetting.SRF_tolerance + " ");
                this.fw.Write("delta_FS: " + projectLocal.SSRSetting.SRF_delta_FOS + " ");
                this.fw.Write("accelerate_SRF: " + (projectLocal.SSRSetting.SRF_accelerate ? "on " : "off "));
                this.fw.Write("userdefined_SRF: " + (projectLocal.SSRSetting.SRF_userdefined ? "on " : "off "));
                this.fw.Write("convergencetype_SRF: ");
                // If the convergence type matches none of the three cases, only the bare label is
                // left on the line.
                switch (projectLocal.SSRSetting.SRF_convergencetype)
                {
                    case SSRProperties.SSRConvergeType.ABSOLUTE_ENERGY:
                        this.fw.Write("energy ");
                        break;
                    case SSRProperties.SSRConvergeType.ABSOLUTE_FORCE:
                        this.fw.Write("local ");
                        break;
                    case SSRProperties.SSRConvergeType.ABSOLUTE_FORCE_ENERGY:
                        this.fw.Write("global ");
                        break;
                }
                this.fw.Write("CoupledSSR: " + (projectLocal.SSRSetting.SRF_coupled ? "on " : "off "));
                this.fw.WriteLine("reduceNiteration: " + (projectLocal.SSRSetting.SRF_accelerate_advanced ? "on " : "off"));

                // For the first stage, analysis_mode reports a transient groundwater method as
                // steady state.
                this.fw.WriteLine("analysis mode: " + analysis_mode(stage));

                this.fw.WriteLine("negative_pp_cutoff: " + (projectLocal.GWSetting.IsNegativePorePressureCutoff == true ? 1 : 0));
                this.fw.WriteLine("negative_pp_cutoff_value: " + projectLocal.GWSetting.NegativePorePressureCutoff);

                this.fw.WriteLine("convergence: " + convergence);
                this.fw.WriteLine("accelerated_convergence: " + ((analysis_settings.IsAcceleratedConvergenceActive == true) ? 1 : 0));

                this.fw.WriteLine("writeRecoverFile: " + ((analysis_settings.EnableFileRecovery == true) ? 1 : 0));

                this.fw.WriteLine("units: " + analysis_settings.Units.Name);

                // Both conversion factors come from the units class for the selected unit system.
                this.fw.WriteLine("globalToPermeabilityTimeUnit: " + LORRAVIA.Units.getConvFactor_GlobalToPermeabilityTimeUnits(analysis_settings.Units));

                this.fw.WriteLine("permeabilityTimeToSIBaseUnit: " + LORRAVIA.Units.getConvFactor_permeabilityTimeToSIBaseUnit(analysis_settings.Units));


                this.fw.WriteLine("stages: " + projectLocal.NumStages);
                this.fw.WriteLine("hybrid: " + (_IsHybridMesh? "1" : "0"));
                // Passing false writes only the reset flag line, if any, with no blank line after
                // it, because the global offset line follows directly.
                WriteStageResetDisplacementsIfApplicable(stage, false);
                // The appended Environment.NewLine leaves a blank line before "#MODEL DATA".
                this.fw.WriteLine("Global_Offset: " + projectLocal.GeomGraph.GlobalOffset.X + " " + projectLocal.GeomGraph.GlobalOffset.Y + " " + projectLocal.GeomGraph.GlobalOffset.Z + Environment.NewLine);
                this.fw.WriteLine("#MODEL DATA");
                this.fw.WriteLine("gravity: ");
                // The gravity magnitude goes on its own line under the "gravity:" label, and the
                // direction components follow the "vec_gravity:" label.
                this.fw.WriteLine(analysis_settings.GravityMagnitude());

                this.fw.WriteLine("vec_gravity:");

                this.fw.WriteLine("x: " + analysis_settings.GravityDirection.X + " y: " + analysis_settings.GravityDirection.Y + " z: " + analysis_settings.GravityDirection.Z + Environment.NewLine);

            }
            else
            {
                // Stage numbers are 1-based, so the stage at index 2 writes "STAGE: 3".
                this.fw.WriteLine("STAGE: " + (projectLocal.getIndex(stage) + 1));
                this.fw.WriteLine();
                // Later stages repeat the solver and load-step tokens but omit the strength
                // reduction, pore pressure cutoff, units and model data lines.
                this.fw.WriteLine("model description:");
                SolverWriter selected_solver = SolverWriter.GetSolverByType(analysis_settings.Solver);
                string solver_prop = selected_solver.WriteFormatedData(analysis_settings);

                this.fw.Write(solver_prop + " ");

                if (analysis_settings.AccelerateInitialStiffness)
                    this.fw.Write("Accelerate: 1 ");

                this.fw.Write("nCurveFit: " + analysis_settings.IterationsTrackConvergence + "  ");

                this.fw.Write("maxiter: " + analysis_settings.Iterations + "  ");
                if (analysis_settings.Method == AnalysisSettings.AnalysisMethod.COUPLED_BIOT ||
                    gw_setting.Method == GWMethod.GW_TRANSIENT ||
                    gw_setting.Method == GWMethod.GW_STEADYSTATE)
                    this.fw.Write("maxiterfluid: " + gw_setting.max_num_iterations + "  ");

                this.fw.Write("miniter: " + analysis_settings.IterationsMin + "  ");
                this.fw.Write("maxalpha: " + analysis_settings.AlphaMax + "  ");
                this.fw.Write("minalpha: " + analysis_settings.AlphaMin + "  ");
                this.fw.Write("minalpha: " + analysis_settings.AlphaMin + "  ");
                this.fw.Write("maxDeltaForce: " + analysis_settings.LoadIncrementMax + "  ");
                this.fw.Write("minDeltaForce: " + analysis_settings.LoadIncrementMin + "  ");
                this.fw.Write("initialDeltaForce: " + analysis_settings.LoadIncrementInitial + "  ");

                if (analysis_settings.ScaleForceIncrementUp)
                    this.fw.Write("scaleUp: " + analysis_settings.ScaleForceIncrementUpVal + "  ");
                if (analysis_settings.ScaleForceIncrementDown)
                    this.fw.Write("scaleDown: " + analysis_settings.ScaleForceIncrementDownVal + "  ");
                if (analysis_settings.AbortUponFailure)
                    this.fw.Write("abortWhenFail: 1 ");

                this.fw.Write("tolsolid: " + analysis_settings.Tolerance + "  ");
                this.fw.Write("tolfluid: " + project.GWSetting.Tolerance + "  ");
                if (analysis_settings.load_step_type == AnalysisSettings.LoadStepType.LoadAdaptive)
                    this.fw.Write("autoLoadStep: 1  ");
                else this.fw.Write("autoLoadStep: 0  ");
                if (analysis_settings.load_step_type == AnalysisSettings.LoadStepType.LoadAuto || analysis_settings.load_step_type == AnalysisSettings.LoadStepType.LoadAdaptive)
                    this.fw.Write("steps: " + 0 + " ");
                else this.fw.Write("steps: " + analysis_settings.NumberLoadSteps + " ");

                this.fw.Write("autoLoadStep_GW: " + 0 + " ");
                if (gw_setting.load_step_type == GroundwaterSettings.LoadStepType.Auto)
                    this.fw.WriteLine("steps_GW: " + 0);
                else this.fw.WriteLine("steps_GW: " + gw_setting.LoadSteps);

                this.fw.WriteLine("analysis mode: " + analysis_mode(stage));

                this.fw.WriteLine("convergence: " + convergence);

                // Passing true adds a blank line after the optional reset flag line, separating it
                // from "stage data:".
                WriteStageResetDisplacementsIfApplicable(stage, true);
            }

            // Every stage, first or later, writes this section, starting with its seismic loading.
            this.fw.WriteLine("stage data:");
            write_seismic_loading(stage);

            // Runs only for a stage after the first, with dynamic analysis on and this stage
            // dynamic, so stage_length is always this stage's Time minus the previous stage's
            // Time, e.g. 25 - 10 = 15.
            if (projectLocal.DynamicSetting.is_dynamic_on
                && stage != projectLocal.Stages.First() && RS3Stage.IsStageDynamic(stage))
            {
                double stage_length = (stage == projectLocal.Stages.First())
                    ? 0
                    : (projectLocal.Stages[projectLocal.getIndex(stage)].Time - projectLocal.Stages[projectLocal.getIndex(stage) - 1].Time);

                int num_outputdt = projectLocal.DynamicSetting.num_time_steps;

                double totalTime = projectLocal.Stages[projectLocal.getIndex(stage)].Time;

                fw.WriteLine("total time: " + totalTime);

                // NumTimeSteps writes a timestep of 0 and TimeStepS writes time_step_s as given.
                // Any other type divides the stage length by num_time_steps, e.g. 15 / 30 = 0.5,
                // and writes 0 when num_time_steps is not positive so there is no division by
                // zero.
                if (projectLocal.DynamicSetting.time_history_type == DynamicProperties.TimeHistoryType.NumTimeSteps)
                {
                    num_outputdt = 0;
                    this.fw.WriteLine("timestep: " + num_outputdt);
                }
                else if (projectLocal.DynamicSetting.time_history_type == DynamicProperties.TimeHistoryType.TimeStepS)
                {
                    this.fw.WriteLine("timestep: " + projectLocal.DynamicSetting.time_step_s);
                }
                else
                {
                    double time_step = num_outputdt > 0 ? stage_length / num_outputdt : 0;
                    this.fw.WriteLine("timestep: " + time_step);
                }

                // Rayleigh damping is written as betta_k then alpha_m, and Newmark parameters as
                // betta then gamma.
                this.fw.WriteLine("Rayleigh: " + project.DynamicSetting.betta_k + " " + project.DynamicSetting.alpha_m);
                this.fw.WriteLine("Newmark: " + project.DynamicSetting.betta + " " + project.DynamicSetting.gamma);

            }
            else if ((projectLocal.GWSetting.Method == GWMethod.GW_TRANSIENT && !projectLocal.GWSetting.PWPMethodByStage)
                 || (projectLocal.GWSetting.Method == GWMethod.GW_TRANSIENT && projectLocal.GWSetting.PWPMethodByStage && RS3Stage.GetGWMethod(stage) == GWMethod.GW_TRANSIENT))
            {
                if (stage != projectLocal.Stages.First())
                {
                    double stage_length = (stage == projectLocal.Stages.First())
                        ? 0
                        : (projectLocal.Stages[projectLocal.getIndex(stage)].Time - projectLocal.Stages[projectLocal.getIndex(stage) - 1].Time);

                    int num_outputdt = projectLocal.GWSetting.TimeSteps;
                    // Auto time stepping writes a time step of 0, even when TimeSteps is positive.
                    if (projectLocal.GWSetting.time_step_type == GroundwaterSettings.TimeStepType.Auto)
                        num_outputdt = 0;

                    // A stage spanning 10 time units with 5 steps gives a timestep of 2; auto
                    // stepping or a non-positive step count gives 0.
                    double time_step = num_outputdt > 0 ? stage_length / num_outputdt : 0;
                    double totalTime = projectLocal.Stages[projectLocal.getIndex(stage)].Time;

                    // Unlike the dynamic block, the timestep is written before the total time.
                    this.fw.WriteLine("timestep: " + time_step);
                    this.fw.WriteLine("total time: " + totalTime);
                }
            }

            // Scans stages in project order and stops at the first dynamic one; the flag is set
            // only if that stage is the current one. With stages A static, B dynamic and C
            // dynamic, only B gets true.
            bool is_a_dynamic_stage = false;
            foreach (Stage each_stage in projectLocal.Stages)
            {
                if (RS3Stage.IsStageDynamic(each_stage))
                {
                    if (stage != each_stage) break;
                    else
                    {
                        is_a_dynamic_stage = true;
                        break;
                    }
                }
            }

            // Frequencies are written only for that first dynamic stage, and only when natural
            // frequency computation is enabled.
            if (projectLocal.DynamicSetting.is_compute_natural_freq && is_a_dynamic_stage)
            {
                double f1 = projectLocal.DynamicSetting.frequency1;
                double f2 = projectLocal.DynamicSetting.frequency2;
                this.fw.WriteLine("frequencies: " + f1 + " " + f2);
            }
            // This blank line closes the stage header.
            this.fw.WriteLine("");
        }

        
        /// <summary>
        /// Writes the ResetDisplacement line with RESET_DISPLACEMENT_FLAG only when the stage is
        /// listed in StagesToReset. The optional blank line is written whether or not the flag was.
        /// </summary>
        private void WriteStageResetDisplacementsIfApplicable(Stage stage, bool addNewLineAfter = true)
        {
            if (project.ResetDisplacementSetting.StagesToReset.Contains(stage))
            {
                this.fw.WriteLine(string.Format("ResetDisplacement: {0}", RESET_DISPLACEMENT_FLAG));
            }

            if (addNewLineAfter)
                this.fw.WriteLine();
        }

        /// <summary>
        /// Builds the mode keyword from the stage's groundwater method and whether the stage is
        /// dynamic, then lets natural frequency computation override it; the result starts as
        /// "undefined" if no case matches.
        /// </summary>
        private string analysis_mode(Stage s)
        {
            RS3Project  projectLocal = project;
            string mode_prop = "undefined";

            bool is_dynamic = projectLocal.DynamicSetting.is_dynamic_on && RS3Stage.IsStageDynamic(s);
            GWMethod mtype = get_gw_method_by_stage(s as RS3Stage);

            // A transient first stage is treated as steady state, so it is reported as "drained"
            // or "drained_dynamic".
            if (mtype == GWMethod.GW_TRANSIENT && s == projectLocal.Stages.First())
                mtype = GWMethod.GW_STEADYSTATE;

            switch (mtype)
            {
                case GWMethod.GW_NONE:
                    mode_prop = is_dynamic ? "solid dynamic" : "solid";
                    break;

                // With groundwater surfaces, a stage counts as drained only when some water
                // condition or an Ru pressure definition is present; otherwise it stays solid.
                case GWMethod.GW_SURFACES:
                    bool use_gw_prop = hasWater(s) || hasRuPressureCalc(s);
                    if (is_dynamic)
                        mode_prop = use_gw_prop ? "drained_dynamic" : "solid dynamic";
                    else
                        mode_prop = use_gw_prop ? "drained" : "solid";
                    break;

                case GWMethod.GW_STEADYSTATE:
                    mode_prop = is_dynamic ? "drained_dynamic" : "drained";
                    break;

                // Coupled Biot gives "consolidation" and other methods give
                // "consolidation_uncoupled". A dynamic stage replaces either with
                // "consolidation_uncoupled_dynamic", even under coupled Biot.
                case GWMethod.GW_TRANSIENT: //transient uncoupled
                    mode_prop = (projectLocal.AnalysisSetting.Method == AnalysisSettings.AnalysisMethod.COUPLED_BIOT)
                               ? "consolidation"
                               : "consolidation_uncoupled";
                    mode_prop = is_dynamic ? "consolidation_uncoupled_dynamic" : mode_prop;

                    break;
            }


            // Same first-dynamic-stage scan as in write_stage_header: only the earliest dynamic
            // stage qualifies.
            bool is_a_dynamic_stage = false;
            foreach (Stage each_stage in projectLocal.Stages)
            {
                if (RS3Stage.IsStageDynamic(each_stage))
                {
                    if (s != each_stage) break;
                    else
                    {
                        is_a_dynamic_stage = true;
                        break;
                    }
                }
            }

            // This replaces whatever mode the switch chose, including consolidation modes.
            if (projectLocal.DynamicSetting.is_compute_natural_freq && is_a_dynamic_stage)
                mode_prop = "solid frequencies";

            return mode_prop;
        }

        /// <summary>
        /// Returns true as soon as any used material has water for the stage, and falls back to
        /// water surfaces or ponding only when no material qualifies.
        /// </summary>
        private bool hasWater(Stage s)
        {
            var project = this.project;

            // Counts water surface nodes that are GeometryNode instances, and any PWPPointSetNode
            // anywhere in the geometry graph, as water.
            bool has_surface = project.RS3ModelGraph.WaterSurfaceNodes.OfType<GeometryNode>().Any();
            bool has_ponding = project.RS3ModelGraph.GeometryNodeEnumerator.Any(n => n is PWPPointSetNode);

            foreach (MaterialData mtl in project.UsedProperties.OfType<MaterialData>())
            {
                if (mtl.UseGWStageFactors)
                {
                    // With stage factors in use, a stage with no factor entry, no phreatic
                    // condition or a DRY condition is skipped rather than counted.
                    var phreatic_condition = mtl.StageFactors[s]?.PhreaticCondition;
                    if (phreatic_condition == null || phreatic_condition.Type == PhreaticCondition.WaterType.DRY)
                        continue;
                    return true;
                }
                else
                {
                    // Without stage factors, any non-DRY phreatic type counts as water, except a
                    // user-defined value of exactly 0.
                    if (mtl.Hydraulic.Phreatic.Type != PhreaticCondition.WaterType.DRY)
                        if (!((mtl.Hydraulic.Phreatic.Type == PhreaticCondition.WaterType.USER_DEFINED_VALUE) && (mtl.Hydraulic.Phreatic.UserDefinedValue == 0)))
                            return true;
                }
            }

            return has_surface || has_ponding;

        }

        /// <summary>
        /// Reports whether any used material's effective phreatic condition for the stage is a
        /// user-defined Ru value.
        /// </summary>
        private bool hasRuPressureCalc(Stage s)
        {
            var project = this.project;

            bool hasRuBoundary = false;

            foreach (MaterialData mtl in project.UsedProperties.OfType<MaterialData>().ToList())
            {
                PhreaticCondition ph = (mtl.Hydraulic.Phreatic);

                // The stage-specific condition replaces the material's own condition only when
                // ApplyStageFactors is set and the stage belongs to the project. This is a
                // different flag from the UseGWStageFactors check in hasWater.
                if (mtl.ApplyStageFactors && mtl.StageFactors.ProjectContainsStage(s))
                    ph = mtl.StageFactors[s].PhreaticCondition;

                if (ph.Type == PhreaticCondition.WaterType.USER_DEFINED_VALUE && ph.UserDefinedType == PhreaticCondition.ParameterType.RU)
                {
                    hasRuBoundary = true;
                    break; //no need to go through remaining materials.
                }
            }

            return hasRuBoundary;
        }

        /// <summary>
        /// True only for normal or vertical infiltration boundaries that are also flagged as
        /// seepage.
        /// </summary>
        private bool IsSeepageInfiltration(GWBCData gw)
        {
            return (gw.type == GWBCType.NormalInfiltration || gw.type == GWBCType.VerticalInfiltration) && gw.is_seepage;

        }



    }
}
