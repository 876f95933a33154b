/*
 * Models a material whose shear strength is the lower of a drained and an undrained strength. The
 * material holds either one constant set of Cu, c'/Cu ratio and phi', or two nested parameter
 * objects for depth-varying cohesion; isCohesionVariesWithDepth chooses which of the two the
 * property tree shows. All values are saved and loaded together whichever mode is active. The two
 * nested objects are created once and are never replaced. clone and load copy values into them,
 * and the outer object forwards unit conversion to them. Each nested object builds its own
 * subtree, which buildTree grafts under the Strength node.
 */
using System.ComponentModel;
using LORRAVIA;

namespace Slide3
{
    /// <summary>
    /// Drained-undrained strength: the lower of the drained strength (c', phi') and the undrained
    /// strength Cu is used. With constant parameters c' is given as a ratio of Cu; when the
    /// cohesions vary with depth, the drained and undrained parameter sets each have their own
    /// cohesion type, top or datum value and rate of change.
    /// </summary>
    public class DrainedUndrainedStrength : strength
    {
        /// <summary>
        /// The drained side when the cohesion varies with depth: c' at the top or at the datum,
        /// its change with depth (or as a ratio of Cu), and phi'.
        /// </summary>
        public class DrainedParameters : PropertyChangedRaiser, IRFCProperty
        {
            /// <summary>
            /// The cohesion type decides which of the other fields buildTree lists. A field that is
            /// hidden keeps its value and is still saved.
            /// </summary>
            private MaterialData.CohesionType _cohesionType = MaterialData.CohesionType.CONSTANT;
            private double _cPrime;
            private double _cPrimeChange;
            private double _cPrimeCuRatio;
            private double _datum;
            private double _phi;

            [DisplayName("Drained Cohesion Type")]
            [ComboProperty(typeof(MaterialData.CohesionType))]
            [ResettingProperty()]
            [DisplayProperty("Drained Cohesion Type", "cohesionType")]
            public MaterialData.CohesionType cohesionType
            {
                get { return _cohesionType; }
                // Every setter in this class compares first and raises a change notification with
                // the old and new value only when the value actually changes. Assigning an equal
                // value is silent.
                set { if (_cohesionType != value) { var oldV = _cohesionType; _cohesionType = value; RaisePropertyChanged("cohesionType", oldV, value); } }
            }

            [SearchableProperty()]
            [DisplayProperty("c'", "[0,inf)", Unit.UnitType.PRESSURE, "CPrime")]
            public double CPrime
            {
                get { return _cPrime; }
                set { if (_cPrime != value) { double oldV = _cPrime; _cPrime = value; RaisePropertyChanged("CPrime", oldV, value); } }
            }

            [SearchableProperty()]
            [DisplayProperty("c' Change", "(-inf,inf)", Unit.UnitType.PRESSURE_PER_LENGTH, "CPrimeChange")]
            public double CPrimeChange
            {
                get { return _cPrimeChange; }
                set { if (_cPrimeChange != value) { double oldV = _cPrimeChange; _cPrimeChange = value; RaisePropertyChanged("CPrimeChange", oldV, value); } }
            }

            [SearchableProperty()]
            [DisplayProperty("c'/Cu Ratio", "[0,inf)", Unit.UnitType.UNITLESS, "CPrimeCuRatio")]
            public double CPrimeCuRatio
            {
                get { return _cPrimeCuRatio; }
                set { if (_cPrimeCuRatio != value) { double oldV = _cPrimeCuRatio; _cPrimeCuRatio = value; RaisePropertyChanged("CPrimeCuRatio", oldV, value); } }
            }

            [SearchableProperty()]
            [DisplayProperty("Datum", "(-inf,inf)", Unit.UnitType.LENGTH, "Datum")]
            public double Datum
            {
                get { return _datum; }
                set { if (_datum != value) { double oldV = _datum; _datum = value; RaisePropertyChanged("Datum", oldV, value); } }
            }

