/*
 * Holds thirteen unitless strength parameters, grouped for display as critical state, yield
 * surface, plastic modulus, dilatancy and fabric-dilatancy tensor. Each parameter passes through
 * the same five paths: copyFrom and internal_clone copy the backing fields directly,
 * restoreDefaults sets them through the properties, and toXML and fromXML write and read them
 * under fixed keys. Adding a parameter therefore means updating each of these and buildTree. Each
 * property setter raises a change event carrying old and new values only when the value actually
 * changes.
 */
using LORRAVIA;

namespace RS3
{
    public class ManzariAndDafaliasStrength : MaterialStrength, IPlasticStrengthOnly
    {
        public ManzariAndDafaliasStrength(MaterialData m) : base(m)
        {

        }

        /// <summary>
        /// Does nothing unless temp is a ManzariAndDafaliasStrength, so any other strength type
        /// leaves this instance unchanged. Fields are assigned directly, so no change events fire
        /// for the copied values.
        /// </summary>
        public override void copyFrom(MaterialStrength temp)
        {
            if (temp is ManzariAndDafaliasStrength)
            {
                ManzariAndDafaliasStrength md = temp as ManzariAndDafaliasStrength;
                this._criticalStateM = md._criticalStateM;
                this._c = md._c;
                this._lambdaC = md._lambdaC;
                this._e0 = md._e0;
                this._xi = md._xi;
                this._yieldSurfaceM = md._yieldSurfaceM;
                this._h0 = md._h0;
                this._ch = md._ch;
                this._nb = md._nb;
                this._a0 = md._a0;
                this._nd = md._nd;
                this._zmax = md._zmax;
                this._cz = md._cz;
                // The unsaturated soil settings are copied into this instance's own object through
                // its clone method rather than by sharing the source's reference.
                UnsaturatedSoil.clone(md.UnsaturatedSoil);
            }
        }
        /// <summary>
        /// Fills the new instance through an object initializer on the backing fields, so it raises
        /// no change events; unlike copyFrom, no type check is needed because the source is this.
        /// </summary>
        public override MaterialStrength internal_clone(MaterialData m)
        {
            ManzariAndDafaliasStrength temp = new ManzariAndDafaliasStrength(m)
            {
                _criticalStateM = this._criticalStateM,
                _c = this._c,
                _lambdaC = this._lambdaC,
                _e0 = this._e0,
                _xi = this._xi,
                _yieldSurfaceM = this._yieldSurfaceM,
                _h0 = this._h0,
                _ch = this._ch,
                _nb = this._nb,
                _a0 = this._a0,
                _nd = this._nd,
                _zmax = this._zmax,
                _cz = this._cz
            };
            // Unsaturated settings are cloned after construction so the new instance's own
            // UnsaturatedSoil object receives them.
            temp.UnsaturatedSoil.clone(this.UnsaturatedSoil);
            return temp;
        }

