/*
 * Holds four parameters for a Manzari and Dafalias soil model: G0, V, an atmospheric pressure Patm
 * and an initial void ratio. Only Patm has a pressure unit, so it is the value converted when
 * units change and the only default that depends on the unit system. clone copies fields without
 * events. copyFrom and restoreDefaults assign through the setters and raise an event per changed
 * value. fromXML writes fields directly after the base load. The XML keys and the buildTree names
 * must stay equal to the property names.
 */
using System;
using System.Linq;

namespace RS3
{
    public class ManzariAndDafaliasStiffness : MaterialStiffness
    {
        /// <summary>
        /// This model keeps no separate unloading data, so there is nothing to copy.
        /// </summary>
        public override void CopyLoadingToUnloading(MaterialStiffness fileStiff)
        {
        }

        /// <summary>
        /// Backing fields. Only _patm depends on the unit system; the attributes declare the other
        /// three unitless.
        /// </summary>
        private double _g0;
        private double _v;
        private double _patm;
        private double _initialVoidRatio;

        public ManzariAndDafaliasStiffness(MaterialData m) : base(m) { }

        /// <summary>
        /// Base values are copied first, then the four fields directly, so the new object raises no
        /// change events while it is filled.
        /// </summary>
        public override MaterialStiffness clone(MaterialData m)
        {
            ManzariAndDafaliasStiffness retval = new ManzariAndDafaliasStiffness(m);
            retval.copyBasePropertiesForClone(this);
            retval._g0 = _g0;
            retval._v = _v;
            retval._patm = _patm;
            retval._initialVoidRatio = _initialVoidRatio;
            return retval;
        }

        /// <summary>
        /// temp must be a ManzariAndDafaliasStiffness. For any other type the as cast yields null
        /// and reading m.G0 throws NullReferenceException.
        /// </summary>
        public override void copyFrom(MaterialStiffness temp)
        {
            ManzariAndDafaliasStiffness m = temp as ManzariAndDafaliasStiffness;
            this.G0 = m.G0;
            this.V = m.V;
            this.Patm = m.Patm;
            this.InitialVoidRatio = m.InitialVoidRatio;
        }

        public override void restoreDefaults(LORRAVIA.Units units)
        {
            // G0, V and InitialVoidRatio are unitless fixed numbers. V = 0.05 sits inside the
            // (0,5) range its attribute declares.
            this.G0 = 125;
            this.V = 0.05;
            // The 0.1 MPa (atmospheric) default is converted into the current project units so that the stored
            // value always matches the active unit system.
            this.Patm = units.convert_pressure(0.1, 1);
            this.InitialVoidRatio = 0.9;
        }

        /// <summary>
        /// Save object to xml
        /// </summary>
        public override LORRAVIA.XObjectElement toXML(LORRAVIA.XObjectElement xStiffness, LORRAVIA.XDocumentWithMetadata xDoc)
        {
            // The base content is written first, then the four values under keys that fromXML
            // reads back with the same spelling.
            base.toXML(xStiffness, xDoc);

            xStiffness.Item("G0", this._g0);
            xStiffness.Item("V", this._v);
            xStiffness.Item("Patm", this._patm);
            xStiffness.Item("InitialVoidRatio", this._initialVoidRatio);
            return xStiffness;
        }

        /// <summary>
        /// Deserialize from xml
        /// </summary>
        public override void fromXML(LORRAVIA.XObjectElement xStiffness, LORRAVIA.XDocumentWithMetadata xDoc)
        {
            base.fromXML(xStiffness, xDoc);

            // Fields are assigned directly, so loading raises no change events.
            this._g0 = xStiffness.Item("G0", this._g0);
            this._v = xStiffness.Item("V", this._v);
            this._patm = xStiffness.Item("Patm", this._patm);
            this._initialVoidRatio = xStiffness.Item("InitialVoidRatio", this._initialVoidRatio);
        }

        /// <summary>
        /// Swaps out from oldUnits to newUnits
        /// </summary>
        /// <param name="oldUnit"></param>
        /// <param name="newUnit"></param>
        public override void ConvertToUnit(LORRAVIA.Units oldUnit, LORRAVIA.Units newUnit)
        {
            // Patm goes through its setter, so a change event fires when the value moves. G0, V
            // and InitialVoidRatio are unitless and left as they are.
            this.Patm = LORRAVIA.Units.SpecialConversions(this._patm, oldUnit, newUnit,
                LORRAVIA.Unit.UnitType.PRESSURE, 3);
        }

        public override LORRAVIA.RFCPropertyTree buildTree(LORRAVIA.IStagedProject proj)
        {
            // Node names must match the property names; the nodes follow the order of these calls.
            LORRAVIA.RFCPropertyTree propertyTree = new LORRAVIA.RFCPropertyTree(this);
            propertyTree.AddNodeToRoot("G0");
            propertyTree.AddNodeToRoot("V");
            propertyTree.AddNodeToRoot("Patm");
            propertyTree.AddNodeToRoot("InitialVoidRatio");
            return propertyTree;
        }

        /// <summary>
        /// The setter stores any value and raises an event only when the value differs; the range
        /// string in the attribute is not checked here.
        /// </summary>
        [LORRAVIA.DisplayProperty("G0 Parameter", "(0,inf)", LORRAVIA.Unit.UnitType.UNITLESS, "G0")]
        public double G0
        {
            get => this._g0;
            set
            {
                if (this._g0 != value)
                {
                    double prev = this._g0;
                    this._g0 = value;
                    this.RaisePropertyChanged("G0", prev, value);
                }
            }
        }

        [LORRAVIA.DisplayProperty("v Parameter", "(0,5)", LORRAVIA.Unit.UnitType.UNITLESS, "V")]
        public double V
        {
            get => this._v;
            set
            {
                if (this._v != value)
                {
                    double prev = this._v;
                    this._v = value;
                    this.RaisePropertyChanged("V", prev, value);
                }
            }
        }

        [LORRAVIA.DisplayProperty("Patm Parameter", "(0,inf)", LORRAVIA.Unit.UnitType.PRESSURE, "Patm")]
        public double Patm
        {
            get => this._patm;
            set
            {
                if (this._patm != value)
                {
                    double prev = this._patm;
                    this._patm = value;
                    this.RaisePropertyChanged("Patm", prev, value);
                }
            }
        }

        /// <summary>
        /// Declared [0,inf), so zero is listed as allowed, while G0 and Patm are declared open at
        /// zero.
        /// </summary>
        [LORRAVIA.DisplayProperty("Initial Void Ratio", "[0,inf)", LORRAVIA.Unit.UnitType.UNITLESS, "InitialVoidRatio")]
        public double InitialVoidRatio
        {
            get => this._initialVoidRatio;
            set
            {
                if (this._initialVoidRatio != value)
                {
                    double prev = this._initialVoidRatio;
                    this._initialVoidRatio = value;
                    this.RaisePropertyChanged("InitialVoidRatio", prev, value);
                }
            }
        }
    }

}
