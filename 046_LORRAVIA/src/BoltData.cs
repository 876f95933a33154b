using System;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Windows.Media;
using System.ComponentModel;
using System.IO;
using devDept.Geometry;

using LORRAVIA.Unit;
using LORRAVIA.IO.CSV;

namespace LORRAVIA
{
    /// <summary>Fall of Ground Base Anchor Data</summary>
    public class BoltData : PropertyData, IImportableProperty, ICanRestoreDefaults
    {
        //--------------------------------------------------------------------------------------------------------------
        // Attributes
        //--------------------------------------------------------------------------------------------------------------
        public static int MAX_LENGTH = 50;

        // maps the BoltType to its corresbpnding Type for searching
        private static Dictionary<BoltType, Type> BoltTypeToType = new Dictionary<BoltType, Type>();

        /// <summary>Default colours which are defined for an app</summary>
        static Color[] _DEFAULT_COLOURS = 
        {
            Color.FromArgb(255, 155, 106,  10),
            Color.FromArgb(255, 150, 150,  60),
            Color.FromArgb(255, 112, 108,  12),
            Color.FromArgb(255, 255, 204,   0)
        };

        // is the property asigned to a staged project
        protected bool _isStaged;

        // type of bolt that will be applied
        BoltType _boltType;

        // list of bolt types that can possibly be applied
        protected Bolt[] _boltTypeList;

        //--------------------------------------------------------------------------------------------------------------
        // Constructors
        //--------------------------------------------------------------------------------------------------------------
        /// <summary>Constructor</summary>
        /// <param name="project">project this bolt data is for</param>
        /// <param name="name">name of the data</param>
        /// <param name="colour">colour in which its to be viewed</param>
        public BoltData(IStagedProject project, string name, Color colour)
            : base(name, colour, "Bolt", project)
        {
            // Event handlers are attached only when a project is given; a data object built with a
            // null project never reacts to stage changes.
            if (project != null)
            {
                // The preview handler is hooked before the Stages handler so subclasses can see a
                // stage change before and after it happens; both handlers are empty here and meant
                // for overrides.
                project.PreviewStageCollectionChange += new NotifyCollectionChangedEventHandler(OnPreviewStagesChange);
                project.Stages.CollectionChanged += new NotifyCollectionChangedEventHandler(OnStagesChanged);
            }

            // initializeLists is virtual, so a subclass override runs from here before the
            // subclass constructor body, and it must not rely on fields that body sets.
            initializeLists();
        }

        /// <summary>Copy constructor</summary>
        /// <param name="other">data to copy</param>
        /// <param name="project">staged project</param>
        public BoltData(BoltData other, IStagedProject project)
            : base(other.Name, other.Colour, other.PropertyType, project)
        {
            // The lists must exist before copyFrom, because copyProperties indexes _boltTypeList
            // by position.
            initializeLists();
            // The copy constructor does not subscribe to stage events itself; copyProperties does
            // it when StagedProject is not null.
            copyFrom(other);
        }

        /// <summary>Constructor</summary>
        /// <param name="project">project this bolt data is for</param>
        public BoltData(IStagedProject project)
            : base("Bolt", project)
        {
            if (project != null)
            {
                project.PreviewStageCollectionChange += new NotifyCollectionChangedEventHandler(OnPreviewStagesChange);
                project.Stages.CollectionChanged += new NotifyCollectionChangedEventHandler(OnStagesChanged);
            }
            // Without this call _boltTypeList stays null for a plain BoltData, and restoreDefaults
            // and ConvertToUnit would then throw.
            initializeLists();
        }

        /// <summary>Icon Path</summary>
        /// <returns>path of the bolt icon</returns>
        public override string GetContextIndependentIconPath()
        {
            return "/ScientificComputing;component/Icons/Entities/bolt.ico";
        }

        //--------------------------------------------------------------------------------------------------------------
        // Properties
        //--------------------------------------------------------------------------------------------------------------
        #region Properties
        
        #region IImportableProperty Members

        /// <summary>Get the Name to display Material</summary>
        public string DisplayNameOfType
        {
            get
            {
                return "Support";
            }
        }

