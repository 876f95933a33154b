/*
 * Holds five numeric parameters for a soil stiffness model, including a reference pressure and a
 * Poisson's ratio, and keeps them consistent across editing, copying, XML storage and unit
 * changes. clone copies fields without events. copyFrom and restoreDefaults go through the
 * setters, so every changed value is announced. fromXML fills the fields after the base class has
 * loaded its own part. The key strings in toXML and fromXML and the names in buildTree all have to
 * match the property names. ReferencePressure is the only value with a pressure unit and the only
 * one ConvertToUnit touches.
 */
using System.Linq;

namespace RS3
{
    public class CYSoilDoubleYieldStiffness : MaterialStiffness
    {
        /// <summary>
        /// Backing fields. Only _referencePressure depends on the unit system; the other four are
        /// declared unitless by their DisplayProperty attributes.
        /// </summary>
        private double _kRefIso;
        private double _mK;
        private double _rK;
        private double _referencePressure;
        private double _poissonsRatio;

        public CYSoilDoubleYieldStiffness(MaterialData m) : base(m) { }

        /// <summary>
        /// Creates a new instance for the given MaterialData and copies the base values first, then
        /// the five fields directly. The copy therefore raises no change events while it is filled.
        /// </summary>
        public override MaterialStiffness clone(MaterialData m)
        {
            CYSoilDoubleYieldStiffness stiff = new CYSoilDoubleYieldStiffness(m);
            stiff.copyBasePropertiesForClone(this);
            stiff._kRefIso = _kRefIso;
            stiff._mK = _mK;
            stiff._rK = _rK;
            stiff._referencePressure = _referencePressure;
            stiff._poissonsRatio = _poissonsRatio;
            return stiff;
        }

        /// <summary>
        /// temp must be a CYSoilDoubleYieldStiffness. Otherwise the as cast gives null and reading
        /// m.KRefIso throws NullReferenceException. The setters raise one event for each value that
        /// actually changes.
        /// </summary>
        public override void copyFrom(MaterialStiffness temp)
        {
            CYSoilDoubleYieldStiffness m = temp as CYSoilDoubleYieldStiffness;
            this.KRefIso = m.KRefIso;
            this.MK = m.MK;
            this.RK = m.RK;
            this.ReferencePressure = m.ReferencePressure;
            this.PoissonsRatio = m.PoissonsRatio;
        }

        /// <summary>
        /// Defaults go through the setters, so each differing value raises a change event. MK =
        /// 0.5f and RK = 1f are float literals that widen exactly to 0.5 and 1.0. Only the
        /// reference pressure is converted, so it follows the given unit system.
        /// </summary>
        public override void restoreDefaults(LORRAVIA.Units units)
        {
            this.KRefIso = 10000;
            this.MK = 0.5f;
            this.RK = 1f;
            this.ReferencePressure = units.convert_pressure(0.1, 4);
            this.PoissonsRatio = 0.3;
        }

        /// <summary>
        /// Save object to xml
        /// </summary>
        public override LORRAVIA.XObjectElement toXML(LORRAVIA.XObjectElement xStiffness, LORRAVIA.XDocumentWithMetadata xDoc)
        {
            // The base content is written first and the five values follow. The keys here and in
            // fromXML must be spelled identically for a saved file to load back.
            base.toXML(xStiffness, xDoc);

            xStiffness.Item("KRefIso", this._kRefIso);
            xStiffness.Item("MK", this._mK);
            xStiffness.Item("RK", this._rK);
            xStiffness.Item("ReferencePressure", this._referencePressure);
            xStiffness.Item("PoissonsRatio", this._poissonsRatio);
            return xStiffness;
        }

