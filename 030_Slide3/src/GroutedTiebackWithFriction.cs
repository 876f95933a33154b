/*
 * Extends the grouted tieback bolt with four pullout properties: adhesion (pressure), friction
 * angle, grout diameter (length) and a shear strength model choice. Copy, defaults, XML and unit
 * conversion each call the GroutedTieback version first and then apply the four added fields. That
 * order matters, because a base call made afterwards could overwrite them. Each setter raises a
 * change notification carrying the old and new value only when the value really differs. The
 * property tree starts from buildBasicTree rather than the base tree, so this class lays out every
 * group itself.
 */
using LORRAVIA;
using System.ComponentModel;

namespace Slide3
{
	public class GroutedTiebackWithFriction : GroutedTieback, IAdhesion, IFrictionAngle
	{
		private double _adhesion;
		private double _frictionAngle;
		private BoltShearStrengthModel _shearStrengthModel;
		private double _groutDiameter;

		public GroutedTiebackWithFriction()
		{
		}


		/// <summary>
		/// Copies only when other is also a GroutedTiebackWithFriction. A null or differently typed
		/// bolt copies nothing, not even the inherited fields, because base.copyFrom sits inside
		/// the type check.
		/// </summary>
		public GroutedTiebackWithFriction(Bolt other)
		{
			copyFrom(other);
		}
		public override BoltType BoltType
		{
			get { return BoltType.GROUTED_TIEBACK_FRICTION; }
		}

		public override void copyFrom(Bolt temp)
		{
			if (temp != null)
			{
				if (temp is GroutedTiebackWithFriction temp_gt)
				{
					// The base copy runs before the added fields are set. Each added field goes
					// through its setter, so every value that differs from the current one raises
					// its own change notification.
					base.copyFrom(temp);
					this.Adhesion = temp_gt.Adhesion;
					this.FrictionAngle = temp_gt.FrictionAngle;
					this.GroutDiameter = temp_gt.GroutDiameter;
					this.ShearStrengthModel = temp_gt.ShearStrengthModel;
				}
			}
		}

		[DisplayProperty("Adhesion", @"[0,inf)", Unit.UnitType.PRESSURE, "Adhesion"), SearchableProperty(true, true)]
		public double Adhesion
		{
			get
			{
				return _adhesion;
			}
			set
			{
				// This is plain inequality on a double, so assigning the same number again raises
				// nothing. NaN never equals itself, so assigning NaN raises a notification every
				// time.
				if (_adhesion != value)
				{
					double tempOld = _adhesion;
					_adhesion = value;
					RaisePropertyChanged("Adhesion", tempOld, value);
				}
			}
		}

		[DisplayName("Friction Angle")]
		[DisplayProperty("Friction Angle", @"[0,inf)", Unit.UnitType.ANGLE, "FrictionAngle"), SearchableProperty(true, true)]
		public double FrictionAngle
		{
			get
			{
				return _frictionAngle;
			}
			set
			{
				if (_frictionAngle != value)
				{
					double tempOld = _frictionAngle;
					_frictionAngle = value;
					RaisePropertyChanged("FrictionAngle", tempOld, value);
				}
			}
		}

		[DisplayName("Shear Strength Model")]
		[ComboProperty(typeof(BoltShearStrengthModel))]
		[DisplayProperty("Shear Strength Model", "ShearStrengthModel"), SearchableProperty(true, true)]
		public BoltShearStrengthModel ShearStrengthModel
		{
			get
			{
				return _shearStrengthModel;
			}
			set
			{
				if (_shearStrengthModel != value)
				{
					BoltShearStrengthModel tempOld = _shearStrengthModel;
					_shearStrengthModel = value;
					RaisePropertyChanged("ShearStrengthModel", tempOld, value);
				}
			}
		}

		[DisplayName("Grout Diameter")]
		[DisplayProperty("Grout Diameter", @"[0,inf)", Unit.UnitType.LENGTH, "GroutDiameter"), SearchableProperty(true, true)]
		public double GroutDiameter
		{
			get
			{
				return _groutDiameter;
			}
			set
			{
				if (_groutDiameter != value)
				{
					double tempOld = _groutDiameter;
					_groutDiameter = value;
					RaisePropertyChanged("GroutDiameter", tempOld, value);
				}
			}
		}

		protected override void OnBoltTypeChange()
		{
		}

		public override Bolt clone()
		{
			return new GroutedTiebackWithFriction(this);
		}

		public override void restoreDefaults(Units units)
		{
			base.restoreDefaults(units);
			// Adhesion and grout diameter defaults pass through the units object's conversion
			// calls, while the friction angle of 40 is stored as given. ConvertToUnit likewise
			// leaves the angle untouched.
			this.Adhesion = units.convert_pressure(0.005, 4);
			this.FrictionAngle = 40;
			this.GroutDiameter = units.convert_length(0.1, 4);
			this.ShearStrengthModel = BoltShearStrengthModel.LINEAR;
		}

