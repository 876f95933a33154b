
/*
 * Models a micro pile described by a load direction, parallel or perpendicular, and a pile shear
 * strength force. Setters raise a change notification only when the value changes. Unlike the
 * grouted tieback, copyFrom, restoreDefaults, toXML and fromXML don't call the Bolt versions; they
 * handle these two fields, the common-type text and the propStatsMap statistics dictionary
 * themselves. ConvertToUnit and buildTree do chain to Bolt. GetShearTree exposes just the shear
 * strength.
 */
namespace LORRAVIA
{
    public class MicroPile : Bolt, IShear, IDesignFactors
    {
        private MicroPileForceDirection _forceDirection;
        private double _pileShearStrength;

        public MicroPile() : base()
        {
        }
        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="other"></param>
        public MicroPile(Bolt other) : base()
        {
            copyFrom(other);
        }

        public override BoltType BoltType { get { return BoltType.MICRO_PILE; } }

        public override void copyFrom(Bolt temp)
        {
            if (temp != null && temp is MicroPile)
            {
                MicroPile mp = temp as MicroPile;

                this.PileShearStrength = mp.PileShearStrength;
                this.ForceDirection = mp.ForceDirection;

                this.CommonType = mp.CommonType;
                this.ShortCommonType = mp.ShortCommonType;
                this.CommonTypeTooltip = mp.CommonTypeTooltip;
                // A new StatsDictionary instance is built from the source's map, so the two piles
                // don't share one dictionary object.
                this.propStatsMap = new StatsDictionary(mp.propStatsMap);
            }
        }

        /// <summary>
        /// Does the load act parallel or perpendicular to the bolt [BASE, ORIENTATION]
        /// </summary>
        [ComboPropertyAttribute(typeof(MicroPileForceDirection))]
        [LORRAVIA.DisplayPropertyAttribute("Force Direction", "ForceDirection")]
        [SearchablePropertyAttribute(true, true)]
        [System.ComponentModel.DisplayName("Force Direction")]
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
                    MicroPileForceDirection old = _forceDirection;
                    _forceDirection = value;
                    RaisePropertyChanged("ForceDirection", old, value);
                }
            }
        }
        /// <summary>
        /// Pile shear strength [FORCE]
        /// </summary>
        [LORRAVIA.DisplayPropertyAttribute("Pile Shear Strength", "[0,inf)", LORRAVIA.Unit.UnitType.FORCE, "PileShearStrength")]
        [System.ComponentModel.DisplayName("Pile Shear Strength")]
        [StatisticalProperty]
        [SearchablePropertyAttribute(true, true)]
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
                    double old = _pileShearStrength;
                    _pileShearStrength = value;
                    RaisePropertyChanged("PileShearStrength", old, value);
                }
            }
        }

        public override Bolt clone()
        {
            return new MicroPile(this);
        }
        public override void restoreDefaults(Units units)
        {
            // The base value 0.02 goes through units.convert_force with 4 as the second argument.
            PileShearStrength = units.convert_force(20 * 0.001, 4);
            ForceDirection = MicroPileForceDirection.PARALLEL;

            CommonType = string.Empty;
            ShortCommonType = string.Empty;
        }

        #region XML serialization
        public override XObjectElement toXML(XObjectElement xBoltType, XDocumentWithMetadata xDoc)
        {
            xBoltType.Item("BoltTypeName", EnumViewConverter.GetEnumFileLabel(BoltType.MICRO_PILE));
            xBoltType.Item("PileShearStrength", _pileShearStrength);
            xBoltType.Item("ForceDirection", EnumViewConverter.GetEnumFileLabel(_forceDirection));
            // The statistics map is written as a child element named boltTypeStatsMap with items
            // tagged boltTypeData. fromXML reads the map back with these same names.
            xBoltType.Add(propStatsMap.toXML(new XObjectElement("boltTypeStatsMap", propStatsMap.GetType()), xDoc, "boltTypeData"));
            return xBoltType;
        }
        public override void fromXML(XObjectElement xBoltType, XDocumentWithMetadata xDoc)
        {
            PileShearStrength = xBoltType.Item("PileShearStrength", _pileShearStrength);
            // The fallback label is PARALLEL's, not the current direction's, so an element without
            // ForceDirection resets the pile to PARALLEL.
            MicroPileForceDirection temp = MicroPileForceDirection.PARALLEL;
            string label = xBoltType.Item("ForceDirection", EnumViewConverter.GetEnumFileLabel(temp));
            this.ForceDirection = (MicroPileForceDirection)EnumViewConverter.GetEnumValueFromFileLabel(typeof(MicroPileForceDirection), label);

            XObjectElement attribMapXML = xBoltType.ObjectElement("boltTypeStatsMap");
            // When no boltTypeStatsMap child exists, the current propStatsMap is kept as it is.
            if (attribMapXML != null)
            {
                this.propStatsMap.fromXML(attribMapXML, xDoc, "boltTypeData");
            }
        }
        #endregion
        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            base.ConvertToUnit(oldUnit, newUnit);
            // ForceDirection is an enum, so the shear strength is the only field here that needs
            // rescaling.
            PileShearStrength = Units.SpecialConversions(_pileShearStrength, oldUnit, newUnit, LORRAVIA.Unit.UnitType.FORCE, 3);
        }

        public override RFCPropertyTree buildTree(IStagedProject proj)
        {
            RFCPropertyTree tree = base.buildTree(proj);
            tree.AddNodeToRoot("ForceDirection");
            int capacity = tree.AddNodeToRoot("Capacity");
            tree.AddNodeAsChild(capacity, "PileShearStrength");
            return tree;
        }
        /// <summary>
        /// The active argument is not used. The tree starts from base.buildTree and adds only
        /// ForceDirection, leaving out the Capacity group that buildTree adds.
        /// </summary>
        public override RFCPropertyTree buildGeneralTree(IStagedProject proj, bool active)
        {
            RFCPropertyTree tree = base.buildTree(proj);
            tree.AddNodeToRoot("ForceDirection");
            return tree;
        }
        
        /// <summary>
        /// Returns a flat tree whose single root node is PileShearStrength.
        /// </summary>
        public RFCPropertyTree GetShearTree()
        {
            RFCPropertyTree tree = new RFCPropertyTree(this);
            tree.AddNodeToRoot("PileShearStrength");
            return tree;
        }

        /// <summary>
        /// Returns a tree rooted at this pile with no nodes added.
        /// </summary>
        public RFCPropertyTree GetDesignFactorTree()
        {
            return new RFCPropertyTree(this);
        }
    }
}
