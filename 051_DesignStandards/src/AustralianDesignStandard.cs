/*
 * Defines the AS4678 set of partial factors: six factors of its own, including sliding resistance
 * and effective friction, plus the cohesion, undrained, reinforcement and seismic factors held by
 * the DesignStandard base. The eASRows enum fixes the titles and order of an 18-row table.
 * GetPartialFactors builds that table, and SetPartialFactors reads it back by position, so the
 * enum, both methods and the row order must change together. fromXML and toXML persist the own
 * factors after the base data. CreateNewUserDefined gives an editable user-defined copy.
 */
using LORRAVIA;
using System.Collections.Generic;

namespace DesignStandards
{
	/// <summary>
	/// Ordinals equal row indices in GetPartialFactors: EFF_COH is 7, SLIDING_RESISTANCE is 15,
	/// SEISMIC_COEFFICIENT is 17. There is no row for shear strength of other models, so the
	/// reinforcement header sits at 10, one earlier than in eAASHTORows.
	/// </summary>
	enum eASRows
	{
		[DescriptionWithFileLabel("Permanent Actions", "PermanentActionsHeader")]
		PERMANENT_ACTIONS_HEADER,
		[DescriptionWithFileLabel("Unfavourable", "unfav_perm")]
		PERMANENT_ACTIONS_UNFAV,
		[DescriptionWithFileLabel("Favourable", "fav_perm")]
		PERMANENT_ACTIONS_FAV,
		[DescriptionWithFileLabel("Imposed Actions", "ImposedActionsHeader")]
		IMPOSED_ACTIONS_HEADER,
		[DescriptionWithFileLabel("Unfavourable", "unfav_imposed")]
		IMPOSED_ACTIONS_UNFAV,
		[DescriptionWithFileLabel("Favourable", "fav_imposed")]
		IMPOSED_ACTIONS_FAV,
		[DescriptionWithFileLabel("Material Parameters", "MatParamHeader")]
		MATERIAL_PARAMETERS_HEADER,
		[DescriptionWithFileLabel("Effective cohesion", "mat_prop_effective_cohesion")]
		EFF_COH,
		[DescriptionWithFileLabel("Effective friction", "mat_prop_shear_resistance")]
		EFFECTIVE_FRICTION,
		[DescriptionWithFileLabel("Effective undrained cohesion", "mat_prop_undrained_cohesion")]
		UNDRAINED_STRENGTH,
		[DescriptionWithFileLabel("Reinforcement", "ReinforcementHeader")]
		REINFORCEMENT_HEADER,
		[DescriptionWithFileLabel("Tensile strength", "strength_tensile")]
		TENSILE_STRENGTH,
		[DescriptionWithFileLabel("Shear strength", "strength_shear")]
		SHEAR_STRENGTH,
		[DescriptionWithFileLabel("Compressive strength", "strength_compressive")]
		COMPRESSIVE_STRENGTH,
		[DescriptionWithFileLabel("Bond strength", "strength_bond")]
		BOND_STRENGTH,
		[DescriptionWithFileLabel("Sliding resistance", "sliding_resistance")]
		SLIDING_RESISTANCE,
		[DescriptionWithFileLabel("Seismic", "SeismicHeader")]
		SEISMIC_HEADER,
		/// <summary>
		/// TOTAL_AS_ROWS shares a line with the last row; its ordinal, 18, equals the table length.
		/// </summary>
		[DescriptionWithFileLabel("Seismic coefficient", "seismic_coefficient")]
		SEISMIC_COEFFICIENT, TOTAL_AS_ROWS
	}

