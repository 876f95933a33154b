/*
 * Holds the two parameters of a soft soil stiffness model, a Poisson's ratio and a pressure limit.
 * copyFrom, toXML, fromXML and ConvertToUnit run the base version before handling these two
 * values. restoreDefaults writes the fields directly, so a reset raises no change events. clone,
 * copyFrom and ConvertToUnit instead use the setters, which announce each changed value.
 */
using System.Linq;

namespace RS3
{
    public class SoftSoilStiffness : MaterialStiffness
    {
        /// <summary>
        /// This model keeps no separate unloading data, so there is nothing to copy.
        /// </summary>
        public override void CopyLoadingToUnloading(MaterialStiffness fileStiff)
        {
        }

        private double _poissonsRatio;
        private double _pLimit;

        public SoftSoilStiffness(MaterialData m) : base(m) { }

        /// <summary>
        /// Values go through the setters of the new object, so each one that differs from its
        /// initial zero raises a change event on the copy.
        /// </summary>
        public override MaterialStiffness clone(MaterialData m)
        {
            SoftSoilStiffness stiff = new SoftSoilStiffness(m);
            stiff.copyBasePropertiesForClone(this);
            stiff.PoissonsRatio = this.PoissonsRatio;
            stiff.PLimit = this.PLimit;
            return stiff;
        }

        /// <summary>
        /// The base copy runs first. temp must be a SoftSoilStiffness; otherwise m is null and
        /// reading PoissonsRatio throws NullReferenceException.
        /// </summary>
        public override void copyFrom(MaterialStiffness temp)
        {
            base.copyFrom(temp);
            SoftSoilStiffness m = temp as SoftSoilStiffness;
            this.PoissonsRatio = m.PoissonsRatio;
            this.PLimit = m.PLimit;
        }

        /// <summary>
        /// Fields are assigned directly, so listeners see no change event for this reset. The
        /// pressure limit is converted into the given unit system; the ratio 0.3 is unitless.
        /// </summary>
        public override void restoreDefaults(LORRAVIA.Units units)
        {
            this._poissonsRatio = 0.3;
            this._pLimit = units.convert_pressure(0.01, 2);
        }

        /// <summary>
        /// Save object to xml
        /// </summary>
        public override LORRAVIA.XObjectElement toXML(LORRAVIA.XObjectElement xStiffness, LORRAVIA.XDocumentWithMetadata xDoc)
        {
            // Base content first, then the two values; the keys must match those read in fromXML.
            base.toXML(xStiffness, xDoc);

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
            // Base conversion runs first. Only PLimit is a pressure here, and it is set through
            // its setter, so it raises an event when it changes.
            base.ConvertToUnit(oldUnit, newUnit);
            this.PLimit = LORRAVIA.Units.SpecialConversions(this._pLimit, oldUnit, newUnit,
                LORRAVIA.Unit.UnitType.PRESSURE, 3);
        }

        /// <summary>
        /// The range (0,0.5) is open at both ends; the default 0.3 lies inside it. The setter
        /// stores any value and raises an event only when the value differs.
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

        public override LORRAVIA.RFCPropertyTree buildTree(LORRAVIA.IStagedProject proj)
        {
            // Node names must match the property names exactly; the nodes follow the order of
            // these calls.
            LORRAVIA.RFCPropertyTree propertyTree = new LORRAVIA.RFCPropertyTree(this);
            propertyTree.AddNodeToRoot("PoissonsRatio");
            propertyTree.AddNodeToRoot("PLimit");
            return propertyTree;
        }
    }
}
