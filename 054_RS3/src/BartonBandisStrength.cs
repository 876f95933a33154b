/*
 * Holds the Barton-Bandis joint-strength parameters (residual friction angle, JRC, JCS, dilation
 * angle and a residual-strength switch) for a material, with defaults, cloning, XML persistence,
 * unit conversion and a property tree. Each AtStage method returns the base value, or that value
 * scaled by the matching factor in material.StageFactors when IsStaged reports the stage as
 * staged. IsPlastic decides whether the residual group appears in the tree, and its override
 * notifies the two dependent properties. Unlike the public setters, restoreDefaults, fromXML and
 * ConvertToUnit write the fields directly and raise no per-parameter notifications.
 */
using System;
using LORRAVIA;

namespace RS3
{
	/// <summary>
	/// For material strength based on the Barton-Bandis model
	/// </summary>
	public class BartonBandisStrength : MaterialStrength
	{
		#region Internal Variables

		double _phiR;
		double _jrc;
		double _jcs;
		double _dilationAngle;
		bool _residualStrength;

		#endregion Internal Variables

		#region Public Methods

		public BartonBandisStrength(MaterialData m) : base(m)
		{
		}

		/// <summary>
		/// Deep clone of BartonBandisStrength.
		/// </summary>
		/// <param name="m"></param>
		/// <returns></returns>
		public override MaterialStrength internal_clone(MaterialData m)
		{
			// Copies through the setters, so each value that differs from the zero defaults raises
			// a notification on the new object before the unsaturated-soil settings are copied in.
			var bb = new BartonBandisStrength(m)
			{
				PhiR = PhiR,
				JRC = JRC,
				JCS = JCS,
				DilationAngle = DilationAngle,
				ResidualStrength = ResidualStrength
			};
			bb.UnsaturatedSoil.clone(UnsaturatedSoil);
			return bb;
		}

		/// <summary>
		/// Restores default values within the specified units.
		/// </summary>
		/// <param name="units"></param>
		public override void restoreDefaults(Units units)
		{
			// IsPlastic goes through its override and raises notifications, but the five
			// parameters are written straight to their fields, so nothing is raised for them;
			// JCS's default is converted into the given units, while PhiR's 30 is stored as is.
			IsPlastic = false;
			_phiR = 30.0;
			_jrc = 10.0;
			_jcs = units.convert_pressure(10000.0, 1);
			_dilationAngle = 0.0;
			_residualStrength = true;
			UnsaturatedSoil.restoreDefaults(units);
		}

		/// <summary>
		/// Saves BartonBandisStrength to the xStrength element.
		/// </summary>
		/// <param name="xStrength"></param>
		/// <param name="xDoc"></param>
		/// <returns></returns>
		public override XObjectElement toXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
		{
			base.toXML(xStrength, xDoc);
			xStrength.Item(nameof(PhiR), _phiR);
			xStrength.Item("JRC", _jrc);
			xStrength.Item("JCS", _jcs);
			// The dilation angle is stored under the key DilationRatio; fromXML reads the same
			// key, so changing either side alone would stop saved values from round-tripping.
			xStrength.Item("DilationRatio", _dilationAngle);
			xStrength.Item(nameof(ResidualStrength), _residualStrength);
			return xStrength;
		}

		/// <summary>
		/// Loads the data of BartonBandisStrength from the xStrength element.
		/// </summary>
		/// <param name="xStrength"></param>
		/// <param name="xDoc"></param>
		///
		public override void fromXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
		{
			// Reads the fields directly with the same keys toXML writes, so loading raises no
			// change notifications.
			base.fromXML(xStrength, xDoc);
			// First the regular properties
			_phiR = xStrength.Item(nameof(PhiR), _phiR);
			_jrc = xStrength.Item("JRC", _jrc);
			_jcs = xStrength.Item("JCS", _jcs);
			_dilationAngle = xStrength.Item("DilationRatio", _dilationAngle);
			_residualStrength = xStrength.Item("ResidualStrength", _residualStrength);
		}

