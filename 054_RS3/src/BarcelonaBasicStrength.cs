/*
 * Holds the parameter set of the Barcelona Basic soil model for one material and carries it
 * through defaults, cloning, XML save and load, unit conversion and the property-tree editor.
 * Every parameter is a field behind a property whose setter returns early on an equal value and
 * otherwise raises a change notification with the old and new values. restoreDefaults and
 * internal_clone go through those setters, while fromXML writes the fields directly, so loading
 * raises no notifications. buildTree reads InitialStateOfConsolidation and AutoCalcAlfaFactor to
 * choose which dependent parameters are shown. The InitialStateOfConsolidation setter also
 * notifies the two values whose visibility it switches.
 */
using System;
using LORRAVIA;

namespace RS3
{
	/// <summary>
	/// For material strength based on the Barcelona Basic model
	/// </summary>
	public class BarcelonaBasicStrength : MaterialStrength, IPlasticStrengthOnly
	{
		#region Internal Variables

		/// <summary>
		/// Model parameters, one per public property below; the setters, XML keys and tree nodes
		/// all refer to them by those property names.
		/// </summary>
		double _slopeCritStateLines;
		bool _includeLodesAngle;
		double _lambda;
		double _kappa;
		double _specificVolAtUnitPressure;
		/// <summary>
		/// Selects whether the over-consolidation ratio or the preconsolidation pressure is the
		/// value edited; both fields are kept and both are written by toXML whatever the mode.
		/// </summary>
		CamClayStrength.InitialStateOfConsolidationType _initialStateOfConsolidation;
		double _overConsolidationRatio;
		double _preConsolidationPressure;
		bool _autoCalcAlfaFactor;
		double _alfaFactor;
		double _minBulkModulus;
		double _kTensionSuction;
		double _kappaSuction;
		double _rParameter;
		double _betaParameter;
		double _refMeanStress;
		double _atmosphericPressure;

		#endregion Internal Variables

		#region Public Methods

		/// <summary>
		/// Leaves every field at its type default (zero, false, the zero-valued enum); the
		/// parameters only get real values from restoreDefaults, fromXML or internal_clone.
		/// </summary>
		public BarcelonaBasicStrength(MaterialData m) : base(m)
		{
		}

		/// <summary>
		/// Deep clone of BarcelonaBasicStrength.
		/// </summary>
		/// <param name="m"></param>
		/// <returns></returns>
		///
		public override MaterialStrength internal_clone(MaterialData m)
		{
			// Copies through the public setters, so the new instance raises a change notification
			// for each value that differs from its zero default.
			var bb = new BarcelonaBasicStrength(m)
			{
				SlopeCritStateLines = SlopeCritStateLines,
				IncludeLodesAngle = IncludeLodesAngle,
				Lambda = Lambda,
				Kappa = Kappa,
				SpecificVolAtUnitPressure = SpecificVolAtUnitPressure,
				InitialStateOfConsolidation = InitialStateOfConsolidation,
				OverConsolidationratio = OverConsolidationratio,
				PreConsolidationPressure = PreConsolidationPressure,
				AutoCalcAlfaFactor = AutoCalcAlfaFactor,
				AlfaFactor = AlfaFactor,
				MinBulkModulus = MinBulkModulus,
				KTensionSuction = KTensionSuction,
				KappaSuction = KappaSuction,
				RParameter = RParameter,
				BetaParameter = BetaParameter,
				RefMeanStress = RefMeanStress,
				AtmosphericPressure = AtmosphericPressure
			};
			// The unsaturated-soil settings live in a separate object and are copied by calling
			// clone on the new instance's UnsaturatedSoil with this one's as the source.
			bb.UnsaturatedSoil.clone(UnsaturatedSoil);
			return bb;
		}

