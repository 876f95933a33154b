/*
 * Writes the scenario-wide text sections of an engine input file: the model description, the 3D
 * sectional info, the side force function and legacy user-defined supports. It also holds helpers
 * that turn per-node polygon contours into flat point lists. Each writer emits a header and "key:
 * value" lines into a SimpleFileWriter and returns true. The values come from the shared _project
 * settings and from exporter state that is read here but not set here (_lstMaterialsToExport,
 * _exportedWaterMethod, _exportedWaterGrid). Small private helpers map enum settings to the
 * engine's numeric codes or strings, and some of them depend on the installed engine version. The
 * contour helpers filter nodes by role, flatten boundaries and holes, and simplify long outer
 * boundaries, recording any failure in _issues.
 */
using CAD_Model;
using RFCCAD = LORRAVIA.Output.CAD;
using LORRAVIA;
using LORRAVIA.Geometry;
using LORRAVIA.Math;
using LORRAVIA.Output;
using LORRAVIA.Output.CAD.Topography;
using LORRAVIA.UserDefSupport;
using LORRAVIA.Utilities;
using Slide2_Interface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Vector3D = devDept.Geometry.Vector3D;

namespace Slide3
{
    public partial class PlanarSectionSlideExporter : PlanarSectionExporter
    {
        /// <summary>
        /// Flattens every polygon of every node into (node, point list) tuples. Each polygon gives
        /// its outer boundary first, then one tuple per hole with the same node. The tuple has no
        /// flag that tells a boundary from a hole, so callers can rely only on this order. Only
        /// outer boundaries are ever simplified. other_entities is passed through to the simplifier
        /// and is not changed here. An empty dictionary, or nodes with empty polygon lists, give an
        /// empty result.
        /// </summary>
        private List<Tuple<GeometryNode, List<System.Windows.Point>>> ConvertContoursToLstPts(IDictionary<GeometryNode, List<PolygonWithHoles>> geometryDict, List<List<System.Windows.Point>> other_entities, bool forceNoCleanup = false)
        {
            var toReturn = new List<Tuple<GeometryNode, List<System.Windows.Point>>>();
            foreach (var pair in geometryDict)
            {
                GeometryNode gn = pair.Key as GeometryNode;

                foreach (var poly in pair.Value)
                {
                    // Simplification runs when the boundary has more than 30 points and
                    // _geomCleanup is on, or more than 100 points whatever the setting, and never
                    // when forceNoCleanup is true. For example, 50 points with cleanup off are
                    // kept as they are, 150 points with cleanup off are simplified, and 150 points
                    // with forceNoCleanup stay as they are.
                    if (((poly.Boundary.Count > 30 && _geomCleanup) || poly.Boundary.Count > 100) && !forceNoCleanup)
                    {
                        // The boundary is wrapped in a one-item list because SimplifyBoundaries
                        // works on a list of boundaries passed by ref, and the call may replace
                        // that list or its contents.
                        var outerBoundary = new List<List<System.Windows.Point>>()
                        {
                            poly.Boundary,
                        };

                        // The -1 argument and BEST type are passed unchanged for every boundary,
                        // so all simplified boundaries in one export use the same settings.
                        if (!Geometry2DHelper.SimplifyBoundaries(ref outerBoundary, other_entities, -1, Geometry2DHelper.eSimplificationType.BEST))
                        {
                            // The issue is stored by key assignment, so many failed boundaries
                            // still leave one entry, and a failure does not stop the export.
                            _issues[BOUNDARY_SIMPLIFICATION_ISSUE_KEY] = BOUNDARY_SIMPLIFICATION_ISSUE_VALUE;
                        }

                        // Item 0 is taken after the call whether or not it succeeded, so on
                        // failure the boundary added is whatever the simplifier left in the list.
                        toReturn.Add(Tuple.Create(gn, outerBoundary[0]));
                    }
                    else
                    {
                        toReturn.Add(Tuple.Create(gn, poly.Boundary));
                    }

                    // Holes may be null, which is treated the same as having no holes.
                    if (poly.Holes != null)
                    {
                        // Don't simplify holes
                        foreach (var hole in poly.Holes)
                        {
                            toReturn.Add(Tuple.Create(gn, hole));
                        }
                    }
                }
            }

            return toReturn;
        }

        /// <summary>
        /// Returns a new dictionary holding only the entries whose node Role equals geometryRole.
        /// The check is plain string ==, so it is ordinal and case-sensitive. The lists are shared
        /// with the input, not copied. The result is empty when nothing matches.
        /// </summary>
        private IDictionary<GeometryNode, List<PolygonWithHoles>> CollectGeometriesByRole(IReadOnlyDictionary<GeometryNode, List<PolygonWithHoles>> gnToContoursDict, string geometryRole)
        {
            IDictionary<GeometryNode, List<PolygonWithHoles>> geometriesWithRole = new Dictionary<GeometryNode, List<PolygonWithHoles>>();
            foreach (KeyValuePair<GeometryNode, List<PolygonWithHoles>> pair in gnToContoursDict)
            {
                GeometryNode gn = pair.Key;
                if (gn.Role == geometryRole)
                {
                    // Add cannot hit a duplicate key here because the keys come from a dictionary
                    // that already has unique keys.
                    geometriesWithRole.Add(pair);
                }
            }
            return geometriesWithRole;
        }

