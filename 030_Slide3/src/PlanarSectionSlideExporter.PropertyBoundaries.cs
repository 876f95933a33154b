/*
 * Builds per-stage section contours keyed by property data, and the vertex set of those contours,
 * for a slide export, alongside the enums used by the exporter. The nested collector takes two
 * contour sources: contours per geometry node, and material-region contours that the scenario
 * supplies in world space. GetContours starts from a copy of the scenario contours and appends
 * contours from the nodes returned by CollectGeometriesByRoles, skipping nodes whose stage
 * property is block-model material. CollectBounariesVertices feeds the boundaries of both sources
 * into a UniqueVertexDictionary built with a tolerance. The two public methods only read the
 * stored dictionaries, so they can be called in any order and repeatedly.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Shapes;
using BlockModel;
using LORRAVIA;
using devDept.Geometry;

namespace Slide3
{
    public partial class PlanarSectionSlideExporter : PlanarSectionExporter
    {
        /// <summary>
        /// Keeps the constructor's inputs and answers queries per stage, because a node's applied
        /// property can differ from stage to stage.
        /// </summary>
        private class PropertyBoundariesCollector
        {
            /// <summary>
            /// Held as passed in, so later changes made by the caller to this dictionary or its
            /// lists are seen here.
            /// </summary>
            private readonly IReadOnlyDictionary<GeometryNode, List<PolygonWithHoles>> _gnContours;
            /// <summary>
            /// The read-only wrapper blocks adding or removing keys, but the contour lists inside
            /// stay mutable.
            /// </summary>
            private readonly IReadOnlyDictionary<PropertyData, List<PolygonWithHoles>> _propertyContours;

            public PropertyBoundariesCollector(IReadOnlyDictionary<GeometryNode, List<PolygonWithHoles>> gnContours, SlideSectionPlaneNodeData scenario)
            {
                _gnContours = gnContours;
                _propertyContours = new ReadOnlyDictionary<PropertyData, List<PolygonWithHoles>>(scenario.MaterialRegionContoursInWorldSpace());
            }

            /// <summary>
            /// Returns a new dictionary on each call; changing it or its lists leaves the
            /// collector's stored contours as they were.
            /// </summary>
            public IDictionary<PropertyData, List<PolygonWithHoles>> GetContours(Stage stage)
            {
                // 1. get polygons boundaries for all non block model objets first
                var roles = new List<string>() { "Geology", CAD3DGraph.CONSTRUCTION_ROLE, CAD3DGraph.EXCAVATION_ROLE };
                // Only nodes selected for these three roles are merged below; nodes with other
                // roles add no contours here.
                var volumeEntities = CollectGeometriesByRoles(_gnContours, roles);

                var excludedMaterialTypes = new HashSet<MaterialStrengthType>()
                {
                    MaterialStrengthType.BLOCK_MODEL,
                };

                // Lazy: nothing is filtered until the foreach below enumerates it.
                var nonBlockModelObjPolygons = FilterVolumeEntitiesByMaterialType(volumeEntities, stage, excludedMaterialTypes);
                // Each list is copied so that AddRange below grows the copy rather than the list
                // held by _propertyContours.
                var result = _propertyContours
                    .Select(dict => dict)
                    .ToDictionary(pair => pair.Key, pair => new List<PolygonWithHoles>(pair.Value));

                foreach (var contour in nonBlockModelObjPolygons)
                {
                    // Contours merge by property: if the scenario has 2 polygons for material A
                    // and a node with material A adds 3, A ends with 5; a property found only on
                    // nodes gets a fresh list, so the node's own list is not shared.
                    if (result.ContainsKey(contour.Item1))
                        result[contour.Item1].AddRange(contour.Item2);
                    else
                        result.Add(contour.Item1, new List<PolygonWithHoles>(contour.Item2));
                }

                return result;
            }

            /// <summary>
            /// Unlike GetContours, this uses every node contour with no role or material-type
            /// filter, and passes epsilon to the vertex dictionary.
            /// </summary>
            public UniqueVertexDictionary CollectBounariesVertices(Stage stage, double epsilon = 0.00001)
            {
                // Nodes with no property for the stage are skipped, and only the first node seen
                // for each property keeps its contours; later nodes with the same property are
                // dropped. The stored list is added by reference, not copied.
                Dictionary<PropertyData, List<PolygonWithHoles>> GetPorpertyContoursFromGeometryNodes(IReadOnlyDictionary<GeometryNode, List<PolygonWithHoles>> gnContours)
                {
                    var result = new Dictionary<PropertyData, List<PolygonWithHoles>>();

                    foreach (var kvp in gnContours)
                    {
                        if (kvp.Key.AppliedProperties.TryGetValue(stage, out var propertyData))
                        {
                            if (!result.ContainsKey(propertyData))
                                result.Add(propertyData, kvp.Value);
                        }
                    }
                    return result;
                }

                // Node boundaries come first and scenario boundaries follow, so vertices are added
                // in that order.
                var nonBlockBoundaries = CollectBoundaries(GetPorpertyContoursFromGeometryNodes(_gnContours));
                nonBlockBoundaries.AddRange(CollectBoundaries(_propertyContours));

                // The dictionary is built with epsilon as its tolerance, for example 0.00001 when
                // the caller gives none.
                var result = new UniqueVertexDictionary(epsilon);

                foreach (var slide2Polygon in nonBlockBoundaries)
                {
                    // Each boundary polygon is enumerated as its vertices, and each one is offered
                    // to the dictionary.
                    foreach (var vertex in slide2Polygon)
                    {
                        result.Add(vertex);
                    }
                }

                return result;
            }

            /// <summary>
            /// Yields a (property, contours) pair for each node that has a property for the stage,
            /// unless that property is material data whose strength type is in the excluded set.
            /// </summary>
            private static IEnumerable<(PropertyData, List<PolygonWithHoles>)> FilterVolumeEntitiesByMaterialType(
                IDictionary<GeometryNode, List<PolygonWithHoles>> volumeEntities,
                Stage stage,
                HashSet<MaterialStrengthType> excludedMaterialTypes)
            {
                MaterialData GetMaterialProps(GeometryNode node)
                {
                    // The as cast yields null for a property that is not MaterialData, and for a
                    // node with no property for the stage.
                    return node.AppliedProperties.TryGetValue(stage, out var propertyData) ? propertyData as MaterialData : null;
                }

                bool IsExcludedMaterialData(MaterialData mat)
                {
                    // A null material is never excluded, so nodes whose property for the stage is
                    // not material data pass the filter.
                    return mat != null && excludedMaterialTypes.Contains(mat.StrengthType);
                }

                // Checks that a property exists for the stage before the material test, so the
                // indexer in the projection below cannot throw for a missing stage.
                bool IsNotExcludedMaterialData(KeyValuePair<GeometryNode, List<PolygonWithHoles>> pair)
                {
                    return pair.Key.AppliedProperties.TryGetValue(stage, out _) && !IsExcludedMaterialData(GetMaterialProps(pair.Key));
                }

                (PropertyData, List<PolygonWithHoles>) GetMaterialPropsKeyAndRingsValue(KeyValuePair<GeometryNode, List<PolygonWithHoles>> pair) => (pair.Key.AppliedProperties[stage], pair.Value);

                // Deferred: each enumeration of the result runs the filter again against the
                // nodes' current applied properties.
                return volumeEntities
                    .Where(IsNotExcludedMaterialData)
                    .Select(GetMaterialPropsKeyAndRingsValue);
            }
        }
        /// <summary>
        /// Values count up from 0 in declaration order, so reordering members changes the numbers
        /// they stand for.
        /// </summary>
        public enum Slide2CircularSearchTypes
        {
            SL2_CIRC_GRID = 0,
            SL2_CIRC_SLOPE,
            SL2_CIRC_AUTO_REFINED
        }

        public enum Slide2NonCircularSearchTypes
        {
            /// <summary>
            /// The Description attributes carry the display text for each non-circular search type.
            /// </summary>
            [System.ComponentModel.Description("Block Search")]SL2_NONCIRC_BLOCK = 0,
            [System.ComponentModel.Description("Path Search")]SL2_NONCIRC_PATH,
            [System.ComponentModel.Description("GWM Search")]SL2_NONCIRC_GWM,
            [System.ComponentModel.Description("Simulated Annealing")]SL2_NONCIRC_SIMULATED_ANNEALING,
            [System.ComponentModel.Description("Non-Circular Auto Refine Search")]SL2_NONCIRC_AUTO_REFINED,
            [System.ComponentModel.Description("Cuckoo")]SL2_NONCIRC_CUCKOO,
            [System.ComponentModel.Description("Particle Swarm")]SL2_NONCIRC_PSO
        }

        public enum Slide2SearchMethodType
        {
            /// <summary>
            /// Numbered from 0 in order, like the search-type enums above.
            /// </summary>
            SL2_CIRCULAR = 0,
            SL2_NONCIRCULAR,
            SL2_USERDEFINED
        }

        public enum WaterResolution
        {
            /// <summary>
            /// FULL is the only member with no Description attribute.
            /// </summary>
            FULL = 0,
            [System.ComponentModel.Description("High 50%")]HIGH,
            [System.ComponentModel.Description("Medium 33.37%")]MEDIUM,
            [System.ComponentModel.Description("Low 25%")]LOW
        };

        // anchor support constants
        private enum eSlide2SupportTypes
        {
            /// <summary>
            /// Members take positional values from 0, so an insertion shifts every later value,
            /// including the count at the end.
            /// </summary>
            SL_VERSION3ANCHOR = 0,
            SL_ENDANCHORED,
            SL_GROUTEDTIEBACK,
            SL_SOILNAIL,
            SL_GEOGRID,
            SL_FRICTION_ANCHOR,
            SL_MICRO_PILE,
            SL_RSPILE,
            SL_LAUNCHED_SOIL_NAIL,
            SL_USER_DEF_SUPPORT,
            SL_RET_WALL_EFW,
            SL_HELICAL_ANCHOR,
            /// <summary>
            /// Counting the members above gives this the value 12.
            /// </summary>
            SL_NUMANCHORTYPES   // number of anchor types
        }

        private enum eSlide2BoltProps
        {
            /// <summary>
            /// Positional indices from 0; the final member's value equals the number of properties
            /// before it.
            /// </summary>
            PVAR_SUPPORT_OUTOFPLANE_SPACING = 0,
            PVAR_SUPPORT_ANCHOR_CAPACITY,
            PVAR_SUPPORT_TENSILE_CAPACITY,
            PVAR_SUPPORT_PLATE_CAPACITY,
            PVAR_SUPPORT_TENSILE_STRENGTH,
            PVAR_SUPPORT_STRIP_COVERAGE_PERCENT,
            PVAR_SUPPORT_PULLOUT_ADHESION,
            PVAR_SUPPORT_PULLOUT_FRICTION_ANGLE,
            PVAR_SUPPORT_PULLOUT_BOND_STRENGTH,
            PVAR_SUPPORT_BOND_LENGTH_ABSOLUTE,
            PVAR_SUPPORT_BOND_LENGTH_PERCENTAGE,
            PVAR_SUPPORT_GROUT_DIAMETER,
            PVAR_SUPPORT_PILE_SHEAR_STRENGTH,
            PVAR_SUPPORT_FORCE_ORIENTATION_ANGLE,
            PVAR_SUPPORT_SOIL_DISPLACEMENT,
            PVAR_SUPPORT_PILE_DIAMETER,
            PVAR_SUPPORT_PILE_EFW,
            PVAR_SUPPORT_PILE_EFW_CONSTANT,
            PVAR_SUPPORT_BAR_DIAMETER,
            PVAR_SUPPORT_OUTSIDE_TUBE_DIAMETER,
            PVAR_SUPPORT_INSIDE_TUBE_DIAMETER,
            PVAR_SUPPORT_BAR_YIELD,
            PVAR_SUPPORT_TUBE_YIELD,
            PVAR_SUPPORT_CONNECTION_STRENGTH,
            PVAR_SUPPORT_UNIT_WEIGHT,
            PVAR_SUPPORT_UNIFORM_PRESSURE,
            PVAR_SUPPORT_TRIANGULAR_EFP,
            PVAR_SUPPORT_TRAPEZOIDAL_RATIO,
            PVAR_SUPPORT_TRAPEZOIDAL_DISTRIBUTED_OVER,
            PVAR_SUPPORT_COEFF_INTERACTION,
            PVAR_SUPPORT_FRICTION_FACTOR,
            PVAR_SUPPORT_SHAFT_DIMENSION,
            PVAR_SUPPORT_HELIX_DIAMETER,
            PVAR_SUPPORT_HELIX_SPACING,
            PVAR_SUPPORT_HEAD_ASSEMBLY_CAPACITY,
            PVAR_SUPPORT_CONNECTION_MIN_STRENGTH,
            PVAR_SUPPORT_CONNECTION_MAX_STRENGTH,
            PVAR_SUPPORT_CONNECTION_TANGENT_STRENGTH,
            PVAR_SUPPORT_CONNECTION_PHI_1,
            PVAR_SUPPORT_CONNECTION_PHI_2,
            PVAR_SUPPORT_CONNECTION_DELTA,
            PVAR_SUPPORT_CONNECTION_REF_ELEV,
            PVAR_SUPPORT_FRICTION_FACTOR_VAL_TOP,
            PVAR_SUPPORT_FRICTION_FACTOR_ELEV_TOP,
            PVAR_SUPPORT_FRICTION_FACTOR_VAL_DEPTH,
            PVAR_SUPPORT_FRICTION_FACTOR_ELEV_DEPTH,
            /// <summary>
            /// Counting the members above gives this the value 46.
            /// </summary>
            PVAR__TOTAL_SUPPORT_VARS             /* total # of variable properties */
        }

        private enum eSlide2AppliedFactors {
            /// <summary>
            /// Numbered from 0 in declaration order.
            /// </summary>
            FACTORS_NONE = 0,
            FACTORS_DESIGN,
            FACTORS_MANUFACTURER,
            FACTORS_PARTIAL,
        }

        private enum eSlide2MaterialProps
        {
            /// <summary>
            /// Positional indices from 0; adding a property anywhere but just before the total
            /// shifts every later index.
            /// </summary>
            PVAR_MAT_COHESION1 = 0,
            PVAR_MAT_PHI1,
            PVAR_MAT_UNIT_WEIGHT,
	        PVAR_MAT_SATUR_UNIT_WEIGHT,
	        PVAR_MAT_ANI_COH2,
	        PVAR_MAT_ANI_PHI2,
            PVAR_MAT_ANI_ANGLE,
	        PVAR_MAT_HB_UCS_INTACT,     // intact uniaxial unconfined compression strength
	        PVAR_MAT_HB_S,
	        PVAR_MAT_HB_MB_M,
	        PVAR_MAT_HB_A,
            PVAR_MAT_VERT_STRESS_RATIO,
            PVAR_MAT_BARTON_JRC,
            PVAR_MAT_BARTON_JCS,
            PVAR_MAT_BARTON_PHIB,
            PVAR_MAT_PCURVE_A,
            PVAR_MAT_PCURVE_B,
            PVAR_MAT_PCURVE_C,
            PVAR_MAT_PCURVE_WAVINESS,
            PVAR_MAT_HYPER_COH,
            PVAR_MAT_HYPER_PHI,
            PVAR_MAT_GW_PHI_B,
            PVAR_MAT_HU,
            PVAR_MAT_RU,
            PVAR_MAT_COHESION_CHANGE,
	        PVAR_MAT_PCURVE_D,          // power curve wavelength
	        PVAR_MAT_GHB_GSI,           // geological strength index
	        PVAR_MAT_GHB_MI,            // material constant
	        PVAR_MAT_GHB_D,             // disturbance factor
            PVAR_MAT_B_BAR,             // b_bar scaling parameter
            PVAR_MAT_GW_AEV,
            PVAR_MAT_DU_CU,
            PVAR_MAT_DU_DELTA_CU,
            PVAR_MAT_DU_C,
            PVAR_MAT_DU_DELTA_C,
            PVAR_MAT_DU_C_CU_RATIO,
            PVAR_MAT_DU_PHI,
            PVAR_MAT_SNOWDEN_A,         // snowden.. parameter a
            PVAR_MAT_SNOWDEN_B,         // snowden.. parameter b
            PVAR_MAT_VERT_STRESS_MIN,   // min vertical stress
            PVAR_MAT_RD_CR,
            PVAR_MAT_RD_PHIR,
            PVAR_MAT_RD_D,
            PVAR_MAT_RD_PSI,
            PVAR_MAT_SHANSEP_M,         // shansep parameter m
	        PVAR_MAT_SHANSEP_S,
            PVAR_MAT_SHANSEP_A,
            PVAR_MAT_SHEAR_SF, // shear strength safety factor
            /// <summary>
            /// Counting the members above gives this the value 48.
            /// </summary>
            PVAR__TOTAL_MAT_VARS   // total # of variable properties
        }

	    public enum eSlide2GAInputType
	    {
            /// <summary>
            /// Values are given explicitly, so reordering the members leaves their numbers
            /// unchanged.
            /// </summary>
            SL_GEN_ANISO_ANGLE_RANGE_INPUT_TYPE = 0,
            SL_GEN_ANISO_ANGLE_OR_SURFACE_A_B_INPUT_TYPE = 1,
            SL_GEN_ANISO_3D_INPUT_TYPE = 2
        }

        private enum eSlide2GADefn3D
        {
            /// <summary>
            /// Explicit values 0 and 1.
            /// </summary>
            SL_GEN_ANISO_ANISOTROPY_DEFINITION_DIP_DIP_DIRECTION_3D = 0,
            SL_GEN_ANISO_ANISOTROPY_DEFINITION_SURFACE_3D = 1
        }

        private enum eSlide2GA3DHandling
        {
            /// <summary>
            /// Explicit values 0 and 1.
            /// </summary>
            SL_GEN_ANISO_CONSIDER_3D_ANISOTROPY = 0,
            SL_GEN_ANISO_CONSIDER_APPARENT_DIP = 1
        }

        private enum GeneralizedAnisotropicFunctionConversionResults
        {
            /// <summary>
            /// None is 0, so it is the default value of an uninitialised field of this type.
            /// </summary>
            None = 0,
            Linear = 1,
            ModifiedSnowden = 2,
            General = 3
        }
    }
}
