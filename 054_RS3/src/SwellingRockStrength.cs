/*
 * Holds swelling rock parameters on top of PlaxisBaseStrength: six unitless A and K_Swell
 * coefficients and strain limits, four pressure values for swelling stress limits and coupling,
 * and two enum choices for the formation and the water condition. Cloning, defaults, XML reading
 * and writing, and unit conversion each call the base version first and then handle these twelve
 * fields. Cloning, defaults and the tree also include the unsaturated soil settings. Values reach
 * the fields either through setters, which raise change events on a real change, or directly from
 * XML and unit conversion, which raise none.
 */
using System.Linq;
using LORRAVIA;

namespace RS3
{
    public class SwellingRockStrength : PlaxisBaseStrength
    {
        #region Enums

        /// <summary>
        /// Each member carries a description and a file label; for WITTKE and ANAGNOSTOU the two
        /// strings are the same.
        /// </summary>
        public enum eSwellingFormationType
        {
            [DescriptionWithFileLabel("Wittke", "Wittke")]
            WITTKE,

            [DescriptionWithFileLabel("Anagnostou", "Anagnostou")]
            ANAGNOSTOU
        }

        /// <summary>
        /// Unlike the formation enum, SWELLING_AT_WATER has a file label that differs from its
        /// description.
        /// </summary>
        public enum eWaterConditionType
        {
            [DescriptionWithFileLabel("Swelling", "Swelling")]
            SWELLING,

            [DescriptionWithFileLabel("Swelling at the Presence of Water", "SwellingAtWater")]
            SWELLING_AT_WATER
        }

        #endregion Enums

        #region Data Members

        /// <summary>
        /// These are backing fields for the display properties below; toXML, fromXML and
        /// ConvertToUnit use them directly, bypassing the setters and their change events.
        /// </summary>
        private double _a0;
        private double _aElastic;
        private double _aPlastic;
        /// <summary>
        /// The field and property names mention APlastic, while the XML key is
        /// "MaxVolumetricStrainPlastic"; the same key is used in both toXML and fromXML.
        /// </summary>
        private double _maxVolumetricStrainAPlastic;
        private double _kSwellNormal;
        private double _kSwellTangential;
        /// <summary>
        /// These are stress limits in pressure units; restoreDefaults fills them through the units,
        /// and ConvertToUnit rescales them when the units change.
        /// </summary>
        private double _maxSwellStressNormal;
        private double _maxSwellStressTangential;
        private double _minSwellStress;
        private eSwellingFormationType _swellingFormation;
        private eWaterConditionType _waterCondition;
        private double _sigmaCoupling;

        #endregion Data Members

        #region Constructor

        public SwellingRockStrength(MaterialData m) : base(m) { }

        /// <summary>
        /// Creates a copy of the object, assigning it to a new material
        /// </summary>
        /// <param name="m">The new material</param>
        /// <returns></returns>
        public override MaterialStrength internal_clone(MaterialData m)
        {
            //Create a temp strength with the new material
            SwellingRockStrength newCopy = new SwellingRockStrength(m);

            //Get all the information from the base class
            newCopy = (SwellingRockStrength)plaxisBaseCloneHelper(newCopy);

            //Copy over the information
            newCopy.A0 = A0;
            newCopy.AElastic = AElastic;
            newCopy.APlastic = APlastic;
            newCopy.MaxVolumetricStrainAPlastic = MaxVolumetricStrainAPlastic;
            newCopy.KSwellNormal = KSwellNormal;
            newCopy.KSwellTangential = KSwellTangential;
            newCopy.MaxSwellStressNormal = MaxSwellStressNormal;
            newCopy.MaxSwellStressTangential = MaxSwellStressTangential;
            newCopy.MinSwellStress = MinSwellStress;
            newCopy.SwellingFormation = SwellingFormation;
            newCopy.WaterCondition = WaterCondition;
            // All twelve values are copied through their setters, so the copy raises a change
            // event for each value that differs from what it held.
            newCopy.SigmaCoupling = SigmaCoupling;

            //Unsaturated Soil
            newCopy.UnsaturatedSoil.clone(UnsaturatedSoil);

            return newCopy;
        }