	public class AustralianDesignStandard : DesignStandard
	{
		/// <summary>
		/// The two Variable properties hold the factors shown under the Imposed Actions header, at
		/// rows 4 and 5.
		/// </summary>
		public double PermanentUnfavourable { get; set; } = 1.0;
		public double PermanentFavourable { get; set; } = 1.0;
		public double VariableUnfavourable { get; set; } = 1.0;
		public double VariableFavourable { get; set; } = 1.0;
		/// <summary>
		/// SlidingResistance has a table row (15) and the last export slot (17); AASHTO has
		/// neither.
		/// </summary>
		public double SlidingResistance { get; set; } = 1.0;
		public double EffectiveFriction { get; set; } = 1.0;
		
		/// <summary>
		/// True only for the user-defined AS4678 type, never for the built-in type that the
		/// parameterless constructor sets.
		/// </summary>
		public override bool editable 
		{   
			get { return DesignType == DesignStandardType.SLIDE_DESIGN_STANDARD_USER_DEFINED_AS4678; }
		}

		public AustralianDesignStandard()
			: base()
		{
			DesignType = DesignStandardType.SLIDE_DESIGN_STANDARD_AS4678_2002_STRENGTH_A;
		}

		/// <summary>
		/// The positional order is its own: eff_coh and sliding_resistance come before undrained
		/// and effective_friction, then the reinforcement and seismic factors. The base receives
		/// 1.0 in the two positions after undrained, where the AASHTO constructor passes mat_other
		/// and 1.0.
		/// </summary>
		public AustralianDesignStandard(DesignStandardType type, string name, double perm_unfav, 
			double perm_fav, double var_unfav, double var_fav, double eff_coh, double sliding_resistance, 
			double undrained, double effective_friction, double tensile_plate, 
			double anchor_shear, double compressive, double bond, double seismic, 
			string guid = "")
			: base(name, eff_coh, undrained, 1.0, 1.0, tensile_plate, 
				anchor_shear, compressive, bond, seismic, guid)
		{
			DesignType = type;
			PermanentUnfavourable = perm_unfav;
			PermanentFavourable = perm_fav;
			VariableUnfavourable = var_unfav;
			VariableFavourable = var_fav;
			SlidingResistance = sliding_resistance;
			EffectiveFriction = effective_friction;
		}

		/// <summary>
		/// After base(other) runs, the own factors, plus EffectiveCohesion, are copied here.
		/// </summary>
		public AustralianDesignStandard(AustralianDesignStandard other)
			: base(other)
		{
			PermanentUnfavourable = other.PermanentUnfavourable;
			PermanentFavourable = other.PermanentFavourable;
			VariableUnfavourable = other.VariableUnfavourable;
			VariableFavourable = other.VariableFavourable;
			SlidingResistance = other.SlidingResistance;
			EffectiveCohesion = other.EffectiveCohesion;
			EffectiveFriction = other.EffectiveFriction;
		}

		/// <summary>
		/// Reads the base data first, then the own factors plus EffectiveCohesion. The seven key
		/// strings must match those toXML writes, or values will not survive a save and load.
		/// </summary>
		public override void fromXML(XObjectElement xDesignStandardData, XDocumentWithMetadata xDoc)
		{
			base.fromXML(xDesignStandardData, xDoc);

			PermanentUnfavourable = xDesignStandardData.Item("PermanentUnfavourable", PermanentUnfavourable);
			PermanentFavourable = xDesignStandardData.Item("PermanentFavourable", PermanentFavourable);
			VariableUnfavourable = xDesignStandardData.Item("VariableUnfavourable", VariableUnfavourable);
			VariableFavourable = xDesignStandardData.Item("VariableFavourable", VariableFavourable);
			SlidingResistance = xDesignStandardData.Item("SlidingResistance", SlidingResistance);
			EffectiveCohesion = xDesignStandardData.Item("EffectiveCohesion", EffectiveCohesion);
			EffectiveFriction = xDesignStandardData.Item("EffectiveFriction", EffectiveFriction);
		}