            /// <summary>
            /// Like the other friction angles here, this one is bounded to [0,90) for display and
            /// is not touched by unit conversion.
            /// </summary>
            [SearchableProperty()]
            [DisplayProperty("Phi'", "[0,90)", Unit.UnitType.ANGLE, "Phi")]
            public double Phi
            {
                get { return _phi; }
                set { if (_phi != value) { double oldV = _phi; _phi = value; RaisePropertyChanged("Phi", oldV, value); } }
            }

            /// <summary>
            /// Assigns through the property setters, so the target raises one notification for each
            /// field that differs from other. other must not be null.
            /// </summary>
            public void copyFrom(DrainedParameters other)
            {
                // The cohesion type is copied first, so listeners to the type change see the old
                // numeric values of this instance.
                cohesionType = other.cohesionType;
                CPrime = other.CPrime;
                CPrimeChange = other.CPrimeChange;
                CPrimeCuRatio = other.CPrimeCuRatio;
                Datum = other.Datum;
                Phi = other.Phi;
            }

            public XObjectElement toXML(XObjectElement x, XDocumentWithMetadata xDoc)
            {
                x.Item("cohesionType", _cohesionType);
                x.Item("CPrime", _cPrime);
                x.Item("CPrimeChange", _cPrimeChange);
                x.Item("CPrimeCuRatio", _cPrimeCuRatio);
                x.Item("Datum", _datum);
                x.Item("Phi", _phi);
                return x;
            }

            /// <summary>
            /// Each item falls back to the current value, so fields missing from the file keep what
            /// they held. Fields are set directly, and loading raises no change notifications.
            /// </summary>
            public void fromXML(XObjectElement x, XDocumentWithMetadata xDoc)
            {
                _cohesionType = x.Item("cohesionType", _cohesionType);
                _cPrime = x.Item("CPrime", _cPrime);
                _cPrimeChange = x.Item("CPrimeChange", _cPrimeChange);
                _cPrimeCuRatio = x.Item("CPrimeCuRatio", _cPrimeCuRatio);
                _datum = x.Item("Datum", _datum);
                _phi = x.Item("Phi", _phi);
            }

            /// <summary>
            /// Only the pressure, pressure-per-length and length fields are converted, through the
            /// setters, so each changed value raises a notification. CPrimeCuRatio is unitless and
            /// Phi is an angle, so both stay unchanged.
            /// </summary>
            public void ConvertToUnit(Units oldUnit, Units newUnit)
            {
                CPrime = Units.SpecialConversions(_cPrime, oldUnit, newUnit, Unit.UnitType.PRESSURE);
                CPrimeChange = Units.SpecialConversions(_cPrimeChange, oldUnit, newUnit, Unit.UnitType.PRESSURE_PER_LENGTH);
                Datum = Units.SpecialConversions(_datum, oldUnit, newUnit, Unit.UnitType.LENGTH);
            }

            /// <summary>
            /// The datum is listed only for a datum cohesion type, the rate of change only when
            /// the cohesion is not constant.
            /// </summary>
            public RFCPropertyTree buildTree(IStagedProject proj)
            {
                // Example: DATUM lists the cohesion type, CPrime, CPrimeChange, Datum,
                // CPrimeCuRatio and Phi. CONSTANT lists only the cohesion type, CPrime,
                // CPrimeCuRatio and Phi.
                RFCPropertyTree tree = new RFCPropertyTree(this);
                int i = tree.AddNodeToRoot("Drained");
                tree.AddNodeAsChild(i, "cohesionType");
                tree.AddNodeAsChild(i, "CPrime");
                if (_cohesionType != MaterialData.CohesionType.CONSTANT)
                    tree.AddNodeAsChild(i, "CPrimeChange");
                if (_cohesionType == MaterialData.CohesionType.DATUM)
                    tree.AddNodeAsChild(i, "Datum");
                tree.AddNodeAsChild(i, "CPrimeCuRatio");
                tree.AddNodeAsChild(i, "Phi");
                return tree;
            }
        }