        /// <summary>Is the material data staged</summary>
        public bool IsStaged
        {
            get 
            { 
                return _isStaged;
            }
            set 
            { 
                _isStaged = value; 
            }
        }

        #endregion

        /// <summary>Type of bolt that will be applied</summary>
        [DisplayName("Type")]
        [DisplayProperty("Support Type", "BoltType")]
        [ComboProperty(typeof(BoltType))]
        [LORRAVIA.SearchableSelectorProperty("GetBoltIfMatchingBoltType", "GetTypeFromBoltType")]
        public BoltType BoltType
        {
            get
            {
                return _boltType;
            }
            set
            {
                // Setting the same type raises nothing, so BoltTypeProps watchers are notified
                // only on a real change.
                if (_boltType != value)
                {
                    BoltType temp = _boltType;
                    _boltType = value;
                    RaisePropertyChanged("BoltType", temp, value);
                    // BoltTypeProps is computed from _boltType, so its change has to be raised by
                    // hand here.
                    RaisePropertyChanged("BoltTypeProps");
                }
            }
        }

        /// <summary>Bolt Type Property for the selected bolt type</summary>
        public virtual Bolt BoltTypeProps
        {
            get
            {
                // Returns null when no bolt in the list has the current type, or when the list has
                // not been built.
                return GetBoltByType(_boltType);
            }
        }

        /// <summary>Gets the bolt with the corresponding bolt type if it matches</summary>
        /// <param name="boltType">bolt type to get the bolt for</param>
        /// <returns>the bolt if the bolt is that type or null</returns>
        public Bolt GetBoltIfMatchingBoltType(BoltType boltType)
        {
            // Lets a searchable selector ask for the bolt only when the requested type is the
            // active one; it returns null for any inactive type.
            if (boltType == BoltType)
            {
                return BoltTypeProps;
            }
            return null;
        }

        /// <summary>gets the bolt type type</summary>
        /// <param name="boltType">bolt type</param>
        /// <returns>bolt type type</returns>
        public static Type GetTypeFromBoltType(BoltType boltType)
        {
            // Returns null for types never added to BoltTypeToType; nothing in this class adds
            // entries to it.
            if (!BoltTypeToType.ContainsKey(boltType))
            {
                return null;
            }
            return BoltTypeToType[boltType];
        }

        /// <summary>Get's the Bolt by the BoltType</summary>
        /// <param name="input">Bolt Type</param>
        /// <returns>The corresponding bolt</returns>
        public Bolt GetBoltByType(BoltType input)
        {
            Bolt retVal = null;
            if (_boltTypeList != null)
            {
                // This is a linear scan that returns the first match, so if a type appears twice
                // in the list the later entry is never reached.
                foreach (Bolt bolt in _boltTypeList)
                {
                    if (bolt.BoltType == input)
                    {
                        retVal = bolt;
                        break;
                    }
                }
            }
            return retVal;
        }

        /// <summary>List of bolts to pick from</summary>
        public Bolt[] BoltTypeList
        {
            get { return _boltTypeList; }
        }

        /// <summary>Default colours in which the data will come in</summary>
        public static IReadOnlyList<Color> DEFAULT_COLOURS { get { return _DEFAULT_COLOURS; } }

        /// <summary>Maximum factor of variation from the DEFAULT_COLOURS</summary>
        public static double BLEND_MAX_FACTOR { get { return 0.7; } }

        /// <summary>The default colour ratio by which its divided for blending colours</summary>
        public static double BLEND_STEP_SIZE { get { return 0.2; } }
        #endregion

        //--------------------------------------------------------------------------------------------------------------
        // Methods
        //--------------------------------------------------------------------------------------------------------------
        #region Methods

        /// <summary>Restores the Bolt Defaults</summary>
        public void restore_defaults()
        {
            // This depends on StagedProject being set and throws when the data was built without a
            // project.
            restoreDefaults(StagedProject.GetUnits());
        }

        /// <summary>Restores the Bolt Defaults</summary>
        public virtual void restoreDefaults(Units units)
        {
            _isStaged = false;
            // The property setter is used rather than the field so the BoltType and BoltTypeProps
            // change events fire.
            BoltType = BoltType.END_ANCHORED;
            // Each bolt restores its own values in the given units; for example, an end anchored
            // bolt resets its capacity through units.convert_force.
            foreach (Bolt bolt in _boltTypeList)
            {
                bolt.restoreDefaults(units);
            }
        }

