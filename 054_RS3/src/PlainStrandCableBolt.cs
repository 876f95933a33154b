/*
 * Holds the inputs of a plain strand cable bolt type and moves them between copies, XML, unit
 * systems and the property tree. These inputs are borehole and cable diameters, cable modulus and
 * peak loads, water-cement ratio, optional pull-out force and shear stiffness, bulge settings and
 * bond strings. The class derives directly from RS3Bolt, so it shares no fields with the
 * end-anchored types, and copyFrom accepts only another cable bolt. Values pass through
 * change-notifying setters, apart from two fields restoreDefaults writes directly. IsPullOutForce
 * and IsConstantShearStiffness decide whether Force and Stiffness appear in the tree, and the
 * bulge percentages travel as a list in a nested XML element.
 */
using LORRAVIA;
using System;
using System.Collections.ObjectModel;

namespace RS3
{
    /// <summary>
    /// Diameter maps the cable diameter onto the generic diameter member; the common-type strings
    /// and their fields come from the base class.
    /// </summary>
    public class PlainStrandCableBolt : RS3Bolt, IBoltDiameter, IBoltFacePlate, IBoltJointShear
    {

        /// <summary>
        /// Kept unconverted; restoreDefaults passes it through the active Units like the other
        /// length defaults.
        /// </summary>
        public const double DEFAULT_BOREHOLE_DIAMETER = 0.048;

        /// <summary>
        /// Free text, null until assigned; while null, toXML writes the marker string for it.
        /// </summary>
        private string _bondType;
        private string _bondMaterial;
        private double _boreholeDiameter;
        private double _cableDiameter;
        private double _cableModulus;
        private double _cablePeak;
        private double _waterCementRatio;
        private double _residualCablePeak;
        private bool _isJointShear;
        /// <summary>
        /// Starts false here, unlike the end-anchored field initializer; restoreDefaults sets it
        /// true.
        /// </summary>
        private bool _isAttachedFacePlates;
        private bool _isPullOutForce;
        /// <summary>
        /// Kept and saved whatever IsPullOutForce is; that flag only decides whether buildTree
        /// lists it. _stiffness and IsConstantShearStiffness work the same way.
        /// </summary>
        private double _force;
        private bool _isConstantShearStiffness;
        private double _stiffness;
        private bool _hasBulge;
        /// <summary>
        /// Saved to XML as its integer value and cast back on load, so renumbering BulgeType
        /// members changes what saved files mean.
        /// </summary>
        private BulgeType _bulgeTypeIndex;
        /// <summary>
        /// Null until the getter or setter creates a list, so code that reads the field directly
        /// has to allow for null, as toXML does for the count.
        /// </summary>
        private ObservableCollection<double> _bulgePercentages = null;

        /// <summary>
        /// Sets nothing: numbers start at zero, flags false, and strings and the bulge list null
        /// until restoreDefaults, copyFrom or fromXML fills them.
        /// </summary>
        public PlainStrandCableBolt() : base()
        {
        }

        public PlainStrandCableBolt(Bolt other) : base()
        {
            this.copyFrom(other);
        }

        public override BoltType BoltType => BoltType.PLAIN_STRAND_CABLE;

        /// <summary>
        /// Any source that is not a PlainStrandCableBolt, including end-anchored bolts, is ignored.
        /// Values go through the setters, so each changed one notifies, and the bulge list is
        /// copied into a new collection by its setter rather than shared with the source.
        /// </summary>
        public override void copyFrom(Bolt temp)
        {
            if (temp == null) return;
            if (temp is PlainStrandCableBolt)
            {
                var bolt = temp as PlainStrandCableBolt;

                this.BoreholeDiameter = bolt.BoreholeDiameter;
                this.CableDiameter = bolt.CableDiameter;
                this.CableModulus = bolt.CableModulus;
                this.CablePeak = bolt.CablePeak;
                this.WaterCementRatio = bolt.WaterCementRatio;
                this.ResidualCablePeak = bolt.ResidualCablePeak;
                this.IsJointShear = bolt.IsJointShear;
                this.IsAttachedFacePlates = bolt.IsAttachedFacePlates;
                this.IsPullOutForce = bolt.IsPullOutForce;
                this.Force = bolt.Force;
                this.IsConstantShearStiffness = bolt.IsConstantShearStiffness;
                this.Stiffness = bolt.Stiffness;
                this.HasBulge = bolt.HasBulge;
                // Reads the source's field directly; the property would return the same value.
                this.BulgeTypeIndex = bolt._bulgeTypeIndex;
                this.BulgePercentages = bolt.BulgePercentages;
                this.CommonType = bolt.CommonType;
                this.ShortCommonType = bolt.ShortCommonType;
                this.BondMaterial = bolt.BondMaterial;
                this.BondType = bolt.BondType;
            }
        }