        /// <summary>
        /// The undrained side when the cohesion varies with depth: Cu at the top or at the datum,
        /// its change with depth and an optional cutoff.
        /// </summary>
        public class UndrainedParameters : PropertyChangedRaiser, IRFCProperty
        {
            /// <summary>
            /// As in the drained set, the cohesion type and IsCutoff decide which fields buildTree
            /// shows.
            /// </summary>
            private MaterialData.CohesionType _cohesionType = MaterialData.CohesionType.CONSTANT;
            private double _cu;
            private double _cuChange;
            private double _cutoff;
            private bool _isCutoff;
            private double _datum;

            [DisplayName("Undrained Cohesion Type")]
            [ComboProperty(typeof(MaterialData.CohesionType))]
            [ResettingProperty()]
            [DisplayProperty("Undrained Cohesion Type", "cohesionType")]
            public MaterialData.CohesionType cohesionType
            {
                get { return _cohesionType; }
                set { if (_cohesionType != value) { var oldV = _cohesionType; _cohesionType = value; RaisePropertyChanged("cohesionType", oldV, value); } }
            }

            [SearchableProperty()]
            [DisplayProperty("Cu", "[0,inf)", Unit.UnitType.PRESSURE, "Cu")]
            public double Cu
            {
                get { return _cu; }
                set { if (_cu != value) { double oldV = _cu; _cu = value; RaisePropertyChanged("Cu", oldV, value); } }
            }

            [SearchableProperty()]
            [DisplayProperty("Cu Change", "(-inf,inf)", Unit.UnitType.PRESSURE_PER_LENGTH, "CuChange")]
            public double CuChange
            {
                get { return _cuChange; }
                set { if (_cuChange != value) { double oldV = _cuChange; _cuChange = value; RaisePropertyChanged("CuChange", oldV, value); } }
            }

            [SearchableProperty()]
            [DisplayProperty("Cutoff", "[0,inf)", Unit.UnitType.PRESSURE, "Cutoff")]
            public double Cutoff
            {
                get { return _cutoff; }
                set { if (_cutoff != value) { double oldV = _cutoff; _cutoff = value; RaisePropertyChanged("Cutoff", oldV, value); } }
            }

            /// <summary>
            /// Changing this flag changes which rows buildTree lists, because Cutoff is listed only
            /// while it is true.
            /// </summary>
            [ResettingProperty()]
            [DisplayProperty("Use Cutoff", "IsCutoff")]
            public bool IsCutoff
            {
                get { return _isCutoff; }
                set { if (_isCutoff != value) { bool oldV = _isCutoff; _isCutoff = value; RaisePropertyChanged("IsCutoff", oldV, value); } }
            }

            [SearchableProperty()]
            [DisplayProperty("Datum", "(-inf,inf)", Unit.UnitType.LENGTH, "Datum")]
            public double Datum
            {
                get { return _datum; }
                set { if (_datum != value) { double oldV = _datum; _datum = value; RaisePropertyChanged("Datum", oldV, value); } }
            }

            /// <summary>
            /// Must copy the same fields that toXML writes. A field added to the class but left out
            /// here is lost when a material is cloned.
            /// </summary>
            public void copyFrom(UndrainedParameters other)
            {
                cohesionType = other.cohesionType;
                Cu = other.Cu;
                CuChange = other.CuChange;
                Cutoff = other.Cutoff;
                IsCutoff = other.IsCutoff;
                Datum = other.Datum;
            }

            public XObjectElement toXML(XObjectElement x, XDocumentWithMetadata xDoc)
            {
                x.Item("cohesionType", _cohesionType);
                x.Item("Cu", _cu);
                x.Item("CuChange", _cuChange);
                x.Item("Cutoff", _cutoff);
                x.Item("IsCutoff", _isCutoff);
                x.Item("Datum", _datum);
                return x;
            }

            /// <summary>
            /// Missing items keep their current values. Like the drained set, loading bypasses the
            /// setters and raises no notifications.
            /// </summary>
            public void fromXML(XObjectElement x, XDocumentWithMetadata xDoc)
            {
                _cohesionType = x.Item("cohesionType", _cohesionType);
                _cu = x.Item("Cu", _cu);
                _cuChange = x.Item("CuChange", _cuChange);
                _cutoff = x.Item("Cutoff", _cutoff);
                _isCutoff = x.Item("IsCutoff", _isCutoff);
                _datum = x.Item("Datum", _datum);
            }