        /// <summary>
        /// Like CollectGeometriesByRole, but an entry is kept if its Role equals any string in
        /// geometryRoles. An empty role list gives an empty result.
        /// </summary>
        private static IDictionary<GeometryNode, List<PolygonWithHoles>> CollectGeometriesByRoles(IReadOnlyDictionary<GeometryNode, List<PolygonWithHoles>> gnToContoursDict, List<string> geometryRoles)
        {
            IDictionary<GeometryNode, List<PolygonWithHoles>> geometriesWithRole = new Dictionary<GeometryNode, List<PolygonWithHoles>>();
            foreach (KeyValuePair<GeometryNode, List<PolygonWithHoles>> pair in gnToContoursDict)
            {
                GeometryNode gn = pair.Key;

                foreach (var role in geometryRoles)
                {
                    if (gn.Role == role)
                    {
                        geometriesWithRole.Add(pair);
                        // The break stops a second Add of the same pair when geometryRoles lists
                        // the same role twice. Without it, Dictionary.Add would throw on the
                        // duplicate key.
                        break;
                    }
                }
                
            }
            return geometriesWithRole;
        }

        /// <summary>
        /// Passes every point of every boundary to UniqueVertexDictionary.Add, in list order. How
        /// points closer than epsilon are merged is up to that class. The default epsilon is 1e-05.
        /// </summary>
        private UniqueVertexDictionary CollectVertices(List<List<System.Windows.Point>> allBoundaries, double epsilon = 1e-05)
        {
            UniqueVertexDictionary verticesToReturn = new UniqueVertexDictionary(epsilon);

            foreach (var boundary in allBoundaries)
            {
                foreach (var point in boundary)
                {
                    verticesToReturn.Add(point);
                }
            }
            return verticesToReturn;
        }

        /// <summary>
        /// Builds one flat list of point lists from material contours. Each polygon adds its
        /// boundary first, then its holes, if any. Nothing marks which lists are holes or which
        /// material they came from.
        /// </summary>
        private static List<List<System.Windows.Point>> CollectBoundaries(IReadOnlyDictionary<PropertyData, List<PolygonWithHoles>> gnToContoursDict)
        {
            List<List<System.Windows.Point>> allBoundaries = new List<List<System.Windows.Point>>();
            foreach (KeyValuePair<PropertyData, List<PolygonWithHoles>> pair in gnToContoursDict)
            {
                PropertyData gn = pair.Key;
                List<PolygonWithHoles> contours = pair.Value;
                if (gn as ExcavationMaterial != null)
                {
                    // Excavation material is handled differently from normal materials, so don't export the contours here.
                    continue;
                }
                foreach (PolygonWithHoles poly in contours)
                {
                    allBoundaries.Add(poly.Boundary);
                    if (poly.Holes != null)
                    {
                        allBoundaries.AddRange(poly.Holes);
                    }
                }
            }
            return allBoundaries;
        }