        [DisplayProperty("Bond Type", "BondType")]
        public string BondType
        {
            get
            {
                return this._bondType;
            }
            set
            {
                // Strings compare by value, so an equal string does nothing, while going from null
                // to empty counts as a change and notifies.
                if (this._bondType == value) return;

                var old = this._bondType;
                this._bondType = value;
                RaisePropertyChanged("BondType", old, value);
            }
        }

        [DisplayProperty("Bond Material", "BondMaterial")]
        public string BondMaterial
        {
            get
            {
                return this._bondMaterial;
            }
            set
            {
                if (this._bondMaterial == value) return;

                var old = this._bondMaterial;
                this._bondMaterial = value;
                RaisePropertyChanged("BondMaterial", old, value);
            }
        }

        /// <summary>
        /// In this class it is only stored, converted, saved and displayed; the area calculation
        /// ignores it.
        /// </summary>
        [DisplayProperty("Borehole Diameter", "[0,inf)", Unit.UnitType.LENGTH, "BoreholeDiameter")]
        public double BoreholeDiameter
        {
            get
            {
                return this._boreholeDiameter;
            }
            set
            {
                if (this._boreholeDiameter == value)
                    return;

                double boreholeDiameter = this._boreholeDiameter;
                this._boreholeDiameter = value;
                base.RaisePropertyChanged("BoreholeDiameter", boreholeDiameter, value);
            }
        }

        [DisplayProperty("Cable Diameter", "[0,inf)", Unit.UnitType.LENGTH, "CableDiameter")]
        public double CableDiameter
        {
            get
            {
                return this._cableDiameter;
            }
            set
            {
                if (this._cableDiameter == value)
                    return;

                double cableDiameter = this._cableDiameter;
                this._cableDiameter = value;
                base.RaisePropertyChanged("CableDiameter", cableDiameter, value);
            }
        }

        /// <summary>
        /// Alias with no DisplayProperty, and buildTree adds no node for it; setting it raises the
        /// CableDiameter notification, not one named Diameter.
        /// </summary>
        public double Diameter
        {
            get
            {
                return this.CableDiameter;
            }
            set
            {
                this.CableDiameter = value;
            }
        }

        [DisplayProperty("Cable Modulus", "[0,inf)", Unit.UnitType.PRESSURE, "CableModulus")]
        public double CableModulus
        {
            get
            {
                return this._cableModulus;
            }
            set
            {
                if (this._cableModulus == value)
                    return;

                double cableModulus = this._cableModulus;
                this._cableModulus = value;
                base.RaisePropertyChanged("CableModulus", cableModulus, value);
            }
        }

        [DisplayProperty("Cable Peak", "[0,inf)", Unit.UnitType.FORCE, "CablePeak")]
        public double CablePeak
        {
            get
            {
                return this._cablePeak;
            }
            set
            {
                if (this._cablePeak == value)
                    return;

                double cablePeak = this._cablePeak;
                this._cablePeak = value;
                base.RaisePropertyChanged("CablePeak", cablePeak, value);
            }
        }