            /// <summary>
            /// Cutoff is a pressure and is converted along with Cu. The IsCutoff flag and the
            /// cohesion type are unitless and left alone.
            /// </summary>
            public void ConvertToUnit(Units oldUnit, Units newUnit)
            {
                Cu = Units.SpecialConversions(_cu, oldUnit, newUnit, Unit.UnitType.PRESSURE);
                CuChange = Units.SpecialConversions(_cuChange, oldUnit, newUnit, Unit.UnitType.PRESSURE_PER_LENGTH);
                Cutoff = Units.SpecialConversions(_cutoff, oldUnit, newUnit, Unit.UnitType.PRESSURE);
                Datum = Units.SpecialConversions(_datum, oldUnit, newUnit, Unit.UnitType.LENGTH);
            }

            /// <summary>
            /// The rate of change and the cutoff are listed only when the cohesion is not constant,
            /// the datum only for a datum cohesion type.
            /// </summary>
            public RFCPropertyTree buildTree(IStagedProject proj)
            {
                // Example: a DATUM type with IsCutoff true lists the cohesion type, Cu, CuChange,
                // IsCutoff, Cutoff and Datum. CONSTANT lists only the cohesion type and Cu,
                // whatever IsCutoff holds.
                RFCPropertyTree tree = new RFCPropertyTree(this);
                int i = tree.AddNodeToRoot("Undrained");
                tree.AddNodeAsChild(i, "cohesionType");
                tree.AddNodeAsChild(i, "Cu");
                if (_cohesionType != MaterialData.CohesionType.CONSTANT)
                {
                    tree.AddNodeAsChild(i, "CuChange");
                    tree.AddNodeAsChild(i, "IsCutoff");
                    if (_isCutoff)
                        tree.AddNodeAsChild(i, "Cutoff");
                }
                if (_cohesionType == MaterialData.CohesionType.DATUM)
                    tree.AddNodeAsChild(i, "Datum");
                return tree;
            }
        }

        /// <summary>
        /// Selects which parameters buildTree shows. The constant fields and both nested sets are
        /// all kept, cloned and saved regardless of this flag.
        /// </summary>
        private bool _isCohesionVariesWithDepth;
        /// <summary>
        /// The constant-mode values. Cu is a pressure in the project's units, and the ratio gives
        /// c' as a multiple of Cu.
        /// </summary>
        private double _cu;
        private double _cCuRatio;
        private double _phi;
        /// <summary>
        /// Readonly, so the same instance lives as long as this strength does. clone and fromXML
        /// copy into it rather than swap it.
        /// </summary>
        private readonly DrainedParameters _drainedStrength = new DrainedParameters();
        private readonly UndrainedParameters _undrainedStrength = new UndrainedParameters();

        public DrainedUndrainedStrength(MaterialData m) : base(m) { }

        public override strength internal_clone(MaterialData m)
        {
            // The object initializer assigns through the setters, including the tensile settings
            // held by the base class.
            var ret = new DrainedUndrainedStrength(m)
            {
                isTensile = isTensile,
                TensileStrength = TensileStrength,
                isCohesionVariesWithDepth = isCohesionVariesWithDepth,
                Cu = Cu,
                C_Cu_Ratio = C_Cu_Ratio,
                Phi = Phi
            };
            // The nested sets are copied into the new instance's own objects, so the clone shares
            // no parameter object with this one.
            ret.drainedStrength.copyFrom(drainedStrength);
            ret.undrainedStrength.copyFrom(undrainedStrength);
            return ret;
        }

