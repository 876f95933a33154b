/*
 * Extends the hardening soil parameters with two small-strain values: G0Ref, a pressure, and
 * Gamma07, which is unitless. copyFrom, restoreDefaults, toXML, fromXML and ConvertToUnit run the
 * base version first and then handle the two extra values. The saved element therefore holds the
 * base keys followed by G0Ref and Gamma07. clone and buildTree do not call the base and instead
 * list every value themselves.
 */
using System.Linq;

namespace RS3
{
    public class HardeningSoilWithSmallStrainStiffness : HardeningSoilStiffness
    {
        private double _g0Ref;
        private double _gamma07;

        public HardeningSoilWithSmallStrainStiffness(MaterialData m) : base(m) { }

        /// <summary>
        /// Built from scratch rather than through base.clone, which would return a plain
        /// HardeningSoilStiffness. The base fields are private, so values go through the public
        /// setters. Each value that differs from the new object's zero raises a change event on the
        /// copy.
        /// </summary>
        public override MaterialStiffness clone(MaterialData m)
        {
            HardeningSoilWithSmallStrainStiffness stiff = new HardeningSoilWithSmallStrainStiffness(m);
            stiff.copyBasePropertiesForClone(this);
            stiff.ERef50 = this.ERef50;
            stiff.ERefOed = this.ERefOed;
            stiff.ERefUr = this.ERefUr;
            stiff.M = this.M;
            stiff.ReferencePressure = this.ReferencePressure;
            stiff.PoissonsRatio = this.PoissonsRatio;
            stiff.PLimit = this.PLimit;
            stiff.G0Ref = this.G0Ref;
            stiff.Gamma07 = this.Gamma07;
            return stiff;
        }

        /// <summary>
        /// The base copy handles the seven shared values. temp must be this subclass; otherwise m
        /// is null and reading G0Ref throws NullReferenceException.
        /// </summary>
        public override void copyFrom(MaterialStiffness temp)
        {
            base.copyFrom(temp);
            HardeningSoilWithSmallStrainStiffness m = temp as HardeningSoilWithSmallStrainStiffness;
            this.G0Ref = m.G0Ref;
            this.Gamma07 = m.Gamma07;
        }

        /// <summary>
        /// Base defaults are applied first. G0Ref is then converted like the other pressures, and
        /// Gamma07 is set to 2e-4 as a plain unitless number.
        /// </summary>
        public override void restoreDefaults(LORRAVIA.Units units)
        {
            base.restoreDefaults(units);
            this.G0Ref = units.convert_pressure(200, 1);
            this.Gamma07 = 2e-4;
        }

        /// <summary>
        /// Save object to xml
        /// </summary>
        public override LORRAVIA.XObjectElement toXML(LORRAVIA.XObjectElement xStiffness, LORRAVIA.XDocumentWithMetadata xDoc)
        {
            base.toXML(xStiffness, xDoc);

            xStiffness.Item("G0Ref", this._g0Ref);
            xStiffness.Item("Gamma07", this._gamma07);
            return xStiffness;
        }

        /// <summary>
        /// Deserialize from xml
        /// </summary>
        public override void fromXML(LORRAVIA.XObjectElement xStiffness, LORRAVIA.XDocumentWithMetadata xDoc)
        {
            // Direct field writes after the base load, so the two extra values raise no change
            // events.
            base.fromXML(xStiffness, xDoc);
            this._g0Ref = xStiffness.Item("G0Ref", this._g0Ref);
            this._gamma07 = xStiffness.Item("Gamma07", this._gamma07);
        }

        /// <summary>
        /// Swaps out from oldUnits to newUnits
        /// </summary>
        /// <param name="oldUnit"></param>
        /// <param name="newUnit"></param>
        public override void ConvertToUnit(LORRAVIA.Units oldUnit, LORRAVIA.Units newUnit)
        {
            // The base first converts its five pressures. Gamma07 is unitless, so only G0Ref is
            // rescaled here, through its setter.
            base.ConvertToUnit(oldUnit, newUnit);
            this.G0Ref = LORRAVIA.Units.SpecialConversions(this._g0Ref, oldUnit, newUnit,
                LORRAVIA.Unit.UnitType.PRESSURE, 3);
        }

        [LORRAVIA.DisplayProperty("G0_ref", "(-inf,inf)", LORRAVIA.Unit.UnitType.PRESSURE, "G0Ref")]
        public double G0Ref
        {
            get => this._g0Ref;
            set
            {
                if (this._g0Ref != value)
                {
                    double prev = this._g0Ref;
                    this._g0Ref = value;
                    this.RaisePropertyChanged("G0Ref", prev, value);
                }
            }
        }

        [LORRAVIA.DisplayProperty("Gamma_07", "(-inf,inf)", LORRAVIA.Unit.UnitType.UNITLESS, "Gamma07")]
        public double Gamma07
        {
            get => this._gamma07;
            set
            {
                if (this._gamma07 != value)
                {
                    double prev = this._gamma07;
                    this._gamma07 = value;
                    this.RaisePropertyChanged("Gamma07", prev, value);
                }
            }
        }

        /// <summary>
        /// Repeats the base node list and appends the two extra nodes. Keep it in step with the
        /// base buildTree when a base property is added.
        /// </summary>
        public override LORRAVIA.RFCPropertyTree buildTree(LORRAVIA.IStagedProject proj)
        {
            LORRAVIA.RFCPropertyTree propertyTree = new LORRAVIA.RFCPropertyTree(this);
            propertyTree.AddNodeToRoot("ERef50");
            propertyTree.AddNodeToRoot("ERefOed");
            propertyTree.AddNodeToRoot("ERefUr");
            propertyTree.AddNodeToRoot("M");
            propertyTree.AddNodeToRoot("ReferencePressure");
            propertyTree.AddNodeToRoot("PoissonsRatio");
            propertyTree.AddNodeToRoot("PLimit");
            propertyTree.AddNodeToRoot("G0Ref");
            propertyTree.AddNodeToRoot("Gamma07");
            return propertyTree;
        }
    }
}
