/*
 * Models a grouted tieback bolt type: force orientation, tensile, plate, shear and compression
 * capacities, bond strength, and the settings that decide its bonded length. Every public setter
 * stores a changed value and reports the old and new values through RaisePropertyChanged.
 * copyFrom, clone, restoreDefaults and fromXML all assign through those setters. toXML and fromXML
 * must use the same element names, with a sentinel string standing in for null text fields.
 * GetBondLength turns the length settings into a usable length. The tree builders expose different
 * subsets of the properties, picked from the current toggle values.
 */
namespace LORRAVIA {
    /// <summary>
    /// Besides the Bolt base members, the class implements the material-dependence, bond-strength,
    /// pullout/stripping and design-factor interfaces. The pullout/stripping and design-factor
    /// interfaces are met by GetPulloutStrippingTree and GetDesignFactorTree at the end of the
    /// class.
    /// </summary>
    public class GroutedTieback : Bolt, IMaterialDependent, IBondStrength, IPulloutStripping, IDesignFactors {
        //3.2 Pull-Out Strength
        //NOTES:
        // 1) [Use of % of length/bond length] simple boolean to toggle using USER BondLength or USER PercentOfLength in calculation
        //  see GetBondLength

        private const string NULL_COMMON_TYPE_MARKER = "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}";

        //3.0 ForceOrientation
        private BoltForceOrientation _forceOrientation;

        //3.1
        //2.0
        private double _tensileCapacity;
        //2.6
        private double _plateCapacity;

        //STATS
        //3.2
        private string _bondStrengthMaterial;
        /// <summary>
        /// Descriptive text fields with no effect on any calculation here. toXML writes them with
        /// the null sentinel substituted, and fromXML turns the sentinel back into an empty string,
        /// so a null never survives a save and load.
        /// </summary>
        private string _bondStrengthType;
        private string _plateCapacityType;
        private string _nutCapacityType;

        /// <summary>
        /// These values appear in the property trees only when the matching Use flag below is set.
        /// They are still copied, saved and unit-converted whatever the flag holds.
        /// </summary>
        private double _shearCapacity;
        private double _compressionCapacity;
        //2.0
        private bool _useShearCapacity;
        /// <summary>
        /// Together with _useShearCapacity, this decides whether the shear and compression entries
        /// are added to buildTree and buildGeneralTree.
        /// </summary>
        private bool _useCompressionCapacity;
        //Pullout
        private double _bondStrength;

        //2.0
        private bool _materialDependent;
        /// <summary>
        /// Chooses the source of the bond length in GetBondLength: true uses _percentOfLength of
        /// the bolt length, false uses the absolute _bondLength.
        /// </summary>
        private bool _usePercentOfLength;
        /// <summary>
        /// Stored on a 0 to 100 scale, not as a fraction. GetBondLength divides it by 100, so 10
        /// means a tenth of the bolt length.
        /// </summary>
        private double _percentOfLength;
        /// <summary>
        /// Absolute bond length, read only when _usePercentOfLength is false. It is rescaled as a
        /// LENGTH in ConvertToUnit, while the percentage is not.
        /// </summary>
        private double _bondLength;



        /// <summary>
        /// The fields declared here keep their language defaults (zero, false, null strings, the
        /// enum's zero value) until restoreDefaults, copyFrom or fromXML assigns them.
        /// </summary>
        public GroutedTieback() : base() {

        }

        /************************************************************************/


        public GroutedTieback(Bolt other) : base() {
            // Delegates entirely to copyFrom, so a Bolt that is not a GroutedTieback gives an
            // object whose own fields keep their language defaults.
            copyFrom(other);
        }
        /************************************************************************/