        /// <summary>
        /// Writes the "model description:" section: a blank line, the header, one indent level of
        /// key: value lines, the indent removed again, and two trailing blank lines. Most values
        /// are fixed constants. The rest come from _project, from the exporter state and from the
        /// two arguments. It always returns true.
        /// </summary>
        public bool WriteScenarioModelDescription(SimpleFileWriter fileWriter, bool isLeftToRight, string multi_doc_id)
        {
            fileWriter.WriteLine("");
            fileWriter.WriteLine("model description:");
            fileWriter.AddOneIndent();

            // The version written is a fixed literal, not a value read from the project.
            double versionA = 9.041;
            fileWriter.WriteLine("version: " + versionA.ToString());
            fileWriter.WriteLine("exported: " + 1.ToString());
            // methods is the bitmask from GetAnalysisType, written as one integer. For example,
            // Bishop plus Spencer writes 10.
            long methods = GetAnalysisType();
            fileWriter.WriteLine("methods: " + methods.ToString());
            fileWriter.WriteLine("units: " + GetUnitsType());
            fileWriter.WriteLine("seismic: " + _project.SeismicLoad.HorzCoefficient.ToString());
            fileWriter.WriteLine("seismicv: " + _project.SeismicLoad.VertCoefficient.ToString());
            // Booleans are written as 1 or 0 because the file format uses integer flags, not
            // true/false.
            if (_project.SeismicLoad.IsComputeKY)
            {
                fileWriter.WriteLine("seismic_advanced: " + 1.ToString());
            }
            else
            {
                fileWriter.WriteLine("seismic_advanced: " + 0.ToString());
            }
            fileWriter.WriteLine("seismic_advanced_method: " + 0.ToString());
            if (_project.SeismicLoad.StagedPsuedostaticStrength)
            {
                fileWriter.WriteLine("seismic_pseudostatic: " + 1.ToString());
            }
            else
            {
                fileWriter.WriteLine("seismic_pseudostatic: " + 0.ToString());
            }
            // The pseudostatic strength type is written as the integer value of its enum, so
            // reordering that enum would change the written code.
            fileWriter.WriteLine("seismic_pseudostatic_method: " + ((int)_project.SeismicLoad.PsuedostaticStrengthType).ToString());
            fileWriter.WriteLine("water: " + GetWaterType());
            // isLeftToRight comes from the caller and is not taken from the project, so the caller
            // decides the slope direction.
            if (isLeftToRight)
            {
                fileWriter.WriteLine("direction: left to right");
            }
            else
            {
                fileWriter.WriteLine("direction: right to left");
            }
            // Only tolerance and maxiter here come from the project. The flags and limits that
            // follow, up to use_enhanced_search_formulation, are mostly fixed values, apart from
            // the lines that read _project or multi_doc_id.
            fileWriter.WriteLine("tolerance: " + _project.AnalysisSetting.Tolerance.ToString());
            fileWriter.WriteLine("maxiter: " + _project.AnalysisSetting.MaxIterations.ToString());
            fileWriter.WriteLine("malpha: " + 1.ToString());
            fileWriter.WriteLine("zero_shear_check: " + 1.ToString());
            fileWriter.WriteLine("tensile check: " + 0.ToString());
            fileWriter.WriteLine("tensile percentage: " + 95.ToString());
            fileWriter.WriteLine("corpeng_check: " + 0.ToString());
            fileWriter.WriteLine("corpeng_val: " + 0.ToString());
            fileWriter.WriteLine("check_vertical_segments: " + 1.ToString());
            fileWriter.WriteLine("apply_support_to_interslice: " + 0.ToString());
            fileWriter.WriteLine("check_piezo_surface_intersection: " + 1.ToString());
            fileWriter.WriteLine("correctradius: " + 0.ToString());
            fileWriter.WriteLine("correctnormal: " + 0.ToString());
            fileWriter.WriteLine("check_min_lambda: " + 0.ToString());
            fileWriter.WriteLine("check_max_lambda: " + 0.ToString());
            fileWriter.WriteLine("min_lambda: -0.1");
            fileWriter.WriteLine("max_lambda: " + 6.0.ToString());
            fileWriter.WriteLine("check_discard_below_fs: " + 0.ToString());
            fileWriter.WriteLine("check_discard_above_fs: " + 0.ToString());
            fileWriter.WriteLine("discard_below_fs_val: 0.1");
            fileWriter.WriteLine("discard_above_fs_val: " + 3.0.ToString());
            fileWriter.WriteLine("init_trial_fs: " + 1.ToString());
            fileWriter.WriteLine("max_change_fs: 0.5");
            fileWriter.WriteLine("min_fs_iter: 0.1");
            fileWriter.WriteLine("check_min_fs_iter: " + 0.ToString());
            fileWriter.WriteLine("check_max_change_fs: " + 0.ToString());
            fileWriter.WriteLine("check_min_slice_weight: " + 0.ToString());
            fileWriter.WriteLine("check_min_slice_width: " + 0.ToString());
            fileWriter.WriteLine("check_max_base_angle: " + 0.ToString());
            fileWriter.WriteLine("min_slice_weight: 0.001");
            fileWriter.WriteLine("min_slice_width: 0.001");
            fileWriter.WriteLine("max_base_angle: " + 80.0.ToString());
            fileWriter.WriteLine("bMinSlices: " + 0.ToString());
            fileWriter.WriteLine("steffensen: " + 1.ToString());
            fileWriter.WriteLine("multidocmode: " + 1.ToString());
            // multi_doc_id is written as given, with no escaping or check. A null id writes an
            // empty value.
            fileWriter.WriteLine("temp_multi_doc_id: " + multi_doc_id);
            fileWriter.WriteLine("use_profile: " + 0.ToString());
            fileWriter.WriteLine("sarma_cohesion: " + 0.ToString());
            fileWriter.WriteLine("sarma_phi: " + 35.0.ToString());
            fileWriter.WriteLine("slices_type: " + 0.ToString());
            fileWriter.WriteLine("sarma_interslice: " + 0.ToString());
            fileWriter.WriteLine("sarma_slice_angle_option: " + 0.ToString());
            fileWriter.WriteLine("sarma_slice_angle_method: " + 0.ToString());
            fileWriter.WriteLine("sarma_optimize_non_vertical: " + 0.ToString());
            fileWriter.WriteLine("seismic_target_fs: " + _project.SeismicLoad.TargetFS.ToString());
            fileWriter.WriteLine("sarma_intersect_materials: " + 1.ToString());
            // Converts the pore fluid unit weight from the project units to the units the export
            // writes in, so gammaw matches the "units:" line above. The last argument, 3, is
            // passed as is.
            var gammaw = LORRAVIA.Units.SpecialConversions(_project.GWSetting.PoreFluidWeight, _project.Units, GetSlide2Units(), Unit.UnitType.UT_UNIT_WEIGHT, 3);
            fileWriter.WriteLine("gammaw: " + gammaw.ToString());

            // all_define_npp is true only if every material defines negative pore pressure, and
            // npp_value ends as the value of the last material that does. For example, materials
            // at -50 and -20 that both define it write -20 with flag 1. If any material does not
            // define it, 0 and flag 0 are written. An empty materials library leaves the flag true
            // and the value 0.0.
            var all_define_npp = true;
            var npp_value = 0.0;

            foreach (MaterialData md in _project.MaterialsLibrary)
            {
                all_define_npp &= md.DefineNegativePorePressure;
                if (md.DefineNegativePorePressure)
                {
                    npp_value = md.NegativePorePressure;
                }
            }
            // The same value and flag are written to three key pairs, so the regular and
            // water-surface settings always agree with the main one.
            fileWriter.WriteLine($"maxnegporepressure: {((all_define_npp)?(npp_value):(0.0))}");
            fileWriter.WriteLine($"usemaxnegporepressure: {((all_define_npp)?(1):(0))}");

            fileWriter.WriteLine($"watersurf_maxnegporepressure: {((all_define_npp)?(npp_value):(0.0))}");
            fileWriter.WriteLine($"watersurf_usemaxnegporepressure: {((all_define_npp)?(1):(0))}");

            fileWriter.WriteLine($"regular_maxnegporepressure: {((all_define_npp)?(npp_value):(0.0))}");
            fileWriter.WriteLine($"regular_usemaxnegporepressure: {((all_define_npp)?(1):(0))}");

            fileWriter.WriteLine("use_enhanced_search_formulation: 1");

            // The weak layer code can depend on the installed engine version, as worked out in
            // GetSlide2WeakLayerHandlingFromSlide3Handling.
            var weak_layer_handling = GetSlide2WeakLayerHandlingFromSlide3Handling(_project.SurfOptions.weak_layer_handling);
                fileWriter.WriteLine($"weak_layer_handling: {weak_layer_handling}");

            // mode and search are written only for the three listed generation methods. Any other
            // value writes neither line, while circularsearch below is always written.
            switch (_project.SurfOptions.SurfaceGenerationMethod)
            {
                case SurfaceOptions.eSurfaceGenerationMethod.SURFACE_GEN_USER_DEFINED:
                    {
                    fileWriter.WriteLine("mode: 2");
                    fileWriter.WriteLine("search: 0");
                    break; 
                    }
                case SurfaceOptions.eSurfaceGenerationMethod.SURFACE_GEN_SEARCH_METHOD:
                    {                    
                    // For example, cuckoo search writes mode 1, search 5, and particle swarm
                    // writes mode 1, search 6. Any other search method writes mode 0, search 5.
                    fileWriter.WriteLine($"mode: {((_project.SurfOptions.method == SurfaceOptions.SearchMethod.CUCKOO_SEARCH || _project.SurfOptions.method == SurfaceOptions.SearchMethod.PARTICLE_SWARM_SEARCH) ? 1 : 0)}");
                    fileWriter.WriteLine($"search: {((_project.SurfOptions.method == SurfaceOptions.SearchMethod.PARTICLE_SWARM_SEARCH)?(6):(5))}");
                    break; 
                    }
                case SurfaceOptions.eSurfaceGenerationMethod.SURFACE_GEN_TAPER:
                {
                    fileWriter.WriteLine("mode: 1");
                    fileWriter.WriteLine($"search: {6}");
                    break; 
                }
            }
            // circularsearch depends only on the search method, so it is written even when
            // surfaces are user defined or tapered. GRID writes 0 and anything else writes 2.
            fileWriter.WriteLine($"circularsearch: {(_project.SurfOptions.method == SurfaceOptions.SearchMethod.GRID ? 0 : 2)}");            
            fileWriter.WriteLine("datamode: 1");
            // The material count comes from _lstMaterialsToExport, not from the whole library, so
            // it must match the materials that are actually written elsewhere.
            fileWriter.WriteLine($"nummaterials: {_lstMaterialsToExport.Count.ToString()}");
            // Every bolt in the library is counted as an anchor, user-defined ones included. The
            // cast assumes every library entry is a SlideBoltData.
            List<SlideBoltData> boltPropsLibrary = _project.BoltPropsLibrary.Cast<SlideBoltData>().ToList();
            fileWriter.WriteLine($"numanchors: {boltPropsLibrary.Count.ToString()}");
            fileWriter.WriteLine("discretized: 0");
            fileWriter.WriteLine("fea mesh exists: 0");
            // The probabilistic and sensitivity flags are copied as 1 or 0, while random_type and
            // random_method are always 0.
            fileWriter.WriteLine($"probability_analysis: {((_project.StatsSetting.is_probabilistic)?(1):(0))}");
            fileWriter.WriteLine($"sensitivity analysis: {((_project.StatsSetting.is_sensitivity)?(1):(0))}");
            fileWriter.WriteLine($"random_type: 0");
            fileWriter.WriteLine($"random_method: 0");
            fileWriter.WriteLine($"with_ru: 1");
            fileWriter.WriteLine($"seismic_stage2: 0");
            fileWriter.WriteLine($"transient: no");
            // The design standard is written by its position in the DesignStandards collection, so
            // the order of that collection matters.
            fileWriter.WriteLine($"design_selection: {_project.DesignStandardSetting.DesignStandards.IndexOf(_project.DesignStandardSetting.SelectedDesignStandard)}");
            fileWriter.WriteLine("singlesource: 1");
            if (_project.GWSetting.IsAdvancedGW)
            {
                fileWriter.WriteLine("advanced_options: yes");
            }
            else
            {
                fileWriter.WriteLine("advanced_options: no");
            }
            // Only the excess pore pressure and rapid drawdown options write
            // advanced_options_type. Any other value writes no line at all, even when
            // advanced_options is yes.
            switch (_project.GWSetting.AdvancedGWMethod)
            {
                case GroundwaterSettings.AdvancedGWOption.EXCESS_PORE_PRESSURE:
                    fileWriter.WriteLine("advanced_options_type: " + 1.ToString());
                    break;
                case GroundwaterSettings.AdvancedGWOption.RAPID_DRAWDOWN_METHOD:
                    fileWriter.WriteLine("advanced_options_type: " + 2.ToString());
                    break;
            }
            // The rapid drawdown method and interpolation lines are written even when advanced
            // groundwater is off, and unmatched enum values write nothing.
            switch (_project.GWSetting.RapidDrawdownMethod)
            {
                case GroundwaterSettings.RapidDrawdownMethodOption.DUNCAN_WRIGHT_WONG:
                    fileWriter.WriteLine("advanced_options_rdd_method: " + 0.ToString());
                    break;
                case GroundwaterSettings.RapidDrawdownMethodOption.ARMY_CORP_ENG:
                    fileWriter.WriteLine("advanced_options_rdd_method: " + 1.ToString());
                    break;
                case GroundwaterSettings.RapidDrawdownMethodOption.LOWE_KARAFIATH:
                    fileWriter.WriteLine("advanced_options_rdd_method: " + 2.ToString());
                    break; 
                case GroundwaterSettings.RapidDrawdownMethodOption.EFFECTIVE_STRESS:
                    fileWriter.WriteLine("advanced_options_rdd_method: " + 3.ToString());
                    break;
            }
            switch (_project.GWSetting.UndrainedStrengthInterpolationMethod)
            {
                case GroundwaterSettings.UndrainedStrengthInterpolation.DUNCAN_WRIGHT_WONG:
                    fileWriter.WriteLine("rdd_interpolation_method: " + 0.ToString());
                    break;
                case GroundwaterSettings.UndrainedStrengthInterpolation.VANDENBERGE_WRIGHT:
                    fileWriter.WriteLine("rdd_interpolation_method: " + 1.ToString());
                    break;
            }
            fileWriter.WriteLine("seismic_interpolation_method: " + 0.ToString());
            // Time units are written as the lowercased display name of the project's time unit
            // enum value.
            fileWriter.WriteLine("time_units: " + devDept.Geometry.EnumExtender.GetDisplayName(_project.Units.TimeUnit).ToLower());
            fileWriter.WriteLine("permeability_units_imperial: " + GetPermeabilityImp());
            fileWriter.WriteLine("permeability_units_metric: " + GetPermeabilityMet());
            fileWriter.WriteLine("borehole_num_div: " + 20.ToString());
            fileWriter.WriteLine("borehole_define_by_thickness: " + 1.ToString());
            fileWriter.WriteLine("surface_interp_method: " + 5.ToString());
            fileWriter.WriteLine("interpolate_top_borehole_surface: " + 0.ToString());
            fileWriter.WriteLine("excavate_above_borehole_top_surface: " + 1.ToString());
            fileWriter.WriteLine("use_date_for_stages: " + 0.ToString());
            fileWriter.WriteLine("stage_names: " + 0.ToString());

            // This balances the AddOneIndent after the header. Leaving it out would indent every
            // section written after this one.
            fileWriter.RemoveOneIndent();

            fileWriter.WriteLine("");
            fileWriter.WriteLine("");
            return true;
        }

