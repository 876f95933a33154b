/*
 * Holds the input parameters of the Norsand soil model. These cover critical friction ratio, the
 * critical state line's slope and altitude, hardening, dilation and coupling constants, and the
 * initial state. They also include an initial consolidation condition given either as OCR or as
 * initial mean stress, and cap softening with a fluid bulk modulus. Each setter raises a change
 * event only when the value differs. internal_clone, toXML and fromXML cover all thirteen fields,
 * while ConvertToUnit rescales just the two pressures. buildTree shows only the inputs that the
 * consolidation choice and the cap softening flag make relevant.
 */
using System.Linq;
using LORRAVIA;

namespace RS3 {
	public class NorsandStrength : MaterialStrength, IPlasticStrengthOnly {
		public NorsandStrength(MaterialData m) : base(m) { }

		/// <summary>
		/// Initial Consolidation Condition
		/// </summary>
		public enum eNorsandInitialConsolidationType {
			/// <summary>
			/// over consolidation ratio
			/// </summary>
			[DescriptionWithFileLabel("OCR", "OCR")]
			OVERCONSOLIDATION_RATIO = 0,
			/// <summary>
			/// initial mean stress
			/// </summary>
			[DescriptionWithFileLabel("Initial Mean Stress", "InitialMeanStress")]
			INITIAL_MEAN_STRESS = 1
		}

		/// <summary>
		/// The initializer sets every value through its setter. The unsaturated soil settings are
		/// copied onto the new object afterwards, before it is returned.
		/// </summary>
		public override MaterialStrength internal_clone(MaterialData m) {
			var numStrength = new NorsandStrength(m) {
				CriticalFrictionRatio = CriticalFrictionRatio,
				SlopeOfCSL = SlopeOfCSL,
				PlasticHardeningModulus = PlasticHardeningModulus,
				DilationCoefficient = DilationCoefficient,
				VolumetricCouplingCoefficient = VolumetricCouplingCoefficient,
				ChangeInHardeningModulus = ChangeInHardeningModulus,
				InitialStateParameter = InitialStateParameter,
				AltitudeOfCSLAt1kpa = AltitudeOfCSLAt1kpa,
				InitialConsolidationCondition = InitialConsolidationCondition,
				OverConsolidationRatio = OverConsolidationRatio,
				InitialMeanStress = InitialMeanStress,
				CapSoftening = CapSoftening,
				FluidBulkModulus = FluidBulkModulus
			};
			numStrength.UnsaturatedSoil.clone(UnsaturatedSoil);
			return numStrength;
		} // end of clone()

		/// <summary>
		/// Plain model constants and the OCR are set as given. Initial mean stress and fluid bulk
		/// modulus pass through convert_pressure, so they follow the active units.
		/// </summary>
		public override void restoreDefaults(LORRAVIA.Units units) {
			CriticalFrictionRatio = 1.4;
			SlopeOfCSL = 0.06;
			PlasticHardeningModulus = 75;
			DilationCoefficient = 3.2;
			VolumetricCouplingCoefficient = 0.05;
			ChangeInHardeningModulus = 0;
			// The default initial state parameter is negative, which the property's unbounded
			// range allows.
			InitialStateParameter = -.025;
			AltitudeOfCSLAt1kpa = 1.2;
			// OCR is the default condition, so after a reset buildTree shows
			// OverConsolidationRatio and hides InitialMeanStress.
			InitialConsolidationCondition = eNorsandInitialConsolidationType.OVERCONSOLIDATION_RATIO;
			OverConsolidationRatio = 1.0;
			InitialMeanStress = units.convert_pressure(0.1, 1);
			// With cap softening off, FluidBulkModulus is hidden in the tree but still holds its
			// default.
			CapSoftening = false;
			FluidBulkModulus = units.convert_pressure(1e6, 0);
			UnsaturatedSoil.restoreDefaults(units);
		} // end of restoreDefaults

