/*
 * Holds seven parameters for a hardening soil stiffness model: ERef50, ERefOed, ERefUr, the
 * exponent M, a reference pressure, a Poisson's ratio and a pressure limit. Five of them carry
 * pressure units and are rescaled together by ConvertToUnit; M and PoissonsRatio are unitless.
 * clone fills fields directly. copyFrom, restoreDefaults and ConvertToUnit go through the setters
 * and so raise a change event for each value that moves. HardeningSoilWithSmallStrainStiffness
 * calls into copyFrom, restoreDefaults, toXML, fromXML and ConvertToUnit, so changes to those
 * methods reach it as well.
 */
using System.Linq;

namespace RS3
{
    public class HardeningSoilStiffness : MaterialStiffness
    {
        /// <summary>
        /// These fields are private, so the subclass can reach them only through the public
        /// properties. _eRef50, _eRefOed, _eRefUr, _referencePressure and _pLimit are pressures; _m
        /// and _poissonsRatio are unitless.
        /// </summary>
        private double _eRef50;
        private double _eRefOed;
        private double _eRefUr;
        private double _m;
        private double _referencePressure;
        private double _poissonsRatio;
        private double _pLimit;

        public HardeningSoilStiffness(MaterialData m) : base(m) { }

        /// <summary>
        /// Base values are copied first, then all seven fields directly. The subclass cannot reuse
        /// this method because it constructs a HardeningSoilStiffness, not the subclass.
        /// </summary>
        public override MaterialStiffness clone(MaterialData m)
        {
            HardeningSoilStiffness stiff = new HardeningSoilStiffness(m);
            stiff.copyBasePropertiesForClone(this);
            stiff._eRef50 = _eRef50;
            stiff._eRefOed = _eRefOed;
            stiff._eRefUr = _eRefUr;
            stiff._m = _m;
            stiff._referencePressure = _referencePressure;
            stiff._poissonsRatio = _poissonsRatio;
            stiff._pLimit = _pLimit;
            return stiff;
        }

        /// <summary>
        /// temp must be a HardeningSoilStiffness or a subclass of it. For any other type the as
        /// cast yields null and the first read throws. Setter assignments raise one event per
        /// changed value.
        /// </summary>
        public override void copyFrom(MaterialStiffness temp)
        {
            HardeningSoilStiffness m = temp as HardeningSoilStiffness;
            this.ERef50 = m.ERef50;
            this.ERefOed = m.ERefOed;
            this.ERefUr = m.ERefUr;
            this.M = m.M;
            this.ReferencePressure = m.ReferencePressure;
            this.PoissonsRatio = m.PoissonsRatio;
            this.PLimit = m.PLimit;
        }

        /// <summary>
        /// Every pressure default passes through convert_pressure, so it matches the given unit
        /// system. Before conversion, ERefUr is three times ERef50 and ERefOed (120 against 40). M
        /// and PoissonsRatio are plain numbers. The setters raise an event for each value that
        /// changes.
        /// </summary>
        public override void restoreDefaults(LORRAVIA.Units units)
        {
            this.ERef50 = units.convert_pressure(40, 1);
            this.ERefOed = units.convert_pressure(40, 1);
            this.ERefUr = units.convert_pressure(120, 1);
            this.M = 0.5;
            this.ReferencePressure = units.convert_pressure(0.1, 4);
            this.PoissonsRatio = 0.3;
            this.PLimit = units.convert_pressure(0.01, 4);
        }

        /// <summary>
        /// Save object to xml
        /// </summary>
        public override LORRAVIA.XObjectElement toXML(LORRAVIA.XObjectElement xStiffness, LORRAVIA.XDocumentWithMetadata xDoc)
        {
            // The base content is written first, then the seven values. The subclass appends its
            // own keys after these.
            base.toXML(xStiffness, xDoc);

            xStiffness.Item("ERef50", this._eRef50);
            xStiffness.Item("ERefOed", this._eRefOed);
            xStiffness.Item("ERefUr", this._eRefUr);
            xStiffness.Item("M", this._m);
            xStiffness.Item("ReferencePressure", this._referencePressure);
            xStiffness.Item("PoissonsRatio", this._poissonsRatio);
            xStiffness.Item("PLimit", this._pLimit);
            return xStiffness;
        }

        /// <summary>
        /// Deserialize from xml
        /// </summary>
        public override void fromXML(LORRAVIA.XObjectElement xStiffness, LORRAVIA.XDocumentWithMetadata xDoc)
        {
            base.fromXML(xStiffness, xDoc);

            // Fields are assigned directly, so loading raises no change events. Keys must match
            // those written by toXML.
            this._eRef50 = xStiffness.Item("ERef50", this._eRef50);
            this._eRefOed = xStiffness.Item("ERefOed", this._eRefOed);
            this._eRefUr = xStiffness.Item("ERefUr", this._eRefUr);
            this._m = xStiffness.Item("M", this._m);
            this._referencePressure = xStiffness.Item("ReferencePressure", this._referencePressure);
            this._poissonsRatio = xStiffness.Item("PoissonsRatio", this._poissonsRatio);
            this._pLimit = xStiffness.Item("PLimit", this._pLimit);
        }

