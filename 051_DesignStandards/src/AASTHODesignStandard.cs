/*
 * Defines the AASHTO set of partial factors: five factors of its own, plus the material,
 * reinforcement and seismic factors held by the DesignStandard base. The eAASHTORows enum fixes
 * the titles and order of an 18-row table. GetPartialFactors builds that table from the current
 * values, and SetPartialFactors writes it back by position, so the enum, both methods and the row
 * order must change together. fromXML and toXML persist the five own factors after the base data.
 * CreateNewUserDefined turns any instance into a user-defined copy that reports itself editable.
 */
using LORRAVIA;
using System.Collections.Generic;

namespace DesignStandards
{
	/// <summary>
	/// Member order equals row order in GetPartialFactors, so each ordinal is that row's list
	/// index: PERM_LOADS_UNFAV is 1, EFF_FRICTION is 8, SEISMIC_COEFFICIENT is 17.
	/// SetPartialFactors uses these indices as literals, so inserting a member means updating it
	/// too.
	/// </summary>
	enum eAASHTORows
	{
		[DescriptionWithFileLabel("Permanent Loads", "PermanentHeader")]
		PERMANENT_LOADS_HEADER,
		[DescriptionWithFileLabel("Unfavourable", "unfav_permanent_loads")]
		PERM_LOADS_UNFAV,
		[DescriptionWithFileLabel("Favourable", "fav_permanent_loads")]
		PERM_LOADS_FAV,
		[DescriptionWithFileLabel("Live Surcharge Loads", "LiveHeader")]
		LIVE_SURCHARGE_LOADS_HEADER,
		[DescriptionWithFileLabel("Unfavourable", "unfav_live_surcharge")]
		LIVE_SURCHARGE_UNFAV,
		[DescriptionWithFileLabel("Favourable", "fav_live_surcharge")]
		LIVE_SURCHARGE_FAV,
		[DescriptionWithFileLabel("Material Parameters", "MatParamHeader")]
		MATERIAL_PARAMETERS_HEADER,
		[DescriptionWithFileLabel("Effective cohesion c'", "mat_prop_effective_cohesion")]
		EFF_COH,
		[DescriptionWithFileLabel("Effective friction tan(phi)", "mat_prop_shear_resistance")]
		EFF_FRICTION,
		[DescriptionWithFileLabel("Undrained strength cu", "mat_prop_undrained_strength")]
		UNDRAINED_STRENGTH,
		[DescriptionWithFileLabel("Shear strength (other models)", "mat_prop_other")]
		MAT_SHEAR_STRENGTH,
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
		[DescriptionWithFileLabel("Seismic", "SeismicHeader")]
		SEISMIC_HEADER,
		[DescriptionWithFileLabel("Seismic coefficient", "seismic_coefficient")]
		SEISMIC_COEFFICIENT, 
		/// <summary>
		/// Not a row itself: its ordinal, 18, is the count of members above it and matches the
		/// length of the list GetPartialFactors returns.
		/// </summary>
		TOTAL_AASHTO_ROWS
	}

	public class AASHTODesignStandard : DesignStandard
	{
		/// <summary>
		/// Only these five factors are stored by this class; the rest are inherited. Each starts at
		/// 1.0 until a constructor, fromXML or SetPartialFactors overwrites it.
		/// </summary>
		public double PermanentUnfavourable { get; set; } = 1.0;
		public double PermanentFavourable { get; set; } = 1.0;
		public double LiveUnfavourable { get; set; } = 1.0;
		public double LiveFavourable { get; set; } = 1.0;
		public double EffectiveFriction { get; set; } = 1.0;

		/// <summary>
		/// True only for the user-defined AASHTO type. A default-constructed instance therefore
		/// reports false, while the instance from CreateNewUserDefined reports true.
		/// </summary>
		public override bool editable
		{
			get { return DesignType == DesignStandardType.SLIDE_DESIGN_STANDARD_USER_DEFINED_AASHTO; }
		}

		public AASHTODesignStandard()
			: base()
		{
			DesignType = DesignStandardType.SLIDE_DESIGN_STANDARD_AASHTO_2020_STRENGTH_1;
		}

		/// <summary>
		/// Parameter order is specific to this class: var_unfav and var_fav fill the Live
		/// properties, and eff_friction is kept here rather than passed down. The fifth base
		/// argument is a fixed 1.0. CreateNewUserDefined depends on this exact positional order.
		/// </summary>
		public AASHTODesignStandard(DesignStandardType type, string name, double perm_unfav,
			double perm_fav, double var_unfav, double var_fav, double tensile_plate, double anchor_shear,
			double compressive, double bond, double seismic, double mat_eff_coh, double eff_friction,
			double mat_undrained, double mat_other, string guid = "")
			: base(name, mat_eff_coh, mat_undrained, mat_other, 1.0, tensile_plate,
				anchor_shear, compressive, bond, seismic, guid)
		{
			DesignType = type;
			PermanentUnfavourable = perm_unfav;
			PermanentFavourable = perm_fav;
			LiveUnfavourable = var_unfav;
			LiveFavourable = var_fav;
			EffectiveFriction = eff_friction;
		}

