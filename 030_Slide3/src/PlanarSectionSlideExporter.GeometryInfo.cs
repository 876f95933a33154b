using GeometryAlgorithms3D.Area2DCalculationHelper;
using Interfaces;
using LORRAVIA;
using LORRAVIA.Entities;
using LORRAVIA.Settings;
using Slide3;
using Slide3.DataStructures;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media.Media3D;
namespace Slide3
{
    /// <summary>
    /// This class exports the geometry cut through a PlanarSection to a Slide 3.0 format
    /// </summary>
    public partial class PlanarSectionSlideExporter : PlanarSectionExporter
    {
        /// <summary>
        /// Maps block model data type names to unit types through one lookup table that every
        /// instance shares.
        /// </summary>
        public class NamesToUnitType
        {
            #region Data
            /// <summary>
            /// Static, so every instance and subclass sees the same table; it stays null until the
            /// first constructor runs.
            /// </summary>
            protected static Dictionary<string, LORRAVIA.Unit.UnitType> nameToUnitTypeObj;
            #endregion

            #region Constructors

            public NamesToUnitType()
            {
                // Only the first constructed instance fills the table, so whichever type is built
                // first (this class or a subclass overriding InitNameToUnitTypeLookup) decides the
                // entries every later instance uses.
                if (nameToUnitTypeObj == null)
                {
                    nameToUnitTypeObj = InitNameToUnitTypeLookup();
                }
            }

            #endregion


            #region Methods
            /// <summary>
            /// Built with the default string comparer, so keys match exactly and case-sensitively:
            /// "UCS" maps to pressure but "ucs" falls through to undefined. Only "UCS" and
            /// "Cohesion" map to pressure; the other listed names give the same undefined result an
            /// unlisted name would.
            /// </summary>
            protected virtual Dictionary<string, LORRAVIA.Unit.UnitType> InitNameToUnitTypeLookup()
            {
                return new Dictionary<string, LORRAVIA.Unit.UnitType>{
                {"Dip", LORRAVIA.Unit.UnitType.undefined },
                {"Dip Direction", LORRAVIA.Unit.UnitType.undefined },
                {"UCS", LORRAVIA.Unit.UnitType.pressure },
                {"GSI", LORRAVIA.Unit.UnitType.undefined },
                {"mi", LORRAVIA.Unit.UnitType.undefined },
                {"Disturbance", LORRAVIA.Unit.UnitType.undefined },
                {"Cohesion", LORRAVIA.Unit.UnitType.pressure },
                {"Friction Angle", LORRAVIA.Unit.UnitType.undefined },
            };
            }

            /// <summary>
            /// Returns the unit type. If not found, will simply return undefined for the unit
            /// this can cause other problems if the input validation for unit ends up happening
            /// </summary>
            /// <param name="name"></param>
            /// <returns></returns>
            public LORRAVIA.Unit.UnitType GetUnitTypeByDataTypeName(BlockModel.DataTypeNameSet.DataTypeName name)
            {
                LORRAVIA.Unit.UnitType unitType;

                // The DataTypeName is turned into the lookup key through its explicit string
                // conversion; any key not in the table, including an empty one, ends at the
                // undefined fallback below.
                if (nameToUnitTypeObj.TryGetValue((string)name, out unitType))
                {
                    return unitType;
                }
                return LORRAVIA.Unit.UnitType.undefined;
            }
            #endregion
        }






        /// <summary>
        /// For each property to be exported, gathers the boundaries for each geometry node (i.e. Polygons with holes)
        /// that identify the region of that property within the GeometryNode.
        /// </summary>
        private partial class PropertyBoundariesCollector
        {
            /// <summary>
            /// Polygons with holes for each geometry node, read-only once assigned.
            /// </summary>
            readonly IReadOnlyDictionary<GeometryNode, List<PolygonWithHoles>> _gnContours;
            /// <summary>
            /// Polygons with holes for each exported property, read-only once assigned.
            /// </summary>
            readonly IReadOnlyDictionary<PropertyData, List<PolygonWithHoles>> _propertyContours;
        }


