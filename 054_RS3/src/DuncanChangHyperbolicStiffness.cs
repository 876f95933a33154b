/*
 * Stores the Duncan-Chang hyperbolic stiffness parameters for one material, together with
 * defaults, cloning, XML persistence, unit conversion and a property tree. Each property setter
 * raises a change event only when the new value differs. Each matching AtStage method scales the
 * stored value by a per-stage factor taken from the material. A Poisson's ratio source switch
 * decides whether the Poisson's ratio or the bulk modulus pair is active. The inactive values read
 * as 0 through their properties but keep their stored values, and clone, restoreDefaults and the
 * XML code reach them through the fields.
 */
using LORRAVIA;
using System;
using System.ComponentModel;

namespace RS3
{
	public class DuncanChangHyperbolicStiffness : MaterialStiffness
	{
		/// <summary>
		/// Selects whether PoissonsRatio or the BulkModulusNumber and BulkModulusExponentM pair is
		/// active. Each Description attribute gives a display label for its choice.
		/// </summary>
		public enum PoissonsRatioType
		{
			[Description("Constant")]
			CONSTANT,
			[Description("Stress Dependent")]
			STRESS_DEPENDENT
		}
		private double _modulusNumber;
		private double _modulusExponentN;
		private double _failureRatioRF;
		private double _unloadingModulusNumber;
		private double _atmosphericPressure;
		private PoissonsRatioType _poissonsRatioSource;
		private double _poissonsRatio;
		private double _bulkModulusNumber;
		private double _bulkModulusExponentM;

		public DuncanChangHyperbolicStiffness(MaterialData m) : base(m)
		{

		}
		/// <summary>
		/// Builds a copy for material m. The Poisson's ratio and bulk values go through the fields
		/// because their getters return 0 for the inactive source. For example, with source
		/// STRESS_DEPENDENT and a stored ratio of 0.25, PoissonsRatio reads 0 while the field
		/// copies 0.25.
		/// </summary>
		public override MaterialStiffness clone(MaterialData m)
		{
			DuncanChangHyperbolicStiffness cloned = new DuncanChangHyperbolicStiffness(m);
			cloned.copyBasePropertiesForClone(this);
			cloned.ModulusNumber = ModulusNumber;
			cloned.ModulusExponentN = ModulusExponentN;
			cloned.FailureRatioRF = FailureRatioRF;
			cloned._poissonsRatio = _poissonsRatio;
			cloned.UnloadingModulusNumber = UnloadingModulusNumber;
			cloned.AtmosphericPressure = AtmosphericPressure;
			cloned.PoissonRatioSource = PoissonRatioSource;
			cloned._bulkModulusNumber = _bulkModulusNumber;
			cloned._bulkModulusExponentM = _bulkModulusExponentM;
			return cloned;
		}
		/// <summary>
		/// Resets every parameter to a fixed default; only the atmospheric pressure depends on the
		/// unit system, being converted through units. The Poisson's ratio and bulk values are set
		/// on the fields, so no change events are raised for them.
		/// </summary>
		public override void restoreDefaults(Units units)
		{
			ModulusNumber = 600;
			ModulusExponentN = 0.7;
			UnloadingModulusNumber = 600;
			FailureRatioRF = 0.9;
			AtmosphericPressure = units.convert_pressure(0.1013, 6);
			PoissonRatioSource = PoissonsRatioType.CONSTANT;
			_poissonsRatio = 0.25;
			_bulkModulusNumber = 500;
			_bulkModulusExponentM = 0.5;
		}
		/// <summary>
		/// Writes the fields rather than the properties, so the Poisson's ratio and the bulk pair
		/// are both saved whichever source is active. The enum is stored as its int value.
		/// </summary>
		public override XObjectElement toXML(XObjectElement xStiffness, XDocumentWithMetadata xDoc)
		{
			base.toXML(xStiffness, xDoc);
			xStiffness.Item("ModulusNumber", _modulusNumber);
			xStiffness.Item("ModulusExponentN", _modulusExponentN);
			xStiffness.Item("FailureRatioRF", _failureRatioRF);
			xStiffness.Item("UnloadingModulusNumber", _unloadingModulusNumber);
			xStiffness.Item("AtmosphericPressure", _atmosphericPressure);
			xStiffness.Item("PoissonsRatioSource", (int)_poissonsRatioSource);
			xStiffness.Item("PoissonsRatio", _poissonsRatio);
			xStiffness.Item("BulkModulusNumber", _bulkModulusNumber);
			xStiffness.Item("BulkModulusExponentM", _bulkModulusExponentM);

			return xStiffness;
		}
		/// <summary>
		/// Each read passes the current field as the fallback, so a missing element leaves that
		/// value unchanged. Values go straight into the fields, so no change events fire while
		/// loading.
		/// </summary>
		public override void fromXML(XObjectElement xStiffness, XDocumentWithMetadata xDoc)
		{
			base.fromXML(xStiffness, xDoc);
			_modulusNumber = xStiffness.Item("ModulusNumber", _modulusNumber);
			_modulusExponentN = xStiffness.Item("ModulusExponentN", _modulusExponentN);
			_failureRatioRF = xStiffness.Item("FailureRatioRF", _failureRatioRF);
			_unloadingModulusNumber = xStiffness.Item("UnloadingModulusNumber", _unloadingModulusNumber);
			_atmosphericPressure = xStiffness.Item("AtmosphericPressure", _atmosphericPressure);
			_poissonsRatioSource = (PoissonsRatioType)xStiffness.Item("PoissonsRatioSource", (int)_poissonsRatioSource);
			_poissonsRatio = xStiffness.Item("PoissonsRatio", _poissonsRatio);
			_bulkModulusNumber = xStiffness.Item("BulkModulusNumber", _bulkModulusNumber);
			_bulkModulusExponentM = xStiffness.Item("BulkModulusExponentM", _bulkModulusExponentM);
		}

