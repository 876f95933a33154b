/*
 * Models the end-anchored kind of bolt, which adds a force orientation and an anchor capacity to
 * the common-type fields inherited from Bolt. BoltDataLE keeps one instance in its list of bolt
 * kinds and returns it when its BoltType is END_ANCHORED. It then asks that instance to build
 * property trees, convert units, restore defaults and read or write its XML. Each setter raises a
 * change event carrying the old and new value only when the value differs. Copying, cloning and
 * XML round-tripping all move the same fields, including the statistics map held in the base
 * class.
 */
using System.ComponentModel;
using System.Windows;
using devDept.Geometry;

using LORRAVIA.Unit;

namespace LORRAVIA
{
    /// <summary>
    ///  End Anchored Bolt Type
    /// </summary>
    /// <remarks>
    ///  Allows for the creation of the End Anchored Bolt type
    /// </remarks>
    public class EndAnchoredBolt : Bolt, IDesignFactors
    {
        private BoltForceOrientation _forceOrientation;
        /// <summary>
        /// Held as a force value: ConvertToUnit rescales it when the unit system changes, and
        /// restoreDefaults sets it through the units' force conversion.
        /// </summary>
        private double _anchorCapacity;

        //--------------------------------------------------------------------------------------------------------------
        // Constructors
        //--------------------------------------------------------------------------------------------------------------
        #region Constructors

        /// <summary>
        ///  Constructor
        /// </summary>
        public EndAnchoredBolt() { }

        /// <summary>
        ///  Copy Constructor
        /// </summary>
        /// <param name="other">bolt to copy</param>
        public EndAnchoredBolt(Bolt other)
        {
            // Delegates to copyFrom, so passing a bolt that is not an EndAnchoredBolt leaves every
            // field at its initial value.
            copyFrom(other);
        }
        #endregion Constructors

        //--------------------------------------------------------------------------------------------------------------
        // Properties
        //--------------------------------------------------------------------------------------------------------------
        #region Properties

        /// <summary>
        ///  Bolt Type
        /// </summary>
        public override BoltType BoltType { get { return BoltType.END_ANCHORED; } }

        /// <summary>
        ///  Force Orientation
        /// </summary>
        [DisplayName("Force Orientation")]
        [ComboProperty(typeof(BoltForceOrientation))]
        [SearchableProperty(true, true)]
        [ResettingProperty]
        [DisplayProperty("Force Orientation", "ForceOrientation")]
        public BoltForceOrientation ForceOrientation
        {
            get { return _forceOrientation; }
            set
            {
                // The equality check keeps repeated assignments, such as those made by copyFrom or
                // fromXML, from raising change events.
                if (_forceOrientation != value)
                {
                    BoltForceOrientation temp = _forceOrientation;
                    _forceOrientation = value;
                    RaisePropertyChanged("ForceOrientation", temp, value);
                }
            }
        }

        /// <summary>
        ///  Anchor Capacity
        /// </summary>
        [DisplayName("Anchor Capacity")]
        [StatisticalProperty]
        [DisplayProperty("Anchor Capacity", "[0,inf)", Unit.UnitType.FORCE, "AnchorCapacity")]
        [SearchableProperty(true, true)]
        public double AnchorCapacity
        {
            get { return _anchorCapacity; }
            set
            {
                if (_anchorCapacity != value)
                {
                    double temp = _anchorCapacity;
                    _anchorCapacity = value;
                    RaisePropertyChanged("AnchorCapacity", temp, value);
                }
            }
        }
        #endregion Properties

        //--------------------------------------------------------------------------------------------------------------
        // Methods
        //--------------------------------------------------------------------------------------------------------------
        #region Methods

        /// <summary>
        /// Copies particular properties
        /// </summary>
        public override void copyFrom(Bolt temp)
        {
            // A null bolt or a bolt of another kind is ignored without error, leaving this bolt
            // unchanged.
            if (temp != null && temp is EndAnchoredBolt)
            {
                EndAnchoredBolt other = temp as EndAnchoredBolt;
                ForceOrientation = other.ForceOrientation;
                AnchorCapacity = other.AnchorCapacity;
                CommonType = other.CommonType;
                // Goes through the base setter, which stores EMPTY_COMMON_TYPE in place of a null
                // or whitespace value whenever that value differs from the current one.
                ShortCommonType = other.ShortCommonType;
                CommonTypeTooltip = other.CommonTypeTooltip;
                // Builds a new StatsDictionary from the other bolt's map, so the two bolts do not
                // hold the same dictionary object.
                propStatsMap = new StatsDictionary(other.propStatsMap);
            }
        }