		/// <summary>
		/// Restores default values within the specified units.
		/// </summary>
		/// <param name="units"></param>
		///
		public override void restoreDefaults(Units units)
		{
			// Plastic behaviour is switched off by default; the remaining assignments go through
			// the setters and so notify listeners of each value that changes.
			IsPlastic = false;
			SlopeCritStateLines = 1.2;
			IncludeLodesAngle = false;
			Lambda = 0.066;
			Kappa = 0.0077;
			SpecificVolAtUnitPressure = 1.788;
			InitialStateOfConsolidation = CamClayStrength.InitialStateOfConsolidationType.OVERCONSOLIDATION_RATIO_OCR;
			OverConsolidationratio = 1.0;
			// Pressure defaults are fixed numbers passed through units.convert_pressure, so the
			// stored value is expressed in the units of the supplied Units object.
			PreConsolidationPressure = units.convert_pressure(0.2, 1);
			AutoCalcAlfaFactor = true;
			AlfaFactor = 1.0;
			MinBulkModulus = units.convert_pressure(0.01, 1);
			KTensionSuction = 0.6;
			KappaSuction = 0.0012;
			RParameter = 0.911;
			BetaParameter = 0.00575;
			// Unlike the other pressure defaults, this one passes 4 rather than 1 as
			// convert_pressure's second argument.
			RefMeanStress = units.convert_pressure(6.54e-06, 4);
			AtmosphericPressure = units.convert_pressure(0.1, 1);
			// Unsaturated-soil defaults are restored last, after this model's own parameters.
			UnsaturatedSoil.restoreDefaults(units);
		}

		/// <summary>
		/// Saves BarcelonaBasicStrength to the xStrength element.
		/// </summary>
		/// <param name="xStrength"></param>
		/// <param name="xDoc"></param>
		/// <returns></returns>
		///
		public override XObjectElement toXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
		{
			// Base data is written first; each parameter then goes under its property name via
			// nameof, so renaming a property changes its XML key and files saved under the old key
			// would no longer load that value.
			base.toXML(xStrength, xDoc);
			xStrength.Item(nameof(SlopeCritStateLines), _slopeCritStateLines);
			xStrength.Item(nameof(IncludeLodesAngle), _includeLodesAngle);
			xStrength.Item(nameof(Lambda), _lambda);
			xStrength.Item(nameof(Kappa), _kappa);
			xStrength.Item(nameof(SpecificVolAtUnitPressure), _specificVolAtUnitPressure);
			xStrength.Item(nameof(InitialStateOfConsolidation), _initialStateOfConsolidation);
			xStrength.Item(nameof(OverConsolidationratio), _overConsolidationRatio);
			xStrength.Item(nameof(PreConsolidationPressure), _preConsolidationPressure);
			xStrength.Item(nameof(AutoCalcAlfaFactor), _autoCalcAlfaFactor);
			xStrength.Item(nameof(AlfaFactor), _alfaFactor);
			xStrength.Item(nameof(MinBulkModulus), _minBulkModulus);
			xStrength.Item(nameof(KTensionSuction), _kTensionSuction);
			xStrength.Item(nameof(KappaSuction), _kappaSuction);
			xStrength.Item(nameof(RParameter), _rParameter);
			xStrength.Item(nameof(BetaParameter), _betaParameter);
			xStrength.Item(nameof(RefMeanStress), _refMeanStress);
			xStrength.Item(nameof(AtmosphericPressure), _atmosphericPressure);
			// Returns the same element it was given, now holding the base data and all seventeen
			// parameters.
			return xStrength;
		}

