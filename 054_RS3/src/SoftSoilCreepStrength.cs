/*
 * Holds the soft soil creep parameters by extending SoftSoilStrength with one unitless value, Mu,
 * and reusing all of the parent's fields. Cloning copies the base fields through the shared
 * helper, then each soft soil value and Mu, and then the unsaturated soil settings. Defaults, XML
 * reading and writing, and unit conversion each call the parent first and then handle Mu.
 * buildTree does not call the parent's version; it repeats the parent's layout with Mu added, so
 * later changes to the parent's tree do not reach this one.
 */
using System.Linq;
using LORRAVIA;

namespace RS3
{
    public class SoftSoilCreepStrength : SoftSoilStrength
    {
        private double _mu;

        #region Constructor

        public SoftSoilCreepStrength(MaterialData m) : base(m) { }

        /// <summary>
        /// Creates a copy of the object, assigning it to a new material
        /// </summary>
        /// <param name="m">The new material</param>
        /// <returns></returns>
        public override MaterialStrength internal_clone(MaterialData m)
        {
            //Create a temp strength with the new material
            SoftSoilCreepStrength newCopy = new SoftSoilCreepStrength(m);

            //Get all the information from the base class
            newCopy = (SoftSoilCreepStrength)plaxisBaseCloneHelper(newCopy);

            //Copy over the information
            newCopy.Lambda = Lambda;
            newCopy.Kappa = Kappa;
            newCopy.K0NormalConsolidation = K0NormalConsolidation;
            newCopy.InitialConsolidationCondition = InitialConsolidationCondition;
            newCopy.OcrStress = OcrStress;
            newCopy.InitialMeanStress = InitialMeanStress;
            // Mu is the only value missing from the parent's copy list; each assignment goes
            // through a setter, so the copy raises a change event for every value that differs
            // from what it held.
            newCopy.Mu = Mu;

            //Unsaturated Soil
            newCopy.UnsaturatedSoil.clone(UnsaturatedSoil);

            return newCopy;
        }

        public override void restoreDefaults(Units units)
        {
            // The parent sets the soft soil defaults and the unsaturated soil settings first, and
            // Mu is assigned afterwards.
            base.restoreDefaults(units);
            Mu = 0.4;

            //Unsaturated soil settings
            UnsaturatedSoil.restoreDefaults(units);
        }

        #endregion

        #region Serialize

        public override XObjectElement toXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
        {
            base.toXML(xStrength, xDoc);
            // Mu is written after the parent's items under the key "Mu", and fromXML reads the
            // same key, so the two names must change together.
            xStrength.Item("Mu", _mu);
            return xStrength;
        }

        /// <summary>
        /// Basic (de)serialization between a model file and the Plaxis soft soil creep strength object
        /// </summary>
        /// <param name="xStrength"></param>
        /// <param name="xDoc"></param>
        public override void fromXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xStrength, xDoc);
            _mu = xStrength.Item("Mu", _mu);
        }

        #endregion Serialize

        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            // Mu is unitless, so the parent's conversion of InitialMeanStress is the only
            // conversion needed.
            base.ConvertToUnit(oldUnit, newUnit);
        }

        #region Display Properties

        [DisplayProperty("Mu", "[0,inf)", LORRAVIA.Unit.UnitType.UNITLESS, nameof(Mu))]
        public double Mu
        {
            get { return _mu; }

            set
            {
                // Equal values are skipped, so reassigning the same Mu raises no change event; the
                // setter does not check the [0,inf) range given in the attribute.
                if (_mu != value)
                {
                    double oldval = _mu;
                    _mu = value;
                    RaisePropertyChanged(nameof(Mu), oldval, value);
                }
            }
        }

        #endregion Display Properties

        #region Tree

        public override RFCPropertyTree buildTree(IStagedProject proj)
        {
            RS3Project project = proj as RS3Project;

            RFCPropertyTree tree = new RFCPropertyTree(this);

            if (project != null)
            {
                tree.AddNodeToRoot("FrictionAngle");
                tree.AddNodeToRoot("Cohesion");
                tree.AddNodeToRoot("TensileStrength");
                tree.AddNodeToRoot("DilationAngle");
                tree.AddNodeToRoot(nameof(Lambda));
                tree.AddNodeToRoot(nameof(Kappa));
                tree.AddNodeToRoot(nameof(K0NormalConsolidation));
                tree.AddNodeToRoot(nameof(InitialConsolidationCondition));

                if (InitialConsolidationCondition == ePlaxisInitialConsolidationCondition.OVER_CONSOLIDATION_RATIO)
                {
                    tree.AddNodeToRoot(nameof(OcrStress));
                }
                else
                {
                    tree.AddNodeToRoot(nameof(InitialMeanStress));
                }
                // Mu is added after whichever of OcrStress or InitialMeanStress the condition
                // selects, and before the unsaturated soil subtree.
                tree.AddNodeToRoot(nameof(Mu));

                tree.AddSubTreeToRoot(UnsaturatedSoil.buildTree(proj));

            }
            return tree;
        }

        #endregion Tree
    }
}
