/*
 * Holds the joint interface properties of one property set. One slip-criterion object per
 * InterfaceType is kept in an array so each type keeps its settings while the user switches, and
 * InterfaceTypeIndex picks the active one. A StageDictionary of InterfaceStageFactors scales
 * additional pressure and permeability per stage when staging is on. init wires project stage
 * events and builds the type objects and factor dictionary, which copyProperties, restoreDefaults
 * and fromXML later replace or refill. ApplySSR is mirrored between this object and the
 * SSR-capable type objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.ComponentModel;
using LORRAVIA.Unit;
using LORRAVIA.StageFactors;
using RFC_Scripting.StageFactors;

namespace LORRAVIA
{
    /// <summary>
    /// Class that stores interface properties for rock joints
    /// </summary>
    public class InterfaceData : PropertyData, IStageFactorContainer<InterfaceStageFactors>, IRFCProperty
    {

        /// <summary>
        /// Off by default; copied and serialized alongside the other pressure settings.
        /// </summary>
        private bool _apply_pressure_using_piezo_surface = false;
        /// <summary>
        /// Starts null; toXML writes a null id as an empty string, so after a save and load it
        /// comes back as "" rather than null.
        /// </summary>
        private string _piezo_surface_node_id = null;

        /// <summary>
        /// Default property type for the constructors, also returned by DisplayNameOfType.
        /// </summary>
        public const string JOINT_PROP_TYPE = "Joint";

        /// <summary>
        /// Constructor for deep copying joints for drag and drop
        /// </summary>
        public InterfaceData(InterfaceData other, IStagedProject project)
            : base(other.Name, other.Colour, other.PropertyType, project)
        {
            // init subscribes to the project's stage events and builds fresh type objects and
            // stage factors; copyFrom then copies the values of other over that fresh state.
            init();
            copyFrom(other);
        }

        /// <summary>
        /// Builds a joint with only a property type; name and colour are left to the base class.
        /// </summary>
        public InterfaceData(IStagedProject project, string propType = JOINT_PROP_TYPE)
            : base(propType, project)
        {
            init();
        }

        public InterfaceData(IStagedProject project, string name, Color colour, string propType=JOINT_PROP_TYPE)
            : base(name, colour, propType, project)
        {
            init();
        }

        /// <summary>
        /// Shared by all three constructors, so every instance is attached to its project's stage
        /// events from the start.
        /// </summary>
        private void init()
        {
            // The preview and change handlers do nothing here but are virtual, so a subclass can
            // react to stage edits.
            this.StagedProject.PreviewStageCollectionChange += OnPreviewStagesChange;
            this.StagedProject.Stages.CollectionChanged += OnStagesChanged;
            // The generator yields an undoable action that brings the stage factors in line with a
            // change to the stage collection.
            this.StagedProject.PreviewStageCollectionChangeActionGenerator += GeneratePreActionForStageCollectionChange;
            initializeLists();
            // Set independently of InterfaceTypeIndex; nothing in this class keeps the two values
            // in step.
            _currentInterfaceType = InterfaceType.NONE;

        }


        /// <summary>
        /// Indexed by casting an InterfaceType to int, one slot per enum value below
        /// InterfaceTypeSize.
        /// </summary>
        Interface[] _interfaceTypeList = new Interface[(int)InterfaceType.InterfaceTypeSize];

        InterfaceType _currentInterfaceType;

        /// <summary>
        /// Exposed through DEFAULT_COLOURS as a read-only list so callers see the colour without an
        /// assignable array.
        /// </summary>
        static Color[] _DEFAULT_COLOURS = new Color[]
        {
            Color.FromArgb(255, 255, 222, 0)
        };
        public static IReadOnlyList<Color> DEFAULT_COLOURS => _DEFAULT_COLOURS;

        public static double BLEND_MAX_FACTOR => 0.7;
        public static double BLEND_STEP_SIZE => 0.2;

        /// <summary>
        /// Each enum slot receives its own fresh slip-criterion object, and the stage-factor
        /// dictionary starts from a new InterfaceStageFactors.
        /// </summary>
        private void initializeLists()
        {
            _interfaceTypeList[(int)InterfaceType.NONE] = new NoneInterface();
            _interfaceTypeList[(int)InterfaceType.MOHR_COULOMB] = new MohrCoulombInterface();
            _interfaceTypeList[(int)InterfaceType.BARTON_BANDIS] = new BartonBandisInterface();
            _interfaceTypeList[(int)InterfaceType.GEOSYNTHETIC_HYPERBOLIC] = new GeosyntheticHyperbolicInterface();
            _interfaceTypeList[(int)InterfaceType.MATERIAL_DEPENDENT] = new MaterialDependentInterface();

            allowedStageFactorEntries = new List<string>();

            this.StageFactors = new StageDictionary<InterfaceStageFactors>(this.StagedProject, new InterfaceStageFactors());

            FileLabel = "Interface Property";
        }
        public void restore_defaults()
        {
            // Convenience entry point that resets using the project's own unit system.
            restoreDefaults(this.StagedProject.GetUnits());
        }
        public virtual void restoreDefaults(LORRAVIA.Units units)
        {

            // Values are reset through the public setters, so each one that actually changes
            // raises a property-change notification.
            HasGroundWaterPorePressure = true;
            HasAdditionalPressure = false;
            AdditionalPressure = units.convert_pressure(0, 0);
            IsStaged = false;
            
            InitialJointDeformation = true;

            IsPermeable = true;
            IsPermeabilityUserDefined = false;
            // The default permeability is passed through the unit object before it is stored.
            InPlanePermeability = units.convert_permeability(1e-5);
            OutPlanePermeabilityRatio = 1.0f;

            // Every type object is reset, not only the active one, so switching type afterwards
            // also shows defaults; each one also gets its slip stage reset to the first project
            // stage.
            foreach (Interface i in _interfaceTypeList)
                i.restoreDefaults(units, this.StagedProject);


            // Replacing the list and the dictionary discards all previously entered stage factors.
            allowedStageFactorEntries = new List<String>(); 
            this.StageFactors = new StageDictionary<InterfaceStageFactors>(this.StagedProject, new InterfaceStageFactors());
            // Going through the setter lets UpdateSSROption push false to the SSR-capable type
            // objects, but only if the active type is itself SSR-capable.
            ApplySSR = false;
        }
        public override object Clone()
        {
            // Deep copy that stays bound to the same project, built through the copy constructor.
            return new InterfaceData(this, this.StagedProject);
        }

        public override void copyProperties(PropertyData other)
        {
            // Precondition: other must be an InterfaceData, otherwise the as-cast yields null and
            // the next line throws.
            InterfaceData jOther = other as InterfaceData;
            // Setting the index through the property raises notifications and reads ApplySSR from
            // the old type objects, which are replaced just below; the _applySSR assignment at the
            // end corrects that.
            InterfaceTypeIndex = jOther.InterfaceTypeIndex;
            for (int i = 0; i < _interfaceTypeList.Length; ++i)
            {
                // Each type object is cloned, so the copy and the source never share
                // slip-criterion state.
                _interfaceTypeList[i] = jOther._interfaceTypeList[i].clone();
            }

            // The dictionary is copied into a new StageDictionary rather than shared by reference.
            this.StageFactors = new StageDictionary<InterfaceStageFactors>(jOther.StageFactors);
        
            // From here on, fields are assigned directly, so no property-change notifications are
            // raised for these values.
            _hasGroundWaterPorePressure = jOther._hasGroundWaterPorePressure;
            _hasAdditionalPressure = jOther._hasAdditionalPressure;
            _additionalPressure = jOther._additionalPressure;

            _apply_pressure_using_piezo_surface = jOther._apply_pressure_using_piezo_surface;
            _piezo_surface_node_id = jOther._piezo_surface_node_id;

            _isStaged = jOther._isStaged;

            _initialJointDeformation = jOther._initialJointDeformation;

            _isPermeable = jOther._isPermeable;
            _isPermeabilityUserDefined = jOther._isPermeabilityUserDefined;
            _inPlanePermeability = jOther._inPlanePermeability;
            _outPlanePermeabilityRatio = jOther._outPlanePermeabilityRatio;

            // Resyncs the SSR flag from the freshly cloned active type object; writing the field
            // skips UpdateSSROption, so the other type objects keep their cloned flags.
            _applySSR = _interfaceTypeList[(int)InterfaceTypeIndex].ApplySSR;
        }

        [DisplayName("Apply Pressure Using Piezo Surface")]
        public bool apply_pressure_using_piezo_surface
        {
            get { return _apply_pressure_using_piezo_surface; }
            set
            {
                // Notifies only on an actual change and passes both the old and new values.
                if (value != _apply_pressure_using_piezo_surface)
                {
                    bool oldValue = _apply_pressure_using_piezo_surface;

                    _apply_pressure_using_piezo_surface = value;
                    RaisePropertyChanged(nameof(apply_pressure_using_piezo_surface), oldValue, _apply_pressure_using_piezo_surface);
                }
            }
        }

        [DisplayName("Piezo Surface Node ID")]
        public string piezo_surface_node_id
        {
            get { return _piezo_surface_node_id; }
            set
            {
                // String != compares by value, so assigning an equal id does not raise a
                // notification.
                if ( value != _piezo_surface_node_id )
                {
                    string oldValue = _piezo_surface_node_id;

                    _piezo_surface_node_id = value;
                    RaisePropertyChanged(nameof(piezo_surface_node_id), oldValue, _piezo_surface_node_id);
                }
            }
        }

        /// <summary>
        /// Plain get and set with no change notification.
        /// </summary>
        public InterfaceType CurrentInterfaceType
        {
            get { return _currentInterfaceType; }
            set { _currentInterfaceType = value; }
        }


        #region IStageFactorContainer

        public virtual void OnPreviewStagesChange(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs args)
        {
            // Intentionally empty virtual hook; subclasses may override it.
            return;
        }
        public virtual void OnStagesChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs args)
        {
            // Intentionally empty virtual hook; subclasses may override it.
            return;
        }
        public UndoableAction GeneratePreActionForStageCollectionChange(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs args)
        {
            // Built from the change args so the stage factors can be updated together with the
            // stage list.
            return new UpdateStageFactorsForStageCollectionChangeAction<InterfaceStageFactors>(this, args);
        }
        #endregion

        #region XMLMethods
        public override XObjectElement toXML(XObjectElement xInterfaces, XDocumentWithMetadata xDoc)
        {

            // Base-class fields go first, then the joint-specific items are appended to the same
            // element.
            base.toXML(xInterfaces, xDoc);

            // the interface type index is saved as an int
            xInterfaces.Item("InterfaceTypeIndex", (int)this.InterfaceTypeIndex);

            xInterfaces.Item("InterfacesTypeCount", this._interfaceTypeList.Length);
            XObjectElement xInterfaceTypeList = new XObjectElement("InterfaceTypeList", typeof(Interface[]));
            // Every slot is written, not only the active type, so switching type after loading
            // restores each type's own values; fromXML depends on this array order.
            foreach (Interface i in this._interfaceTypeList)
                xInterfaceTypeList.Add(i.toXML(new XObjectElement("one_interfacetype", i.GetType()), xDoc));
            xInterfaces.Add(xInterfaceTypeList);

            xInterfaces.Item("InterfacesStageFactorsCount", this.StageFactors.Count);
            XObjectElement xInterfaceStageFactors = new XObjectElement("InterfaceStageFactors", typeof(Dictionary<Stage, InterfaceStageFactors>));
            // Written in stage order, and the stage is recorded only inside each factor object, so
            // fromXML recovers its key from there.
            foreach (var kvp in this.StageFactors.OrderedStageValues())
            {
                XObjectElement xOneInterfaceStageFactor = new XObjectElement("StageFactor", typeof(KeyValuePair<Stage, InterfaceStageFactors>));
                xOneInterfaceStageFactor.Add(kvp.Value.toXML(new XObjectElement("Factor", typeof(BeamStageFactors)), xDoc));
                xInterfaceStageFactors.Add(xOneInterfaceStageFactor);
            }
            xInterfaces.Add(xInterfaceStageFactors);

            xInterfaces.Item("HasGroundWaterPorePressure", this._hasGroundWaterPorePressure);
            xInterfaces.Item("HasAdditionalPressure", this._hasAdditionalPressure);
            xInterfaces.Item("AdditionalPressure", this._additionalPressure);

            xInterfaces.Item("apply_pressure_using_piezo_surface", _apply_pressure_using_piezo_surface);
            xInterfaces.Item("piezo_surface_node_id", _piezo_surface_node_id ?? "");

            xInterfaces.Item("IsStaged", this._isStaged);

            xInterfaces.Item("InitialJointDeformation", _initialJointDeformation);

            xInterfaces.Item("IsPermeable", this._isPermeable);
            xInterfaces.Item("IsPermeabilityUserDefined", this._isPermeabilityUserDefined);
            xInterfaces.Item("InPlanePermeability", this._inPlanePermeability);
            xInterfaces.Item("OutPlanePermeabilityRatio", this._outPlanePermeabilityRatio);

            // The saved ApplySSR comes from the active type object, not from the _applySSR field.
            Interface inter = _interfaceTypeList[(int)InterfaceTypeIndex];
            xInterfaces.Item("ApplySSR", inter.ApplySSR);

            return xInterfaces;
        }
        public override void fromXML(XObjectElement xInterfaces, XDocumentWithMetadata xDoc)
        {
            // Base fields are read first, mirroring the order used in toXML.
            base.fromXML(xInterfaces, xDoc);
            // A missing index defaults to MOHR_COULOMB; writing the field directly raises no
            // notification and does not resync _applySSR from the type objects.
            this._interfaceTypeIndex = (InterfaceType) xInterfaces.Item("InterfaceTypeIndex", (int)InterfaceType.MOHR_COULOMB);

            int storedTypeCount = xInterfaces.Item("InterfacesTypeCount", 0);

            int j = 0;
            XObjectElement xInterfaceTypeList = xInterfaces.ObjectElement("InterfaceTypeList");
            if (xInterfaceTypeList != null)
            {
                // Entries are read by position into the existing slots. Fewer entries than slots
                // leave the rest unchanged, while more entries than the array holds throw
                // IndexOutOfRangeException.
                foreach (XObjectElement i in xInterfaceTypeList.ObjectElements())
                {
                    _interfaceTypeList[j].fromXML(i, xDoc);
                    // A slip stage loaded as BEFORE_FIRST is moved onto the first stage whenever
                    // the project has any stages.
                    if (_interfaceTypeList[j].SlipStage == Stage.BEFORE_FIRST && this.StagedProject.NumStages > 0)
                    {
                        _interfaceTypeList[j].SlipStage = this.StagedProject.Stages[0];
                    }
                    ++j;
                }
            }

            // Existing factors are dropped first, so the loaded file fully defines the staging.
            this.StageFactors.Clear();
            int xTypeStageFactorCount = xInterfaces.Item("InterfacesStageFactorsCount", 0);

            XObjectElement xInterfaceStageFactors = xInterfaces.ObjectElement("InterfaceStageFactors");
            if (xInterfaceStageFactors != null)
            {
                foreach (var xOneInterfaceStageFactor in xInterfaceStageFactors.ObjectElements())
                {
                    InterfaceStageFactors stageFactors = new InterfaceStageFactors();

                    XObjectElement xFactorForStage = xOneInterfaceStageFactor.ObjectElement("Factor");
                    if (xFactorForStage == null) //for project file backwards compatibility
                        xFactorForStage = xOneInterfaceStageFactor.ObjectElement("one_interface_stage_factor");

                    // Entries that have neither element name are skipped silently.
                    if (xFactorForStage != null)
                    {
                        stageFactors.fromXML(xFactorForStage, xDoc);
                        // Keyed by the stage stored inside the factor object itself.
                        this.StageFactors.Add(stageFactors.Stage, stageFactors);
                    }
                }
            }

            // Each read passes the current value as the fallback, so an item missing from the file
            // keeps whatever the object already held.
            _hasGroundWaterPorePressure = xInterfaces.Item("HasGroundWaterPorePressure", _hasGroundWaterPorePressure);
            _hasAdditionalPressure = xInterfaces.Item("HasAdditionalPressure", _hasAdditionalPressure);
            _additionalPressure = xInterfaces.Item("AdditionalPressure", _additionalPressure);

            _apply_pressure_using_piezo_surface = xInterfaces.Item("apply_pressure_using_piezo_surface", _apply_pressure_using_piezo_surface);
            // A missing node id is read back as "", not null.
            _piezo_surface_node_id = xInterfaces.Item("piezo_surface_node_id", _piezo_surface_node_id ?? "");

            _isStaged = xInterfaces.Item("IsStaged", _isStaged);

            _initialJointDeformation = xInterfaces.Item("InitialJointDeformation", _initialJointDeformation);

            _isPermeable = xInterfaces.Item("IsPermeable", _isPermeable);
            _isPermeabilityUserDefined = xInterfaces.Item("IsPermeabilityUserDefined", _isPermeabilityUserDefined);
            _inPlanePermeability = xInterfaces.Item("InPlanePermeability", _inPlanePermeability);
            _outPlanePermeabilityRatio = xInterfaces.Item("OutPlanePermeabilityRatio", _outPlanePermeabilityRatio);

            // Falls back to true if absent; only the field is written, and the type objects keep
            // the flags from their own XML.
            _applySSR = xInterfaces.Item("ApplySSR", true);
        }
        #endregion

        #region Model Builder Work
        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            // Only these two values are converted here; the permeability ratio and the
            // slip-criterion objects are left untouched by this method.
            AdditionalPressure = Units.SpecialConversions(_additionalPressure, oldUnit, newUnit, LORRAVIA.Unit.UnitType.PRESSURE);
            InPlanePermeability = Units.SpecialConversions(_inPlanePermeability, oldUnit, newUnit, LORRAVIA.Unit.UnitType.PERMEABILITY);
        }
        #endregion

        #region Public Variables



        InterfaceType _interfaceTypeIndex;
        [DisplayProperty("Joint Type")]
        [ComboProperty(typeof(InterfaceType))]
        public InterfaceType InterfaceTypeIndex
        {
            get 
            { 
                return _interfaceTypeIndex; 
            }
            set
            {
                if (_interfaceTypeIndex != value)
                {
                    InterfaceType oldValue = _interfaceTypeIndex;
                    _interfaceTypeIndex = value;
                    // Takes the SSR flag stored on the newly chosen type object. Through the
                    // ApplySSR setter, an SSR-capable choice then pushes that flag to every
                    // SSR-capable entry.
                    ApplySSR = _interfaceTypeList[(int)_interfaceTypeIndex].ApplySSR;
                    // Raised under the name "InterfaceType" rather than the property's own name;
                    // the second notification lets anything bound to the active type object
                    // refresh.
                    RaisePropertyChanged("InterfaceType", oldValue, value);
                    RaisePropertyChanged("InterfaceTypeProps");
                }
            }
        }

        /// <summary>
        /// There should be one list containing all interface type objects so 
        /// that their properties are retained when the user switches between them
        /// </summary>
        public Interface[] InterfaceTypeList
        {
            get { return _interfaceTypeList; }
        }

        /// <summary>
        /// Gets the chosen interfacetype class to avoid rtti lookups
        /// </summary>
        public Interface InterfaceTypeProps
        {
            get
            {
                InterfaceType index = InterfaceTypeIndex;
                // The InterfaceTypeSize value marks the end of the enum and has no slot in the array, so it
                // maps to null instead of reading past the end.
                if(index >= InterfaceType.InterfaceTypeSize)
                    return null;
                else
                    return _interfaceTypeList[(int)index];
            }
        }

        bool _hasGroundWaterPorePressure;
        [DisplayProperty("Has Groundwater Pore Pressure")]
        public bool HasGroundWaterPorePressure
        {
            get
            {
                return _hasGroundWaterPorePressure;
            }
            set
            {
                if (!value.Equals(_hasGroundWaterPorePressure))
                {
                    bool oldValue = _hasGroundWaterPorePressure;
                    _hasGroundWaterPorePressure = value;
                    RaisePropertyChanged("HasGroundWaterPorePressure", oldValue, value);
                }
            }
        }

        bool _hasAdditionalPressure;
        [DisplayProperty("Has Additional Pressure")]
        public bool HasAdditionalPressure
        {
            get { return _hasAdditionalPressure; }
            set
            {
                if (!value.Equals(_hasAdditionalPressure))
                {
                    bool oldValue = _hasAdditionalPressure;
                    _hasAdditionalPressure = value;
                    RaisePropertyChanged("HasAdditionalPressure", oldValue, value);
                }
            }
        }

        public double AdditionalPressureAtStage(Stage s)
        {
            // Without staging on for s, the base pressure is returned. Otherwise it is scaled,
            // e.g. a pressure of 100 with a factor of 0.5 gives 50.
            if (!IsStagedOn(s))
                return _additionalPressure;

            double factor = this.StageFactors[s].Other_AdditionalPressureFactor;
            return _additionalPressure * factor;
        }

        double _additionalPressure;
        [DisplayProperty("Additional Pressure")]
        public double AdditionalPressure
        {
            get { return _additionalPressure; }
            set
            {
                if (!value.Equals(_additionalPressure))
                {
                    double oldValue = _additionalPressure;
                    _additionalPressure = value;
                    RaisePropertyChanged("AdditionalPressure", oldValue, value);
                }
            }
        }


        bool _initialJointDeformation;

        [DisplayProperty("Initial Joint Deformation")]
        public bool InitialJointDeformation
        {
            get
            {
                return _initialJointDeformation;
            }
            set
            {
                if (!value.Equals(_initialJointDeformation))
                {
                    bool oldValue = _initialJointDeformation;
                    _initialJointDeformation = value;
                    RaisePropertyChanged("InitialJointDeformation", oldValue, value);
                }
            }
        }

        bool _isPermeable;
        [DisplayProperty("Permeable")]
        public bool IsPermeable
        {
            get { return _isPermeable; }
            set
            {
                if (!value.Equals(_isPermeable))
                {
                    bool oldValue = _isPermeable;
                    _isPermeable = value;
                    RaisePropertyChanged("IsPermeable", oldValue, value);
                }
            }
        }

        public bool IsPermeableAtStage(Stage s)
        {
            // The stage argument is ignored; permeability on or off is not staged.
            return _isPermeable;
        }

        bool _isPermeabilityUserDefined;
        [DisplayProperty("User Defined Permeability")]
        public bool IsPermeabilityUserDefined
        {
            get { return _isPermeabilityUserDefined; }
            set
            {
                if (!value.Equals(_isPermeabilityUserDefined))
                {
                    bool oldValue = _isPermeabilityUserDefined;
                    _isPermeabilityUserDefined = value;
                    RaisePropertyChanged("IsPermeabilityUserDefined", oldValue, value);
                }
            }
        }

        double _inPlanePermeability;
        [DisplayProperty("In Plane Permeability", Unit.UnitType.PERMEABILITY)]
        public double InPlanePermeability
        {
            get { return _inPlanePermeability; }
            set
            {
                if (!value.Equals(_inPlanePermeability))
                {
                    double oldValue = _inPlanePermeability;
                    _inPlanePermeability = value;
                    RaisePropertyChanged("InPlanePermeability", oldValue, value);
                }
            }
        }

        public double InPlanePermeabilityAtStage(Stage s)
        {
            // Same test as IsStagedOn. For example, 1e-5 with an in-plane factor of 2 gives 2e-5,
            // while an unstaged or foreign stage returns 1e-5 unchanged.
            if (s == null || !IsStaged || !this.StageFactors.ProjectContainsStage(s))
                return _inPlanePermeability;

            double factor = this.StageFactors[s].Permeability_InPlaneFactor;
            return _inPlanePermeability * factor;
        }

        double _outPlanePermeabilityRatio;
        [DisplayProperty("Out of Plane Permeability Ratio")]
        public double OutPlanePermeabilityRatio
        {
            get { return _outPlanePermeabilityRatio; }
            set
            {
                if (!value.Equals(_outPlanePermeabilityRatio))
                {
                    double oldValue = _outPlanePermeabilityRatio;
                    _outPlanePermeabilityRatio = value;
                    RaisePropertyChanged("OutPlanePermeabilityRatio", oldValue, value);
                }
            }
        }
        public double OutPlanePermeabilityRatioAtStage(Stage s)
        {
            // Scaled the same way as in-plane permeability, e.g. a ratio of 1.0 with a factor of
            // 0.5 gives 0.5.
            if (s == null || !IsStaged || !this.StageFactors.ProjectContainsStage(s))
                return _outPlanePermeabilityRatio;

            double factor = this.StageFactors[s].Permeability_OutPlaneRatioFactor;
            return _outPlanePermeabilityRatio * factor;
        }

        /// <summary>
        /// Controls only whether IsPermeable appears in the property tree; it is neither copied nor
        /// serialized here.
        /// </summary>
        public bool ShowPermeabilityProperty { get; set; }

        bool _applySSR;
        [DisplayProperty("Apply SSR")]
        public bool ApplySSR
        {
            get
            {
                return _applySSR;
            }
            set
            {
                if (!value.Equals(_applySSR))
                {
                    bool oldValue = _applySSR;
                    _applySSR = value;
                    // The type objects are updated before the notification fires, so listeners
                    // already see consistent flags.
                    UpdateSSROption();
                    RaisePropertyChanged("ApplySSR", oldValue, value);
                }
            }
        }

        public static bool IsSSRable(InterfaceType itype)
        {
            // NONE and MATERIAL_DEPENDENT are the types not listed here, so they never carry SSR.
            return (itype == InterfaceType.MOHR_COULOMB || itype == InterfaceType.BARTON_BANDIS || itype == InterfaceType.GEOSYNTHETIC_HYPERBOLIC);
        }

        private void UpdateSSROption()
        {
            // With a non-SSR-capable active type nothing changes. Otherwise, e.g. for an active
            // MOHR_COULOMB set to true, the Mohr-Coulomb, Barton-Bandis and geosynthetic entries
            // become true and the others are forced to false.
            if (!IsSSRable(this.InterfaceTypeIndex))
                return;
            foreach (var i in _interfaceTypeList)
                i.ApplySSR = IsSSRable(i.Type) ? _applySSR : false;
        }

        bool _isStaged;
        public bool IsStagedOn(Stage s)
        {
            // Shared staging rule used by AdditionalPressureAtStage; the permeability methods
            // repeat it inline.
            return s != null && _isStaged && this.StageFactors.ProjectContainsStage(s);
        }

        public virtual RFCPropertyTree buildTree(IStagedProject proj)
        {
            RFCPropertyTree t = new RFCPropertyTree(this);
            
            //General
            int node = t.AddNodeToRoot("General");
            // The filters decide which views show a node; Name appears only in the dialog.
            t.AddNodeAsChild(node, "Name", eRFCPropertyTreeFilters.DIALOG);
            t.AddNodeAsChild(node, "Colour", new RFCPropertyFilter(eRFCPropertyTreeFilters.INFOVIEWER, 
                eRFCPropertyTreeFilters.DIALOG));
            t.AddNodeAsChild(node, nameof(InitialJointDeformation));
            t.AddNodeAsChild(node, nameof(ApplySSR));
            if (ShowPermeabilityProperty)
            {
                t.AddNodeAsChild(node, nameof(IsPermeable));
            }

            //Interface stuff
            node = t.AddNodeToRoot("Slip Criterion");
            t.AddNodeAsChild(node, nameof(this.InterfaceTypeIndex));
            // The sub-tree comes from the active type object; InterfaceTypeProps returns null for
            // an out-of-range index, so the index must name a real type here.
            t.AddSubTreeAsChild(node, this.InterfaceTypeProps.buildTree(proj));

            //Material stuff
            node = t.AddNodeToRoot("Additional Pressure Inside Joint");
            t.AddNodeAsChild(node, nameof(HasGroundWaterPorePressure));
            t.AddNodeAsChild(node, nameof(HasAdditionalPressure));
            // The node exists only while the switch is on, so the tree has to be rebuilt after
            // toggling it.
            if (HasAdditionalPressure)
            {
                t.AddNodeAsChild(node, nameof(AdditionalPressure));
            }
            return t;
        }

        public bool IsStaged
        {
            get
            {
                return _isStaged;
            }
            set
            {
                if (!value.Equals(_isStaged))
                {
                    bool oldValue = _isStaged;
                    _isStaged = value;
                    RaisePropertyChanged("IsStaged", oldValue, value);
                }
            }
        }

        /// <summary>
        /// Replaced wholesale by restoreDefaults and copyProperties, so a reference held elsewhere
        /// can go stale.
        /// </summary>
        public StageDictionary<InterfaceStageFactors> StageFactors { get; set; }

        List<string> allowedStageFactorEntries;
        public List<string> AllowedStageFactorEntries
        {
            get 
            {
                // Each read clears and refills the same list instance, so a list obtained earlier
                // changes on the next read.
                allowedStageFactorEntries.Clear();
                allowedStageFactorEntries.Add("Other : Stage");
                // Entries use a "Group : Field" label. For example, Mohr-Coulomb without residual
                // strength and with both pressure switches on yields 1 + 6 + 2 = 9 entries.
                if (this.InterfaceTypeIndex.Equals(InterfaceType.NONE))
                {
                    allowedStageFactorEntries.Add("None : Normal Stiffness");
                    allowedStageFactorEntries.Add("None : Shear Stiffness"); 
                }
                else if (this.InterfaceTypeIndex.Equals(InterfaceType.MOHR_COULOMB))
                {
                    allowedStageFactorEntries.Add("MohrCoulomb : Tensile Strength");
                    allowedStageFactorEntries.Add("MohrCoulomb : Peak Cohesion");
                    allowedStageFactorEntries.Add("MohrCoulomb : Peak Friction Angle");
                    allowedStageFactorEntries.Add("MohrCoulomb : Dilation Angle");
                    allowedStageFactorEntries.Add("MohrCoulomb : Normal Stiffness");
                    allowedStageFactorEntries.Add("MohrCoulomb : Shear Stiffness");

                    // The residual entries depend on a flag of the active Mohr-Coulomb object, so
                    // the list follows that object's current state.
                    if ((this.InterfaceTypeProps as MohrCoulombInterface).HasResidualStrength)
                    {
                        allowedStageFactorEntries.Add("MohrCoulomb : Residual Tensile Strength");
                        allowedStageFactorEntries.Add("MohrCoulomb : Residual Friction Angle");
                        allowedStageFactorEntries.Add("MohrCoulomb : Residual Cohesion");
                    }
                }
                else if (this.InterfaceTypeIndex.Equals(InterfaceType.BARTON_BANDIS))
                {
                    allowedStageFactorEntries.Add("BartonBandis : JCS");
                    allowedStageFactorEntries.Add("BartonBandis : JRC");
                    allowedStageFactorEntries.Add("BartonBandis : Normal Stiffness");
                    allowedStageFactorEntries.Add("BartonBandis : Shear Stiffness");
                    allowedStageFactorEntries.Add("BartonBandis : Residual Friction Angle");
                }
                else if (this.InterfaceTypeIndex.Equals(InterfaceType.GEOSYNTHETIC_HYPERBOLIC))
                {
                    allowedStageFactorEntries.Add("Geosynthetic : Peak Adhesion");
                    allowedStageFactorEntries.Add("Geosynthetic : Peak Friction Angle");
                    allowedStageFactorEntries.Add("Geosynthetic : Residual Adhesion");
                    allowedStageFactorEntries.Add("Geosynthetic : Residual Friction Angle");
                    allowedStageFactorEntries.Add("Geosynthetic : K");
                    allowedStageFactorEntries.Add("Geosynthetic : Normal Stiffness");
                    allowedStageFactorEntries.Add("Geosynthetic : Shear Stiffness");

                    if ((this.InterfaceTypeProps as GeosyntheticHyperbolicInterface).HasDeltaPr)
                    {
                        allowedStageFactorEntries.Add("Geosynthetic : Delta Pr");
                    }
                }
                else if(this.InterfaceTypeIndex.Equals(InterfaceType.MATERIAL_DEPENDENT))
                {
                    allowedStageFactorEntries.Add("MaterialDependent : Interface Coefficient");

                    // Explicit stiffness parameters offer separate normal and shear factors;
                    // otherwise a single stiffness coefficient is offered.
                    if ((this.InterfaceTypeProps as MaterialDependentInterface).IsDefineParameter)
                    {
                        allowedStageFactorEntries.Add("MaterialDependent : Normal Stiffness");
                        allowedStageFactorEntries.Add("MaterialDependent : Shear Stiffness");
                    }
                    else
                    {
                        allowedStageFactorEntries.Add("MaterialDependent : Stiffness Coefficient");
                    }
                }
                // The pressure entries are appended last and follow the two pressure switches,
                // whatever the type.
                if (this.HasGroundWaterPorePressure)
                {
                    allowedStageFactorEntries.Add("Other : Ground Water Pressure");
                }
                if (this.HasAdditionalPressure)
                {
                    allowedStageFactorEntries.Add("Other : Additional Pressure");
                }
                return allowedStageFactorEntries;
            }

            set
            {
                // The getter rebuilds its contents anyway, so this setter only swaps which list
                // instance gets refilled.
                allowedStageFactorEntries = value;
            }
        }




        public string DisplayNameOfType { get { return JOINT_PROP_TYPE; } }

        public Type StageFactorType { get { return typeof(InterfaceStageFactors); } }

        public Dictionary<int, StageableValues> DefinedStageFactors
        {
            get
            {
                // A new dictionary is built on every read, so changing it does not affect the
                // stored factors.
                var res = new Dictionary<int, StageableValues>();
                foreach(var kvp in this.StageFactors.OrderedStageValues())
                {
                    // Keys are the UI stage numbers converted from each stage's model index.
                    res[StageIndexConverter.GetUIStageFromModelStage(this.StagedProject.getIndex(kvp.Key))] = kvp.Value;
                }
                return res;
            }
        }

        public bool CheckForValidStage(int stageNumBaseOne, out string log)
        {
            //Interfaces do not depend on stage order so the absolute stage order can be checked directly
            return CheckForValidStage_Absolute(stageNumBaseOne, out log);
        }

        private bool CheckForValidStage_Absolute(int stageNumBaseOne, out string log)
        {
            // On success log stays empty; it is filled only for an out-of-range stage.
            log = "";
            // Valid numbers run from 1 to NumStages. With 3 stages, 0 and 4 fail while 1 to 3
            // pass, and a project with no stages rejects every number.
            if (stageNumBaseOne < 1 || stageNumBaseOne > StagedProject.NumStages)
            {
                log = $"Stage not in the valid range. Stage must be between {1} and {StagedProject.NumStages} inclusive.";
                return false;
            }
            else
            {
                return true;
            }
        }



        #endregion
    }
}