		// Serialization
		public override XObjectElement toXML(XObjectElement xStrength, XDocumentWithMetadata xDoc) {
			// Base items are written first; the Norsand values follow in the same element, each
			// under its property name.
			base.toXML(xStrength, xDoc);
			
			// NORSAND
			xStrength.Item("CriticalFrictionRatio", _criticalFrictionRatio);
			xStrength.Item("SlopeOfCSL", _slopeOfCSL);
			xStrength.Item("PlasticHardeningModulus", _plasticHardeningModulus);
			xStrength.Item("DilationCoefficient", _dilationCoefficient);
			xStrength.Item("VolumetricCouplingCoefficient", _volumetricCouplingCoefficient);
			xStrength.Item("ChangeInHardeningModulus", _changeInHardeningModulus);
			xStrength.Item("InitialStateParameter", _initialStateParameter);
			xStrength.Item("AltitudeOfCSLAt1kpa", _altitudeOfCSLAt1kpa);
			// The enum is passed as is here; fromXML reads it back with the typed
			// Item<eNorsandInitialConsolidationType> overload.
			xStrength.Item("InitialConsolidationCondition", _initialConsolidationCondition);
			xStrength.Item("OverConsolidationRatio", _overConsolidationRatio);
			xStrength.Item("InitialMeanStress", _initialMeanStress);
			xStrength.Item("CapSoftening", _capSoftening);
			xStrength.Item("FluidBulkModulus", _fluidBulkModulus);
			return xStrength;
		} // end of toXML()

		public override void fromXML(XObjectElement xStrength, XDocumentWithMetadata xDoc) {
			base.fromXML(xStrength, xDoc);

			// NORSAND
			_criticalFrictionRatio = xStrength.Item("CriticalFrictionRatio", _criticalFrictionRatio);
			_slopeOfCSL = xStrength.Item("SlopeOfCSL", _slopeOfCSL);
			_plasticHardeningModulus = xStrength.Item("PlasticHardeningModulus", _plasticHardeningModulus);
			_dilationCoefficient = xStrength.Item("DilationCoefficient", _dilationCoefficient);
			_volumetricCouplingCoefficient = xStrength.Item("VolumetricCouplingCoefficient", _volumetricCouplingCoefficient);
			_changeInHardeningModulus = xStrength.Item("ChangeInHardeningModulus", _changeInHardeningModulus);
			_initialStateParameter = xStrength.Item("InitialStateParameter", _initialStateParameter);
			_altitudeOfCSLAt1kpa = xStrength.Item("AltitudeOfCSLAt1kpa", _altitudeOfCSLAt1kpa);
			_initialConsolidationCondition = xStrength.Item<eNorsandInitialConsolidationType>("InitialConsolidationCondition", _initialConsolidationCondition);
			_overConsolidationRatio = xStrength.Item("OverConsolidationRatio", _overConsolidationRatio);
			_initialMeanStress = xStrength.Item("InitialMeanStress", _initialMeanStress);
			_capSoftening = xStrength.Item("CapSoftening", _capSoftening);
			_fluidBulkModulus = xStrength.Item("FluidBulkModulus", _fluidBulkModulus);
		} // end of fromXML()

		// convert from one unit to another
		public override void ConvertToUnit(LORRAVIA.Units oldUnit, LORRAVIA.Units newUnit) {
			// OCR is a ratio, so a unit change leaves it as it is.
			_initialMeanStress = LORRAVIA.Units.SpecialConversions(_initialMeanStress, oldUnit, newUnit, LORRAVIA.Unit.UnitType.PRESSURE, 3);
			// Only these two pressures are rescaled; every other parameter is unitless. Both are
			// written to the fields, so no change events are raised.
			_fluidBulkModulus = LORRAVIA.Units.SpecialConversions(_fluidBulkModulus, oldUnit, newUnit, LORRAVIA.Unit.UnitType.PRESSURE, 3);
		}

		#region properties

