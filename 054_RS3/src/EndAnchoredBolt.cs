/*
 * Holds the inputs of an end-anchored bolt type (diameter, modulus, tensile capacity and its
 * residual, pretension force and two flags) and moves them between objects, XML, unit systems and
 * a property tree. Each property setter ignores a value equal to the current one and otherwise
 * raises a change notification carrying the old and new values. That makes restoreDefaults,
 * fromXML, ConvertToUnit and most of copyFrom observable by listeners. toXML and fromXML must
 * agree on element keys, and null common-type strings are written as a fixed marker string that
 * fromXML turns into an empty string. FullyBondedBolt derives from this class and reuses each step
 * through base calls.
 */
using LORRAVIA;
using System;

namespace RS3
{
    /// <summary>
    /// The common-type strings and their fields _commonType and _shortCommonType come from the base
    /// class; this class adds only the fields below.
    /// </summary>
    public class EndAnchoredBolt : RS3Bolt, IBoltDiameter, IBoltFacePlate
    {

        /// <summary>
        /// Protected, so FullyBondedBolt can reach it; it holds the value in the current unit
        /// system, which ConvertToUnit rescales.
        /// </summary>
        protected double _diameter;
        protected double _modulus;
        private double _tensileCapacity;
        private double _tensileCapacityResidual;
        private double _preTensioningForce;
        private bool _isConstantForce;
        /// <summary>
        /// Starts true, so a bolt made by the parameterless constructor, or copied from another
        /// bolt type, reports attached face plates until something sets it.
        /// </summary>
        private bool _isAttachedFacePlates = true;

        public EndAnchoredBolt() : base()
        {
        }

        /// <summary>
        /// Copies only when other is an EndAnchoredBolt or a subclass; any other bolt type leaves
        /// every value at its field default.
        /// </summary>
        public EndAnchoredBolt(Bolt other) : base()
        {
            this.copyFrom(other);
        }

        public override BoltType BoltType => BoltType.END_ANCHORED;

        /// <summary>
        /// A null source, or a source of another bolt type, is ignored without error. Values go
        /// through the setters, so each changed one notifies, except the face-plate flag, which is
        /// written straight to its field.
        /// </summary>
        public override void copyFrom(Bolt temp)
        {
            if (temp == null) return;
            if (temp is EndAnchoredBolt)
            {
                var bolt = temp as EndAnchoredBolt;

                this.Diameter = bolt.Diameter;
                this.Modulus = bolt.Modulus;
                this.TensileCapacity = bolt.TensileCapacity;
                this.TensileCapacityResidual = bolt.TensileCapacityResidual;
                this.PreTensioningForce = bolt.PreTensioningForce;
                this.IsConstantForce = bolt.IsConstantForce;
                this.CommonType = bolt.CommonType;
                this.ShortCommonType = bolt.ShortCommonType;
                this._isAttachedFacePlates = bolt.IsAttachedFacePlates;

            }
        }

        /// <summary>
        /// The setter does no range check of its own; the attribute carries the range and unit used
        /// for display.
        /// </summary>
        [DisplayProperty("Diameter", "[0,inf)", Unit.UnitType.LENGTH, "Diameter")]
        public double Diameter
        {
            get
            {
                return this._diameter;
            }
            set
            {
                // Exact double comparison: assigning the same value again does nothing, while any
                // different value, however close, raises a notification.
                if (this._diameter == value)
                    return;

                // The old value is kept before the overwrite so the notification can carry both;
                // every other setter in this file follows the same pattern.
                double diameter = this._diameter;
                this._diameter = value;
                base.RaisePropertyChanged("Diameter", diameter, value);
            }
        }

        [DisplayProperty("Modulus", "[0,inf)", Unit.UnitType.PRESSURE, "Modulus")]
        public double Modulus
        {
            get
            {
                return this._modulus;
            }
            set
            {
                if (this._modulus == value)
                    return;

                double modulus = this._modulus;
                this._modulus = value;
                base.RaisePropertyChanged("Modulus", modulus, value);
            }
        }

