/*
 * Stores the elastic stiffness inputs of a Norsand model: a shear modulus at a reference pressure,
 * that reference pressure, a modulus exponent, a Poisson's ratio and a minimum shear modulus.
 * clone, toXML, fromXML and restoreDefaults each handle all five values, while ConvertToUnit
 * changes only the three pressure-typed ones. buildTree puts all five properties in one flat list,
 * in the same order they are saved. Bulk operations write the fields directly, while single edits
 * go through setters that raise change events.
 */
#nullable disable
using LORRAVIA;

namespace RS3
{
    public class NorsandStiffness : MaterialStiffness
    {
        /// <summary>
        /// This model keeps no separate unloading data, so there is nothing to copy.
        /// </summary>
        public override void CopyLoadingToUnloading(MaterialStiffness fileStiff)
        {
        }

        /// <summary>
        /// Tagged as PRESSURE and converted by ConvertToUnit; its display range excludes zero.
        /// </summary>
        private double _shearModulusAtRefPressure;
        private double _refPressureForShearModulus;
        /// <summary>
        /// Unitless, with a display range of [0,1], so ConvertToUnit leaves it unchanged.
        /// </summary>
        private double _modulusExponent;
        private double _poissonsRatio;
        /// <summary>
        /// A pressure-typed lower limit, converted with the other pressures; its display range is
        /// (0,inf).
        /// </summary>
        private double _minimumShearModulus;

        public NorsandStiffness(MaterialData m):base(m)
        {
        }

        /// <summary>
        /// Base-class properties are copied first through copyBasePropertiesForClone. Then the five
        /// fields are assigned directly, so the new instance raises no change events while it is
        /// being built.
        /// </summary>
        public override MaterialStiffness clone(MaterialData m)
        {
            NorsandStiffness le = new NorsandStiffness(m);
            le.copyBasePropertiesForClone(this);
            le._shearModulusAtRefPressure = _shearModulusAtRefPressure;
            le._refPressureForShearModulus = _refPressureForShearModulus;
            le._modulusExponent = _modulusExponent;
            le._poissonsRatio = _poissonsRatio;
            le._minimumShearModulus = _minimumShearModulus;
            return le;
        }

        /// <summary>
        /// The base class writes its part first; the keys come from nameof, so renaming a property
        /// changes the key saved and read.
        /// </summary>
        public override XObjectElement toXML(XObjectElement xStiffness, XDocumentWithMetadata xDoc)
        {
            base.toXML(xStiffness, xDoc);
            xStiffness.Item(nameof(ShearModulusAtRefPressure), _shearModulusAtRefPressure);
            xStiffness.Item(nameof(RefPressureForShearModulus), _refPressureForShearModulus);
            xStiffness.Item(nameof(ModulusExponent), _modulusExponent);
            xStiffness.Item(nameof(PoissonsRatio), _poissonsRatio);
            xStiffness.Item(nameof(MinimumShearModulus), _minimumShearModulus);
            return xStiffness;
        }

        /// <summary>
        /// Must read the same keys toXML writes. Each read passes the current field value as its
        /// second argument, and the assignments bypass the setters.
        /// </summary>
        public override void fromXML(XObjectElement xStiffness, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xStiffness, xDoc);
            _shearModulusAtRefPressure = xStiffness.Item(nameof(ShearModulusAtRefPressure),_shearModulusAtRefPressure);
            _refPressureForShearModulus = xStiffness.Item(nameof(RefPressureForShearModulus),_refPressureForShearModulus);
            _modulusExponent = xStiffness.Item(nameof(ModulusExponent),_modulusExponent);
            _poissonsRatio = xStiffness.Item(nameof(PoissonsRatio),_poissonsRatio);
            _minimumShearModulus = xStiffness.Item(nameof(MinimumShearModulus),_minimumShearModulus);
        }

        /// <summary>
        /// Pressure defaults go through units.convert_pressure so they are expressed in the given
        /// unit system. The exponent and Poisson's ratio are unitless constants. Fields are set
        /// directly, so no change events fire.
        /// </summary>
        public override void restoreDefaults(LORRAVIA.Units units)
        {
            _shearModulusAtRefPressure = units.convert_pressure(40, 1);
            _refPressureForShearModulus = units.convert_pressure(0.01, 2);
            _modulusExponent = 0.5;
            _poissonsRatio = 0.3;
            _minimumShearModulus = units.convert_pressure(0.001, 3);
        }

