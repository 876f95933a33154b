using System;
using System.ComponentModel;
using System.Windows;
using devDept.Geometry;

using LORRAVIA.Unit;

namespace LORRAVIA
{
    /// <summary>
    ///  Base Anchor Bolt Abstract Class
    /// </summary>
    /// <remarks>
    ///  Allows for the creation of different bolts with different attributes
    /// </remarks>
    public abstract class Bolt : PropertyChangedRaiser, IXMLConvertible, IRFCProperty, IRFCStatsProperty
    {
        //-------------------------------------------------------------------------------------------------------------- 
        // Attributes
        //--------------------------------------------------------------------------------------------------------------
        public const string EMPTY_COMMON_TYPE = "None";


        // name of the specific bolt type for which the properties are
        protected string _commonType;

        // short form version of the common type for the shotcrete
        protected string _shortCommonType;

        // description of the common type used. Provides an explanation of the common type
        protected string _commonTypeTooltip = "None";

        // stats map
        protected StatsDictionary propStatsMap = new StatsDictionary();

        //--------------------------------------------------------------------------------------------------------------
        // Constructors
        //--------------------------------------------------------------------------------------------------------------
        #region Constructors

        /// <summary>
        ///  Constructor
        /// </summary>
        public Bolt(){}
        #endregion Constructors

        //--------------------------------------------------------------------------------------------------------------
        // Properties
        //--------------------------------------------------------------------------------------------------------------
        #region Properties

        /// <summary>
        ///  Generalised BoltType
        /// </summary>
        public abstract BoltType BoltType { get; }

        /// <summary>
        ///  Common type
        /// </summary>
        [DisplayName("Common Type"), DisplayProperty("Common Type", "CommonType")]
        [SearchableProperty(true, true)]
        public virtual string CommonType
        {
            get
            {
                return _commonType;
            }
            set
            {
                if (_commonType != value)
                {
                    string temp = _commonType;
                    _commonType = value;
                    RaisePropertyChanged("CommonType", temp, value);
                }
            }
        }

        /// <summary>
        ///  Short form common type
        /// </summary>
        [DisplayName("Selected Manufacturer"), DisplayProperty("Selected Manufacturer", "ShortCommonType")]
        [SearchableProperty(true, true)]
        public virtual string ShortCommonType
        {
            get
            {
                return _shortCommonType;
            }
            set
            {
                if (_shortCommonType != value)
                {
                    string temp = _shortCommonType;
                    // Empty or whitespace input is stored as EMPTY_COMMON_TYPE. The change event
                    // still passes the raw value, not the stored one.
                    _shortCommonType = string.IsNullOrWhiteSpace(value) ? EMPTY_COMMON_TYPE : value;
                    // The inequality check compares the raw value, so repeatedly setting "" raises
                    // an event each time once the field holds "None".
                    RaisePropertyChanged("ShortCommonType", temp, value);
                }
            }
        }

        /// <summary>
        ///  Common Type Tooltip
        /// </summary>
        public virtual string CommonTypeTooltip
        {
            // The default value is "None", while EndAnchoredBolt.restoreDefaults sets this to an
            // empty string.
            get { return _commonTypeTooltip; }
            set
            {
                // There is no equality check here, so this raises a change event on every set,
                // even when the value is the same.
                _commonTypeTooltip = value;
                RaisePropertyChanged("CommonTypeTooltip");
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
        public abstract void copyFrom(Bolt temp);

        /// <summary>Clones the bolt</summary>
        public abstract Bolt clone();

        /// <summary>
        /// Lets a bolt kind react when its bolt data switches to another bolt type; none does by
        /// default.
        /// </summary>
        protected virtual void OnBoltTypeChange()
        {
        }

        /// <summary>
        ///  Restore defaults
        /// </summary>
        public abstract void restoreDefaults(Units units);

        /// <summary>
        ///  XML Output
        /// </summary>
        public abstract XObjectElement toXML(XObjectElement xBolts, XDocumentWithMetadata xDoc);

        /// <summary>
        ///  XML Input
        /// </summary>
        public abstract void fromXML(XObjectElement xBolts, XDocumentWithMetadata xDoc);

        /// <summary>Converting to a new unit</summary>
        /// <param name="oldUnit">current unit used</param>
        /// <param name="newUnit">new unit to use</param>
        public virtual void ConvertToUnit(Units oldUnit, Units newUnit)
        {}
        #endregion Methods

        #region PropertyTrees

        /// <summary>Builds the Bolt Property Tree</summary>
        /// <param name="proj">STaged Project the Bolt is for</param>
        /// <returns>bolt property tree</returns>
        public virtual RFCPropertyTree buildTree(IStagedProject proj)
        {
            // The base tree holds only the bolt itself; subclasses add their own nodes.
            return new RFCPropertyTree(this);
        }

        /// <summary>Builds the General Property Tree</summary>
        /// <param name="proj">STaged Project the Bolt is for</param>
        /// <param name="active">Is the anchor in active mode</param>
        /// <returns>bolt general property tree</returns>
        public virtual RFCPropertyTree buildGeneralTree(IStagedProject proj, bool active)
        {
            // The active flag is passed down so subclasses can change which nodes they show; the
            // base class ignores it.
            return new RFCPropertyTree(this);
        }

        #endregion

        #region IRFCStatsProperty Members

        /// <summary>gets the stats for the bolt</summary>
        /// <returns>The Anchor Stats Dictionary</returns>
        public StatsDictionary GetStatsMap()
        {
            // This returns the live dictionary, not a copy, so callers' edits change the bolt's
            // stats.
            return propStatsMap;
        }

        #endregion

    }
}
