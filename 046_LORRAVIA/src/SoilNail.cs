/*
 * Soil nail bolt type that holds an orientation, tensile, plate, shear and compression capacities,
 * a bond strength and several type-name strings. Each setter raises a change event with the old
 * and new values, and only when the value actually changes. Copying, cloning, defaults, XML
 * loading and unit conversion all assign through the public properties, so each of them fires
 * events for the values that differ. Shear and compression capacities appear in the property trees
 * only when their Use flags are set, and the flags are read when a tree is built.
 */
using System;
using System.ComponentModel;

namespace LORRAVIA
{
    public class SoilNail : Bolt, IMaterialDependent, IDesignFactors, IPulloutStripping, IBondStrength
    {
        /// <summary>
        /// Backing fields. The setters compare against these before raising events, and
        /// ConvertToUnit and toXML read them directly.
        /// </summary>
        BoltForceOrientation _forceOrientation;
        double _tensileCapacity;
        double _plateCapacity;
        double _shearCapacity;
        double _compressionCapacity;
        string _bondStrengthMaterial;
        string _bondStrengthType;
        string _plateCapacityType;
        string _nutCapacityType;
        bool _useShearCapacity;
        bool _useCompressionCapacity;
        double _bondStrength;
        bool _materialDependent;

        #region Ctor

        public SoilNail()
            : base()
        {
        }

        /// <summary>
        /// Copies values only when other is a SoilNail. Any other bolt type leaves this instance as
        /// the base constructor built it.
        /// </summary>
        public SoilNail(Bolt other)
            : base()
        {
            copyFrom(other);
        }

        #endregion

        /// <summary>
        /// Fixed SOIL_NAIL tag. toXML writes the same value as BoltTypeName.
        /// </summary>
        public override BoltType BoltType
        {
            get { return BoltType.SOIL_NAIL; }
        }

        /// <summary>
        /// The type check comes first: a null or non-SoilNail source copies nothing and every
        /// current value stays. For a SoilNail source, each property is set through its setter,
        /// including the base CommonType, ShortCommonType and CommonTypeTooltip strings.
        /// propStatsMap becomes a new StatsDictionary built from the source map, not the source's
        /// own instance.
        /// </summary>
        public override void copyFrom(Bolt temp)
        {
            if (temp != null && temp is SoilNail)
            {
                SoilNail boltTemp = temp as SoilNail;
                this.ForceOrientation = boltTemp.ForceOrientation;
                this.TensileCapacity = boltTemp.TensileCapacity;
                this.PlateCapacity = boltTemp.PlateCapacity;
                this.ShearCapacity = boltTemp.ShearCapacity;
                this.CompressionCapacity = boltTemp.CompressionCapacity;
                this.UseCompressionCapacity = boltTemp.UseCompressionCapacity;
                this.UseShearCapacity = boltTemp.UseShearCapacity;
                this.BondStrength = boltTemp.BondStrength;
                this.MaterialDependent = boltTemp.MaterialDependent;
                this.CommonType = boltTemp.CommonType;
                this.ShortCommonType = boltTemp.ShortCommonType;
                this.CommonTypeTooltip = boltTemp.CommonTypeTooltip;
                this.NutCapacityType = boltTemp.NutCapacityType;
                this.PlateCapacityType = boltTemp.PlateCapacityType;
                this.BondStrengthType = boltTemp.BondStrengthType;
                this.BondStrengthMaterial = boltTemp.BondStrengthMaterial;
                base.propStatsMap = new StatsDictionary(boltTemp.propStatsMap);
            }
        }

        #region IBolt Properties

        [DisplayName("Force Orientation")]
        [ComboProperty(typeof(BoltForceOrientation))]
        [DisplayProperty("Force Orientation", "ForceOrientation")]
        [SearchableProperty(true, true)]
        [ResettingProperty]
        public BoltForceOrientation ForceOrientation
        {
            get { return _forceOrientation; }
            set
            {
                // Assigning an equal value is ignored, so no event fires. The event carries both
                // the old and the new value, and every setter in this class follows the same
                // pattern.
                if (_forceOrientation != value)
                {
                    BoltForceOrientation _old = _forceOrientation;
                    _forceOrientation = value;
                    this.RaisePropertyChanged("ForceOrientation", _old, value);
                }
            }
        }

