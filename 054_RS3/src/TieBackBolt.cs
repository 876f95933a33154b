/*
 * Models a tie-back bolt type: bond strength and stiffness, borehole, face plates, an optional
 * pull-out force, and a primary bond length that can be extended by a secondary bond. Each setter
 * stores the value and raises RaisePropertyChanged with the old and new value only when the value
 * differs. The bond length methods take the primary bond either as a percentage of the bolt length
 * or as an absolute length, optionally add the secondary bond, and clamp the result to [0,
 * boltLength]. The secondary bond is either always included or, in GetBondLength, included only
 * from a stage derived from the bolt's install stage. Copying, defaults, XML persistence, unit
 * conversion and the property tree each run the base class step first and then handle the tie-back
 * settings.
 */
using System;
using LORRAVIA;




namespace RS3
{
    /// <summary>
    /// Derives from FullyBondedBolt and adds the tie-back bond and secondary bond settings on top
    /// of the inherited diameter, modulus, capacity and pre-tensioning values.
    /// </summary>
    public class TieBackBolt : FullyBondedBolt, IBoltFacePlate, IBoltStagableBondLength, IBoltJointShear
    {

        #region constants
        /// <summary>
        /// These are codes stored in SecondaryBondType, not lengths. 1 adds a percentage of the
        /// bolt length, 2 adds an absolute length, and 3 bonds the whole bolt. Any other code
        /// leaves the primary length unchanged in the length methods.
        /// </summary>
        public const int PERCENT_LENGTH = 1;
        public const int LENGTH = 2;
        public const int FULLY_BOND = 3;

        #endregion
        #region  "constructors"

        public TieBackBolt()
        {


        }

        /// <summary>
        /// Copy constructor used by clone. Every value is taken over through copyFrom.
        /// </summary>
        public TieBackBolt(Bolt other)
        {

            copyFrom(other);
        }

        #endregion //constructors
        public override BoltType BoltType
        {
            get { return BoltType.TIEBACK_BOLT; }
        }

        /// <summary>
        /// The base class values are copied first. The tie-back values are copied only when the
        /// source is a TieBackBolt; for any other bolt type, or null, this object keeps its own
        /// tie-back settings. Assignment goes through the setters, so each changed value raises a
        /// property change.
        /// </summary>
        public override void copyFrom(LORRAVIA.Bolt temp)
        {


            base.copyFrom(temp);

            if (temp != null && temp is TieBackBolt)
            {
                TieBackBolt temp2 = (TieBackBolt)temp;

                this.BondStrength = temp2.BondStrength;
                this.BondShearStiffness = temp2.BondShearStiffness;
                this.BoreholeDiameter = temp2.BoreholeDiameter;
                this.IsAttachedFacePlates = temp2.IsAttachedFacePlates;

                this.IsPullOutForce = temp2.IsPullOutForce;
                this.Force = temp2.Force;

                this.IsPercentLength = temp2.IsPercentLength;
                this.PercentLength = temp2.PercentLength;
                this.Length = temp2.Length;


                this.IsSecondaryBondLength = temp2.IsSecondaryBondLength;
                this.SecondaryBondType = temp2.SecondaryBondType;
                this.SecondaryPercentLength = temp2.SecondaryPercentLength;
                this.SecondaryLength = temp2.SecondaryLength;
                this.Installation = temp2.Installation;

                CommonType = temp2.CommonType;
                ShortCommonType = temp2.ShortCommonType;
                this.BondType = temp2.BondType;
                this.BondMaterial = temp2.BondMaterial;

            }

        }


        #region fields

        private string _bondType;

        /// <summary>
        /// Every property below follows the same pattern. It compares before storing, so assigning
        /// an equal value raises nothing, and it saves the old value so the notification carries
        /// both old and new.
        /// </summary>
        public string BondType
        {
            get { return _bondType; }
            set
            {
                if (_bondType != value)
                {
                    string temp = _bondType;
                    _bondType = value;
                    RaisePropertyChanged("BondType", temp, value);
                }
            }
        }

        private string _bondMaterial;