        public override BoltType BoltType {
            get {
                // Fixed for the class. toXML writes this same enum's file label under
                // BoltTypeName.
                return BoltType.GROUTED_TIEBACK;
            }
        }
        /************************************************************************/
        public override void copyFrom(Bolt temp) {
            // The `is` test also rejects null, so passing any other bolt type, or null, makes this
            // a silent no-op rather than an exception.
            if(temp != null && temp is GroutedTieback) {
                GroutedTieback other = temp as GroutedTieback;
                //3.1
                this.ForceOrientation = other.ForceOrientation;
                this.TensileCapacity = other.TensileCapacity;
                this.PlateCapacity = other.PlateCapacity;
                this.ShearCapacity = other.ShearCapacity;
                this.CompressionCapacity = other.CompressionCapacity;
                this.UseCompressionCapacity = other.UseCompressionCapacity;
                this.UseShearCapacity = other.UseShearCapacity;
                //3.2
                this.MaterialDependent = other.MaterialDependent;
                this.UsePercentOfLength = other.UsePercentOfLength;
                this.PercentOfLength = other.PercentOfLength;
                this.BondLength = other.BondLength;
                this.BondStrength = other.BondStrength;
                //STATS
                this.BondStrengthMaterial = other.BondStrengthMaterial;
                this.BondStrengthType = other.BondStrengthType;
                this.NutCapacityType = other.NutCapacityType;
                this.PlateCapacityType = other.PlateCapacityType;
                //MANUFACTURING
                this.CommonType = other.CommonType;
                this.ShortCommonType = other.ShortCommonType;
                this.CommonTypeTooltip = other.CommonTypeTooltip;

                // A new StatsDictionary is built from the other object's map instead of sharing
                // its reference, so the two bolts do not hold the same map instance.
                this.propStatsMap = new StatsDictionary(other.propStatsMap);
            }
        }
        /************************************************************************/
        /*                               3.0 ForceOrientation                              */
        /************************************************************************/
        [System.ComponentModel.DisplayName("Force Orientation")]
        [ComboProperty(typeof(BoltForceOrientation))]
        [SearchableProperty(true, true)]
        [ResettingPropertyAttribute]
        [DisplayProperty("Force Orientation", "ForceOrientation")]
        public BoltForceOrientation ForceOrientation {
            get { return _forceOrientation; }
            set {
                // Each setter in this class follows the same pattern: it returns early when the
                // value is unchanged, so listeners only see real changes, and it captures the old
                // value before overwriting so both can be passed to RaisePropertyChanged.
                if(_forceOrientation != value) {
                    BoltForceOrientation old = _forceOrientation;
                    _forceOrientation = value;
                    RaisePropertyChanged("ForceOrientation", old, value);
                }
            }
        }
        /************************************************************************/
        [System.ComponentModel.DisplayName("Tensile Capacity")]
        [DisplayProperty("Tensile Capacity", "[0,inf)", LORRAVIA.Unit.UnitType.FORCE, "TensileCapacity")]
        [StatisticalProperty]
        [SearchableProperty(true, true)]
        public double TensileCapacity {
            get { return _tensileCapacity; }
            set {
                // The [0,inf) range lives only in the DisplayProperty attribute. The setter itself
                // accepts any value, including negatives.
                if(_tensileCapacity != value) {
                    double old = _tensileCapacity;
                    _tensileCapacity = value;
                    RaisePropertyChanged("TensileCapacity", old, value);
                }
            }
        }
        /************************************************************************/
        [System.ComponentModel.DisplayName("Plate Capacity")]
        [DisplayProperty("Plate Capacity", "[0,inf)", LORRAVIA.Unit.UnitType.FORCE, "PlateCapacity")]
        [StatisticalProperty]
        [SearchableProperty(true, true)]
        public double PlateCapacity {
            get { return _plateCapacity; }
            set {
                if(_plateCapacity != value) {
                    double old = _plateCapacity;
                    _plateCapacity = value;
                    RaisePropertyChanged("PlateCapacity", old, value);
                }
            }
        }
        /************************************************************************/
        /*                               3.2                              */
        /************************************************************************/
        [System.ComponentModel.DisplayName("Bond Strength Material")]
        [DisplayProperty("Bond Strength Material", "BondStrengthMaterial")]
        [SearchableProperty(true, true)]
        public string BondStrengthMaterial {
            get {
                return _bondStrengthMaterial;
            }
            set {
                // String comparison here is by value, so assigning an equal string with a
                // different reference raises no change event. Moving between null and empty does
                // count as a change.
                if(_bondStrengthMaterial != value) {
                    string old = _bondStrengthMaterial;
                    _bondStrengthMaterial = value;
                    RaisePropertyChanged("BondStrengthMaterial", old, value);
                }
            }
        }
        /************************************************************************/
        [System.ComponentModel.DisplayName("Bond Strength Type")]
        [DisplayProperty("Bond Strength Type", "BondStrengthType")]
        [SearchableProperty(true, true)]
        public string BondStrengthType {
            get { return _bondStrengthType; }
            set {
                if(_bondStrengthType != value) {
                    string old = _bondStrengthType;
                    _bondStrengthType = value;
                    RaisePropertyChanged("BondStrengthType", old, value);
                }
            }
        }
        /************************************************************************/
        [System.ComponentModel.DisplayName("Plate Capacity Type")]
        [DisplayProperty("Plate Capacity Type", "PlateCapacityType")]
        [SearchableProperty(true, true)]
        public string PlateCapacityType {
            get { return _plateCapacityType; }
            set {
                if(_plateCapacityType != value) {
                    string old = _plateCapacityType;
                    _plateCapacityType = value;
                    RaisePropertyChanged("PlateCapacityType", old, value);
                }
            }
        }
        /************************************************************************/
        [System.ComponentModel.DisplayName("Nut Capacity Type")]
        [DisplayProperty("Nut Capacity Type", "NutCapacityType")]
        [SearchableProperty(true, true)]
        public string NutCapacityType {
            get { return _nutCapacityType; }
            set {
                if(_nutCapacityType != value) {
                    string old = _nutCapacityType;
                    _nutCapacityType = value;
                    RaisePropertyChanged("NutCapacityType", old, value);
                }
            }
        }
        /************************************************************************/
        [System.ComponentModel.DisplayName("Shear Capacity")]
        [DisplayProperty("Shear Capacity", "[0,inf)", LORRAVIA.Unit.UnitType.FORCE, "ShearCapacity")]
        [StatisticalProperty]
        [SearchableProperty(true, true)]
        public double ShearCapacity {
            get { return _shearCapacity; }
            set {
                if(_shearCapacity != value) {
                    double old = _shearCapacity;
                    _shearCapacity = value;
                    RaisePropertyChanged("ShearCapacity", old, value);
                }
            }
        }
        /************************************************************************/
        [System.ComponentModel.DisplayName("Compression Capacity")]
        [DisplayProperty("Compression Capacity", "[0,inf)", LORRAVIA.Unit.UnitType.FORCE, "CompressionCapacity")]
        [StatisticalProperty]
        [SearchableProperty(true, true)]
        public double CompressionCapacity {
            get { return _compressionCapacity; }
            set {
                if(_compressionCapacity != value) {
                    double old = _compressionCapacity;
                    _compressionCapacity = value;
                    RaisePropertyChanged("CompressionCapacity", old, value);
                }
            }
        }
        /************************************************************************/
        [DisplayProperty("Use Shear Capacity", "UseShearCapacity")]
        [ResettingPropertyAttribute]
        public bool UseShearCapacity {
            get { return _useShearCapacity; }
            set {
                if(_useShearCapacity != value) {
                    bool old = _useShearCapacity;
                    _useShearCapacity = value;
                    RaisePropertyChanged("UseShearCapacity", old, value);
                }
            }
        }
        /************************************************************************/
        [DisplayProperty("Use Compression Capacity", "UseCompressionCapacity")]
        [ResettingPropertyAttribute]
        public bool UseCompressionCapacity {
            get { return _useCompressionCapacity; }
            set {
                if(_useCompressionCapacity != value) {
                    bool old = _useCompressionCapacity;
                    _useCompressionCapacity = value;
                    RaisePropertyChanged("UseCompressionCapacity", old, value);
                }
            }
        }
        /************************************************************************/
        [System.ComponentModel.DisplayName("Bond Strength")]
        [DisplayProperty("Bond Strength", "[0,inf)", LORRAVIA.Unit.UnitType.BOND_STRENGTH_FORCE_PER_LENGTH, "BondStrength")]
        [StatisticalProperty]
        [SearchableProperty(true, true)]
        public double BondStrength {
            get {
                return _bondStrength;
            }
            set {
                // Bond strength is a force-per-length quantity. ConvertToUnit rescales it with the
                // BOND_STRENGTH_FORCE_PER_LENGTH unit type, not as a force.
                if(_bondStrength != value) {
                    double old = _bondStrength;
                    _bondStrength = value;
                    RaisePropertyChanged("BondStrength", old, value);
                }
            }
        }
        /************************************************************************/
        [System.ComponentModel.DisplayName("Material Dependent")]
        [DisplayProperty("Material Dependent", "MaterialDependent")]
        [ResettingPropertyAttribute]
        [SubDialogProperty]
        public bool MaterialDependent {
            get { return _materialDependent; }
            set {
                if(_materialDependent != value) {
                    bool old = _materialDependent;
                    _materialDependent = value;
                    RaisePropertyChanged("MaterialDependent", old, value);
                }
            }
        }
        /************************************************************************/
        [System.ComponentModel.DisplayName("Use Percent of Length")]
        [DisplayProperty("Use Percent of Length", "UsePercentOfLength")]
        [ResettingPropertyAttribute]
        public bool UsePercentOfLength {
            get {
                return _usePercentOfLength;
            }
            set {
                if(_usePercentOfLength != value) {
                    bool old = _usePercentOfLength;
                    _usePercentOfLength = value;
                    RaisePropertyChanged("UsePercentOfLength", old, value);
                }
            }
        }
        /************************************************************************/
        [System.ComponentModel.DisplayName("Percent of Length")]
        [DisplayProperty("Percent of Length", "[0.0,100]", LORRAVIA.Unit.UnitType.PERCENT, "PercentOfLength")]
        [StatisticalProperty]
        [SearchableProperty(true, true)]
        public double PercentOfLength {
            get { return _percentOfLength; }
            set {
                // The [0.0,100] bound is only attribute metadata. Values above 100 are accepted
                // here and later clamped to the bolt length by GetBondLength.
                if(_percentOfLength != value) {
                    double old = _percentOfLength;
                    _percentOfLength = value;
                    RaisePropertyChanged("PercentOfLength", old, value);
                }
            }
        }
        /************************************************************************/
        [System.ComponentModel.DisplayName("Length")]
        [DisplayProperty("Length", "[0,inf)", LORRAVIA.Unit.UnitType.LENGTH, "BondLength")]
        [StatisticalProperty]
        [SearchableProperty(true, true)]
        public double BondLength {
            get {
                return _bondLength;
            }
            set {
                if(_bondLength != value) {
                    double old = _bondLength;
                    _bondLength = value;
                    RaisePropertyChanged("BondLength", old, value);
                }
            }
        }
        /************************************************************************/
        public double GetBondLength(double boltLength, IStagedProject project, Stage currentStage, Stage bolt_install_stage) {
            // Example: with boltLength 12 and UsePercentOfLength true at 10 percent, the result is
            // 12 * (10 / 100) = 1.2. With the flag false, the stored _bondLength is used as is.
            // The project and stage arguments do not enter the calculation.
            double bond_length = _usePercentOfLength ? boltLength * (_percentOfLength / 100) : _bondLength;
            // Clamps the result to the range [0, boltLength]. For example, 150 percent of 12 gives
            // 18, which is cut to 12, and a negative BondLength gives 0. If boltLength is itself
            // negative, the first branch returns that negative bolt length.
            if(bond_length > boltLength) {
                bond_length = boltLength;
            } else if(bond_length < 0) {
                bond_length = 0;
            }
            return bond_length;
        }

