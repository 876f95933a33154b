using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using LORRAVIA;

namespace Slide3
{
    /// <summary>
    /// Represents the SHANSEP shear strength properties as defined in the materials dialog for shear strength
    /// </summary>
    /// <seealso cref="strength" />
    public class SHANSEPStrength : strength
    {
        //property variables
        private eStressHistoryType _stressHistoryType;
        private int _stressHistoryTypeSelectedIndex;
        private double _shansep_a;
        private double _shansep_s;
        private double _shansep_m;
        private double _maxShear;
        private bool _isMaxShear;
        private bool _isMaterialDependentVerticalStress;
        private eStressHistoryTypeMethod _stressHistoryTypeMethod;
        private double _constant;

        //collections
        private ObservableCollection<MaterialVerticalStressPoints> _materialStressDataPoints;
        //Needs to be delayed collection, otherwise datagrid thinks multiple items are selected and this is never the case.
        //Resetting this undoes the delayed property
        private DelayedObservableCollection<SHANSEPPoints> _dataPoints;
        private List<string> _allowedEntries;

        /// <summary>
        /// Constructor that takes a material data
        /// </summary>
        public SHANSEPStrength(MaterialData m)
            : base(m)
        {
            _allowedEntries = new List<string>();
            _dataPoints = new DelayedObservableCollection<SHANSEPPoints>();
            _materialStressDataPoints = new ObservableCollection<MaterialVerticalStressPoints>();
        }

        /// <summary>
        /// Method that returns a copies of the object, to be called for internal use primarily within software
        /// To be called from root strength (base) class
        /// </summary>
        /// <returns>A copy of this strength object as cast to the base class</returns>
        public override strength internal_clone(MaterialData m)
        {
            //SHANSEP's constructor requires a material data
            SHANSEPStrength result = new SHANSEPStrength(m)
            {
                SHANSEP_a = SHANSEP_a,
                SHANSEP_s = SHANSEP_s,
                SHANSEP_m = SHANSEP_m,
                Constant = Constant,
                stressHistoryType = stressHistoryType,
                stressHistoryTypeMethod = stressHistoryTypeMethod,
                stressHistoryTypeSelectedIndex = stressHistoryTypeSelectedIndex,
                isMaxShear = isMaxShear,
                MaxShear = MaxShear,
                isMaterialDependentVerticalStress = isMaterialDependentVerticalStress,
            };
            //need to assign new data point collections, can not reference old memory locations
            result.DataPoints = new DelayedObservableCollection<SHANSEPPoints>();
            // Each point is cloned so the copy can be edited without changing the source
            // material's table.
            foreach (SHANSEPPoints each in DataPoints)
                result.DataPoints.Add(each.clone());
            // The stress factor list gets its own collection and cloned entries, so the two
            // materials never share one list or its items.
            result.MaterialStressDataPoints = new ObservableCollection<MaterialVerticalStressPoints>();
            foreach (MaterialVerticalStressPoints each in this.MaterialStressDataPoints)
                result.MaterialStressDataPoints.Add(each.clone());
            return result;
        }
        /// <summary>
        /// Method used to copy properties from the parameter strength to this current object
        /// </summary>
        /// <param name="temp"></param>
        public void copyFrom(SHANSEPStrength temp)
        {
            SHANSEP_a = temp.SHANSEP_a;
            SHANSEP_s = temp.SHANSEP_s;
            SHANSEP_m = temp.SHANSEP_m;
            Constant = temp.Constant;
            stressHistoryType = temp.stressHistoryType;
            stressHistoryTypeMethod = temp.stressHistoryTypeMethod;
            stressHistoryTypeSelectedIndex = temp.stressHistoryTypeSelectedIndex;
            isMaxShear = temp.isMaxShear;
            MaxShear = temp.MaxShear;
            isMaterialDependentVerticalStress = temp.isMaterialDependentVerticalStress;
            //need to assign new data point collections, can not reference old memory locations
            _dataPoints = new DelayedObservableCollection<SHANSEPPoints>();
            // As in internal_clone, each point is cloned so editing a point through either strength
            // leaves the other unchanged.
            foreach (SHANSEPPoints each in temp.DataPoints)
                _dataPoints.Add(each.clone());
            //need to assign new data point collections, can not reference old memory locations
            _materialStressDataPoints = new ObservableCollection<MaterialVerticalStressPoints>();
            // Same as the data points: the list is new and the MaterialVerticalStressPoints items
            // are cloned from temp.
            foreach (MaterialVerticalStressPoints each in temp.MaterialStressDataPoints)
                _materialStressDataPoints.Add(each.clone());
            // The tensile settings come from the base class. They are copied last and are not part
            // of the clone initializer above.
            isTensile = temp.isTensile;
            TensileStrength = temp.TensileStrength;
        }