        /// <summary>
        /// Its attribute has no unit type and ConvertToUnit does not touch it, so the same number
        /// is kept in every unit system.
        /// </summary>
        [DisplayProperty("Water Cement Ratio", "WaterCementRatio")]
        public double WaterCementRatio
        {
            get
            {
                return this._waterCementRatio;
            }
            set
            {
                if (this._waterCementRatio == value)
                    return;

                double waterCementRatio = this._waterCementRatio;
                this._waterCementRatio = value;
                base.RaisePropertyChanged("WaterCementRatio", waterCementRatio, value);
            }
        }

        [DisplayProperty("Residual Cable Peak", "[0,inf)", Unit.UnitType.FORCE, "ResidualCablePeak")]
        public double ResidualCablePeak
        {
            get
            {
                return this._residualCablePeak;
            }
            set
            {
                if (this._residualCablePeak == value)
                    return;

                double residualCablePeak = this._residualCablePeak;
                this._residualCablePeak = value;
                base.RaisePropertyChanged("ResidualCablePeak", residualCablePeak, value);
            }
        }

        [DisplayProperty("Is Joint Shear", "IsJointShear")]
        public bool IsJointShear
        {
            get
            {
                return this._isJointShear;
            }
            set
            {
                if (this._isJointShear == value)
                    return;

                bool isJointShear = this._isJointShear;
                this._isJointShear = value;
                RaisePropertyChanged("IsJointShear", isJointShear, value);
            }
        }

        [DisplayProperty("Attached Face Plates", "IsAttachedFacePlates")]
        public bool IsAttachedFacePlates
        {
            get
            {
                return this._isAttachedFacePlates;
            }
            set
            {
                if (this._isAttachedFacePlates == value)
                    return;

                bool isAttachedFacePlates = this._isAttachedFacePlates;
                this._isAttachedFacePlates = value;
                RaisePropertyChanged("IsAttachedFacePlates", isAttachedFacePlates, value);
            }
        }

        /// <summary>
        /// No DisplayProperty; in this class it serves to gate the Force node in buildTree.
        /// </summary>
        public bool IsPullOutForce
        {
            get
            {
                return this._isPullOutForce;
            }
            set
            {
                if (this._isPullOutForce == value)
                    return;

                bool isPullOutForce = this._isPullOutForce;
                this._isPullOutForce = value;
                RaisePropertyChanged("IsPullOutForce", isPullOutForce, value);
            }
        }

        [DisplayProperty("Pull Out Force", "[0,inf)", Unit.UnitType.FORCE, "Force")]
        public double Force
        {
            get
            {
                return this._force;
            }
            set
            {
                if (this._force == value)
                    return;

                double force = this._force;
                this._force = value;
                RaisePropertyChanged("Force", force, value);
            }
        }

        /// <summary>
        /// No DisplayProperty; in this class it serves to gate the Stiffness node in buildTree.
        /// </summary>
        public bool IsConstantShearStiffness
        {
            get
            {
                return this._isConstantShearStiffness;
            }
            set
            {
                if (this._isConstantShearStiffness == value)
                    return;

                bool isConstantShearStiffness = this._isConstantShearStiffness;
                this._isConstantShearStiffness = value;
                RaisePropertyChanged("IsConstantShearStiffness", isConstantShearStiffness, value);
            }
        }

        [DisplayProperty("Constant Shear Stiffness", "[0,inf)", Unit.UnitType.PRESSURE_PER_LENGTH, "Stiffness")]
        public double Stiffness
        {
            get
            {
                return this._stiffness;
            }
            set
            {
                if (this._stiffness == value)
                    return;

                double stiffness = this._stiffness;
                this._stiffness = value;
                RaisePropertyChanged("Stiffness", stiffness, value);
            }
        }

        [DisplayProperty("Add Bulges", "HasBulge")]
        public bool HasBulge
        {
            get
            {
                return this._hasBulge;
            }
            set
            {
                if (this._hasBulge == value)
                    return;

                bool hasBulge = this._hasBulge;
                this._hasBulge = value;
                RaisePropertyChanged("HasBulge", hasBulge, value);
            }
        }