        #endregion

        #region IDesignFactors Props
        /// <summary>
        /// The "[0,inf)" range and the FORCE unit are attribute metadata. The setter itself accepts
        /// any value, negatives included.
        /// </summary>
        [DisplayName("Tensile Capacity")]
        [DisplayProperty("Tensile Capacity", "[0,inf)", Unit.UnitType.FORCE, "TensileCapacity")]
        [StatisticalProperty()]
        [SearchableProperty(true, true)]
        public double TensileCapacity
        {
            get { return _tensileCapacity; }
            set
            {
                if (_tensileCapacity != value)
                {
                    double _old = _tensileCapacity;
                    _tensileCapacity = value;
                    this.RaisePropertyChanged("TensileCapacity", _old, value);
                }
            }
        }

        /// <summary>
        /// PlateCapacity is also the only capacity listed by GetPulloutStrippingTree.
        /// </summary>
        [DisplayName("Plate Capacity")]
        [DisplayProperty("Plate Capacity", "[0,inf)", Unit.UnitType.FORCE, "PlateCapacity")]
        [StatisticalProperty()]
        [SearchableProperty(true, true)]
        public double PlateCapacity
        {
            get { return _plateCapacity; }
            set
            {
                if (_plateCapacity != value)
                {
                    double _old = _plateCapacity;
                    _plateCapacity = value;
                    this.RaisePropertyChanged("PlateCapacity", _old, value);
                }
            }
        }

        /// <summary>
        /// ShearCapacity keeps its value while UseShearCapacity is false. The flag only decides
        /// whether the trees show it, and the value is still saved and converted.
        /// </summary>
        [DisplayName("Shear Capacity")]
        [DisplayProperty("Shear Capacity", "[0,inf)", Unit.UnitType.FORCE, "ShearCapacity")]
        [StatisticalProperty()]
        [SearchableProperty(true, true)]
        public double ShearCapacity
        {
            get { return _shearCapacity; }
            set
            {
                if (_shearCapacity != value)
                {
                    double _old = _shearCapacity;
                    _shearCapacity = value;
                    this.RaisePropertyChanged("ShearCapacity", _old, value);
                }
            }
        }

        /// <summary>
        /// Same arrangement as ShearCapacity, paired with UseCompressionCapacity.
        /// </summary>
        [DisplayName("Compression Capacity")]
        [DisplayProperty("Compression Capacity", "[0,inf)", Unit.UnitType.FORCE, "CompressionCapacity")]
        [StatisticalProperty()]
        [SearchableProperty(true, true)]
        public double CompressionCapacity
        {
            get { return _compressionCapacity; }
            set
            {
                if (_compressionCapacity != value)
                {
                    double _old = _compressionCapacity;
                    _compressionCapacity = value;
                    this.RaisePropertyChanged("CompressionCapacity", _old, value);
                }
            }
        }

        #endregion

        #region IBondStrengthProps

        /// <summary>
        /// Free text stored as given. Nothing in this class checks it against a material list, and
        /// a null value is saved through the marker string in toXML.
        /// </summary>
        [DisplayName("Bond Strength Material")]
        [DisplayProperty("Pullout Strength", "[0,inf)", Unit.UnitType.PRESSURE, "BondStrengthMaterial")]
        [SearchableProperty(true, true)]
        public string BondStrengthMaterial
        {
            get { return _bondStrengthMaterial; }
            set
            {
                if (_bondStrengthMaterial != value)
                {
                    string _old = _bondStrengthMaterial;
                    _bondStrengthMaterial = value;
                    this.RaisePropertyChanged("BondStrengthMaterial", _old, value);                    
                }
            }
        }

        [DisplayName("Bond Strength Type")]
        [DisplayProperty("Pullout Strength", "BondStrengthType")]
        [SearchableProperty(true, true)]
        public string BondStrengthType
        {
            get { return _bondStrengthType; }
            set
            {
                if (_bondStrengthType != value)
                {
                    string _old = _bondStrengthType;
                    _bondStrengthType = value;
                    this.RaisePropertyChanged("BondStrengthType", _old, value);                   
                }
            }
        }