		/// <summary>
		/// M_TC - Critical Friction Ratio is a double (0,inf)
		/// </summary>
		[DisplayProperty("M_TC - Critical Friction Ratio", "(0,inf)", LORRAVIA.Unit.UnitType.UNITLESS, "CriticalFrictionRatio")]
		public double CriticalFrictionRatio {
			get {
				return _criticalFrictionRatio;
			}
			set {
				// Any double is stored; the setter does not check the range in the summary.
				// Assigning an equal value raises no event. The other properties in this class
				// follow the same pattern.
				if (_criticalFrictionRatio != value) {
					double _old = _criticalFrictionRatio;
					_criticalFrictionRatio = value;
					RaisePropertyChanged("CriticalFrictionRatio", _old, value);
				}
			}
		}

		/// <summary>
		/// Lambda - Slope of CSL (natural log) is a double (0,inf)
		/// </summary>
		[DisplayProperty("Lambda - Slope of CSL (natural log)", "(0,inf)", LORRAVIA.Unit.UnitType.UNITLESS, "SlopeOfCSL")]
		public double SlopeOfCSL {
			get {
				return _slopeOfCSL;
			}
			set {
				if (_slopeOfCSL != value) {
					double _old = _slopeOfCSL;
					_slopeOfCSL = value;
					RaisePropertyChanged("SlopeOfCSL", _old, value);
				}
			}
		}

		/// <summary>
		/// H0 - Plastic Hardening Modulus is a double (0,inf)
		/// </summary>
		[DisplayProperty("H0 - Plastic Hardening Modulus", "(0,inf)", LORRAVIA.Unit.UnitType.UNITLESS, "PlasticHardeningModulus")]
		public double PlasticHardeningModulus {
			get {
				return _plasticHardeningModulus;
			}
			set {
				if (_plasticHardeningModulus != value) {
					double _old = _plasticHardeningModulus;
					_plasticHardeningModulus = value;
					RaisePropertyChanged("PlasticHardeningModulus", _old, value);
				}
			}
		}

		/// <summary>
		/// Chi_TC - Dilation Coefficient is a double (-inf,inf)
		/// </summary>
		[DisplayProperty("Chi_TC - Dilation Coefficient", "(-inf,inf)", LORRAVIA.Unit.UnitType.UNITLESS, "DilationCoefficient")]
		public double DilationCoefficient {
			get {
				return _dilationCoefficient;
			}
			set {
				if (_dilationCoefficient != value) {
					double _old = _dilationCoefficient;
					_dilationCoefficient = value;
					RaisePropertyChanged("DilationCoefficient", _old, value);
				}
			}
		}

		/// <summary>
		/// N - Volumetric Coupling Coefficient is a double (-inf,inf)
		/// </summary>
		[DisplayProperty("N - Volumetric Coupling Coefficient", "(-inf,inf)", LORRAVIA.Unit.UnitType.UNITLESS, "VolumetricCouplingCoefficient")]
		public double VolumetricCouplingCoefficient {
			get {
				return _volumetricCouplingCoefficient;
			}
			set {
				if (_volumetricCouplingCoefficient != value) {
					double _old = _volumetricCouplingCoefficient;
					_volumetricCouplingCoefficient = value;
					RaisePropertyChanged("VolumetricCouplingCoefficient", _old, value);
				}
			}
		}

		/// <summary>
		/// Hy - Change in Hardening Modulus is a double (-inf,inf)
		/// </summary>
		[DisplayProperty("Hy - Change in Hardening Modulus", "(-inf,inf)", LORRAVIA.Unit.UnitType.UNITLESS, "ChangeInHardeningModulus")]
		public double ChangeInHardeningModulus {
			get {
				return _changeInHardeningModulus;
			}
			set {
				if (_changeInHardeningModulus != value) {
					double _old = _changeInHardeningModulus;
					_changeInHardeningModulus = value;
					RaisePropertyChanged("ChangeInHardeningModulus", _old, value);
				}
			}
		}