        /// <summary>
        /// Maps the weak layer option to an engine code: AUTOMATIC gives 1 and HIGHEST gives 0.
        /// METAHEURISTIC gives 2 only when the installed engine version is 9.03 or later, otherwise
        /// 1. Unknown values also give 1.
        /// </summary>
        private int GetSlide2WeakLayerHandlingFromSlide3Handling(SurfaceOptions.WeakLayerHandling handling)
        {
            switch (handling) 
            {
                case SurfaceOptions.WeakLayerHandling.AUTOMATIC:
                    return 1;
                case SurfaceOptions.WeakLayerHandling.HIGHEST:
                    return 0;
                case SurfaceOptions.WeakLayerHandling.METAHEURISTIC:
                        
                    // The installed version is looked up on each METAHEURISTIC call, so the result
                    // depends on the machine doing the export, not on the project.
                    GetSlide2InstalledVersion(out var slide2version);
                    return (slide2version >= 9.03) ? 2 : 1;
                    
                default:
                    return 1;
            };
        }

        /// <summary>
        /// Writes the section strike of one section plane as a short block and always returns true.
        /// The value is formatted by string interpolation with no unit change.
        /// </summary>
        public bool Write3DSectionalInfo(SimpleFileWriter fileWriter, SlideSectionPlaneNodeData sectionData)
        {

            fileWriter.WriteLine("3d sectional info:");
            // The indent is two literal spaces rather than AddOneIndent, so this line ignores the
            // writer's indent state.
            fileWriter.WriteLine($"  section_strike: {sectionData.strike_degrees}");
            fileWriter.WriteLine("");

            return true;
        }

