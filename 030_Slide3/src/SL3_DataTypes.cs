/*
 * Declares option sets for limit equilibrium methods, search patterns, user-defined surfaces,
 * surface metrics, and pile and soil nail settings as plain enumerations. Most members carry a
 * DescriptionWithFileLabel attribute holding two strings, a display text and a label; eFailureType
 * members and the final SMF_NUM_FILTERS carry none. No member sets an explicit value, so each
 * value follows declaration order from zero, and inserting or reordering a member shifts the value
 * of every member after it.
 */
using LORRAVIA;

namespace Slide3
{
    #region Enumerations
    /// <summary>
    /// Limit equilibrium method used to find FOS
    /// </summary>
    public enum SlideAnalysisTypes
    {
        /// <summary>
        /// None is declared first and so has value 0, the default of any SlideAnalysisTypes field
        /// or variable left unset; the methods follow from 1 up to Sarma at 10.
        /// </summary>
        [DescriptionWithFileLabel("None", "None")]
        None,
        [DescriptionWithFileLabel("Ordinary / Fellenius", "Ordinary_Fellenius")]
        Ordinary_Fellenius,
        [DescriptionWithFileLabel("Bishop Simplified", "Bishop_Simplified")]
        Bishop_Simplified,
        [DescriptionWithFileLabel("Janbu Simplified", "Janbu_Simplified")]
        Janbu_Simplified,
        [DescriptionWithFileLabel("Janbu Corrected", "Janbu_Corrected")]
        Janbu_Corrected,
        [DescriptionWithFileLabel("Spencer", "Spencer")]
        Spencer,
        [DescriptionWithFileLabel("Corp of Eng#1", "Corp_of_Eng1")]
        Corp_of_Eng1,
        [DescriptionWithFileLabel("Corp of Eng#2", "Corp_of_Eng2")]
        Corp_of_Eng2,
        [DescriptionWithFileLabel("Lowe-Karafiath", "Lowe_Karafiath")]
        Lowe_Karafiath,
        [DescriptionWithFileLabel("Gle/Morgenstern-Price", "Gle_Morgenstern_Price")]
        Gle_Morgenstern_Price,
        [DescriptionWithFileLabel("Sarma", "Sarma")]
        Sarma
    };

    /// <summary>
    /// Anisotropy mapping function options
    /// </summary>
    public enum eAnisotropyMappingFunction
    {
        [DescriptionWithFileLabel("A and B", "AB")]
        MAPPING_A_B,
        [DescriptionWithFileLabel("Linear", "Linear")]
        MAPPING_LINEAR,
        [DescriptionWithFileLabel("Cosine", "Cosine")]
        MAPPING_COSINE,
    };

    /// <summary>
    /// Method for defining one or two points to define searching pattern
    /// </summary>
    public enum eDefinePattern
    {
        /// <summary>
        /// This is the only enum here whose labels contain spaces, each label being identical to
        /// its display text.
        /// </summary>
        [DescriptionWithFileLabel("Two Points", "Two Points")]
        TWO_POINTS,
        /// <summary>
        /// The member name ONE_POINT_WIDTH differs from its text, which reads One Point in both
        /// strings.
        /// </summary>
        [DescriptionWithFileLabel("One Point", "One Point")]
        ONE_POINT_WIDTH,
        [DescriptionWithFileLabel("Imported Table", "Imported Table")]
        IMPORT_TABLE
    };

    /// <summary>
    /// Possible helical pile failure modes in RSPile
    /// </summary>
    public enum eFailureType
    {
        /// <summary>
        /// These failure modes carry no display text or label, and their values run from TENSILE at
        /// 0 to COMPRESSION at 4.
        /// </summary>
        TENSILE,
        PULLOUT,
        STRIPPING,
        SHEAR,
        COMPRESSION
    };

    /// <summary>
    /// Setup for user defined ellipsoidal surfaces.
    /// </summary>
    public enum eUserDefinedEllipsoidType
    {
        [DescriptionWithFileLabel("Center & Axis Lengths", "CenterAxisLengths")]
        CENTER_AXIS_LENGTHS,
        /// <summary>
        /// FOUR_POINTS and its label FourPoints also appear in eUserDefinedSphereType, so the label
        /// alone does not show which of the two enums a value belongs to.
        /// </summary>
        [DescriptionWithFileLabel("Four Points", "FourPoints")]
        FOUR_POINTS
    };

