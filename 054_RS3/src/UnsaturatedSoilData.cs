/*
 * Holds a material's unsaturated-zone settings. These are the unsaturated behaviour, the single
 * effective stress method with its fitting parameters, optional caps on negative pore water
 * pressure and on degree of saturation, and three point tables, of which TabularValue picks the
 * one UpdatePoints fills. Property setters raise change events with old and new values, and each
 * Use flag drives a matching Enable flag that the ToggleEnable attributes read to grey out the
 * dependent value field. Changing the behaviour pushes enable and reset state onto the owning
 * material's hydraulic settings. clone, restoreDefaults and fromXML write fields directly without
 * events, toXML and fromXML share the same keys, and buildTree shows only the properties that
 * apply to the current groundwater method and stress model.
 */
using LORRAVIA;
using System.Collections.ObjectModel;

namespace RS3
{
    /// <summary>
    /// Implements change notification, XML conversion and property-tree building for one material's
    /// unsaturated data; each instance is tied to the MaterialData passed to its constructor.
    /// </summary>
    public class UnsaturatedSoilData : PropertyChangedRaiser, IXMLConvertible, IRFCProperty
    {
        private UnsaturatedBehaviorType _unsaturatedBehavior;
        private SingleEffectiveStressType _singleEffectiveStress;
        private bool _useMaxNegPWPUnsaturatedShearStrength;
        private double _maxNegPWPUnsaturatedShearStrength;
        private bool _enableMaxNegPWPUnsaturatedShearStrength;
        private bool _useCutOff;
        private double _cutOff;
        private bool _enableCutOff;
        private double _alpha;
        private double _airEntrySuction;
        private double _criticalSuction;
        private double _materialParameter;
        /// <summary>
        /// Selects which of the three point tables below UpdatePoints writes to.
        /// </summary>
        private SingleEffectiveStressTabularDataType _tabularValue;
        private ObservableCollection<SESPoint> _suctionPoints = new ObservableCollection<SESPoint>();
        private ObservableCollection<SESPoint> _degreeOfSaturationPoints = new ObservableCollection<SESPoint>();
        private ObservableCollection<SESPoint> _effectiveDegreeOfSaturationPoints = new ObservableCollection<SESPoint>();
        /// <summary>
        /// Owning material. EnableUnsaturatedShearStrength reads its staged project,
        /// RefreshUseMaxNegativePWP writes its Hydraulic settings, and the copy constructor passes
        /// it on unchanged.
        /// </summary>
        private MaterialData _material;
        public UnsaturatedSoilData(MaterialData m)
        {
            _material = m;
            // One default point per table, so a new object never starts with an empty table;
            // restoreDefaults puts the same single point back.
            _suctionPoints.Add(new SESPoint());
            _degreeOfSaturationPoints.Add(new SESPoint());
            _effectiveDegreeOfSaturationPoints.Add(new SESPoint());
        }
        /// <summary>
        /// Runs the main constructor first, which adds the default points, then clone replaces all
        /// three tables with deep copies of z's points, so the copy shares z's material but no
        /// point objects.
        /// </summary>
        public UnsaturatedSoilData(UnsaturatedSoilData z) : this(z._material) => clone(z);

        /// <summary>
        /// The unsaturated soil behavior
        /// </summary>
        [DisplayProperty("Unsaturated Behavior", "UnsaturatedBehavior")]
        [ComboProperty(typeof(UnsaturatedBehaviorType))]
        [ResettingProperty]
        public UnsaturatedBehaviorType UnsaturatedBehavior
        {
            get
            { return _unsaturatedBehavior; }
            set
            {
                // Setting the current value is a no-op, so re-selecting the same behaviour neither
                // raises the event nor refreshes the hydraulic state.
                if (_unsaturatedBehavior != value)
                {
                    var oldVal = _unsaturatedBehavior;
                    _unsaturatedBehavior = value;
                    // Runs after the field is updated, since it reads _unsaturatedBehavior, and
                    // before the event, so listeners already see hydraulic enable state matching
                    // the new behaviour.
                    RefreshUseMaxNegativePWP();
                    RaisePropertyChanged("UnsaturatedBehavior", oldVal, value);
                }
            }
        }

