/*
 * Plain data holders for a project's settings and model contents, laid out as public fields with
 * no behaviour. ProjectData builds one instance of each settings and contents class in its
 * constructor and exposes them through get-only properties. The other classes are flat bags of
 * values, lists and dictionaries that callers fill and read directly.
 */
using System.Collections.Generic;
using LORRAVIA;
using System;
using static LORRAVIA.Units;

namespace RS3.RS2Interface
{
	public class ProjectData
	{
		/// <summary>
		/// Every section is created here, so a new ProjectData never has a null section; only the
		/// fields inside each section start unset.
		/// </summary>
		public ProjectData()
		{
			general_settings = new GeneralSettings();
			field_stress = new FieldStressSettings();
			stress_analysis_settings = new StressAnalysisSettings();
			groundwater_settings = new GroundwaterSettings();
			dynamic_settings = new DynamicSettings();
			strength_reduction_settings = new StrengthReductionSettings();

			property_data = new RS3PropertyData();
			geometry = new Geometry();
			distribution_loads = new DistributionLoads();
			line_loads = new LineLoads();
			bolts = new Bolts();
			wicks = new Wicks();
			anisotropic_surfaces = new AnisotropicSurfaces();
			joints = new Joints();
			unsupported_data = new UnsupportedData();
		}

		/// <summary>
		/// Get-only, so a section object can't be swapped after construction, but its public fields
		/// stay freely writable through the reference.
		/// </summary>
		public GeneralSettings general_settings { get; }
		public FieldStressSettings field_stress { get; }
		public StressAnalysisSettings stress_analysis_settings { get; }
		public GroundwaterSettings groundwater_settings { get; }
		public DynamicSettings dynamic_settings { get; }
		public StrengthReductionSettings strength_reduction_settings { get; }

		public RS3PropertyData property_data { get; }
		public Geometry geometry { get; }
		public DistributionLoads distribution_loads { get; }
		public LineLoads line_loads { get; }
		public Bolts bolts { get; }
		public Wicks wicks { get; }
		public AnisotropicSurfaces anisotropic_surfaces { get; }
		public Joints joints { get; }
		public UnsupportedData unsupported_data { get; }
	}

	/// <summary>
	/// None of the lists here is created by the class, so each stays null until a caller assigns
	/// it.
	/// </summary>
	public class GeneralSettings
	{
		public double version;
		public String title;
		public String job_title;
		public int analysis_type;
		public int analysis_consolidation_option;
		public Boolean analysis_apply_viscous_properties;
		public int solver_type;
		public UnitSystem units;
		public TimeUnits time_units;
		public PermeabilityUnitsImperial imperial_permeabilty_units;
		public PermeabilityUnitsMetric metric_permeability_units;
		public Boolean use_soil_profile;

		/// <summary>
		/// The per-stage values sit in four separate lists; nothing in this class keeps their
		/// lengths in step with each other or with stages_num.
		/// </summary>
		public int stages_num;
		public List<String> stage_names;
		public List<double> stage_times;
		public List<int> stage_pwp_methods;
		public List<bool> stage_dynamics;

		public int probabilistic_analysis_option;
		public int probabilistic_analysis_samples;
	}

	/// <summary>
	/// Used both for the project-wide field stress and, through
	/// RS3PropertyData.material_name2fieldstress, as a separate copy per material name.
	/// </summary>
	public class FieldStressSettings
	{
		public Boolean used_by_material;
		public Boolean is_field_stress_constant;
		public Boolean use_actual_ground_surface;
		public Boolean use_effective_stress_ratio;
		public Boolean use_variable_stress_ratio;
		public double ground_surface_elevation;
		public double unit_weight_overburden;
		public double stress_ratio_in_plane;
		public double stress_ratio_in_plane_abc_a;
		public double stress_ratio_in_plane_abc_b;
		public double stress_ratio_in_plane_abc_c;
		public double stress_ratio_out_plane;
		public double stress_ratio_out_plane_abc_a;
		public double stress_ratio_out_plane_abc_b;
		public double stress_ratio_out_plane_abc_c;
		public double locked_in_h_stress_in_plane;
		public double locked_in_h_stress_out_plane;
		public double sigma1;
		public double sigma3;
		public double sigmaz;
		public double angle;
	}

	/// <summary>
	/// The property lists and lookup dictionaries all start null; the used_* dictionaries are keyed
	/// by name, material_id2name maps a numeric id to a name, and material_issues holds a list of
	/// string pairs per name.
	/// </summary>
	public class RS3PropertyData
	{
		public List<PropertyData> material_data;
		public Dictionary<String, Boolean> used_material_data;
		public Dictionary<Int32, String> material_id2name;
		public Dictionary<String, FieldStressSettings> material_name2fieldstress;
		public Dictionary<String, List<(String str1, String str2)>> material_issues;

		public List<PropertyData> bolt_data;
		public Dictionary<String, Boolean> used_bolt_data;

		public List<PropertyData> joint_data;
		public Dictionary<String, Boolean> used_joint_data;

		public List<PropertyData> liner_data;
		public Dictionary<String, Boolean> used_liner_data;
	}

	/// <summary>
	/// Solver and load-stepping options held as raw numbers and flags; this class does not check
	/// any ranges or combinations.
	/// </summary>
	public class StressAnalysisSettings
	{
		public double tolerance; 
		public int max_iterations; 
		public int num_load_steps_option;
		public int num_load_steps_fixed; 
		public int load_steps_min_iterations_num; 
		public double load_steps_intial_load_increment; 
		public double load_steps_min_load_increment; 
		public double load_steps_max_load_increment; 
		public int load_steps_iterations_to_track_num; 
		public double load_steps_scale_up_force;
		public double load_steps_scale_down_forces; 
		public int convergence_type; 
		public Boolean use_accelerate_intial_stiffness;
		public double accelerate_initial_stiffness_min_alpha; 
		public double accelerate_initial_stiffness_max_alpha; 
		public Boolean tensile_failure_reduces_shear_strength_to_residual;
		public Boolean use_joint_tension_reduces_joint_stiffness_factor;
		public double joint_tension_reduces_joint_stiffness_factor;
		public Boolean tensile_failure_reduces_hoek_brown_tensile_strength_to_zero;
		public Boolean use_effective_stress_analysis;
		public Boolean stop_calculation_when_non_convergence_detected;
	}
}
