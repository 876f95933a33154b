
/*
 * Models a grouted tieback bolt whose pullout resistance comes from grout-to-rock adhesion and an
 * interface friction angle acting over the grout hole diameter, with a selectable shear strength
 * model. Each property setter stores the value and raises a change notification carrying the old
 * and new values, but only when the value actually differs. copyFrom, restoreDefaults, toXML,
 * fromXML and ConvertToUnit each run the base class version before handling the four fields
 * declared here. buildTree and GetPulloutStrippingTree lay out property-grid trees whose nodes
 * depend on the UsePercentOfLength, UseShearCapacity and UseCompressionCapacity flags at the
 * moment the tree is built, so a tree must be rebuilt after those flags change.
 */
namespace LORRAVIA
{
    public class GroutedTiebackWithFriction : GroutedTieback, IAdhesion, IFrictionAngle, IPulloutStripping
    {
        private double _adhesion;
        private double _frictionAngle;
        private BoltShearStrengthModel _shearStrengthModel;
        private double _groutDiameter;

        public GroutedTiebackWithFriction() : base()
        {
        }
        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="other"></param>
        public GroutedTiebackWithFriction(Bolt other) : base(other)
        {
            // The virtual call runs the override below, which copies the base part again along
            // with adhesion, friction angle, grout diameter and shear model. If other is not a
            // GroutedTiebackWithFriction, nothing happens here and these four fields keep their
            // default values.
            copyFrom(other);
        }

        public override BoltType BoltType { get { return BoltType.GROUTED_TIEBACK_FRICTION; } }

        public override void copyFrom(Bolt temp)
        {
            // A source of any other bolt type is ignored entirely, so not even its base properties
            // are copied through this path.
            if (temp != null && temp is GroutedTiebackWithFriction)
            {
                GroutedTiebackWithFriction gt = temp as GroutedTiebackWithFriction;
                base.copyFrom(temp);
                // Assigning through the properties rather than the fields means each value that
                // differs raises its own change notification.
                this.Adhesion = gt.Adhesion;
                this.FrictionAngle = gt.FrictionAngle;
                this.GroutDiameter = gt.GroutDiameter;
                this.ShearStrengthModel = gt.ShearStrengthModel;
            }
        }