        [ResettingProperty]
        public bool EnableUnsaturatedShearStrength
        {
            get
            {
                // Reports whether unsaturated shear strength settings apply. It is true when the
                // material's project is not an RS3Project, since the cast then yields null;
                // otherwise it is true only when a groundwater method other than GW_NONE is set.
                // It has no setter and raises no event of its own.
                RS3Project proj = _material.StagedProject as RS3Project;
                if (proj == null)
                    return true;
                return proj.GWSetting.Method != GWMethod.GW_NONE;
            }
        }

        /// <summary>
        /// The method used to compute the single effective stress
        /// </summary>
        [DisplayProperty("Single Effective Stress", "SingleEffectiveStress")]
        [ComboProperty(typeof(SingleEffectiveStressType))]
        [ResettingProperty]
        public SingleEffectiveStressType SingleEffectiveStress
        {
            get
            { return _singleEffectiveStress; }
            set
            {
                if (_singleEffectiveStress != value)
                {
                    var oldVal = _singleEffectiveStress;
                    _singleEffectiveStress = value;
                    RaisePropertyChanged("SingleEffectiveStress", oldVal, value);
                }
            }
        }

        /// <summary>
        /// Whether to cap the negative pore water pressures used in the calculations of the unsaturated shear strength.
        /// </summary>
        [DisplayProperty("Define Max. Neg. PWP Unsaturated Shear Strength", "UseMaxNegPWPUnsaturatedShearStrength")]
        [ResettingProperty]
        public bool UseMaxNegPWPUnsaturatedShearStrength
        {
            get
            { return _useMaxNegPWPUnsaturatedShearStrength; }
            set
            {
                if (_useMaxNegPWPUnsaturatedShearStrength != value)
                {
                    var oldVal = _useMaxNegPWPUnsaturatedShearStrength;
                    _useMaxNegPWPUnsaturatedShearStrength = value;
                    // Keeps the Enable flag equal to the Use flag. The ToggleEnable attribute on
                    // MaxNegPWPUnsaturatedShearStrength reads it, so unticking the option greys
                    // out the value while keeping it stored. The Enable event fires before this
                    // property's own event.
                    EnableMaxNegPWPUnsaturatedShearStrength = value;
                    RaisePropertyChanged("UseMaxNegPWPUnsaturatedShearStrength", oldVal, value);
                }
            }
        }

        /// <summary>
        /// The cap of negative pore water pressures used in the calculations of the unsaturated shear strength, the unity is 'unit of pressure'.
        /// </summary>
        [DisplayProperty("Max. Neg. PWP Unsaturated Shear Strength", "(0, inf)", Unit.UnitType.PRESSURE, "MaxNegPWPUnsaturatedShearStrength")]
        [ToggleEnable("EnableMaxNegPWPUnsaturatedShearStrength")]
        public double MaxNegPWPUnsaturatedShearStrength
        {
            get
            { return _maxNegPWPUnsaturatedShearStrength; }
            set
            {
                // The range in the display attribute is left to the display layer; the setter only
                // skips equal values and raises the change.
                if (_maxNegPWPUnsaturatedShearStrength != value)
                {
                    var oldVal = _maxNegPWPUnsaturatedShearStrength;
                    _maxNegPWPUnsaturatedShearStrength = value;
                    RaisePropertyChanged("MaxNegPWPUnsaturatedShearStrength", oldVal, value);
                }
            }
        }

        /// <summary>
        /// Kept as its own field, so it is persisted, cloned and restored separately; in normal
        /// editing it is set through the UseMaxNegPWPUnsaturatedShearStrength setter.
        /// </summary>
        [ResettingProperty]
        public bool EnableMaxNegPWPUnsaturatedShearStrength
        {
            get { return _enableMaxNegPWPUnsaturatedShearStrength; }
            set
            {
                if (_enableMaxNegPWPUnsaturatedShearStrength != value)
                {
                    var oldVal = _enableMaxNegPWPUnsaturatedShearStrength;
                    _enableMaxNegPWPUnsaturatedShearStrength = value;
                    RaisePropertyChanged("EnableMaxNegPWPUnsaturatedShearStrength", oldVal, value);
                }
            }
        }