        #region Slide2 File Writing Private Methods
        /// <summary>
        /// Writes a header, the number of design standards, and then six lines per standard: name,
        /// numeric type code and four lines of factors. A factor that the concrete standard type
        /// does not supply is written as 1.0. Always returns true.
        /// </summary>
        private bool WriteDesignStandards(SimpleFileWriter fileWriter)
        {
            fileWriter.WriteLine("design standard array:");
            //num_design_standards
            fileWriter.WriteLine(string.Format("{0}", _project.DesignStandardSetting.DesignStandards.Count));

            //sections
            //sec. name
            //sec. standard
            //sec. weight_permanent_favourable     sec. weight_variable_favourable    sec. weight_permanent_unfavourable   sec. weight_variable_unfavourable   sec. soil_unfavourable    sec. soil_favourable
            //sec. effective_cohesion              sec. tan_coeff_shear_resistance    sec. undrained_strength              sec. weight_density                 sec. mat_shear_strength
            //sec. earth_resistance                sec. tensile_strength              sec. anchor_shear_strength           sec. compressive_strength           sec. compressive_strength_grout              sec. seismic_coefficient
            //sec. sliding_resistance              sec. consequence_factor_resistance sec. consequence_factor_material     sec. consequence_factor_load
            foreach (var designStandard in _project.DesignStandardSetting.DesignStandards)
            {
                var name = "  name: " + designStandard.Name;
                // The enum's numeric value is what gets written, so changing the enum's underlying
                // values changes the file contents.
                var typeInt = (int)designStandard.DesignType;

                var designType = "  standard: " + typeInt.ToString();

                fileWriter.WriteLine(name);
                fileWriter.WriteLine(designType);

                // Every factor starts at 1.0, and the type chain below overrides only those its
                // standard defines; a BS standard, for example, leaves weight density and all
                // three consequence factors at 1.0.
                double permanentFavourable = 1.0;
                double variableFavourable = 1.0;
                double permanentUnfavourable = 1.0;
                double variableUnfavourable = 1.0;
                double soilUnfavourable = 1.0;
                double soilFavourable = 1.0;
                double coefficientShearingResistance = 1.0;
                double weigtDensity = 1.0;
                double consequenceFactorResistance = 1.0;
                double consequenceFactorMaterial = 1.0;
                double consequenceFactorLoad = 1.0;

                // The concrete type is tested in this order: Eurocode, BS, Australian, AASHTO,
                // Canadian. The first match wins, so a subclass of one of these takes its parent's
                // branch.
                var designStandardAsSlide = designStandard as DesignStandards.EurocodeDesignStandard;
                if (designStandardAsSlide != null)
                {
                    permanentFavourable = designStandardAsSlide.PermanentFavourable;
                    variableFavourable = designStandardAsSlide.VariableFavourable;
                    permanentUnfavourable = designStandardAsSlide.PermanentUnfavourable;
                    variableUnfavourable = designStandardAsSlide.VariableUnfavourable;
                    coefficientShearingResistance = designStandardAsSlide.CoefficientShearingResistance;
                    weigtDensity = designStandardAsSlide.WeightDensity;
                    consequenceFactorResistance = designStandardAsSlide.ConsequenceFactorResistance;
                    consequenceFactorMaterial = designStandardAsSlide.ConsequenceFactorMaterial;
                    consequenceFactorLoad = designStandardAsSlide.ConsequenceFactorLoad;
                }
                else
                {
                    DesignStandards.BSDesignStandard designStandardAsBS;
                    designStandardAsBS = designStandard as DesignStandards.BSDesignStandard;
                    if (designStandardAsBS != null)
                    {
                        // BS external dead and live factors fill the permanent and variable slots,
                        // and its effective friction fills the shear resistance coefficient.
                        permanentFavourable = designStandardAsBS.ExternalDeadFavourable;
                        variableFavourable = designStandardAsBS.ExternalLiveFavourable;
                        permanentUnfavourable = designStandardAsBS.ExternalDeadUnfavourable;
                        variableUnfavourable = designStandardAsBS.ExternalLiveUnfavourable;
                        soilUnfavourable = designStandardAsBS.SoilUnfavourable;
                        soilFavourable = designStandardAsBS.SoilFavourable;
                        coefficientShearingResistance = designStandardAsBS.EffectiveFriction;
                    }
                    else
                    {
                        DesignStandards.AustralianDesignStandard designStandardAsADS;
                        designStandardAsADS = designStandard as DesignStandards.AustralianDesignStandard;
                        if (designStandardAsADS != null)
                        {
                            permanentFavourable = designStandardAsADS.PermanentFavourable;
                            variableFavourable = designStandardAsADS.VariableFavourable;
                            permanentUnfavourable = designStandardAsADS.PermanentUnfavourable;
                            variableUnfavourable = designStandardAsADS.VariableUnfavourable;
                            coefficientShearingResistance = designStandardAsADS.EffectiveFriction;
                        }
                        else
                        {
                            DesignStandards.AASHTODesignStandard designStandardAsAASHTO;
                            designStandardAsAASHTO = designStandard as DesignStandards.AASHTODesignStandard;
                            if (designStandardAsAASHTO != null)
                            {
                                permanentFavourable = designStandardAsAASHTO.PermanentFavourable;
                                // AASHTO live factors are written in the variable slots.
                                variableFavourable = designStandardAsAASHTO.LiveFavourable;
                                permanentUnfavourable = designStandardAsAASHTO.PermanentUnfavourable;
                                variableUnfavourable = designStandardAsAASHTO.LiveUnfavourable;
                            }
                            else
                            {
                                DesignStandards.CanadianDesignStandard designStandardAsCanad;
                                designStandardAsCanad = designStandard as DesignStandards.CanadianDesignStandard;
                                if (designStandardAsCanad != null)
                                {
                                    permanentFavourable = designStandardAsCanad.PermanentFavourable;
                                    variableFavourable = designStandardAsCanad.LiveFavourable;
                                    permanentUnfavourable = designStandardAsCanad.PermanentUnfavourable;
                                    variableUnfavourable = designStandardAsCanad.LiveUnfavourable;
                                    // The single Canadian consequence factor fills only the
                                    // resistance slot; material and load stay at 1.0.
                                    consequenceFactorResistance = designStandardAsCanad.ConsequenceFactor;
                                }
                                else
                                {
                                    // For any other standard type every factor listed here is set
                                    // to 1.0, matching the starting values.
                                    permanentFavourable = 1.0;
                                    variableFavourable = 1.0;
                                    permanentUnfavourable = 1.0;
                                    variableUnfavourable = 1.0;
                                    soilUnfavourable = 1.0;
                                    soilFavourable = 1.0;
                                    coefficientShearingResistance = 1.0;
                                    weigtDensity = 1.0;
                                }
                            }
                        }
                    }
                }

                // First factor line: permanent and variable favourable, permanent and variable
                // unfavourable, then soil unfavourable and soil favourable, in the column order
                // given by the comment block above.
                fileWriter.WriteLine(string.Format("  {0} {1} {2} {3} {4} {5}", permanentFavourable, variableFavourable, permanentUnfavourable, variableUnfavourable, soilUnfavourable, soilFavourable));
                // Second line mixes values from the base standard (cohesion, undrained strength,
                // material shear strength) with the type-specific shear resistance coefficient and
                // weight density.
                fileWriter.WriteLine(string.Format("  {0} {1} {2} {3} {4}", designStandard.EffectiveCohesion, coefficientShearingResistance, designStandard.UndrainedStrength, weigtDensity, designStandard.MaterialShearStrength));
                fileWriter.WriteLine(string.Format("  {0} {1} {2} {3} {4} {5}", designStandard.EarthResistance, designStandard.TensilePlateStrength, designStandard.AnchorageShearStrength, designStandard.CompressiveStrength, designStandard.BondStrength, designStandard.SeismicCoefficient));
                var sectionAus = designStandard as DesignStandards.AustralianDesignStandard;
                // Sliding resistance exists only on Australian standards; every other type writes
                // 1.0 in that column.
                fileWriter.WriteLine(string.Format("  {0} {1} {2} {3}", sectionAus != null ? sectionAus.SlidingResistance : 1.0, consequenceFactorResistance, consequenceFactorMaterial, consequenceFactorLoad));

            }
            // A blank line ends the section, as in the other writers here.
            fileWriter.WriteLine("");

            return true;
        }