        /// <summary>
        /// Swaps out from oldUnits to newUnits
        /// </summary>
        /// <param name="oldUnit"></param>
        /// <param name="newUnit"></param>
        public override void ConvertToUnit(LORRAVIA.Units oldUnit, LORRAVIA.Units newUnit)
        {
            // Each of the five pressure values is read from its field in the old units and written
            // back through its setter, so every value that actually changes raises an event. M and
            // PoissonsRatio are unitless and left alone. The subclass runs this before converting
            // its own pressure.
            ERef50 = LORRAVIA.Units.SpecialConversions(this._eRef50, oldUnit, newUnit,
                LORRAVIA.Unit.UnitType.PRESSURE, 3);
            ERefOed = LORRAVIA.Units.SpecialConversions(this._eRefOed, oldUnit, newUnit,
                LORRAVIA.Unit.UnitType.PRESSURE, 3);
            ERefUr = LORRAVIA.Units.SpecialConversions(this._eRefUr, oldUnit, newUnit,
                LORRAVIA.Unit.UnitType.PRESSURE, 3);
            ReferencePressure = LORRAVIA.Units.SpecialConversions(this._referencePressure, oldUnit, newUnit,
                LORRAVIA.Unit.UnitType.PRESSURE, 3);
            PLimit = LORRAVIA.Units.SpecialConversions(this._pLimit, oldUnit, newUnit,
                LORRAVIA.Unit.UnitType.PRESSURE, 3);
        }

        /// <summary>
        /// The declared ranges differ: ERef50 is open at zero, (0,inf), while ERefOed allows zero,
        /// [0,inf). The setter stores any value regardless and skips the event only when the value
        /// is unchanged.
        /// </summary>
        [LORRAVIA.DisplayProperty("E_Ref_50", "(0,inf)", LORRAVIA.Unit.UnitType.PRESSURE, "ERef50")]
        public double ERef50
        {
            get => this._eRef50;
            set
            {
                if (this._eRef50 != value)
                {
                    double prev = this._eRef50;
                    this._eRef50 = value;
                    this.RaisePropertyChanged("ERef50", prev, value);
                }
            }
        }

        [LORRAVIA.DisplayProperty("E_Ref_oed", "[0,inf)", LORRAVIA.Unit.UnitType.PRESSURE, "ERefOed")]
        public double ERefOed
        {
            get => this._eRefOed;
            set
            {
                if (this._eRefOed != value)
                {
                    double prev = this._eRefOed;
                    this._eRefOed = value;
                    this.RaisePropertyChanged("ERefOed", prev, value);
                }
            }
        }

        /// <summary>
        /// Declared as (-inf,inf), so the attribute states no bound for this value.
        /// </summary>
        [LORRAVIA.DisplayProperty("E_Ref_ur", "(-inf,inf)", LORRAVIA.Unit.UnitType.PRESSURE, "ERefUr")]
        public double ERefUr
        {
            get => this._eRefUr;
            set
            {
                if (this._eRefUr != value)
                {
                    double prev = this._eRefUr;
                    this._eRefUr = value;
                    this.RaisePropertyChanged("ERefUr", prev, value);
                }
            }
        }

        [LORRAVIA.DisplayProperty("m", "(-inf,inf)", LORRAVIA.Unit.UnitType.UNITLESS, "M")]
        public double M
        {
            get => this._m;
            set
            {
                if (this._m != value)
                {
                    double prev = this._m;
                    this._m = value;
                    this.RaisePropertyChanged("M", prev, value);
                }
            }
        }

        /// <summary>
        /// Declared open at zero, (0,inf), while the same property in the other stiffness classes
        /// states [0,inf).
        /// </summary>
        [LORRAVIA.DisplayProperty("Reference Pressure", "(0,inf)", LORRAVIA.Unit.UnitType.PRESSURE, "ReferencePressure")]
        public double ReferencePressure
        {
            get => this._referencePressure;
            set
            {
                if (this._referencePressure != value)
                {
                    double prev = this._referencePressure;
                    this._referencePressure = value;
                    this.RaisePropertyChanged("ReferencePressure", prev, value);
                }
            }
        }

        /// <summary>
        /// The range (0,0.5) excludes both ends; the default 0.3 falls inside it.
        /// </summary>
        [LORRAVIA.DisplayProperty("Poisson's Ratio", "(0,0.5)", LORRAVIA.Unit.UnitType.UNITLESS, "PoissonsRatio")]
        public double PoissonsRatio
        {
            get => this._poissonsRatio;
            set
            {
                if (this._poissonsRatio != value)
                {
                    double prev = this._poissonsRatio;
                    this._poissonsRatio = value;
                    this.RaisePropertyChanged("PoissonsRatio", prev, value);
                }
            }
        }

        [LORRAVIA.DisplayProperty("P Limit", "[0,inf)", LORRAVIA.Unit.UnitType.PRESSURE, "PLimit")]
        public double PLimit
        {
            get => this._pLimit;
            set
            {
                if (this._pLimit != value)
                {
                    double prev = this._pLimit;
                    this._pLimit = value;
                    this.RaisePropertyChanged("PLimit", prev, value);
                }
            }
        }

        /// <summary>
        /// Left empty: nothing on this object changes when it is called.
        /// </summary>
        public override void CopyLoadingToUnloading(MaterialStiffness fileStiff)
        {
        }

        public override LORRAVIA.RFCPropertyTree buildTree(LORRAVIA.IStagedProject proj)
        {
            // The subclass rebuilds this same list itself rather than calling this method. A node
            // added here does not appear in its tree unless it is added there too.
            LORRAVIA.RFCPropertyTree propertyTree = new LORRAVIA.RFCPropertyTree(this);
            propertyTree.AddNodeToRoot("ERef50");
            propertyTree.AddNodeToRoot("ERefOed");
            propertyTree.AddNodeToRoot("ERefUr");
            propertyTree.AddNodeToRoot("M");
            propertyTree.AddNodeToRoot("ReferencePressure");
            propertyTree.AddNodeToRoot("PoissonsRatio");
            propertyTree.AddNodeToRoot("PLimit");
            return propertyTree;
        }
    }
}
