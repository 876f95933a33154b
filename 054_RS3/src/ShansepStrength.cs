/*
 * Holds the inputs of a SHANSEP material strength, the relation τ = A + σ'v·S·(OCR)^m, with peak
 * and residual sets of A, S and M, optional caps on shear and tensile strength, a stress-history
 * choice and two point tables. Values arrive through the property setters, restoreDefaults,
 * internal_clone or fromXML. They leave through toXML, and ConvertToUnit rescales the
 * pressure-valued ones when the unit system changes. buildTree and AllowedEntries read the flags
 * and the stress-history choices on every call to decide which inputs and table entries are
 * offered, so changing a flag changes what they return next time.
 */
#region

using LORRAVIA;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

#endregion

namespace RS3
{
    public class ShansepStrength : MaterialStrength
    {
        #region Fields

        /// <summary>
        /// Switches exposed as properties; UseMaxShearStrength and UseTensileStrength also decide
        /// whether buildTree lists the cap values in both the peak and the residual group.
        /// </summary>
        private bool _useMaterialDependantStress;
        private bool _useMaxShearStrength;
        private bool _useTensileStrength;

        /// <summary>
        /// Peak values and their Res (residual) counterparts. A, shear strength and tensile
        /// strength are pressures rescaled by ConvertToUnit, while S and M are unitless and stay as
        /// stored.
        /// </summary>
        private double _aParameter;
        private double _aParameterRes;
        private double _sParameter;
        private double _sParameterRes;
        private double _mParameter;
        private double _mParameterRes;
        private double _shearStrength;
        private double _shearStrengthRes;
        private double _tensileStrength;
        private double _tensileStrengthRes;
        /// <summary>
        /// Unitless and left alone by ConvertToUnit; toXML and fromXML carry it, but buildTree does
        /// not list it.
        /// </summary>
        private double _constant;
        /// <summary>
        /// Together these two pick the pair of entries that AllowedEntries returns.
        /// </summary>
        private eStressHistoryType _stressHistoryType;
        private eStressHistoryTypeMethod _stressHistoryTypeMethod;

        /// <summary>
        /// Point tables; internal_clone copies them item by item, and toXML writes each point as
        /// its own child element.
        /// </summary>
        private DelayedObservableCollection<SHANSEPPoints> _dataPoints;
        private ObservableCollection<ShansepVerticalStressPoints> _verticalStressPoints;
        /// <summary>
        /// Scratch list that the AllowedEntries getter empties and refills on every read.
        /// </summary>
        private List<String> _allowedEntries;

        #endregion

        #region Constructor

        /// <summary>
        /// Creates empty collections so both table properties are non-null before restoreDefaults
        /// or fromXML runs; the numeric fields keep their zero defaults until then.
        /// </summary>
        public ShansepStrength(MaterialData m) : base(m)
        {
            VerticalStressPoints = new ObservableCollection<ShansepVerticalStressPoints>();
            DataPoints = new DelayedObservableCollection<SHANSEPPoints>();
            _allowedEntries = new List<string>();
        }

        #endregion

        #region Methods & Functions