        /// <summary>
        /// After the base class converts its values, the three PRESSURE-tagged fields are
        /// converted. ModulusExponent and PoissonsRatio are unitless and are left unchanged.
        /// </summary>
        public override void ConvertToUnit(LORRAVIA.Units oldUnit, LORRAVIA.Units newUnit)
        {
            base.ConvertToUnit(oldUnit, newUnit);
            _shearModulusAtRefPressure = LORRAVIA.Units.SpecialConversions(_shearModulusAtRefPressure, oldUnit, newUnit, LORRAVIA.Unit.UnitType.PRESSURE, 3);
            _refPressureForShearModulus = LORRAVIA.Units.SpecialConversions(_refPressureForShearModulus, oldUnit, newUnit, LORRAVIA.Unit.UnitType.PRESSURE, 3);
            _minimumShearModulus = LORRAVIA.Units.SpecialConversions(_minimumShearModulus, oldUnit, newUnit, LORRAVIA.Unit.UnitType.PRESSURE, 3);
        }

        [DisplayProperty("Shear Modulus at Reference Pressure", "(0,inf)", LORRAVIA.Unit.UnitType.PRESSURE)]
        public double ShearModulusAtRefPressure
        {
            get => _shearModulusAtRefPressure;
            set
            {
                // Notifies only on a real change, passing both the old and the new value. The
                // other four setters follow the same pattern.
                if (_shearModulusAtRefPressure != value)
                {
                    double old = _shearModulusAtRefPressure;
                    _shearModulusAtRefPressure = value;
                    RaisePropertyChanged(nameof(ShearModulusAtRefPressure), old, value);
                }
            }
        }

        [DisplayProperty("Reference Pressure for Shear Modulus", "(0,inf)", LORRAVIA.Unit.UnitType.PRESSURE)]
        public double RefPressureForShearModulus
        {
            get => _refPressureForShearModulus;
            set
            {
                if (_refPressureForShearModulus != value)
                {
                    double old = _refPressureForShearModulus;
                    _refPressureForShearModulus = value;
                    RaisePropertyChanged(nameof(RefPressureForShearModulus), old, value);
                }
            }
        }

        [DisplayProperty("Modulus Exponent", "[0,1]", LORRAVIA.Unit.UnitType.UNITLESS)]
        public double ModulusExponent
        {
            get => _modulusExponent;
            set
            {
                if (_modulusExponent != value)
                {
                    double old = _modulusExponent;
                    _modulusExponent = value;
                    RaisePropertyChanged(nameof(ModulusExponent), old, value);
                }
            }
        }

        [DisplayProperty("Poisson's Ratio", "(0,0.5)", LORRAVIA.Unit.UnitType.UNITLESS)]
        public double PoissonsRatio
        {
            get => _poissonsRatio;
            set
            {
                if (_poissonsRatio != value)
                {
                    double old = _poissonsRatio;
                    _poissonsRatio = value;
                    RaisePropertyChanged(nameof(PoissonsRatio), old, value);
                }
            }
        }

        [DisplayProperty("Minimum Shear Modulus", "(0,inf)", LORRAVIA.Unit.UnitType.PRESSURE)]
        public double MinimumShearModulus
        {
            get => _minimumShearModulus;
            set
            {
                if (_minimumShearModulus != value)
                {
                    double old = _minimumShearModulus;
                    _minimumShearModulus = value;
                    RaisePropertyChanged(nameof(MinimumShearModulus), old, value);
                }
            }
        }

        /// <summary>
        /// Adds one root node per property, in the same order toXML writes them.
        /// </summary>
        public override LORRAVIA.RFCPropertyTree buildTree(LORRAVIA.IStagedProject proj)
        {
            LORRAVIA.RFCPropertyTree treeRoot = new LORRAVIA.RFCPropertyTree(this);
            treeRoot.AddNodeToRoot(nameof(ShearModulusAtRefPressure));
            treeRoot.AddNodeToRoot(nameof(RefPressureForShearModulus));
            treeRoot.AddNodeToRoot(nameof(ModulusExponent));
            treeRoot.AddNodeToRoot(nameof(PoissonsRatio));
            treeRoot.AddNodeToRoot(nameof(MinimumShearModulus));
            return treeRoot;
        }
    }
}
