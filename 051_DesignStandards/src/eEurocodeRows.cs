/*
 * Lists, in order, the rows of a Eurocode partial-factor table: six header members and fifteen
 * factor members, each attributed with a title and a label. Unlike the other row enums shown, it
 * has a weight density row. It files the reinforcement strengths under an Anchorage (R) header,
 * whose label AnchorageHeader no other enum uses.
 */
using LORRAVIA;

namespace DesignStandards
{
	enum eEurocodeRows
	{
		[DescriptionWithFileLabel("Permanent Actions (A)", "PermHeader")]
		PERMANENT_ACTIONS_HEADER,
		[DescriptionWithFileLabel("Unfavourable", "unfav_perm")]
		PERM_UNFAV,
		[DescriptionWithFileLabel("Favourable", "fav_perm")]
		PERM_FAV,
		[DescriptionWithFileLabel("Variable Actions (A)", "VarHeader")]
		VARIABLE_ACTIONS_HEADER,
		[DescriptionWithFileLabel("Unfavourable", "unfav_var")]
		VAR_UNFAV,
		[DescriptionWithFileLabel("Favourable", "fav_var")]
		VAR_FAV,
		[DescriptionWithFileLabel("Material Parameters (M)", "MatParamHeader")]
		MATERIAL_PARAMETERS_HEADER,
		[DescriptionWithFileLabel("Effective cohesion", "mat_prop_effective_cohesion")]
		EFF_COH,
		/// <summary>
		/// Shares the label mat_prop_shear_resistance with the effective friction rows of the
		/// AASHTO, Australian and BS enums.
		/// </summary>
		[DescriptionWithFileLabel("Coefficient of shearing resistance", "mat_prop_shear_resistance")]
		CO_SHEAR_RESISTANCE,
		[DescriptionWithFileLabel("Undrained strength", "mat_prop_undrained_strength")]
		UNDRAINED_STRENGTH,
		[DescriptionWithFileLabel("Weight density", "mat_prop_weight_density")]
		WEIGHT_DENSITY,
		[DescriptionWithFileLabel("Shear strength (other models)", "mat_prop_other")]
		MAT_SHEAR_STRENGTH,
		[DescriptionWithFileLabel("Resistance (R)", "ResistanceHeader")]
		RESISTANCE_HEADER,
		[DescriptionWithFileLabel("Earth resistance", "resistance_earth")]
		EARTH_RESISTANCE,
		[DescriptionWithFileLabel("Anchorage (R)", "AnchorageHeader")]
		ANCHORAGE_HEADER,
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
		/// TOTAL_EUROCODE_ROWS takes ordinal 21, the count of rows above it.
		/// </summary>
		[DescriptionWithFileLabel("Seismic coefficient", "seismic_coefficient")]
		SEISMIC_COEFFICIENT, TOTAL_EUROCODE_ROWS
	}
}