        /// <summary>
        /// No DisplayProperty and no tree node; stored under PlainStrandCableBulgeType as an
        /// integer.
        /// </summary>
        public BulgeType BulgeTypeIndex
        {
            get
            {
                return this._bulgeTypeIndex;
            }
            set
            {
                if (this._bulgeTypeIndex == value)
                    return;

                BulgeType bulgeTypeIndex = this._bulgeTypeIndex;
                this._bulgeTypeIndex = value;
                RaisePropertyChanged("BulgeTypeIndex", bulgeTypeIndex, value);
            }
        }

        /// <summary>
        /// The getter never returns null: the first read on a null field creates an empty list and
        /// keeps it, so later reads share that instance and Add calls on it persist.
        /// </summary>
        public ObservableCollection<double> BulgePercentages
        {
            get
            {
                if (this._bulgePercentages == null)
                {
                    this._bulgePercentages = new ObservableCollection<double>();
                }

                return this._bulgePercentages;
            }
            set
            {
                // A non-null value is copied into a fresh collection, so later edits to the
                // caller's list do not reach this bolt; null keeps the current list.
                if (value != null)
                {
                    this._bulgePercentages = new ObservableCollection<double>(value);
                }

                // Raised even for null or unchanged content, with only the property name and no
                // old or new values.
                base.RaisePropertyChanged("BulgePercentages");
            }
        }

        /// <summary>
        /// Uses the cable diameter alone: for CableDiameter 0.019 the area is π·0.000361/4 ≈
        /// 2.835e-4, and the borehole diameter plays no part.
        /// </summary>
        public override double getCrossSectionalArea()
        {
            return Math.PI * this.CableDiameter * this.CableDiameter / 4.0;
        }

        public override Bolt clone()
        {
            return new PlainStrandCableBolt(this);
        }

        /// <summary>
        /// Lengths, pressures and forces are converted from fixed defaults through units; the ratio
        /// 0.35 and the flags are set as is, and all four strings end up empty, not null.
        /// </summary>
        public override void restoreDefaults(Units units)
        {
            this.BoreholeDiameter = units.convert_length(DEFAULT_BOREHOLE_DIAMETER, 4);
            this.CableDiameter = units.convert_length(0.019, 4);
            this.CableModulus = units.convert_pressure(200000.0, 0);
            this.CablePeak = units.convert_force(0.1, 2);
            this.WaterCementRatio = 0.35;
            this.ResidualCablePeak = units.convert_force(0.0, 1);
            this.IsJointShear = false;
            this.IsAttachedFacePlates = true;
            this.IsPullOutForce = false;
            // Written to the field directly, so this reset raises no Force notification.
            this._force = units.convert_force(0.0, 1);
            this.IsConstantShearStiffness = false;
            // The stiffness default is converted as a pressure, and ConvertToUnit converts it the
            // same way.
            this._stiffness = units.convert_pressure(100.0, 0);
            this.HasBulge = false;
            // Replaces the list with a new empty one instead of clearing the old instance, so
            // anyone holding the previous collection keeps its values.
            this.BulgePercentages = new ObservableCollection<double>();
            this.BulgeTypeIndex = BulgeType.twentyfive_GARFORD_BULB;
            this.CommonType = string.Empty;
            this.ShortCommonType = string.Empty;
            this.BondType = string.Empty;
            this.BondMaterial = string.Empty;
        }