        #endregion

        #region allowed entry strings

        /// <summary>
        /// PlateCapacityType and NutCapacityType are plain strings that this class only copies,
        /// saves and resets. No tree built here shows them.
        /// </summary>
        [DisplayName("Plate Capacity Type")]
        [DisplayProperty("Capacity", "PlateCapacityType")]
        [SearchableProperty(true, true)]
        public string PlateCapacityType
        {
            get { return _plateCapacityType; }
            set
            {
                if (_plateCapacityType != value)
                {
                    string _old = _plateCapacityType;
                    _plateCapacityType = value;
                    this.RaisePropertyChanged("PlateCapacityType", _old, value);
                }
            }
        }

        [DisplayName("Nut Capacity Type")]
        [DisplayProperty("Capacity", "NutCapacityType")]
        [SearchableProperty(true, true)]
        public string NutCapacityType
        {
            get { return _nutCapacityType; }
            set
            {
                if (_nutCapacityType != value)
                {
                    string _old = _nutCapacityType;
                    _nutCapacityType = value;
                    this.RaisePropertyChanged("NutCapacityType", _old, value);
                }
            }
        }

        #endregion

        #region other props

        /// <summary>
        /// Toggling this flag changes which nodes buildTree and buildGeneralTree add for
        /// ShearCapacity.
        /// </summary>
        [DisplayProperty("Use Shear Capacity", "UseShearCapacity")]
        [ResettingProperty]
        public bool UseShearCapacity
        {
            get { return _useShearCapacity; }
            set
            {
                if (_useShearCapacity != value)
                {
                    bool _old = _useShearCapacity;
                    _useShearCapacity = value;
                    this.RaisePropertyChanged("UseShearCapacity", _old, value);
                }
            }
        }

        [DisplayProperty("Use Compression Capacity", "UseCompressionCapacity")]
        [ResettingProperty]
        public bool UseCompressionCapacity
        {
            get { return _useCompressionCapacity; }
            set
            {
                if (_useCompressionCapacity != value)
                {
                    bool _old = _useCompressionCapacity;
                    _useCompressionCapacity = value;
                    this.RaisePropertyChanged("UseCompressionCapacity", _old, value);
                }
            }
        }

        /// <summary>
        /// Converted as PRESSURE in ConvertToUnit. Shown under Pullout Strength in buildTree and
        /// under Bond Strength in GetPulloutStrippingTree.
        /// </summary>
        [DisplayProperty("Bond Strength", "[0,inf)", Unit.UnitType.PRESSURE, "BondStrength")]
        [StatisticalProperty()]
        public double BondStrength
        {
            get { return _bondStrength; }
            set
            {
                if (_bondStrength != value)
                {
                    double _old = _bondStrength;
                    _bondStrength = value;
                    this.RaisePropertyChanged("BondStrength", _old, value);
                }
            }
        }

        /// <summary>
        /// Stored and shown next to BondStrength. Nothing in this class changes how BondStrength is
        /// used when this flag is true.
        /// </summary>
        [DisplayProperty("Material Dependent", "MaterialDependent")]
        [ResettingProperty()]
        [SubDialogProperty]
        public bool MaterialDependent
        {
            get { return _materialDependent; }
            set
            {
                if (_materialDependent != value)
                {
                    bool _old = _materialDependent;
                    _materialDependent = value;
                    this.RaisePropertyChanged("MaterialDependent", _old, value);
                }
            }
        }

        #endregion

        #region Bolt Overrides

        /// <summary>
        /// Cloning goes through the copy constructor, so the new nail has the same values and its
        /// own StatsDictionary.
        /// </summary>
        public override Bolt clone()
        {
            return new SoilNail(this);
        }