        public bool WriteSideForceFunction(SimpleFileWriter fileWriter)
        {
            //check if we're using the GLE method
            if ((GetAnalysisType() & SL_GLE) > 0)
            {
                // When the GLE bit is clear, nothing is written, not even the header, so the
                // section is absent from the file.
                fileWriter.WriteLine("side force function:");

                string sideforceType = "";
                // Any interslice function other than half sine is written as constant.
                switch (_project.AnalysisSetting.intersliceFunctionType)
                {
                    case IntersliceFunctionNames.CONSTANT:
                        sideforceType = "constant";
                        break;
                    case IntersliceFunctionNames.HALF_SINE:
                        sideforceType = "half_sine";
                        break;
                    default:
                        sideforceType = "constant";
                        break;
                }
                fileWriter.AddOneIndent();
                fileWriter.WriteLine("type: " + sideforceType);
                fileWriter.RemoveOneIndent();
                fileWriter.WriteLine("");
            }
            return true;
        }

        /// <summary>
        /// Maps the project's imperial permeability unit to the engine's text label. Any value not
        /// matched by the earlier branches falls through to "inches/year".
        /// </summary>
        private string GetPermeabilityImp()
        {
            Units.PermeabilityUnitsImperial p = _project.Units.Permeability_Imperial;
            if (p == Units.PermeabilityUnitsImperial.IMPERIAL_FEET_SECOND)
            {
                return "feet/second";
            }
            else if (p == Units.PermeabilityUnitsImperial.IMPERIAL_FEET_MINUTE)
            {
                return "feet/minute";
            }
            else if (p == Units.PermeabilityUnitsImperial.IMPERIAL_FEET_HOUR)
            {
                return "feet/hour";
            }
            else if (p == Units.PermeabilityUnitsImperial.IMPERIAL_FEET_DAY)
            {
                return "feet/day";
            }
            else if (p == Units.PermeabilityUnitsImperial.IMPERIAL_FEET_MONTH)
            {
                return "feet/month";
            }
            else if (p == Units.PermeabilityUnitsImperial.IMPERIAL_FEET_YEAR)
            {
                return "feet/year";
            }
            else if (p == Units.PermeabilityUnitsImperial.IMPERIAL_INCHES_SECOND)
            {
                return "inches/second";
            }
            else if (p == Units.PermeabilityUnitsImperial.IMPERIAL_INCHES_MINUTE)
            {
                return "inches/minute";
            }
            else if (p == Units.PermeabilityUnitsImperial.IMPERIAL_INCHES_HOUR)
            {
                return "inches/hour";
            }
            else if (p == Units.PermeabilityUnitsImperial.IMPERIAL_INCHES_DAY)
            {
                return "inches/day";
            }
            else if (p == Units.PermeabilityUnitsImperial.IMPERIAL_INCHES_MONTH)
            {
                return "inches/month";
            }
            else
            {
                // This branch also catches any enum value added later, which would be written as
                // inches/year without warning.
                return "inches/year";
            }
        }

