/*
 * Stores the soft soil model parameters on top of PlaxisBaseStrength: Lambda, Kappa, a K0 value,
 * the initial consolidation condition with its OCR and mean stress values, and the unsaturated
 * soil settings. Each value has a property setter that raises a change event only when the value
 * actually differs. Cloning, defaults, XML reading and writing, and unit conversion each run the
 * base version first and then handle these fields. The property tree shows either OcrStress or
 * InitialMeanStress, depending on the condition.
 */
using System.Linq;
using LORRAVIA;

namespace RS3
{
    public class SoftSoilStrength : PlaxisBaseStrength
    {
        #region Data Members

        /// <summary>
        /// These are backing fields; toXML and fromXML read and write them directly, so loading
        /// from XML raises no change events.
        /// </summary>
        private double _lambda;
        private double _kappa;
        private double _k0NormalConsolidation;
        /// <summary>
        /// This selects which of _ocrStress and _initialMeanStress the tree shows; both values are
        /// stored, copied and serialized in either case.
        /// </summary>
        private ePlaxisInitialConsolidationCondition _initialConsolidationCondition;
        private double _ocrStress;
        private double _initialMeanStress;

        #endregion Data Members

        #region Constructor

        public SoftSoilStrength(MaterialData m) : base(m) { }

        /// <summary>
        /// Creates a copy of the object, assigning it to a new material
        /// </summary>
        /// <param name="m">The new material</param>
        /// <returns></returns>
        public override MaterialStrength internal_clone(MaterialData m)
        {
            //Create a temp strength with the new material
            SoftSoilStrength newCopy = new SoftSoilStrength(m);

            //Get all the information from the base class
            newCopy = (SoftSoilStrength)plaxisBaseCloneHelper(newCopy);

            //Copy over the information
            newCopy.Lambda = Lambda;
            newCopy.Kappa = Kappa;
            newCopy.K0NormalConsolidation = K0NormalConsolidation;
            newCopy.InitialConsolidationCondition = InitialConsolidationCondition;
            newCopy.OcrStress = OcrStress;
            // OcrStress and InitialMeanStress are both copied even though the tree shows only one,
            // so switching the condition on the copy still finds the other value intact.
            newCopy.InitialMeanStress = InitialMeanStress;

            //Unsaturated Soil
            newCopy.UnsaturatedSoil.clone(UnsaturatedSoil);

            return newCopy;
        }

        /// <summary>
        /// Calling the base first lets these values override any the base may set; the defaults
        /// give Lambda 0.1, Kappa 0.01, K0 0.5, OCR 1 and mean stress 100 kPa, in the project's
        /// units.
        /// </summary>
        public override void restoreDefaults(Units units)
        {
            base.restoreDefaults(units);
            Lambda = 0.1;
            Kappa = 0.01;
            K0NormalConsolidation = 0.5;
            // An OCR of 1 sits at the lower end of the [1,inf) range given in its attribute.
            OcrStress = 1;
            // InitialMeanStress is a pressure, so the 100 kPa default goes through the units.
            InitialMeanStress = units.convert_pressure(0.1, 1);

            //Unsaturated soil settings
            UnsaturatedSoil.restoreDefaults(units);
        }

        #endregion

        #region Serialize

        public override XObjectElement toXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
        {
            // Base items are written first, then the six soft soil values, under keys that match
            // the property names.
            base.toXML(xStrength, xDoc);

            xStrength.Item("Lambda", _lambda);
            xStrength.Item("Kappa", _kappa);
            xStrength.Item("K0NormalConsolidation", _k0NormalConsolidation);
            xStrength.Item("InitialConsolidationCondition", _initialConsolidationCondition);
            xStrength.Item("OcrStress", _ocrStress);
            xStrength.Item("InitialMeanStress", _initialMeanStress);
            return xStrength;
        }