		/// <summary>
		/// Only the atmospheric pressure carries a unit. Every other parameter is declared UNITLESS
		/// in its DisplayProperty, so none of them is converted.
		/// </summary>
		public override void ConvertToUnit(Units oldUnit, Units newUnit)
		{
			AtmosphericPressure = Units.SpecialConversions(_atmosphericPressure, oldUnit, newUnit, Unit.UnitType.PRESSURE);
		}

		/// <summary>
		/// The range string uses interval notation: (0,inf) excludes 0, and FailureRatioRF's (0,1]
		/// allows 1 but not 0.
		/// </summary>
		[DisplayProperty("Modulus Number", "(0,inf)", Unit.UnitType.UNITLESS, "ModulusNumber")]
		public double ModulusNumber
		{
			get { return _modulusNumber; }
			set
			{
				if (_modulusNumber != value)
				{
					double oldValue = _modulusNumber;
					_modulusNumber = value;
					RaisePropertyChanged("ModulusNumber", oldValue, value);
				}
			}
		}
		/// <summary>
		/// Returns the plain value when the material is not staged at s; otherwise it multiplies by
		/// that stage's factor, e.g. 600 with a factor of 0.5 gives 300. The other AtStage methods
		/// follow the same rule with their own factor.
		/// </summary>
		public double ModulusNumberAtStage(Stage s)
		{
			if (!IsStaged(s))
				return _modulusNumber;
			return _modulusNumber * material.StageFactors[s].DuncanChang_ModulusNumber;
		}