        /************************************************************************/


        public override Bolt clone() {
            // Cloning goes through the copy constructor, so it inherits copyFrom's behaviour: the
            // GroutedTieback fields set there and a newly constructed stats map.
            return new GroutedTieback(this);
        }
        /************************************************************************/
        public override void restoreDefaults(Units units) {
            // Resets every field this class owns. The two capacities and the bond strength are
            // produced by the Units conversion helpers, so the defaults follow the active unit
            // system rather than being fixed numbers.
            this.ForceOrientation = BoltForceOrientation.PARALLEL;
            this.TensileCapacity = units.convert_force(0.1, 4);
            this.PlateCapacity = units.convert_force(0.1, 4);
            this.ShearCapacity = 0;
            this.CompressionCapacity = 0;
            this.UseCompressionCapacity = false;
            this.UseShearCapacity = false;
            this.BondStrength = units.convert_force_per_length(0.05, 4);
            this.MaterialDependent = false;
            // The default is percentage mode at 10 percent, so the BondLength of 0 set below is
            // not used until the user switches the toggle off.
            this.UsePercentOfLength = true;
            this.PercentOfLength = 10;
            this.BondLength = 0;
            this.CommonType = string.Empty;
            this.ShortCommonType = string.Empty;
            this.CommonTypeTooltip = string.Empty;
            this.PlateCapacityType = string.Empty;
            this.NutCapacityType = string.Empty;
            this.BondStrengthType = string.Empty;
            this.BondStrengthMaterial = string.Empty;
        }