        /// <summary>
        /// Maps the project's metric permeability unit to its text label, using the same if-chain
        /// pattern as the imperial version.
        /// </summary>
        private string GetPermeabilityMet()
        {
            Units.PermeabilityUnitsMetric p = _project.Units.Permeability_Metric;
            if (p == Units.PermeabilityUnitsMetric.METRIC_METERS_SECOND)
            {
                return "meters/second";
            }
            else if (p == Units.PermeabilityUnitsMetric.METRIC_METERS_MINUTE)
            {
                return "meters/minute";
            }
            else if (p == Units.PermeabilityUnitsMetric.METRIC_METERS_HOUR)
            {
                return "meters/hour";
            }
            else if (p == Units.PermeabilityUnitsMetric.METRIC_METERS_DAY)
            {
                return "meters/day";
            }
            else if (p == Units.PermeabilityUnitsMetric.METRIC_METERS_MONTH)
            {
                return "meters/month";
            }
            else if (p == Units.PermeabilityUnitsMetric.METRIC_METERS_YEAR)
            {
                return "meters/year";
            }
            else if (p == Units.PermeabilityUnitsMetric.METRIC_CENTIMETERS_SECOND)
            {
                return "centimeters/second";
            }
            else if (p == Units.PermeabilityUnitsMetric.METRIC_CENTIMETERS_MINUTE)
            {
                return "centimeters/minute";
            }
            else if (p == Units.PermeabilityUnitsMetric.METRIC_CENTIMETERS_HOUR)
            {
                return "centimeters/hour";
            }
            else if (p == Units.PermeabilityUnitsMetric.METRIC_CENTIMETERS_DAY)
            {
                return "centimeters/day";
            }
            else if (p == Units.PermeabilityUnitsMetric.METRIC_CENTIMETERS_MONTH)
            {
                return "centimeters/month";
            }
            else if (p == Units.PermeabilityUnitsMetric.METRIC_CENTIMETERS_YEAR)
            {
                return "centimeters/year";
            }
            else if (p == Units.PermeabilityUnitsMetric.METRIC_MILLIMETERS_SECOND)
            {
                return "millimeters/second";
            }
            else if (p == Units.PermeabilityUnitsMetric.METRIC_MILLIMETERS_MINUTE)
            {
                return "millimeters/minute";
            }
            else if (p == Units.PermeabilityUnitsMetric.METRIC_MILLIMETERS_HOUR)
            {
                return "millimeters/hour";
            }
            else if (p == Units.PermeabilityUnitsMetric.METRIC_MILLIMETERS_DAY)
            {
                return "millimeters/day";
            }
            else if (p == Units.PermeabilityUnitsMetric.METRIC_MILLIMETERS_MONTH)
            {
                return "millimeters/month";
            }
            else
            {
                // Any value not matched above, including new enum values, is written as
                // millimeters/year.
                return "millimeters/year";
            }
        }