        [DisplayProperty("Tensile Capacity", "[0,inf)", Unit.UnitType.FORCE, "TensileCapacity")]
        public double TensileCapacity
        {
            get
            {
                return this._tensileCapacity;
            }
            set
            {
                if (this._tensileCapacity == value)
                    return;

                double tensileCapacity = this._tensileCapacity;
                this._tensileCapacity = value;
                base.RaisePropertyChanged("TensileCapacity", tensileCapacity, value);
            }
        }

        [DisplayProperty("Residual Tensile Capacity", "[0,inf)", Unit.UnitType.FORCE, "TensileCapacityResidual")]
        public double TensileCapacityResidual
        {
            get
            {
                return this._tensileCapacityResidual;
            }
            set
            {
                if (this._tensileCapacityResidual == value)
                    return;

                double tensileCapacityResidual = this._tensileCapacityResidual;
                this._tensileCapacityResidual = value;
                base.RaisePropertyChanged("TensileCapacityResidual", tensileCapacityResidual, value);
            }
        }

        [DisplayProperty("Pre Tensioning Force", "[0,inf)", Unit.UnitType.FORCE, "PreTensioningForce")]
        public double PreTensioningForce
        {
            get
            {
                return this._preTensioningForce;
            }
            set
            {
                if (this._preTensioningForce == value)
                    return;

                double preTensioningForce = this._preTensioningForce;
                this._preTensioningForce = value;
                base.RaisePropertyChanged("PreTensioningForce", preTensioningForce, value);
            }
        }

        [DisplayProperty("Is Constant Force", "IsConstantForce")]
        public bool IsConstantForce
        {
            get
            {
                return this._isConstantForce;
            }
            set
            {
                if (this._isConstantForce == value)
                    return;

                bool isConstantForce = this._isConstantForce;
                this._isConstantForce = value;
                base.RaisePropertyChanged("IsConstantForce", isConstantForce, value);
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
                base.RaisePropertyChanged("IsAttachedFacePlates", isAttachedFacePlates, value);
            }
        }

        /// <summary>
        /// Area of a solid circle, πd²/4, in the square of the current length unit; for d = 0.019
        /// this is π·0.000361/4 ≈ 2.835e-4.
        /// </summary>
        public override double getCrossSectionalArea()
        {
            return System.Math.PI * this.Diameter * this.Diameter / 4.0;
        }

        /// <summary>
        /// Goes through the copying constructor, so the clone gets exactly what copyFrom transfers,
        /// including the common-type strings.
        /// </summary>
        public override Bolt clone()
        {
            return new EndAnchoredBolt(this);
        }

        /// <summary>
        /// Numeric defaults are passed through the given Units, so they are stored in that unit
        /// system; both common-type strings end up empty, not null.
        /// </summary>
        public override void restoreDefaults(Units units)
        {
            this.Diameter = units.convert_length(0.019, 4);
            this.Modulus = units.convert_pressure(200000.0, 0);
            this.TensileCapacity = units.convert_force(0.1, 2);
            this.TensileCapacityResidual = units.convert_force(0.0, 1);
            this.PreTensioningForce = units.convert_force(0.0, 1);
            this.IsConstantForce = true;
            this.CommonType = this.ShortCommonType = string.Empty;
            this.IsAttachedFacePlates = true;
        }

        /// <summary>
        /// Writes the backing fields under keys prefixed EndAnchored, except the two common-type
        /// strings and the face-plate flag, and returns the same element it was given.
        /// </summary>
        public override XObjectElement toXML(XObjectElement xBoltType, XDocumentWithMetadata xDoc)
        {
            xBoltType.Item("EndAnchoredDiameter", this._diameter);
            xBoltType.Item("EndAnchoredModulus", this._modulus);
            xBoltType.Item("EndAnchoredTensileCapacity", this._tensileCapacity);
            xBoltType.Item("EndAnchoredTensileCapacityResidual", this._tensileCapacityResidual);
            xBoltType.Item("EndAnchoredPreTensioningForce", this._preTensioningForce);
            xBoltType.Item("EndAnchoredIsConstantForce", this._isConstantForce);
            // A null string is written as a fixed marker so it can be told apart from an empty
            // one; fromXML compares against the same literal.
            xBoltType.Item("CommonType", base.CommonType == null ? "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" : this._commonType);
            xBoltType.Item("ShortCommonType", base.ShortCommonType == null ? "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" : this._shortCommonType);
            xBoltType.Item("IsAttachedFacePlates", this._isAttachedFacePlates);
            return xBoltType;
        }