		/// <summary>
		/// base(other) copies the inherited factors; the five AASHTO-only factors are copied here.
		/// </summary>
		public AASHTODesignStandard(AASHTODesignStandard other) : base(other)
		{
			PermanentUnfavourable = other.PermanentUnfavourable;
			PermanentFavourable = other.PermanentFavourable;
			LiveUnfavourable = other.LiveUnfavourable;
			LiveFavourable= other.LiveFavourable;
			EffectiveFriction = other.EffectiveFriction;
		}

		/// <summary>
		/// Base data is read first, then the five AASHTO factors. The key strings must match those
		/// toXML writes exactly, or a value would not survive a save and reload.
		/// </summary>
		public override void fromXML(XObjectElement xDesignStandardData, XDocumentWithMetadata xDoc)
		{
			base.fromXML(xDesignStandardData, xDoc);

			PermanentUnfavourable = xDesignStandardData.Item("PermanentUnfavourable", PermanentUnfavourable);
			PermanentFavourable = xDesignStandardData.Item("PermanentFavourable", PermanentFavourable);
			LiveUnfavourable = xDesignStandardData.Item("LiveUnfavourable", LiveUnfavourable);
			LiveFavourable = xDesignStandardData.Item("LiveFavourable", LiveFavourable);
			EffectiveFriction = xDesignStandardData.Item("EffectiveFriction", EffectiveFriction);
		}

		/// <summary>
		/// Writes the base data and then the five AASHTO factors into the given element, and
		/// returns that same element.
		/// </summary>
		public override XObjectElement toXML(XObjectElement xDesignStandardData, XDocumentWithMetadata xDoc)
		{
			base.toXML(xDesignStandardData, xDoc);

			xDesignStandardData.Item("PermanentUnfavourable", PermanentUnfavourable);
			xDesignStandardData.Item("PermanentFavourable", PermanentFavourable);
			xDesignStandardData.Item("LiveUnfavourable", LiveUnfavourable);
			xDesignStandardData.Item("LiveFavourable", LiveFavourable);
			xDesignStandardData.Item("EffectiveFriction", EffectiveFriction);

			return xDesignStandardData;
		}