        /// <summary>
        /// Method that restores the object to its constructed state, essentially defaults
        /// </summary>
        /// <param name="units"></param>
        public override void restoreDefaults(Units units)
        {
            base.restoreDefaults(units);
            isMaxShear = false;
            isMaterialDependentVerticalStress = false;
            MaxShear = 0;
            SHANSEP_a = 0.0;
            SHANSEP_s = 0.4;
            SHANSEP_m = 0.8;
            Constant = 1.0;
            stressHistoryType = eStressHistoryType.OVERCONSOLIDATION_RATIO;
            stressHistoryTypeMethod = eStressHistoryTypeMethod.CONSTANT; //Default is a constant stress history
            MaterialStressDataPoints = new ObservableCollection<MaterialVerticalStressPoints>(); //Default is no data points for material at construction
            // Ten blank rows are seeded so the table opens with editable entries. The field is set
            // directly, so no DataPoints change notification is raised here.
            _dataPoints = new DelayedObservableCollection<SHANSEPPoints>();
            for (int i = 0; i < 10; i++)
            {
                _dataPoints.Add(new SHANSEPPoints());
            }
            // A fresh list is made here, but the AllowedEntries getter rebuilds its contents on
            // every read anyway.
            _allowedEntries = new List<string>();
        }

        /// <summary>
        /// Serialization method
        /// </summary>
        /// <param name="xStrength"></param>
        /// <param name="xDoc"></param>
        /// <returns></returns>
        public override XObjectElement toXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
        {
            base.toXML(xStrength, xDoc);
            // The strength_type label tells the loader which strength subclass to build, so it
            // must stay SHANSEP for this class.
            xStrength.Item("strength_type", EnumViewConverter.GetEnumFileLabel(MaterialStrengthType.SHANSEP));
            xStrength.Item("SHANSEP_a", _shansep_a);
            xStrength.Item("SHANSEP_s", _shansep_s);
            xStrength.Item("SHANSEP_m", _shansep_m);
            xStrength.Item("stressHistoryType", EnumViewConverter.GetEnumFileLabel(_stressHistoryType));
            xStrength.Item("stressHistoryTypeMethod", EnumViewConverter.GetEnumFileLabel(_stressHistoryTypeMethod));
            // The selected index is saved alongside the two enums because it is restored
            // separately and is not derived from them on load.
            xStrength.Item("stressHistoryTypeSelectedIndex", stressHistoryTypeSelectedIndex);
            xStrength.Item("isMaxShear", _isMaxShear);
            xStrength.Item("MaxShear", _maxShear);
            xStrength.Item("Constant", _constant);
            xStrength.Item("isMaterialDependentVerticalStress", _isMaterialDependentVerticalStress);
            //Write data points
            XObjectElement dataStageXML = new XObjectElement("DataPoints", typeof(ObservableCollection<SHANSEPPoints>));
            foreach (SHANSEPPoints point in DataPoints)
            {
                dataStageXML.Add(point.toXML(new XObjectElement("one_data_point", point.GetType()), xDoc));
            }
            xStrength.Add(dataStageXML);

            //Write Material vertical stress data points
            XObjectElement materialStageXML = new XObjectElement("MaterialStressDataPoints", typeof(ObservableCollection<MaterialVerticalStressPoints>));
            foreach(MaterialVerticalStressPoints point in MaterialStressDataPoints)
            {
                materialStageXML.Add(point.toXML(new XObjectElement("one_data_point", point.GetType()), xDoc));
            }
            xStrength.Add(materialStageXML);

            return xStrength;
        }

