/*
 * Holds five numeric parameters for one soil stiffness model (GRef, NG, KRef, MK and
 * ReferencePressure) and moves them between the editor, saved XML and unit systems. Values arrive
 * by four routes. clone copies fields and raises no events. copyFrom and restoreDefaults assign
 * through the setters, so each changed value is announced. fromXML writes fields after the base
 * load. The key strings in toXML and fromXML and the names in buildTree must all match the
 * property names. ReferencePressure is the only value with a pressure unit and the only one
 * ConvertToUnit rescales.
 */
using System.Linq;

namespace RS3
{
    public class CHSoilStiffness : MaterialStiffness
    {
        /// <summary>
        /// Backing fields. clone, fromXML and ConvertToUnit write these directly and raise no
        /// change events; every other write goes through the properties.
        /// </summary>
        private double _gRef;
        private double _nG;
        private double _kRef;
        private double _mK;
        private double _referencePressure;

        public CHSoilStiffness(MaterialData m) : base(m) { }

        /// <summary>
        /// Builds a separate copy bound to the given MaterialData. Base values come through
        /// copyBasePropertiesForClone, then the five fields are copied directly, so the new object
        /// raises no events while it is being filled.
        /// </summary>
        public override MaterialStiffness clone(MaterialData m)
        {
            CHSoilStiffness stiff = new CHSoilStiffness(m);
            stiff.copyBasePropertiesForClone(this);
            stiff._gRef = _gRef;
            stiff._nG = _nG;
            stiff._kRef = _kRef;
            stiff._mK = _mK;
            stiff._referencePressure = _referencePressure;
            return stiff;
        }

        /// <summary>
        /// temp must be a CHSoilStiffness. The as cast yields null for any other type, and the
        /// first read of m then throws NullReferenceException. Each assignment goes through a
        /// setter, so every value that differs raises its own change event, in the order below.
        /// </summary>
        public override void copyFrom(MaterialStiffness temp)
        {
            CHSoilStiffness m = temp as CHSoilStiffness;
            this.GRef = m.GRef;
            this.NG = m.NG;
            this.KRef = m.KRef;
            this.MK = m.MK;
            this.ReferencePressure = m.ReferencePressure;
        }

        /// <summary>
        /// Resets through the setters, so a change event fires for each value that differs. The
        /// 0.5f float literals widen exactly to 0.5 as doubles. Only the reference pressure goes
        /// through convert_pressure; GRef, NG, KRef and MK are unitless fixed numbers.
        /// </summary>
        public override void restoreDefaults(LORRAVIA.Units units)
        {
            this.GRef = 1000;
            this.NG = 0.5f;
            this.KRef = 3000;
            this.MK = 0.5f;
            this.ReferencePressure = units.convert_pressure(0.1, 4);
        }

        /// <summary>
        /// Save object to xml
        /// </summary>
        public override LORRAVIA.XObjectElement toXML(LORRAVIA.XObjectElement xStiffness, LORRAVIA.XDocumentWithMetadata xDoc)
        {
            // The base content is written first, then the five values. fromXML must read them back
            // under identically spelled keys, or saved files will not restore these values.
            base.toXML(xStiffness, xDoc);

            xStiffness.Item("GRef", this._gRef);
            xStiffness.Item("NG", this._nG);
            xStiffness.Item("KRef", this._kRef);
            xStiffness.Item("MK", this._mK);
            xStiffness.Item("ReferencePressure", this._referencePressure);

            return xStiffness;
        }

        /// <summary>
        /// Deserialize from xml
        /// </summary>
        public override void fromXML(LORRAVIA.XObjectElement xStiffness, LORRAVIA.XDocumentWithMetadata xDoc)
        {
            base.fromXML(xStiffness, xDoc);

            // Fields are assigned directly, so loading raises no change events. The current field
            // value is passed along with each key.
            this._gRef = xStiffness.Item("GRef", this._gRef);
            this._nG = xStiffness.Item("NG", this._nG);
            this._kRef = xStiffness.Item("KRef", this._kRef);
            this._mK = xStiffness.Item("MK", this._mK);
            this._referencePressure = xStiffness.Item("ReferencePressure", this._referencePressure);
        }

        /// <summary>
        /// Swaps out from oldUnits to newUnits
        /// </summary>
        /// <param name="oldUnit"></param>
        /// <param name="newUnit"></param>
        public override void ConvertToUnit(LORRAVIA.Units oldUnit, LORRAVIA.Units newUnit)
        {
            // Only ReferencePressure is declared with the PRESSURE unit type, so it alone is
            // rescaled. The field is assigned directly, so no change event fires.
            this._referencePressure = LORRAVIA.Units.SpecialConversions(this._referencePressure, oldUnit, newUnit,
                LORRAVIA.Unit.UnitType.PRESSURE, 3);
        }

        /// <summary>
        /// The attribute supplies the label, the range string, the unit type and the property name;
        /// the setter itself stores any value. An equal value is ignored, and a different one is
        /// stored and then announced with both the old and the new value.
        /// </summary>
        [LORRAVIA.DisplayProperty("G Ref", "[0,inf)", LORRAVIA.Unit.UnitType.UNITLESS, "GRef")]
        public double GRef
        {
            get => this._gRef;
            set
            {
                if (this._gRef != value)
                {
                    double prev = this._gRef;
                    this._gRef = value;
                    this.RaisePropertyChanged("GRef", prev, value);
                }
            }
        }

        [LORRAVIA.DisplayProperty("n G", "[0,inf)", LORRAVIA.Unit.UnitType.UNITLESS, "NG")]
        public double NG
        {
            get => this._nG;
            set
            {
                if (this._nG != value)
                {
                    double prev = this._nG;
                    this._nG = value;
                    this.RaisePropertyChanged("NG", prev, value);
                }
            }
        }

        [LORRAVIA.DisplayProperty("K Ref", "[0,inf)", LORRAVIA.Unit.UnitType.UNITLESS, "KRef")]
        public double KRef
        {
            get => this._kRef;
            set
            {
                if (this._kRef != value)
                {
                    double prev = this._kRef;
                    this._kRef = value;
                    this.RaisePropertyChanged("KRef", prev, value);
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
        /// Left empty: calling it changes nothing on this object.
        /// </summary>
        public override void CopyLoadingToUnloading(MaterialStiffness fileStiff)
        {
        }

        public override LORRAVIA.RFCPropertyTree buildTree(LORRAVIA.IStagedProject proj)
        {
            // Nodes are named by property name strings, which must match the properties exactly.
            // The nodes appear in the order of these calls.
            LORRAVIA.RFCPropertyTree propertyTree = new LORRAVIA.RFCPropertyTree(this);
            propertyTree.AddNodeToRoot("GRef");
            propertyTree.AddNodeToRoot("NG");
            propertyTree.AddNodeToRoot("KRef");
            propertyTree.AddNodeToRoot("MK");
            propertyTree.AddNodeToRoot("ReferencePressure");
            return propertyTree;
        }
    }

}