        /// <summary>
        /// Whether to use a cap value of degree of saturation.
        /// </summary>
        [DisplayProperty("Use Cutoff", "UseCutOff")]
        [ResettingProperty]
        public bool UseCutOff
        {
            get
            { return _useCutOff; }
            set
            {
                if (_useCutOff != value)
                {
                    var oldVal = _useCutOff;
                    _useCutOff = value;
                    // Same pairing as the pore water pressure cap: EnableCutOff follows UseCutOff,
                    // and the ToggleEnable attribute on CutOff reads it. The Enable event fires
                    // first.
                    EnableCutOff = value;
                    RaisePropertyChanged("UseCutOff", oldVal, value);
                }
            }
        }

        /// <summary>
        /// The value used to cap degree of saturation when solving the calculations from suction to degree of saturation.
        /// </summary>
        [DisplayProperty("Cutoff", "(0, inf)")]
        [ToggleEnable("EnableCutOff")]
        public double CutOff
        {
            get { return _cutOff; }
            set
            {
                if (_cutOff != value)
                {
                    var oldVal = _cutOff;
                    _cutOff = value;
                    RaisePropertyChanged("CutOff", oldVal, value);
                }
            }
        }

        /// <summary>
        /// restoreDefaults sets this directly to false alongside UseCutOff, and clone and fromXML
        /// copy it as a separate value.
        /// </summary>
        [ResettingProperty]
        public bool EnableCutOff
        {
            get { return _enableCutOff; }
            set
            {
                if (_enableCutOff != value)
                {
                    var oldVal = _enableCutOff;
                    _enableCutOff = value;
                    RaisePropertyChanged("EnableCutOff", oldVal, value);
                }
            }
        }

        /// <summary>
        /// Empirically determined fitting parameter related to water-entry value.
        /// </summary>
        [DisplayProperty("Alpha", "(0, inf)")]
        public double Alpha
        {
            get
            { return _alpha; }
            set
            {
                // Doubles are compared exactly, so any change, however small, raises the event,
                // and assigning the same value raises nothing.
                if (_alpha != value)
                {
                    var oldVal = _alpha;
                    _alpha = value;
                    RaisePropertyChanged("Alpha", oldVal, value);
                }
            }
        }

        /// <summary>
        /// Reference soil air entry suction.
        /// </summary>
        [DisplayProperty("Air Entry Suction", "[0,inf)", Unit.UnitType.PRESSURE, "AirEntrySuction")]
        public double AirEntrySuction
        {
            get
            { return _airEntrySuction; }
            set
            {
                if (_airEntrySuction != value)
                {
                    var oldVal = _airEntrySuction;
                    _airEntrySuction = value;
                    RaisePropertyChanged("AirEntrySuction", oldVal, value);
                }
            }
        }

        /// <summary>
        /// Empirically determined fitting parameter related to the suction value where the fully dried condition is reached.
        /// </summary>
        [DisplayProperty("Critical Suction", "[0,inf)", Unit.UnitType.PRESSURE, "CriticalSuction")]
        public double CriticalSuction
        {
            get
            { return _criticalSuction; }
            set
            {
                if (_criticalSuction != value)
                {
                    var oldVal = _criticalSuction;
                    _criticalSuction = value;
                    RaisePropertyChanged("CriticalSuction", oldVal, value);
                }
            }
        }

        /// <summary>
        /// The material constant which gives the reduction in the suction value from the true suction to the corresponding value which is effective in producing stress equivalence.
        /// </summary>
        [DisplayProperty("Material Parameter", "(0, inf)")]
        public double MaterialParameter
        {
            get
            { return _materialParameter; }
            set
            {
                if (_materialParameter != value)
                {
                    var oldVal = _materialParameter;
                    _materialParameter = value;
                    RaisePropertyChanged("MaterialParameter", oldVal, value);
                }
            }
        }