        /// <summary>
        /// Constant parameters: Cu of 0.02 MPa (in the project's units), c' equal to Cu times a
        /// ratio of 0 and phi' of 35; the depth-varying sets start constant with the same values.
        /// </summary>
        public override void restoreDefaults(Units units)
        {
            // The base defaults are restored first. The constant-mode fields are then set
            // directly, without change notifications.
            base.restoreDefaults(units);
            _isCohesionVariesWithDepth = false;
            _cu = units.convert_pressure(0.02, 4);
            _cCuRatio = 0.0;
            _phi = 35.0;

            // The nested sets are reset through their setters, so each field that changes raises a
            // notification.
            _drainedStrength.cohesionType = MaterialData.CohesionType.CONSTANT;
            _drainedStrength.CPrime = 0.0;
            _drainedStrength.CPrimeChange = 0.0;
            _drainedStrength.CPrimeCuRatio = 0.0;
            _drainedStrength.Datum = 0.0;
            _drainedStrength.Phi = 35.0;

            _undrainedStrength.cohesionType = MaterialData.CohesionType.CONSTANT;
            // Must follow the assignment to _cu above, so that the undrained Cu starts equal to
            // the constant Cu already converted to the project's units.
            _undrainedStrength.Cu = _cu;
            _undrainedStrength.CuChange = 0.0;
            _undrainedStrength.Cutoff = 0.0;
            _undrainedStrength.IsCutoff = false;
            _undrainedStrength.Datum = 0.0;
        }

        #region Properties
        [ResettingProperty()]
        [DisplayProperty("Cohesion varies with depth", "isCohesionVariesWithDepth")]
        public bool isCohesionVariesWithDepth
        {
            get { return _isCohesionVariesWithDepth; }
            set
            {
                if (_isCohesionVariesWithDepth != value)
                {
                    bool oldV = _isCohesionVariesWithDepth;
                    _isCohesionVariesWithDepth = value;
                    RaisePropertyChanged("isCohesionVariesWithDepth", oldV, value);
                }
            }
        }

        /// <summary>
        /// Used only while isCohesionVariesWithDepth is false. In depth-varying mode,
        /// undrainedStrength.Cu is shown instead, and the two values are independent after defaults
        /// are restored.
        /// </summary>
        [DisplayName("Cu")]
        [SearchableProperty(true, true)]
        [StatisticalProperty]
        [DisplayProperty("Cu", "[0,inf)", Unit.UnitType.PRESSURE, "Cu")]
        public double Cu
        {
            get { return _cu; }
            set
            {
                if (_cu != value)
                {
                    double oldV = _cu;
                    _cu = value;
                    RaisePropertyChanged("Cu", oldV, value);
                }
            }
        }

        /// <summary>
        /// Per the Formula string, a ratio of 0.5 with Cu = 20 gives c' = 10. With phi' = 35 and a
        /// normal stress of 10, the drained side is 10 + 10 × tan35 ≈ 17.0, which is below 20, so
        /// the drained strength governs. At a normal stress of 20, the drained side is about 24.0
        /// and Cu = 20 governs.
        /// </summary>
        [DisplayName("c'/Cu")]
        [SearchableProperty(true, true)]
        [StatisticalProperty]
        [DisplayProperty("c'/Cu Ratio", "[0,inf)", Unit.UnitType.UNITLESS, "C_Cu_Ratio")]
        public double C_Cu_Ratio
        {
            get { return _cCuRatio; }
            set
            {
                if (_cCuRatio != value)
                {
                    double oldV = _cCuRatio;
                    _cCuRatio = value;
                    RaisePropertyChanged("C_Cu_Ratio", oldV, value);
                }
            }
        }

        [DisplayName("Phi'")]
        [SearchableProperty(true, true)]
        [StatisticalProperty]
        [DisplayProperty("Phi'", "[0,90)", Unit.UnitType.ANGLE, "Phi")]
        public double Phi
        {
            get { return _phi; }
            set
            {
                if (_phi != value)
                {
                    double oldV = _phi;
                    _phi = value;
                    RaisePropertyChanged("Phi", oldV, value);
                }
            }
        }

        /// <summary>
        /// Only getters are exposed. Callers change the nested object's fields but cannot replace
        /// the object.
        /// </summary>
        public DrainedParameters drainedStrength
        {
            get { return _drainedStrength; }
        }

        public UndrainedParameters undrainedStrength
        {
            get { return _undrainedStrength; }
        }
        #endregion Properties