        /// <summary>
        /// Reads use the same keys toXML writes, and each value is assigned through its setter, so
        /// every changed property notifies as it is read.
        /// </summary>
        public override void fromXML(XObjectElement xBoltType, XDocumentWithMetadata xDoc)
        {
            this.Diameter = xBoltType.Item("EndAnchoredDiameter", this._diameter);
            this.Modulus = xBoltType.Item("EndAnchoredModulus", this._modulus);
            this.TensileCapacity = xBoltType.Item("EndAnchoredTensileCapacity", this._tensileCapacity);
            this.TensileCapacityResidual = xBoltType.Item("EndAnchoredTensileCapacityResidual", this._tensileCapacityResidual);
            this.PreTensioningForce = xBoltType.Item("EndAnchoredPreTensioningForce", this._preTensioningForce);
            this.IsConstantForce = xBoltType.Item("EndAnchoredIsConstantForce", this._isConstantForce);
            // The marker read back becomes an empty string, so a CommonType saved as null comes
            // back empty rather than null; any other text is used as is. The element is read
            // twice, once for the test and once for the value.
            this.CommonType = xBoltType.Item("CommonType", this._commonType) == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? string.Empty : xBoltType.Item("CommonType", this._commonType);
            this.ShortCommonType = xBoltType.Item("ShortCommonType", this._shortCommonType) == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? string.Empty : xBoltType.Item("ShortCommonType", this._shortCommonType);
            this.IsAttachedFacePlates = xBoltType.Item("IsAttachedFacePlates", this._isAttachedFacePlates);
        }

        /// <summary>
        /// Rescales only the length, pressure and force values, each through its setter; the flags
        /// and common-type strings are left unchanged.
        /// </summary>
        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            this.Diameter = Units.SpecialConversions(this._diameter, oldUnit, newUnit, LORRAVIA.Unit.UnitType.LENGTH, 3);
            this.Modulus = Units.SpecialConversions(this._modulus, oldUnit, newUnit, LORRAVIA.Unit.UnitType.PRESSURE, 3);
            this.TensileCapacity = Units.SpecialConversions(this._tensileCapacity, oldUnit, newUnit, LORRAVIA.Unit.UnitType.FORCE, 3);
            this.TensileCapacityResidual = Units.SpecialConversions(this._tensileCapacityResidual, oldUnit, newUnit, LORRAVIA.Unit.UnitType.FORCE, 3);
            this.PreTensioningForce = Units.SpecialConversions(this._preTensioningForce, oldUnit, newUnit, LORRAVIA.Unit.UnitType.FORCE, 3);
        }

        /// <summary>
        /// Appends this bolt's nodes to the base tree in the order below; ShortCommonType is listed
        /// only when it has visible text, so null, empty or whitespace hides it.
        /// </summary>
        public override RFCPropertyTree buildTree(IStagedProject proj)
        {
            RFCPropertyTree tree = base.buildTree(proj);

            if (!String.IsNullOrWhiteSpace(base.ShortCommonType))
                tree.AddNodeToRoot("ShortCommonType");

            tree.AddNodeToRoot("Diameter");
            tree.AddNodeToRoot("Modulus");
            tree.AddNodeToRoot("TensileCapacity");
            tree.AddNodeToRoot("TensileCapacityResidual");
            tree.AddNodeToRoot("PreTensioningForce");
            tree.AddNodeToRoot("IsConstantForce");
            tree.AddNodeToRoot("IsAttachedFacePlates");

            return tree;
        }
    }
}