        /// <summary>
        /// The data type in the single effective stress calculations.
        /// </summary>
        [DisplayProperty("Tabular Values", "TabularValue")]
        [ComboProperty(typeof(SingleEffectiveStressTabularDataType))]
        [SubDialogProperty]
        [ResettingProperty]
        public SingleEffectiveStressTabularDataType TabularValue
        {
            get
            { return _tabularValue; }
            set
            {
                // Changing the selector does not move data between tables; each table keeps its
                // own points, and only the one selected at the time UpdatePoints is called is
                // replaced.
                if (_tabularValue != value)
                {
                    var oldVal = _tabularValue;
                    _tabularValue = value;
                    RaisePropertyChanged("TabularValue", oldVal, value);
                }
            }
        }

        /// <summary>
        /// Observable COllection of suction points for unsaturated material behavior
        /// </summary>
        public ObservableCollection<SESPoint> SuctionPoints
        {
            get
            {
                // Lazily recreates the table when null was assigned through the setter, so readers
                // never get null.
                if (_suctionPoints == null)
                    _suctionPoints = new ObservableCollection<SESPoint>();
                return _suctionPoints;
            }
            set
            {
                // ObservableCollection does not override Equals, so this is a reference check:
                // assigning the same instance does nothing, while a different instance, even one
                // holding equal points, replaces it. The event carries only the property name,
                // with no old or new value.
                if (_suctionPoints == null || !_suctionPoints.Equals(value))
                {
                    _suctionPoints = value;
                    RaisePropertyChanged("SuctionPoints");
                }
            }
        }

        /// <summary>
        /// Observable COllection of degree of saturation points for unsaturated material behavior
        /// </summary>
        public ObservableCollection<SESPoint> DegreeOfSaturationPoints
        {
            get
            {
                if (_degreeOfSaturationPoints == null)
                    _degreeOfSaturationPoints = new ObservableCollection<SESPoint>();
                return _degreeOfSaturationPoints;
            }
            set
            {
                if (_degreeOfSaturationPoints == null || !_degreeOfSaturationPoints.Equals(value))
                {
                    _degreeOfSaturationPoints = value;
                    RaisePropertyChanged("DegreeOfSaturationPoints");
                }
            }
        }

        /// <summary>
        /// Observable COllection of effective degree of saturation points for unsaturated material behavior
        /// </summary>
        public ObservableCollection<SESPoint> EffectiveDegreeOfSaturationPoints
        {
            get
            {
                if (_effectiveDegreeOfSaturationPoints == null)
                    _effectiveDegreeOfSaturationPoints = new ObservableCollection<SESPoint>();
                return _effectiveDegreeOfSaturationPoints;
            }
            set
            {
                if (_effectiveDegreeOfSaturationPoints == null || !_effectiveDegreeOfSaturationPoints.Equals(value))
                {
                    _effectiveDegreeOfSaturationPoints = value;
                    RaisePropertyChanged("EffectiveDegreeOfSaturationPoints");
                }
            }
        }

        /// <summary>
        /// Replaces the table selected by TabularValue with a new collection holding the given
        /// points in order, leaving the other two untouched. For example, with TabularValue
        /// DEGREE_OF_SATURATION and three points passed in, DegreeOfSaturationPoints afterwards
        /// holds those three. No change event is raised.
        /// </summary>
        public void UpdatePoints(System.Collections.Generic.IEnumerable<SESPoint> pts)
        {
            if (TabularValue == SingleEffectiveStressTabularDataType.SUCTION)
            {
                // The old collection is emptied before the field points at a new one, so any view
                // still bound to the old instance sees it empty.
                _suctionPoints.Clear();
                _suctionPoints = new ObservableCollection<SESPoint>(pts);
            }
            else if (TabularValue == SingleEffectiveStressTabularDataType.DEGREE_OF_SATURATION)
            {
                _degreeOfSaturationPoints.Clear();
                _degreeOfSaturationPoints = new ObservableCollection<SESPoint>(pts);
            }
            else if (TabularValue == SingleEffectiveStressTabularDataType.EFFECTIVE_DEGREE_OF_SATURATION)
            {
                _effectiveDegreeOfSaturationPoints.Clear();
                _effectiveDegreeOfSaturationPoints = new ObservableCollection<SESPoint>(pts);
            }
        }