        /// <summary>
        /// Sets the fixed defaults through the properties, so each value that differs from the
        /// current one raises a change event; units is not used because all thirteen parameters are
        /// unitless.
        /// </summary>
        public override void restoreDefaults(Units units)
        {
            CriticalStateM = 1.25;
            c = 0.712;
            LambdaC = 0.019;
            E0 = 0.934;
            Xi = 0.7;
            YieldSurfaceM = 0.01;
            H0 = 7.05;
            Ch = 0.968;
            Nb = 1.1;
            A0 = 0.704;
            Nd = 3.5;
            Zmax = 4.0;
            Cz = 600.0;
        }
        public override XObjectElement toXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
        {
            base.toXML(xStrength, xDoc);
            // Each key written here is read back by fromXML under the same name, so renaming it on
            // one side only would leave that value unread.
            xStrength.Item("CriticalStateM", _criticalStateM);
            xStrength.Item("c", _c);
            xStrength.Item("LambdaC", _lambdaC);
            xStrength.Item("E0", _e0);
            xStrength.Item("Xi", _xi);
            xStrength.Item("YieldSurfaceM", _yieldSurfaceM);
            xStrength.Item("H0", _h0);
            xStrength.Item("Ch", _ch);
            xStrength.Item("Nb", _nb);
            xStrength.Item("A0", _a0);
            xStrength.Item("Nd", _nd);
            xStrength.Item("Zmax", _zmax);
            xStrength.Item("Cz", _cz);
            return xStrength;
        }
        public override void fromXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xStrength, xDoc);
            // Reads straight into the backing fields, passing the current value along with each
            // key, so loading raises no change events.
            _criticalStateM = xStrength.Item("CriticalStateM", _criticalStateM);
            _c = xStrength.Item("c", _c);
            _lambdaC = xStrength.Item("LambdaC", _lambdaC);
            _e0 = xStrength.Item("E0", _e0);
            _xi = xStrength.Item("Xi", _xi);
            _yieldSurfaceM = xStrength.Item("YieldSurfaceM", _yieldSurfaceM);
            _h0 = xStrength.Item("H0", _h0);
            _ch = xStrength.Item("Ch", _ch);
            _nb = xStrength.Item("Nb", _nb);
            _a0 = xStrength.Item("A0", _a0);
            _nd = xStrength.Item("Nd", _nd);
            _zmax = xStrength.Item("Zmax", _zmax);
            _cz = xStrength.Item("Cz", _cz);
        }

        /// <summary>
        /// Empty because every parameter has Unit.UnitType.UNITLESS.
        /// </summary>
        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            
        }

        /// <summary>
        /// Returns a tree with no nodes when proj is not an RS3Project. The five groups cover all
        /// thirteen parameters, and UseSSR is offered only while strength reduction is switched on.
        /// </summary>
        public override RFCPropertyTree buildTree(IStagedProject proj)
        {
            RS3Project rs3Proj = proj as RS3Project;
            var tree = new RFCPropertyTree(this);
            if (rs3Proj != null)
            {
                int hCritState = tree.AddNodeToRoot("Critical State");
                tree.AddNodeAsChild(hCritState, "CriticalStateM");
                tree.AddNodeAsChild(hCritState, "c");
                tree.AddNodeAsChild(hCritState, "LambdaC");
                tree.AddNodeAsChild(hCritState, "E0");
                tree.AddNodeAsChild(hCritState, "Xi");

                int hYield = tree.AddNodeToRoot("Yield Surface");
                tree.AddNodeAsChild(hYield, "YieldSurfaceM");

                int hPlastic = tree.AddNodeToRoot("Plastic Modulus");
                tree.AddNodeAsChild(hPlastic, "H0");
                tree.AddNodeAsChild(hPlastic, "Ch");
                tree.AddNodeAsChild(hPlastic, "Nb");

                int hDilate = tree.AddNodeToRoot("Dilatancy");
                tree.AddNodeAsChild(hDilate, "A0");
                tree.AddNodeAsChild(hDilate, "Nd");

                int hFabric = tree.AddNodeToRoot("Fabric-Dilatancy Tensor");
                tree.AddNodeAsChild(hFabric, "Zmax");
                tree.AddNodeAsChild(hFabric, "Cz");

                if (rs3Proj.SSRSetting.SRF_is_on)
                    tree.AddNodeToRoot("UseSSR");

                tree.AddSubTreeToRoot(UnsaturatedSoil.buildTree(proj));
            }
            return tree;
        }

        double _criticalStateM;
        /// <summary>
        /// The range text in DisplayProperty is the declared input range; the setter itself stores
        /// any value, including negatives.
        /// </summary>
        [DisplayProperty("Critical State M", "[0,inf)", Unit.UnitType.UNITLESS, nameof(CriticalStateM))]
        public double CriticalStateM
        {
            get => _criticalStateM;
            set
            {
                // The != test on doubles treats NaN as unequal to itself, so assigning NaN raises
                // a change event every time.
                if (_criticalStateM != value)
                {
                    var oldVal = _criticalStateM;
                    _criticalStateM = value;
                    RaisePropertyChanged(nameof(CriticalStateM), oldVal, value);
                }
            }
        }

        double _c;
        /// <summary>
        /// The only lower-case parameter name; nameof(c) gives c, which is also its XML key and
        /// tree node name.
        /// </summary>
        [DisplayProperty("c Parameter", "[0,inf)", Unit.UnitType.UNITLESS, "c")]
        public double c
        {
            get => _c;
            set
            {
                if (_c != value)
                {
                    var oldVal = _c;
                    _c = value;
                    RaisePropertyChanged(nameof(c), oldVal, _c);
                }
            }
        }

        double _lambdaC;
        /// <summary>
        /// Part of the Critical State group with CriticalStateM, c, E0 and Xi; restoreDefaults sets
        /// it to 0.019.
        /// </summary>
        [DisplayProperty("LambdaC", "[0,inf)", Unit.UnitType.UNITLESS, "LambdaC")]
        public double LambdaC
        {
            get => _lambdaC;
            set
            {
                if (_lambdaC != value)
                {
                    var oldVal = _lambdaC;
                    _lambdaC = value;
                    RaisePropertyChanged(nameof(LambdaC), oldVal, _lambdaC);
                }
            }
        }

        double _e0;
        [DisplayProperty("e0 Parameter", "[0,inf)", Unit.UnitType.UNITLESS, "E0")]
        public double E0
        {
            get => _e0;
            set
            {
                if (_e0 != value)
                {
                    var oldVal = _e0;
                    _e0 = value;
                    RaisePropertyChanged(nameof(E0), oldVal, value);
                }
            }
        }

        double _xi;
        /// <summary>
        /// Declared with an unbounded range, as are Ch, A0, Zmax and Cz, while the other eight
        /// parameters are declared non-negative.
        /// </summary>
        [DisplayProperty("Xi Parameter", "(-inf,inf)", Unit.UnitType.UNITLESS, "Xi")]
        public double Xi
        {
            get => _xi;
            set
            {
                if (_xi != value)
                {
                    var oldVal = _xi;
                    _xi = value;
                    RaisePropertyChanged(nameof(Xi), oldVal, value);
                }
            }
        }

        double _yieldSurfaceM;
        /// <summary>
        /// The only member of the Yield Surface group; restoreDefaults sets it to 0.01.
        /// </summary>
        [DisplayProperty("Yield Surface m", "[0,inf)", Unit.UnitType.UNITLESS, "YieldSurfaceM")]
        public double YieldSurfaceM
        {
            get => _yieldSurfaceM;
            set
            {
                if (_yieldSurfaceM != value)
                {
                    var oldVal = _yieldSurfaceM;
                    _yieldSurfaceM = value;
                    RaisePropertyChanged(nameof(YieldSurfaceM), oldVal, value);
                }
            }
        }

        double _h0;
        /// <summary>
        /// H0, Ch and Nb make up the Plastic Modulus group in buildTree.
        /// </summary>
        [DisplayProperty("h0 Parameter", "[0,inf)", Unit.UnitType.UNITLESS, "H0")]
        public double H0
        {
            get => _h0;
            set
            {
                if (_h0 != value)
                {
                    var oldVal = _h0;
                    _h0 = value;
                    RaisePropertyChanged(nameof(H0), oldVal, value);
                }
            }
        }

        double _ch;
        [DisplayProperty("ch Parameter", "(-inf,inf)", Unit.UnitType.UNITLESS, "Ch")]
        public double Ch
        {
            get => _ch;
            set
            {
                if (_ch != value)
                {
                    var oldVal = _ch;
                    _ch = value;
                    RaisePropertyChanged(nameof(Ch), oldVal, value);
                }
            }
        }

        double _nb;
        [DisplayProperty("nb Parameter", "[0,inf)", Unit.UnitType.UNITLESS, "Nb")]
        public double Nb
        {
            get => _nb;
            set
            {
                if (_nb != value)
                {
                    var oldVal = _nb;
                    _nb = value;
                    RaisePropertyChanged(nameof(Nb), oldVal, value);
                }
            }
        }

        double _a0;
        /// <summary>
        /// A0 and Nd make up the Dilatancy group; restoreDefaults sets them to 0.704 and 3.5.
        /// </summary>
        [DisplayProperty("a0 Parameter", "(-inf,inf)", Unit.UnitType.UNITLESS, "A0")]
        public double A0
        {
            get => _a0;
            set
            {
                if (_a0 != value)
                {
                    var oldVal = _a0;
                    _a0 = value;
                    RaisePropertyChanged(nameof(A0), oldVal, value);
                }
            }
        }

        double _nd;
        [DisplayProperty("nd Parameter", "[0,inf)", Unit.UnitType.UNITLESS, "Nd")]
        public double Nd
        {
            get => _nd;
            set
            {
                if (_nd != value)
                {
                    var oldVal = _nd;
                    _nd = value;
                    RaisePropertyChanged(nameof(Nd), oldVal, value);
                }
            }
        }

        double _zmax;
        /// <summary>
        /// Zmax and Cz make up the Fabric-Dilatancy Tensor group; restoreDefaults sets them to 4
        /// and 600.
        /// </summary>
        [DisplayProperty("Zmax", "(-inf,inf)", Unit.UnitType.UNITLESS, "Zmax")]
        public double Zmax
        {
            get => _zmax;
            set
            {
                if (_zmax != value)
                {
                    var oldVal = _zmax;
                    _zmax = value;
                    RaisePropertyChanged(nameof(Zmax), oldVal, value);
                }
            }
        }

        double _cz;
        [DisplayProperty("Cz Parameter", "(-inf,inf)", Unit.UnitType.UNITLESS, "Cz")]
        public double Cz
        {
            get => _cz;
            set
            {
                if (_cz != value)
                {
                    var oldVal = _cz;
                    _cz = value;
                    RaisePropertyChanged(nameof(Cz), oldVal, value);
                }
            }
        }
    }
}