        /************************************************************************/


        public override XObjectElement toXML(XObjectElement xBoltType, XDocumentWithMetadata xDoc) {
            // Enums are written as their file labels, not numeric values. fromXML maps the label
            // back through EnumViewConverter, so renaming a label breaks old files.
            xBoltType.Item("ForceOrientation", _forceOrientation.GetEnumFileLabel());

            // Records the concrete bolt kind alongside the data. This is always the
            // GROUTED_TIEBACK label, whatever the instance holds.
            xBoltType.Item("BoltTypeName", (BoltType.GROUTED_TIEBACK).GetEnumFileLabel());
            //FLOATS
            xBoltType.Item("TensileCapacity", _tensileCapacity);
            xBoltType.Item("PlateCapacity", _plateCapacity);
            xBoltType.Item("ShearCapacity", _shearCapacity);
            xBoltType.Item("CompressionCapacity", _compressionCapacity);
            xBoltType.Item("UseCompressionCapacity", _useCompressionCapacity);
            xBoltType.Item("UseShearCapacity", _useShearCapacity);
            xBoltType.Item("BondStrength", _bondStrength);
            xBoltType.Item("UsePercentOfLength", _usePercentOfLength);
            xBoltType.Item("PercentOfLength", _percentOfLength);
            xBoltType.Item("BondLength", _bondLength);
            xBoltType.Item("MaterialDependent", _materialDependent);
            // NULL_COMMON_TYPE_MARKER is written in place of a null string, so the element is
            // always present with some text. fromXML recognises the marker and restores an empty
            // string, not null.
            xBoltType.Item("CommonType", CommonType == null ? NULL_COMMON_TYPE_MARKER : _commonType);
            xBoltType.Item("ShortCommonType", ShortCommonType == null ? NULL_COMMON_TYPE_MARKER : _shortCommonType);
            xBoltType.Item("CommonTypeTooltip", CommonTypeTooltip == null ? NULL_COMMON_TYPE_MARKER : _commonTypeTooltip);
            xBoltType.Item("PlateCapacityType", PlateCapacityType == null ? NULL_COMMON_TYPE_MARKER : _plateCapacityType);
            xBoltType.Item("NutCapacityType", NutCapacityType == null ? NULL_COMMON_TYPE_MARKER : _nutCapacityType);
            xBoltType.Item("BondStrengthType", BondStrengthType == null ? NULL_COMMON_TYPE_MARKER : _bondStrengthType);
            xBoltType.Item("BondStrengthMaterial", BondStrengthMaterial == null ? NULL_COMMON_TYPE_MARKER : _bondStrengthMaterial);

            // The statistics map is nested in its own boltTypeStatsMap element with the
            // boltTypeData tag. fromXML looks for exactly these two names, so both methods must
            // change together.
            xBoltType.Add(propStatsMap.toXML(new XObjectElement("boltTypeStatsMap", propStatsMap.GetType()), xDoc, "boltTypeData"));
            return xBoltType;
        }
        public override void fromXML(XObjectElement xBoltType, XDocumentWithMetadata xDoc) {
            // PARALLEL's file label is passed along with the key, the same value restoreDefaults
            // uses for the orientation.
            BoltForceOrientation btemp = BoltForceOrientation.PARALLEL;
            string boltDirectionRaw = xBoltType.Item("ForceOrientation", btemp.GetEnumFileLabel());
            ForceOrientation = (BoltForceOrientation)EnumViewConverter.GetEnumValueFromFileLabel(typeof(BoltForceOrientation), boltDirectionRaw);

            //FLOATS
            TensileCapacity = xBoltType.Item("TensileCapacity", _tensileCapacity);
            PlateCapacity = xBoltType.Item("PlateCapacity", _plateCapacity);
            ShearCapacity = xBoltType.Item("ShearCapacity", _shearCapacity);
            CompressionCapacity = xBoltType.Item("CompressionCapacity", _compressionCapacity);
            UseCompressionCapacity = xBoltType.Item("UseCompressionCapacity", _useCompressionCapacity);
            UseShearCapacity = xBoltType.Item("UseShearCapacity", _useShearCapacity);
            BondStrength = xBoltType.Item("BondStrength", _bondStrength);
            UsePercentOfLength = xBoltType.Item("UsePercentOfLength", _usePercentOfLength);
            PercentOfLength = xBoltType.Item("PercentOfLength", _percentOfLength);
            BondLength = xBoltType.Item("BondLength", _bondLength);
            MaterialDependent = xBoltType.Item("MaterialDependent", _materialDependent);
            // Item is called twice with the same key: once to test for the null marker and once to
            // take the value. A saved null therefore loads as string.Empty, and any other stored
            // text loads unchanged.
            CommonType = xBoltType.Item("CommonType", _commonType)  == NULL_COMMON_TYPE_MARKER ? string.Empty : xBoltType.Item("CommonType", _commonType);
            ShortCommonType = xBoltType.Item("ShortCommonType", _shortCommonType) == NULL_COMMON_TYPE_MARKER ? string.Empty : xBoltType.Item("ShortCommonType", _shortCommonType);
            CommonTypeTooltip = xBoltType.Item("CommonTypeTooltip", _commonTypeTooltip) == NULL_COMMON_TYPE_MARKER ? string.Empty : xBoltType.Item("CommonTypeTooltip", _commonTypeTooltip);
            BondStrengthMaterial = xBoltType.Item("BondStrengthMaterial", _bondStrengthMaterial) == NULL_COMMON_TYPE_MARKER ? string.Empty : xBoltType.Item("BondStrengthMaterial", _bondStrengthMaterial);
            BondStrengthType = xBoltType.Item("BondStrengthType", _bondStrengthType) == NULL_COMMON_TYPE_MARKER ? string.Empty : xBoltType.Item("BondStrengthType", _bondStrengthType);
            NutCapacityType = xBoltType.Item("NutCapacityType", _nutCapacityType) == NULL_COMMON_TYPE_MARKER ? string.Empty : xBoltType.Item("NutCapacityType", _nutCapacityType);
            PlateCapacityType = xBoltType.Item("PlateCapacityType", _plateCapacityType) == NULL_COMMON_TYPE_MARKER ? string.Empty : xBoltType.Item("PlateCapacityType", _plateCapacityType);
            // The stats map is read only when its element exists. Without it, propStatsMap keeps
            // whatever entries it already held.
            XObjectElement xStatMap = xBoltType.ObjectElement("boltTypeStatsMap");
            if(xStatMap != null) {
                propStatsMap.fromXML(xStatMap, xDoc, "boltTypeData");
            }
        }
        /************************************************************************/