		public override XObjectElement toXML(XObjectElement xBoltType, XDocumentWithMetadata xDoc)
		{
			base.toXML(xBoltType, xDoc);
			xBoltType.Item("BoltTypeName", EnumViewConverter.GetEnumFileLabel(BoltType.GROUTED_TIEBACK_FRICTION));
			xBoltType.Item("Adhesion", _adhesion);
			xBoltType.Item("FrictionAngle", _frictionAngle);
			xBoltType.Item("GroutDiameter", _groutDiameter);
			// The enum is stored by its file label rather than its numeric value. fromXML maps the
			// label back with GetEnumValueFromFileLabel, so both sides depend on the same labels.
			xBoltType.Item("ShearStrengthModel", EnumViewConverter.GetEnumFileLabel(_shearStrengthModel));
			return xBoltType;
		}

		public override void fromXML(XObjectElement xBoltType, XDocumentWithMetadata xDoc)
		{
			base.fromXML(xBoltType, xDoc);
			// Keys must match the ones written in toXML, and each call also receives the current
			// field value. The shear strength model comes back as a label string and is converted
			// to the enum on the next lines.
			this.Adhesion = xBoltType.Item("Adhesion", _adhesion);
			this.FrictionAngle = xBoltType.Item("FrictionAngle", _frictionAngle);
			this.GroutDiameter = xBoltType.Item("GroutDiameter", _groutDiameter);
			string tempS = xBoltType.Item("ShearStrengthModel", EnumViewConverter.GetEnumFileLabel(_shearStrengthModel));
			this.ShearStrengthModel = (BoltShearStrengthModel)EnumViewConverter.GetEnumValueFromFileLabel(typeof(BoltShearStrengthModel), tempS);
		}

		public override void ConvertToUnit(Units oldUnit, Units newUnit)
		{
			base.ConvertToUnit(oldUnit, newUnit);
			// Only the pressure-typed adhesion and the length-typed grout diameter are rescaled.
			// The friction angle and the enum are left as they are.
			this.Adhesion = Units.SpecialConversions(this._adhesion, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
			this.GroutDiameter = Units.SpecialConversions(this._groutDiameter, oldUnit, newUnit, Unit.UnitType.LENGTH, 3);
		}



		public override RFCPropertyTree buildTree(IStagedProject proj)
		{
			// Starts from buildBasicTree instead of base.buildTree, so every group listed below is
			// added here and nowhere else.
			RFCPropertyTree tree = buildBasicTree(proj);

			int bondNode = tree.AddNodeToRoot("Bond Length", eRFCPropertyTreeFilters.All);
			// Exactly one bond-length row is shown: the percentage when UsePercentOfLength is
			// true, otherwise the absolute bond length.
			if (this.UsePercentOfLength)
			{
				tree.AddNodeAsChild(bondNode, "PercentOfLength", eRFCPropertyTreeFilters.All);
			}
			else
			{
				tree.AddNodeAsChild(bondNode, "BondLength", eRFCPropertyTreeFilters.All);
			}

			int capNode = tree.AddNodeToRoot("Capacity", eRFCPropertyTreeFilters.All);
			tree.AddNodeAsChild(capNode, "TensileCapacity", eRFCPropertyTreeFilters.All);
			tree.AddNodeAsChild(capNode, "PlateCapacity", eRFCPropertyTreeFilters.All);
			// Shear and compression capacity rows appear only when their use flags are set. With
			// both flags off, the Capacity group holds just tensile and plate capacity.
			if (this.UseShearCapacity)
			{
				tree.AddNodeAsChild(capNode, "ShearCapacity", eRFCPropertyTreeFilters.All);
			}
			if (this.UseCompressionCapacity)
			{
				tree.AddNodeAsChild(capNode, "CompressionCapacity", eRFCPropertyTreeFilters.All);
			}

			// Child strings are property names; for example, "Adhesion" matches the Adhesion
			// property above. Here the pullout group lists adhesion and friction angle, where the
			// soil nail tree lists a single bond strength.
			int pulloutNode = tree.AddNodeToRoot("Pullout Strength", eRFCPropertyTreeFilters.All);
			tree.AddNodeAsChild(pulloutNode, "Adhesion", eRFCPropertyTreeFilters.All);
			tree.AddNodeAsChild(pulloutNode, "FrictionAngle", eRFCPropertyTreeFilters.All);
			tree.AddNodeAsChild(pulloutNode, "MaterialDependent", eRFCPropertyTreeFilters.All);
			int otherNode = tree.AddNodeToRoot("Other Properties", eRFCPropertyTreeFilters.All);
			tree.AddNodeAsChild(otherNode, "ShearStrengthModel", eRFCPropertyTreeFilters.All);
			tree.AddNodeAsChild(otherNode, "GroutDiameter", eRFCPropertyTreeFilters.All);
			return tree;
		}

	}
}