        public string BondMaterial
        {
            get { return _bondMaterial; }
            set
            {
                if (_bondMaterial != value)
                {
                    string temp = _bondMaterial;
                    _bondMaterial = value;
                    RaisePropertyChanged("BondMaterial", temp, value);
                }
            }
        }

        private double _bondStrength = 0;

        /// <summary>
        /// The "[0,inf)" range and the unit type live only in the attribute. The setter stores
        /// whatever value it is given.
        /// </summary>
        [DisplayProperty("Bond Strength", "[0,inf)", Unit.UnitType.BOND_STRENGTH_FORCE_PER_LENGTH, "BondStrength")]
        public double BondStrength
        {
            get { return _bondStrength; }
            set
            {
                if (_bondStrength != value)
                {
                    double temp = _bondStrength;
                    _bondStrength = value;
                    RaisePropertyChanged("BondStrength", temp, value);
                }
            }
        }

        private double _bondShearStiffness = 0;
        [DisplayProperty("Bond Shear Stiffness", "[0,inf)", Unit.UnitType.STIFFNESS, "BondShearStiffness")]
        public double BondShearStiffness
        {
            get { return _bondShearStiffness; }
            set
            {
                if (_bondShearStiffness != value)
                {
                    double temp = _bondShearStiffness;
                    _bondShearStiffness = value;
                    RaisePropertyChanged("BondShearStiffness", temp, value);
                }
            }

        }


        private double _boreholeDiameter = 0;
        [DisplayProperty("Borehole Diameter", "[0,inf)", Unit.UnitType.LENGTH, "BoreholeDiameter")]
        public double BoreholeDiameter
        {
            get { return _boreholeDiameter; }
            set
            {
                if (_boreholeDiameter != value)
                {
                    double temp = _boreholeDiameter;
                    _boreholeDiameter = value;
                    RaisePropertyChanged("BoreholeDiameter", temp, value);
                }
            }
        }

        private bool _isAttachedFacePlates = false;
        [DisplayProperty("Attached Face Plates", "IsAttachedFacePlates")]
        public bool IsAttachedFacePlates
        {
            get { return _isAttachedFacePlates; }
            set
            {
                if (_isAttachedFacePlates != value)
                {
                    bool temp = _isAttachedFacePlates;
                    _isAttachedFacePlates = value;
                    RaisePropertyChanged("IsAttachedFacePlates", temp, value);
                }
            }
        }

        private bool _isPullOutForce = false;
        /// <summary>
        /// Controls whether Force is listed in the property tree built by buildTree.
        /// </summary>
        public bool IsPullOutForce
        {
            get { return _isPullOutForce; }
            set
            {
                if (_isPullOutForce != value)
                {
                    bool temp = _isPullOutForce;
                    _isPullOutForce = value;
                    RaisePropertyChanged("IsPullOutForce", temp, value);
                }
            }
        }

        private double _force = 0;

        [DisplayProperty("Pull Out Force", "[0,inf)", Unit.UnitType.FORCE, "Force")]
        public double Force
        {
            get { return _force; }
            set
            {
                if (_force != value)
                {
                    double temp = _force;
                    _force = value;
                    RaisePropertyChanged("Force", temp, value);
                }
            }
        }


        private bool _isPercentLength = false;

        /// <summary>
        /// Selects between PercentLength and Length as the primary bond length, both in the three
        /// length methods and in buildTree.
        /// </summary>
        public bool IsPercentLength
        {
            get { return _isPercentLength; }
            set
            {
                if (_isPercentLength != value)
                {
                    bool temp = _isPercentLength;
                    _isPercentLength = value;
                    RaisePropertyChanged("IsPercentLength", temp, value);
                }
            }
        }

        private double _percentLength;
        /// <summary>
        /// A percentage of the bolt length, divided by 100 when used. For example, 20 on a bolt of
        /// length 15 gives a primary bond of 3.
        /// </summary>
        [DisplayProperty("Percent of Length", "PercentLength")]
        public double PercentLength
        {
            get { return _percentLength; }
            set
            {
                if (_percentLength != value)
                {
                    double temp = _percentLength;
                    _percentLength = value;
                    RaisePropertyChanged("PercentLength", temp, value);
                }
            }
        }