        /// <summary>
        /// Builds a new object from z through the copy constructor, then overwrites every field
        /// with this instance's values and deep-copies this instance's points. The result therefore
        /// holds this object's settings but z's material, and the values copied from z are
        /// discarded.
        /// </summary>
        public UnsaturatedSoilData internal_clone(UnsaturatedSoilData z)
        {
            UnsaturatedSoilData n = new UnsaturatedSoilData(z);
            n._unsaturatedBehavior = this.UnsaturatedBehavior;
            n._singleEffectiveStress = this.SingleEffectiveStress;
            n._useMaxNegPWPUnsaturatedShearStrength = this.UseMaxNegPWPUnsaturatedShearStrength;
            n._maxNegPWPUnsaturatedShearStrength = this.MaxNegPWPUnsaturatedShearStrength;
            n._enableMaxNegPWPUnsaturatedShearStrength = this.EnableMaxNegPWPUnsaturatedShearStrength;
            n._useCutOff = this.UseCutOff;
            n._cutOff = this.CutOff;
            n._enableCutOff = this.EnableCutOff;
            n._alpha = this.Alpha;
            n._airEntrySuction = this.AirEntrySuction;
            n._criticalSuction = this.CriticalSuction;
            n._materialParameter = this.MaterialParameter;
            n._tabularValue = this.TabularValue;
            n._suctionPoints = new ObservableCollection<SESPoint>();
            foreach (SESPoint p in this.SuctionPoints)
                n._suctionPoints.Add(p.clone());
            n._degreeOfSaturationPoints = new ObservableCollection<SESPoint>();
            foreach (SESPoint p in this.DegreeOfSaturationPoints)
                n._degreeOfSaturationPoints.Add(p.clone());
            n._effectiveDegreeOfSaturationPoints = new ObservableCollection<SESPoint>();
            foreach (SESPoint p in this.EffectiveDegreeOfSaturationPoints)
                n._effectiveDegreeOfSaturationPoints.Add(p.clone());
            return n;
        }

        /// <summary>
        /// Copies every setting from z into this instance in place, without change events, without
        /// touching _material and without running RefreshUseMaxNegativePWP.
        /// </summary>
        public void clone(UnsaturatedSoilData z)
        {
            this._unsaturatedBehavior = z.UnsaturatedBehavior;
            this._singleEffectiveStress = z.SingleEffectiveStress;
            this._useMaxNegPWPUnsaturatedShearStrength = z.UseMaxNegPWPUnsaturatedShearStrength;
            this._maxNegPWPUnsaturatedShearStrength = z.MaxNegPWPUnsaturatedShearStrength;
            this._enableMaxNegPWPUnsaturatedShearStrength = z.EnableMaxNegPWPUnsaturatedShearStrength;
            this._useCutOff = z.UseCutOff;
            this._cutOff = z.CutOff;
            this._enableCutOff = z.EnableCutOff;
            this._alpha = z.Alpha;
            this._airEntrySuction = z.AirEntrySuction;
            this._criticalSuction = z.CriticalSuction;
            this._materialParameter = z.MaterialParameter;
            this._tabularValue = z.TabularValue;
            // Tables are replaced rather than cleared and refilled with cloned points, so later
            // edits to z's points do not reach this object, and views bound to the previous
            // collections no longer track it.
            this._suctionPoints = new ObservableCollection<SESPoint>();
            foreach (SESPoint p in z.SuctionPoints)
                this._suctionPoints.Add(p.clone());
            this._degreeOfSaturationPoints = new ObservableCollection<SESPoint>();
            foreach (SESPoint p in z.DegreeOfSaturationPoints)
                this._degreeOfSaturationPoints.Add(p.clone());
            this._effectiveDegreeOfSaturationPoints = new ObservableCollection<SESPoint>();
            foreach (SESPoint p in z.EffectiveDegreeOfSaturationPoints)
                this._effectiveDegreeOfSaturationPoints.Add(p.clone());
        }

