/*
 * Bolt type that carries only a force orientation, a user support ID string and the base
 * statistics map, with no capacities of its own. Its setters raise change events only on a real
 * change, and copyFrom acts only on a source of this same type. The statistics map is written and
 * read as a boltTypeStatsMap child element.
 */
using System;
using System.ComponentModel;

namespace LORRAVIA
{
    /// <summary>
    /// User defined bolt type to accommodate user defined bolt types that are not
    /// in the current RFC complex of bolt types
    /// </summary>
    public class UserDefinedBolt : Bolt
    {
        /// <summary>
        /// Backing field for UserDefSupportID. It is copied, saved and reset here, but neither tree
        /// method in this class adds it.
        /// </summary>
        string _userDefSupportID;
        BoltForceOrientation _forceOrientation;

        #region Ctor

        public UserDefinedBolt()
            : base()
        {
        }

        /// <summary>
        /// A source that is not a UserDefinedBolt copies nothing, leaving the base-constructed
        /// defaults.
        /// </summary>
        public UserDefinedBolt(Bolt other)
            : base()
        {
            copyFrom(other);
        }

        #endregion

        public override BoltType BoltType
        {
            get { return BoltType.USER_DEFINED; }
        }

        public override void copyFrom(Bolt temp)
        {
            if (temp != null && temp is UserDefinedBolt)
            {
                UserDefinedBolt boltTemp = temp as UserDefinedBolt;
                this.UserDefSupportID = boltTemp.UserDefSupportID;
                this.ForceOrientation = boltTemp.ForceOrientation;
                // The copy gets its own StatsDictionary built from the source map, not the
                // source's instance.
                base.propStatsMap = new StatsDictionary(boltTemp.propStatsMap);
            }
        }

        public string UserDefSupportID
        {
            get { return _userDefSupportID; }
            set
            {
                if (_userDefSupportID != value)
                {
                    string _old = _userDefSupportID;
                    _userDefSupportID = value;
                    this.RaisePropertyChanged("UserDefSupportID", _old, value);
                }
            }
        }

        #region IBolt Properties

        [DisplayName("Force Orientation")]
        [DisplayProperty("Force Orientation", "ForceOrientation")]
        [ComboProperty(typeof(BoltForceOrientation))]
        [SearchableProperty(true, true)]
        [ResettingProperty]
        public BoltForceOrientation ForceOrientation
        {
            get { return _forceOrientation; }
            set
            {
                if (_forceOrientation != value)
                {
                    BoltForceOrientation _old = _forceOrientation;
                    _forceOrientation = value;
                    this.RaisePropertyChanged("ForceOrientation", _old, value);
                }
            }
        }

        #endregion

        #region Bolt Overrides

        public override Bolt clone()
        {
            return new UserDefinedBolt(this);
        }

        /// <summary>
        /// Resets the ID and the type names to empty strings and the orientation to PARALLEL. The
        /// statistics map is left as it is.
        /// </summary>
        public override void restoreDefaults(Units units)
        {
            this.UserDefSupportID = String.Empty;
            this.ForceOrientation = BoltForceOrientation.PARALLEL;
            this.CommonType = String.Empty;
            this.ShortCommonType = String.Empty;
        }

        #endregion

        #region XML IO

        /// <summary>
        /// BoltTypeName records the user-defined enum label next to the data. Unlike SoilNail,
        /// UserDefSupportID is passed as is, with no marker substitution for null.
        /// </summary>
        public override XObjectElement toXML(XObjectElement xBoltType, XDocumentWithMetadata xDoc)
        {
            xBoltType.Item("ForceOrientation", EnumViewConverter.GetEnumFileLabel(_forceOrientation));
            xBoltType.Item("BoltTypeName", EnumViewConverter.GetEnumFileLabel(BoltType.USER_DEFINED)); // this is to check in loading that it is a user defined bolt
            xBoltType.Item("UserDefSupportID", _userDefSupportID);            
            xBoltType.Add(base.propStatsMap.toXML(new XObjectElement("boltTypeStatsMap", base.propStatsMap.GetType()), xDoc, "boltTypeData"));
            return xBoltType;
        }

        public override void fromXML(XObjectElement xBoltType, XDocumentWithMetadata xDoc)
        {
            BoltForceOrientation defaultorientation = BoltForceOrientation.PARALLEL;
            // Orientation is read with the PARALLEL label as the second argument and then mapped
            // back to the enum.
            string orientation = xBoltType.Item("ForceOrientation", EnumViewConverter.GetEnumFileLabel(defaultorientation));
            this.ForceOrientation = (BoltForceOrientation)EnumViewConverter.GetEnumValueFromFileLabel(typeof(BoltForceOrientation), orientation);
            this.UserDefSupportID = xBoltType.Item("UserDefSupportID", _userDefSupportID);
            // Without a boltTypeStatsMap element, the statistics map keeps its current contents.
            XObjectElement boltTypeStatsMap = xBoltType.ObjectElement("boltTypeStatsMap");
            if (boltTypeStatsMap != null)
            {
                base.propStatsMap.fromXML(boltTypeStatsMap, xDoc, "boltTypeData");
            }
        }

        #endregion

        #region units

        /// <summary>
        /// Only the base values are converted, because this type adds no unit-dependent fields.
        /// </summary>
        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            base.ConvertToUnit(oldUnit, newUnit);
        }

        #endregion

        #region PropertyTree

        public override RFCPropertyTree buildTree(IStagedProject proj)
        {
            RFCPropertyTree tree = base.buildTree(proj);
            tree.AddNodeToRoot("ForceOrientation");
            return tree;
        }

        public override RFCPropertyTree buildGeneralTree(IStagedProject proj, bool active)
        {
            RFCPropertyTree tree = base.buildTree(proj);
            tree.AddNodeToRoot("ForceOrientation");
            return tree;
        }
  
        #endregion
    }
}