        public override void ConvertToUnit(Units oldUnit, Units newUnit) {
            // The base conversion runs first, then each unit-bearing value of this class is
            // rescaled with its own unit type. PercentOfLength, the flags and the text fields are
            // unitless and are left alone.
            base.ConvertToUnit(oldUnit, newUnit);
            TensileCapacity = Units.SpecialConversions(_tensileCapacity, oldUnit, newUnit, LORRAVIA.Unit.UnitType.FORCE);
            PlateCapacity = Units.SpecialConversions(_plateCapacity, oldUnit, newUnit, LORRAVIA.Unit.UnitType.FORCE);
            ShearCapacity = Units.SpecialConversions(_shearCapacity, oldUnit, newUnit, LORRAVIA.Unit.UnitType.FORCE);
            CompressionCapacity = Units.SpecialConversions(_compressionCapacity, oldUnit, newUnit, LORRAVIA.Unit.UnitType.FORCE);
            BondStrength = Units.SpecialConversions(_bondStrength, oldUnit, newUnit, LORRAVIA.Unit.UnitType.BOND_STRENGTH_FORCE_PER_LENGTH);
            // Only the absolute bond length is converted. A percentage-based bond length scales
            // automatically, because it is derived from the bolt length at calculation time.
            BondLength = Units.SpecialConversions(_bondLength, oldUnit, newUnit, LORRAVIA.Unit.UnitType.LENGTH);
        }

