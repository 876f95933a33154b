/*
 * Plain data holders with public fields and no behavior, grouping analysis settings, 2D geometry,
 * loads, bolts, wicks, surfaces, joints and a set of presence flags. Integer fields such as
 * method, grid_interpolation, orientation or bc_type hold codes whose meanings are not defined in
 * these classes, and no class checks that its arrays have matching lengths.
 */
using RS3.RS2Interface;

namespace RS3.RS2Interface
{
    /// <summary>
    /// Steady-state and transient analysis each get the same four fields: iteration cap, tolerance,
    /// time-step count and whether the tolerance scales to time.
    /// </summary>
    public class GroundwaterSettings
    {
        public int method;
        public bool define_pwp_method_by_stage;
        public double pore_fluid_unit_weight;
        public bool use_maximum_negative_pwp;
        public double maximum_negative_pwp;
        public int grid_interpolation;
        public bool add_fluid_potential;
        public int steady_state_num_max_iterations;
        public double steady_state_tolerance;
        public int steady_state_num_time_steps;
        public bool steady_state_scale_tolerance_to_time;
        public int transient_num_max_iterations;
        public double transient_tolerance;
        public int transient_num_time_steps;
        public bool transient_scale_tolerance_to_time;
    }

    /// <summary>
    /// Damping appears both as coefficients, alpha_m and beta_k, and as two frequency-and-ratio
    /// pairs; nothing in this class chooses between them.
    /// </summary>
    public class DynamicSettings
    {
        public bool use;
        public bool damping_alpha_m_enabled;
        public double damping_alpha_m;
        public double damping_beta_k;
        public double damping_frequency1_hz;
        public double damping_frequency2_hz;
        public double damping_ratio1;
        public double damping_ratio2;
        public int time_history_option;
        public int time_step;
        public int num_time_steps;
        public bool prevent_base_rotation;
    }

    /// <summary>
    /// is_auto_step_size sits beside both an automatic tolerance and a custom step size with a
    /// final SRF; the class doesn't enforce which of them is filled.
    /// </summary>
    public class StrengthReductionSettings
    {
        public bool determine_strength_reduction_factor;
        public double initial_srf_estimate;
        public bool is_auto_step_size;
        public double step_size_automatic_tolerance;
        public double step_size_custom_step_size;
        public double step_size_custom_final_srf;
        public bool accelerate_ssr_analysis;
        public bool reduce_iteration_num_after_failure;
        public bool apply_ssr_to_mohr_coulomb_tensile_strength;
        public bool use_user_defined_convergence_parameters;
        public double user_defined_tolerance;
        public int user_defined_max_num_iterations;
        public int convergence_type_option;
    }

    /// <summary>
    /// Five separate arrays with no shared length check.
    /// </summary>
    public class GroundwaterBoundaryConditions
    {
        public int[] bc_type;
        public bool[] seepage_face_condition;
        public double[] total_head_value;
        public int[] selection_mode;
        public bool[] no_stage_propagation;
    }

    /// <summary>
    /// Points are (x, y) double tuples and triangles are int triples; the by_region fields are
    /// jagged, one inner array per outer slot, kept beside a flat triangles array.
    /// </summary>
    public class Geometry
    {
        public (double x, double y)[] vertices;
        public (int v1, int v2, int v3)[][] triangles_by_region;
        public int[][] materials_by_region;
        public (int v1, int v2, int v3)[] triangles;
        public (double x, double y)[][] boundary_by_region;
    }

    /// <summary>
    /// Each condition is a tuple of an orientation code, two magnitudes and an angle in degrees;
    /// stage factors are kept separately for each of the two magnitudes.
    /// </summary>
    public class DistributionLoads
    {
        public (double x, double y)[][] points;
        public (int orientation, double mag1, double mag2, double angle_in_degrees)[] conditions;
        public bool[] flip;
        public double[][] stage_factors_mag1;
        public double[][] stage_factors_mag2;
        public bool[] use_stage_factors;
        public bool[] is_triangular;
        public string[] type;
        public double[][] segment_angles;
        public double[] total_head;
    }

    /// <summary>
    /// A single points array with per-item arrays of orientation codes, magnitudes, angles and
    /// stage factors, plus an is_staged flag array.
    /// </summary>
    public class LineLoads
    {
        public (double x, double y)[] points;
        public int[] orientations;
        public double[] magnitudes;
        public double[] angles;
        public bool[] is_staged;
        public double[][] stage_factors;
    }

    /// <summary>
    /// duration is a pair of start and end stage ids, and anchors are given as separate start and
    /// end point arrays.
    /// </summary>
    public class Bolts
    {
        public double[] out_of_plane_spacing;
        public (double x, double y)[] anchor_starts;
        public (double x, double y)[] anchor_ends;
        public int[] mat_ids;
        public string[] mat_id_to_name;
        public (int stage_id_start, int stage_id_end)[] duration;
        public int[] type;
    }

    /// <summary>
    /// Like Bolts, each wick has start and end points and a stage-id duration pair.
    /// </summary>
    public class Wicks
    {
        public (double x, double y)[] start;
        public (double x, double y)[] end;
        public double[] diameter;
        public double[] pressure;
        public bool[] use_permeability;
        public double[] permeability;
        public (int stage_id_start, int stage_id_end)[] duration;
    }

    public class AnisotropicSurfaces
    {
        public (double x, double y)[][] points;

    }

    public class Joints
    {
        public (double x, double y)[][] points;
    }

    /// <summary>
    /// Only presence flags are kept; none of the data they refer to is stored in these classes.
    /// </summary>
    public class UnsupportedData
    {
        public bool exist_piezometric_lines;
        public bool exist_load_splits;
        public bool exist_ssr_search_areas;
        public bool exist_joint_networks;
        public bool exist_groundwater_boundary_conditions;
        public bool exist_discharge_sections;
        public bool exist_ground_level_markers;
        public bool exist_pond_water_loads;
        public bool exist_induced_stressed_loads;
        public bool exist_restrains;
        public bool exist_wick_drains;
        public bool exist_mesh;
        public bool exist_v9_loads;
        public bool exist_boreholes;
        public bool exist_composite;
    }
}