        /// <summary>Clones the bolt</summary>
        public override Bolt clone()
        {
            // Goes through the copy constructor, so the clone receives exactly the fields that
            // copyFrom moves.
            return new EndAnchoredBolt(this);
        }

        /// <summary>
        ///  Restores defaults
        /// </summary>
        public override void restoreDefaults(Units units)
        {
            // The stored default depends on the Units passed in, because the value comes from the
            // units' force conversion rather than a fixed number.
            AnchorCapacity = units.convert_force(0.1, 4);
            CommonType = string.Empty;
            // The empty string is not kept. The base setter turns it into EMPTY_COMMON_TYPE
            // ("None"), which both tree builders treat as no manufacturer selected.
            ShortCommonType = string.Empty;
            CommonTypeTooltip = string.Empty;
            ForceOrientation = BoltForceOrientation.PARALLEL;
        }

        /// <summary>
        /// XML output function
        /// </summary>
        /// <param name="xBoltType">the xml element to write too</param>
        /// <returns>the xml element with the added data</returns>
        public override XObjectElement toXML(XObjectElement xBoltType, XDocumentWithMetadata xDoc)
        {
            // Enums are written by file label rather than numeric value, and fromXML reads them
            // back through the same converter.
            xBoltType.Item("ForceOrientation", EnumViewConverter.GetEnumFileLabel(_forceOrientation));
            xBoltType.Item("BoltTypeName", EnumViewConverter.GetEnumFileLabel(LORRAVIA.BoltType.END_ANCHORED));
            xBoltType.Item("AnchorCapacity", _anchorCapacity);

            // When CommonType is null, a fixed marker string is written for all three common-type
            // fields instead of their values. fromXML compares CommonType against that same marker
            // to restore the nulls, so the two strings must stay identical.
            if (CommonType == null)
            {
                xBoltType.Item("CommonType", "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}");
                xBoltType.Item("ShortCommonType", "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}");
                xBoltType.Item("CommonTypeTooltip", "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}");
            }
            else
            {
                xBoltType.Item("CommonType", _commonType);
                xBoltType.Item("ShortCommonType", _shortCommonType);
                xBoltType.Item("CommonTypeTooltip", _commonTypeTooltip);
            }

            // The stats map is nested under its own element with the "boltTypeData" key, and
            // fromXML must pass the same key to read it back.
            xBoltType.Add(propStatsMap.toXML(new XObjectElement("boltTypeStatsMap", propStatsMap.GetType()), xDoc, "boltTypeData"));

            return xBoltType;
        }

        /// <summary>
        /// XML input function
        /// </summary>
        /// <param name="xBoltType">the xml element to read from</param>
        public override void fromXML(XObjectElement xBoltType, XDocumentWithMetadata xDoc)
        {
            BoltForceOrientation forceOrientation_default = BoltForceOrientation.PARALLEL;
            // A missing ForceOrientation entry falls back to PARALLEL, and a missing
            // AnchorCapacity keeps the current value. Loading a file without these entries over
            // defaulted data therefore leaves those defaults in place.
            string eForceOrientationType = xBoltType.Item("ForceOrientation", EnumViewConverter.GetEnumFileLabel(forceOrientation_default));
            ForceOrientation = (BoltForceOrientation)EnumViewConverter.GetEnumValueFromFileLabel(typeof(BoltForceOrientation), eForceOrientationType);
            AnchorCapacity = (xBoltType.Item("AnchorCapacity", _anchorCapacity));

            // Only CommonType is checked for the marker; on a match all three fields are reset. A
            // change of ShortCommonType to null is stored as EMPTY_COMMON_TYPE by the base setter.
            if (xBoltType.Item("CommonType", _commonType) == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}")
            {
                CommonType = null;
                ShortCommonType = null;
                CommonTypeTooltip = null;
            }
            else
            {
                CommonType = xBoltType.Item("CommonType", _commonType);
                ShortCommonType = xBoltType.Item("ShortCommonType", _shortCommonType);
                CommonTypeTooltip = xBoltType.Item("CommonTypeTooltip", _commonTypeTooltip);
            }

            // The stats element is optional, and when it is absent the existing map is kept as it
            // is.
            XObjectElement xBoltTypeStatsMap = xBoltType.ObjectElement("boltTypeStatsMap");
            if (xBoltTypeStatsMap != null)
            {
                propStatsMap.fromXML(xBoltTypeStatsMap, xDoc, "boltTypeData");
            }
        }