        private double _length;
        [DisplayProperty("Length", "[0,inf)", Unit.UnitType.LENGTH, "Length")]
        public double Length
        {
            get { return _length; }
            set
            {
                if (_length != value)
                {
                    double temp = _length;
                    _length = value;
                    RaisePropertyChanged("Length", temp, value);
                }
            }
        }


        private bool _isSecondaryBondLength = false;
        /// <summary>
        /// Turns the secondary bond on. When it is false, GetSecondaryBondLength returns 0 and
        /// GetBondLength uses only the primary length.
        /// </summary>
        public bool IsSecondaryBondLength
        {
            get { return _isSecondaryBondLength; }
            set
            {
                if (_isSecondaryBondLength != value)
                {
                    bool temp = _isSecondaryBondLength;
                    _isSecondaryBondLength = value;
                    RaisePropertyChanged("IsSecondaryBondLength", temp, value);
                }
            }
        }

        private int _secondaryBondType;
        /// <summary>
        /// Holds one of PERCENT_LENGTH, LENGTH or FULLY_BOND.
        /// </summary>
        public int SecondaryBondType
        {
            get { return _secondaryBondType; }
            set
            {
                if (_secondaryBondType != value)
                {
                    int temp = _secondaryBondType;
                    _secondaryBondType = value;
                    RaisePropertyChanged("SecondaryBondType", temp, value);
                }
            }
        }

        private double _secondaryPercentLength;
        [DisplayProperty("Percent of Length (Secondary)", "SecondaryPercentLength")]
        public double SecondaryPercentLength
        {
            get { return _secondaryPercentLength; }
            set
            {
                if (_secondaryPercentLength != value)
                {
                    double temp = _secondaryPercentLength;
                    _secondaryPercentLength = value;
                    RaisePropertyChanged("SecondaryPercentLength", temp, value);
                }
            }
        }

        private double _secondaryLength;
        [DisplayProperty("Length (Secondary)", "[0,inf)", Unit.UnitType.LENGTH, "SecondaryLength")]
        public double SecondaryLength
        {
            get { return _secondaryLength; }
            set
            {
                if (_secondaryLength != value)
                {
                    double temp = _secondaryLength;
                    _secondaryLength = value;
                    RaisePropertyChanged("SecondaryLength", temp, value);
                }
            }
        }

        private int _installation;
        /// <summary>
        /// Offset passed with the bolt's install stage to project.plus in GetBondLength. The stage
        /// it returns is when the secondary bond starts to count.
        /// </summary>
        public int Installation
        {
            get { return _installation; }
            set
            {
                if (_installation != value)
                {
                    int temp = _installation;
                    _installation = value;
                    RaisePropertyChanged("Installation", temp, value);
                }
            }
        }

        #endregion

        public override double getCrossSectionalArea()
        {
            // Area of a circle from Diameter. A diameter of 0.02 gives π/4 × 0.0004 ≈ 0.000314, in
            // squared length units.
            return Math.PI / 4.0 * Diameter * Diameter;
        }

        public double GetPrimaryBondLength(double boltLength)
        {
            // Example: boltLength 10 at 20 percent gives 2. An absolute Length of 12 would be cut
            // to 10 below, and a negative one raised to 0.
            double length = _isPercentLength ? boltLength * (_percentLength / 100.0) : _length;
            if (length > boltLength)
            {
                length = boltLength;
            }
            else if (length < 0)
            {
                length = 0;
            }

            return length;
        }

