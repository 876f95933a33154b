/*
 * Holds a joint failure criterion's peak cohesion, friction angle and tensile strength, plus an
 * optional residual set switched on by DefineResidualValues. Setters raise change events with old
 * and new values. The flag decides which residual properties appear in the property tree, while
 * cloning, unit conversion and XML persistence handle all seven values regardless of it. Defaults
 * make the residual values equal the peak ones.
 */
using LORRAVIA;

namespace Examine3
{
	public class JointMohrCoulombFailureCriterion : JointFailureCriterion
	{
		private double _peakCohesion;
		private double _peakFrictionAngle;
		private double _peakTensileStrength;
		/// <summary>
		/// Controls only what buildTree shows; the residual fields keep their values and are still
		/// converted and saved while it is false.
		/// </summary>
		private bool _defineResidualValues;
		private double _residualCohesion;
		private double _residualFrictionAngle;
		private double _residualTensileStrength;

		[DisplayProperty("Peak Cohesion", "[0,inf)", LORRAVIA.Unit.UnitType.PRESSURE, "PeakCohesion")]
		public double PeakCohesion
		{
			get
			{
				return _peakCohesion;
			}
			set
			{
				if (_peakCohesion != value)
				{
					double oldValue = _peakCohesion;
					_peakCohesion = value;
					RaisePropertyChanged("PeakCohesion", oldValue, value);
				}
			}
		}
		[DisplayProperty("Peak Friction Angle", "[0,90]", LORRAVIA.Unit.UnitType.ANGLE, "PeakFrictionAngle")]
		public double PeakFrictionAngle
		{
			get
			{
				return _peakFrictionAngle;
			}
			set
			{
				if (_peakFrictionAngle != value)
				{
					double oldValue = _peakFrictionAngle;
					_peakFrictionAngle = value;
					RaisePropertyChanged("PeakFrictionAngle", oldValue, value);
				}
			}
		}
		[DisplayProperty("Peak Tensile Strength", "[0,inf)", LORRAVIA.Unit.UnitType.PRESSURE, "PeakTensileStrength")]
		public double PeakTensileStrength
		{
			get
			{
				return _peakTensileStrength;
			}
			set
			{
				if (_peakTensileStrength != value)
				{
					double oldValue = _peakTensileStrength;
					_peakTensileStrength = value;
					RaisePropertyChanged("PeakTensileStrength", oldValue, value);
				}
			}
		}

		[DisplayProperty("Define Residual Values", "DefineResidualValues")]
		[ResettingProperty]
		public bool DefineResidualValues
		{
			get
			{
				return _defineResidualValues;
			}
			set
			{
				// The field is updated before the notification, so the old value is passed as the
				// negated new value.
				if (_defineResidualValues != value)
				{
					_defineResidualValues = value;
					RaisePropertyChanged("DefineResidualValues", !_defineResidualValues, _defineResidualValues);
				}
			}
		}
		[DisplayProperty("Residual Cohesion", "[0,inf)", LORRAVIA.Unit.UnitType.PRESSURE, "ResidualCohesion")]
		public double ResidualCohesion
		{
			get
			{
				return _residualCohesion;
			}
			set
			{
				if (_residualCohesion != value)
				{
					double oldValue = _residualCohesion;
					_residualCohesion = value;
					RaisePropertyChanged("ResidualCohesion", oldValue, value);
				}
			}
		}
		[DisplayProperty("Residual Friction Angle", "[0,90]", LORRAVIA.Unit.UnitType.ANGLE, "ResidualFrictionAngle")]
		public double ResidualFrictionAngle
		{
			get
			{
				return _residualFrictionAngle;
			}
			set
			{
				if (_residualFrictionAngle != value)
				{
					double oldValue = _residualFrictionAngle;
					_residualFrictionAngle = value;
					RaisePropertyChanged("ResidualFrictionAngle", oldValue, value);
				}
			}
		}
		[DisplayProperty("Residual Tensile Strength", "[0,inf)", LORRAVIA.Unit.UnitType.PRESSURE, "ResidualTensileStrength")]
		public double ResidualTensileStrength
		{
			get
			{
				return _residualTensileStrength;
			}
			set
			{
				if (_residualTensileStrength != value)
				{
					double oldValue = _residualTensileStrength;
					_residualTensileStrength = value;
					RaisePropertyChanged("ResidualTensileStrength", oldValue, value);
				}
			}
		}

		public JointMohrCoulombFailureCriterion(JointData parentData) : base(parentData)
		{

		}