        /// <summary>
        /// Resets to NONE behaviour and Bishop stress, with both caps off, every numeric parameter
        /// zero and suction as the table type. Fields are written directly, so no events fire and
        /// the hydraulic state is not refreshed. The units argument is not read.
        /// </summary>
        public void restoreDefaults(LORRAVIA.Units units)
        {
            this._unsaturatedBehavior = UnsaturatedBehaviorType.NONE;
            this._singleEffectiveStress = SingleEffectiveStressType.BISHOP;
            this._useMaxNegPWPUnsaturatedShearStrength = false;
            this._maxNegPWPUnsaturatedShearStrength = 0.0;
            // Derived from the Use flag just set, so the Use/Enable pair stays consistent, with
            // both false.
            this._enableMaxNegPWPUnsaturatedShearStrength = _useMaxNegPWPUnsaturatedShearStrength;
            this._useCutOff = false;
            this._cutOff = 0.0;
            this._enableCutOff = false;
            this._alpha = 0.0;
            this._airEntrySuction = 0.0;
            this._criticalSuction = 0.0;
            this._materialParameter = 0.0;
            this._tabularValue = SingleEffectiveStressTabularDataType.SUCTION;
            // Tables are cleared in place rather than replaced, so bound views keep their
            // instance, and each gets back the single default point.
            _suctionPoints.Clear();
            _suctionPoints.Add(new SESPoint());
            _degreeOfSaturationPoints.Clear();
            _degreeOfSaturationPoints.Add(new SESPoint());
            _effectiveDegreeOfSaturationPoints.Clear();
            _effectiveDegreeOfSaturationPoints.Add(new SESPoint());
        }

        /// <summary>
        /// Writes every field under a fixed key, with enums stored as their int values, then each
        /// point table as its own child element holding one ses_pt entry per point, in order.
        /// Returns the element passed in. The keys match those read in fromXML.
        /// </summary>
        public XObjectElement toXML(XObjectElement xUnsat, XDocumentWithMetadata xDoc)
        {
            xUnsat.Item("UnsaturatedBehavior", (int)_unsaturatedBehavior);
            xUnsat.Item("SingleEffectiveStress", (int)_singleEffectiveStress);
            xUnsat.Item("UseMaxNegPWPUnsaturatedShearStrength", _useMaxNegPWPUnsaturatedShearStrength);
            xUnsat.Item("MaxNegPWPUnsaturatedShearStrength", _maxNegPWPUnsaturatedShearStrength);
            xUnsat.Item("EnableMaxNegPWPUnsaturatedShearStrength", _enableMaxNegPWPUnsaturatedShearStrength);
            xUnsat.Item("UseCutOff", _useCutOff);
            xUnsat.Item("CutOff", _cutOff);
            xUnsat.Item("EnableCutOff", _enableCutOff);
            xUnsat.Item("Alpha", _alpha);
            xUnsat.Item("AirEntrySuction", _airEntrySuction);
            xUnsat.Item("CriticalSuction", _criticalSuction);
            xUnsat.Item("MaterialParameter", _materialParameter);
            xUnsat.Item("TabularValue", (int)_tabularValue);
            // The collection element is tagged with the ObservableCollection<SESPoint> type, and
            // each point element with the point's runtime type.
            XObjectElement xsuctionpts = new XObjectElement("SuctionPoints", typeof(ObservableCollection<SESPoint>));
            foreach (SESPoint p in SuctionPoints)
                xsuctionpts.Add(p.toXML(new XObjectElement("ses_pt", p.GetType()), xDoc));
            xUnsat.Add(xsuctionpts);
            XObjectElement xdegreeofsaturationpts = new XObjectElement("DegreeOfSaturationPoints", typeof(ObservableCollection<SESPoint>));
            foreach (SESPoint p in DegreeOfSaturationPoints)
                xdegreeofsaturationpts.Add(p.toXML(new XObjectElement("ses_pt", p.GetType()), xDoc));
            xUnsat.Add(xdegreeofsaturationpts);
            XObjectElement xeffectivedegreeofsaturationpts = new XObjectElement("EffectiveDegreeOfSaturationPoints", typeof(ObservableCollection<SESPoint>));
            foreach (SESPoint p in EffectiveDegreeOfSaturationPoints)
                xeffectivedegreeofsaturationpts.Add(p.toXML(new XObjectElement("ses_pt", p.GetType()), xDoc));
            xUnsat.Add(xeffectivedegreeofsaturationpts);
            return xUnsat;
        }