        /// <summary>
        /// Deserialize from xml
        /// </summary>
        public override void fromXML(LORRAVIA.XObjectElement xStiffness, LORRAVIA.XDocumentWithMetadata xDoc)
        {
            base.fromXML(xStiffness, xDoc);

            // Direct field writes: loading raises no change events. Each current field value is
            // passed with its key.
            this._kRefIso = xStiffness.Item("KRefIso", this._kRefIso);
            this._mK = xStiffness.Item("MK", this._mK);
            this._rK = xStiffness.Item("RK", this._rK);
            this._referencePressure = xStiffness.Item("ReferencePressure", this._referencePressure);
            this._poissonsRatio = xStiffness.Item("PoissonsRatio", this._poissonsRatio);
        }

        /// <summary>
        /// Swaps out from oldUnits to newUnits
        /// </summary>
        /// <param name="oldUnit"></param>
        /// <param name="newUnit"></param>
        public override void ConvertToUnit(LORRAVIA.Units oldUnit, LORRAVIA.Units newUnit)
        {
            // The other four values are unitless, so only the reference pressure is rescaled. It
            // is assigned to the field, not the property, so no change event fires.
            this._referencePressure = LORRAVIA.Units.SpecialConversions(this._referencePressure, oldUnit, newUnit,
                LORRAVIA.Unit.UnitType.PRESSURE, 3);
        }

        /// <summary>
        /// An event is raised only when the new value differs. Because the check uses !=, assigning
        /// NaN always counts as a change, since NaN never equals itself. The range string in the
        /// attribute is not tested by the setter.
        /// </summary>
        [LORRAVIA.DisplayProperty("K Ref iso", "[0,inf)", LORRAVIA.Unit.UnitType.UNITLESS, "KRefIso")]
        public double KRefIso
        {
            get => this._kRefIso;
            set
            {
                if (this._kRefIso != value)
                {
                    double prev = this._kRefIso;
                    this._kRefIso = value;
                    this.RaisePropertyChanged("KRefIso", prev, value);
                }
            }
        }

        [LORRAVIA.DisplayProperty("m K", "[0,inf)", LORRAVIA.Unit.UnitType.UNITLESS, "MK")]
        public double MK
        {
            get => this._mK;
            set
            {
                if (this._mK != value)
                {
                    double prev = this._mK;
                    this._mK = value;
                    this.RaisePropertyChanged("MK", prev, value);
                }
            }
        }

        [LORRAVIA.DisplayProperty("R K", "[0,inf)", LORRAVIA.Unit.UnitType.UNITLESS, "RK")]
        public double RK
        {
            get => this._rK;
            set
            {
                if (this._rK != value)
                {
                    double prev = this._rK;
                    this._rK = value;
                    this.RaisePropertyChanged("RK", prev, value);
                }
            }
        }

        [LORRAVIA.DisplayProperty("Reference Pressure", "[0,inf)", LORRAVIA.Unit.UnitType.PRESSURE, "ReferencePressure")]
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
        /// The range string here is half-open, [0,0.5), unlike the [0,inf) of the other values; the
        /// default 0.3 lies inside it.
        /// </summary>
        [LORRAVIA.DisplayProperty("Poisson's Ratio", "[0,0.5)", LORRAVIA.Unit.UnitType.UNITLESS, "PoissonsRatio")]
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

        /// <summary>
        /// Left empty: nothing on this object changes when it is called.
        /// </summary>
        public override void CopyLoadingToUnloading(MaterialStiffness fileStiff)
        {
        }

        public override LORRAVIA.RFCPropertyTree buildTree(LORRAVIA.IStagedProject proj)
        {
            // Nodes are named by property name strings, which must match the properties exactly.
            // Their order follows the order of these calls.
            LORRAVIA.RFCPropertyTree propertyTree = new LORRAVIA.RFCPropertyTree(this);
            propertyTree.AddNodeToRoot("KRefIso");
            propertyTree.AddNodeToRoot("MK");
            propertyTree.AddNodeToRoot("RK");
            propertyTree.AddNodeToRoot("ReferencePressure");
            propertyTree.AddNodeToRoot("PoissonsRatio");
            return propertyTree;
        }
    }
}
