/*
 * Lists, in order, the rows of a BS partial-factor table: seven header members and sixteen factor
 * members, each with a DescriptionWithFileLabel attribute holding a title and a label. Several
 * labels are the same strings that the AASHTO, Australian and Eurocode row enums use for
 * comparable factors, such as MatParamHeader, unfav_perm and mat_prop_effective_cohesion. Here
 * unfav_perm belongs to External Dead Loads, and unfav_var to External Live Loads.
 */
using LORRAVIA;


namespace DesignStandards
{
	enum eBSRows
	{
		[DescriptionWithFileLabel("Soil Unit Mass", "SoilHeader")]
		SOIL_UNIT_MASS_HEADER,
		[DescriptionWithFileLabel("Unfavourable", "unfav_soil_unit_mass")]
		SOIL_UNFAV,
		[DescriptionWithFileLabel("Favourable", "fav_soil_unit_mass")]
		SOIL_FAV,
		[DescriptionWithFileLabel("External Dead Loads", "ExternalDeadHeader")]
		EXTERNAL_DEAD_HEADER,
		[DescriptionWithFileLabel("Unfavourable", "unfav_perm")]
		EXTERNAL_DEAD_UNFAV,
		[DescriptionWithFileLabel("Favourable", "fav_perm")]
		EXTERNAL_DEAD_FAV,
		[DescriptionWithFileLabel("External Live Loads", "ExternalLiveHeader")]
		EXTERNAL_LIVE_HEADER,
		[DescriptionWithFileLabel("Unfavourable", "unfav_var")]
		EXTERNAL_LIVE_UNFAV,
		[DescriptionWithFileLabel("Favourable", "fav_var")]
		EXTERNAL_LIVE_FAV,
		[DescriptionWithFileLabel("Material Parameters", "MatParamHeader")]
		MATERIAL_PARAMETERS_HEADER,
		[DescriptionWithFileLabel("Effective cohesion c'", "mat_prop_effective_cohesion")]
		EFF_COH,
		[DescriptionWithFileLabel("Effective friction tan(phi)'", "mat_prop_shear_resistance")]
		EFFECTIVE_FRICTION,
		[DescriptionWithFileLabel("Undrained strength cu", "mat_prop_undrained_strength")]
		UNDRAINED_STRENGTH,
		[DescriptionWithFileLabel("Shear strength (other models)", "mat_prop_other")]
		MAT_SHEAR_STRENGTH,
		[DescriptionWithFileLabel("Resistance", "ResistanceHeader")]
		RESISTANCE_HEADER,
		/// <summary>
		/// This row reuses the label resistance_earth, which eEurocodeRows gives to
		/// EARTH_RESISTANCE, although the titles differ.
		/// </summary>
		[DescriptionWithFileLabel("Moment Correction (1995 only)", "resistance_earth")]
		MOMENT_CORR,
		[DescriptionWithFileLabel("Reinforcement", "ReinforcementHeader")]
		REINFORCEMENT_HEADER,
		[DescriptionWithFileLabel("Tensile and plate strength", "strength_tensile")]
		TENSILE_PLATE_STRENGTH,
		[DescriptionWithFileLabel("Shear strength", "strength_shear")]
		SHEAR_STRENGTH,
		[DescriptionWithFileLabel("Compressive strength", "strength_compressive")]
		COMPRESSIVE_STRENGTH,
		[DescriptionWithFileLabel("Bond strength", "strength_bond")]
		BOND_STRENGTH,
		[DescriptionWithFileLabel("Seismic", "SeismicHeader")]
		SEISMIC_HEADER,
		/// <summary>
		/// TOTAL_BS_ROWS follows the last row and takes ordinal 23, the number of members before
		/// it, headers included.
		/// </summary>
		[DescriptionWithFileLabel("Seismic coefficient", "seismic_coefficient")]
		SEISMIC_COEFFICIENT, TOTAL_BS_ROWS
	}
}
