/*
 * Defines the soil nail bolt: four force capacities (tensile, plate, shear and compression), a
 * bond strength in force per length, flags for shear capacity, compression capacity and material
 * dependence, and a set of descriptive type strings. Each setter compares against the stored value
 * and raises a change notification with old and new values only on a real change. copyFrom,
 * restoreDefaults, toXML and fromXML each handle the same fifteen properties, so a new property
 * has to be added to all four to survive cloning, resetting and saving. A null string survives a
 * save and load because toXML writes a marker string in its place and fromXML turns the marker
 * back into null.
 */
using System.ComponentModel;
using LORRAVIA;

namespace Slide3
{
	public class SoilNail : Bolt, IMaterialDependent
	{
		/// <summary>
		/// Sentinel text written to the file in place of a null string. On load it is recognised by
		/// exact string equality, so a real value identical to this text would also come back as
		/// null.
		/// </summary>
		private const string NullValueMarker = "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}";

		private double _tensileCapacity;
		private double _plateCapacity;
		private double _shearCapacity;
		private double _compressionCapacity;
		/// <summary>
		/// These seven string fields may legitimately be null. restoreDefaults sets them all to
		/// empty, while fromXML sets a field to null when its stored value is the marker.
		/// </summary>
		private string _bondStrengthMaterial;
		private string _bondStrengthType;
		private string _plateCapacityType;
		private string _nutCapacityType;
		private string _commonType;
		private string _shortCommonType;
		private string _commonTypeTooltip;
		/// <summary>
		/// The two flags only decide whether the shear and compression rows appear in buildTree.
		/// The capacities themselves are still kept, copied, converted and saved while a flag is
		/// off.
		/// </summary>
		private bool _useShearCapacity;
		private bool _useCompressionCapacity;
		private double _bondStrength;
		private bool _materialDependent;
		public SoilNail() : base()
		{
		}


		/// <summary>
		/// Copies only when other is a SoilNail. A null or differently typed bolt leaves every
		/// field at its default.
		/// </summary>
		public SoilNail(Bolt other)
		{
			copyFrom(other);
		}
		public override BoltType BoltType
		{
			get { return BoltType.SOIL_NAIL; }
		}

		public override void copyFrom(Bolt temp)
		{
			if (temp != null)
			{
				if (temp is SoilNail temp_sn)
				{
					// All fifteen properties go through their setters, so each value that differs
					// from the current one raises its own change notification during the copy.
					this.TensileCapacity = temp_sn.TensileCapacity;
					this.PlateCapacity = temp_sn.PlateCapacity;
					this.ShearCapacity = temp_sn.ShearCapacity;
					this.CompressionCapacity = temp_sn.CompressionCapacity;
					this.UseCompressionCapacity = temp_sn.UseCompressionCapacity;
					this.UseShearCapacity = temp_sn.UseShearCapacity;
					this.BondStrength = temp_sn.BondStrength;
					this.MaterialDependent = temp_sn.MaterialDependent;
					this.CommonType = temp_sn.CommonType;
					this.ShortCommonType = temp_sn.ShortCommonType;
					this.CommonTypeTooltip = temp_sn.CommonTypeTooltip;
					this.NutCapacityType = temp_sn.NutCapacityType;
					this.PlateCapacityType = temp_sn.PlateCapacityType;
					this.BondStrengthType = temp_sn.BondStrengthType;
					this.BondStrengthMaterial = temp_sn.BondStrengthMaterial;
				}
			}
		}

		[DisplayName("Tensile Capacity")]
		[DisplayProperty("Tensile Capacity", @"[0,inf)", Unit.UnitType.FORCE, "TensileCapacity"), SearchableProperty(true, true)]
		public double TensileCapacity
		{
			get
			{
				return _tensileCapacity;
			}
			set
			{
				if (_tensileCapacity != value)
				{
					double tempOld = _tensileCapacity;
					_tensileCapacity = value;
					RaisePropertyChanged("TensileCapacity", tempOld, value);
				}
			}
		}

		[DisplayName("Plate Capacity")]
		[DisplayProperty("Plate Capacity", @"[0,inf)", Unit.UnitType.FORCE, "PlateCapacity"), SearchableProperty(true, true)]
		public double PlateCapacity
		{
			get
			{
				return _plateCapacity;
			}
			set
			{
				if (_plateCapacity != value)
				{
					double tempOld = _plateCapacity;
					_plateCapacity = value;
					RaisePropertyChanged("PlateCapacity", tempOld, value);
				}
			}
		}