    /// <summary>
    /// Metric name for surface capture during search
    /// </summary>
    public enum eSurfaceMetricType
    {
        [DescriptionWithFileLabel("FOS", "fos")]
        SMF_FOS,
        [DescriptionWithFileLabel("Slip Direction", "SlipDirection")]
        SMF_DIRECTION_DEG,
        [DescriptionWithFileLabel("Slip Volume", "TotalVolume")]
        SMF_TOTAL_VOLUME,
        [DescriptionWithFileLabel("Slip Weight", "TotalWeight")]
        SMF_TOTAL_WEIGHT,
        [DescriptionWithFileLabel("Max. Elevation", "MaxElevation")]
        SMF_MAX_ELEV,
        [DescriptionWithFileLabel("Min. Elevation", "MinElevation")]
        SMF_MIN_ELEV,
        [DescriptionWithFileLabel("Slip Area", "SlipArea")]
        SMF_AREA,
        [DescriptionWithFileLabel("Iteration #", "IterationNum")]
        SMF_ITERATION,
        [DescriptionWithFileLabel("Centroid X", "CentroidX")]
        SMF_CENTROID_X,
        [DescriptionWithFileLabel("Centroid Y", "CentroidY")]
        SMF_CENTROID_Y,
        [DescriptionWithFileLabel("Centroid Z", "CentroidZ")]
        SMF_CENTROID_Z,
        [DescriptionWithFileLabel("Max. Depth", "MaxDepth")]
        SMF_MAX_DEPTH,
        [DescriptionWithFileLabel("Search Region", "SrchRegion")]
        SMF_SRCH_REGION,
        /// <summary>
        /// SMF_NUM_FILTERS has no attribute and, as the last member, takes value 13, equal to the
        /// count of metrics above it; adding a metric before it raises that value by one.
        /// </summary>
        SMF_NUM_FILTERS
    };

    /// <summary>
    /// Setup for user defined spherical surfaces.
    /// </summary>
    public enum eUserDefinedSphereType
    {
        [DescriptionWithFileLabel("Center & Radius", "CenterRadius")]
        CENTER_RADIUS,
        [DescriptionWithFileLabel("Four Points", "FourPoints")]
        FOUR_POINTS
    };

    /// <summary>
    /// Shaft cross section shape options
    /// </summary>
    public enum eHelicalShaftType
    {
        [DescriptionWithFileLabel("Round", "Round")]
        SHAFT_TYPE_ROUND,
        [DescriptionWithFileLabel("Square", "Square")]
        SHAFT_TYPE_SQUARE
    };

    /// <summary>
    /// Analysis options for RSPile with Slide3
    /// </summary>
    public enum eRSPileAnalysisMode
    {
        [DescriptionWithFileLabel("axial", "axial")]
        RSPILE_ANALYSIS_AXIAL,
        [DescriptionWithFileLabel("lateral", "lateral")]
        RSPILE_ANALYSIS_LATERAL,
        /// <summary>
        /// These labels are lower case, and the combined mode joins both words with a slash, unlike
        /// most labels in these enums.
        /// </summary>
        [DescriptionWithFileLabel("axial/lateral", "axial/lateral")]
        RSPILE_ANALYSIS_AXIAL_LATERAL
    };

    /// <summary>
    /// Definition of resistance summation for launched soil nails
    /// </summary>
    public enum eLaunchedSoilNailResistanceType
    {
        [DescriptionWithFileLabel("Shear", "Shear")]
        SHEAR,
        [DescriptionWithFileLabel("Tensile", "Tensile")]
        TENSILE,
        /// <summary>
        /// Member order differs from eFailureType, where TENSILE is 0 and SHEAR is 3; here SHEAR is
        /// 0 and TENSILE is 1, so a value of one enum cannot be cast to the other by number.
        /// </summary>
        [DescriptionWithFileLabel("Tensile and Shear", "TensileShear")]
        TENSILE_SHEAR
    };

    #endregion
}