        /// <summary>
        /// Returns the primary bond plus the secondary bond, not the secondary part alone, and it
        /// ignores stages.
        /// </summary>
        public double GetSecondaryBondLength(double boltLength)
        {
            // set tendon total bond length depending on bond type
            if (!_isSecondaryBondLength)
            {
                return 0;
            }

            // Example: boltLength 10 with a 20 percent primary bond gives 2. PERCENT_LENGTH at 30
            // adds 3, for 5. LENGTH with 9 gives 11, which the clamp below cuts to 10.
            double length = _isPercentLength ? boltLength * (_percentLength / 100.0) : _length;
            switch (_secondaryBondType)
            {
                case PERCENT_LENGTH:
                    length += boltLength * (_secondaryPercentLength / 100.0);
                    break;
                case LENGTH:
                    length += _secondaryLength;
                    break;
                case FULLY_BOND:
                    // FULLY_BOND discards the primary length and covers the whole bolt.
                    length = boltLength; // over bond past the end of the bolt
                    break;
            }

            // The clamp also bounds negative results, for example a negative SecondaryLength that
            // outweighs the primary bond.
            if (length > boltLength)
            {
                length = boltLength;
            }
            else if (length < 0)
            {
                length = 0;
            }

            return length;
        }

        /// <summary>
        /// Staged version of the bond length. It always includes the primary bond, and adds the
        /// secondary bond only once the current stage has reached the update stage worked out
        /// below.
        /// </summary>
        public double GetBondLength(double boltLength, LORRAVIA.IStagedProject project, LORRAVIA.Stage currentStage, LORRAVIA.Stage bolt_install_stage)
        {
            double length = _isPercentLength ? boltLength * (_percentLength / 100.0) : _length;
            // The update stage comes from the project's plus of the bolt's install stage and the
            // Installation offset.
            LORRAVIA.Stage bond_update_stage = project.plus(bolt_install_stage, _installation);
            // The condition holds when the current stage is not earlier than the update stage, so
            // the secondary bond applies from that stage on. Before it, only the clamped primary
            // length is returned.
            if (_isSecondaryBondLength && !project.lessThan(currentStage, bond_update_stage))
            {
                switch (_secondaryBondType)
                {
                    case PERCENT_LENGTH:
                        length += boltLength * (_secondaryPercentLength / 100.0);
                        break;
                    case LENGTH:
                        length += _secondaryLength;
                        break;
                    case FULLY_BOND:
                        length = boltLength; // over bond past the end of the bolt
                        break;
                }
            }

            if (length > boltLength)
            {
                length = boltLength;
            }
            else if (length < 0)
            {
                length = 0;
            }

            return length;
        }


