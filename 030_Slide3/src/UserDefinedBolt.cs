/*
 * A bolt type that points to a user-defined support by its ID and carries a force orientation. It
 * also keeps its own CommonType and ShortCommonType text. Its setters raise notifications only on
 * a real change. copyFrom, clone and the XML methods carry just the support ID and the
 * orientation; the type texts are reset by restoreDefaults but neither copied nor saved. buildTree
 * adds the orientation under a "Properties" node.
 */
using LORRAVIA;
using System.ComponentModel;

namespace Slide3
{
    public class UserDefinedBolt : Bolt
    {
        private string _userDefSupportID;
        private GeotextileForceOrientation _forceOrientation;

        private string _commonType;
        private string _shortCommonType;

        public UserDefinedBolt() : base() { }

        /// <summary>
        /// Runs base() first, then copyFrom, so only the two fields that copyFrom handles are taken
        /// from other.
        /// </summary>
        public UserDefinedBolt(Bolt other) : base() { copyFrom(other); }

        public override BoltType BoltType { get { return BoltType.USER_DEFINED; } }

        public override void copyFrom(Bolt temp)
        {
            // A null argument, or one that is not a UserDefinedBolt, leaves this object unchanged.
            // base.copyFrom is not called, so no base-class values are copied.
            if (temp != null)
            {
                if (temp is UserDefinedBolt)
                {
                    UserDefinedBolt tempDiscrete = temp as UserDefinedBolt;
                    this.UserDefSupportID = tempDiscrete.UserDefSupportID;
                    this.ForceOrientation = tempDiscrete.ForceOrientation;

                }
                else
                    return;
            }
            return;
        }

        public string UserDefSupportID
        {
            get
            {
                return _userDefSupportID;
            }
            set
            {
                // Raises only when the ID really changes, and sends the old value with the new
                // one.
                if (_userDefSupportID != value)
                {
                    string oldValue = _userDefSupportID;
                    _userDefSupportID = value;
                    RaisePropertyChanged("UserDefSupportID", oldValue, value, null);
                }
            }
        }

        /// <summary>
        /// Shown in the "Properties" group as a combo box filled from the
        /// GeotextileForceOrientation values.
        /// </summary>
        [DisplayName("Properties")]
        [DisplayPropertyAttribute("Force Orientation", "ForceOrientation")]
        [ComboProperty(typeof(GeotextileForceOrientation))]
        public GeotextileForceOrientation ForceOrientation
        {
            get
            {
                return _forceOrientation;
            }
            set
            {
                if (_forceOrientation != value)
                {
                    GeotextileForceOrientation oldValue = _forceOrientation;
                    _forceOrientation = value;
                    RaisePropertyChanged("ForceOrientation", oldValue, value, null);
                }
            }
        }

        /// <summary>
        /// Marked searchable, and stored in this class rather than in Bolt.
        /// </summary>
        [DisplayName("Common Type")]
        [SearchableProperty(true, true)]
        public override string CommonType
        {
            get
            {
                return this._commonType;
            }
            set
            {
                if (this._commonType != value)
                {
                    string oldValue = this._commonType;
                    this._commonType = value;
                    RaisePropertyChanged("CommonType", oldValue, value, null);
                }
            }
        }

        [DisplayName("Short Common Type")]
        [SearchableProperty(true, true)]
        public override string ShortCommonType
        {
            get
            {
                return this._shortCommonType;
            }
            set
            {
                if (this._shortCommonType != value)
                {
                    string oldValue = this._shortCommonType;
                    this._shortCommonType = value;
                    RaisePropertyChanged("ShortCommonType", oldValue, value, null);
                }
            }
        }

        /// <summary>
        /// Goes through the copy constructor, so the clone has only what copyFrom copies.
        /// </summary>
        public override Bolt clone() { return new UserDefinedBolt(this); }

        /// <summary>
        /// units is not used and base.restoreDefaults is not called. The orientation resets to
        /// BISECTOR and the three strings to empty.
        /// </summary>
        public override void restoreDefaults(Units units)
        {
            this.UserDefSupportID = string.Empty;
            this.ForceOrientation = GeotextileForceOrientation.BISECTOR;
            this.CommonType = string.Empty;
            this.ShortCommonType = string.Empty;
        }

        public override XObjectElement toXML(XObjectElement xBoltType, XDocumentWithMetadata xDoc)
        {
            // BoltTypeName is written first, as the file label of USER_DEFINED.
            xBoltType.Item("BoltTypeName", EnumViewConverter.GetEnumFileLabel(BoltType.USER_DEFINED));

            xBoltType.Item("UserDefSupportID", this._userDefSupportID);
            // The enum is written as its file label rather than its number; base.toXML is not
            // called.
            xBoltType.Item("ForceOrientation", EnumViewConverter.GetEnumFileLabel(_forceOrientation));

            return xBoltType;
        }

        public override void fromXML(XObjectElement xBoltType, XDocumentWithMetadata xDoc)
        {
            this.UserDefSupportID = xBoltType.Item("UserDefSupportID", this._userDefSupportID);
            // The current orientation's label is the fallback, so a missing key keeps the present
            // orientation. The string is then mapped back to the enum and cast.
            string strDirectorType = xBoltType.Item("ForceOrientation", EnumViewConverter.GetEnumFileLabel(_forceOrientation));
            this.ForceOrientation = (GeotextileForceOrientation)EnumViewConverter.GetEnumValueFromFileLabel(typeof(GeotextileForceOrientation), strDirectorType);
        }

        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            // Only the base conversion runs; neither field in this class has units.
            base.ConvertToUnit(oldUnit, newUnit);
        }

        /// <summary>
        /// Left empty, so a change of bolt type does nothing in this class.
        /// </summary>
        protected override void OnBoltTypeChange()
        {
        }

        public override RFCPropertyTree buildTree(IStagedProject proj)
        {
            RFCPropertyTree props = base.buildTree(proj);
            // The "Properties" node and its "ForceOrientation" child match the DisplayName group
            // and the property name on ForceOrientation.
            var n = props.AddNodeToRoot("Properties");
            props.AddNodeAsChild(n, "ForceOrientation");

            return props;
        }

    }
}
