/*
 * Lists the error codes that a factor of safety computation can report, each an explicit int
 * paired with a message in a System.ComponentModel.DescriptionAttribute that reflection can read
 * back. Failures are negative and grouped by range: -97 to -154 for slip surface shape, filters
 * and search limits, -160 to -166 for block models, -200 and -402 to -415 for the safety factor
 * solution and column checks, -700 to -914 for optimization, memory, geometry and setup, and -1000
 * and -1001 for runs with no usable surface. UNKNOWN is 0, the default of any SL3_ERR left unset.
 */
using System;
using RFCCollections;
namespace Slide3
{
    /// <summary>
    /// Errors encountered during the computation of the factor of safety.
    /// </summary>
    public enum SL3_ERR
    {
        /// <summary>
        /// Every value is written out, so reordering or inserting members never changes an existing
        /// code; a new error needs an unused number, because a repeated one would map two names to
        /// one code and Enum.ToString would return only one of them.
        /// </summary>
        [System.ComponentModel.Description("Factor of safety is out of valid range set by user.")] FS_OUT_OF_RANGE = -97,
        [System.ComponentModel.Description("Slip surface intersects through an infinite strength material.")] SS_THRU_INFINITE = -99,
        /// <summary>
        /// FS_EQN_NOCONVERGE sits in the early surface range, apart from the later solver codes
        /// FS_NONCONVERGE at -405 and FS_LAMBDA_NONCONVERGE at -407; the three have distinct values
        /// and distinct messages.
        /// </summary>
        [System.ComponentModel.Description("Safety factor equation did not converge.")] FS_EQN_NOCONVERGE = -111,
        [System.ComponentModel.Description("Surface with reverse curvature.")] SS_REVERSE_CURVATURE = -114,
        [System.ComponentModel.Description("Surface depth is not within the user-defined min/max values.")] FILTER_DEPTH = -115,
        [System.ComponentModel.Description("Concave failure surface. Only convex slip surfaces are allowed.")] SS_CONCAVITY = -121,
        /// <summary>
        /// FILTER_WEGHT, FILTER_VOLUME and FILTER_DEPTH share the FILTER_ prefix with FILTER_ELEV
        /// at -136 and FILTER_WEDGE_PERSIST at -142, and their messages all refer to user-set
        /// min/max values or limits rather than to a failed computation.
        /// </summary>
        [System.ComponentModel.Description("Weight of slipping mass is not within the user-defined min/max values.")] FILTER_WEGHT = -127,
        [System.ComponentModel.Description("Volume of slipping mass is not within the user-defined min/max values.")] FILTER_VOLUME= -128,
        [System.ComponentModel.Description("Columns fall outside of the search limits.")] LIMITS_COLS = -129,
        /// <summary>
        /// SRCH_GAVE_UP and SRCH_AR_ALL_FAIL send the user to a dialog listing other error codes,
        /// so their messages summarize many failed surfaces rather than describe a single failure.
        /// </summary>
        [System.ComponentModel.Description("Too many failed attempts to create a valid surface. To see most common error types check Interpret>Show Error Codes.")] SRCH_GAVE_UP = -130,
        [System.ComponentModel.Description("One or more columns had base points that were not within the soil model.")] SS_OUTSIDE_MODEL = -131,
        [System.ComponentModel.Description("Error in discretization - No active columns.")] SS_NO_GRIDPTS = -132,
        [System.ComponentModel.Description("Too many columns were found to have holes in the soil layers during sampling of soil weight. Perhaps there are holes in the geometry of the model or improperly constructed geometry.")] SS_HOLE_SOILLAYERS = -133,
        [System.ComponentModel.Description("Error in discretization - Too few active columns.")] SS_FEW_COLS = -134,
        [System.ComponentModel.Description("Error interpolating discrete strength function.")] FN_DISCRETE_INTERPOL = -135,
        [System.ComponentModel.Description("Surface elevation violates the user-define cutoff(s).")] FILTER_ELEV = -136,
        [System.ComponentModel.Description("Symmetric Model is turned on, but the axis of symmetry is not passing through the search limit(s).")] SS_NOT_ON_SYMLINE = -137,
        [System.ComponentModel.Description("Error in column geometry during discretization.")] SS_GENERAL_DISCRETIZE = -138,
        [System.ComponentModel.Description("Non-spherical Auto-Refine Search not supported. Change the Surface Type to Spheres in the Slip Surface Options.")] NONSPHERICAL_AR = -139,
        [System.ComponentModel.Description("None of the grid points in Auto Refine Search produced a valid slip surface. To see a list of error codes check Interpret>Show Error Codes.")] SRCH_AR_ALL_FAIL = -140,
        [System.ComponentModel.Description("Surface elevation below external geometry. You may try external geometry composite surface option.")] SS_BELOW_EXTERNAL = -141,
        [System.ComponentModel.Description("Wedge persistence exceeding the user-defined limit.")] FILTER_WEDGE_PERSIST = -142,
        [System.ComponentModel.Description("Failed to form a valid wedge slip surface.")] SS_WEDGE_INVALID = -143,
        [System.ComponentModel.Description("No search planes defined for multi-planar search.")] SRCH_MP_NOT_DEFINED = -144,
        [System.ComponentModel.Description("Failure mass has invalid boundary columns.")] SS_HANGING_COLS = -145,
        [System.ComponentModel.Description("Error calculating applied force polygons.")] SS_FORCE_POLYGONS = -146,
        [System.ComponentModel.Description("Failure mass contains internal regions without columns.")] SS_INTERNAL_ISLANDS = -147,
        [System.ComponentModel.Description("Internal intersection of slip surface with ground surface detected.")] SS_GROUND_FOUND_INSIDE = -148,
        [System.ComponentModel.Description("Slip surface was clipped vertically by a weak layer in a region of compression. Such a surface cannot be evaluated using Limit Equilibrium. For more information, see Help Documentation on weak layers.")] SS_NONTENSION_VERTCLIP = -149,
        /// <summary>
        /// The LIMITS_ codes from -150 to -154 tell apart where a surface breaks the limits:
        /// gridpoint discretization, the Intersects limit, the surface edge, the model edge and
        /// surface-defined limits.
        /// </summary>
        [System.ComponentModel.Description("Surface intersects outside search limits (gridpoint discretization).")] LIMITS_DISCR_OUTSIDE = -150,
        [System.ComponentModel.Description("Surface does not intersect specified Intersects slope limit.")] LIMITS_INTERSECTS = -151,
        [System.ComponentModel.Description("Surface intersects outside search limits (edge of slip surface).")] LIMITS_EDGE_OUTSIDE = -152,
        [System.ComponentModel.Description("Surface touches edge of model limits.")] LIMITS_NEAR_EXTERNAL = -153,
        [System.ComponentModel.Description("Surface violates surface-defined slope limits.")] LIMITS_SURFACE = -154,