        /// <summary>
        /// Builds the copy through the copy constructor, so the result matches copyFrom for a
        /// TieBackBolt source.
        /// </summary>
        public override Bolt clone()
        {
            return new TieBackBolt(this);
        }
        public override void restoreDefaults(Units units)
        {
            // Base defaults are set first, then the tie-back values override or extend them.
            base.restoreDefaults(units);
            // Defaults are given in base units and converted into the project's unit system, each
            // rounded to its own number of decimals.
            BondShearStiffness = units.convert_pressure(100.0, 0);
            BondStrength = units.convert_bond_strength(50.000, 3);
            BoreholeDiameter = units.convert_length(0.019, 4);
            IsAttachedFacePlates = true;
            IsPullOutForce = false;
            Force = units.convert_force(0, 1);
            // The default primary bond is 20 percent of the bolt length. Length keeps a converted
            // 1.0 ready for when absolute length is chosen.
            IsPercentLength = true;
            PercentLength = 20.000;
            Length = units.convert_length(1.0, 2);
            IsSecondaryBondLength = false;
            // The secondary type defaults to PERCENT_LENGTH with 0 percent, but
            // IsSecondaryBondLength is false, so it has no effect until enabled.
            SecondaryBondType = PERCENT_LENGTH;
            SecondaryPercentLength = 0.000;
            SecondaryLength = units.convert_length(0.0, 2);
            Installation = 0;
            BondMaterial = "";
            BondType = "";
            CommonType = "";
            ShortCommonType = "";
        }
        public override XObjectElement toXML(XObjectElement xBoltType, XDocumentWithMetadata xDoc)
        {
            // The base class writes into the same element first. The tie-back items are then added
            // to it, and the same element is returned.
            base.toXML(xBoltType, xDoc);
            xBoltType.Item("TieBackDiameter", _diameter);
            xBoltType.Item("TieBackModulus", _modulus);
            xBoltType.Item("TieBackTensileCapacity", TensileCapacity);
            xBoltType.Item("TieBackTensileCapacityResidual", TensileCapacityResidual);
            xBoltType.Item("TieBackBondShearStiffness", _bondShearStiffness);
            xBoltType.Item("TieBackBondStrength", _bondStrength);
            xBoltType.Item("TieBackBoreholeDiameter", _boreholeDiameter);
            xBoltType.Item("TieBackIsAttachedFacePlates", _isAttachedFacePlates);
            xBoltType.Item("TieBackPreTensioningForce", PreTensioningForce);
            xBoltType.Item("TieBackIsConstantForce", IsConstantForce);
            xBoltType.Item("TieBackIsPullOutForce", _isPullOutForce);
            xBoltType.Item("TieBackForce", _force);
            xBoltType.Item("TieBackIsJointShear", IsJointShear);
            xBoltType.Item("TieBackIsPercentLength", _isPercentLength);
            xBoltType.Item("TieBackPercentLength", _percentLength);
            xBoltType.Item("TieBackLength", _length);
            xBoltType.Item("TieBackIsSecondaryBondLength", _isSecondaryBondLength);
            // SecondaryBondType is written under the key "TieBackIsFullyBond", and fromXML reads
            // the same key, so the two must be renamed together.
            xBoltType.Item("TieBackIsFullyBond", _secondaryBondType);
            xBoltType.Item("TieBackSecondaryPercentLength", _secondaryPercentLength);
            xBoltType.Item("TieBackSecondaryLength", _secondaryLength);
            xBoltType.Item("TieBackInstallation", _installation);
            // A null string is written as this fixed marker text. fromXML maps the marker back to
            // null, so null and "" stay distinct after saving and loading.
            xBoltType.Item("BondType", BondType == null ? "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" : _bondType);
            xBoltType.Item("BondMaterial", BondMaterial == null ? "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" : _bondMaterial);
            return xBoltType;
        }
        public override void fromXML(XObjectElement xBoltType, XDocumentWithMetadata xDoc)
        {
            // The base class is read first. Each tie-back value is then read under the same key
            // toXML wrote it with, with the current field passed as the second argument.
            base.fromXML(xBoltType, xDoc);
            Diameter = xBoltType.Item("TieBackDiameter", _diameter);
            Modulus = xBoltType.Item("TieBackModulus", _modulus);
            TensileCapacity = xBoltType.Item("TieBackTensileCapacity", TensileCapacity);
            TensileCapacityResidual = xBoltType.Item("TieBackTensileCapacityResidual", TensileCapacityResidual);
            BondShearStiffness = xBoltType.Item("TieBackBondShearStiffness", _bondShearStiffness);
            BondStrength = xBoltType.Item("TieBackBondStrength", _bondStrength);
            BoreholeDiameter = xBoltType.Item("TieBackBoreholeDiameter", _boreholeDiameter);
            IsAttachedFacePlates = xBoltType.Item("TieBackIsAttachedFacePlates", _isAttachedFacePlates);
            PreTensioningForce = xBoltType.Item("TieBackPreTensioningForce", PreTensioningForce);
            IsConstantForce = xBoltType.Item("TieBackIsConstantForce", IsConstantForce);
            IsPullOutForce = xBoltType.Item("TieBackIsPullOutForce", _isPullOutForce);
            Force = xBoltType.Item("TieBackForce", _force);
            IsJointShear = xBoltType.Item("TieBackIsJointShear", IsJointShear);
            IsPercentLength = xBoltType.Item("TieBackIsPercentLength", _isPercentLength);
            PercentLength = xBoltType.Item("TieBackPercentLength", _percentLength);
            Length = xBoltType.Item("TieBackLength", _length);
            IsSecondaryBondLength = xBoltType.Item("TieBackIsSecondaryBondLength", _isSecondaryBondLength);
            SecondaryBondType = xBoltType.Item("TieBackIsFullyBond", _secondaryBondType);
            SecondaryPercentLength = xBoltType.Item("TieBackSecondaryPercentLength", _secondaryPercentLength);
            SecondaryLength = xBoltType.Item("TieBackSecondaryLength", _secondaryLength);
            Installation = xBoltType.Item("TieBackInstallation", _installation);
            // The item is read twice. The first read is compared with the null marker, and the
            // second supplies the value when it is not the marker.
            BondType = xBoltType.Item("BondType", _bondType) == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : xBoltType.Item("BondType", _bondType);
            BondMaterial = xBoltType.Item("BondMaterial", _bondMaterial) == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : xBoltType.Item("BondMaterial", _bondMaterial);
        }
        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            // Converts every value that carries a unit: lengths, modulus as a pressure, forces,
            // bond strength and stiffness. Percentages, flags, SecondaryBondType and Installation
            // have no unit and are left alone.
            Diameter = Units.SpecialConversions(_diameter, oldUnit, newUnit, Unit.UnitType.LENGTH);
            Modulus = Units.SpecialConversions(_modulus, oldUnit, newUnit, Unit.UnitType.PRESSURE);
            TensileCapacity = Units.SpecialConversions(TensileCapacity, oldUnit, newUnit, Unit.UnitType.FORCE);
            TensileCapacityResidual = Units.SpecialConversions(TensileCapacityResidual, oldUnit, newUnit, Unit.UnitType.FORCE);
            BondStrength = Units.SpecialConversions(_bondStrength, oldUnit, newUnit, Unit.UnitType.BOND_STRENGTH_FORCE_PER_LENGTH);
            BondShearStiffness = Units.SpecialConversions(_bondShearStiffness, oldUnit, newUnit, Unit.UnitType.STIFFNESS);
            BoreholeDiameter = Units.SpecialConversions(_boreholeDiameter, oldUnit, newUnit, Unit.UnitType.LENGTH);
            PreTensioningForce = Units.SpecialConversions(PreTensioningForce, oldUnit, newUnit, Unit.UnitType.FORCE);
            Force = Units.SpecialConversions(_force, oldUnit, newUnit, Unit.UnitType.FORCE);
            Length = Units.SpecialConversions(_length, oldUnit, newUnit, Unit.UnitType.LENGTH);
            SecondaryLength = Units.SpecialConversions(_secondaryLength, oldUnit, newUnit, Unit.UnitType.LENGTH);
        }
        public override LORRAVIA.RFCPropertyTree buildTree(LORRAVIA.IStagedProject proj)
        {
            // Extends the base class tree. ShortCommonType is added with no filter, and only when
            // it has visible text.
            LORRAVIA.RFCPropertyTree tree = base.buildTree(proj);
            //special exceptions
            if (!String.IsNullOrWhiteSpace(ShortCommonType))
            {
                tree.AddNodeToRoot("ShortCommonType", LORRAVIA.eRFCPropertyTreeFilters.NONE);
            }
            //other things
            tree.AddNodeToRoot("Diameter");
            tree.AddNodeToRoot("Modulus");
            tree.AddNodeToRoot("TensileCapacity");
            tree.AddNodeToRoot("TensileCapacityResidual");
            tree.AddNodeToRoot("BondStrength");
            tree.AddNodeToRoot("BondShearStiffness");
            tree.AddNodeToRoot("BoreholeDiameter");
            tree.AddNodeToRoot("IsJointShear");
            tree.AddNodeToRoot("PreTensioningForce");
            tree.AddNodeToRoot("IsConstantForce");
            tree.AddNodeToRoot("IsAttachedFacePlates");
            // The optional nodes follow the flags: Force only for pull-out, and exactly one of
            // PercentLength or Length for the primary bond.
            if (IsPullOutForce) tree.AddNodeToRoot("Force");
            if (IsPercentLength) tree.AddNodeToRoot("PercentLength");
            else tree.AddNodeToRoot("Length");
            if (IsSecondaryBondLength)
            {
                // FULLY_BOND has no value of its own to edit, so it adds no node. Any unrecognised
                // code adds none either.
                switch (SecondaryBondType)
                {
                    case PERCENT_LENGTH:
                        tree.AddNodeToRoot("SecondaryPercentLength");
                        break;
                    case LENGTH:
                        tree.AddNodeToRoot("SecondaryLength");
                        break;
                }
            }
            return tree;
        }
    }
}