        /// <summary>
        /// Adhesion of grout to rock [FORCE/AREA]
        /// </summary>
        [SearchablePropertyAttribute(true, true)]
        [StatisticalProperty]
        [LORRAVIA.DisplayPropertyAttribute("Adhesion", "[0,inf)", LORRAVIA.Unit.UnitType.PRESSURE, "Adhesion")]
        public double Adhesion
        {
            get
            {
                return _adhesion;
            }
            set
            {
                // Skipping equal values keeps listeners from seeing notifications for assignments
                // that change nothing.
                if (_adhesion != value)
                {
                    double old = _adhesion;
                    _adhesion = value;
                    RaisePropertyChanged("Adhesion", old, value);
                }
            }
        }
        /// <summary>
        /// Friction angle of bolt to rock interface [DEG]
        /// </summary>
        [System.ComponentModel.DisplayName("Friction Angle")]
        [LORRAVIA.DisplayPropertyAttribute("Friction Angle", "[0,90)", LORRAVIA.Unit.UnitType.ANGLE, "FrictionAngle")]
        [StatisticalProperty]
        [SearchablePropertyAttribute(true, true)]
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
                    double old = _frictionAngle;
                    _frictionAngle = value;
                    RaisePropertyChanged("FrictionAngle", old, value);
                }
            }
        }
        /// <summary>
        /// The type of shear model used to determine the maximum friction force
        /// </summary>
        [ComboPropertyAttribute(typeof(BoltShearStrengthModel))]
        [LORRAVIA.DisplayPropertyAttribute("Shear Strength Model", "ShearStrengthModel")]
        [SearchablePropertyAttribute(true, true)]
        [System.ComponentModel.DisplayName("Shear Strength Model")]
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
                    BoltShearStrengthModel old = _shearStrengthModel;
                    _shearStrengthModel = value;
                    RaisePropertyChanged("ShearStrengthModel", old, value);
                }
            }
        }
        /// <summary>
        /// The diameter of the cylindrical hole drilled into the rock mass to accomodate the bolt [LENGTH]
        /// </summary>
        [System.ComponentModel.DisplayName("Grout Diameter")]
        [LORRAVIA.DisplayPropertyAttribute("Grout Diameter", "(0,inf)", LORRAVIA.Unit.UnitType.LENGTH, "GroutDiameter")]
        [StatisticalProperty]
        [SearchablePropertyAttribute(true, true)]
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
                    double old = _groutDiameter;
                    _groutDiameter = value;
                    RaisePropertyChanged("GroutDiameter", old, value);
                }
            }
        }

        public override Bolt clone()
        {
            return new GroutedTiebackWithFriction(this);
        }

        /// <summary>
        /// Base defaults are restored first. After that, each field is assigned through its setter,
        /// so listeners are notified of every changed value.
        /// </summary>
        public override void restoreDefaults(Units units)
        {
            base.restoreDefaults(units);
            // The base value 0.005 is passed to units.convert_pressure with 4 as the second
            // argument. Grout diameter below follows the same pattern with a base value of 0.1
            // through convert_length.
            Adhesion = units.convert_pressure(5 * 0.001, 4);
            // The friction angle is set as a plain 40 with no unit conversion, because angles stay
            // in degrees within the [0,90) range the display attribute declares.
            FrictionAngle = 40;
            GroutDiameter = units.convert_length(100 * 0.001, 4);
            ShearStrengthModel = BoltShearStrengthModel.LINEAR;
        }

        #region XML
        /// <summary>
        /// The base fields are written into the same element first. Enums are stored by their file
        /// label rather than their numeric value, and fromXML maps those labels back to values.
        /// </summary>
        public override XObjectElement toXML(XObjectElement xBoltType, XDocumentWithMetadata xDoc)
        {
            base.toXML(xBoltType, xDoc);
            xBoltType.Item("BoltTypeName", EnumViewConverter.GetEnumFileLabel(BoltType.GROUTED_TIEBACK_FRICTION));
            xBoltType.Item("Adhesion", _adhesion);
            xBoltType.Item("FrictionAngle", _frictionAngle);
            xBoltType.Item("GroutDiameter", _groutDiameter);
            xBoltType.Item("ShearStrengthModel", EnumViewConverter.GetEnumFileLabel(_shearStrengthModel));
            return xBoltType;
        }
        public override void fromXML(XObjectElement xBoltType, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xBoltType, xDoc);
            // Each read passes the current field value as the fallback for a missing key, so an
            // element without that entry leaves the property unchanged.
            this.Adhesion = xBoltType.Item("Adhesion", _adhesion);
            this.FrictionAngle = xBoltType.Item("FrictionAngle", _frictionAngle);
            this.GroutDiameter = xBoltType.Item("GroutDiameter", _groutDiameter);

            // The label is read with the current model's label as its fallback, then converted
            // back to a BoltShearStrengthModel value.
            string label = xBoltType.Item("ShearStrengthModel", EnumViewConverter.GetEnumFileLabel(_shearStrengthModel));
            ShearStrengthModel = (BoltShearStrengthModel)EnumViewConverter.GetEnumValueFromFileLabel(typeof(BoltShearStrengthModel), label);
        }
        #endregion
        /// <summary>
        /// Only Adhesion, a pressure, and GroutDiameter, a length, are rescaled. FrictionAngle is
        /// in degrees and ShearStrengthModel is an enum, so neither depends on the unit system.
        /// </summary>
        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            base.ConvertToUnit(oldUnit, newUnit);
            Adhesion = Units.SpecialConversions(_adhesion, oldUnit, newUnit, LORRAVIA.Unit.UnitType.PRESSURE, 3);
            GroutDiameter = Units.SpecialConversions(_groutDiameter, oldUnit, newUnit, LORRAVIA.Unit.UnitType.LENGTH, 3);
        }
        /// <summary>
        /// Starts from buildBasicTree rather than base.buildTree, then adds the groups specific to
        /// this bolt.
        /// </summary>
        public override RFCPropertyTree buildTree(IStagedProject proj)
        {
            RFCPropertyTree tree = buildBasicTree(proj);
            tree.AddNodeToRoot("ForceOrientation");
            int bondLength = tree.AddNodeToRoot("Bond Length");
            // The toggle carries a not-filter on INFOVIEWER. Exactly one of PercentOfLength and
            // BondLength is then shown, depending on the toggle's current value.
            tree.AddNodeAsChild(bondLength, "UsePercentOfLength", new RFCPropertyNotFilter(eRFCPropertyTreeFilters.INFOVIEWER));
            if (UsePercentOfLength)
            {
                tree.AddNodeAsChild(bondLength, "PercentOfLength");
            }else
            {
                tree.AddNodeAsChild(bondLength, "BondLength");
            }
            
            int capacity = tree.AddNodeToRoot("Capacity");
            tree.AddNodeAsChild(capacity, "TensileCapacity");
            tree.AddNodeAsChild(capacity, "PlateCapacity");
            // The shear and compression toggles are attached under the Bond Length group. The
            // capacity values they reveal go under Capacity, and only while the matching flag is
            // true.
            tree.AddNodeAsChild(bondLength, "UseShearCapacity", new RFCPropertyNotFilter(eRFCPropertyTreeFilters.INFOVIEWER));
            if (UseShearCapacity)
            {
                tree.AddNodeAsChild(capacity, "ShearCapacity");
            }
            tree.AddNodeAsChild(bondLength, "UseCompressionCapacity", new RFCPropertyNotFilter(eRFCPropertyTreeFilters.INFOVIEWER));
            if (UseCompressionCapacity)
            {
                tree.AddNodeAsChild(capacity, "CompressionCapacity");
            }
            
            int pullout = tree.AddNodeToRoot("Pullout Strength");
            tree.AddNodeAsChild(pullout, "Adhesion");
            tree.AddNodeAsChild(pullout, "FrictionAngle");
            tree.AddNodeAsChild(pullout, "MaterialDependent");
            int other = tree.AddNodeToRoot("Other Properties");
            tree.AddNodeAsChild(other, "ShearStrengthModel");
            tree.AddNodeAsChild(other, "GroutDiameter");
            return tree;
        }

        /// <summary>
        /// Builds a fresh tree instead of the basic one, holding only plate capacity and the
        /// interface inputs. The bond length node is chosen the same way buildTree chooses it.
        /// </summary>
        public override RFCPropertyTree GetPulloutStrippingTree()
        {
            RFCPropertyTree tree = new RFCPropertyTree(this);
            int platebps = tree.AddNodeToRoot("Plate Capacity");
            tree.AddNodeAsChild(platebps, "PlateCapacity");
            int shearStrength = tree.AddNodeToRoot("Shear Strength of Interface");
            tree.AddNodeAsChild(shearStrength, "ShearStrengthModel");
            tree.AddNodeAsChild(shearStrength, "Adhesion");
            tree.AddNodeAsChild(shearStrength, "FrictionAngle");
            tree.AddNodeAsChild(shearStrength, "GroutDiameter");
            tree.AddNodeAsChild(shearStrength, "UsePercentOfLength", new RFCPropertyNotFilter(eRFCPropertyTreeFilters.INFOVIEWER));
            if (UsePercentOfLength)
            {
                tree.AddNodeAsChild(shearStrength, "PercentOfLength");
            }
            else
            {
                tree.AddNodeAsChild(shearStrength, "BondLength");
            }
            tree.AddNodeAsChild(shearStrength, "MaterialDependent");
            return tree;
        }

        /// <summary>
        /// Returns a tree rooted at this bolt with no nodes added.
        /// </summary>
        public RFCPropertyTree GetDesignFactorTree()
        {
            return new RFCPropertyTree(this);
        }
    }
}