        /// <summary>
        /// Basic (de)serialization between a model file and the Plaxis soft soil strength object
        /// </summary>
        /// <param name="xStrength"></param>
        /// <param name="xDoc"></param>
        public override void fromXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xStrength, xDoc);
            // Each read passes the field's current value as its second argument, and the keys
            // match those in toXML one for one, so a key rename must be made in both methods.
            _lambda = xStrength.Item("Lambda", _lambda);
            _kappa = xStrength.Item("Kappa", _kappa);
            _k0NormalConsolidation = xStrength.Item("K0NormalConsolidation", _k0NormalConsolidation);
            _initialConsolidationCondition = xStrength.Item("InitialConsolidationCondition", _initialConsolidationCondition);
            _ocrStress = xStrength.Item("OcrStress", _ocrStress);
            _initialMeanStress = xStrength.Item("InitialMeanStress", _initialMeanStress);
        }

        #endregion Serialize

        /// <summary>
        /// Of the soft soil parameters only InitialMeanStress is a pressure, so it is converted with
        /// the base values.
        /// </summary>
        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            base.ConvertToUnit(oldUnit, newUnit);
            // Base values convert first; when the pressure unit changes, the stored mean stress is
            // rescaled while Lambda, Kappa, K0, OCR and the condition are left as they are.
            _initialMeanStress = Units.SpecialConversions(_initialMeanStress, oldUnit, newUnit, Unit.UnitType.PRESSURE);
        }

        #region Display Properties

        [DisplayProperty("Lambda", "[0,inf)", LORRAVIA.Unit.UnitType.UNITLESS, nameof(Lambda))]
        public double Lambda
        {
            get { return _lambda; }

            set
            {
                // The comparison is an exact double comparison, so reassigning the same value
                // raises no event; the old and new values are passed on to RaisePropertyChanged.
                if (_lambda != value)
                {
                    double oldval = _lambda;
                    _lambda = value;
                    RaisePropertyChanged(nameof(Lambda), oldval, value);
                }
            }
        }


        /// <summary>
        /// The attribute allows any Kappa, unlike the [0,inf) range on Lambda; the setter enforces
        /// neither range.
        /// </summary>
        [DisplayProperty("Kappa", "(-inf,inf)", LORRAVIA.Unit.UnitType.UNITLESS, nameof(Kappa))]
        public double Kappa
        {
            get { return _kappa; }

            set
            {
                if (_kappa != value)
                {
                    double oldval = _kappa;
                    _kappa = value;
                    RaisePropertyChanged(nameof(Kappa), oldval, value);
                }
            }
        }

        [DisplayProperty("K0 Normal Consolidation", "[0,inf)", LORRAVIA.Unit.UnitType.UNITLESS, nameof(K0NormalConsolidation))]
        public double K0NormalConsolidation
        {
            get { return _k0NormalConsolidation; }

            set
            {
                if (_k0NormalConsolidation != value)
                {
                    double oldval = _k0NormalConsolidation;
                    _k0NormalConsolidation = value;
                    RaisePropertyChanged(nameof(K0NormalConsolidation), oldval, value);
                }
            }
        }

        /// <summary>
        /// Combo choices come from the enum, and the property is marked as resetting; its current
        /// value decides which stress value buildTree lists.
        /// </summary>
        [DisplayProperty("Initial Consolidation Condition", nameof(InitialConsolidationCondition))]
        [ResettingProperty]
        [ComboProperty(typeof(ePlaxisInitialConsolidationCondition))]
        public ePlaxisInitialConsolidationCondition InitialConsolidationCondition
        {
            get { return _initialConsolidationCondition; }

            set
            {
                if (_initialConsolidationCondition != value)
                {
                    ePlaxisInitialConsolidationCondition oldval = _initialConsolidationCondition;
                    _initialConsolidationCondition = value;
                    RaisePropertyChanged(nameof(InitialConsolidationCondition), oldval, value);
                }
            }
        }

        /// <summary>
        /// OCR Stress is unitless according to its attribute, so ConvertToUnit leaves it alone.
        /// </summary>
        [DisplayProperty("OCR Stress", "[1,inf)", LORRAVIA.Unit.UnitType.UNITLESS, nameof(OcrStress))]
        public double OcrStress
        {
            get { return _ocrStress; }

            set
            {
                if (_ocrStress != value)
                {
                    double oldval = _ocrStress;
                    _ocrStress = value;
                    RaisePropertyChanged(nameof(OcrStress), oldval, value);
                }
            }
        }

        /// <summary>
        /// This is the only pressure-typed value in the class, which is why restoreDefaults and
        /// ConvertToUnit route it through the units.
        /// </summary>
        [DisplayProperty("Initial Mean Stress", "[0,inf)", LORRAVIA.Unit.UnitType.PRESSURE, nameof(InitialMeanStress))]
        public double InitialMeanStress
        {
            get { return _initialMeanStress; }

            set
            {
                if (_initialMeanStress != value)
                {
                    double oldval = _initialMeanStress;
                    _initialMeanStress = value;
                    RaisePropertyChanged(nameof(InitialMeanStress), oldval, value);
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
                // The first four names are strings rather than nameof, because those properties
                // are not declared in this class.
                tree.AddNodeToRoot("FrictionAngle");
                tree.AddNodeToRoot("Cohesion");
                tree.AddNodeToRoot("TensileStrength");
                tree.AddNodeToRoot("DilationAngle");
                tree.AddNodeToRoot(nameof(Lambda));
                tree.AddNodeToRoot(nameof(Kappa));
                tree.AddNodeToRoot(nameof(K0NormalConsolidation));
                tree.AddNodeToRoot(nameof(InitialConsolidationCondition));

                // Only the OVER_CONSOLIDATION_RATIO condition lists OcrStress; every other enum
                // value lists InitialMeanStress.
                if (InitialConsolidationCondition == ePlaxisInitialConsolidationCondition.OVER_CONSOLIDATION_RATIO)
                {
                    tree.AddNodeToRoot(nameof(OcrStress));
                }
                else
                {
                    tree.AddNodeToRoot(nameof(InitialMeanStress));
                }

                // The unsaturated soil subtree is built with the same project and added last.
                tree.AddSubTreeToRoot(UnsaturatedSoil.buildTree(proj));

            }
            return tree;
        }

        #endregion Tree
    }
}
