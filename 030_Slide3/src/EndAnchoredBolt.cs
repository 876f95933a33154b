/*
 * Describes an end-anchored bolt type whose own state is an anchor capacity and three common-type
 * strings, on top of what the Bolt base holds. Every setter raises a change notification with old
 * and new values only when the value actually changes. copyFrom drives both the copy constructor
 * and clone, and restoreDefaults seeds values in the supplied units. toXML and fromXML round-trip
 * the fields, writing a fixed NULL_ marker string in place of a null CommonType. ConvertToUnit
 * rescales the force value after the base conversion, and buildTree lists which properties appear
 * under which categories.
 */
using System;
using LORRAVIA;
using System.ComponentModel;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace Slide3
{
    public class EndAnchoredBolt : Bolt
    {
        #region Properties

        /// <summary>
        /// Backing fields are only written through the matching properties, so every change raises
        /// RaisePropertyChanged; toXML and ConvertToUnit read the fields directly.
        /// </summary>
        private double _anchorCapacity;
        private string _commonType;
        private string _shortCommonType;
        private string _commonTypeTooltip;

        public override BoltType BoltType => BoltType.END_ANCHORED;

        #region Display Properties
        /// <summary>
        /// Declared as a force with a range of [0,inf), which is why ConvertToUnit rescales it with
        /// the FORCE unit type.
        /// </summary>
        [DisplayName("Anchor Capacity")]
        [DisplayProperty("Anchor Capacity", "[0,inf)", Unit.UnitType.FORCE, "AnchorCapacity")]
        [SearchableProperty(true, true)]
        public double AnchorCapacity
        {
            get { return _anchorCapacity; }
            set { if (_anchorCapacity != value) { var t = _anchorCapacity; _anchorCapacity = value; RaisePropertyChanged("AnchorCapacity", t, value); } }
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
        #endregion Display Properties
        #endregion Properties

        #region Construction

        public EndAnchoredBolt() : base()
        {
        }

        /// <summary>
        /// Copying from a bolt that is not an EndAnchoredBolt leaves the fields at their defaults,
        /// because copyFrom ignores it.
        /// </summary>
        public EndAnchoredBolt(Bolt other)
        {
            this.copyFrom(other);
        }

        public override void copyFrom(Bolt temp)
        {
            // Null or any other bolt type is ignored without error; only the four fields declared
            // in this class are copied, each through its setter.
            if (temp != null && temp is EndAnchoredBolt)
            {
                var concreteBolt = temp as EndAnchoredBolt;

                this.AnchorCapacity = concreteBolt.AnchorCapacity;
                this.CommonType = concreteBolt.CommonType;
                this.ShortCommonType = concreteBolt.ShortCommonType;
                this.CommonTypeTooltip = concreteBolt.CommonTypeTooltip;
            }
        }

        protected override void OnBoltTypeChange()
        {

        }

        #endregion Construction

        #region Abstract members implementation
        /// <summary>
        /// Builds a new instance through the copy constructor, so it carries whatever copyFrom
        /// copies.
        /// </summary>
        public override Bolt clone()
        {
            return new EndAnchoredBolt(this);
        }

        public override void restoreDefaults(Units units)
        {
            // The default capacity is produced by the units object so it is expressed in the
            // supplied units; the common-type strings start empty, not null.
            this.AnchorCapacity = units.convert_force(.1, 4);

            this.CommonType = string.Empty;
            this.ShortCommonType = string.Empty;
            this.CommonTypeTooltip = string.Empty;
        }

        public override XObjectElement toXML(XObjectElement xBoltType, XDocumentWithMetadata xDoc)
        {
            // Bolt type name
            xBoltType.Item("BoltTypeName", EnumViewConverter.GetEnumFileLabel(BoltType.END_ANCHORED));

            xBoltType.Item("AnchorCapacity", this._anchorCapacity);

            //Common type info
            if (CommonType == null)
            {
                xBoltType.Item("CommonType", "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}");
                xBoltType.Item("ShortCommonType", "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}");
                xBoltType.Item("CommonTypeTooltip", "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}");
            }
            else
            {
                xBoltType.Item("CommonType", this._commonType);
                xBoltType.Item("ShortCommonType", this._shortCommonType);
                xBoltType.Item("CommonTypeTooltip", this._commonTypeTooltip);
            }

            return xBoltType;
        }

        public override void fromXML(XObjectElement xBoltType, XDocumentWithMetadata xDoc)
        {
            // Item is called with the current field as its second argument, and its result is
            // assigned through the property setter.
            this.AnchorCapacity = xBoltType.Item("AnchorCapacity", this._anchorCapacity);

            // Only the CommonType key is tested for the marker; when it matches, all three strings
            // are reset to null together, mirroring toXML.
            if (xBoltType.Item("CommonType", this._commonType) == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}")
            {
                CommonType     = null;
                ShortCommonType = null;
                CommonTypeTooltip = null;
            }
            else
            {
                CommonType = xBoltType.Item("CommonType", this._commonType);
                ShortCommonType = xBoltType.Item("ShortCommonType", this._shortCommonType);
                CommonTypeTooltip = xBoltType.Item("CommonTypeTooltip", this._commonTypeTooltip);
            }
        }

        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            // Base conversion runs first; AnchorCapacity is the only field declared here that has
            // a unit, the strings are unit-free.
            base.ConvertToUnit(oldUnit, newUnit);

            this.AnchorCapacity = Units.SpecialConversions(this._anchorCapacity, oldUnit, newUnit, Unit.UnitType.FORCE);
        }

        public override RFCPropertyTree buildTree(IStagedProject proj)
        {
            RFCPropertyTree returns;
            returns = base.buildTree(proj);

            // The Selected Common Type category is added only when the short name has visible
            // text; null, empty or whitespace skips it.
            if (!String.IsNullOrWhiteSpace(ShortCommonType))
            {
                // Update category name if value is available
                int selected = returns.AddNodeToRoot("Selected Common Type");
                returns.AddNodeAsChild(selected, "ShortCommonType");
            }
        
            // The Capacity category is always added, and its child is named by the property name
            // AnchorCapacity.
            int capacity = returns.AddNodeToRoot("Capacity");
            returns.AddNodeAsChild(capacity, "AnchorCapacity");

            return returns;
        }
        #endregion Abstract members implementation
    }
}