        /// <summary>
        /// Internal Copy Constructor
        /// </summary>
        /// <param name="m"></param>
        /// <returns></returns>
        public override MaterialStrength internal_clone(MaterialData m)
        {
            // The copy starts with empty collections from the constructor, then every value is
            // copied through the public setters, so any change notifications fire on the copy, not
            // on this object.
            ShansepStrength ans = new ShansepStrength(m);

            ans.UseMaterialDependantStress = UseMaterialDependantStress;
            // Each vertical stress point is cloned rather than shared, so editing a point in the
            // copy leaves this object's point unchanged.
            ans.VerticalStressPoints = new ObservableCollection<ShansepVerticalStressPoints>();
            foreach (ShansepVerticalStressPoints vsp in VerticalStressPoints)
            {
                ans.VerticalStressPoints.Add(vsp.clone());
            }
            ans.UseMaxShearStrength = UseMaxShearStrength;
            ans.UseTensileStrength = UseTensileStrength;

            ans.AParameter = AParameter;
            ans.SParameter = SParameter;
            ans.MParameter = MParameter;
            ans.ShearStrength = ShearStrength;
            ans.TensileStrength = TensileStrength;
            ans.AParameterRes = AParameterRes;
            ans.SParameterRes = SParameterRes;
            ans.MParameterRes = MParameterRes;
            ans.ShearStrengthRes = ShearStrengthRes;
            ans.TensileStrengthRes = TensileStrengthRes;

            ans.StressHistoryType = StressHistoryType;
            ans.StressHistoryTypeMethod = StressHistoryTypeMethod;

            ans.Constant = Constant;

            // Same per-item copy for the data point table, keeping the point order.
            ans.DataPoints = new DelayedObservableCollection<SHANSEPPoints>();
            foreach (SHANSEPPoints dp in DataPoints)
            {
                ans.DataPoints.Add(dp.clone());
            }

            // Passes this object's unsaturated-soil settings to the clone method of the new
            // instance's own UnsaturatedSoil object.
            ans.UnsaturatedSoil.clone(UnsaturatedSoil);

            return ans;
        }

        public override void restoreDefaults(Units units)
        {
            // Pressure defaults go through units.convert_pressure so they are expressed in the
            // given unit system, while S = 0.4 and M = 0.8 are unitless and set directly.
            IsPlastic = false;
            UseMaterialDependantStress = false;
            VerticalStressPoints = new ObservableCollection<ShansepVerticalStressPoints>();
            UseMaxShearStrength = false;
            UseTensileStrength = false;

            AParameter = units.convert_pressure(0, 1);
            SParameter = 0.400;
            MParameter = 0.800;
            // The maximum shear strength starts at 1e100 before conversion, a magnitude far beyond
            // any realistic stress; the residual cap below uses the same value.
            ShearStrength = units.convert_pressure(1e100, 0);
            TensileStrength = units.convert_pressure(0, 1);
            AParameterRes = units.convert_pressure(0, 1);
            SParameterRes = 0.400;
            MParameterRes = 0.800;
            ShearStrengthRes = units.convert_pressure(1e100, 0);
            TensileStrengthRes = units.convert_pressure(0, 1);
            StressHistoryType = eStressHistoryType.OVERCONSOLIDATION_RATIO;
            StressHistoryTypeMethod = eStressHistoryTypeMethod.DEPTH;
            // Assigns the field directly, so, unlike VerticalStressPoints above, no DataPoints
            // change notification is raised; the table starts with ten new default points.
            _dataPoints = new DelayedObservableCollection<SHANSEPPoints>();
            for (int i = 0; i < 10; i++)
            {
                _dataPoints.Add(new SHANSEPPoints());
            }

            Constant = 0.0;
            _allowedEntries = new List<string>();

            UnsaturatedSoil.restoreDefaults(units);
        }