        /// <summary>
        /// Resets every SoilNail field and the base type-name strings to fixed defaults. Tensile
        /// capacity, plate capacity and bond strength are passed through the Units conversion
        /// helpers with the shown numbers. Shear and compression become zero with their Use flags
        /// off, and every text field becomes empty rather than null.
        /// </summary>
        public override void restoreDefaults(Units units)
        {
            this.ForceOrientation = BoltForceOrientation.PARALLEL;
            this.TensileCapacity = units.convert_force(0.1, 4);
            this.PlateCapacity = units.convert_force(0.1, 4);
            this.ShearCapacity = 0;
            this.CompressionCapacity = 0;
            this.UseShearCapacity = false;
            this.UseCompressionCapacity = false;
            this.BondStrength = units.convert_force_per_length(0.05, 4); ;
            this.MaterialDependent = false;
            this.CommonType = String.Empty;
            this.ShortCommonType = String.Empty;
            this.CommonTypeTooltip = String.Empty;
            this.PlateCapacityType = String.Empty;
            this.NutCapacityType = String.Empty;
            this.BondStrengthType = String.Empty;
            this.BondStrengthMaterial = String.Empty;
        }

        #endregion

        #region XML IO

        /// <summary>
        /// Writes every field under its property name, and BoltTypeName records the soil-nail enum
        /// label next to the data. A null text field is written as a fixed marker string instead.
        /// fromXML turns that marker into an empty string, so null does not survive a save and
        /// load.
        /// </summary>
        public override XObjectElement toXML(XObjectElement xBoltType, XDocumentWithMetadata xDoc)
        {
            xBoltType.Item("ForceOrientation", EnumViewConverter.GetEnumFileLabel(_forceOrientation));
            xBoltType.Item("BoltTypeName", EnumViewConverter.GetEnumFileLabel(BoltType.SOIL_NAIL)); // this is to check in loading that it is a SoilNail bolt
            xBoltType.Item("TensileCapacity", _tensileCapacity);
            xBoltType.Item("PlateCapacity", _plateCapacity);
            xBoltType.Item("ShearCapacity", _shearCapacity);
            xBoltType.Item("CompressionCapacity", _compressionCapacity);
            xBoltType.Item("UseCompressionCapacity", _useCompressionCapacity);
            xBoltType.Item("UseShearCapacity", _useShearCapacity);
            xBoltType.Item("BondStrength", _bondStrength);
            xBoltType.Item("MaterialDependent", _materialDependent);

            xBoltType.Item("CommonType", this.CommonType == null ? "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" : _commonType);
            xBoltType.Item("ShortCommonType", this.ShortCommonType == null ? "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" : _shortCommonType);
            xBoltType.Item("CommonTypeTooltip", this.CommonTypeTooltip == null ? "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" : _commonTypeTooltip);

            xBoltType.Item("PlateCapacityType", this.PlateCapacityType == null ? "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" : _plateCapacityType);
            xBoltType.Item("NutCapacityType", this.NutCapacityType == null ? "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" : _nutCapacityType);
            xBoltType.Item("BondStrengthType", this.BondStrengthType == null ? "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" : _bondStrengthType);
            xBoltType.Item("BondStrengthMaterial", this.BondStrengthMaterial == null ? "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" : _bondStrengthMaterial);

            // The stats map is written last, through its own toXML, as a boltTypeStatsMap child
            // under the boltTypeData tag that fromXML reads back.
            xBoltType.Add(base.propStatsMap.toXML(new XObjectElement("boltTypeStatsMap", base.propStatsMap.GetType()), xDoc, "boltTypeData"));
            return xBoltType;
        }