        /// <summary>
        /// Numbers and flags are written from their fields under PlainStrandCable keys, the strings
        /// under unprefixed keys, and the same element is returned.
        /// </summary>
        public override XObjectElement toXML(XObjectElement xBoltType, XDocumentWithMetadata xDoc)
        {
            xBoltType.Item("PlainStrandCableBoreHoleDiameter", this._boreholeDiameter);
            xBoltType.Item("PlainStrandCableCableDiameter", this._cableDiameter);
            xBoltType.Item("PlainStrandCableCableModulus", this._cableModulus);
            xBoltType.Item("PlainStrandCableCablePeak", this._cablePeak);
            xBoltType.Item("PlainStrandCableWaterCementRatio", this._waterCementRatio);
            xBoltType.Item("PlainStrandCableResidualCablePeak", this._residualCablePeak);
            xBoltType.Item("PlainStrandCableIsJointShear", this._isJointShear);
            xBoltType.Item("PlainStrandCableIsAttachedFacePlates", this._isAttachedFacePlates);
            xBoltType.Item("PlainStrandCableIsPullOutForce", this._isPullOutForce);
            xBoltType.Item("PlainStrandCableForce", this._force);
            xBoltType.Item("PlainStrandCableIsConstantShearStiffness", this._isConstantShearStiffness);
            xBoltType.Item("PlainStrandCableStiffness", this._stiffness);
            xBoltType.Item("PlainStrandCableBulgeType", (int)this._bulgeTypeIndex);
            xBoltType.Item("PlainStrandCableHasBulge", this._hasBulge);

            // Bulge Percentages
            xBoltType.Item("BulgePercentagesCount", (this._bulgePercentages != null) ? this._bulgePercentages.Count : 0);
            // One percent entry is written per value, in list order, inside this child element,
            // which is then appended to the bolt element.
            XObjectElement bulgePercentages = new XObjectElement("BulgePercentages", typeof(System.Collections.ObjectModel.ObservableCollection<double>));

            foreach (var item in this.BulgePercentages)
            {
                bulgePercentages.Item("percent", item);
            }
            xBoltType.Add(bulgePercentages);

            // Null strings are written as the marker string, which fromXML maps back to an empty
            // string.
            xBoltType.Item("CommonType", base.CommonType == null ? "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" : this._commonType);
            xBoltType.Item("ShortCommonType", base.ShortCommonType == null ? "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" : this._shortCommonType);
            xBoltType.Item("BondMaterial", this.BondMaterial == null ? "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" : this._bondMaterial);
            xBoltType.Item("BondType", this.BondType == null ? "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" : this._bondType);

            return xBoltType;
        }

        /// <summary>
        /// Each value is assigned through its setter, so every changed property notifies as it is
        /// read; the marker string comes back as an empty string.
        /// </summary>
        public override void fromXML(XObjectElement xBoltType, XDocumentWithMetadata xDoc)
        {
            this.BoreholeDiameter = xBoltType.Item("PlainStrandCableBoreHoleDiameter", this._boreholeDiameter);
            this.CableDiameter = xBoltType.Item("PlainStrandCableCableDiameter", this._cableDiameter);
            this.CableModulus = xBoltType.Item("PlainStrandCableCableModulus", this._cableModulus);
            this.CablePeak = xBoltType.Item("PlainStrandCableCablePeak", this._cablePeak);
            this.WaterCementRatio = xBoltType.Item("PlainStrandCableWaterCementRatio", this._waterCementRatio);
            this.ResidualCablePeak = xBoltType.Item("PlainStrandCableResidualCablePeak", this._residualCablePeak);
            this.IsJointShear = xBoltType.Item("PlainStrandCableIsJointShear", this._isJointShear);
            this.IsAttachedFacePlates = xBoltType.Item("PlainStrandCableIsAttachedFacePlates", this._isAttachedFacePlates);
            this.IsPullOutForce = xBoltType.Item("PlainStrandCableIsPullOutForce", this._isPullOutForce);
            this.Force = xBoltType.Item("PlainStrandCableForce", this._force);
            this.IsConstantShearStiffness = xBoltType.Item("PlainStrandCableIsConstantShearStiffness", this._isConstantShearStiffness);
            this.Stiffness = xBoltType.Item("PlainStrandCableStiffness", this._stiffness);
            // The stored integer is cast straight back to BulgeType; C# enum casts do not check
            // range, so a number with no matching member still loads.
            this.BulgeTypeIndex = (BulgeType)xBoltType.Item("PlainStrandCableBulgeType", (int)this._bulgeTypeIndex);
            this.HasBulge = xBoltType.Item("PlainStrandCableHasBulge", this._hasBulge);
            this.CommonType = xBoltType.Item("CommonType", this._commonType) == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? string.Empty : xBoltType.Item("CommonType", this._commonType);
            this.ShortCommonType = xBoltType.Item("ShortCommonType", this._shortCommonType) == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? string.Empty : xBoltType.Item("ShortCommonType", this._shortCommonType);
            this.BondMaterial = xBoltType.Item("BondMaterial", this._bondMaterial) == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? string.Empty : xBoltType.Item("BondMaterial", this._bondMaterial);
            this.BondType = xBoltType.Item("BondType", this._bondType) == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? string.Empty : xBoltType.Item("BondType", this._bondType);

            // Bulge Percentages
            int bulgePercentagesCount = xBoltType.Item("BulgePercentagesCount", 0);
            // If the child element is missing, the list keeps whatever it held; otherwise each
            // entry is parsed with the invariant culture, so 12.5 reads the same on any machine
            // locale.
            XObjectElement bulgePercentages = xBoltType.ObjectElement("BulgePercentages");
            if (bulgePercentages != null)
            {
                foreach (XObjectElement item in bulgePercentages.ObjectElements())
                {
                    // Appends in file order to the current list, created by the getter if null,
                    // without clearing it first.
                    this.BulgePercentages.Add(Convert.ToDouble(item.Value, System.Globalization.CultureInfo.InvariantCulture));
                }
            }
        }