		/// <summary>
		/// Writes the base data and then the same seven keys that fromXML reads, and returns the
		/// element it was given.
		/// </summary>
		public override XObjectElement toXML(XObjectElement xDesignStandardData, XDocumentWithMetadata xDoc)
		{
			base.toXML(xDesignStandardData, xDoc);

			xDesignStandardData.Item("PermanentUnfavourable", PermanentUnfavourable);
			xDesignStandardData.Item("PermanentFavourable", PermanentFavourable);
			xDesignStandardData.Item("VariableUnfavourable", VariableUnfavourable);
			xDesignStandardData.Item("VariableFavourable", VariableFavourable);
			xDesignStandardData.Item("SlidingResistance", SlidingResistance);
			xDesignStandardData.Item("EffectiveCohesion", EffectiveCohesion);
			xDesignStandardData.Item("EffectiveFriction", EffectiveFriction);

			return xDesignStandardData;
		}

		/// <summary>
		/// Seeds a user-defined AS4678 standard from every current factor. The arguments follow the
		/// constructor's order: for example, SlidingResistance sits between EffectiveCohesion and
		/// UndrainedStrength. Swapping two doubles would compile but store values in the wrong
		/// factors.
		/// </summary>
		public override DesignStandard CreateNewUserDefined()
		{
			return new AustralianDesignStandard(DesignStandardType.SLIDE_DESIGN_STANDARD_USER_DEFINED_AS4678,
				"User Defined Australian", PermanentUnfavourable, PermanentFavourable, VariableUnfavourable, VariableFavourable,
				EffectiveCohesion, SlidingResistance, UndrainedStrength, EffectiveFriction, TensilePlateStrength,
				AnchorageShearStrength, CompressiveStrength, BondStrength, SeismicCoefficient, "");
		}
		/// <summary>
		/// Creates a new 18-row list on each call, with headers at 0, 3, 6, 10 and 16 carrying
		/// value 0. Unlike AASHTO, every value row uses a themed icon lookup, and the reinforcement
		/// and sliding rows share one icon key.
		/// </summary>
		public override List<PartialFactor> GetPartialFactors()
		{
			return new List<PartialFactor>
			{
				new PartialFactor(EnumViewConverter.GetEnumDescription(eASRows.PERMANENT_ACTIONS_HEADER)),
				new PartialFactor(EnumViewConverter.GetEnumDescription(eASRows.PERMANENT_ACTIONS_UNFAV), PermanentUnfavourable, LORRAVIA.UserInterface.ThemeControl.CurrentIconDictionary["GammaLetterG"], true),
				new PartialFactor(EnumViewConverter.GetEnumDescription(eASRows.PERMANENT_ACTIONS_FAV), PermanentFavourable, LORRAVIA.UserInterface.ThemeControl.CurrentIconDictionary["GammaLetterG"], true),		
				new PartialFactor(EnumViewConverter.GetEnumDescription(eASRows.IMPOSED_ACTIONS_HEADER)),
				new PartialFactor(EnumViewConverter.GetEnumDescription(eASRows.IMPOSED_ACTIONS_UNFAV), VariableUnfavourable, LORRAVIA.UserInterface.ThemeControl.CurrentIconDictionary["GammaLetterQ"], true),
				new PartialFactor(EnumViewConverter.GetEnumDescription(eASRows.IMPOSED_ACTIONS_FAV), VariableFavourable, LORRAVIA.UserInterface.ThemeControl.CurrentIconDictionary["GammaLetterQ"], true),
				new PartialFactor(EnumViewConverter.GetEnumDescription(eASRows.MATERIAL_PARAMETERS_HEADER)),
				new PartialFactor(EnumViewConverter.GetEnumDescription(eASRows.EFF_COH), EffectiveCohesion, LORRAVIA.UserInterface.ThemeControl.CurrentIconDictionary["PhiLetterUC"], true),
				new PartialFactor(EnumViewConverter.GetEnumDescription(eASRows.EFFECTIVE_FRICTION), EffectiveFriction, LORRAVIA.UserInterface.ThemeControl.CurrentIconDictionary["PhiLetterUPhi"], true),
				new PartialFactor(EnumViewConverter.GetEnumDescription(eASRows.UNDRAINED_STRENGTH), UndrainedStrength, LORRAVIA.UserInterface.ThemeControl.CurrentIconDictionary["PhiLetterUC"], true),
				new PartialFactor(EnumViewConverter.GetEnumDescription(eASRows.REINFORCEMENT_HEADER)),
				new PartialFactor(EnumViewConverter.GetEnumDescription(eASRows.TENSILE_STRENGTH), TensilePlateStrength, LORRAVIA.UserInterface.ThemeControl.CurrentIconDictionary["PhiLetterU"], true),
				new PartialFactor(EnumViewConverter.GetEnumDescription(eASRows.SHEAR_STRENGTH), AnchorageShearStrength, LORRAVIA.UserInterface.ThemeControl.CurrentIconDictionary["PhiLetterU"], true),
				new PartialFactor(EnumViewConverter.GetEnumDescription(eASRows.COMPRESSIVE_STRENGTH), CompressiveStrength, LORRAVIA.UserInterface.ThemeControl.CurrentIconDictionary["PhiLetterU"], true),
				new PartialFactor(EnumViewConverter.GetEnumDescription(eASRows.BOND_STRENGTH), BondStrength, LORRAVIA.UserInterface.ThemeControl.CurrentIconDictionary["PhiLetterU"], true),
				new PartialFactor(EnumViewConverter.GetEnumDescription(eASRows.SLIDING_RESISTANCE), SlidingResistance, LORRAVIA.UserInterface.ThemeControl.CurrentIconDictionary["PhiLetterU"], true),
				new PartialFactor(EnumViewConverter.GetEnumDescription(eASRows.SEISMIC_HEADER)),
				new PartialFactor(EnumViewConverter.GetEnumDescription(eASRows.SEISMIC_COEFFICIENT), SeismicCoefficient, LORRAVIA.UserInterface.ThemeControl.CurrentIconDictionary["GammaLetterE"], true),
			};
		}