		[DisplayName("Shear Capacity")]
		[DisplayProperty("Shear Capacity", @"[0,inf)", Unit.UnitType.FORCE, "ShearCapacity"), SearchableProperty(true, true)]
		public double ShearCapacity
		{
			get
			{
				return _shearCapacity;
			}
			set
			{
				if (_shearCapacity != value)
				{
					double tempOld = _shearCapacity;
					_shearCapacity = value;
					RaisePropertyChanged("ShearCapacity", tempOld, value);
				}
			}
		}

		[DisplayName("Compression Capacity")]
		[DisplayProperty("Compression Capacity", @"[0,inf)", Unit.UnitType.FORCE, "CompressionCapacity"), SearchableProperty(true, true)]
		public double CompressionCapacity
		{
			get
			{
				return _compressionCapacity;
			}
			set
			{
				if (_compressionCapacity != value)
				{
					double tempOld = _compressionCapacity;
					_compressionCapacity = value;
					RaisePropertyChanged("CompressionCapacity", tempOld, value);
				}
			}
		}

		[DisplayName("Bond Strength Material")]
		[DisplayProperty("Pullout Strength", @"[0,inf)", Unit.UnitType.BOND_STRENGTH_FORCE_PER_LENGTH, "BondStrengthMaterial"), SearchableProperty(true, true)]
		public string BondStrengthMaterial
		{
			get
			{
				return _bondStrengthMaterial;
			}
			set
			{
				if (_bondStrengthMaterial != value)
				{
					string tempOld = _bondStrengthMaterial;
					_bondStrengthMaterial = value;
					RaisePropertyChanged("BondStrengthMaterial", tempOld, value);
				}
			}
		}

		[DisplayName("Bond Strength Type")]
		[DisplayProperty("Pullout Strength", "BondStrengthType"), SearchableProperty(true, true)]
		public string BondStrengthType
		{
			get
			{
				return _bondStrengthType;
			}
			set
			{
				if (_bondStrengthType != value)
				{
					string tempOld = _bondStrengthType;
					_bondStrengthType = value;
					RaisePropertyChanged("BondStrengthType", tempOld, value);
				}
			}
		}

		[DisplayName("Plate Capacity Type")]
		[DisplayProperty("Capacity", "PlateCapacityType"), SearchableProperty(true, true)]
		public string PlateCapacityType
		{
			get
			{
				return _plateCapacityType;
			}
			set
			{
				if (_plateCapacityType != value)
				{

					string tempOld = _plateCapacityType;
					_plateCapacityType = value;
					RaisePropertyChanged("PlateCapacityType", tempOld, value);
				}
			}
		}

		[DisplayName("Nut Capacity Type")]
		[DisplayProperty("Capacity", "NutCapacityType"), SearchableProperty(true, true)]
		public string NutCapacityType
		{
			get
			{
				return _nutCapacityType;
			}
			set
			{
				if (_nutCapacityType != value)
				{
					string tempOld = _nutCapacityType;
					_nutCapacityType = value;
					RaisePropertyChanged("NutCapacityType", tempOld, value);
				}
			}
		}

		[DisplayName("Common Type")]
		[DisplayProperty("Common Type", "CommonType"), SearchableProperty(true, true)]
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

		/// <summary>
		/// buildTree shows the Selected Common Type group only while this property holds
		/// non-whitespace text.
		/// </summary>
		[DisplayName("Short Common Type")]
		[DisplayProperty("Common Type", "ShortCommonType"), SearchableProperty(true, true)]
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

		public override string CommonTypeTooltip
		{
			get
			{
				return _commonTypeTooltip;
			}
			set
			{
				if (_commonTypeTooltip != value)
				{
					string oldValue = _commonTypeTooltip;
					_commonTypeTooltip = value;
					RaisePropertyChanged("CommonTypeTooltip", oldValue, value);
				}
			}
		}


		public bool UseShearCapacity
		{
			get
			{
				return _useShearCapacity;
			}
			set
			{
				if (_useShearCapacity != value)
				{
					bool oldVal = _useShearCapacity;
					_useShearCapacity = value;
					RaisePropertyChanged("UseShearCapacity", oldVal, value);
				}
			}
		}

		public bool UseCompressionCapacity
		{
			get
			{
				return _useCompressionCapacity;
			}
			set
			{
				if (_useCompressionCapacity != value)
				{
					bool oldVal = _useCompressionCapacity;
					_useCompressionCapacity = value;
					RaisePropertyChanged("UseCompressionCapacity", oldVal, value);
				}
			}
		}

		/// <summary>
		/// Measured in force per length rather than force. It is defaulted through
		/// convert_force_per_length and rescaled with the BOND_STRENGTH_FORCE_PER_LENGTH unit type,
		/// unlike the four capacities.
		/// </summary>
		[DisplayProperty("Bond Strength", @"[0,inf)", Unit.UnitType.BOND_STRENGTH_FORCE_PER_LENGTH, "BondStrength")]
		public double BondStrength
		{
			get
			{
				return _bondStrength;
			}
			set
			{
				if (_bondStrength != value)
				{
					double tempOld = _bondStrength;
					_bondStrength = value;
					RaisePropertyChanged("BondStrength", tempOld, value);
				}
			}
		}