		/// <summary>
		/// Copies every current factor into a new instance of the user-defined AASHTO type, so a
		/// built-in standard can seed an editable one. Arguments are positional doubles: for
		/// example, EffectiveCohesion must land in the mat_eff_coh slot right after
		/// SeismicCoefficient, and a swap would compile silently.
		/// </summary>
		public override DesignStandard CreateNewUserDefined()
		{
			return new AASHTODesignStandard(DesignStandardType.SLIDE_DESIGN_STANDARD_USER_DEFINED_AASHTO,
				"User Defined AASHTO", PermanentUnfavourable, PermanentFavourable, LiveUnfavourable,
				LiveFavourable, TensilePlateStrength, AnchorageShearStrength, CompressiveStrength,
				BondStrength, SeismicCoefficient, EffectiveCohesion, EffectiveFriction, UndrainedStrength,
				MaterialShearStrength, "");
		}
		/// <summary>
		/// Builds a fresh 18-row list on each call. Header rows come from the single-argument
		/// PartialFactor constructor; value rows carry the current factor, an icon and a multiply
		/// flag of true. Values are copied, so edits to the returned list reach this object only
		/// through SetPartialFactors. The shear and compressive rows use the fixed null icon path
		/// instead of a themed icon lookup.
		/// </summary>
		public override List<PartialFactor> GetPartialFactors()
		{
			return new List<PartialFactor>
				{
					new PartialFactor(EnumViewConverter.GetEnumDescription(eAASHTORows.PERMANENT_LOADS_HEADER)),
					new PartialFactor(EnumViewConverter.GetEnumDescription(eAASHTORows.PERM_LOADS_UNFAV), PermanentUnfavourable, LORRAVIA.UserInterface.ThemeControl.CurrentIconDictionary["GammaLetterP"], true),
					new PartialFactor(EnumViewConverter.GetEnumDescription(eAASHTORows.PERM_LOADS_FAV), PermanentFavourable, LORRAVIA.UserInterface.ThemeControl.CurrentIconDictionary["GammaLetterP"], true),				
					new PartialFactor(EnumViewConverter.GetEnumDescription(eAASHTORows.LIVE_SURCHARGE_LOADS_HEADER)),
					new PartialFactor(EnumViewConverter.GetEnumDescription(eAASHTORows.LIVE_SURCHARGE_UNFAV), LiveUnfavourable, LORRAVIA.UserInterface.ThemeControl.CurrentIconDictionary["GammaLetterPLS"], true),
					new PartialFactor(EnumViewConverter.GetEnumDescription(eAASHTORows.LIVE_SURCHARGE_FAV), LiveFavourable, LORRAVIA.UserInterface.ThemeControl.CurrentIconDictionary["GammaLetterPLS"], true),
					new PartialFactor(EnumViewConverter.GetEnumDescription(eAASHTORows.MATERIAL_PARAMETERS_HEADER)),
					new PartialFactor(EnumViewConverter.GetEnumDescription(eAASHTORows.EFF_COH), EffectiveCohesion, LORRAVIA.UserInterface.ThemeControl.CurrentIconDictionary["Phi"], true),
					new PartialFactor(EnumViewConverter.GetEnumDescription(eAASHTORows.EFF_FRICTION), EffectiveFriction, LORRAVIA.UserInterface.ThemeControl.CurrentIconDictionary["Phi"], true),
					new PartialFactor(EnumViewConverter.GetEnumDescription(eAASHTORows.UNDRAINED_STRENGTH), UndrainedStrength, LORRAVIA.UserInterface.ThemeControl.CurrentIconDictionary["Phi"], true),
					new PartialFactor(EnumViewConverter.GetEnumDescription(eAASHTORows.MAT_SHEAR_STRENGTH), MaterialShearStrength, LORRAVIA.UserInterface.ThemeControl.CurrentIconDictionary["Phi"], true),
					new PartialFactor(EnumViewConverter.GetEnumDescription(eAASHTORows.REINFORCEMENT_HEADER)),
					new PartialFactor(EnumViewConverter.GetEnumDescription(eAASHTORows.TENSILE_STRENGTH), TensilePlateStrength, LORRAVIA.UserInterface.ThemeControl.CurrentIconDictionary["PhiLetterT"], true),
					new PartialFactor(EnumViewConverter.GetEnumDescription(eAASHTORows.SHEAR_STRENGTH), AnchorageShearStrength, "/ScientificComputing;component/Icons/null.ico", true),
					new PartialFactor(EnumViewConverter.GetEnumDescription(eAASHTORows.COMPRESSIVE_STRENGTH), CompressiveStrength, "/ScientificComputing;component/Icons/null.ico", true),
					new PartialFactor(EnumViewConverter.GetEnumDescription(eAASHTORows.BOND_STRENGTH), BondStrength, LORRAVIA.UserInterface.ThemeControl.CurrentIconDictionary["PhiLetterP"], true),
					new PartialFactor(EnumViewConverter.GetEnumDescription(eAASHTORows.SEISMIC_HEADER)),
					new PartialFactor(EnumViewConverter.GetEnumDescription(eAASHTORows.SEISMIC_COEFFICIENT), SeismicCoefficient, LORRAVIA.UserInterface.ThemeControl.CurrentIconDictionary["GammaLetterPEQ"], true)
				};
		}

		/// <summary>
		/// Writes values back by fixed index, matching the row order above and skipping header rows
		/// 0, 3, 6, 11 and 16. A list of any length other than 18 is ignored as a whole, leaving
		/// every factor unchanged. The expected count is found by building a full list through
		/// GetPartialFactors.
		/// </summary>
		public override void SetPartialFactors(List<PartialFactor> factors)
		{
			if (factors.Count == GetPartialFactors().Count)
			{
				PermanentUnfavourable = factors[1].Value;
				PermanentFavourable = factors[2].Value;
				LiveUnfavourable = factors[4].Value;
				LiveFavourable = factors[5].Value;
				TensilePlateStrength = factors[12].Value;
				AnchorageShearStrength = factors[13].Value;
				CompressiveStrength = factors[14].Value;
				BondStrength = factors[15].Value;
				SeismicCoefficient = factors[17].Value;
				EffectiveCohesion = factors[7].Value;
				EffectiveFriction = factors[8].Value;
				UndrainedStrength = factors[9].Value;
				MaterialShearStrength = factors[10].Value;
			}
		}

		/// <summary>
		/// Returns 18 values in the same slot order the Australian export uses for every factor
		/// both hold; slots with no factor here hold 1. Example: slot 0 is PermanentFavourable and
		/// slot 2 is PermanentUnfavourable, the reverse of their order in the table, and
		/// MaterialShearStrength sits in slot 8.
		/// </summary>
		public override List<double> GetPartialFactorValuesForExport()
		{
			return new List<double>
			{
				PermanentFavourable,
				LiveFavourable,
				PermanentUnfavourable,
				LiveUnfavourable,
				EffectiveCohesion,
				EffectiveFriction,
				UndrainedStrength,
				1,
				MaterialShearStrength,
				1,
				TensilePlateStrength,
				AnchorageShearStrength,
				CompressiveStrength,
				BondStrength,
				SeismicCoefficient,
				1,
				1,
				1
			};
		}
	}

}