		/// <summary>
		/// Reads back by fixed index matching the order above, skipping headers: 7 is cohesion, 11
		/// tensile, 15 sliding and 17 seismic. Any list whose length differs from 18 leaves every
		/// factor unchanged, with no error.
		/// </summary>
		public override void SetPartialFactors(List<PartialFactor> factors)
		{
			if (factors.Count == GetPartialFactors().Count)
			{
				PermanentUnfavourable = factors[1].Value;
				PermanentFavourable = factors[2].Value;
				VariableUnfavourable = factors[4].Value;
				VariableFavourable = factors[5].Value;
				EffectiveCohesion = factors[7].Value;
				EffectiveFriction = factors[8].Value;
				UndrainedStrength = factors[9].Value;
				TensilePlateStrength = factors[11].Value;
				AnchorageShearStrength = factors[12].Value;
				CompressiveStrength = factors[13].Value;
				BondStrength = factors[14].Value;
				SlidingResistance = factors[15].Value;
				SeismicCoefficient = factors[17].Value;
			}
		}

		/// <summary>
		/// Returns 18 values in the same slot order as the AASHTO export. Slots 7 to 9, 15 and 16
		/// hold 1 because this standard has no factor there. SlidingResistance fills slot 17, where
		/// AASHTO puts 1.
		/// </summary>
		public override List<double> GetPartialFactorValuesForExport()
		{
			return new List<double>
			{
				PermanentFavourable,
				VariableFavourable,
				PermanentUnfavourable,
				VariableUnfavourable,
				EffectiveCohesion,
				EffectiveFriction,
				UndrainedStrength,
				1,
				1,
				1,
				TensilePlateStrength,
				AnchorageShearStrength,
				CompressiveStrength,
				BondStrength,
				SeismicCoefficient,
				1,
				1,
				SlidingResistance
			};
		}
	}

}