        /// <summary>
        /// Loads fields directly from the element, so no change events fire and
        /// RefreshUseMaxNegativePWP does not run.
        /// </summary>
        public void fromXML(XObjectElement xUnsat, XDocumentWithMetadata xDoc)
        {
            // Each read passes the current field value as the second argument, in the same form
            // toXML uses to write, with enums converted through int in both directions.
            _unsaturatedBehavior = (UnsaturatedBehaviorType)xUnsat.Item("UnsaturatedBehavior", (int)_unsaturatedBehavior);
            _singleEffectiveStress = (SingleEffectiveStressType)xUnsat.Item("SingleEffectiveStress", (int)_singleEffectiveStress);
            _useMaxNegPWPUnsaturatedShearStrength = xUnsat.Item("UseMaxNegPWPUnsaturatedShearStrength", _useMaxNegPWPUnsaturatedShearStrength);
            _maxNegPWPUnsaturatedShearStrength = xUnsat.Item("MaxNegPWPUnsaturatedShearStrength", _maxNegPWPUnsaturatedShearStrength);
            _enableMaxNegPWPUnsaturatedShearStrength = xUnsat.Item("EnableMaxNegPWPUnsaturatedShearStrength", _enableMaxNegPWPUnsaturatedShearStrength);
            _useCutOff = xUnsat.Item("UseCutOff", _useCutOff);
            _cutOff = xUnsat.Item("CutOff", _cutOff);
            _enableCutOff = xUnsat.Item("EnableCutOff", _enableCutOff);
            _alpha = xUnsat.Item("Alpha", _alpha);
            _airEntrySuction = xUnsat.Item("AirEntrySuction", _airEntrySuction);
            _criticalSuction = xUnsat.Item("CriticalSuction", _criticalSuction);
            _materialParameter = xUnsat.Item("MaterialParameter", _materialParameter);
            _tabularValue = (SingleEffectiveStressTabularDataType)xUnsat.Item("TabularValue", (int)_tabularValue);
            XObjectElement xsuctionpts = xUnsat.ObjectElement("SuctionPoints");
            // A table is cleared and refilled only when its element exists. When the element is
            // absent, the current points remain, such as the constructor's single default. An
            // element that exists but holds no ses_pt entries leaves the table empty.
            if (xsuctionpts != null)
            {
                _suctionPoints.Clear();
                foreach (XObjectElement xsuctionpt in xsuctionpts.ObjectElements())
                {
                    // Each point is created with the default constructor and then filled by its
                    // own fromXML before being added, so points keep their file order.
                    SESPoint suctionpt = new SESPoint();
                    suctionpt.fromXML(xsuctionpt, xDoc);
                    _suctionPoints.Add(suctionpt);
                }
            }
            XObjectElement xdegreeofsaturationpts = xUnsat.ObjectElement("DegreeOfSaturationPoints");
            if (xdegreeofsaturationpts != null)
            {
                _degreeOfSaturationPoints.Clear();
                foreach (XObjectElement xdegreeofsaturationpt in xdegreeofsaturationpts.ObjectElements())
                {
                    SESPoint degreeofsaturationpt = new SESPoint();
                    degreeofsaturationpt.fromXML(xdegreeofsaturationpt, xDoc);
                    _degreeOfSaturationPoints.Add(degreeofsaturationpt);
                }
            }
            XObjectElement xeffectivedegreeofsaturationpts = xUnsat.ObjectElement("EffectiveDegreeOfSaturationPoints");
            if (xeffectivedegreeofsaturationpts != null)
            {
                _effectiveDegreeOfSaturationPoints.Clear();
                foreach (XObjectElement xeffectivedegreeofsaturationpt in xeffectivedegreeofsaturationpts.ObjectElements())
                {
                    SESPoint effectivedegreeofsaturationpt = new SESPoint();
                    effectivedegreeofsaturationpt.fromXML(xeffectivedegreeofsaturationpt, xDoc);
                    _effectiveDegreeOfSaturationPoints.Add(effectivedegreeofsaturationpt);
                }
            }
        }