        /// <summary>
        /// Writes the probability settings section; always returns true.
        /// </summary>
        private bool WriteProbabilityAnalysis(SimpleFileWriter fileWriter)
        {
            fileWriter.WriteLine("probability settings:");

            // Monte Carlo, Latin hypercube and response surface become 0, 1 and 2; any other
            // sampling method keeps the initial 0, the same code as Monte Carlo.
            var prob_sampling_method = 0;
            switch (_project.StatsSetting.sampling_method)
            {
                case StatisticsSettings.SamplingMethod.MONTE_CARLO:
                    prob_sampling_method = 0;
                    break;
                case StatisticsSettings.SamplingMethod.LATIN_HYPERCUBE:
                    prob_sampling_method = 1;
                    break;
                case StatisticsSettings.SamplingMethod.RESPONSE_SURFACE:
                    prob_sampling_method = 2;
                    break;
            }
            fileWriter.WriteLine("  sampling_method: " + prob_sampling_method.ToString());
            fileWriter.WriteLine("  number_of_samples: " + _project.StatsSetting.num_samples.ToString());
            // Writes 1 only for the overall slope analysis type and 0 for every other type.
            fileWriter.WriteLine("  analysis_type: " + ((_project.StatsSetting.stats_analysis_type == StatisticsSettings.StatsAnalysisType.OVERALL_SLOPE) ? "1" : "0"));

            // These four spatial settings are written as fixed values and do not read the project.
            fileWriter.WriteLine("  spatially_variable_analysis: 0");
            fileWriter.WriteLine("  spatial_covariance_function: 0");
            fileWriter.WriteLine("  spatial_auto_mesh: 1");
            fileWriter.WriteLine("  spatial_infinite_correlation_check: 1");

            fileWriter.WriteLine("");
            return true;
        }

        /// <summary>
        /// Writes the group of parameters which control how anisotropic ground is represented
        /// </summary>
        /// <param name="fileWriter"></param>
        /// <returns></returns>
        private bool WriteGenAnisoAdvancedOptions(SimpleFileWriter fileWriter)
        {
            // Writes the anisotropy options section; always returns true.
            fileWriter.WriteLine("gen aniso advanced options:");

            // Both flags go on one line, separated by two spaces. Multi-joint handling is 1 for
            // any option other than equal weighting, and the weaker-bedding flag is 1 when
            // use_base_material_strength is true.
            fileWriter.WriteLine(string.Format("  ga_multijoint_handling: {0} " +
                " ga_consider_weaker_bedding: {1}",
                _project.genAnisoAdvancedOptions.multiple_joint_option != BedrockTypes.MultiJointOption.EQUAL_WEIGHTING ? 1 : 0,
                _project.genAnisoAdvancedOptions.use_base_material_strength != false ? 1 : 0));


            fileWriter.WriteLine("");
            return true;
        }


        /// <summary>
        /// Writes one colour line per exported material and then one per bolt property, each with
        /// its name, RGB components and ID; always returns true.
        /// </summary>
        private bool WritePropertyColors(SimpleFileWriter fileWriter)
        {
            //Write material Properties
            fileWriter.WriteLine("material properties:");
            // The indent is added once for both lists and removed after them, so material and bolt
            // lines share the same nesting.
            fileWriter.AddOneIndent();
            int i = 1; //number the properties starting with 1
            foreach (var m in _lstMaterialsToExport)
            {
                // Only material lines carry the fixed hatch fields (all zero); bolt lines at the
                // next loop have none.
                fileWriter.WriteLine(m.Name + "    red: " + m.Colour.R.ToString() + "  green: " + m.Colour.G.ToString() + "  blue: " + m.Colour.B.ToString() + "  has_hatch: 0 hatch2: 0  hatch_clr: 0" + " guid: " + m.ID);
                i++;
            }
            int j = 1;
            foreach (var bm in _project.BoltPropsLibrary)
            {
                fileWriter.WriteLine(bm.Name + "    red: " + bm.Colour.R.ToString() + "  green: " + bm.Colour.G.ToString() + "  blue: " + bm.Colour.B.ToString() + " guid: " + bm.ID);
                j++;
            }
            fileWriter.RemoveOneIndent();
            fileWriter.WriteLine("");


            // This second blank line, after the one just written, closes the section.
            fileWriter.WriteLine("");

            return true;
        }