        public override XObjectElement toXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
        {
            // The base class writes its shared data into the same element first. The SHANSEP
            // values follow under fixed keys that fromXML must read back with identical spelling.
            // The key UseMaterialDependentStress is spelled differently from the property name and
            // must keep that spelling for saved files to load.
            base.toXML(xStrength, xDoc);
            //Then, add shansep-specific data
            xStrength.Item("UseMaterialDependentStress", _useMaterialDependantStress);
            xStrength.Item("UseMaxShearStrength", _useMaxShearStrength);
            xStrength.Item("UseTensileStrength", _useTensileStrength);
            xStrength.Item("AParameter", _aParameter);
            xStrength.Item("SParameter", _sParameter);
            xStrength.Item("MParameter", _mParameter);
            xStrength.Item("ShearStrength", _shearStrength);
            xStrength.Item("TensileStrength", _tensileStrength);
            xStrength.Item("AParameterRes", _aParameterRes);
            xStrength.Item("SParameterRes", _sParameterRes);
            xStrength.Item("MParameterRes", _mParameterRes);
            xStrength.Item("ShearStrengthRes", _shearStrengthRes);
            xStrength.Item("TensileStrengthRes", _tensileStrengthRes);
            xStrength.Item("StressHistoryType", _stressHistoryType);
            xStrength.Item("StressHistoryTypeMethod", _stressHistoryTypeMethod);
            xStrength.Item("Constant", _constant);
            //For data points, treat like an array
            XObjectElement xDataPoints = new XObjectElement("DataPoints", typeof(ObservableCollection<SHANSEPPoints>));
            foreach (SHANSEPPoints dp in DataPoints)
            {
                xDataPoints.Add(dp.toXML(new XObjectElement("one_data_point", dp.GetType()), xDoc));
            }
            xStrength.Add(xDataPoints);

            // Vertical stress points get the same layout, under VerticalStressPoints with
            // one_vertical_stress_point children.
            XObjectElement xVerticalStressPoints = new XObjectElement("VerticalStressPoints", typeof(ObservableCollection<ShansepVerticalStressPoints>));
            foreach (ShansepVerticalStressPoints vsp in VerticalStressPoints)
            {
                xVerticalStressPoints.Add(vsp.toXML(new XObjectElement("one_vertical_stress_point", vsp.GetType()), xDoc));
            }
            xStrength.Add(xVerticalStressPoints);
            return xStrength;
        }