        /// <summary>
        /// Reads the same names that toXML writes, passing each field's current value as the second
        /// argument. Values are assigned through the setters, so changed values raise events.
        /// </summary>
        public override void fromXML(XObjectElement xBoltType, XDocumentWithMetadata xDoc)
        {
            BoltForceOrientation defaultorientation = BoltForceOrientation.PARALLEL;
            // Orientation is stored as a file label. The read uses the PARALLEL label as its
            // second argument, then maps the label back to the enum value.
            string orientation = xBoltType.Item("ForceOrientation", EnumViewConverter.GetEnumFileLabel(defaultorientation));
            this.ForceOrientation = (BoltForceOrientation)EnumViewConverter.GetEnumValueFromFileLabel(typeof(BoltForceOrientation), orientation);
            this.TensileCapacity = xBoltType.Item("TensileCapacity", _tensileCapacity);
            this.PlateCapacity = xBoltType.Item("PlateCapacity", _plateCapacity);
            this.ShearCapacity = xBoltType.Item("ShearCapacity", _shearCapacity);
            this.CompressionCapacity = xBoltType.Item("CompressionCapacity", _compressionCapacity);
            this.UseCompressionCapacity = xBoltType.Item("UseCompressionCapacity", _useCompressionCapacity);
            this.UseShearCapacity = xBoltType.Item("UseShearCapacity", _useShearCapacity);
            this.BondStrength = xBoltType.Item("BondStrength", _bondStrength);
            this.MaterialDependent = xBoltType.Item("MaterialDependent", _materialDependent);

            // Check for null strings in common type info
            this.CommonType = xBoltType.Item("CommonType", _commonType) == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? string.Empty : xBoltType.Item("CommonType", _commonType);
            // As with CommonType above, each text item is read twice: once to compare with the
            // marker and once for the value. A marker becomes string.Empty, and anything else is
            // kept as read.
            this.ShortCommonType = xBoltType.Item("ShortCommonType", _shortCommonType) == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? string.Empty : xBoltType.Item("ShortCommonType", _shortCommonType);
            this.CommonTypeTooltip = xBoltType.Item("CommonTypeTooltip", _commonTypeTooltip) == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? string.Empty : xBoltType.Item("CommonTypeTooltip", _commonTypeTooltip);

            // Check for null strings in material info
            this.BondStrengthMaterial = xBoltType.Item("BondStrengthMaterial", _bondStrengthMaterial) == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? string.Empty : xBoltType.Item("BondStrengthMaterial", _bondStrengthMaterial);
            this.BondStrengthType = xBoltType.Item("BondStrengthType", _bondStrengthType) == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? string.Empty : xBoltType.Item("BondStrengthType", _bondStrengthType);
            this.NutCapacityType = xBoltType.Item("NutCapacityType", _nutCapacityType) == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? string.Empty : xBoltType.Item("NutCapacityType", _nutCapacityType);
            this.PlateCapacityType = xBoltType.Item("PlateCapacityType", _plateCapacityType) == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? string.Empty : xBoltType.Item("PlateCapacityType", _plateCapacityType);

            // When the element is absent, the stats map keeps whatever it held before loading.
            XObjectElement boltTypeStatsMap = xBoltType.ObjectElement("boltTypeStatsMap");
            if (boltTypeStatsMap != null)
            {
                base.propStatsMap.fromXML(boltTypeStatsMap, xDoc, "boltTypeData");
            }
        }

        #endregion

        #region units

        /// <summary>
        /// Tensile, plate, shear and compression capacities and bond strength are converted
        /// across a unit change.
        /// </summary>
        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            // The base conversion runs first. Each value is then read from its backing field and
            // converted with Units.SpecialConversions, the four capacities as FORCE and bond
            // strength as PRESSURE, then assigned through its setter.
            base.ConvertToUnit(oldUnit, newUnit);
            TensileCapacity = Units.SpecialConversions(_tensileCapacity, oldUnit, newUnit, Unit.UnitType.FORCE);
            PlateCapacity = Units.SpecialConversions(_plateCapacity, oldUnit, newUnit, Unit.UnitType.FORCE);
            ShearCapacity = Units.SpecialConversions(_shearCapacity, oldUnit, newUnit, Unit.UnitType.FORCE);
            CompressionCapacity = Units.SpecialConversions(_compressionCapacity, oldUnit, newUnit, Unit.UnitType.FORCE);
            BondStrength = Units.SpecialConversions(_bondStrength, oldUnit, newUnit, Unit.UnitType.PRESSURE);
        }

        #endregion

        #region PropertyTree