        public override void restoreDefaults(Units units)
        {
            // Base defaults are applied first, so these assignments win for the fields this class
            // owns.
            base.restoreDefaults(units);
            A0 = 0.01;
            // Both A coefficients and the plastic strain limit start at zero, which leaves A0 as
            // the only nonzero A value by default.
            AElastic = 0;
            APlastic = 0;
            MaxVolumetricStrainAPlastic = 0;
            KSwellNormal = 0.001;
            KSwellTangential = 0.001;
            // The normal and tangential maxima share one default, and before conversion the
            // minimum (10) is a thousandth of it (10000); each default goes through the project's
            // units like the other pressure defaults.
            MaxSwellStressNormal = units.convert_pressure(10000, 1);
            MaxSwellStressTangential = units.convert_pressure(10000, 1);
            MinSwellStress = units.convert_pressure(10, 1);
            SwellingFormation = eSwellingFormationType.WITTKE;
            // WITTKE and SWELLING are the defaults, each the first member of its enum.
            WaterCondition = eWaterConditionType.SWELLING;
            SigmaCoupling = units.convert_pressure(0, 1);

            //Unsaturated soil settings
            UnsaturatedSoil.restoreDefaults(units);
        }

        #endregion

        #region Serialize

        public override XObjectElement toXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
        {
            base.toXML(xStrength, xDoc);

            // Values are written after the base items, one key per field; not every key is the
            // property name.
            xStrength.Item("A0", _a0);
            xStrength.Item("AElastic", _aElastic);
            xStrength.Item("APlastic", _aPlastic);
            xStrength.Item("MaxVolumetricStrainPlastic", _maxVolumetricStrainAPlastic);
            xStrength.Item("KSwellNormal", _kSwellNormal);
            xStrength.Item("KSwellTangential", _kSwellTangential);
            xStrength.Item("MaxSwellStressNormal", _maxSwellStressNormal);
            // The tangential maximum is stored under the key exactly as spelled here, and fromXML
            // reads the same spelling, so both must change together.
            xStrength.Item("MaxSwellStressTanential", _maxSwellStressTangential);
            xStrength.Item("MinSwellStress", _minSwellStress);
            // The formation is stored under "SwellFormation", not under the property name
            // SwellingFormation.
            xStrength.Item("SwellFormation", _swellingFormation);
            xStrength.Item("WaterCondition", _waterCondition);
            xStrength.Item("SigmaCoupling", _sigmaCoupling);
            return xStrength;
        }