        /// <summary>copy particular properites</summary>
        /// <param name="other">object to copy</param>
        public override void copyProperties(PropertyData other)
        {
            
            // This assumes other is a BoltData; any other PropertyData gives null, and the loop
            // below then throws.
            BoltData other_data = other as BoltData;
            if(StagedProject != null)
            {
                // Called from the copy constructor, this is where the copy subscribes to stage
                // events. If the method is called again on a live object, the same handlers are
                // attached a second time.
                StagedProject.PreviewStageCollectionChange += new NotifyCollectionChangedEventHandler(OnPreviewStagesChange);
                StagedProject.Stages.CollectionChanged += new NotifyCollectionChangedEventHandler(OnStagesChanged);
            }
            BoltType = other_data.BoltType;

            // The copy is made by position, so both lists must have the same bolt types in the
            // same order and other's list must be at least as long.
            for (int i = 0; _boltTypeList != null && i < _boltTypeList.Length; ++i)
            {
                // Each bolt is cloned so that editing the copy leaves the source bolts unchanged.
                _boltTypeList[i] = other_data._boltTypeList[i].clone();
            }

            _isStaged = other_data._isStaged;
            
            // This raises "BoltProps", a name no property in this class has.
            RaisePropertyChanged("BoltProps");
        }

        /// <summary>Previre Stage Collection Change</summary>
        /// <param name="sender">object sending the event</param>
        /// <param name="args">event args</param>
        public virtual void OnPreviewStagesChange(object sender, NotifyCollectionChangedEventArgs args)
        {}

        /// <summary>Default colour for the given index, cycling through the default colours</summary>
        /// <param name="mod">index of the colour</param>
        /// <returns>the default colour</returns>
        public override Color DefaultColour(int mod)
        {
            // Wraps the index around the four colours; for example, mod 5 gives index 1. A
            // negative mod gives a negative index and throws.
            int idx = mod % _DEFAULT_COLOURS.Length;
            return _DEFAULT_COLOURS[idx];
        }

        /// <summary>Stages List changed</summary>
        /// <param name="sender">object sending the event</param>
        /// <param name="args">event args</param>
        public virtual void OnStagesChanged(object sender, NotifyCollectionChangedEventArgs args)
        {}

        /// <summary>Loads xml into the boltdata objecdt</summary>
        /// <param name="xBoltData">the xml element to read</param>
        public override void fromXML(XObjectElement xBoltData, XDocumentWithMetadata xDoc)
        {
            // Bolt fields are read by subclasses such as BoltDataLE; this level only loads the
            // base PropertyData data.
            base.fromXML(xBoltData, xDoc);

        }

        /// <summary>Adds the data to the xml element</summary>
        /// <param name="xBoltData">xml element to store data</param>
        /// <returns>xml element with added data</returns>
        public override XObjectElement toXML(XObjectElement xBoltData, XDocumentWithMetadata xDoc)
        {
            base.toXML(xBoltData, xDoc);

            return xBoltData;
        }

        /// <summary>Converts to a new unit for the inputted variables</summary>
        /// <param name="oldUnit">Current Unit for stored values</param>
        /// <param name="newUnit">Unit to be converted to</param>
        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            // Stored values are converted in every bolt, not just the active one, so switching
            // type later still shows consistent units.
            foreach(Bolt bolt in _boltTypeList)
            {
                bolt.ConvertToUnit(oldUnit, newUnit);
            }
        }

        /// <summary>Gets the list of bolts to pick from</summary>
        protected virtual void initializeLists()
        {
            // The base class builds no bolt list; subclasses fill _boltTypeList before calling
            // this.
            FileLabel = "Bolt Property";
        }

        public override object Clone()
        {
            // Clone goes through the copy constructor, so the clone is tied to this same project
            // and subscribes to its events.
            return new BoltData(this, StagedProject);
        }
        #endregion Methods
        //--------------------------------------------------------------------------------------------------------------
    }

}