        /// <summary>Converting to a new unit</summary>
        /// <param name="oldUnit">current unit used</param>
        /// <param name="newUnit">new unit to use</param>
        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        { 
            // The base conversion runs first, and then the capacity is rescaled as a force between
            // the old and new unit systems.
            base.ConvertToUnit(oldUnit, newUnit);
            AnchorCapacity = Units.SpecialConversions(_anchorCapacity, oldUnit, newUnit, Unit.UnitType.FORCE, 3);
        }

        /// <summary>Gets a Bolt Property Tree for the bolt</summary>
        /// <param name="proj">Staged Project the Bolt is for</param>
        /// <returns>the bolt property tree</returns>
        public override RFCPropertyTree buildTree(IStagedProject proj)
        {
            RFCPropertyTree toRet = base.buildTree(proj);
            toRet.AddNodeToRoot("ForceOrientation", eRFCPropertyTreeFilters.NONE);
            // The manufacturer summary node is shown only when ShortCommonType holds a real value;
            // null, whitespace and the "None" placeholder all hide it.
            if (!string.IsNullOrWhiteSpace(ShortCommonType) && ShortCommonType != EMPTY_COMMON_TYPE)
            {
                int manufacturer_summary_node = toRet.AddNodeToRoot("Selected Manufacturer", eRFCPropertyTreeFilters.INFOVIEWER);
                toRet.AddNodeAsChild(manufacturer_summary_node, "ShortCommonType", eRFCPropertyTreeFilters.INFOVIEWER);
            }
            int cap_summary_node = toRet.AddNodeToRoot("Capacity", eRFCPropertyTreeFilters.NONE);
            toRet.AddNodeAsChild(cap_summary_node, "AnchorCapacity", eRFCPropertyTreeFilters.NONE);
            return toRet;
        }

        /// <summary>Gets a general property tree for the bolt</summary>
        /// <param name="proj">staged project this bolt is applied to</param>
        /// <param name="active">Is the anchor in active calculation mode</param>
        /// <returns>general bolt data property tree</returns>
        public override RFCPropertyTree buildGeneralTree(IStagedProject proj, bool active)
        {
            // Unlike buildTree, this adds ShortCommonType directly at the root with no summary
            // parent, while capacity still gets its own parent node. The active flag is only
            // forwarded to the base method.
            RFCPropertyTree node = base.buildGeneralTree(proj, active);
            node.AddNodeToRoot("ForceOrientation", eRFCPropertyTreeFilters.NONE);
            if (!string.IsNullOrWhiteSpace(ShortCommonType) && ShortCommonType != EMPTY_COMMON_TYPE)
            {
                node.AddNodeToRoot("ShortCommonType", eRFCPropertyTreeFilters.INFOVIEWER);
            }
            int cap_node = node.AddNodeToRoot("Capacity", eRFCPropertyTreeFilters.NONE);
            node.AddNodeAsChild(cap_node, "AnchorCapacity", eRFCPropertyTreeFilters.NONE);
            return node;
        }

        #endregion


        #region IDesignFactor Tree

        /// <summary>
        /// Returns a tree rooted at this bolt with no nodes added. BoltDataLE.buildTree still
        /// attaches it as a subtree because this class implements IDesignFactors.
        /// </summary>
        public RFCPropertyTree GetDesignFactorTree()
        {
            return new RFCPropertyTree(this);
        }

        #endregion
    }
}