        public override void fromXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
        {
            // Reads the base data first, then each value by the same key toXML used, passing the
            // current field value as the second argument.
            base.fromXML(xStrength, xDoc);
            //Then, read shansep-specific data
            _useMaterialDependantStress = xStrength.Item("UseMaterialDependentStress", _useMaterialDependantStress);
            _useMaxShearStrength = xStrength.Item("UseMaxShearStrength", _useMaxShearStrength);
            _useTensileStrength = xStrength.Item("UseTensileStrength", _useTensileStrength);
            _aParameter = xStrength.Item("AParameter", _aParameter);
            _sParameter = xStrength.Item("SParameter", _sParameter);
            _mParameter = xStrength.Item("MParameter", _mParameter);
            _shearStrength = xStrength.Item("ShearStrength", _shearStrength);
            _tensileStrength = xStrength.Item("TensileStrength", _tensileStrength);
            _aParameterRes = xStrength.Item("AParameterRes", _aParameterRes);
            _sParameterRes = xStrength.Item("SParameterRes", _sParameterRes);
            _mParameterRes = xStrength.Item("MParameterRes", _mParameterRes);
            _shearStrengthRes = xStrength.Item("ShearStrengthRes", _shearStrengthRes);
            _tensileStrengthRes = xStrength.Item("TensileStrengthRes", _tensileStrengthRes);
            _stressHistoryType = xStrength.Item("StressHistoryType", _stressHistoryType);
            _stressHistoryTypeMethod = xStrength.Item("StressHistoryTypeMethod", _stressHistoryTypeMethod);
            _constant = xStrength.Item("Constant", _constant);
            //Get point data, which is array like
            _dataPoints = new DelayedObservableCollection<SHANSEPPoints>();
            XObjectElement xDataPoints = xStrength.ObjectElement("DataPoints");
            if (xDataPoints != null)
            {
                // Every child element is read as a point whatever its name, in document order.
                foreach (XObjectElement p in xDataPoints.ObjectElements())
                {
                    SHANSEPPoints dp = new SHANSEPPoints();
                    dp.fromXML(p, xDoc);
                    _dataPoints.Add(dp);
                }
            }
            // Same replace-then-fill rule for the vertical stress points, which end up empty when
            // their element is missing.
            _verticalStressPoints = new ObservableCollection<ShansepVerticalStressPoints>();
            //Get point data, which is array like
            XObjectElement xVerticalStressPoints = xStrength.ObjectElement("VerticalStressPoints");
            if (xVerticalStressPoints != null)
            {
                foreach (XObjectElement p in xVerticalStressPoints.ObjectElements())
                {
                    ShansepVerticalStressPoints dp = new ShansepVerticalStressPoints();
                    dp.fromXML(p, xDoc);
                    _verticalStressPoints.Add(dp);
                }
            }
        }

        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            // Only the six pressure-valued fields are rescaled, all with the same
            // SpecialConversions call. S, M, Constant and the stress-history choices keep their
            // values.
            _aParameter = Units.SpecialConversions(_aParameter, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
            _shearStrength = Units.SpecialConversions(_shearStrength, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
            _tensileStrength = Units.SpecialConversions(_tensileStrength, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);

            _aParameterRes = Units.SpecialConversions(_aParameterRes, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
            _shearStrengthRes = Units.SpecialConversions(_shearStrengthRes, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
            _tensileStrengthRes = Units.SpecialConversions(_tensileStrengthRes, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);

            // Each data point converts its own values; the vertical stress points are not passed
            // through here.
            foreach (var pts in _dataPoints)
            {
                pts.ConvertToUnit(oldUnit, newUnit);
            }
        }
        #endregion

        #region Properties

        #region Inherited Properties

        /// <summary>
        /// LaTeX text of the relation the peak parameters feed. With A = 0, S = 0.4, m = 0.8, OCR =
        /// 2 and σ'v = 100, it gives τ = 100·0.4·2^0.8 ≈ 100·0.4·1.741 ≈ 69.6.
        /// </summary>
        public override string Formula => @"\tau = A + \sigma'_{v}S\left(OCR\right)^{m}";

        public override bool IsPlastic
        {
            get => base.IsPlastic;
            set
            {
                // Unlike the other setters, this one raises IsPlastic on every assignment, even
                // for an unchanged value, and without old and new values; buildTree shows the
                // residual group only while IsPlastic is true.
                base.IsPlastic = value;
                RaisePropertyChanged("IsPlastic");
            }
        }

        #endregion


        [ResettingProperty]
        [SubDialogProperty]
        [DisplayProperty("Use Material Dependant Stress", "UseMaterialDependantStress")]
        public bool UseMaterialDependantStress
        {
            get => _useMaterialDependantStress;
            set
            {
                // Like every setter below, it stores the value and raises a change carrying the
                // old and new values only when the value differs, so reassigning the same value is
                // silent.
                if (_useMaterialDependantStress != value)
                {
                    var oldVal = _useMaterialDependantStress;
                    _useMaterialDependantStress = value;
                    RaisePropertyChanged("UseMaterialDependantStress", oldVal, value);
                }
            }
        }

        /// <summary>
        /// While true, buildTree lists ShearStrength, and also ShearStrengthRes when the material
        /// is plastic.
        /// </summary>
        [ResettingProperty]
        [DisplayProperty("Use Max Shear Strength", "UseMaxShearStrength")]
        public bool UseMaxShearStrength
        {
            get => _useMaxShearStrength;
            set
            {
                if (_useMaxShearStrength != value)
                {
                    var oldVal = _useMaxShearStrength;
                    _useMaxShearStrength = value;
                    RaisePropertyChanged("UseMaxShearStrength", oldVal, value);
                }
            }
        }

        /// <summary>
        /// While true, buildTree lists TensileStrength, and also TensileStrengthRes when the
        /// material is plastic.
        /// </summary>
        [ResettingProperty]
        [DisplayProperty("Use Tensile Strength", "UseTensileStrength")]
        public bool UseTensileStrength
        {
            get => _useTensileStrength;
            set
            {
                if (_useTensileStrength != value)
                {
                    var oldVal = _useTensileStrength;
                    _useTensileStrength = value;
                    RaisePropertyChanged("UseTensileStrength", oldVal, value);
                }
            }
        }


        /// <summary>
        /// A pressure rescaled by ConvertToUnit; the setter itself stores any double without
        /// checking it against the [0,inf) range shown in the attribute.
        /// </summary>
        [DisplayProperty("A Parameter", "[0,inf)", Unit.UnitType.PRESSURE, "AParameter")]
        public double AParameter
        {
            get => _aParameter;
            set
            {
                if (_aParameter != value)
                {
                    var oldVal = _aParameter;
                    _aParameter = value;
                    RaisePropertyChanged("AParameter", oldVal, value);
                }
            }
        }

        [DisplayProperty("Residual A Parameter", "[0,inf)", Unit.UnitType.PRESSURE, "AParameterRes")]
        public double AParameterRes
        {
            get => _aParameterRes;
            set
            {
                if (_aParameterRes != value)
                {
                    var oldVal = _aParameterRes;
                    _aParameterRes = value;
                    RaisePropertyChanged("AParameterRes", oldVal, value);
                }
            }
        }


        /// <summary>
        /// Unitless factor on the effective vertical stress in Formula; it defaults to 0.4 and is
        /// not unit-converted.
        /// </summary>
        [DisplayProperty("S Parameter", "[0,inf)", Unit.UnitType.UNITLESS, "SParameter")]
        public double SParameter
        {
            get => _sParameter;
            set
            {
                if (_sParameter != value)
                {
                    var oldVal = _sParameter;
                    _sParameter = value;
                    RaisePropertyChanged("SParameter", oldVal, value);
                }
            }
        }

        [DisplayProperty("Residual S Parameter", "[0,inf)", Unit.UnitType.UNITLESS, "SParameterRes")]
        public double SParameterRes
        {
            get => _sParameterRes;
            set
            {
                if (_sParameterRes != value)
                {
                    var oldVal = _sParameterRes;
                    _sParameterRes = value;
                    RaisePropertyChanged("SParameterRes", oldVal, value);
                }
            }
        }


        /// <summary>
        /// Unitless exponent on OCR in Formula; it defaults to 0.8.
        /// </summary>
        [DisplayProperty("M Parameter", "[0,inf)", Unit.UnitType.UNITLESS, "MParameter")]
        public double MParameter
        {
            get => _mParameter;
            set
            {
                if (_mParameter != value)
                {
                    var oldVal = _mParameter;
                    _mParameter = value;
                    RaisePropertyChanged("MParameter", oldVal, value);
                }
            }
        }

        [DisplayProperty("Residual M Parameter", "[0,inf)", Unit.UnitType.UNITLESS, "MParameterRes")]
        public double MParameterRes
        {
            get => _mParameterRes;
            set
            {
                if (_mParameterRes != value)
                {
                    var oldVal = _mParameterRes;
                    _mParameterRes = value;
                    RaisePropertyChanged("MParameterRes", oldVal, value);
                }
            }
        }


        /// <summary>
        /// Cap value shown by buildTree only while UseMaxShearStrength is true; it defaults to
        /// 1e100 converted to the current pressure unit.
        /// </summary>
        [DisplayProperty("Maximum Shear Strength", "[0,inf)", Unit.UnitType.PRESSURE, "ShearStrength")]
        public double ShearStrength
        {
            get => _shearStrength;
            set
            {
                if (_shearStrength != value)
                {
                    var oldVal = _shearStrength;
                    _shearStrength = value;
                    RaisePropertyChanged("ShearStrength", oldVal, value);
                }
            }
        }


        [DisplayProperty("Residual Shear Strength", "[0,inf)", Unit.UnitType.PRESSURE, "ShearStrengthRes")]
        public double ShearStrengthRes
        {
            get => _shearStrengthRes;
            set
            {
                if (_shearStrengthRes != value)
                {
                    var oldVal = _shearStrengthRes;
                    _shearStrengthRes = value;
                    RaisePropertyChanged("ShearStrengthRes", oldVal, value);
                }
            }
        }


        [DisplayProperty("Peak Tensile Strength", "[0,inf)", Unit.UnitType.PRESSURE, "TensileStrength")]
        public double TensileStrength
        {
            get => _tensileStrength;
            set
            {
                if (_tensileStrength != value)
                {
                    var oldVal = _tensileStrength;
                    _tensileStrength = value;
                    RaisePropertyChanged("TensileStrength", oldVal, value);
                }
            }
        }


        [DisplayProperty("Residual Tensile Strength", "[0,inf)", Unit.UnitType.PRESSURE, "TensileStrengthRes")]
        public double TensileStrengthRes
        {
            get => _tensileStrengthRes;
            set
            {
                if (_tensileStrengthRes != value)
                {
                    var oldVal = _tensileStrengthRes;
                    _tensileStrengthRes = value;
                    RaisePropertyChanged("TensileStrengthRes", oldVal, value);
                }
            }
        }


        /// <summary>
        /// The only parameter whose display range includes negative values; it defaults to 0.
        /// </summary>
        [DisplayProperty("Stress History Constant", "(-inf,inf)", Unit.UnitType.UNITLESS, "Constant")]
        public double Constant
        {
            get => _constant;
            set
            {
                if (_constant != value)
                {
                    var oldVal = _constant;
                    _constant = value;
                    RaisePropertyChanged("Constant", oldVal, value);
                }
            }
        }

        /// <summary>
        /// OVERCONSOLIDATION_RATIO selects the OverconsolidationRatio entry in AllowedEntries, and
        /// any other value selects Pc; this is the only stress-history input buildTree lists.
        /// </summary>
        [ResettingProperty]
        [ComboProperty(typeof(eStressHistoryType))]
        [DisplayProperty("Stress History Type", "StressHistoryType")]
        [SubDialogProperty]
        public eStressHistoryType StressHistoryType
        {
            get => _stressHistoryType;
            set
            {
                if (_stressHistoryType != value)
                {
                    var oldVal = _stressHistoryType;
                    _stressHistoryType = value;
                    RaisePropertyChanged("StressHistoryType", oldVal, value);
                }
            }
        }

        /// <summary>
        /// ELEVATION selects the Elevation entry in AllowedEntries, and any other value selects
        /// Depth; restoreDefaults sets DEPTH.
        /// </summary>
        [ComboProperty(typeof(eStressHistoryTypeMethod))]
        [DisplayProperty("Stress History Type", "StressHistoryTypeMethod")]
        public eStressHistoryTypeMethod StressHistoryTypeMethod
        {
            get => _stressHistoryTypeMethod;
            set
            {
                if (_stressHistoryTypeMethod != value)
                {
                    var oldVal = _stressHistoryTypeMethod;
                    _stressHistoryTypeMethod = value;
                    RaisePropertyChanged("StressHistoryTypeMethod", oldVal, value);
                }
            }
        }


        public DelayedObservableCollection<SHANSEPPoints> DataPoints
        {
            get => _dataPoints;
            set
            {
                // Compared by reference: assigning a different collection raises a change, while
                // adding or removing points in the current one does not pass through this setter.
                if (_dataPoints != value)
                {
                    var oldVal = _dataPoints;
                    _dataPoints = value;
                    RaisePropertyChanged("DataPoints", oldVal, value);
                }
            }
        }

        [DisplayProperty("Residual Tensile Strength", "VerticalStressPoints")]
        public ObservableCollection<ShansepVerticalStressPoints> VerticalStressPoints
        {
            get => _verticalStressPoints;
            set
            {
                // Compared by reference like DataPoints; the points keep their factors unchanged
                // through ConvertToUnit.
                if (_verticalStressPoints != value)
                {
                    var oldVal = _verticalStressPoints;
                    _verticalStressPoints = value;
                    RaisePropertyChanged("VerticalStressPoints", oldVal, value);
                }
            }
        }

        /// <summary>
        /// Rebuilt on every read from the two stress-history choices and returned as the same list
        /// instance, so a caller holding an earlier result sees it change on the next read.
        /// ELEVATION with OVERCONSOLIDATION_RATIO yields the Elevation then OverconsolidationRatio
        /// entries; DEPTH with any other history type yields Depth then Pc. The setter only swaps
        /// the backing list, which the next read clears and refills.
        /// </summary>
        public List<String> AllowedEntries
        {
            get
            {
                _allowedEntries.Clear();
                if (_stressHistoryTypeMethod == eStressHistoryTypeMethod.ELEVATION)
                {
                    _allowedEntries.AddDisplayNameToList(typeof(SHANSEPPoints), "Elevation");
                }
                else
                {
                    _allowedEntries.AddDisplayNameToList(typeof(SHANSEPPoints), "Depth");
                }
                if (_stressHistoryType == eStressHistoryType.OVERCONSOLIDATION_RATIO)
                {
                    _allowedEntries.AddDisplayNameToList(typeof(SHANSEPPoints), "OverconsolidationRatio");
                }
                else
                {
                    _allowedEntries.AddDisplayNameToList(typeof(SHANSEPPoints), "Pc");
                }

                return _allowedEntries;
            }
            set => _allowedEntries = value;
        }
        #endregion

        #region Model Tree Override

        public override RFCPropertyTree buildTree(IStagedProject proj)
        {
            // Returns a tree holding only its root when proj is not an RS3Project. Otherwise the
            // root gets the four switches, a Peak Strength group, a Residual Strength group only
            // while IsPlastic, a Stress History group and the unsaturated-soil subtree, in that
            // order.
            RS3Project proj_ = proj as RS3Project;
            RFCPropertyTree ans = new RFCPropertyTree(this);

            if (proj_ != null)
            {
                ans.AddNodeToRoot("IsPlastic");
                ans.AddNodeToRoot("UseMaterialDependantStress");
                ans.AddNodeToRoot("UseMaxShearStrength");
                ans.AddNodeToRoot("UseTensileStrength");

                var iPeak = ans.AddNodeToRoot("Peak Strength");
                ans.AddNodeAsChild(iPeak, "AParameter");
                ans.AddNodeAsChild(iPeak, "SParameter");
                ans.AddNodeAsChild(iPeak, "MParameter");
                // The optional caps appear only when their flags are on, and the residual group
                // repeats the same checks.
                if (UseMaxShearStrength)
                {
                    ans.AddNodeAsChild(iPeak, "ShearStrength");
                }
                if (UseTensileStrength)
                {
                    ans.AddNodeAsChild(iPeak, "TensileStrength");
                }
                if (IsPlastic)
                {
                    var iRes = ans.AddNodeToRoot("Residual Strength");
                    ans.AddNodeAsChild(iRes, "AParameterRes");
                    ans.AddNodeAsChild(iRes, "SParameterRes");
                    ans.AddNodeAsChild(iRes, "MParameterRes");
                    if (UseMaxShearStrength)
                    {
                        ans.AddNodeAsChild(iRes, "ShearStrengthRes");
                    }
                    if (UseTensileStrength)
                    {
                        ans.AddNodeAsChild(iRes, "TensileStrengthRes");
                    }
                    // UseSSR is offered only when the project's strength-reduction setting is on
                    // and CanSSR allows it for this material.
                    if (proj_.SSRSetting.SRF_is_on && this.CanSSR())
                    { 
                        ans.AddNodeAsChild(iRes, "UseSSR"); 
                    }
                }
                // Only StressHistoryType goes into this group; StressHistoryTypeMethod and
                // Constant are not added to the tree.
                var iStress = ans.AddNodeToRoot("Stress History");
                ans.AddNodeAsChild(iStress, "StressHistoryType");
                ans.AddSubTreeToRoot(this.UnsaturatedSoil.buildTree(proj));
            }
            return ans;
        }

        #endregion
    }
}