		/// <summary>
		/// Loads the data of BarcelonaBasicStrength from the xStrength element.
		/// </summary>
		/// <param name="xStrength"></param>
		/// <param name="xDoc"></param>
		///
		public override void fromXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
		{
			// Base data is read first, mirroring toXML; each field is then assigned directly,
			// bypassing the setters so no change notifications fire while loading, with keys that
			// match the nameof keys written by toXML.
			base.fromXML(xStrength, xDoc);
			// First the regular properties
			_slopeCritStateLines = xStrength.Item(nameof(SlopeCritStateLines), _slopeCritStateLines);
			_includeLodesAngle = xStrength.Item(nameof(IncludeLodesAngle), _includeLodesAngle);
			_lambda = xStrength.Item(nameof(Lambda), _lambda);
			_kappa = xStrength.Item(nameof(Kappa), _kappa);
			_specificVolAtUnitPressure = xStrength.Item(nameof(SpecificVolAtUnitPressure), _specificVolAtUnitPressure);
			_initialStateOfConsolidation = xStrength.Item(nameof(InitialStateOfConsolidation), _initialStateOfConsolidation);
			_overConsolidationRatio = xStrength.Item(nameof(OverConsolidationratio), _overConsolidationRatio);
			_preConsolidationPressure = xStrength.Item(nameof(PreConsolidationPressure), _preConsolidationPressure);
			_autoCalcAlfaFactor = xStrength.Item(nameof(AutoCalcAlfaFactor), _autoCalcAlfaFactor);
			_alfaFactor = xStrength.Item(nameof(AlfaFactor), _alfaFactor);
			_minBulkModulus = xStrength.Item(nameof(MinBulkModulus), _minBulkModulus);
			_kTensionSuction = xStrength.Item(nameof(KTensionSuction), _kTensionSuction);
			_kappaSuction = xStrength.Item(nameof(KappaSuction), _kappaSuction);
			_rParameter = xStrength.Item(nameof(RParameter), _rParameter);
			_betaParameter = xStrength.Item(nameof(BetaParameter), _betaParameter);
			_refMeanStress = xStrength.Item(nameof(RefMeanStress), _refMeanStress);
			_atmosphericPressure = xStrength.Item(nameof(AtmosphericPressure), _atmosphericPressure);
		}