        //Block model error-codes
        [System.ComponentModel.Description("General block model error.")] BLOCKMODEL_GENERAL = -160,
        /// <summary>
        /// Block model codes start at -160 with the general case and skip -165, so casting -165 to
        /// SL3_ERR gives a value that Enum.IsDefined rejects and whose ToString is just the number.
        /// </summary>
        [System.ComponentModel.Description("Slip surface touches an undefined region within a block model.")] BLOCKMODEL_UNDEFINED = -161,
        /// <summary>
        /// TOO_MANY_WKLYR_INTERS sits among the block model codes by value, but its message
        /// concerns weak layers touching a surface and names the limit as more than 10.
        /// </summary>
        [System.ComponentModel.Description("Too many weak layers (>10) touching this slip surface. Consider suppressing or combining some weak layers, or using Surface Options > Always snap to highest.")] TOO_MANY_WKLYR_INTERS = -162,
        [System.ComponentModel.Description("Error verifying the block material at a given location.")] BLOCKMODEL_VALIDATE = -163,
        [System.ComponentModel.Description("The block model version saved to file does not support per-block anisotropy or rock mass parameters. Please recreate the block model.")] BLOCKMODEL_ASSIGNMENT = -164,
        [System.ComponentModel.Description("Per-block information was specified at a given block, but does not exist in the block model.")] BLOCKMODEL_PER_MISSING = -166,