        /// <summary>
        /// Writes the geometry table: legend comments, then one row per vertex with a type code, an
        /// end flag, the coordinates and four fixed columns (0, 0, 1, 0). The external boundary
        /// rows use code 0 and every inner path uses code 3. Always returns true.
        /// </summary>
        private bool WriteGeometryInfo(SimpleFileWriter fileWriter, List<Point> externalBoundary,
            List<List<Point>> innerEdges)
        {
            fileWriter.WriteLine("geometry info:");
            // Legend lines start with '#'; of the codes listed here this method writes only 0 and
            // 3.
            fileWriter.WriteLine("#0:External boundary  1:Excavation  2:Joint  3:Material  4:Stage  5: Master Profile  6: Profile Bound");
            fileWriter.WriteLine("#  Material Type    End Flag        Vertex (x,y)        Disc (x,y)       A.B.I    Visible    Temporary");
            fileWriter.WriteLine("# ----------------------------------------------------------------------------------------------");

            // External boundary rows come first, then each inner path in order; each polyline is a
            // run of rows whose last one has end flag 1.
            for (int i = 0; i < externalBoundary.Count; i++)
            {
                var p = externalBoundary[i];
                fileWriter.Write("\t\t0                ");
                // The end flag is 1 only on a polyline's final vertex; a closed five-point outline
                // writes flags 0, 0, 0, 0, 1.
                if (i == externalBoundary.Count - 1)
                    fileWriter.Write("1");
                else
                    fileWriter.Write("0");
                fileWriter.Write("        ");
                // Invariant culture keeps '.' as the decimal separator, so the ',' between x and y
                // cannot be confused with a decimal comma.
                fileWriter.Write(p.X.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + p.Y.ToString(System.Globalization.CultureInfo.InvariantCulture));
                if (i == externalBoundary.Count - 1)
                    fileWriter.Write("           0              0          1          0\n");
                else
                    fileWriter.Write("           0              0          1          0\n");
            }

            foreach (var ie in innerEdges)
            {
                for (int i = 0; i < ie.Count; i++)
                {
                    var p = ie[i];
                    // Inner paths are written with code 3, the Material type in the legend.
                    fileWriter.Write("\t\t3                ");
                    if (i == ie.Count - 1)
                        fileWriter.Write("1");
                    else
                        fileWriter.Write("0");
                    fileWriter.Write("        ");
                    fileWriter.Write(p.X.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + p.Y.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    if (i == ie.Count - 1)
                        fileWriter.Write("           0              0          1          0\n");
                    else
                        fileWriter.Write("           0              0          1          0\n");
                }
            }

            return true;
        }
        #endregion



        /// <summary>
        /// Turns the input polylines into one external boundary and a list of internal paths. Null
        /// boundaries give null for both outputs. Each polyline becomes index edges that are split
        /// against the edges of earlier polylines. Edges never marked as common are chained into
        /// candidate outer outlines, and common edges are chained into internal paths. The longest
        /// outer outline is kept, and if none exists a bounding rectangle is used. Both groups may
        /// then be simplified when cleanup is on.
        /// </summary>
        private void GeometryCleanUpAndProduceCorrectBoundaries(UniqueVertexDictionary vertices, List<List<Point>> boundaries, out List<Point> externalBoundary, out List<List<Point>> internalPaths, List<List<Point>> other_boundaries)
        {
            externalBoundary = null;
            internalPaths = null;

            if (boundaries == null)
                return;

            var unusedEdges = new List<Tuple<int, int>>();
            var edges = new List<Tuple<int, int>>();
            // The bounding box of every input point serves only to build the fallback rectangle
            // further down.
            double minX = double.MaxValue;
            double maxX = double.MinValue;
            double minY = double.MaxValue;
            double maxY = double.MinValue;
            foreach (var b in boundaries)
            {
                foreach (var p in b)
                {
                    minX = Math.Min(minX, p.X);
                    maxX = Math.Max(maxX, p.X);
                    minY = Math.Min(minY, p.Y);
                    maxY = Math.Max(maxY, p.Y);
                }
            }
            // Each entry is an index edge with a flag that is true once the edge is a common
            // segment reported by EdgeInteraction, or a piece split from one.
            var processingEdges = new List<Tuple<Tuple<int, int>, bool>>();
            int totalPoints = 0;
            foreach (var b in boundaries)
            {
                totalPoints += b.Count;
                List<Tuple<Tuple<int, int>, bool>> boundaryEdges = new List<Tuple<Tuple<int, int>, bool>>();
                // Only consecutive pairs become edges, so a polyline of n points gives at most n-1
                // edges and no edge runs from its last point back to its first. Pairs whose points
                // give the same vertex index are dropped.
                for (int i = 0; i < b.Count - 1; i++)
                {
                    var index1 = vertices.IndexOf(b[i]);
                    var index2 = vertices.IndexOf(b[i + 1]);

                    if (index1 != index2)
                    {
                        boundaryEdges.Add(new Tuple<Tuple<int, int>, bool>(
                            new Tuple<int, int>(index1, index2), false));
                    }
                }

                // Edges of this polyline are split against the edges of every earlier polyline
                // before being appended, so a polyline is never tested against itself.
                EdgeGroupInteractionAndRecordUnused(vertices, processingEdges, boundaryEdges, _epsilon);
                processingEdges.AddRange(boundaryEdges);
            }


            // Edges still flagged false are original input edges or pieces split from them; they
            // become the outer candidates, while the flagged common segments become internal
            // boundaries.
            unusedEdges = processingEdges.Where(t => !t.Item2).Select(t => t.Item1).ToList();
            edges = processingEdges.Where(t => t.Item2).Select(t => t.Item1).ToList();

            List<List<Point>> externalBoundaries, internalBoundaries;
            ConvertEdgesToBoundaries(vertices, unusedEdges, out externalBoundaries);
            ConvertEdgesToBoundaries(vertices, edges, out internalBoundaries);

            // There's an overhead in simplifying our boundaries, so only do it if the vertices count is enough to warrant it.
            // 30 is arbitrary, but seems sane.
            if (vertices.Count > 30 && _geomCleanup)
            {
                // Simplify external boundary to reduce work done by later stages.
                // We're not allowed to touch the internal boundaries because the properties need
                // to stay in-sync with them to know what's what.
                if (!Geometry2DHelper.SimplifyBoundaries(
                    ref externalBoundaries,
                    other_boundaries.Concat(internalBoundaries).ToList(),
                    0.1,  // Maximum deviation from original boundary. Arbitrary, but stops the boundaries from escaping the original.
                    Geometry2DHelper.eSimplificationType.e_simplificationPreserveTopology))
                {
                    // The indexer stores one entry under a fixed key, so repeated simplification
                    // failures leave a single issue. Processing continues with whatever the
                    // boundary list holds.
                    _issues[BOUNDARY_SIMPLIFICATION_ISSUE_KEY] = BOUNDARY_SIMPLIFICATION_ISSUE_VALUE;
                }
            }

            // Now that boundaries have been cleaned up we need to determine which is which:
            // the outer boundary with the most vertices becomes the external boundary.
            int maximumVertexCount = 0;
            // The strict comparison keeps the first outline when two have the same vertex count,
            // and empty outlines are never chosen.
            foreach (var boundary in externalBoundaries)
            {
                if (boundary.Count > maximumVertexCount)
                {
                    externalBoundary = boundary;
                    maximumVertexCount = boundary.Count;
                }
            }

            // Require that their be at least one external boundary, if not
            // we will build a rectangle
            if (externalBoundary != null && Geometry2DHelper.is_clock_wise(externalBoundary))
            {
                // Reversed in place, so the outline written is never one that is_clock_wise
                // reports as clockwise. The reversal also reaches the same list object inside
                // externalBoundaries.
                externalBoundary.Reverse();
            }

            // Fallback rectangle from the bounding box, closed by repeating the first corner:
            // points spanning x 0..10 and y 2..5 give (0,2), (10,2), (10,5), (0,5), (0,2). The
            // corners are also added to the vertex dictionary, which raises the count tested by
            // the next threshold.
            if (externalBoundary == null)
            {
                Point leftTop = new Point(minX, minY);
                Point rightTop = new Point(maxX, minY);
                Point leftBottom = new Point(minX, maxY);
                Point rightBottom = new Point(maxX, maxY);
                vertices.Add(leftTop);
                vertices.Add(rightTop);
                vertices.Add(leftBottom);
                vertices.Add(rightBottom);

                externalBoundary = new List<Point>();
                externalBoundary.Add(leftTop);
                externalBoundary.Add(rightTop);
                externalBoundary.Add(rightBottom);
                externalBoundary.Add(leftBottom);
                externalBoundary.Add(leftTop);
            }


            // There's an overhead in simplifying our boundaries, so only do it if the vertices count is enough to warrant it.
            // 30 is arbitrary, but seems sane.
            if (vertices.Count > 30 && _geomCleanup)
            {
                // Our inner boundaries are simplified separately:
                if (!Geometry2DHelper.SimplifyBoundaries(ref internalBoundaries, externalBoundaries,
                    0.1,  // Maximum deviation from original boundary. Arbitrary, but stops the boundaries from escaping the original.
                    Geometry2DHelper.eSimplificationType.e_simplificationPreserveTopology))
                {
                    _issues[BOUNDARY_SIMPLIFICATION_ISSUE_KEY] = BOUNDARY_SIMPLIFICATION_ISSUE_VALUE;
                }
            }
            // The internal paths returned are the list after any simplification.
            internalPaths = internalBoundaries;
        }


        /// <summary>
        /// Returns the 1-based position of the first property whose ID equals UID, or -1 if none
        /// does. For IDs [a, b, c], "c" gives 3; with duplicate IDs the earliest one wins.
        /// </summary>
        private int GetOneBasedPropertyIndexFromLst(string UID, IEnumerable<PropertyData> lstProperties)
        {
            int i = 1;
            foreach (var p in lstProperties)
            {
                if (p.ID == UID)
                    return i;
                i++;
            }
            return -1;
        }

        /// <summary>
        /// Resolves two index edges to points, passes them to the geometry helper, and turns every
        /// point it returns back into an index. Each point is added to the shared dictionary before
        /// its IndexOf lookup, so intersection points that did not exist before get indices, and
        /// the dictionary grows as a side effect.
        /// </summary>
        public EdgesInteractState EdgeInteraction(UniqueVertexDictionary vertices,
        Tuple<int, int> edge1, Tuple<int, int> edge2,
        out List<Tuple<int, int>> edge1Segments, out List<Tuple<int, int>> edge2Segments,
        out Tuple<int, int> commonSegment, double epsilon = 1e-5)
        {
            edge1Segments = new List<Tuple<int, int>>();
            edge2Segments = new List<Tuple<int, int>>();
            commonSegment = null;

            var point1_e1 = vertices[edge1.Item1];
            var point2_e1 = vertices[edge1.Item2];
            var point1_e2 = vertices[edge2.Item1];
            var point2_e2 = vertices[edge2.Item2];

            var pnt_e1 = new List<Tuple<Point, Point>>();
            var pnt_e2 = new List<Tuple<Point, Point>>();
            Tuple<Point, Point> co_e = new Tuple<Point, Point>(new Point(), new Point());

            EdgesInteractState relation = Geometry2DHelper.EdgeInteraction(Tuple.Create(point1_e1, point2_e1), Tuple.Create(point1_e2, point2_e2), out pnt_e1, out pnt_e2, out co_e, epsilon);
            foreach (var p in pnt_e1)
            {
                vertices.Add(p.Item1);
                vertices.Add(p.Item2);
                edge1Segments.Add(Tuple.Create(vertices.IndexOf(p.Item1), vertices.IndexOf(p.Item2)));
            }
            foreach (var p in pnt_e2)
            {
                vertices.Add(p.Item1);
                vertices.Add(p.Item2);
                edge2Segments.Add(Tuple.Create(vertices.IndexOf(p.Item1), vertices.IndexOf(p.Item2)));
            }
            // A common segment is produced only when the helper returns one; otherwise
            // commonSegment stays null.
            if (co_e != null)
            {
                vertices.Add(co_e.Item1);
                vertices.Add(co_e.Item2);
                commonSegment = Tuple.Create(vertices.IndexOf(co_e.Item1), vertices.IndexOf(co_e.Item2));
            }
            return relation;
        }

        /// <summary>
        /// Carries out interactions on two groups of segments between each other; replacing the edges that were used
        /// with the respective modified segments; and recording the edges in "edges1" that were not used from the source
        /// </summary>
        /// <param name="vertices">The point list.</param>
        /// <param name="edges1">The segment group #1.</param>
        /// <param name="edges2">The segment group #2.</param>
        /// <param name="epsilon">Two points closer than this distance are deemed invalid.</param>
        private void EdgeGroupInteractionAndRecordUnused(UniqueVertexDictionary vertices,
            List<Tuple<Tuple<int, int>, bool>> edges1, List<Tuple<Tuple<int, int>, bool>> edges2, double epsilon = 1e-5)
        {
            // For each edge of edges2, scans edges1 for the first edge it interacts with or partly
            // overlaps. Both edges are then replaced by their fragments, or removed if none, any
            // common segment is appended to edges1, and the scan moves on. Every other relation
            // leaves both lists untouched.
            Tuple<int, int> intersection = null;
            List<Tuple<int, int>> fragmented1, fragmented2;
            for (int j = 0; j < edges2.Count; j++)
            {
                var edge2 = edges2[j];
                for (int i = 0; i < edges1.Count; i++)
                {
                    var edge1 = edges1[i];
                    var relation = EdgeInteraction(vertices,
                        edge1.Item1, edge2.Item1, out fragmented1, out fragmented2,
                        out intersection, epsilon);

                    //Find interaction
                    if (relation == EdgesInteractState.e_interacted ||
                        relation == EdgesInteractState.e_partialOverlap)
                    {
                        //Replace original edge1 with fragmented1
                        if (fragmented1.Count != 0)
                        {
                            edges1.Remove(edge1);
                            // Fragments inherit the flag of the edge they came from, so the
                            // common-segment status survives later splits.
                            var fragmentedEdges1 = fragmented1.Select(e => new Tuple<Tuple<int, int>, bool>(e, edge1.Item2)).ToList();
                            edges1.AddRange(fragmentedEdges1);
                            i--;
                        }
                        //Delete original edge1
                        else
                        {
                            edges1.Remove(edge1);
                            i--;
                        }
                        //Replace original edge2 with fragmented2
                        if (fragmented2.Count != 0)
                        {
                            edges2.Remove(edge2);
                            var fragmentedEdges2 = fragmented2.Select(e => new Tuple<Tuple<int, int>, bool>(e, edge2.Item2)).ToList();
                            edges2.AddRange(fragmentedEdges2);
                            // Removing edge2 shifts the list and its fragments go to the end, so
                            // j-- makes the loop revisit position j. Example: edges2 = [A, B] and
                            // A crosses an edge at its middle; edges2 becomes [B, A1, A2] and B is
                            // examined next, with A1 and A2 tested again later.
                            j--;
                        }
                        //Delete original edge2
                        else
                        {
                            edges2.Remove(edge2);
                            j--;
                        }
                        //Add intersecting edge
                        if (intersection != null)
                        {
                            // The common segment is added to edges1 (the caller's accumulated
                            // edges) flagged true, so it is tested only against edges of polylines
                            // processed later.
                            edges1.Add(Tuple.Create(intersection, true));
                        }
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Converts the edge group to boundary group.
        /// </summary>
        /// <param name="vertices">The point list.</param>
        /// <param name="edges">The edge group to be converted.</param>
        /// <param name="boundaries">The boundaries converted from lines.</param>
        private void ConvertEdgesToBoundaries(UniqueVertexDictionary vertices, List<Tuple<int, int>> edges, out List<List<Point>> boundaries)
        {
            // Greedily chains index edges into polylines and empties the caller's edge list as it
            // goes. Each chain starts from the first remaining edge and grows at either end
            // through any edge sharing an index with that end, ignoring edge direction, until no
            // edge fits. Example: (1,2), (3,2), (0,1) gives [0, 1, 2, 3]. For a closed loop (0,1),
            // (1,2), (2,0), the result is [0, 1, 2, 0], repeating the start.
            boundaries = new List<List<Point>>();
            var linkedBoundaries = new List<List<int>>();
            while (edges.Count > 0)
            {
                var linkedBoundary = new DevExpress.Utils.Deque<int>();
                var startId = edges[0].Item1;
                var endId = edges[0].Item2;
                linkedBoundary.PushBack(edges[0].Item1);
                linkedBoundary.PushBack(edges[0].Item2);
                edges.Remove(edges[0]);
                while (edges.Count > 0)
                {
                    bool searchSucceeded = false;
                    // The first matching edge in list order wins, so where three or more edges
                    // meet at a vertex, the leftover edges start chains of their own.
                    for (int i = 0; i < edges.Count; i++)
                    {
                        var edge = edges[i];
                        if (edge.Item1 == endId)
                        {
                            linkedBoundary.PushBack(edge.Item2);
                            edges.Remove(edge);
                            i--;
                            endId = edge.Item2;
                            searchSucceeded = true;
                            break;
                        }
                        else if (edge.Item2 == endId)
                        {
                            linkedBoundary.PushBack(edge.Item1);
                            edges.Remove(edge);
                            i--;
                            endId = edge.Item1;
                            searchSucceeded = true;
                            break;
                        }
                        else if (edge.Item1 == startId)
                        {
                            linkedBoundary.PushFront(edge.Item2);
                            edges.Remove(edge);
                            i--;
                            startId = edge.Item2;
                            searchSucceeded = true;
                            break;
                        }
                        else if (edge.Item2 == startId)
                        {
                            linkedBoundary.PushFront(edge.Item1);
                            edges.Remove(edge);
                            i--;
                            startId = edge.Item1;
                            searchSucceeded = true;
                            break;
                        }
                    }
                    if (searchSucceeded == false)
                        break;
                }
                linkedBoundaries.Add(linkedBoundary.ToList());
            }
            // Indices are turned into points from the vertex dictionary as it stands now,
            // including points added during splitting.
            foreach (var l in linkedBoundaries)
            {
                var gp = new List<Point>();
                foreach (var i in l)
                {
                    gp.Add(vertices[i]);
                }
                boundaries.Add(gp);
            }
        }



        #region slide 2 helper functions
        /// <summary>
        /// Returns a new list shifted by offset, leaving the input untouched; null in gives null
        /// out.
        /// </summary>
        private List<Point> TranslateBoundary(List<Point> boundary, Point offset)
        {
            if (boundary != null)
            {
                var translatedBoundary = new List<Point>();
                for (int i = 0; i < boundary.Count; i++)
                {
                    var point = boundary[i];
                    Point translatedPoint = new Point(point.X + offset.X, point.Y + offset.Y);
                    translatedBoundary.Add(translatedPoint);
                }
                return translatedBoundary;
            }

            return null;
        }


        /// <summary>
        /// Keeps each geometry node and replaces its boundary with a translated copy; a null
        /// boundary stays null.
        /// </summary>
        private List<Tuple<GeometryNode, List<Point>>> TranslateBoundaries(List<Tuple<GeometryNode, List<Point>>> originalLst,
            Point offset)
        {
            var translatedBoundaries = new List<Tuple<GeometryNode, List<Point>>>();

            foreach (var pair in originalLst)
            {
                var materialNode = pair.Item1;
                var originalBoundary = pair.Item2;

                translatedBoundaries.Add(Tuple.Create(materialNode, this.TranslateBoundary(originalBoundary, offset)));
            }

            return translatedBoundaries;
        }

        /// <summary>
        /// Translates each boundary into a new list of lists; null in gives null out.
        /// </summary>
        private List<List<Point>> TranslateBoundaries(List<List<Point>> boundaries, Point offset)
        {
            if (boundaries != null)
            {
                var translatedBoundaries = new List<List<Point>>();
                for (int i = 0; i < boundaries.Count; i++)
                {
                    translatedBoundaries.Add(this.TranslateBoundary(boundaries[i], offset));
                }
                return translatedBoundaries;
            }

            return null;
        }

        /// <summary>
        /// Shifts every stored vertex in place and returns the same dictionary instance; null is
        /// returned as is.
        /// </summary>
        private UniqueVertexDictionary TranslateVertices(UniqueVertexDictionary dictionary, Point offset)
        {
            if (dictionary != null)
            {
                for (int i = 0; i < dictionary.Count; i++)
                {
                    var point = dictionary[i];
                    point.X += offset.X;
                    point.Y += offset.Y;
                    // The point read from the dictionary is a copy of the struct, so it must be
                    // written back for the shift to take effect.
                    dictionary[i] = point;
                }
                return dictionary;
            }
            return dictionary;
        }
        #endregion


        /// <summary>
        /// Calculates the orientation of a joint on a specified cut plane
        /// </summary>
        /// <param name="dip">Dip of a line using the normal convention of horizontal surfaces having a 0 dip and
        /// vertical being 90</param>
        /// <param name="dipdir">DipDirection of a line, compass direction</param>
        /// <param name="cutDip">Dip of a cut plane made as described above</param>
        /// <param name="cutDipDir">DipDirection of a cut plane made as described above</param>
        /// <returns>ApparentDip on a cut plane, similarly made as described above</returns>
        private double GetApparentDipOnPlane(double dip, double dipdir, double cutDip, double cutDipDir)
        {
            // Angles arrive in degrees and are converted to radians; the line's second angle is
            // dip minus 90, so a dip of 30 gives -60 degrees.
            var dipDirRad = dipdir * Math.PI / 180;
            var dipRad = (dip - 90) * Math.PI / 180;
            devDept.Geometry.Vector3D lineOnPlane = LORRAVIA.LinearDirection.toVector(dipDirRad, dipRad);

            var cutDipRad = cutDip * Math.PI / 180;
            // Two vectors share the cut plane's dip direction and differ by 90 degrees in the
            // second angle (cutDip - 90 and cutDip; for cutDip 90 these are 0 and 90). Their cross
            // product is passed as the up vector, and the second vector is passed negated.
            var cutDipRadM90 = (cutDip - 90) * Math.PI / 180;
            var cutDipDirRad = cutDipDir * Math.PI / 180;
            var firstVector = LORRAVIA.LinearDirection.toVector(cutDipDirRad, cutDipRadM90);
            var secondVector = LORRAVIA.LinearDirection.toVector(cutDipDirRad, cutDipRad);

            var up = devDept.Geometry.Vector3D.Cross(firstVector, secondVector);
            var negativeSecondVector = new devDept.Geometry.Vector3D(-secondVector.X, -secondVector.Y, -secondVector.Z);
            return GetApparentDip(lineOnPlane, firstVector, negativeSecondVector, up);
        }

        /// <summary>
        /// Gets the apparent dip amount given a direction, plane and up vector
        /// </summary>
        /// <param name="cut_plane_z1"></param>
        /// <param name="cut_plane_z2"></param>
        /// <param name="cut_plane_y2"></param>
        /// <param name="cut_plane_x2"></param>
        /// <returns></returns>
        private double GetApparentDip(devDept.Geometry.Vector3D cut_plane_z1, devDept.Geometry.Vector3D cut_plane_z2, devDept.Geometry.Vector3D cut_plane_y2, devDept.Geometry.Vector3D cut_plane_x2)
        {
            // Equal first and second vectors give 0 at once, before any cross product is taken.
            if (cut_plane_z1 == cut_plane_z2)
            {
                return 0.0;
            }

            // The normalized cross product of the first two vectors is the reference direction;
            // its dot product with the third argument decides the sign of the result.
            var zdirt = devDept.Geometry.Vector3D.Cross(cut_plane_z1, cut_plane_z2);
            zdirt.Normalize();
            new devDept.Geometry.Vector3D(cut_plane_x2.X, cut_plane_x2.Y, cut_plane_x2.Z).Normalize();
            new devDept.Geometry.Vector3D(cut_plane_y2.X, cut_plane_y2.Y, cut_plane_y2.Z).Normalize();

            var product = devDept.Geometry.Vector3D.Dot(zdirt, cut_plane_y2);
            var invCos = Math.Acos(product);
            // π/2 minus acos(d) is negative exactly when d is negative, and only that sign is used
            // below.
            var angle_degrees = Math.PI / 2 - invCos;
            var conv_angle_not_present = (angle_degrees < 0) ? true : false;

            product = devDept.Geometry.Vector3D.Dot(zdirt, cut_plane_x2);
            // Clamping to [-1, 1] keeps rounding error from pushing the value outside Math.Acos's
            // domain, which would give NaN.
            if (product > 1)
                product = 1;
            else if (product < -1)
                product = -1;
            // The magnitude is the angle in degrees between the reference direction and the fourth
            // argument (0 to 180). A dot product of 0.5 gives 60, which becomes -60 when the
            // earlier sign test was negative.
            var cos_angle_rad = Math.Acos(product);
            var cos_angle = cos_angle_rad * 180 / Math.PI;
            double sign_angle = 0.0;

            if (conv_angle_not_present)
                sign_angle = -cos_angle;
            else
                sign_angle = cos_angle;

            return sign_angle;
        }

        /// <summary>
        /// Reads the "Version" value under a fixed key in the 64-bit local machine registry view.
        /// Returns false with version 0 when the key or value is missing or does not parse as a
        /// double.
        /// </summary>
        private bool GetSlide2InstalledVersion(out double version_num)
        {
            version_num = 0.0;
            var localMachine64 = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64);
            if (localMachine64 == null)
                return false;

            var rscKey = localMachine64.OpenSubKey(@"SOFTWARE\Dallatix\Slide 9.0");

            if (rscKey == null)
                return false;


            var versionValue = rscKey.GetValue("Version");
            if (versionValue == null)
                return false;

            double result;
            // The value is parsed with the current culture's number format.
            if (double.TryParse(versionValue.ToString(), out result))
            {
                version_num = result;
            }
            else
                return false;
            return true;
        }

        /// <summary>
        /// Returns silently when the installed version is at least the minimum; otherwise it
        /// records an issue explaining what is missing. Example: installed 9.02 records "consider
        /// updating" and, if the active block model strength function contains blocks, also shows a
        /// dialog because 9.02 &lt; 9.033. Installed 9.035 records the issue but shows no dialog.
        /// </summary>
        private void CheckSlide2InstalledVersion()
        {
            double version_num;
            var slideInstalled = GetSlide2InstalledVersion(out version_num);

            double slide2MinVersion = 9.041;

            if (slideInstalled && slide2MinVersion <= version_num)
                return;

            var message = "";
            if (slideInstalled)
                message = "You have Slide2, version " + version_num.ToString() + ", but the exported file requires version " + slide2MinVersion.ToString() + " - consider updating.";
            else
                message = "The exported Slide2 file requires version " + slide2MinVersion.ToString() + ", which does not appear to be installed on your machine.";
            _issues.Add("Version incompatible", message);

            if (slideInstalled)
            {
                // The null check runs before ContainsBlocks is read. The dialog is modal and holds
                // the calling thread until it is dismissed.
                if (_project.GetActiveBlockModelStrengthFunction() != null && _project.GetActiveBlockModelStrengthFunction().ContainsBlocks)
                {

                    if (version_num < 9.033)
                    {
                        System.Windows.MessageBox.Show("The exported Slide2 file contains a block model which requires version " + 9.033.ToString() + " to be installed. Please consider updating in order to view the block model in Slide2.", "Block Model Incompatible");
                    }
                }
            }
        }

        /// <summary>
        /// True only for a MaterialData whose ID matches an entry in the export list; any other
        /// PropertyData subtype, or null, gives false.
        /// </summary>
        private bool IsMaterialToExport(PropertyData property)
        {
            var mat = property as MaterialData;
            return mat != null && this._lstMaterialsToExport.Exists(m => m.ID == mat.ID);


        }

    }
}