        /// <summary>
        /// Builds the displayed property tree. When the project's groundwater method is GW_NONE, it
        /// adds nothing under the root. Otherwise it adds an unsaturated node with
        /// UnsaturatedBehavior and, for single effective stress, the stress method, that method's
        /// parameters and the cutoff pair. For example, KOHGO yields UnsaturatedBehavior,
        /// SingleEffectiveStress, AirEntrySuction, CriticalSuction, MaterialParameter, UseCutOff
        /// and CutOff. BISHOP matches no branch and adds only the method and the cutoff pair. The
        /// max negative PWP properties are never added.
        /// </summary>
        public RFCPropertyTree buildTree(IStagedProject proj)
        {
            RS3Project rs3 = proj as RS3Project;
            var t = new RFCPropertyTree(this);
            if (rs3.GWSetting.Method != GWMethod.GW_NONE)
            {
                int unsatNode = t.AddNodeToRoot("Unsaturated Zone Calculations");
                // Shown whenever a groundwater method is set, whatever the current behaviour.
                t.AddNodeAsChild(unsatNode, "UnsaturatedBehavior");
                if (UnsaturatedBehavior == UnsaturatedBehaviorType.SINGLE_EFFECTIVE_STRESS)
                {
                    t.AddNodeAsChild(unsatNode, "SingleEffectiveStress");
                    if (SingleEffectiveStress == SingleEffectiveStressType.TABULAR)
                    {
                        // TABULAR shows only the table selector, which carries the
                        // SubDialogProperty attribute; no point table is added as a node here.
                        t.AddNodeAsChild(unsatNode, "TabularValue");
                    }
                    else if (SingleEffectiveStress == SingleEffectiveStressType.KHALILI)
                    {
                        t.AddNodeAsChild(unsatNode, "AirEntrySuction");
                    }
                    else if (SingleEffectiveStress == SingleEffectiveStressType.AITCHISON)
                    {
                        t.AddNodeAsChild(unsatNode, "Alpha");
                        t.AddNodeAsChild(unsatNode, "AirEntrySuction");
                    }
                    else if (SingleEffectiveStress == SingleEffectiveStressType.KOHGO)
                    {
                        t.AddNodeAsChild(unsatNode, "AirEntrySuction");
                        t.AddNodeAsChild(unsatNode, "CriticalSuction");
                        t.AddNodeAsChild(unsatNode, "MaterialParameter");
                    }

                    // Added for every stress method, including TABULAR and BISHOP; whether CutOff
                    // can be edited follows EnableCutOff through its ToggleEnable attribute.
                    t.AddNodeAsChild(unsatNode, "UseCutOff");
                    t.AddNodeAsChild(unsatNode, "CutOff");
                }
            }
            return t;
        }

        /// <summary>
        /// Syncs the owning material's hydraulic max negative pore water pressure controls with the
        /// behaviour. Under single effective stress, the hydraulic cap is switched off, zeroed, and
        /// both its controls are disabled. Otherwise its checkbox is re-enabled and the value field
        /// is enabled only if the checkbox is ticked; the value zeroed earlier is not put back.
        /// </summary>
        internal void RefreshUseMaxNegativePWP()
        {
            if (_unsaturatedBehavior == UnsaturatedBehaviorType.SINGLE_EFFECTIVE_STRESS)
            {
                _material.Hydraulic.UseMaxNegativePWP = false;
                _material.Hydraulic.MaxNegativePWP = 0.0;
                _material.Hydraulic.EnableUseMaxNegativePWP = false;
                _material.Hydraulic.EnableMaxNegativePWP = false;
            }
            else
            {
                _material.Hydraulic.EnableUseMaxNegativePWP = true;
                _material.Hydraulic.EnableMaxNegativePWP = _material.Hydraulic.UseMaxNegativePWP;
            }
        }
    }
}