		/// <summary>
		/// Psi0 - Initial State Parameter is a double (-inf,inf)
		/// </summary>
		[DisplayProperty("Psi0 - Initial State Parameter", "(-inf,inf)", LORRAVIA.Unit.UnitType.UNITLESS, "InitialStateParameter")]
		public double InitialStateParameter {
			get {
				return _initialStateParameter;
			}
			set {
				if (_initialStateParameter != value) {
					double _old = _initialStateParameter;
					_initialStateParameter = value;
					RaisePropertyChanged("InitialStateParameter", _old, value);
				}
			}
		}

		/// <summary>
		/// Gamma - Altitude of CSL at 1 kPa is a double [0,inf)
		/// </summary>
		[DisplayProperty("Gamma - Altitude of CSL at 1 kPa", "[0,inf)", LORRAVIA.Unit.UnitType.UNITLESS, "AltitudeOfCSLAt1kpa")]
		public double AltitudeOfCSLAt1kpa {
			get {
				return _altitudeOfCSLAt1kpa;
			}
			set {
				if (_altitudeOfCSLAt1kpa != value) {
					double _old = _altitudeOfCSLAt1kpa;
					_altitudeOfCSLAt1kpa = value;
					RaisePropertyChanged("AltitudeOfCSLAt1kpa", _old, value);
				}
			}
		}

		/// <summary>
		/// Initial Consolidation Condition
		/// </summary>
		[DisplayProperty("Initial Consolidation Condition", "InitialConsolidationCondition")]
		[ResettingProperty()]
		[ComboProperty(typeof(eNorsandInitialConsolidationType))]
		public eNorsandInitialConsolidationType InitialConsolidationCondition {
			// Switching this value swaps OverConsolidationRatio for InitialMeanStress in
			// buildTree. Both values are kept, cloned and saved whichever is chosen.
			get {
				return _initialConsolidationCondition;
			}
			set {
				if (_initialConsolidationCondition != value) {
					var old = _initialConsolidationCondition;
					_initialConsolidationCondition = value;
					RaisePropertyChanged("InitialConsolidationCondition", old, value);
				}
			}
		}

		/// <summary>
		/// OCR
		/// </summary>
		[DisplayProperty("OCR", "[1,inf)", LORRAVIA.Unit.UnitType.UNITLESS, "OverConsolidationRatio")]
		public double OverConsolidationRatio {
			// Shown by buildTree only under OVERCONSOLIDATION_RATIO, and left unchanged by
			// ConvertToUnit.
			get {
				return _overConsolidationRatio;
			}
			set {
				if (_overConsolidationRatio != value) {
					var old = _overConsolidationRatio;
					_overConsolidationRatio = value;
					RaisePropertyChanged("OverConsolidationRatio", old, value);
				}
			}
		}

		/// <summary>
		/// Initial mean stress is a double [0,inf)
		/// </summary>
		[DisplayProperty("Initial Mean Stress", "[0,inf)", LORRAVIA.Unit.UnitType.PRESSURE, "InitialMeanStress")]
		public double InitialMeanStress {
			// Shown only under INITIAL_MEAN_STRESS, but cloned, saved and unit-converted in every
			// case.
			get {
				return _initialMeanStress;
			}
			set {
				if (_initialMeanStress != value) {
					double _old = _initialMeanStress;
					_initialMeanStress = value;
					RaisePropertyChanged("InitialMeanStress", _old, value);
				}
			}
		}

		/// <summary>
		/// Cap Softening
		/// </summary>
		[DisplayProperty("Cap Softening", "CapSoftening")]
		[ResettingProperty()]
		public bool CapSoftening {
			// When true, buildTree adds FluidBulkModulus directly after this node.
			get {
				return _capSoftening;
			}
			set {
				if (_capSoftening != value) {
					var old = _capSoftening;
					_capSoftening = value;
					RaisePropertyChanged("CapSoftening", old, value);
				}
			}
		}