		[DisplayProperty("Modulus exp.(n)", "(0,inf)", Unit.UnitType.UNITLESS, "ModulusExponentN")]
		public double ModulusExponentN
		{
			get { return _modulusExponentN; }
			set
			{
				if (_modulusExponentN != value)
				{
					double oldValue = _modulusExponentN;
					_modulusExponentN = value;
					RaisePropertyChanged("ModulusExponentN", oldValue, value);
				}
			}
		}
		public double ModulusExponentNAtStage(Stage s)
		{
			if (!IsStaged(s))
				return _modulusExponentN;
			return _modulusExponentN * material.StageFactors[s].DuncanChang_ModulusExp;
		}

		[DisplayProperty("Failure Ratio (Rf)", "(0,1]", Unit.UnitType.UNITLESS, "FailureRatioRF")]
		public double FailureRatioRF
		{
			get { return _failureRatioRF; }
			set
			{
				if (_failureRatioRF != value)
				{
					double oldValue = _failureRatioRF;
					_failureRatioRF = value;
					RaisePropertyChanged("FailureRatioRF", oldValue, value);
				}
			}
		}
		public double FailureRatioRFAtStage(Stage s)
		{
			if (!IsStaged(s))
				return _failureRatioRF;
			return _failureRatioRF * material.StageFactors[s].DuncanChang_FailureRatio;
		}

		[DisplayProperty("Unloading Modulus Number", "(0,inf)", Unit.UnitType.UNITLESS, "UnloadingModulusNumber")]
		public double UnloadingModulusNumber
		{
			get { return _unloadingModulusNumber; }
			set
			{
				if (_unloadingModulusNumber != value)
				{
					double oldValue = _unloadingModulusNumber;
					_unloadingModulusNumber = value;
					RaisePropertyChanged("UnloadingModulusNumber", oldValue, value);
				}
			}
		}
		public double UnloadingModulusNumberAtStage(Stage s)
		{
			if (!IsStaged(s))
				return _unloadingModulusNumber;
			return _unloadingModulusNumber * material.StageFactors[s].DuncanChang_UnloadingModulusNumber;
		}

		[DisplayProperty("Atmospheric Pressure", "(0,inf)", Unit.UnitType.PRESSURE, "AtmosphericPressure")]
		public double AtmosphericPressure
		{
			get { return _atmosphericPressure; }
			set
			{
				if (_atmosphericPressure != value)
				{
					double oldValue = _atmosphericPressure;
					_atmosphericPressure = value;
					RaisePropertyChanged("AtmosphericPressure", oldValue, value);
				}
			}
		}
		public double AtmosphericPressureAtStage(Stage s)
		{
			if (!IsStaged(s))
				return _atmosphericPressure;
			return _atmosphericPressure * material.StageFactors[s].DuncanChang_AtmosphericPressure;
		}

		[DisplayProperty("Poisson's Ratio Type", "PoissonRatioSource"), ComboProperty(typeof(PoissonsRatioType))]
		[ResettingProperty]
		public PoissonsRatioType PoissonRatioSource
		{
			get { return _poissonsRatioSource; }
			set
			{
				if (_poissonsRatioSource != value)
				{
					PoissonsRatioType oldValue = _poissonsRatioSource;
					_poissonsRatioSource = value;
					// After the event for the source itself, change events are raised for the
					// three dependent properties, because their getters switch between 0 and the
					// stored value when the source changes.
					RaisePropertyChanged("PoissonRatioSource", oldValue, value);
					RaisePropertyChanged("PoissonsRatio");
					RaisePropertyChanged("BulkModulusNumber");
					RaisePropertyChanged("BulkModulusExponentM");
				}
			}
		}