		/// <summary>
		/// Rescales only the four pressure-valued parameters from oldUnit to newUnit; the slopes,
		/// ratios, flags and other unitless parameters keep their values. Writing through the
		/// setters means each converted value that actually changes raises a notification.
		/// </summary>
		public override void ConvertToUnit(Units oldUnit, Units newUnit)
		{
			PreConsolidationPressure = Units.SpecialConversions(PreConsolidationPressure, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
			MinBulkModulus = Units.SpecialConversions(MinBulkModulus, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
			RefMeanStress = Units.SpecialConversions(RefMeanStress, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
			AtmosphericPressure = Units.SpecialConversions(AtmosphericPressure, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
		}

		#endregion Public Methods

		#region Public Properties

		/// <summary>
		/// Each property below follows one pattern: the getter returns the field, and the setter
		/// returns early on an equal value, so re-assigning a value raises nothing, and otherwise
		/// stores it and calls RaisePropertyChanged with the old and new values. The range string
		/// in DisplayProperty is display metadata; these setters do no range checking.
		/// </summary>
		[DisplayProperty("Slope of Critical State Lines", "(-inf,inf)", LORRAVIA.Unit.UnitType.UNITLESS, nameof(SlopeCritStateLines))]
		public double SlopeCritStateLines
		{
			get => _slopeCritStateLines;
			set
			{
				if (_slopeCritStateLines == value)
					return;
				var oldValue = _slopeCritStateLines;
				_slopeCritStateLines = value;
				RaisePropertyChanged(nameof(SlopeCritStateLines), oldValue, value);
			}
		}

		[DisplayProperty("Include the Effect of Lode's Angle", "[0,inf)", LORRAVIA.Unit.UnitType.ANGLE, nameof(IncludeLodesAngle))]
		public bool IncludeLodesAngle
		{
			get => _includeLodesAngle;
			set
			{
				// Bool properties compare with Equals instead of ==; for bool the result is the
				// same.
				if (_includeLodesAngle.Equals(value))
					return;
				var oldValue = _includeLodesAngle;
				_includeLodesAngle = value;
				RaisePropertyChanged(nameof(IncludeLodesAngle), oldValue, value);
			}
		}

		[DisplayProperty("Lambda", "(-inf,inf)", LORRAVIA.Unit.UnitType.UNITLESS, nameof(Lambda))]
		public double Lambda
		{
			get => _lambda;
			set
			{
				if (_lambda == value)
					return;
				var oldValue = _lambda;
				_lambda = value;
				RaisePropertyChanged(nameof(Lambda), oldValue, value);
			}
		}

		[DisplayProperty("Kappa", "(-inf,inf)", LORRAVIA.Unit.UnitType.UNITLESS, nameof(Kappa))]
		public double Kappa
		{
			get => _kappa;
			set
			{
				if (_kappa == value)
					return;
				var oldValue = _kappa;
				_kappa = value;
				RaisePropertyChanged(nameof(Kappa), oldValue, value);
			}
		}

		[DisplayProperty("Specific Volume at Unit Pressure", "(-inf,inf)", LORRAVIA.Unit.UnitType.UNITLESS, nameof(SpecificVolAtUnitPressure))]
		public double SpecificVolAtUnitPressure
		{
			get => _specificVolAtUnitPressure;
			set
			{
				if (_specificVolAtUnitPressure == value)
					return;
				var oldValue = _specificVolAtUnitPressure;
				_specificVolAtUnitPressure = value;
				RaisePropertyChanged(nameof(SpecificVolAtUnitPressure), oldValue, value);
			}
		}

		/// <summary>
		/// The enum type is shared with CamClayStrength, so its members, including
		/// OVERCONSOLIDATION_RATIO_OCR, are defined there.
		/// </summary>
		[ComboProperty(typeof(CamClayStrength.InitialStateOfConsolidationType))]
		[ResettingProperty]
		[DisplayProperty("Initial State of Consolidation", nameof(InitialStateOfConsolidation))]
		public CamClayStrength.InitialStateOfConsolidationType InitialStateOfConsolidation
		{
			get => _initialStateOfConsolidation;
			set
			{
				if (_initialStateOfConsolidation == value)
					return;
				CamClayStrength.InitialStateOfConsolidationType oldValue = _initialStateOfConsolidation;
				_initialStateOfConsolidation = value;
				RaisePropertyChanged(nameof(InitialStateOfConsolidation), oldValue, value);
				// These two extra notifications carry no old or new values; they signal that
				// OverConsolidationratio and PreConsolidationPressure swap visibility, since
				// buildTree shows only the one matching the new mode.
				RaisePropertyChanged(nameof(OverConsolidationratio));
				RaisePropertyChanged(nameof(PreConsolidationPressure));
			}
		}

		/// <summary>
		/// Shown only when InitialStateOfConsolidation is OVERCONSOLIDATION_RATIO_OCR; in any other
		/// mode it is hidden in the tree but still saved, cloned and loaded.
		/// </summary>
		[DisplayProperty("Over Consolidation Ratio", "(-inf,inf)", LORRAVIA.Unit.UnitType.UNITLESS, nameof(OverConsolidationratio))]
		public double OverConsolidationratio
		{
			get => _overConsolidationRatio;
			set
			{
				if (_overConsolidationRatio == value)
					return;
				var oldValue = _overConsolidationRatio;
				_overConsolidationRatio = value;
				RaisePropertyChanged(nameof(OverConsolidationratio), oldValue, value);
			}
		}

		/// <summary>
		/// Shown for any consolidation mode other than OCR; being a pressure, it is rescaled by
		/// ConvertToUnit.
		/// </summary>
		[DisplayProperty("Preconsolidation Pressure", "(-inf,inf)", LORRAVIA.Unit.UnitType.PRESSURE, nameof(PreConsolidationPressure))]
		public double PreConsolidationPressure
		{
			get => _preConsolidationPressure;
			set
			{
				if (_preConsolidationPressure == value)
					return;
				var oldValue = _preConsolidationPressure;
				_preConsolidationPressure = value;
				RaisePropertyChanged(nameof(PreConsolidationPressure), oldValue, value);
			}
		}

		/// <summary>
		/// When true, AlfaFactor is left out of the tree, but its stored value is kept and still
		/// persisted and cloned.
		/// </summary>
		[ResettingProperty]
		[DisplayProperty("Automatically Calculate Alfa Factor", "[0,inf)", LORRAVIA.Unit.UnitType.UNITLESS, nameof(AutoCalcAlfaFactor))]
		public bool AutoCalcAlfaFactor
		{
			get => _autoCalcAlfaFactor;
			set
			{
				if (_autoCalcAlfaFactor.Equals(value))
					return;
				var oldValue = _autoCalcAlfaFactor;
				_autoCalcAlfaFactor = value;
				RaisePropertyChanged(nameof(AutoCalcAlfaFactor), oldValue, value);
			}
		}

		/// <summary>
		/// Exposed for editing only when AutoCalcAlfaFactor is false.
		/// </summary>
		[DisplayProperty("Alfa Factor", "(-inf,inf)", LORRAVIA.Unit.UnitType.UNITLESS, nameof(AlfaFactor))]
		public double AlfaFactor
		{
			get => _alfaFactor;
			set
			{
				if (_alfaFactor == value)
					return;
				var oldValue = _alfaFactor;
				_alfaFactor = value;
				RaisePropertyChanged(nameof(AlfaFactor), oldValue, value);
			}
		}

		[DisplayProperty("Minimum Bulk Modulus", "(-inf,inf)", LORRAVIA.Unit.UnitType.PRESSURE, nameof(MinBulkModulus))]
		public double MinBulkModulus
		{
			get => _minBulkModulus;
			set
			{
				if (_minBulkModulus == value)
					return;
				var oldValue = _minBulkModulus;
				_minBulkModulus = value;
				RaisePropertyChanged(nameof(MinBulkModulus), oldValue, value);
			}
		}

		[DisplayProperty("K Tension Suction", "(-inf,inf)", LORRAVIA.Unit.UnitType.UNITLESS, nameof(KTensionSuction))]
		public double KTensionSuction
		{
			get => _kTensionSuction;
			set
			{
				if (_kTensionSuction == value)
					return;
				var oldValue = _kTensionSuction;
				_kTensionSuction = value;
				RaisePropertyChanged(nameof(KTensionSuction), oldValue, value);
			}
		}

		[DisplayProperty("Kappa Suction", "(-inf,inf)", LORRAVIA.Unit.UnitType.UNITLESS, nameof(KappaSuction))]
		public double KappaSuction
		{
			get => _kappaSuction;
			set
			{
				if (_kappaSuction == value)
					return;
				var oldValue = _kappaSuction;
				_kappaSuction = value;
				RaisePropertyChanged(nameof(KappaSuction), oldValue, value);
			}
		}

		[DisplayProperty("r Parameter", "(-inf,inf)", LORRAVIA.Unit.UnitType.UNITLESS, nameof(RParameter))]
		public double RParameter
		{
			get => _rParameter;
			set
			{
				if (_rParameter == value)
					return;
				var oldValue = _rParameter;
				_rParameter = value;
				RaisePropertyChanged(nameof(RParameter), oldValue, value);
			}
		}

		[DisplayProperty("Beta Parameter", "(-inf,inf)", LORRAVIA.Unit.UnitType.UNITLESS, nameof(BetaParameter))]
		public double BetaParameter
		{
			get => _betaParameter;
			set
			{
				if (_betaParameter == value)
					return;
				var oldValue = _betaParameter;
				_betaParameter = value;
				RaisePropertyChanged(nameof(BetaParameter), oldValue, value);
			}
		}

		[DisplayProperty("Reference Mean Stress", "(-inf,inf)", LORRAVIA.Unit.UnitType.PRESSURE, nameof(RefMeanStress))]
		public double RefMeanStress
		{
			get => _refMeanStress;
			set
			{
				if (_refMeanStress == value)
					return;
				var oldValue = _refMeanStress;
				_refMeanStress = value;
				RaisePropertyChanged(nameof(RefMeanStress), oldValue, value);
			}
		}

		[DisplayProperty("Atmospheric Pressure", "(-inf,inf)", LORRAVIA.Unit.UnitType.PRESSURE, nameof(AtmosphericPressure))]
		public double AtmosphericPressure
		{
			get => _atmosphericPressure;
			set
			{
				if (_atmosphericPressure == value)
					return;
				var oldValue = _atmosphericPressure;
				_atmosphericPressure = value;
				RaisePropertyChanged(nameof(AtmosphericPressure), oldValue, value);
			}
		}

		#endregion Public Properties
		#region Tree

		/// <summary>
		/// Builds a flat tree with one root node per shown parameter, naming properties by string,
		/// so each string must match a property name exactly; the order of AddNodeToRoot calls is
		/// the display order. Example: with the defaults (OCR mode, AutoCalcAlfaFactor true) the
		/// tree shows OverConsolidationratio and omits both PreConsolidationPressure and
		/// AlfaFactor.
		/// </summary>
		public override RFCPropertyTree buildTree(IStagedProject proj)
		{
			// Create tree
			RFCPropertyTree tree = new RFCPropertyTree(this);

			// Add root branches
			tree.AddNodeToRoot("SlopeCritStateLines", eRFCPropertyTreeFilters.NONE);
			tree.AddNodeToRoot("IncludeLodesAngle", eRFCPropertyTreeFilters.NONE);
			tree.AddNodeToRoot("Lambda", eRFCPropertyTreeFilters.NONE);
			tree.AddNodeToRoot("Kappa", eRFCPropertyTreeFilters.NONE);
			tree.AddNodeToRoot("SpecificVolAtUnitPressure", eRFCPropertyTreeFilters.NONE);
			tree.AddNodeToRoot("InitialStateOfConsolidation", eRFCPropertyTreeFilters.NONE);

			// If OCR, only show the OCR values, not the associated preconsolidation stresses
			if (InitialStateOfConsolidation == CamClayStrength.InitialStateOfConsolidationType.OVERCONSOLIDATION_RATIO_OCR)
				tree.AddNodeToRoot("OverConsolidationratio", eRFCPropertyTreeFilters.NONE);
			// If preconsolidation stress, only show the value for that, not the OCR
			else
				tree.AddNodeToRoot("PreConsolidationPressure", eRFCPropertyTreeFilters.NONE);

			// If you are automatically calculating alfa, don't show alfa
			tree.AddNodeToRoot("AutoCalcAlfaFactor", eRFCPropertyTreeFilters.NONE);
			if (!AutoCalcAlfaFactor)
				tree.AddNodeToRoot("AlfaFactor", eRFCPropertyTreeFilters.NONE);

			tree.AddNodeToRoot("MinBulkModulus", eRFCPropertyTreeFilters.NONE);
			tree.AddNodeToRoot("KTensionSuction", eRFCPropertyTreeFilters.NONE);
			tree.AddNodeToRoot("KappaSuction", eRFCPropertyTreeFilters.NONE);
			tree.AddNodeToRoot("RParameter", eRFCPropertyTreeFilters.NONE);
			tree.AddNodeToRoot("BetaParameter", eRFCPropertyTreeFilters.NONE);
			tree.AddNodeToRoot("RefMeanStress", eRFCPropertyTreeFilters.NONE);
			tree.AddNodeToRoot("AtmosphericPressure", eRFCPropertyTreeFilters.NONE);
			return tree;
		}

		#endregion Tree
	}
}