        /// <summary>
        /// Builds the analysis-method bitmask by adding one power of two for each enabled method,
        /// so each method has its own bit. For example, ordinary, Janbu and GLE give 1 + 4 + 128 =
        /// 133. With no method enabled it returns 0, and WriteSideForceFunction then writes
        /// nothing.
        /// </summary>
        private int GetAnalysisType()
        {
            int sum = 0;

            if (_project.AnalysisSetting.is_ordinary)
            {
                sum += 1;
            }
            if (_project.AnalysisSetting.is_bishop)
            {
                sum += 2;
            }
            if (_project.AnalysisSetting.is_janbu)
            {
                sum += 4;
            }
            if (_project.AnalysisSetting.is_spencer)
            {
                sum += 8;
            }
            if (_project.AnalysisSetting.is_corpeng1)
            {
                sum += 16;
            }
            if (_project.AnalysisSetting.is_corpeng2)
            {
                sum += 32;
            }
            if (_project.AnalysisSetting.is_lowe)
            {
                sum += 64;
            }
            if (_project.AnalysisSetting.is_gle)
            {
                sum += 128;
            }
            return sum;
        }

        /// <summary>
        /// Metric, SI and user-defined unit systems are all written as "metric", and every other
        /// system as "imperial". The engine therefore gets only these two labels.
        /// </summary>
        private string GetUnitsType()
        {
            string toReturn;
            if (_project.Units.Unit_System == Units.UnitSystem.UNIT_SYSTEM_METRIC || _project.Units.Unit_System == Units.UnitSystem.UNIT_SYSTEM_SI || _project.Units.Unit_System == Units.UnitSystem.UNIT_SYSTEM_USER_DEFINED)
            {
                toReturn = "metric";
            }
            else
            {
                toReturn = "imperial";
            }
            return toReturn;
        }

        /// <summary>
        /// Maps the exported groundwater method to the engine's water keyword. RU_COEFFICIENT gives
        /// "ru" and material properties give "hu". GRIDS gives a label that depends on the exported
        /// grid's point-set type.
        /// </summary>
        private string GetWaterType()
        {
            if (this._exportedWaterMethod == GroundwaterSettings.GroundwaterMethod.RU_COEFFICIENT)
            {
                return "ru";
            }
            else if (this._exportedWaterMethod == GroundwaterSettings.GroundwaterMethod.WT_MATERIAL_PROPERTIES)
            {
                return "hu";
            }
            else if (this._exportedWaterMethod == GroundwaterSettings.GroundwaterMethod.GRIDS)
            {
                // A GRIDS method with no exported grid, or with an unknown point-set type, falls
                // back to "pore pressure".
                if (_exportedWaterGrid != null)
                {
                    switch (_exportedWaterGrid.Type)
                    {
                        case PWPPointSetType.TOTAL_HEAD:
                            return "total head";
                        case PWPPointSetType.PURE_PRESSURE:
                            return "pore pressure";
                        case PWPPointSetType.PRESSURE_HEAD:
                            return "pressure head";
                        default:
                            return "pore pressure";
                    }
                }
                else
                {
                    return "pore pressure";
                }
            }
            // Any other groundwater method is written as "hu", the same as the material-properties
            // case.
            return "hu";
        }