        /// <summary>
        /// Basic (de)serialization between a model file and the Plaxis swelling rock strength object
        /// </summary>
        /// <param name="xStrength"></param>
        /// <param name="xDoc"></param>
        public override void fromXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xStrength, xDoc);
            // The reads mirror toXML key for key and pass each field's current value as the second
            // argument; the enum fields pass their own enum types.
            _a0 = xStrength.Item("A0", _a0);
            _aElastic = xStrength.Item("AElastic", _aElastic);
            _aPlastic = xStrength.Item("APlastic", _aPlastic);
            _maxVolumetricStrainAPlastic = xStrength.Item("MaxVolumetricStrainPlastic", _maxVolumetricStrainAPlastic);
            _kSwellNormal = xStrength.Item("KSwellNormal", _kSwellNormal);
            _kSwellTangential = xStrength.Item("KSwellTangential", _kSwellTangential);
            _maxSwellStressNormal = xStrength.Item("MaxSwellStressNormal", _maxSwellStressNormal);
            _maxSwellStressTangential = xStrength.Item("MaxSwellStressTanential", _maxSwellStressTangential);
            _minSwellStress = xStrength.Item("MinSwellStress", _minSwellStress);
            _swellingFormation = xStrength.Item("SwellFormation", _swellingFormation);
            _waterCondition = xStrength.Item("WaterCondition", _waterCondition);
            _sigmaCoupling = xStrength.Item("SigmaCoupling", _sigmaCoupling);
        }

        #endregion Serialize

        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            base.ConvertToUnit(oldUnit, newUnit);

            // Only the four pressure values are converted; the six unitless values and both enums
            // keep what they store. Each call passes 3 as a final argument, which the
            // InitialMeanStress conversion in the soft soil strength does not.
            _maxSwellStressNormal = Units.SpecialConversions(_maxSwellStressNormal, oldUnit, newUnit, LORRAVIA.Unit.UnitType.PRESSURE, 3);
            _maxSwellStressTangential = Units.SpecialConversions(_maxSwellStressTangential, oldUnit, newUnit, LORRAVIA.Unit.UnitType.PRESSURE, 3);
            _minSwellStress = Units.SpecialConversions(_minSwellStress, oldUnit, newUnit, LORRAVIA.Unit.UnitType.PRESSURE, 3);
            _sigmaCoupling = Units.SpecialConversions(_sigmaCoupling, oldUnit, newUnit, LORRAVIA.Unit.UnitType.PRESSURE, 3);
        }

        #region Display Properties

        /// <summary>
        /// Every double in this class has a range open at both ends, so the metadata and the
        /// setters allow negative values, including for the stress limits.
        /// </summary>
        [DisplayProperty("A0", "(-inf,inf)", LORRAVIA.Unit.UnitType.UNITLESS, nameof(A0))]
        public double A0
        {
            get { return _a0; }

            set
            {
                // The exact comparison means reassigning an equal value raises no event; a NaN
                // never compares equal, so assigning NaN raises an event every time.
                if (_a0 != value)
                {
                    double oldval = _a0;
                    _a0 = value;
                    RaisePropertyChanged(nameof(A0), oldval, value);
                }
            }
        }

        [DisplayProperty("A_Elastic", "(-inf,inf)", LORRAVIA.Unit.UnitType.UNITLESS, nameof(AElastic))]
        public double AElastic
        {
            get { return _aElastic; }

            set
            {
                if (_aElastic != value)
                {
                    double oldval = _aElastic;
                    _aElastic = value;
                    RaisePropertyChanged(nameof(AElastic), oldval, value);
                }
            }
        }

        [DisplayProperty("A_Plastic", "(-inf,inf)", LORRAVIA.Unit.UnitType.UNITLESS, nameof(APlastic))]
        public double APlastic
        {
            get { return _aPlastic; }

            set
            {
                if (_aPlastic != value)
                {
                    double oldval = _aPlastic;
                    _aPlastic = value;
                    RaisePropertyChanged(nameof(APlastic), oldval, value);
                }
            }
        }

        [DisplayProperty("Maximum Plastic Volumetric Strain for A_Plastic", "(-inf,inf)", LORRAVIA.Unit.UnitType.UNITLESS, nameof(MaxVolumetricStrainAPlastic))]
        public double MaxVolumetricStrainAPlastic
        {
            get { return _maxVolumetricStrainAPlastic; }

            set
            {
                if (_maxVolumetricStrainAPlastic != value)
                {
                    double oldval = _maxVolumetricStrainAPlastic;
                    _maxVolumetricStrainAPlastic = value;
                    RaisePropertyChanged(nameof(MaxVolumetricStrainAPlastic), oldval, value);
                }
            }
        }

        [DisplayProperty("K_Swell Normal", "(-inf,inf)", LORRAVIA.Unit.UnitType.UNITLESS, nameof(KSwellNormal))]
        public double KSwellNormal
        {
            get { return _kSwellNormal; }

            set
            {
                if (_kSwellNormal != value)
                {
                    double oldval = _kSwellNormal;
                    _kSwellNormal = value;
                    RaisePropertyChanged(nameof(KSwellNormal), oldval, value);
                }
            }
        }

        [DisplayProperty("K_Swell Tangential", "(-inf,inf)", LORRAVIA.Unit.UnitType.UNITLESS, nameof(KSwellTangential))]
        public double KSwellTangential
        {
            get { return _kSwellTangential; }

            set
            {
                if (_kSwellTangential != value)
                {
                    double oldval = _kSwellTangential;
                    _kSwellTangential = value;
                    RaisePropertyChanged(nameof(KSwellTangential), oldval, value);
                }
            }
        }

        /// <summary>
        /// This is pressure-typed like MinSwellStress and SigmaCoupling; these four are the values
        /// ConvertToUnit rescales.
        /// </summary>
        [DisplayProperty("Maximum Swelling Stress - Normal", "(-inf,inf)", LORRAVIA.Unit.UnitType.PRESSURE, nameof(MaxSwellStressNormal))]
        public double MaxSwellStressNormal
        {
            get { return _maxSwellStressNormal; }

            set
            {
                if (_maxSwellStressNormal != value)
                {
                    double oldval = _maxSwellStressNormal;
                    _maxSwellStressNormal = value;
                    RaisePropertyChanged(nameof(MaxSwellStressNormal), oldval, value);
                }
            }
        }

        [DisplayProperty("Maximum Swelling Stress - Tangential", "(-inf,inf)", LORRAVIA.Unit.UnitType.PRESSURE, nameof(MaxSwellStressTangential))]
        public double MaxSwellStressTangential
        {
            get { return _maxSwellStressTangential; }

            set
            {
                if (_maxSwellStressTangential != value)
                {
                    double oldval = _maxSwellStressTangential;
                    _maxSwellStressTangential = value;
                    RaisePropertyChanged(nameof(MaxSwellStressTangential), oldval, value);
                }
            }
        }

        [DisplayProperty("Minimum Swelling Stress", "(-inf,inf)", LORRAVIA.Unit.UnitType.PRESSURE, nameof(MinSwellStress))]
        public double MinSwellStress
        {
            get { return _minSwellStress; }

            set
            {
                if (_minSwellStress != value)
                {
                    double oldval = _minSwellStress;
                    _minSwellStress = value;
                    RaisePropertyChanged(nameof(MinSwellStress), oldval, value);
                }
            }
        }

        /// <summary>
        /// Combo choices come from eSwellingFormationType; unlike the soft soil condition, this
        /// property has no resetting attribute and does not change the tree.
        /// </summary>
        [DisplayProperty("Swelling Formation", nameof(SwellingFormation))]
        [LORRAVIA.ComboProperty(typeof(eSwellingFormationType))]
        public eSwellingFormationType SwellingFormation
        {
            get { return _swellingFormation; }

            set
            {
                if (_swellingFormation != value)
                {
                    eSwellingFormationType oldval = _swellingFormation;
                    _swellingFormation = value;
                    RaisePropertyChanged(nameof(SwellingFormation), oldval, value);
                }
            }
        }

        /// <summary>
        /// Nothing in this class reads the water condition except cloning, serialization and the
        /// tree.
        /// </summary>
        [DisplayProperty("Water Condition", nameof(WaterCondition))]
        [LORRAVIA.ComboProperty(typeof(eWaterConditionType))]
        public eWaterConditionType WaterCondition
        {
            get { return _waterCondition; }

            set
            {
                if (_waterCondition != value)
                {
                    eWaterConditionType oldval = _waterCondition;
                    _waterCondition = value;
                    RaisePropertyChanged(nameof(WaterCondition), oldval, value);
                }
            }
        }

        /// <summary>
        /// Defaults to zero pressure and is converted along with the other three pressure values.
        /// </summary>
        [DisplayProperty("Sigma Coupling", "(-inf,inf)", LORRAVIA.Unit.UnitType.PRESSURE, nameof(SigmaCoupling))]
        public double SigmaCoupling
        {
            get { return _sigmaCoupling; }

            set
            {
                if (_sigmaCoupling != value)
                {
                    double oldval = _sigmaCoupling;
                    _sigmaCoupling = value;
                    RaisePropertyChanged(nameof(SigmaCoupling), oldval, value);
                }
            }
        }

        #endregion Display Properties

        #region Tree

        public override RFCPropertyTree buildTree(IStagedProject proj)
        {
            // A project of any other type gets the tree as constructed, with none of the nodes
            // below added.
            RS3Project project = proj as RS3Project;

            RFCPropertyTree tree = new RFCPropertyTree(this);

            if (project != null)
            {
                // The four base strength entries are named by string, because those properties are
                // not declared in this class.
                tree.AddNodeToRoot("FrictionAngle");
                tree.AddNodeToRoot("Cohesion");
                tree.AddNodeToRoot("TensileStrength");
                tree.AddNodeToRoot("DilationAngle");
                tree.AddNodeToRoot(nameof(A0));
                // APlastic is listed before AElastic here, the reverse of their declaration and
                // copy order, so this sequence alone sets the tree order.
                tree.AddNodeToRoot(nameof(APlastic));
                tree.AddNodeToRoot(nameof(AElastic));
                tree.AddNodeToRoot(nameof(MaxVolumetricStrainAPlastic));
                tree.AddNodeToRoot(nameof(KSwellNormal));
                tree.AddNodeToRoot(nameof(KSwellTangential));
                tree.AddNodeToRoot(nameof(MaxSwellStressNormal));
                tree.AddNodeToRoot(nameof(MaxSwellStressTangential));
                tree.AddNodeToRoot(nameof(MinSwellStress));
                tree.AddNodeToRoot(nameof(SwellingFormation));
                tree.AddNodeToRoot(nameof(WaterCondition));
                // Every value is listed whatever the formation or water condition, unlike the soft
                // soil tree, which hides one stress value.
                tree.AddNodeToRoot(nameof(SigmaCoupling));

                // The unsaturated soil subtree comes last and is built with the same project.
                tree.AddSubTreeToRoot(UnsaturatedSoil.buildTree(proj));
            }
            return tree;
        }

        #endregion Tree
    }
}