        /// <summary>
        /// FS_BELOW_MIN_ITERVAL at -200 stands alone between the block model range and the solver
        /// range that starts at -402.
        /// </summary>
        [System.ComponentModel.Description("Factor of Safety < min iteration value. Could mean 0 Normal/Shear resistance along part of the slip surface.")] FS_BELOW_MIN_ITERVAL = -200,
        [System.ComponentModel.Description("Unable to compute factor of safety due to symmetric forces/moments canceling out each other along X/Y axes.")] FS_SYMMETRIC = -402,
        [System.ComponentModel.Description("Could not compute initial failure direction")] FS_DIR_INITIAL = -403,
        [System.ComponentModel.Description("Computed lambda values outside specified range in the advanced project settings.")] FS_LAMBDA_OUTOFRANGE = -404,
        [System.ComponentModel.Description("Nonlinear equation solver failed to find a solution.")] FS_NONCONVERGE = -405,
        [System.ComponentModel.Description("Failed to compute factor of safety.")] FS_GENERAL = -406,
        [System.ComponentModel.Description("Iteration of the intercolumn lambda value failed to find a solution.")] FS_LAMBDA_NONCONVERGE = -407,
        [System.ComponentModel.Description("Iteration of the failure direction failed to find a solution.")] FS_DIR_NONCONVERGE = -408,
        [System.ComponentModel.Description("Failed to compute a shear force given a normal force.")] FS_SHEAR_NORMAL = -409,
        /// <summary>
        /// By their messages, FS_NEGATIVE and FS_TENSION_TOO_HIGH describe unusable results of a
        /// solve, unlike the NONCONVERGE codes, whose messages describe a solve that found no
        /// solution.
        /// </summary>
        [System.ComponentModel.Description("Computing a negative factor of safety.")] FS_NEGATIVE = -410,
        [System.ComponentModel.Description("Too much tension")] FS_TENSION_TOO_HIGH = -411,
        [System.ComponentModel.Description("Iteration of Ky did not converge.")] FS_KY_NONCONVERGE = -412,
        [System.ComponentModel.Description("A column base angle exceeds the limit in the advanced project settings.")] SS_BASEANGLE_TOO_HIGH = -413,
        [System.ComponentModel.Description("Error computing the weight of a column.")] SS_COL_WEIGHT = -414,
        [System.ComponentModel.Description("RSPile analysis of reaction force did not converge for this slip surface with the given soil displacement. Consider reducing the displacement to improve convergence.")] SS_RSPILE_NC = -415,
        /// <summary>
        /// SAO_NONCONVERGE at -700 and OUT_OF_MEMORY at -800 are each alone in their hundred, and
        /// the -900 group that follows covers geometry, input files and settings.
        /// </summary>
        [System.ComponentModel.Description("Surface Altering Optimization failed to converge.")] SAO_NONCONVERGE = -700,
        [System.ComponentModel.Description("Not enough memory available to perform the computation.")] OUT_OF_MEMORY = -800,
        [System.ComponentModel.Description("Failed to successfully extract external boundary polyline. This indicates likelihood of invalid computation.")] GEOM_EXTR_POLYLINE = -900,
        [System.ComponentModel.Description("3D geology structure with zero volume detected.")] GEOM_ZERO_VOLUME = -901,
        [System.ComponentModel.Description("Non-manifold 3D geology structure (open polyhedron) detected.")] GEOM_OPEN_POLYHEDRON = -902,
        /// <summary>
        /// No member takes -903 or -911 in this range, so, as with -165, casting either number
        /// yields an unnamed value.
        /// </summary>
        [System.ComponentModel.Description("PSO with Multiple Minimums cannot be performed with more than one Completely Within slope limit present.")] NO_MMO_MULT_COMBINED = -904,
        [System.ComponentModel.Description("Error applying design standards factors: cannot divide a strength or resistance by zero.")] INVALID_DESIGN_FACTOR = -905,
        [System.ComponentModel.Description("Error reading RSPile file. Slide3 only supports RSPile version 3.008 or later.")] OUTDATED_RSPILE_FILE = -906,
        [System.ComponentModel.Description("Error computing RSPile axis directions.")] INVALID_RSPILE_AXES = -907,
        [System.ComponentModel.Description("Error reading precompuated porewater interpolation files.")] FAIL_READING_PWP_FILE = -908,
        [System.ComponentModel.Description("Spline search is only available for the improved spline surfaces formulation. Please change the setting in Project Settings > Advanced and try again.")] OUTDATED_SPLINE_SRCH = -909,
        [System.ComponentModel.Description("Invalid slip surface type specified for the search.")] INVALID_SS_TYPE = -910,
        [System.ComponentModel.Description("Could not resolve a reference to a material strength function. Please ensure all the material properties are properly defined.")] INVALID_MATL_FN_REF = -912,
        [System.ComponentModel.Description("Block model dependent material properties are not supported during multi-stage seismic, rapid drawdown, statistical or sensitivity analyses.")] NO_MULTISTAGE_BLOCKMODEL = -913,
        [System.ComponentModel.Description("General error associated with heuristic weak layer handling.")] WKLAYERS_HEURISTIC_ERR = -914,

        /// <summary>
        /// NO_VALID_SS_GENERAL and NO_UDSS_DEFINED are the most negative codes; both describe a run
        /// with no surface to evaluate, one through failed generation and one through an empty set
        /// of user-defined surfaces.
        /// </summary>
        [System.ComponentModel.Description("No valid slip surfaces generated to compute factor of safety. Check Interpret>Show Error Codes dialog for further details.")] NO_VALID_SS_GENERAL = -1000,
        [System.ComponentModel.Description("User-Defined Surfaces was selected in Slip Surface Options, but no user-defined surfaces are present in the model.")] NO_UDSS_DEFINED = -1001,

        //Success (User) Cancelation
        [System.ComponentModel.Description("Unknown error.")] UNKNOWN = 0,
        /// <summary>
        /// USER_ABORT is the only positive member, so a sign test can separate a cancelled run from
        /// the negative failure codes, and neither case matches UNKNOWN at 0.
        /// </summary>
        [System.ComponentModel.Description("User aborted computation.")] USER_ABORT = 1000
    }
}