		[DisplayProperty("Material Dependent", "MaterialDependent")]
		public bool MaterialDependent
		{
			get
			{
				return _materialDependent;
			}
			set
			{
				// Plain inequality on a bool, so assigning the current value again raises no
				// notification.
				if (_materialDependent != value)
				{
					bool tempOld = _materialDependent;
					_materialDependent = value;
					RaisePropertyChanged("MaterialDependent", tempOld, value);
				}
			}
		}

		protected override void OnBoltTypeChange()
		{
		}

		public override Bolt clone()
		{
			return new SoilNail(this);
		}

		public override void restoreDefaults(Units units)
		{
			// Tensile capacity, plate capacity and bond strength defaults pass through the units
			// object. Shear and compression capacity start at zero with their flags off, so the
			// default tree shows only tensile and plate capacity.
			this.TensileCapacity = units.convert_force(0.1, 4);
			this.PlateCapacity = units.convert_force(0.10, 4);
			this.ShearCapacity = 0;
			this.CompressionCapacity = 0;
			this.UseShearCapacity = false;
			this.UseCompressionCapacity = false;
			this.BondStrength = units.convert_force_per_length(0.05, 4);
			this.MaterialDependent = false;
			// Strings reset to empty rather than null. A freshly defaulted nail therefore saves
			// empty strings instead of the null marker, and its Selected Common Type group stays
			// hidden.
			this.CommonType = string.Empty;
			this.ShortCommonType = string.Empty;
			this.CommonTypeTooltip = string.Empty;
			this.PlateCapacityType = string.Empty;
			this.NutCapacityType = string.Empty;
			this.BondStrengthType = string.Empty;
			this.BondStrengthMaterial = string.Empty;
		}

		public override XObjectElement toXML(XObjectElement xBoltType, XDocumentWithMetadata xDoc)
		{
			// Numbers and flags are written directly under their property names. The strings are
			// written below with null replaced by the marker.
			xBoltType.Item("BoltTypeName", EnumViewConverter.GetEnumFileLabel(BoltType.SOIL_NAIL));
			xBoltType.Item("TensileCapacity", _tensileCapacity);
			xBoltType.Item("PlateCapacity", _plateCapacity);
			xBoltType.Item("ShearCapacity", _shearCapacity);
			xBoltType.Item("CompressionCapacity", _compressionCapacity);
			xBoltType.Item("UseCompressionCapacity", _useCompressionCapacity);
			xBoltType.Item("UseShearCapacity", _useShearCapacity);
			xBoltType.Item("BondStrength", _bondStrength);
			xBoltType.Item("MaterialDependent", _materialDependent);
			// The getter only returns the backing field, so the null check and the written value
			// always agree. For example, a null CommonType writes the marker, while an empty
			// CommonType writes an empty string, so null and empty stay distinct after a save.
			xBoltType.Item("CommonType", this.CommonType == null ? NullValueMarker : _commonType);
			xBoltType.Item("ShortCommonType", this.ShortCommonType == null ? NullValueMarker : _shortCommonType);
			xBoltType.Item("CommonTypeTooltip", this.CommonTypeTooltip == null ? NullValueMarker : _commonTypeTooltip);
			xBoltType.Item("PlateCapacityType", this.PlateCapacityType == null ? NullValueMarker : _plateCapacityType);
			xBoltType.Item("NutCapacityType", this.NutCapacityType == null ? NullValueMarker : _nutCapacityType);
			xBoltType.Item("BondStrengthType", this.BondStrengthType == null ? NullValueMarker : _bondStrengthType);
			xBoltType.Item("BondStrengthMaterial", this.BondStrengthMaterial == null ? NullValueMarker : _bondStrengthMaterial);
			return xBoltType;

		}