		/// <summary>
		/// Converts PhiR as an angle and JCS as a pressure, writing the fields directly without
		/// notifications; the remaining values are not touched.
		/// </summary>
		public override void ConvertToUnit(Units oldUnit, Units newUnit)
		{
			_phiR = Units.SpecialConversions(_phiR, oldUnit, newUnit, LORRAVIA.Unit.UnitType.ANGLE, 3);
			_jcs = Units.SpecialConversions(_jcs, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
		}

		#endregion Public Methods

		#region Public Properties

		/// <summary>
		/// Toggling plasticity also notifies ResidualStrength and DilationAngle, because buildTree
		/// shows them only when IsPlastic is true; these extra notifications fire after the base
		/// setter even when the value did not change.
		/// </summary>
		public override bool IsPlastic
		{
			get => base.IsPlastic;
			set
			{
				base.IsPlastic = value;
				RaisePropertyChanged(nameof(ResidualStrength));
				RaisePropertyChanged(nameof(DilationAngle));
			}
		}

		/// <summary>
		/// LaTeX form of the strength criterion: shear strength from effective normal stress, JRC,
		/// JCS and PhiR.
		/// </summary>
		public override string Formula => @"\tau = \sigma'_{n}\tan\left\[JRC\log_{10}\left(JCS/\sigma'_{n}\right) + \phi_{r}\right\]";

		[DisplayProperty("Phi r", "[0,90)", LORRAVIA.Unit.UnitType.ANGLE, nameof(PhiR))]
		public double PhiR
		{
			get => _phiR;
			set
			{
				if (_phiR == value)
					return;
				var oldValue = _phiR;
				_phiR = value;
				RaisePropertyChanged(nameof(PhiR), oldValue, value);
			}
		}

		/// <summary>
		/// When IsStaged(s) is false the base value is returned; otherwise it is multiplied by that
		/// stage's factor. Example: PhiR 30 with a BartonBandis_FrictionAngle factor of 0.8 gives
		/// 24. JRCAtStage, JCSAtStage and DilationRatioAtStage follow the same pattern.
		/// </summary>
		public double PhiRAtStage(Stage s)
		{
			if (!IsStaged(s))
				return _phiR;
			return _phiR * material.StageFactors[s].BartonBandis_FrictionAngle;
		}

		[DisplayProperty("JRC", "[0,inf)", LORRAVIA.Unit.UnitType.UNITLESS, nameof(JRC))]
		public double JRC
		{
			get => _jrc;
			set
			{
				if (_jrc == value)
					return;
				var oldValue = _jrc;
				_jrc = value;
				RaisePropertyChanged(nameof(JRC), oldValue, value);
			}
		}

		public double JRCAtStage(Stage s)
		{
			if (!IsStaged(s))
				return _jrc;
			return _jrc * material.StageFactors[s].BartonBandis_JRC;
		}

		[DisplayProperty("JCS", "[0,inf)", LORRAVIA.Unit.UnitType.PRESSURE, nameof(JCS))]
		public double JCS
		{
			get => _jcs;
			set
			{
				if (_jcs == value)
					return;
				var oldValue = _jcs;
				_jcs = value;
				RaisePropertyChanged(nameof(JCS), oldValue, value);
			}
		}

		public double JCSAtStage(Stage s)
		{
			if (!IsStaged(s))
				return _jcs;
			return _jcs * material.StageFactors[s].BartonBandis_JCS;
		}

		[DisplayProperty("Dilation Angle", "[0,PhiR]", LORRAVIA.Unit.UnitType.ANGLE, nameof(DilationAngle))]
		public double DilationAngle
		{
			get => _dilationAngle;
			set
			{
				if (_dilationAngle == value)
					return;
				var oldValue = _dilationAngle;
				_dilationAngle = value;
				RaisePropertyChanged(nameof(DilationAngle), oldValue, value);
			}
		}

		/// <summary>
		/// Scales _dilationAngle by the stage's BartonBandis_DilationAngle factor.
		/// </summary>
		public double DilationRatioAtStage(Stage s)
		{
			if (!IsStaged(s))
				return _dilationAngle;
			return _dilationAngle * material.StageFactors[s].BartonBandis_DilationAngle;
		}

		[DisplayProperty("Residual Strength", "[0,1]", LORRAVIA.Unit.UnitType.UNITLESS, nameof(ResidualStrength))]
		public bool ResidualStrength
		{
			get => _residualStrength;
			set
			{
				if (_residualStrength.Equals(value))
					return;
				var oldValue = _residualStrength;
				_residualStrength = value;
				RaisePropertyChanged(nameof(ResidualStrength), oldValue, value);
			}
		}

		#endregion Public Properties
		#region Tree

		/// <summary>
		/// Only an RS3Project gets nodes; for any other project the tree is returned empty. The
		/// UseSSR child appears only when the project's SSR setting has SRF_is_on and CanSSR() is
		/// true, and the unsaturated-soil subtree is appended after the strength groups.
		/// </summary>
		public override RFCPropertyTree buildTree(IStagedProject proj)
		{
			var typedProject = proj as RS3Project;
			// Create tree
			RFCPropertyTree tree = new RFCPropertyTree(this);

			if (typedProject != null)
			{
				// Add basic properties to the root
				tree.AddNodeToRoot(nameof(IsPlastic), eRFCPropertyTreeFilters.NONE);

				// Create "Peak Strength" subtree
				var nIndex = tree.AddNodeToRoot("Peak Strength", eRFCPropertyTreeFilters.NONE);
				tree.AddNodeAsChild(nIndex, "PhiR", eRFCPropertyTreeFilters.NONE);
				tree.AddNodeAsChild(nIndex, "JRC", eRFCPropertyTreeFilters.NONE);
				tree.AddNodeAsChild(nIndex, "JCS", eRFCPropertyTreeFilters.NONE);

				// Create "Residual Strength" subtree
				if (IsPlastic)
				{
					var nIndexRes = tree.AddNodeToRoot("Residual Strength", eRFCPropertyTreeFilters.NONE);
					tree.AddNodeAsChild(nIndexRes, "DilationAngle", eRFCPropertyTreeFilters.NONE);
					tree.AddNodeAsChild(nIndexRes, "ResidualStrength", eRFCPropertyTreeFilters.NONE);

					// SSR yes/no
					if (typedProject.SSRSetting.SRF_is_on && CanSSR())
						tree.AddNodeAsChild(nIndexRes, "UseSSR", eRFCPropertyTreeFilters.NONE);
				}
				tree.AddSubTreeToRoot(UnsaturatedSoil.buildTree(proj));
			}
			return tree;
		}

		#endregion Tree
	}
}
