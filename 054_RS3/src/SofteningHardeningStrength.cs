/*
 * Holds the inputs of a softening–hardening plastic strength: peak tensile strength, friction
 * angle, cohesion and dilation, cone and cap hardening settings, an initial mean stress, and three
 * tabulated point lists for friction angle, cohesion and mean stress. Each scalar property raises
 * a change notification carrying the old and new value, and only when the value actually changes;
 * fromXML bypasses this by writing the backing fields directly. The *AtStage methods return the
 * stored value, scaled by the material's stage factor when the stage is staged. copyFrom and
 * internal_clone deep-copy the point lists by cloning each point. restoreDefaults leaves one point
 * per list, while the lazy list getters start with five.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;

using LORRAVIA;
using System.Linq;

namespace RS3
{
    public class SofteningHardeningStrength : MaterialStrength, IPlasticStrengthOnly
    {
        #region Fields
        /// <summary>
        /// Backing fields for the properties below. fromXML assigns them directly, and toXML reads
        /// them directly.
        /// </summary>
        private double _tensileStrength;
        private double _frictionAngle;
        private double _cohesion;
        private CapType _cap;
        private double _initialMeanStress;
        private double _lambdaKappa;
        private double _dilationAngle;
        private double _hardeningProperty;
        private bool _capIsExponential;
        private bool _coneIsHardening;
        private bool _coneIsCompactDilation;

        /// <summary>
        /// Created on first access by the list getters, not in the constructor.
        /// </summary>
        private ObservableCollection<FrictionAnglePoint> _frictionAnglePoints;
        private ObservableCollection<CohesionPoint> _cohesionPoints;
        private ObservableCollection<MeanStressPoint> _meanStressPoints;

        #endregion Fields

        #region MaterialStrength Overrides

        #region MaterialData Interface
        /// <summary>
        /// Leaves every scalar at zero or false and the lists unset; restoreDefaults or fromXML
        /// supplies the working values.
        /// </summary>
        public SofteningHardeningStrength(MaterialData m)
            : base(m)
        {
        }

        /// <summary>
        /// Assigns the values of the temp material to this instance. 
        /// </summary>
        /// <param name="temp">the donating MatertialStrength instance</param>
        public override void copyFrom(MaterialStrength temp)
        {
            // A donor of any other type is ignored, and this instance stays unchanged.
            if (temp is SofteningHardeningStrength)
            {
                SofteningHardeningStrength donor = temp as SofteningHardeningStrength;
                // Scalars go through the setters, so each value that differs from the current one
                // raises its own notification.
                TensileStrength = donor.TensileStrength;
                FrictionAngle = donor.FrictionAngle;
                Cohesion = donor.Cohesion;
                IsPlastic = donor.IsPlastic;
                Cap = donor.Cap;
                LambdaKappa = donor.LambdaKappa;
                InitialMeanStress = donor.InitialMeanStress;
                HardeningProperty = donor.HardeningProperty;
                DilationAngle = donor.DilationAngle;
                CapIsExponential = donor.CapIsExponential;
                ConeIsHardening = donor.ConeIsHardening;
                ConeIsCompactDilation = donor.ConeIsCompactDilation;

                // Lists are cleared and refilled in place rather than replaced, so anything bound
                // to these collections keeps the same instances. Each point is cloned, so the two
                // strengths share no point objects.
                FrictionAnglePoints.Clear();
                foreach (FrictionAnglePoint p in donor.FrictionAnglePoints)
                {
                    FrictionAnglePoints.Add(p.clone());
                }
                CohesionPoints.Clear();
                foreach (CohesionPoint p in donor.CohesionPoints)
                {
                    CohesionPoints.Add(p.clone());
                }
                MeanStressPoints.Clear();
                foreach (MeanStressPoint p in donor.MeanStressPoints)
                {
                    MeanStressPoints.Add(p.clone());
                }
                // Fills this instance's unsaturated soil data from the donor's.
                UnsaturatedSoil.clone(donor.UnsaturatedSoil);
            }
        }

        /// <summary>
        /// Builds a new strength bound to m with the same scalar settings, cloned point lists and
        /// copied unsaturated soil data.
        /// </summary>
        public override MaterialStrength internal_clone(MaterialData m)
        {
            var result = new SofteningHardeningStrength(m);
            result.TensileStrength = TensileStrength;
            result.FrictionAngle = FrictionAngle;
            result.Cohesion = Cohesion;
            result.Cap = Cap;
            result.LambdaKappa = LambdaKappa;
            result.InitialMeanStress = InitialMeanStress;
            result.HardeningProperty = HardeningProperty;
            result.DilationAngle = DilationAngle;
            result.CapIsExponential = CapIsExponential;
            result.ConeIsHardening = ConeIsHardening;
            result.ConeIsCompactDilation = ConeIsCompactDilation;

            // The new instance's lazy getters first create five default points; Clear removes them
            // before the clones go in, so the copy ends with exactly the source's point count,
            // including zero.
            result.FrictionAnglePoints.Clear();
            foreach (FrictionAnglePoint p in FrictionAnglePoints)
            {
                result.FrictionAnglePoints.Add(p.clone());
            }
            result.CohesionPoints.Clear();
            foreach (CohesionPoint p in CohesionPoints)
            {
                result.CohesionPoints.Add(p.clone());
            }
            result.MeanStressPoints.Clear();
            foreach (MeanStressPoint p in MeanStressPoints)
            {
                result.MeanStressPoints.Add(p.clone());
            }
            result.UnsaturatedSoil.clone(UnsaturatedSoil);

            return result;
        }

        /// <summary>
        /// Restore Default Values to the referenced parameters
        /// This function restores defaults to the following properties
        /// Cohesion
        /// IsPlastic
        /// TensileStrength
        /// FrictionAngle
        /// Cap
        /// InitialMeanStress
        /// HardeningProperty
        /// DilationAngle
        /// LambdaKappa
        /// CapIsExponential
        /// ConeIsHardening
        /// ConeIsCompactDilation
        /// FrictionAnglePoints
        /// CohesionPoints
        /// MeanStressPoints
        /// </summary>
        /// <param name="units"></param>
        public override void restoreDefaults(Units units)
        {
            // UseLargeDefaults selects the cohesion default: 10.5 in the large case or 0.0105
            // otherwise, each passed through convert_pressure for the given units.
            if (units.UseLargeDefaults)
            {
                Cohesion = units.convert_pressure(10.5, 1);
            }
            else
            {
                Cohesion = units.convert_pressure(.0105, 4);
            }
            // All resets go through the setters, so each field that changes raises a notification.
            IsPlastic = false;
            TensileStrength = units.convert_pressure(0.0, 1);
            FrictionAngle = 35.0;
            Cap = CapType.NONE;
            InitialMeanStress = units.convert_pressure(1.0, 1);
            LambdaKappa = 0.0;
            HardeningProperty = .005;
            DilationAngle = 0.0;
            CapIsExponential = true;
            ConeIsHardening = true;
            ConeIsCompactDilation = true;

            // Reading the property first guarantees that the backing field exists, which makes the
            // later Add through the field valid. Each list ends with exactly one default point,
            // not the five the lazy getters create.
            FrictionAnglePoints.Clear();
            _frictionAnglePoints.Add(new FrictionAnglePoint());

            CohesionPoints.Clear();
            _cohesionPoints.Add(new CohesionPoint());

            MeanStressPoints.Clear();
            _meanStressPoints.Add(new MeanStressPoint());

            UnsaturatedSoil.restoreDefaults(units);
        }

        #endregion MaterialData Interface

        #region Persistence

        /// <summary>
        /// Stores the scalar fields with Cap as its integer value. Then, for each list, it writes a
        /// count item followed by a node holding one child element per point, each tagged with the
        /// point's runtime type.
        /// </summary>
        public override XObjectElement toXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
        {
            base.toXML(xStrength, xDoc);
            xStrength.Item("TensileStrength", _tensileStrength);
            xStrength.Item("FrictionAngle", _frictionAngle);
            xStrength.Item("Cohesion", _cohesion);
            xStrength.Item("Cap", (int)_cap);
            xStrength.Item("InitialMeanStress", _initialMeanStress);
            xStrength.Item("LambdaKappa", _lambdaKappa);
            xStrength.Item("HardeningProperty", _hardeningProperty);
            xStrength.Item("DilationAngle", _dilationAngle);
            xStrength.Item("CapIsExponential", _capIsExponential);
            xStrength.Item("ConeIsHardening", _coneIsHardening);
            xStrength.Item("ConeIsCompactDilation", _coneIsCompactDilation);

            xStrength.Item("FrictionAnglePointsCount", FrictionAnglePoints.Count);
            var aNode = new XObjectElement("FrictionAnglePoints", typeof(ObservableCollection<FrictionAnglePoint>));
            foreach (FrictionAnglePoint p in FrictionAnglePoints)
            {
                aNode.Add(p.toXML(new XObjectElement("One_FrictionAnglePoint", p.GetType()), xDoc));
            }
            xStrength.Add(aNode);

            xStrength.Item("CohesionPointsCount", CohesionPoints.Count);
            var cNode = new XObjectElement("CohesionPoints", typeof(ObservableCollection<CohesionPoint>));
            foreach (CohesionPoint p in CohesionPoints)
            {
                cNode.Add(p.toXML(new XObjectElement("One_CohesionPoint", p.GetType()), xDoc));
            }
            xStrength.Add(cNode);

            xStrength.Item("MeanStressPointsCount", MeanStressPoints.Count);
            var msNode = new XObjectElement("MeanStressPoints", typeof(ObservableCollection<MeanStressPoint>));
            foreach (MeanStressPoint p in MeanStressPoints)
            {
                msNode.Add(p.toXML(new XObjectElement("One_MeanStressPoint", p.GetType()), xDoc));
            }
            xStrength.Add(msNode);

            return xStrength;
        }

        /// <summary>
        /// Reads the layout toXML writes. Scalars go straight into the fields, so no notifications
        /// fire, and an absent item keeps the current field value. An absent Cap falls back to the
        /// integer 2 cast to CapType.
        /// </summary>
        public override void fromXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xStrength, xDoc);
            _tensileStrength = xStrength.Item("TensileStrength", _tensileStrength);
            _frictionAngle = xStrength.Item("FrictionAngle", _frictionAngle);
            _cohesion = xStrength.Item("Cohesion", _cohesion);
            _cap = (CapType)xStrength.Item("Cap", 2);
            _initialMeanStress = xStrength.Item("InitialMeanStress", _initialMeanStress);
            _lambdaKappa = xStrength.Item("LambdaKappa", _lambdaKappa);
            _hardeningProperty = xStrength.Item("HardeningProperty", _hardeningProperty);
            _dilationAngle = xStrength.Item("DilationAngle", _dilationAngle);
            _capIsExponential = xStrength.Item("CapIsExponential", _capIsExponential);
            _coneIsHardening = xStrength.Item("ConeIsHardening", _coneIsHardening);
            _coneIsCompactDilation = xStrength.Item("ConeIsCompactDilation", _coneIsCompactDilation);

            // Each list is cleared and rebuilt from the child elements of its node, so its length
            // equals the number of children found. If the node is absent, the list stays empty.
            FrictionAnglePoints.Clear();
            xStrength.Item("FrictionAnglePointsCount", 0);
            var aNode = xStrength.ObjectElement("FrictionAnglePoints");
            if (null != aNode)
            {
                foreach (XObjectElement e in aNode.ObjectElements())
                {
                    FrictionAnglePoint p = new FrictionAnglePoint();
                    p.fromXML(e, xDoc);
                    FrictionAnglePoints.Add(p);
                }
            }

            CohesionPoints.Clear();
            xStrength.Item("CohesionPointsCount", 0);
            var cNode = xStrength.ObjectElement("CohesionPoints");
            if (null != cNode)
            {
                foreach (XObjectElement e in cNode.ObjectElements())
                {
                    CohesionPoint p = new CohesionPoint();
                    p.fromXML(e, xDoc);
                    CohesionPoints.Add(p);
                }
            }

            MeanStressPoints.Clear();
            xStrength.Item("MeanStressPointsCount", 0);
            var msNode = xStrength.ObjectElement("MeanStressPoints");
            if (null != msNode)
            {
                foreach (XObjectElement e in msNode.ObjectElements())
                {
                    MeanStressPoint p = new MeanStressPoint();
                    p.fromXML(e, xDoc);
                    MeanStressPoints.Add(p);
                }
            }
        }
        #endregion Persistence

        #region Dimensional Analysis

        /// <summary>
        /// Each tabulated point converts itself first. Tensile strength, cohesion and initial mean
        /// stress are then converted as pressures through their setters, so a changed value raises
        /// a notification. For example, a cohesion of 10 in the old units is replaced by whatever
        /// SpecialConversions returns for the new ones.
        /// </summary>
        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            foreach (FrictionAnglePoint p in FrictionAnglePoints)
            {
                p.ConvertToUnit(oldUnit, newUnit);
            }
            foreach (CohesionPoint p in CohesionPoints)
            {
                p.ConvertToUnit(oldUnit, newUnit);
            }
            foreach (MeanStressPoint p in MeanStressPoints)
            {
                p.ConvertToUnit(oldUnit, newUnit);
            }
            TensileStrength = Units.SpecialConversions(_tensileStrength, oldUnit, newUnit, Unit.UnitType.PRESSURE);
            Cohesion = Units.SpecialConversions(_cohesion, oldUnit, newUnit, Unit.UnitType.PRESSURE);
            InitialMeanStress = Units.SpecialConversions(_initialMeanStress, oldUnit, newUnit, Unit.UnitType.PRESSURE);
        }

        #endregion Dimensional Analysis
        #endregion MaterialStrength Overrides
        #region Property Members

        #region Tensile Strength

        /// <summary>
        /// Like every scalar property below, the setter does nothing when the value is unchanged
        /// and otherwise passes the previous and new value to RaisePropertyChanged.
        /// </summary>
        [DisplayProperty("Peak Tensile Strength", "[0,inf)", Unit.UnitType.PRESSURE, "TensileStrength")]
        public double TensileStrength
        {
            get { return _tensileStrength; }
            set
            {
                if (_tensileStrength != value)
                {
                    double prev = _tensileStrength;
                    _tensileStrength = value;
                    RaisePropertyChanged("TensileStrength", prev, value);
                }
            }
        }

        /// <summary>
        /// When s is staged, the peak value is multiplied by that stage's tensile factor; otherwise
        /// the stored value is returned unchanged. For example, 2.0 with a factor of 0.5 gives 1.0
        /// at that stage.
        /// </summary>
        public double TensileStrengthAtStage(Stage s)
        {
            if (IsStaged(s))
            {
                return _tensileStrength * material.StageFactors[s].SofteningHardeningModel_TensileStrength;
            }
            else return _tensileStrength;
        }
        #endregion Tensile Strength

        #region Friction Angle
        [DisplayProperty("Peak Friction Angle", "[0,90]", Unit.UnitType.ANGLE, "FrictionAngle")]
        public double FrictionAngle
        {
            get { return _frictionAngle; }
            set
            {
                if (_frictionAngle != value)
                {
                    double prev = _frictionAngle;
                    _frictionAngle = value;
                    RaisePropertyChanged("FrictionAngle", prev, value);
                }
            }
        }

        /// <summary>
        /// Same scaling rule, using the stage's friction-angle factor: 30° with a factor of 0.8
        /// gives 24°.
        /// </summary>
        public double FrictionAngleAtStage(Stage s)
        {
            if (IsStaged(s))
            {
                return _frictionAngle * material.StageFactors[s].SofteningHardeningModel_FrictionAngle;
            }
            return _frictionAngle;
        }
        #endregion Friction Angle

        #region Cohesion

        [DisplayProperty("Peak Cohesion", "[0,inf)", Unit.UnitType.PRESSURE, "Cohesion")]
        public double Cohesion
        {
            get { return _cohesion; }
            set
            {
                if (_cohesion != value)
                {
                    double prev = _cohesion;
                    _cohesion = value;
                    RaisePropertyChanged("Cohesion", prev, value);
                }
            }
        }

        /// <summary>
        /// Same scaling rule, using the stage's cohesion factor.
        /// </summary>
        public double CohesionAtStage(Stage s)
        {
            if (IsStaged(s))
            {
                return _cohesion * material.StageFactors[s].SofteningHardeningModel_Cohesion;
            }
            else return _cohesion;
        }

        #endregion Cohesion

        #region Cap
        [DisplayProperty("Cap Type", "Cap")]
        [ComboProperty(typeof(CapType))]
        public CapType Cap
        {
            get
            {
                return _cap;
            }
            set
            {
                // Compares with Equals, so the notification fires only when the cap type actually
                // changes.
                if (!value.Equals(_cap))
                {
                    CapType prev = _cap;
                    _cap = value;
                    RaisePropertyChanged("Cap", prev, value);
                }
            }
        }

        /// <summary>
        /// Converted as a pressure in ConvertToUnit; its declared range allows negative values.
        /// </summary>
        [DisplayProperty("Initial Mean Stress", "(-inf,inf)", Unit.UnitType.PRESSURE, "InitialMeanStress")]
        public double InitialMeanStress
        {
            get { return _initialMeanStress; }
            set
            {
                if (_initialMeanStress != value)
                {
                    double prev = _initialMeanStress;
                    _initialMeanStress = value;
                    RaisePropertyChanged("InitialMeanStress", prev, value);
                }
            }
        }


        [DisplayProperty("Lambda Kappa", "(-inf,inf)", Unit.UnitType.UNITLESS, "LambdaKappa")]
        public double LambdaKappa
        {
            get { return _lambdaKappa; }
            set
            {
                if (_lambdaKappa != value)
                {
                    double prev = _lambdaKappa;
                    _lambdaKappa = value;
                    RaisePropertyChanged("LambdaKappa", prev, value);
                }
            }
        }
        #endregion Cap

        #region Friction/Hardening/Dilation
        [DisplayProperty("Dilation Angle", "[0,FrictionAngle]", Unit.UnitType.ANGLE, "DilationAngle")]
        public double DilationAngle
        {
            get { return _dilationAngle; }
            set
            {
                if (_dilationAngle != value)
                {
                    double prev = _dilationAngle;
                    _dilationAngle = value;
                    RaisePropertyChanged("DilationAngle", prev, value);
                }
            }
        }

        /// <summary>
        /// Same scaling rule, using the stage's dilation-angle factor.
        /// </summary>
        public double DilationAngleAtStage(Stage s)
        {
            if (IsStaged(s))
            {
                return _dilationAngle * material.StageFactors[s].SofteningHardeningModel_DilationAngle;
            }
            else return _dilationAngle;
        }

        [DisplayProperty("Hardening Property", "[0,inf)", Unit.UnitType.PRESSURE, "HardeningProperty")]
        public double HardeningProperty
        {
            get { return _hardeningProperty; }
            set
            {
                if (_hardeningProperty != value)
                {
                    double prev = _hardeningProperty;
                    _hardeningProperty = value;
                    RaisePropertyChanged("HardeningProperty", prev, value);
                }
            }
        }

        /// <summary>
        /// Same scaling rule, using the stage's hardening factor.
        /// </summary>
        public double HardeningPropertyAtStage(Stage s)
        {
            if (IsStaged(s))
            {
                return _hardeningProperty * material.StageFactors[s].SofteningHardeningModel_HardeningProperty;
            }
            else return _hardeningProperty;
        }
        #endregion Friction/Hardening/Dilation

        #endregion Property Members

        #region Property Tree

        /// <summary>
        /// Cone and cap settings are grouped under two header nodes. AddNodeToRoot returns an int
        /// that AddNodeAsChild uses to attach children under each header. The point lists do not
        /// appear in this tree.
        /// </summary>
        public override RFCPropertyTree buildTree(IStagedProject proj)
        {
            RFCPropertyTree result = new RFCPropertyTree(this);

            result.AddNodeToRoot("TensileStrength");
            result.AddNodeToRoot("FrictionAngle");
            result.AddNodeToRoot("Cohesion");
            int coneNode = result.AddNodeToRoot("Cone Properties");
            result.AddNodeAsChild(coneNode, "ConeIsHardening");
            // HardeningProperty is listed only while the cone is hardening; toggling
            // ConeIsHardening changes which rows the next build shows.
            if (ConeIsHardening)
            {
                result.AddNodeAsChild(coneNode, "HardeningProperty");
            }
            result.AddNodeAsChild(coneNode, "DilationAngle");
            result.AddNodeAsChild(coneNode, "ConeIsCompactDilation");

            int capNode = result.AddNodeToRoot("Cap Properties");
            result.AddNodeAsChild(capNode, "Cap");
            result.AddNodeAsChild(capNode, "CapIsExponential");
            result.AddNodeAsChild(capNode, "InitialMeanStress");
            // LambdaKappa is listed only while the cap is exponential.
            if (CapIsExponential)
            {
                result.AddNodeAsChild(capNode, "LambdaKappa");
            }
            result.AddSubTreeToRoot(UnsaturatedSoil.buildTree(proj));
            return result;
        }

        #endregion Property Tree

        #region Lists and List Related Properties

        #region Cap Hardening
        /// <summary>
        /// Stored as a bool but edited through the eCapHardeningType combo.
        /// </summary>
        [DisplayProperty("Cap Hardening Type", "CapIsExponential")]
        [ComboProperty(typeof(eCapHardeningType), "Tabular")]
        [ResettingProperty]
        [SubDialogProperty]
        public bool CapIsExponential
        {
            get { return _capIsExponential; }
            set
            {
                if (_capIsExponential != value)
                {
                    bool prev = _capIsExponential;
                    _capIsExponential = value;
                    RaisePropertyChanged("CapIsExponential", prev, value);
                }
            }
        }
        #endregion Cap Hardening

        #region Cone Hardening

        /// <summary>
        /// Also stored as a bool and edited through the eCapHardeningType combo.
        /// </summary>
        [DisplayProperty("Cone Hardening Type", "ConeIsHardening")]
        [ComboProperty(typeof(eCapHardeningType), "Tabular")]
        [ResettingProperty]
        [SubDialogProperty]
        public bool ConeIsHardening
        {
            get { return _coneIsHardening; }
            set
            {
                if (_coneIsHardening != value)
                {
                    bool prev = _coneIsHardening;
                    _coneIsHardening = value;
                    RaisePropertyChanged("ConeIsHardening", prev, value);
                }
            }
        }
        /// <summary>
        /// Edited through the eConeDilationType combo defined at the end of this class.
        /// </summary>
        [DisplayProperty("Cone Dilation Type", "ConeIsCompactDilation")]
        [ComboProperty(typeof(eConeDilationType))]
        public bool ConeIsCompactDilation
        {
            get { return _coneIsCompactDilation; }
            set
            {
                if (_coneIsCompactDilation != value)
                {
                    bool prev = _coneIsCompactDilation;
                    _coneIsCompactDilation = value;
                    RaisePropertyChanged("ConeIsCompactDilation", prev, value);
                }
            }
        }
        #endregion Cone Hardening

        #region Plastic Points
        /// <summary>
        /// Number of default points CohesionPoints creates on first access.
        /// </summary>
        private const int MIN_POINTS = 5;

        /// <summary>
        /// FrictionAnglePoints
        /// </summary>
        public ObservableCollection<FrictionAnglePoint> FrictionAnglePoints
        {
            // On first read, creates five default points. Because the setter accepts null, setting
            // null makes the next read build a fresh list of five.
            get
            {
                if (_frictionAnglePoints == null)
                {
                    _frictionAnglePoints = new ObservableCollection<FrictionAnglePoint>();
                    for (int i = 0; i < 5; i++)
                    {
                        _frictionAnglePoints.Add(new FrictionAnglePoint());
                    }
                }
                return _frictionAnglePoints;
            }
            // Replaces the collection outright, so observers of the old instance no longer see
            // changes.
            set
            {
                _frictionAnglePoints = value;
            }
        }

        /// <summary>
        /// CohesionPoints
        /// </summary>
        public ObservableCollection<CohesionPoint> CohesionPoints
        {
            get
            {
                // Same lazy pattern, sized by MIN_POINTS: a fresh list holds five default cohesion
                // points.
                if (_cohesionPoints == null)
                {
                    _cohesionPoints = new ObservableCollection<CohesionPoint>();
                    for (int i = 0; i < MIN_POINTS; i++)
                    {
                        _cohesionPoints.Add(new CohesionPoint());
                    }

                }
                return _cohesionPoints;
            }
            set
            {
                _cohesionPoints = value;
            }
        }

        [DisplayProperty("Mean Stress", "MeanStressPoints")]
        public ObservableCollection<MeanStressPoint> MeanStressPoints
        {
            get
            {
                // Same lazy pattern: a fresh list holds five default mean-stress points.
                if (_meanStressPoints == null)
                {
                    _meanStressPoints = new ObservableCollection<MeanStressPoint>();
                    for (int i = 0; i < 5; i++)
                    {
                        _meanStressPoints.Add(new MeanStressPoint());
                    }
                }
                return _meanStressPoints;
            }
            set
            {
                _meanStressPoints = value;
            }
        }

        #endregion Plastic Points
        #endregion Lists and List Related Properties

        #region Enum from sphe_spheData
        /// <summary>
        /// Choices for the ConeIsCompactDilation combo; each Description attribute supplies the
        /// text shown for its value.
        /// </summary>
        public enum eConeDilationType
        {
            [System.ComponentModel.Description("Dilation Only")]
            DILATION_ANGLE,
            [System.ComponentModel.Description("Compact Dilation")]
            DILATION_COMPACTION
        };
        #endregion
    }
}