		/// <summary>
		/// Fluid Bulk Modulus is a double (0,inf)
		/// </summary>
		[DisplayProperty("Fluid Bulk Modulus", "(0,inf)", LORRAVIA.Unit.UnitType.PRESSURE, "FluidBulkModulus")]
		public double FluidBulkModulus {
			// A pressure, so ConvertToUnit rescales it together with the initial mean stress.
			get {
				return _fluidBulkModulus;
			}
			set {
				if (_fluidBulkModulus != value) {
					double old = _fluidBulkModulus;
					_fluidBulkModulus = value;
					RaisePropertyChanged("FluidBulkModulus", old, value);
				}
			}
		}
		#endregion

		#region trees

		public override LORRAVIA.RFCPropertyTree buildTree(IStagedProject proj) {
			// For a project that is not an RS3Project, the returned tree has no nodes, not even
			// the unsaturated soil subtree.
			if (!(proj is RS3Project rs3Proj)) {
				return new LORRAVIA.RFCPropertyTree(this);
			}
			var tree = new LORRAVIA.RFCPropertyTree(this);
			tree.AddNodeToRoot("CriticalFrictionRatio", LORRAVIA.eRFCPropertyTreeFilters.NONE);
			tree.AddNodeToRoot("SlopeOfCSL", LORRAVIA.eRFCPropertyTreeFilters.NONE);
			tree.AddNodeToRoot("PlasticHardeningModulus", LORRAVIA.eRFCPropertyTreeFilters.NONE);
			tree.AddNodeToRoot("DilationCoefficient", LORRAVIA.eRFCPropertyTreeFilters.NONE);
			tree.AddNodeToRoot("VolumetricCouplingCoefficient", LORRAVIA.eRFCPropertyTreeFilters.NONE);
			tree.AddNodeToRoot("ChangeInHardeningModulus", LORRAVIA.eRFCPropertyTreeFilters.NONE);
			tree.AddNodeToRoot("InitialStateParameter", LORRAVIA.eRFCPropertyTreeFilters.NONE);
			tree.AddNodeToRoot("AltitudeOfCSLAt1kpa", LORRAVIA.eRFCPropertyTreeFilters.NONE);
			tree.AddNodeToRoot("InitialConsolidationCondition", LORRAVIA.eRFCPropertyTreeFilters.NONE);
			// Exactly one of the two consolidation inputs is shown; any condition other than
			// OVERCONSOLIDATION_RATIO falls to the else branch.
			if (InitialConsolidationCondition == eNorsandInitialConsolidationType.OVERCONSOLIDATION_RATIO) {
				tree.AddNodeToRoot("OverConsolidationRatio", LORRAVIA.eRFCPropertyTreeFilters.NONE);
			} else { // must be initial mean stress
				tree.AddNodeToRoot("InitialMeanStress", LORRAVIA.eRFCPropertyTreeFilters.NONE);
			}
			tree.AddNodeToRoot("CapSoftening", LORRAVIA.eRFCPropertyTreeFilters.NONE);
			if (CapSoftening) {
				tree.AddNodeToRoot("FluidBulkModulus", LORRAVIA.eRFCPropertyTreeFilters.NONE);
			}
			// Unsaturated soil properties are added last, as a subtree of their own.
			tree.AddSubTreeToRoot(UnsaturatedSoil.buildTree(proj));
			return tree;
		}

		#endregion

		#region data members
		// Data members

		double _criticalFrictionRatio, _slopeOfCSL, _plasticHardeningModulus, _dilationCoefficient, _volumetricCouplingCoefficient, _changeInHardeningModulus, _initialStateParameter;
		/// <summary>
		/// Like the constants declared above it, this is written directly by fromXML, bypassing the
		/// setter's change event.
		/// </summary>
		double _altitudeOfCSLAt1kpa;

		/// <summary>
		/// Starts as OVERCONSOLIDATION_RATIO, the enum's zero value, until restoreDefaults or
		/// fromXML sets it.
		/// </summary>
		eNorsandInitialConsolidationType _initialConsolidationCondition;
		/// <summary>
		/// Both consolidation inputs are stored side by side; the condition only decides which one
		/// buildTree shows.
		/// </summary>
		double _overConsolidationRatio, _initialMeanStress;
		bool _capSoftening;
		double _fluidBulkModulus;
		#endregion
	}
}
