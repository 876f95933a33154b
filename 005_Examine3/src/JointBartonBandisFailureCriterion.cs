/*
 * Holds a joint failure criterion's compressive strength, roughness coefficient, residual friction
 * angle and residual-strength flag, and its setters raise change events with old and new values.
 * It also supplies the property tree, cloning, pressure unit conversion, XML persistence and
 * defaults declared by the base criterion type.
 */
using LORRAVIA;

namespace Examine3
{
	public class JointBartonBandisFailureCriterion : JointFailureCriterion
	{
		private double _compressiveStrength;
		private double _roughnessCoefficient;
		private double _residualFrictionAngle;
		private bool _useResidualStrength;

		/// <summary>
		/// The range string is display metadata only; the setter itself accepts any value,
		/// including negatives.
		/// </summary>
		[DisplayProperty("Compressive Strength", "[0,inf)", LORRAVIA.Unit.UnitType.PRESSURE, "CompressiveStrength")]
		public double CompressiveStrength
		{
			get
			{
				return _compressiveStrength;
			}
			set
			{
				if (_compressiveStrength != value)
				{
					double oldValue = _compressiveStrength;
					_compressiveStrength = value;
					RaisePropertyChanged("CompressiveStrength", oldValue, value);
				}
			}
		}
		[DisplayProperty("Roughness Coefficient", "[0,20]", LORRAVIA.Unit.UnitType.UNITLESS, "RoughnessCoefficient")]
		public double RoughnessCoefficient
		{
			get
			{
				return _roughnessCoefficient;
			}
			set
			{
				if (_roughnessCoefficient != value)
				{
					double oldValue = _roughnessCoefficient;
					_roughnessCoefficient = value;
					RaisePropertyChanged("RoughnessCoefficient", oldValue, value);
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
		[DisplayProperty("Use Residual Strength", "UseResidualStrength")]
		public bool UseResidualStrength
		{
			get
			{
				return _useResidualStrength;
			}
			set
			{
				if (_useResidualStrength != value)
				{
					_useResidualStrength = value;
					// The field already holds the new value here, so the old value is passed as
					// its negation.
					RaisePropertyChanged("UseResidualStrength", !_useResidualStrength, _useResidualStrength);
				}
			}
		}

		public JointBartonBandisFailureCriterion(JointData parentData) : base(parentData)
		{

		}

		/// <summary>
		/// Lists the displayed properties in display order; FailureCriterionType is not declared in
		/// this class.
		/// </summary>
		public override RFCPropertyTree buildTree(IStagedProject proj)
		{
			var tree = new RFCPropertyTree(this);
			tree.AddNodeToRoot("FailureCriterionType");
			tree.AddNodeToRoot("CompressiveStrength");
			tree.AddNodeToRoot("RoughnessCoefficient");
			tree.AddNodeToRoot("ResidualFrictionAngle");
			tree.AddNodeToRoot("UseResidualStrength");
			return tree;
		}

		/// <summary>
		/// The copy goes through a fresh instance's setters bound to parentData. It raises change
		/// events for every value that differs from that instance's initial values.
		/// </summary>
		public override JointFailureCriterion clone(JointData parentData)
		{
			return new JointBartonBandisFailureCriterion(parentData)
			{
				CompressiveStrength = CompressiveStrength,
				RoughnessCoefficient = RoughnessCoefficient,
				ResidualFrictionAngle = ResidualFrictionAngle,
				UseResidualStrength = UseResidualStrength
			};
		}

		/// <summary>
		/// Only the compressive strength is a pressure. The roughness coefficient is unitless and
		/// the friction angle is an angle, so neither changes here.
		/// </summary>
		public override void ConvertToUnit(LORRAVIA.Units oldUnit, LORRAVIA.Units newUnit)
		{
			CompressiveStrength = LORRAVIA.Units.SpecialConversions(_compressiveStrength, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
		}

		/// <summary>
		/// Values go through the setters, so loading raises change events for each value that
		/// differs from the current one.
		/// </summary>
		public override void fromXML(XObjectElement xElement, XDocumentWithMetadata xDoc)
		{
			CompressiveStrength = xElement.Item("CompressiveStrength", _compressiveStrength);
			RoughnessCoefficient = xElement.Item("RoughnessCoefficient", _roughnessCoefficient);
			ResidualFrictionAngle = xElement.Item("ResidualFrictionAngle", _residualFrictionAngle);
			UseResidualStrength = xElement.Item("UseResidualStrength", _useResidualStrength);
		}
		public override XObjectElement toXML(XObjectElement xElement, XDocumentWithMetadata xDoc)
		{
			xElement.Item("CompressiveStrength", _compressiveStrength);
			xElement.Item("RoughnessCoefficient", _roughnessCoefficient);
			xElement.Item("ResidualFrictionAngle", _residualFrictionAngle);
			xElement.Item("UseResidualStrength", _useResidualStrength);
			return xElement;
		}
		/// <summary>
		/// Only the compressive strength depends on the unit system. 9 sits inside the displayed
		/// [0,20] roughness range and 28 inside [0,90].
		/// </summary>
		public override void RestoreDefaults(LORRAVIA.Units units)
		{
			CompressiveStrength = units.convert_pressure(90, 4);
			RoughnessCoefficient = 9;
			ResidualFrictionAngle = 28;
			UseResidualStrength = false;
		}
	}
}