        /// <summary>
        /// Adds to the base tree in this order: orientation, a Selected Manufacturer group, a
        /// Capacity group and a Pullout Strength group. The manufacturer group appears only when
        /// ShortCommonType is neither blank nor EMPTY_COMMON_TYPE. In the Capacity group, shear and
        /// compression values appear only when their Use flags are set, and the flags are read at
        /// this call.
        /// </summary>
        public override RFCPropertyTree buildTree(IStagedProject proj)
        {
            RFCPropertyTree tree = base.buildTree(proj);
            tree.AddNodeToRoot("ForceOrientation");

            if(!string.IsNullOrWhiteSpace(this.ShortCommonType) && ShortCommonType != EMPTY_COMMON_TYPE)
            {
                int ndx = tree.AddNodeToRoot("Selected Manufacturer", eRFCPropertyTreeFilters.INFOVIEWER);
                tree.AddNodeAsChild(ndx, "ShortCommonType", eRFCPropertyTreeFilters.INFOVIEWER);
            }

            int cap = tree.AddNodeToRoot("Capacity");
            tree.AddNodeAsChild(cap, "TensileCapacity");
            tree.AddNodeAsChild(cap, "PlateCapacity");
            // The Use toggles get an RFCPropertyNotFilter on INFOVIEWER, while the value nodes get
            // no filter.
            tree.AddNodeAsChild(cap, "UseShearCapacity", new RFCPropertyNotFilter(eRFCPropertyTreeFilters.INFOVIEWER));
            if (this.UseShearCapacity)
                tree.AddNodeAsChild(cap, "ShearCapacity");
            tree.AddNodeAsChild(cap, "UseCompressionCapacity", new RFCPropertyNotFilter(eRFCPropertyTreeFilters.INFOVIEWER));
            if (this.UseCompressionCapacity)
                tree.AddNodeAsChild(cap, "CompressionCapacity");
            
            int psStr = tree.AddNodeToRoot("Pullout Strength");
            tree.AddNodeAsChild(psStr, "BondStrength");
            tree.AddNodeAsChild(psStr, "MaterialDependent");

            return tree;
        }

        /// <summary>
        /// Starts from base.buildGeneralTree and lists ShortCommonType at the root instead of in a
        /// group. Capacities are split into Tensile and Shear and Compression groups. Plate
        /// capacity and the pullout group are not added here.
        /// </summary>
        public override RFCPropertyTree buildGeneralTree(IStagedProject proj, bool active)
        {
            RFCPropertyTree tree = base.buildGeneralTree(proj, active);
            tree.AddNodeToRoot("ForceOrientation");

            if (!string.IsNullOrWhiteSpace(this.ShortCommonType) && this.ShortCommonType != EMPTY_COMMON_TYPE)
            {
                tree.AddNodeToRoot("ShortCommonType", eRFCPropertyTreeFilters.INFOVIEWER);
            }

            int cap = tree.AddNodeToRoot("Tensile");
            tree.AddNodeAsChild(cap, "TensileCapacity");
            // The group gets a NONE filter when either Use flag is set, and otherwise an
            // INFOVIEWER not-filter. For example, both flags false gives the not-filter, while
            // only UseShearCapacity true gives NONE.
            int shearcomp = tree.AddNodeToRoot("Shear and Compression", UseShearCapacity || UseCompressionCapacity ? new RFCPropertyFilter(eRFCPropertyTreeFilters.NONE) : new RFCPropertyNotFilter(eRFCPropertyTreeFilters.INFOVIEWER));
            tree.AddNodeAsChild(shearcomp, "UseShearCapacity");
            if (this.UseShearCapacity)
                tree.AddNodeAsChild(shearcomp, "ShearCapacity");
            tree.AddNodeAsChild(shearcomp, "UseCompressionCapacity");
            if (this.UseCompressionCapacity)
                tree.AddNodeAsChild(shearcomp, "CompressionCapacity");

            return tree;
        }

        #endregion

        #region PropertyTreeInterface

        /// <summary>
        /// Starts from an empty tree over this object rather than the base tree, so only plate
        /// capacity, bond strength and MaterialDependent appear.
        /// </summary>
        public RFCPropertyTree GetPulloutStrippingTree()
        {
            RFCPropertyTree tree = new RFCPropertyTree(this);

            int cap = tree.AddNodeToRoot("Plate Capacity");
            tree.AddNodeAsChild(cap, "PlateCapacity");

            int psStr = tree.AddNodeToRoot("Bond Strength");
            tree.AddNodeAsChild(psStr, "BondStrength");
            tree.AddNodeAsChild(psStr, "MaterialDependent");

            return tree;
        }

        /// <summary>
        /// Returns a tree over this object with no nodes added here.
        /// </summary>
        public RFCPropertyTree GetDesignFactorTree()
        {
            return new RFCPropertyTree(this);
        }

        #endregion
    }
}
