/*
 * Models a micro pile bolt whose own state is a pile shear strength (force), a force direction
 * enum and two common-type strings. Setters raise a change notification with old and new values
 * only when the value changes. Copy, defaults and XML work on the shear strength and direction
 * directly, without calling the Bolt base versions. Unit conversion and the property tree start
 * from the base and then add this class's part.
 */
using System.ComponentModel;
using LORRAVIA;

namespace Slide3
{
	public class MicroPile : Bolt
	{

		private double _pileShearStrength;
		private MicroPileForceDirection _forceDirection;
		private string _commonType;
		private string _shortCommonType;

		public MicroPile() : base()
		{
		}

		/// <summary>
		/// Copies only when other is a MicroPile. A null or differently typed bolt leaves the new
		/// pile with its field defaults.
		/// </summary>
		public MicroPile(Bolt other)
		{
			copyFrom(other);
		}

		public override BoltType BoltType
		{
			get { return BoltType.MICRO_PILE; }
		}

		public override void copyFrom(Bolt temp)
		{
			if (temp != null)
			{
				if (temp is MicroPile temp_mp)
				{
					// Both values go through their setters, so each one that differs raises a
					// change notification.
					this.PileShearStrength = temp_mp.PileShearStrength;
					this.ForceDirection = temp_mp.ForceDirection;
				}
			}
		}

		[DisplayName("Pile Shear Strength")]
		[DisplayProperty("Pile Shear Strength", @"[0,inf)", Unit.UnitType.FORCE, "PileShearStrength"), SearchableProperty(true, true)]
		public double PileShearStrength
		{
			get
			{
				return _pileShearStrength;
			}
			set
			{
				if (_pileShearStrength != value)
				{
					double tempOld = _pileShearStrength;
					_pileShearStrength = value;
					RaisePropertyChanged("PileShearStrength", tempOld, value);
				}
			}
		}

		[ComboProperty(typeof(MicroPileForceDirection))]
		[DisplayProperty("Force Direction", "ForceDirection"), SearchableProperty(true, true)]
		[DisplayName("Force Direction")]
		public MicroPileForceDirection ForceDirection
		{
			get
			{
				return _forceDirection;
			}
			set
			{
				if (_forceDirection != value)
				{
					MicroPileForceDirection tempOld = _forceDirection;
					_forceDirection = value;
					RaisePropertyChanged("ForceDirection", tempOld, value);
				}
			}
		}

		[DisplayName("Common Type")]
		[SearchableProperty(true, true)]
		public override string CommonType
		{
			get => _commonType;
			set
			{
				if (_commonType != value)
				{
					string oldValue = _commonType;
					_commonType = value;
					RaisePropertyChanged("CommonType", oldValue, value);
				}
			}
		}

		[DisplayName("Short Common Type")]
		[SearchableProperty(true, true)]
		public override string ShortCommonType
		{
			get => _shortCommonType;
			set
			{
				if (_shortCommonType != value)
				{
					string oldValue = _shortCommonType;
					_shortCommonType = value;
					RaisePropertyChanged("ShortCommonType", oldValue, value);
				}
			}
		}

		protected override void OnBoltTypeChange()
		{
		}

		public override Bolt clone()
		{
			return new MicroPile(this);
		}

		public override void restoreDefaults(Units units)
		{
			// The shear strength default passes through units.convert_force. The direction starts
			// as PARALLEL, and both common-type strings start empty rather than null.
			this.PileShearStrength = units.convert_force(0.02, 4);
			this.ForceDirection = MicroPileForceDirection.PARALLEL;
			this.CommonType = string.Empty;
			this.ShortCommonType = string.Empty;
		}

		public override XObjectElement toXML(XObjectElement xBoltType, XDocumentWithMetadata xDoc)
		{
			// Writes the type label, then the shear strength, then the direction. The enum is
			// stored as its file label rather than its number.
			xBoltType.Item("BoltTypeName", EnumViewConverter.GetEnumFileLabel(BoltType.MICRO_PILE));
			xBoltType.Item("PileShearStrength", _pileShearStrength);
			xBoltType.Item("ForceDirection", EnumViewConverter.GetEnumFileLabel(_forceDirection));
			return xBoltType;
		}

		public override void fromXML(XObjectElement xBoltType, XDocumentWithMetadata xDoc)
		{
			this.PileShearStrength = xBoltType.Item("PileShearStrength", _pileShearStrength);
			// The direction is read under the same key toXML writes, with the current direction's
			// label passed as the second argument. GetEnumValueFromFileLabel then maps the string
			// back to the enum.
			string tempS = xBoltType.Item("ForceDirection", EnumViewConverter.GetEnumFileLabel(_forceDirection));
			this.ForceDirection = (MicroPileForceDirection)EnumViewConverter.GetEnumValueFromFileLabel(typeof(MicroPileForceDirection), tempS);
		}

		public override void ConvertToUnit(Units oldUnit, Units newUnit)
		{
			// After the base conversion, only the force-typed shear strength is rescaled; the
			// direction enum carries no unit.
			base.ConvertToUnit(oldUnit, newUnit);
			this.PileShearStrength = Units.SpecialConversions(this._pileShearStrength, oldUnit, newUnit, Unit.UnitType.FORCE, 3);
		}

		public override RFCPropertyTree buildTree(IStagedProject proj)
		{
			// Starts from base.buildTree and appends a Capacity group with the shear strength and
			// direction rows. The child strings match the property names declared above.
			RFCPropertyTree tree = base.buildTree(proj);
			int capNode = tree.AddNodeToRoot("Capacity", eRFCPropertyTreeFilters.All);
			tree.AddNodeAsChild(capNode, "PileShearStrength", eRFCPropertyTreeFilters.All);
			tree.AddNodeAsChild(capNode, "ForceDirection", eRFCPropertyTreeFilters.All);
			return tree;
		}
	}
}