        /// <summary>
        /// Rescales borehole and cable diameters as lengths, modulus and stiffness as pressures,
        /// and the peak, residual peak and pull-out force as forces; the ratio, flags, bulge values
        /// and strings are left unchanged.
        /// </summary>
        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            this.BoreholeDiameter = Units.SpecialConversions(this._boreholeDiameter, oldUnit, newUnit, LORRAVIA.Unit.UnitType.LENGTH, 3);
            this.CableDiameter = Units.SpecialConversions(this._cableDiameter, oldUnit, newUnit, LORRAVIA.Unit.UnitType.LENGTH, 3);
            this.CableModulus = Units.SpecialConversions(this._cableModulus, oldUnit, newUnit, LORRAVIA.Unit.UnitType.PRESSURE, 3);
            this.CablePeak = Units.SpecialConversions(this._cablePeak, oldUnit, newUnit, LORRAVIA.Unit.UnitType.FORCE, 3);
            this.ResidualCablePeak = Units.SpecialConversions(this._residualCablePeak, oldUnit, newUnit, LORRAVIA.Unit.UnitType.FORCE, 3);
            this.Force = Units.SpecialConversions(this._force, oldUnit, newUnit, LORRAVIA.Unit.UnitType.FORCE, 3);
            this.Stiffness = Units.SpecialConversions(this._stiffness, oldUnit, newUnit, LORRAVIA.Unit.UnitType.PRESSURE, 3);
        }

        /// <summary>
        /// WaterCementRatio is placed ahead of the peak loads, and the bulge and bond properties
        /// get no node here. Force and Stiffness are listed only while their flags are true when
        /// the tree is built, so a flag change shows or hides them only after a rebuild.
        /// </summary>
        public override RFCPropertyTree buildTree(IStagedProject proj)
        {
            RFCPropertyTree tree = base.buildTree(proj);

            if (!String.IsNullOrWhiteSpace(base.ShortCommonType))
                tree.AddNodeToRoot("ShortCommonType");

            tree.AddNodeToRoot("BoreholeDiameter");
            tree.AddNodeToRoot("CableDiameter");
            tree.AddNodeToRoot("CableModulus");
            tree.AddNodeToRoot("WaterCementRatio");
            tree.AddNodeToRoot("CablePeak");
            tree.AddNodeToRoot("ResidualCablePeak");
            tree.AddNodeToRoot("IsJointShear");
            tree.AddNodeToRoot("IsAttachedFacePlates");
            if (this.IsPullOutForce) tree.AddNodeToRoot("Force");
            if (this.IsConstantShearStiffness) tree.AddNodeToRoot("Stiffness");

            return tree;
        }
    }
}