		/// <summary>
		/// Built from the flag's value at call time, so the three residual entries appear only if
		/// DefineResidualValues was true when the tree was built. They follow the flag in display
		/// order.
		/// </summary>
		public override RFCPropertyTree buildTree(IStagedProject proj)
		{
			var tree = new RFCPropertyTree(this);
			tree.AddNodeToRoot("FailureCriterionType");
			tree.AddNodeToRoot("PeakCohesion");
			tree.AddNodeToRoot("PeakFrictionAngle");
			tree.AddNodeToRoot("PeakTensileStrength");
			tree.AddNodeToRoot("DefineResidualValues",
				new RFCPropertyNotFilter(eRFCPropertyTreeFilters.NONE));
			if (DefineResidualValues)
			{
				tree.AddNodeToRoot("ResidualCohesion");
				tree.AddNodeToRoot("ResidualFrictionAngle");
				tree.AddNodeToRoot("ResidualTensileStrength");
			}
			return tree;
		}

		/// <summary>
		/// Every value is copied through the new instance's setters, including residual values
		/// while DefineResidualValues is false. Switching the flag on in the copy therefore shows
		/// the same residuals as the source.
		/// </summary>
		public override JointFailureCriterion clone(JointData parentData)
		{
			return new JointMohrCoulombFailureCriterion(parentData)
			{
				PeakCohesion = PeakCohesion,
				PeakFrictionAngle = PeakFrictionAngle,
				PeakTensileStrength = PeakTensileStrength,
				DefineResidualValues = DefineResidualValues,
				ResidualCohesion = ResidualCohesion,
				ResidualFrictionAngle = ResidualFrictionAngle,
				ResidualTensileStrength = ResidualTensileStrength
			};
		}

		/// <summary>
		/// Peak and residual cohesion and tensile strength are pressures and are converted; the two
		/// friction angles are left alone. Residual values are converted even when not defined, so
		/// they are already in the current unit if the flag is later turned on.
		/// </summary>
		public override void ConvertToUnit(LORRAVIA.Units oldUnit, LORRAVIA.Units newUnit)
		{
			PeakCohesion = LORRAVIA.Units.SpecialConversions(_peakCohesion, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
			PeakTensileStrength = LORRAVIA.Units.SpecialConversions(_peakTensileStrength, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
			ResidualCohesion = LORRAVIA.Units.SpecialConversions(_residualCohesion, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
			ResidualTensileStrength = LORRAVIA.Units.SpecialConversions(_residualTensileStrength, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
		}

		/// <summary>
		/// Reads through the setters, so each changed value raises an event. Residual values are
		/// read whatever the stored flag says.
		/// </summary>
		public override void fromXML(XObjectElement xElement, XDocumentWithMetadata xDoc)
		{
			PeakCohesion = xElement.Item("PeakCohesion", _peakCohesion);
			PeakFrictionAngle = xElement.Item("PeakFrictionAngle", _peakFrictionAngle);
			PeakTensileStrength = xElement.Item("PeakTensileStrength", _peakTensileStrength);
			DefineResidualValues = xElement.Item("DefineResidualValues", _defineResidualValues);
			ResidualCohesion = xElement.Item("ResidualCohesion", _residualCohesion);
			ResidualFrictionAngle = xElement.Item("ResidualFrictionAngle", _residualFrictionAngle);
			ResidualTensileStrength = xElement.Item("ResidualTensileStrength", _residualTensileStrength);
		}
		/// <summary>
		/// Writes all seven values under the same names fromXML reads, whether or not residual
		/// values are defined.
		/// </summary>
		public override XObjectElement toXML(XObjectElement xElement, XDocumentWithMetadata xDoc)
		{
			xElement.Item("PeakCohesion", _peakCohesion);
			xElement.Item("PeakFrictionAngle", _peakFrictionAngle);
			xElement.Item("PeakTensileStrength", _peakTensileStrength);
			xElement.Item("DefineResidualValues", _defineResidualValues);
			xElement.Item("ResidualCohesion", _residualCohesion);
			xElement.Item("ResidualFrictionAngle", _residualFrictionAngle);
			xElement.Item("ResidualTensileStrength", _residualTensileStrength);
			return xElement;
		}
		/// <summary>
		/// Order matters: the residual values are copied from the peak ones only after those are
		/// set. This gives a residual friction angle of 35, and residual cohesion and tensile
		/// strength equal to the converted zero pressure.
		/// </summary>
		public override void RestoreDefaults(LORRAVIA.Units units)
		{
			PeakCohesion = units.convert_pressure(0, 4);
			PeakFrictionAngle = 35;
			PeakTensileStrength = units.convert_pressure(0, 4);
			DefineResidualValues = false;
			ResidualCohesion = PeakCohesion;
			ResidualFrictionAngle = PeakFrictionAngle;
			ResidualTensileStrength = PeakTensileStrength;
		}
	}
}
