/*
 * Models a grouted tieback bolt: force capacities, optional shear and compression capacities
 * switched on by flags, a bond (pullout) strength, and a bonded length given either as a
 * percentage of bolt length or as a fixed length. Every property setter raises a change
 * notification carrying old and new values only when the value differs, and the copy, default,
 * load and conversion methods all write through those setters. copyFrom feeds the copy constructor
 * and clone; toXML and fromXML store each field under its own key, using a fixed NULL_ marker for
 * null strings. buildTree picks which properties to list from the current flags, and GetBondLength
 * turns the length settings into an effective bonded length clamped to the bolt.
 */
using LORRAVIA;
using System;
using System.ComponentModel;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace Slide3
{
    public class GroutedTieback : Bolt, IMaterialDependent, IBondStrength
    {
        #region Properties
        /// <summary>
        /// Numeric state: the forces, the bond strength, the percentage and the fixed bond length;
        /// ConvertToUnit rescales all of them except _percentOfLength.
        /// </summary>
        private double _tensileCapacity
            , _plateCapacity
            , _bondStrength
            , _shearCapacity
            , _compressionCapacity
            , _percentOfLength
            , _bondLength;

        /// <summary>
        /// Descriptive strings; null is an allowed value and is written to XML as the NULL_ marker
        /// rather than dropped.
        /// </summary>
        private string _commonType;
        private string _shortCommonType;
        private string _commonTypeTooltip;
        private string _bondStrengthMaterial;
        private string _bondStrengthType;
        private string _plateCapacityType;
        private string _nutCapacityType;
        /// <summary>
        /// Flags choosing which optional values apply: buildTree lists shear or compression
        /// capacity only when its flag is set, and GetBondLength uses _percentOfLength or
        /// _bondLength depending on _usePercentOfLength.
        /// </summary>
        private bool   _useShearCapacity
            , _useCompressionCapacity
            , _materialDependent
            , _usePercentOfLength;

        public override BoltType BoltType => BoltType.GROUTED_TIEBACK;

        #region Display Properties
        /// <summary>
        /// As with every property in this class, the setter compares first, so assigning an equal
        /// value raises nothing; the old value is held in t so both old and new are passed to
        /// RaisePropertyChanged.
        /// </summary>
        [DisplayName("Tensile Capacity")]
        [DisplayProperty("Tensile Capacity", "[0,inf)", Unit.UnitType.FORCE, "TensileCapacity")]
        [SearchableProperty(true, true)]
        public double TensileCapacity
        {
            get { return _tensileCapacity; }
            set { if (_tensileCapacity != value) { var t = _tensileCapacity; _tensileCapacity = value; RaisePropertyChanged("TensileCapacity", t, value); } }
        }

        [DisplayName("Plate Capacity")]
        [DisplayProperty("Plate Capacity", "[0,inf)", Unit.UnitType.FORCE, "PlateCapacity")]
        [SearchableProperty(true, true)]
        public double PlateCapacity
        {
            get { return _plateCapacity; }
            set { if (_plateCapacity != value) { var t = _plateCapacity; _plateCapacity = value; RaisePropertyChanged("PlateCapacity", t, value); } }
        }

        /// <summary>
        /// The type and material strings carry no unit type, so ConvertToUnit leaves them alone.
        /// </summary>
        [DisplayName("Bond Strength Material")]
        [DisplayProperty("Bond Strength Material", "BondStrengthMaterial")]
        [SearchableProperty(true, true)]
        public string BondStrengthMaterial
        {
            get { return _bondStrengthMaterial; }
            set { if (_bondStrengthMaterial != value) { var t = _bondStrengthMaterial; _bondStrengthMaterial = value; RaisePropertyChanged("BondStrengthMaterial", t, value); } }
        }

        [DisplayName("Bond Strength Type")]
        [DisplayProperty("Bond Strength Type", "BondStrengthType")]
        [SearchableProperty(true, true)]
        public string BondStrengthType
        {
            get { return _bondStrengthType; }
            set { if (_bondStrengthType != value) { var t = _bondStrengthType; _bondStrengthType = value; RaisePropertyChanged("BondStrengthType", t, value); } }
        }

        [DisplayName("Plate Capacity Type")]
        [DisplayProperty("Plate Capacity Type", "PlateCapacityType")]
        [SearchableProperty(true, true)]
        public string PlateCapacityType
        {
            get { return _plateCapacityType; }
            set { if (_plateCapacityType != value) { var t = _plateCapacityType; _plateCapacityType = value; RaisePropertyChanged("PlateCapacityType", t, value); } }
        }

        [DisplayName("Nut Capacity Type")]
        [DisplayProperty("Nut Capacity Type", "NutCapacityType")]
        [SearchableProperty(true, true)]
        public string NutCapacityType
        {
            get { return _nutCapacityType; }
            set { if (_nutCapacityType != value) { var t = _nutCapacityType; _nutCapacityType = value; RaisePropertyChanged("NutCapacityType", t, value); } }
        }

        /// <summary>
        /// Shear and compression capacities are stored, copied, saved and converted regardless of
        /// their flags; the flags only govern whether buildTree lists them.
        /// </summary>
        [DisplayName("Shear Capacity")]
        [DisplayProperty("Shear Capacity", "[0,inf)", Unit.UnitType.FORCE, "ShearCapacity")]
        [SearchableProperty(true, true)]
        public double ShearCapacity
        {
            get { return _shearCapacity; }
            set { if (_shearCapacity != value) { var t = _shearCapacity; _shearCapacity = value; RaisePropertyChanged("ShearCapacity", t, value); } }
        }

        [DisplayName("Compression Capacity")]
        [DisplayProperty("Compression Capacity", "[0,inf)", Unit.UnitType.FORCE, "CompressionCapacity")]
        [SearchableProperty(true, true)]
        public double CompressionCapacity
        {
            get { return _compressionCapacity; }
            set { if (_compressionCapacity != value) { var t = _compressionCapacity; _compressionCapacity = value; RaisePropertyChanged("CompressionCapacity", t, value); } }
        }

        [DisplayName("Common Type")]
        [DisplayProperty("Common Type", "CommonType")]
        [SearchableProperty(true, true)]
        public override string CommonType
        {
            get { return _commonType; }
            set { if (_commonType != value) { var t = _commonType; _commonType = value; RaisePropertyChanged("CommonType", t, value); } }
        }

        [DisplayName("Short Common Type")]
        [DisplayProperty("Common Type", "ShortCommonType")]
        [SearchableProperty(true, true)]
        public override string ShortCommonType
        {
            get { return _shortCommonType; }
            set { if (_shortCommonType != value) { var t = _shortCommonType; _shortCommonType = value; RaisePropertyChanged("ShortCommonType", t, value); } }
        }

        public override string CommonTypeTooltip
        {
            get { return _commonTypeTooltip; }
            set { if (_commonTypeTooltip != value) { var t = _commonTypeTooltip; _commonTypeTooltip = value; RaisePropertyChanged("CommonTypeTooltip", t, value); } }
        }

        /// <summary>
        /// Flags without display attributes; buildTree reads them to decide which capacity rows to
        /// add.
        /// </summary>
        public bool UseShearCapacity
        {
            get { return _useShearCapacity; }
            set { if (_useShearCapacity != value) { var t = _useShearCapacity; _useShearCapacity = value; RaisePropertyChanged("UseShearCapacity", t, value); } }
        }

        public bool UseCompressionCapacity
        {
            get { return _useCompressionCapacity; }
            set { if (_useCompressionCapacity != value) { var t = _useCompressionCapacity; _useCompressionCapacity = value; RaisePropertyChanged("UseCompressionCapacity", t, value); } }
        }

        /// <summary>
        /// Bond strength is a force per length, so it has its own unit type and is converted
        /// separately from the force capacities.
        /// </summary>
        [DisplayName("Bond Strength")]
        [DisplayProperty("Bond Strength", "[0,inf)", Unit.UnitType.BOND_STRENGTH_FORCE_PER_LENGTH, "BondStrength")]
        [SearchableProperty(true, true)]
        public double BondStrength
        {
            get { return _bondStrength; }
            set { if (_bondStrength != value) { var t = _bondStrength; _bondStrength = value; RaisePropertyChanged("BondStrength", t, value); } }
        }

        [DisplayName("Material Dependent")]
        [DisplayProperty("Material Dependent", "MaterialDependent")]
        public bool MaterialDependent
        {
            get { return _materialDependent; }
            set { if (_materialDependent != value) { var t = _materialDependent; _materialDependent = value; RaisePropertyChanged("MaterialDependent", t, value); } }
        }

        /// <summary>
        /// Selects between PercentOfLength and BondLength in both buildTree and GetBondLength;
        /// restoreDefaults sets it to true.
        /// </summary>
        public bool UsePercentOfLength
        {
            get { return _usePercentOfLength; }
            set { if (_usePercentOfLength != value) { var t = _usePercentOfLength; _usePercentOfLength = value; RaisePropertyChanged("UsePercentOfLength", t, value); } }
        }

        /// <summary>
        /// A plain percentage: 10 means one tenth of the bolt length in GetBondLength. No unit type
        /// is attached, so a unit change leaves it as it is.
        /// </summary>
        [DisplayName("Percent of Length")]
        [DisplayProperty("Percent of Length", "PercentOfLength")]
        [SearchableProperty(true, true)]
        public double PercentOfLength
        {
            get { return _percentOfLength; }
            set { if (_percentOfLength != value) { var t = _percentOfLength; _percentOfLength = value; RaisePropertyChanged("PercentOfLength", t, value); } }
        }

        /// <summary>
        /// Fixed bonded length used when UsePercentOfLength is false; being a length, it is
        /// rescaled on a unit change.
        /// </summary>
        [DisplayName("Length")]
        [DisplayProperty("Length", "[0,inf)", Unit.UnitType.LENGTH, "BondLength")]
        [SearchableProperty(true, true)]
        public double BondLength
        {
            get { return _bondLength; }
            set { if (_bondLength != value) { var t = _bondLength; _bondLength = value; RaisePropertyChanged("BondLength", t, value); } }
        }
        #endregion Display Properties
        #endregion Properties

        #region Construction
        public GroutedTieback()
            : base()
        {
        }

        /// <summary>
        /// Accepts only a GroutedTieback; a null argument leaves the default field values, since
        /// copyFrom ignores null.
        /// </summary>
        public GroutedTieback(GroutedTieback other)
            : base()
        {
            this.copyFrom(other);
        }

        public override void copyFrom(Bolt temp)
        {
            // Null or any other bolt subtype is ignored; otherwise every field declared in this
            // class is copied through its setter, so copying can raise change notifications.
            if (temp != null && temp is GroutedTieback)
            {
                var concreteBolt = temp as GroutedTieback;

                this.TensileCapacity         = concreteBolt.TensileCapacity;
                this.PlateCapacity           = concreteBolt.PlateCapacity;
                this.ShearCapacity           = concreteBolt.ShearCapacity;
                this.CompressionCapacity     = concreteBolt.CompressionCapacity;
                this.UseCompressionCapacity  = concreteBolt.UseCompressionCapacity;
                this.UseShearCapacity        = concreteBolt.UseShearCapacity;
                this.MaterialDependent       = concreteBolt.MaterialDependent;
                this.UsePercentOfLength      = concreteBolt.UsePercentOfLength;
                this.PercentOfLength         = concreteBolt.PercentOfLength;
                this.BondLength              = concreteBolt.BondLength;
                this.BondStrength            = concreteBolt.BondStrength;
                this.BondStrengthMaterial    = concreteBolt.BondStrengthMaterial;
                this.BondStrengthType        = concreteBolt.BondStrengthType;
                this.NutCapacityType         = concreteBolt.NutCapacityType;
                this.PlateCapacityType       = concreteBolt.PlateCapacityType;
                this.CommonType              = concreteBolt.CommonType;
                this.ShortCommonType         = concreteBolt.ShortCommonType;
                this.CommonTypeTooltip       = concreteBolt.CommonTypeTooltip;
            }
        }

        protected override void OnBoltTypeChange()
        {

        }

        #endregion Construction

        #region Abstract members implementation
        /// <summary>
        /// New instance via the copy constructor, carrying what copyFrom copies.
        /// </summary>
        public override Bolt clone()
        {
            return new GroutedTieback(this);
        }

        public override void restoreDefaults(Units units)
        {
            // Force defaults are produced by the units object so they are expressed in the
            // supplied units; shear and compression start at 0 with their flags off.
            this.TensileCapacity         = units.convert_force(.1, 4);
            this.PlateCapacity           = units.convert_force(.1, 4);
            this.ShearCapacity           = 0;
            this.CompressionCapacity     = 0;
            this.UseCompressionCapacity  = false;
            this.UseShearCapacity        = false;
            // The default bond strength is converted as a force per length rather than a force.
            this.BondStrength            = units.convert_force_per_length(.05, 4);
            this.MaterialDependent       = false;
            // Percent mode is on with 10, so a fresh tieback bonds 10% of its length: a bolt of
            // length 20 gets 2 from GetBondLength, and BondLength 0 matters only once percent mode
            // is turned off.
            this.UsePercentOfLength      = true;
            this.PercentOfLength         = 10;
            this.BondLength              = 0;
            // All strings start empty rather than null, so a default object saves empty values,
            // not the NULL_ marker.
            this.CommonType              = string.Empty;
            this.ShortCommonType         = string.Empty;
            this.CommonTypeTooltip       = string.Empty;
            this.PlateCapacityType       = string.Empty;
            this.NutCapacityType         = string.Empty;
            this.BondStrengthType        = string.Empty;
            this.BondStrengthMaterial    = string.Empty;
        }

        public override XObjectElement toXML(XObjectElement xBoltType, XDocumentWithMetadata xDoc)
        {
            // Bolt type name
            xBoltType.Item("BoltTypeName", EnumViewConverter.GetEnumFileLabel(BoltType.GROUTED_TIEBACK));

            // Numeric values and flags are written from the backing fields under keys matching the
            // property names; fromXML reads the same keys back.
            xBoltType.Item("TensileCapacity", this._tensileCapacity);
            xBoltType.Item("PlateCapacity", this._plateCapacity);
            xBoltType.Item("ShearCapacity", this._shearCapacity);
            xBoltType.Item("CompressionCapacity", this._compressionCapacity);
            xBoltType.Item("UseCompressionCapacity", this._useCompressionCapacity);
            xBoltType.Item("UseShearCapacity", this._useShearCapacity);
            xBoltType.Item("BondStrength", this._bondStrength);
            xBoltType.Item("UsePercentOfLength", this._usePercentOfLength);
            xBoltType.Item("PercentOfLength", this._percentOfLength);
            xBoltType.Item("BondLength", this._bondLength);
            xBoltType.Item("MaterialDependent", this._materialDependent);

            //Common type info
            xBoltType.Item("CommonType", (CommonType == null) ? "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" : this._commonType);
            // Each string is checked on its own, as CommonType is just above: a null becomes the
            // NULL_ marker so fromXML can tell it apart from an empty string.
            xBoltType.Item("ShortCommonType", (ShortCommonType == null) ? "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" : this._shortCommonType);
            xBoltType.Item("CommonTypeTooltip", (CommonTypeTooltip == null) ? "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" : this._commonTypeTooltip);
            xBoltType.Item("PlateCapacityType", (PlateCapacityType == null) ? "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" : this._plateCapacityType);
            xBoltType.Item("NutCapacityType", (NutCapacityType == null) ? "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" : this._nutCapacityType);
            xBoltType.Item("BondStrengthType", (BondStrengthType == null) ? "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" : this._bondStrengthType);
            xBoltType.Item("BondStrengthMaterial", (BondStrengthMaterial == null) ? "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" : this._bondStrengthMaterial);

            return xBoltType;
        }

        public override void fromXML(XObjectElement xBoltType, XDocumentWithMetadata xDoc)
        {
            // Each read passes the current field as the second argument to Item, and the result is
            // assigned through the setter.
            this.TensileCapacity         = xBoltType.Item("TensileCapacity", this._tensileCapacity);
            this.PlateCapacity           = xBoltType.Item("PlateCapacity", this._plateCapacity);
            this.ShearCapacity           = xBoltType.Item("ShearCapacity", this._shearCapacity);
            this.CompressionCapacity     = xBoltType.Item("CompressionCapacity", this._compressionCapacity);
            this.UseCompressionCapacity  = xBoltType.Item("UseCompressionCapacity", this._useCompressionCapacity);
            this.UseShearCapacity        = xBoltType.Item("UseShearCapacity", this._useShearCapacity);
            this.BondStrength            = xBoltType.Item("BondStrength", this._bondStrength);
            this.UsePercentOfLength      = xBoltType.Item("UsePercentOfLength", this._usePercentOfLength);
            this.PercentOfLength         = xBoltType.Item("PercentOfLength", this._percentOfLength);
            this.BondLength              = xBoltType.Item("BondLength", this._bondLength);
            this.MaterialDependent       = xBoltType.Item("MaterialDependent", this._materialDependent);
            // For every string, a stored NULL_ marker turns back into null; otherwise the key is
            // read a second time and that value is assigned, undoing the per-field substitution in
            // toXML.
            this.CommonType              = (xBoltType.Item("CommonType", this._commonType) == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}") ? null : xBoltType.Item("CommonType", this._commonType);
            this.ShortCommonType         = (xBoltType.Item("ShortCommonType", this._shortCommonType) == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}") ? null : xBoltType.Item("ShortCommonType", this._shortCommonType);
            this.CommonTypeTooltip       = (xBoltType.Item("CommonTypeTooltip", this._commonTypeTooltip) == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}") ? null : xBoltType.Item("CommonTypeTooltip", this._commonTypeTooltip);
            this.BondStrengthMaterial    = (xBoltType.Item("BondStrengthMaterial", this._bondStrengthMaterial) == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}") ? null : xBoltType.Item("BondStrengthMaterial", this._bondStrengthMaterial);
            this.BondStrengthType        = (xBoltType.Item("BondStrengthType", this._bondStrengthType) == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}") ? null : xBoltType.Item("BondStrengthType", this._bondStrengthType);
            this.NutCapacityType         = (xBoltType.Item("NutCapacityType", this._nutCapacityType) == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}") ? null : xBoltType.Item("NutCapacityType", this._nutCapacityType);
            this.PlateCapacityType       = (xBoltType.Item("PlateCapacityType", this._plateCapacityType) == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}") ? null : xBoltType.Item("PlateCapacityType", this._plateCapacityType);
        }

        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            // Base conversion first; then the four forces, the force-per-length bond strength and
            // the bond length are each rescaled by their own unit type.
            base.ConvertToUnit(oldUnit, newUnit);

            this.TensileCapacity = Units.SpecialConversions(this._tensileCapacity, oldUnit, newUnit, Unit.UnitType.FORCE);
            this.PlateCapacity   = Units.SpecialConversions(this._plateCapacity, oldUnit, newUnit, Unit.UnitType.FORCE);
            this.ShearCapacity   = Units.SpecialConversions(this._shearCapacity, oldUnit, newUnit, Unit.UnitType.FORCE);
            this.CompressionCapacity = Units.SpecialConversions(this._compressionCapacity, oldUnit, newUnit, Unit.UnitType.FORCE);
            this.BondStrength    = Units.SpecialConversions(this._bondStrength, oldUnit, newUnit, Unit.UnitType.BOND_STRENGTH_FORCE_PER_LENGTH);
            this.BondLength      = Units.SpecialConversions(this._bondLength, oldUnit, newUnit, Unit.UnitType.LENGTH);
        }

        /// <summary>
        /// Protected, so derived types can get the plain inherited tree without the categories that
        /// buildTree appends here.
        /// </summary>
        protected RFCPropertyTree buildBasicTree(IStagedProject proj)
        {
            return base.buildTree(proj);
        }

        public override RFCPropertyTree buildTree(IStagedProject proj)
        {
            RFCPropertyTree returns;
            returns = base.buildTree(proj);

            // Selected Common Type appears only when the short name has visible text.
            if (!String.IsNullOrWhiteSpace(ShortCommonType))
            {
                // Update category name if value is available
                int selected = returns.AddNodeToRoot("Selected Common Type");
                returns.AddNodeAsChild(selected, "ShortCommonType");
            }

            // The Bond Length category always appears with exactly one child: PercentOfLength in
            // percent mode and BondLength otherwise, matching the value GetBondLength uses.
            int bondInfoIndex = returns.AddNodeToRoot("Bond Length");
            if (UsePercentOfLength)
            {
                returns.AddNodeAsChild(bondInfoIndex, "PercentOfLength");
            }
            else
            {
                returns.AddNodeAsChild(bondInfoIndex, "BondLength");
            }

            // Tensile and plate capacities always appear; shear and compression appear only when
            // their flags are set, even though their values are kept either way.
            int capacity = returns.AddNodeToRoot("Capacity");
            returns.AddNodeAsChild(capacity, "TensileCapacity");
            returns.AddNodeAsChild(capacity, "PlateCapacity");
            
            if (UseShearCapacity)
            {
                returns.AddNodeAsChild(capacity, "ShearCapacity");
            }

            if (UseCompressionCapacity)
            {
                returns.AddNodeAsChild(capacity, "CompressionCapacity");
            }

            // Pullout Strength groups the bond strength with the material-dependence flag.
            int pulloutStrength = returns.AddNodeToRoot("Pullout Strength");
            returns.AddNodeAsChild(pulloutStrength, "BondStrength");
            returns.AddNodeAsChild(pulloutStrength, "MaterialDependent");

            return returns;
        }
        #endregion Abstract members implementation

        public double GetBondLength(double boltLength, IStagedProject project, Stage currentStage, Stage bolt_install_stage)
        {
            // Percent mode scales the bolt length: boltLength 20 with PercentOfLength 10 gives 20
            // × 0.1 = 2; otherwise the fixed _bondLength is taken as it is.
            double aReturn = UsePercentOfLength
                ? boltLength * (_percentOfLength / 100.0)
                : _bondLength;

            // Bonded length is bounded by zero and the bolt length
            if (aReturn > boltLength)
            {
                // Example: a fixed BondLength of 25 on a bolt of length 20 returns 20, and a
                // percentage above 100 is likewise cut to the full bolt length.
                aReturn = boltLength;
            }
            else if (aReturn < 0)
            {
                // A negative fixed length or percentage gives a negative value here, which is
                // raised to 0.
                aReturn = 0;
            }
            return aReturn;
        }
    }
}