		[DisplayProperty("Poisson's Ratio", "[0,0.5)", Unit.UnitType.UNITLESS, "PoissonsRatio")]
		public double PoissonsRatio
		{
			// Reads as 0 unless the source is CONSTANT. The setter still stores the value, so it
			// reappears once the source switches back.
			get
			{
				double rVal = 0;
				if (PoissonRatioSource == PoissonsRatioType.CONSTANT)
					rVal = _poissonsRatio;
				return rVal;
			}
			set
			{
				if (value != _poissonsRatio)
				{
					double oldValue = _poissonsRatio;
					_poissonsRatio = value;
					RaisePropertyChanged("PoissonsRatio", oldValue, value);
				}
			}
		}
		/// <summary>
		/// Reads the field, not the property, so it scales the stored ratio even when the source is
		/// STRESS_DEPENDENT and PoissonsRatio reads 0.
		/// </summary>
		public double PoissonsRatioAtStage(Stage s)
		{
			if (!IsStaged(s))
				return _poissonsRatio;
			return _poissonsRatio * material.StageFactors[s].DuncanChang_PoissonsRatio;
		}

		[DisplayProperty("Bulk Modulus Number", "(0,inf)", Unit.UnitType.UNITLESS, "BulkModulusNumber")]
		public double BulkModulusNumber
		{
			// Reads as 0 unless the source is STRESS_DEPENDENT, the reverse of PoissonsRatio;
			// BulkModulusExponentM follows the same rule.
			get
			{
				double rVal = 0;
				if (PoissonRatioSource == PoissonsRatioType.STRESS_DEPENDENT)
					rVal = _bulkModulusNumber;
				return rVal;
			}
			set
			{
				if (value != _bulkModulusNumber)
				{
					double oldValue = _bulkModulusNumber;
					_bulkModulusNumber = value;
					RaisePropertyChanged("BulkModulusNumber", oldValue, value);
				}
			}
		}
		public double BulkModulusNumberAtStage(Stage s)
		{
			if (!IsStaged(s))
				return _bulkModulusNumber;
			return _bulkModulusNumber * material.StageFactors[s].DuncanChang_BulkModulusNumber;
		}

		[DisplayProperty("Bulk Modulus exp.(m)", "[0,1]", Unit.UnitType.UNITLESS, "BulkModulusExponentM")]
		public double BulkModulusExponentM
		{
			get
			{
				double rVal = 0;
				if (PoissonRatioSource == PoissonsRatioType.STRESS_DEPENDENT)
					rVal = _bulkModulusExponentM;
				return rVal;
			}
			set
			{
				if (value != _bulkModulusExponentM)
				{
					double oldValue = _bulkModulusExponentM;
					_bulkModulusExponentM = value;
					RaisePropertyChanged("BulkModulusExponentM", oldValue, value);
				}
			}
		}
		public double BulkModulusExponentMAtStage(Stage s)
		{
			if (!IsStaged(s))
				return _bulkModulusExponentM;
			return _bulkModulusExponentM * material.StageFactors[s].DuncanChang_BulkModulusExp;
		}

		/// <summary>
		/// Does nothing: this class keeps a single parameter set rather than separate loading and
		/// unloading sets, so there is nothing to copy.
		/// </summary>
		public override void CopyLoadingToUnloading(MaterialStiffness fileStiff)
		{
		}

		/// <summary>
		/// Adds nodes by property name in display order. After the source node it adds either the
		/// bulk modulus pair or the Poisson's ratio, matching whichever getter is nonzero for the
		/// current source.
		/// </summary>
		public override RFCPropertyTree buildTree(IStagedProject proj)
		{
			var tree = new RFCPropertyTree(this);
			tree.AddNodeToRoot("ModulusNumber");
			tree.AddNodeToRoot("PoissonRatioSource");
			if (PoissonRatioSource == PoissonsRatioType.STRESS_DEPENDENT)
			{
				tree.AddNodeToRoot("BulkModulusNumber");
				tree.AddNodeToRoot("BulkModulusExponentM");
			}
			else
				tree.AddNodeToRoot("PoissonsRatio");
            tree.AddNodeToRoot("ModulusExponentN");
            tree.AddNodeToRoot("AtmosphericPressure");
            tree.AddNodeToRoot("FailureRatioRF");
            tree.AddNodeToRoot("UnloadingModulusNumber");
			return tree;
		}
	}
}