        /************************************************************************/


        protected RFCPropertyTree buildBasicTree(IStagedProject proj) {
            // Returns the base class's tree without the orientation, bond, capacity and pullout
            // nodes that this class's buildTree override adds.
            return base.buildTree(proj);
        }
        /************************************************************************/
        public override RFCPropertyTree buildTree(IStagedProject proj){
            // The nodes added below depend on the current flag values, so the tree reflects the
            // state at the moment it is built and has to be rebuilt to show a toggle's effect.
            RFCPropertyTree tree = base.buildTree(proj);

            //Force Orientation
            tree.AddNodeToRoot("ForceOrientation");

            // The manufacturer group is added only when ShortCommonType has visible text and
            // differs from the base's EMPTY_COMMON_TYPE value. Null, blank or that placeholder
            // adds no group.
            if (!string.IsNullOrWhiteSpace(ShortCommonType) && ShortCommonType != EMPTY_COMMON_TYPE) {
                int manufacturerNodeID = tree.AddNodeToRoot("Selected Manufacturer", eRFCPropertyTreeFilters.INFOVIEWER);
                tree.AddNodeAsChild(manufacturerNodeID, "ShortCommonType", eRFCPropertyTreeFilters.INFOVIEWER);
            }

            //BOND Length
            int lengthNodeID = tree.AddNodeToRoot("Bond Length");
            // The RFCPropertyNotFilter on INFOVIEWER is attached to the toggle entries here and in
            // the other trees, while the value entries get no filter.
            tree.AddNodeAsChild(lengthNodeID, "UsePercentOfLength", new RFCPropertyNotFilter(eRFCPropertyTreeFilters.INFOVIEWER));
            // Only one of the two length inputs is listed, matching the branch GetBondLength
            // takes. With UsePercentOfLength true the user sees the percentage, otherwise the
            // absolute length.
            if(UsePercentOfLength) {
                tree.AddNodeAsChild(lengthNodeID, "PercentOfLength");
            } else {
                tree.AddNodeAsChild(lengthNodeID, "BondLength");
            }

            int capacityNodeID = tree.AddNodeToRoot("Capacity");
            tree.AddNodeAsChild(capacityNodeID, "TensileCapacity");
            tree.AddNodeAsChild(capacityNodeID, "PlateCapacity");


            // The Use toggles are added under the node held in lengthNodeID, while the capacity
            // value they enable is added under capacityNodeID only when the toggle is on.
            tree.AddNodeAsChild(lengthNodeID, "UseShearCapacity", new RFCPropertyNotFilter(eRFCPropertyTreeFilters.INFOVIEWER));
            if(UseShearCapacity) {
                tree.AddNodeAsChild(capacityNodeID, "ShearCapacity");
            }
            tree.AddNodeAsChild(lengthNodeID, "UseCompressionCapacity", new RFCPropertyNotFilter(eRFCPropertyTreeFilters.INFOVIEWER));
            if(UseCompressionCapacity) {
                tree.AddNodeAsChild(capacityNodeID, "CompressionCapacity");
            }
            // Bond strength and material dependence are grouped together under the pullout node.
            // GetPulloutStrippingTree offers a similar grouping.
            int pulloutNode = tree.AddNodeToRoot("Pullout Strength");
            tree.AddNodeAsChild(pulloutNode, "BondStrength");
            tree.AddNodeAsChild(pulloutNode, "MaterialDependent");
            return tree;
        }