        /// <summary>
        /// Method used for deserialization
        /// </summary>
        /// <param name="xStrength"></param>
        /// <param name="xDoc"></param>
        public override void fromXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xStrength, xDoc);
            _shansep_a = xStrength.Item("SHANSEP_a", _shansep_a);
            _shansep_s = xStrength.Item("SHANSEP_s", _shansep_s);
            _shansep_m = xStrength.Item("SHANSEP_m", _shansep_m);
            // The current value is passed as the fallback label, so a file without this item
            // leaves the stress history type unchanged.
            string s = xStrength.Item("stressHistoryType", EnumViewConverter.GetEnumFileLabel(_stressHistoryType));
            _stressHistoryType = (eStressHistoryType)EnumViewConverter.GetEnumValueFromFileLabel(typeof(eStressHistoryType), s);
            s = xStrength.Item("stressHistoryTypeMethod", EnumViewConverter.GetEnumFileLabel(_stressHistoryTypeMethod));
            _stressHistoryTypeMethod = (eStressHistoryTypeMethod)EnumViewConverter.GetEnumValueFromFileLabel(typeof(eStressHistoryTypeMethod), s);
            _stressHistoryTypeSelectedIndex = xStrength.Item("stressHistoryTypeSelectedIndex", _stressHistoryTypeSelectedIndex);
            _isMaxShear = xStrength.Item("isMaxShear", _isMaxShear);
            _maxShear = xStrength.Item("MaxShear", _maxShear);
            _constant= xStrength.Item("Constant", _constant);
            _isMaterialDependentVerticalStress = xStrength.Item("isMaterialDependentVerticalStress", _isMaterialDependentVerticalStress);
            XObjectElement points = xStrength.ObjectElement("DataPoints");
            // Existing rows are cleared even if the file has no DataPoints element, so loading
            // such a file leaves the table empty rather than keeping the ten defaults.
            _dataPoints.Clear();
            // The Equals check keeps the points collection from being read when ObjectElement
            // returns the parent itself, so the strength element is never parsed as a point.
            if (points != null && !points.Equals(xStrength))
                foreach (XObjectElement g in points.ObjectElements())
                {
                    SHANSEPPoints stage = new SHANSEPPoints();
                    stage.fromXML(g, xDoc);
                    _dataPoints.Add(stage);
                }
            // The stress factor list is cleared before lookup for the same reason: the saved
            // contents fully replace the old contents.
            _materialStressDataPoints.Clear();
            XObjectElement materialPoints = xStrength.ObjectElement("MaterialStressDataPoints");
            if (materialPoints != null && !materialPoints.Equals(xStrength))
                foreach (XObjectElement g in materialPoints.ObjectElements())
                {
                    MaterialVerticalStressPoints stage = new MaterialVerticalStressPoints();
                    stage.fromXML(g, xDoc);
                    _materialStressDataPoints.Add(stage);
                }
        }

        /// <summary>
        /// Implementation of unit converter to convert from one unit system to another.  Will only handle mathematical
        /// unit conversion and will not handle things like updating text fields so those need explicit recreation
        /// </summary>
        /// <param name="oldUnit">old unit system</param>
        /// <param name="newUnit">new unit system</param>
        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            base.ConvertToUnit(oldUnit, newUnit);
            // A is converted as a strength quantity while MaxShear is converted as stress. S, m
            // and Constant are unitless, so they are left unchanged.
            SHANSEP_a = Units.SpecialConversions(_shansep_a, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
            MaxShear = Units.SpecialConversions(_maxShear, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
            // Each row converts its own unit-bearing columns, such as depth, elevation or Pc.
            foreach (SHANSEPPoints each in _dataPoints)
            {
                each.ConvertToUnit(oldUnit, newUnit);
            }
            foreach(MaterialVerticalStressPoints each in _materialStressDataPoints)
            {
                each.ConvertToUnit(oldUnit, newUnit);
            }
        }

        /// <summary>
        /// Method for checking if a stress history function is defined
        /// </summary>
        /// <returns>True if stress history type method is defined, false otherwise</returns>
        public bool IsStressHistoryFunctionDefined()
        {
            // Any method other than a constant stress history counts as defined: a function
            // of depth or of elevation.
            return this.stressHistoryTypeMethod != eStressHistoryTypeMethod.CONSTANT;
        }

        /// <summary>
        /// Property for stress history type
        /// </summary>
        [DisplayName("Stress History Type"), SearchableProperty(true, true), DisplayProperty("Stress History Type", "stressHistoryType"), ComboProperty(typeof(eStressHistoryType)), SubDialogProperty()]
        public eStressHistoryType stressHistoryType
        {
            get
            {
                return _stressHistoryType;
            }
            set
            {
                if (_stressHistoryType != value)
                {
                    // The old enum is passed as a double of its integer value, matching the
                    // numeric old-value signature of RaisePropertyChanged.
                    double oldValue = (int)_stressHistoryType;
                    _stressHistoryType = value;
                    base.RaisePropertyChanged("stressHistoryType", oldValue, value, null);
                }
            }
        }

        /// <summary>
        /// This index is stored and saved separately from stressHistoryType. Setting one does not
        /// update the other.
        /// </summary>
        [DisplayProperty("Stress History Definition", "stressHistoryTypeSelectedIndex")]
        public int stressHistoryTypeSelectedIndex
        {
            get 
            {
                return _stressHistoryTypeSelectedIndex; 
            }
            set
            {
                if (_stressHistoryTypeSelectedIndex != value)
                {
                    int oldValue = _stressHistoryTypeSelectedIndex;
                    _stressHistoryTypeSelectedIndex = value;
                    RaisePropertyChanged("stressHistoryTypeSelectedIndex", oldValue, value, null);
                }
            }
        }

        /// <summary>
        /// Property for SHANSEP A
        /// </summary>
        [DisplayName("A"), SearchableProperty(true, true), StatisticalProperty, DisplayProperty("A", "[0,inf)", Unit.UnitType.PRESSURE, "SHANSEP_a")]
        public double SHANSEP_a
        {
            get
            {
                return _shansep_a;
            }
            set
            {
                if (_shansep_a != value)
                {
                    double oldValue = _shansep_a;
                    _shansep_a = value;
                    base.RaisePropertyChanged("SHANSEP_a", oldValue, value, null);
                }
            }
        }

        /// <summary>
        /// Property for SHANSEP S
        /// </summary>
        [DisplayName("S"), SearchableProperty(true, true), StatisticalProperty, DisplayProperty("S", "[0,inf)", Unit.UnitType.UNITLESS, "SHANSEP_s")]
        public double SHANSEP_s
        {
            get
            {
                return _shansep_s;
            }
            set
            {
                if (_shansep_s != value)
                {
                    double oldValue = _shansep_s;
                    _shansep_s = value;
                    base.RaisePropertyChanged("SHANSEP_s", oldValue, value, null);
                }
            }
        }

        /// <summary>
        /// Property for SHANSEP M
        /// </summary>
        [DisplayName("m"), SearchableProperty(true, true), StatisticalProperty, DisplayProperty("m", "[0,inf)", Unit.UnitType.UNITLESS, "SHANSEP_m")]
        public double SHANSEP_m
        {
            get
            {
                return _shansep_m;
            }
            set
            {
                if (_shansep_m != value)
                {
                    double oldValue = _shansep_m;
                    _shansep_m = value;
                    base.RaisePropertyChanged("SHANSEP_m", oldValue, value, null);
                }
            }
        }

        /// <summary>
        /// Property for Max Shear Strength
        /// </summary>
        [DisplayName("Max Shear"), SearchableProperty(true, true), DisplayProperty("Max Shear Strength", "[0,inf)", Unit.UnitType.PRESSURE, "MaxShear")]
        public double MaxShear
        {
            get
            {
                return _maxShear;
            }
            set
            {
                if (_maxShear != value)
                {
                    double oldValue = _maxShear;
                    _maxShear = value;
                    base.RaisePropertyChanged("MaxShear", oldValue, value, null);
                }
            }
        }

        /// <summary>
        /// Property for is Max Shear
        /// </summary>
        [DisplayProperty("Use Max Shear Strength", "isMaxShear")]
        [ResettingProperty()]
        public bool isMaxShear
        {
            // Marked as resetting, so changing it triggers a rebuild of the dependent display.
            // MaxShear is only meaningful while this is true.
            get
            {
                return _isMaxShear;
            }
            set
            {
                if (_isMaxShear != value)
                {
                    bool oldValue = _isMaxShear;
                    _isMaxShear = value;
                    base.RaisePropertyChanged("isMaxShear", oldValue, value, null);
                }
            }
        }

        [DisplayProperty("Use material dependent vertical stress", "isMaterialDependentVerticalStress")]
        [SubDialogProperty]
        [ResettingProperty]
        public bool isMaterialDependentVerticalStress
        {
            get
            {
                return _isMaterialDependentVerticalStress;
            }
            set
            {
                // Toggling this only changes the flag. The MaterialStressDataPoints list is kept
                // as it was either way.
                if (_isMaterialDependentVerticalStress != value)
                {
                    bool oldValue = _isMaterialDependentVerticalStress;
                    _isMaterialDependentVerticalStress = value;
                    RaisePropertyChanged("isMaterialDependentVerticalStress", oldValue, value, null);
                }
            }
        }

        /// <summary>
        /// Property for what the formula is to calculate the strength
        /// </summary>
        public override string Formula => "\\tau = A + \\sigma'_{v}S\\left(OCR\\right)^{m}";

        /// <summary>
        /// Property which states method of stress history type
        /// </summary>
        public eStressHistoryTypeMethod stressHistoryTypeMethod
        {
            get
            {
                return _stressHistoryTypeMethod;
            }
            set
            {
                if (_stressHistoryTypeMethod != value)
                {
                    double oldValue = (int)_stressHistoryTypeMethod;
                    _stressHistoryTypeMethod = value;
                    base.RaisePropertyChanged("stressHistoryTypeMethod", oldValue, value, null);
                }
            }
        }

        /// <summary>
        /// Constant is saved, copied and defaulted to 1.0 but never converted for units.
        /// </summary>
        public double Constant
        {
            get { return _constant; }
            set
            {
                if (_constant != value)
                {
                    double oldValue = _constant;
                    _constant = value;
                    base.RaisePropertyChanged("Constant", oldValue, value, null);
                }
            }
        }

        /// <summary>
        /// Public property for MaterialStressDataPoints
        /// </summary>
        public ObservableCollection<MaterialVerticalStressPoints> MaterialStressDataPoints
        {
            get
            {
                return _materialStressDataPoints;
            }
            // Replacing the collection raises a change only for the property name, so bindings
            // held on the old collection instance stop seeing updates.
            set
            {
                _materialStressDataPoints = value;
                RaisePropertyChanged(nameof(MaterialStressDataPoints));
            }
        }
        /// <summary>
        /// Public property for SHANSEPPoints
        /// Uses Class Delayed Observable Collection so any changes to table doesn't update the cross section till after edit
        /// is done
        /// </summary>
        public DelayedObservableCollection<SHANSEPPoints> DataPoints
        {
            get
            {
                return _dataPoints;
            }
            // Assigning a plain collection here would drop the delayed behaviour noted on the
            // field, so callers must pass a DelayedObservableCollection.
            set
            {
                _dataPoints = value;
                RaisePropertyChanged(nameof(DataPoints));
            }
        }

        /// <summary>
        /// Public property of allowed SHANSEP point names
        /// By default do have Depth available, we recalculate the available options to avoid a
        /// enum view converter because Depth is a possible property here
        /// </summary>
        public List<string> AllowedEntries
        {
            get
            {
                // The list is rebuilt on each read from the two enums. It always holds two names:
                // a position entry, then a stress history entry.
                _allowedEntries.Clear();
                // Only Elevation gives an elevation column. Every other method, including None,
                // falls back to Depth.
                if (_stressHistoryTypeMethod == eStressHistoryTypeMethod.ELEVATION)
                    _allowedEntries.AddDisplayNameToList(typeof(SHANSEPPoints), "Elevation");
                else //Defaults depth to display next, unecessary based on current state
                    _allowedEntries.AddDisplayNameToList(typeof(SHANSEPPoints), "Depth");
                // Any stress history type other than OCR selects the Pc column.
                if (_stressHistoryType == eStressHistoryType.OVERCONSOLIDATION_RATIO) //Defaults OCR to display next, but available to change to preconsolidation
                    _allowedEntries.AddDisplayNameToList(typeof(SHANSEPPoints), "OverconsolidationRatio");
                else
                    _allowedEntries.AddDisplayNameToList(typeof(SHANSEPPoints), "Pc");
                return _allowedEntries;
            }
            set
            {
                _allowedEntries = value;
            }
        }
    }
}