        /// <summary>
        /// Writes the legacy "user defined support:" block only when the installed engine version
        /// is at or below UserDefinedLegacyVersion. Newer versions get nothing from this method. It
        /// always returns true.
        /// </summary>
        private bool WriteUserDefinedSupportsDeprecated(SimpleFileWriter fileWriter)
        {
            GetSlide2InstalledVersion(out var slide2Version);
            if (slide2Version <= UserDefinedLegacyVersion)
            {
                fileWriter.WriteLine("user defined support:");

                List<SlideBoltData> boltPropsLibrary = _project.BoltPropsLibrary.Cast<SlideBoltData>().ToList();
                // The index is shared by every bolt and failure type and grows only when a block
                // is written. The numbering stays unbroken even when some failure types are
                // skipped.
                int userDefinedSupportIndex = 0;
                foreach (SlideBoltData bolt in boltPropsLibrary)
                {
                    // This local function captures bolt and userDefinedSupportIndex, so it must be
                    // called inside the loop for the current bolt. It writes a failure type only
                    // when capacity is considered, the type is function-defined and the function
                    // has at least one point.
                    void WriteFT(SlideFailureType ft)
                    {
                        if (ft.ConsiderCapacityType && ft.DefType == SlideFailureType.eDefinitionType.FUNCTION && ft.functionPoints.Count > 0)
                        {
                            // The name joins the bolt name, with spaces changed to underscores, to
                            // the failure type name. This keeps the name a single token on the
                            // space-separated line.
                            fileWriter.WriteLine(userDefinedSupportIndex + " " + "type: " + (int)SupportDataNames.eType.UDS + " " + "num: " + ft.functionPoints.Count + "  " + "name: " + bolt.Name.Replace(" ", "_") + "_" + SlideUserDefinedBolt.eFailureTypeToString(ft.FailureType) + " ");
                            fileWriter.AddOneIndent();
                            // The two AddOneIndent calls are balanced by the two RemoveOneIndent
                            // calls below. The distance/capacity rows are indented two levels
                            // under their header.
                            fileWriter.AddOneIndent();
                            for (int i = 0; i < ft.functionPoints.Count; i++)
                            {
                                UserDefSupportPoints pt = ft.functionPoints[i];
                                fileWriter.WriteLine("distance: " + pt.Distance + " " + "capacity: " + pt.Capacity + " ");
                            }
                            fileWriter.RemoveOneIndent();
                            fileWriter.RemoveOneIndent();
                            userDefinedSupportIndex++;
                        }
                    }

                    // Only user-defined bolts are written, always in the order tensile, pullout,
                    // stripping, shear, compression. This order sets their indices.
                    if (bolt.BoltType == BoltType.UDS)
                    {
                        WriteFT(bolt.GetSlideUserDefinedBolt.Tensile);
                        WriteFT(bolt.GetSlideUserDefinedBolt.Pullout);
                        WriteFT(bolt.GetSlideUserDefinedBolt.Stripping);
                        WriteFT(bolt.GetSlideUserDefinedBolt.Shear);
                        WriteFT(bolt.GetSlideUserDefinedBolt.Compression);
                    }
                }

                // The trailing blank line is written only when the block header was written.
                fileWriter.WriteLine("");
            }
            return true;
        }
        /// <summary>
        /// Translates the force orientation type within RFC to a representation compatible with the engine files. 
        /// </summary>
        /// <param name="forceOrientation">Force orientation of the bolt.</param>
        private string ForceOrientationToEngineFlag(BoltForceOrientation forceOrientation)
        {
            // Returns the "fo_flag" key with its code and a trailing space so it can be joined to
            // other text. Tangential is 1, normal 2, vertical 3 and slope-perpendicular 5. Any
            // other orientation returns an empty string, so no flag is written.
            string toReturn = "";
            switch (forceOrientation)
            {
                case BoltForceOrientation.TANGENTIAL:
                    toReturn = "fo_flag: 1 ";
                    break;
                case BoltForceOrientation.NORMAL:
                    toReturn = "fo_flag: 2 ";
                    break;
                case BoltForceOrientation.VERTICAL:
                    toReturn = "fo_flag: 3 ";
                    break;
                case BoltForceOrientation.SLOPE_PERPENDICULAR:
                    toReturn = "fo_flag: 5 ";
                    break;
            }
            return toReturn;
        }

        /// <summary>
        /// Translates the force orientation type within RFC to a representation compatible with the engine files. 
        /// </summary>
        /// <param name="forceOrientation">Force orientation of the bolt.</param>
        private string UserDefinedForceOrientationToEngineFlagDeprecated(BoltForceOrientation forceOrientation)
        {
            // Same codes as ForceOrientationToEngineFlag, but under the "udfo_flag" key. Unmatched
            // orientations again give an empty string.
            string toReturn = "";
            switch (forceOrientation)
            {
                case BoltForceOrientation.TANGENTIAL:
                    toReturn = "udfo_flag: 1 ";
                    break;
                case BoltForceOrientation.NORMAL:
                    toReturn = "udfo_flag: 2 ";
                    break;
                case BoltForceOrientation.VERTICAL:
                    toReturn = "udfo_flag: 3 ";
                    break;
                case BoltForceOrientation.SLOPE_PERPENDICULAR:
                    toReturn = "udfo_flag: 5 ";
                    break;
            }
            return toReturn;
        }
        /// <summary>
        /// Translates the force orientation type within RFC to a representation compatible with the engine files. 
        /// </summary>
        /// <param name="forceOrientation">Force orientation of the bolt.</param>
        private string UserDefinedForceOrientationToEngineFlag(BoltForceOrientation forceOrientation)
        {
            // Same codes again, but under the "udnfo_flag" key. The three methods differ only in
            // the key name, so a code change must be made in all three.
            string toReturn = "";
            switch (forceOrientation)
            {
                case BoltForceOrientation.TANGENTIAL:
                    toReturn = "udnfo_flag: 1 ";
                    break;
                case BoltForceOrientation.NORMAL:
                    toReturn = "udnfo_flag: 2 ";
                    break;
                case BoltForceOrientation.VERTICAL:
                    toReturn = "udnfo_flag: 3 ";
                    break;
                case BoltForceOrientation.SLOPE_PERPENDICULAR:
                    toReturn = "udnfo_flag: 5 ";
                    break;
            }
            return toReturn;
        }
    }
}