        /************************************************************************
        /*                          TREE GENERATIONS                            */
        /************************************************************************


        /************************************************************************
        /*                        BOLT GENERAL TREE                             */
        /************************************************************************/
        public override RFCPropertyTree buildGeneralTree(IStagedProject proj, bool active) {
            // Builds on the base general tree and adds orientation, the short manufacturer type,
            // tensile capacity and the optional shear and compression group. Plate capacity and
            // bond settings are left to the other trees.
            RFCPropertyTree tree = base.buildGeneralTree(proj, active);

            //Force Direction
            tree.AddNodeToRoot("ForceOrientation");

            // The same non-blank and non-placeholder test as in buildTree, but the value is added
            // directly at the root rather than under a manufacturer group.
            if (!string.IsNullOrWhiteSpace(ShortCommonType) && ShortCommonType != EMPTY_COMMON_TYPE) {
                tree.AddNodeToRoot("ShortCommonType", eRFCPropertyTreeFilters.INFOVIEWER);
            }

            //TENSILE
            int tensileNodeID = tree.AddNodeToRoot("Tensile");
            tree.AddNodeAsChild(tensileNodeID, "TensileCapacity");


            // The group node's filter depends on the flags. If either shear or compression is in
            // use, it gets an RFCPropertyFilter built from a one-element array of
            // eRFCPropertyTreeFilters. Otherwise it gets the INFOVIEWER not-filter used on the
            // toggle entries.
            int shearCompressionNodeID = tree.AddNodeToRoot("Shear and Compression", (UseShearCapacity || UseCompressionCapacity) ? new RFCPropertyFilter(new eRFCPropertyTreeFilters[1]) : new RFCPropertyNotFilter(eRFCPropertyTreeFilters.INFOVIEWER));
            tree.AddNodeAsChild(shearCompressionNodeID, "UseShearCapacity");
            if(UseShearCapacity) {
                tree.AddNodeAsChild(shearCompressionNodeID, "ShearCapacity");
            }
            tree.AddNodeAsChild(shearCompressionNodeID, "UseCompressionCapacity");
            if(UseCompressionCapacity) {
                tree.AddNodeAsChild(shearCompressionNodeID, "CompressionCapacity");
            }


            return tree;
        }