		public override void fromXML(XObjectElement xBoltType, XDocumentWithMetadata xDoc)
		{
			// Each numeric and boolean item is read under the same key toXML writes, with the
			// current field value passed as the second argument.
			this.TensileCapacity = xBoltType.Item("TensileCapacity", _tensileCapacity);
			this.PlateCapacity = xBoltType.Item("PlateCapacity", _plateCapacity);
			this.ShearCapacity = xBoltType.Item("ShearCapacity", _shearCapacity);
			this.CompressionCapacity = xBoltType.Item("CompressionCapacity", _compressionCapacity);
			this.UseCompressionCapacity = xBoltType.Item("UseCompressionCapacity", _useCompressionCapacity);
			this.UseShearCapacity = xBoltType.Item("UseShearCapacity", _useShearCapacity);
			this.BondStrength = xBoltType.Item("BondStrength", _bondStrength);
			this.MaterialDependent = xBoltType.Item("MaterialDependent", _materialDependent);
			// Each string key is read twice: once to compare with the marker and once for the
			// value actually assigned. For example, a stored marker sets CommonType to null, while
			// a stored empty string sets it to empty.
			this.CommonType = xBoltType.Item("CommonType", this._commonType) == NullValueMarker ? null : xBoltType.Item("CommonType", this._commonType);
			this.ShortCommonType = xBoltType.Item("ShortCommonType", this._shortCommonType) == NullValueMarker ? null : xBoltType.Item("ShortCommonType", this._shortCommonType);
			this.CommonTypeTooltip = xBoltType.Item("CommonTypeTooltip", this._commonTypeTooltip) == NullValueMarker ? null : xBoltType.Item("CommonTypeTooltip", this._commonTypeTooltip);
			this.BondStrengthMaterial = xBoltType.Item("BondStrengthMaterial", this._bondStrengthMaterial) == NullValueMarker ? null : xBoltType.Item("BondStrengthMaterial", this._bondStrengthMaterial);
			this.BondStrengthType = xBoltType.Item("BondStrengthType", this._bondStrengthType) == NullValueMarker ? null : xBoltType.Item("BondStrengthType", this._bondStrengthType);
			this.NutCapacityType = xBoltType.Item("NutCapacityType", this._nutCapacityType) == NullValueMarker ? null : xBoltType.Item("NutCapacityType", this._nutCapacityType);
			this.PlateCapacityType = xBoltType.Item("PlateCapacityType", this._plateCapacityType) == NullValueMarker ? null : xBoltType.Item("PlateCapacityType", this._plateCapacityType);
		}

		public override void ConvertToUnit(Units oldUnit, Units newUnit)
		{
			base.ConvertToUnit(oldUnit, newUnit);
			// All four capacities are rescaled as force and the bond strength as force per length.
			// The flags and the type strings carry no unit and are left alone.
			this.TensileCapacity = Units.SpecialConversions(this._tensileCapacity, oldUnit, newUnit, Unit.UnitType.FORCE, 3);
			this.PlateCapacity = Units.SpecialConversions(this._plateCapacity, oldUnit, newUnit, Unit.UnitType.FORCE, 3);
			this.ShearCapacity = Units.SpecialConversions(this._shearCapacity, oldUnit, newUnit, Unit.UnitType.FORCE, 3);
			this.CompressionCapacity = Units.SpecialConversions(this._compressionCapacity, oldUnit, newUnit, Unit.UnitType.FORCE, 3);
			this.BondStrength = Units.SpecialConversions(this._bondStrength, oldUnit, newUnit, Unit.UnitType.BOND_STRENGTH_FORCE_PER_LENGTH, 3);
		}

		public override RFCPropertyTree buildTree(IStagedProject proj)
		{
			// Starts from base.buildTree and appends this class's groups after the base ones.
			RFCPropertyTree tree = base.buildTree(proj);

			// IsNullOrWhiteSpace hides the group for a null read back from the marker, for the
			// empty string set by restoreDefaults, and for blank text.
			if (!string.IsNullOrWhiteSpace(this.ShortCommonType))
			{
				int comTypeTree = tree.AddNodeToRoot("Selected Common Type", eRFCPropertyTreeFilters.All);
				tree.AddNodeAsChild(comTypeTree, "ShortCommonType", eRFCPropertyTreeFilters.All);
			}
			int capNode = tree.AddNodeToRoot("Capacity", eRFCPropertyTreeFilters.All);
			tree.AddNodeAsChild(capNode, "TensileCapacity", eRFCPropertyTreeFilters.All);
			tree.AddNodeAsChild(capNode, "PlateCapacity", eRFCPropertyTreeFilters.All);
			// The shear and compression rows are added only when their use flags are set, matching
			// the grouted tieback tree.
			if (this.UseShearCapacity)
			{
				tree.AddNodeAsChild(capNode, "ShearCapacity", eRFCPropertyTreeFilters.All);
			}
			if (this.UseCompressionCapacity)
			{
				tree.AddNodeAsChild(capNode, "CompressionCapacity", eRFCPropertyTreeFilters.All);
			}

			// The pullout group always lists bond strength and the MaterialDependent flag,
			// whatever the flag's current value is.
			int pulloutNode = tree.AddNodeToRoot("Pullout Strength", eRFCPropertyTreeFilters.All);
			tree.AddNodeAsChild(pulloutNode, "BondStrength", eRFCPropertyTreeFilters.All);
			tree.AddNodeAsChild(pulloutNode, "MaterialDependent", eRFCPropertyTreeFilters.All);
			return tree;
		}
	}
}