        public override XObjectElement toXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
        {
            base.toXML(xStrength, xDoc);
            // The type label follows the base items, and the two nested sets are written as child
            // elements named DrainedStrength and UndrainedStrength. fromXML looks them up by these
            // same names, so the names must stay matched.
            xStrength.Item("strength_type", EnumViewConverter.GetEnumFileLabel(MaterialStrengthType.DRAINED_UNDRAINED));
            xStrength.Item("isCohesionVariesWithDepth", _isCohesionVariesWithDepth);
            xStrength.Item("Cu", _cu);
            xStrength.Item("C_Cu_Ratio", _cCuRatio);
            xStrength.Item("Phi", _phi);
            xStrength.Add(_drainedStrength.toXML(new XObjectElement("DrainedStrength", typeof(DrainedParameters)), xDoc));
            xStrength.Add(_undrainedStrength.toXML(new XObjectElement("UndrainedStrength", typeof(UndrainedParameters)), xDoc));
            return xStrength;
        }

        /// <summary>
        /// A missing item or parameter set keeps the current values.
        /// </summary>
        public override void fromXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xStrength, xDoc);
            // Scalars are set directly, without notifications, and each keeps its current value
            // when its item is absent.
            _isCohesionVariesWithDepth = xStrength.Item("isCohesionVariesWithDepth", _isCohesionVariesWithDepth);
            _cu = xStrength.Item("Cu", _cu);
            _cCuRatio = xStrength.Item("C_Cu_Ratio", _cCuRatio);
            _phi = xStrength.Item("Phi", _phi);
            // A file without a nested element leaves that parameter set as it was instead of
            // resetting it.
            XObjectElement xDrained = xStrength.ObjectElement("DrainedStrength");
            if (xDrained != null)
                _drainedStrength.fromXML(xDrained, xDoc);
            XObjectElement xUndrained = xStrength.ObjectElement("UndrainedStrength");
            if (xUndrained != null)
                _undrainedStrength.fromXML(xUndrained, xDoc);
        }

        /// <summary>
        /// The cohesions, their rates of change, the cutoff and the datums are converted; the
        /// ratios and friction angles keep their values.
        /// </summary>
        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            base.ConvertToUnit(oldUnit, newUnit);
            // The base is converted first. Cu goes through its setter, and each nested set
            // converts its own fields.
            Cu = Units.SpecialConversions(_cu, oldUnit, newUnit, Unit.UnitType.PRESSURE);
            _drainedStrength.ConvertToUnit(oldUnit, newUnit);
            _undrainedStrength.ConvertToUnit(oldUnit, newUnit);
        }

        /// <summary>
        /// With constant parameters Cu, the ratio and phi' are listed; otherwise the drained and
        /// undrained sets. The tree is rebuilt when isCohesionVariesWithDepth changes.
        /// </summary>
        public override RFCPropertyTree buildTree(IStagedProject proj)
        {
            RFCPropertyTree tree = new RFCPropertyTree(this);
            // A project that is not a SlideProject gets an empty tree.
            if (proj is SlideProject)
            {
                int i = tree.AddNodeToRoot("Strength");
                tree.AddNodeAsChild(i, "isCohesionVariesWithDepth");
                if (_isCohesionVariesWithDepth)
                {
                    // The undrained subtree is added before the drained one, so it is listed
                    // first.
                    tree.AddSubTreeAsChild(i, _undrainedStrength.buildTree(proj));
                    tree.AddSubTreeAsChild(i, _drainedStrength.buildTree(proj));
                }
                else
                {
                    tree.AddNodeAsChild(i, "Cu");
                    tree.AddNodeAsChild(i, "C_Cu_Ratio");
                    tree.AddNodeAsChild(i, "Phi");
                }
                // The tensile switch is listed in both modes, after the cohesion parameters.
                tree.AddNodeAsChild(i, "isTensile");
                if (isTensile)
                    tree.AddNodeAsChild(i, "TensileStrength");
            }
            return tree;
        }

        public override string Formula
        {
            // Describes the model shown to the user: the lower of the Mohr-Coulomb drained
            // strength and Cu.
            get { return @"\tau = \min\left(c' + \sigma'_{n} \tan\phi', C_{u}\right)"; }
        }
    }
}