        /************************************************************************
        /*                  STRIPPING/PULLOUT CAPACITY TREE                     */
        /************************************************************************/
        public virtual RFCPropertyTree GetPulloutStrippingTree() {
            // Starts from an empty tree for this object instead of a base tree, so only plate
            // capacity and the bond settings appear. The method is virtual, so subclasses can
            // replace this layout.
            RFCPropertyTree tree = new RFCPropertyTree(this);

            int Plate_Cap_Node = tree.AddNodeToRoot("Plate Capacity");
            tree.AddNodeAsChild(Plate_Cap_Node, "PlateCapacity");

            int BondStrength_Node = tree.AddNodeToRoot("Bond Strength");
            tree.AddNodeAsChild(BondStrength_Node, "BondStrength");
            tree.AddNodeAsChild(BondStrength_Node, "MaterialDependent");
            tree.AddNodeAsChild(BondStrength_Node, "UsePercentOfLength", new RFCPropertyNotFilter(eRFCPropertyTreeFilters.INFOVIEWER));

            // Shows the same length input that GetBondLength will read, so the displayed field
            // always matches the active mode.
            if(UsePercentOfLength) {
                tree.AddNodeAsChild(BondStrength_Node, "PercentOfLength");
            } else {
                tree.AddNodeAsChild(BondStrength_Node, "BondLength");
            }
            return tree;
        }
        /// <summary>
        /// Returns a tree bound to this object with no nodes added, so the design-factor view has
        /// no properties of its own for this bolt type.
        /// </summary>
        public RFCPropertyTree GetDesignFactorTree() {
            return new RFCPropertyTree(this);
        }
    }
}
