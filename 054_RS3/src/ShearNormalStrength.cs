/*
 * Describes a material strength given by a shear/normal function defined in the project, storing
 * only the chosen function's ID. ProjShearFunctions offers the project's functions for selection,
 * and SelectedFunctionID keeps the choice through cloning and XML. buildTree looks the function up
 * by UUID to decide whether to offer the UseSSR switch.
 */
using LORRAVIA;
using System;
using System.Collections.Generic;
using System.Linq;


namespace RS3
{
    public class ShearNormalStrength : MaterialStrength, IPlasticStrengthOnly
    {
        #region Fields

        private string _selectedFunctionID;

        #endregion

        #region Constructor

        public ShearNormalStrength(MaterialData m) : base(m)
        {
            // No function is selected at first; the unit-dependent defaults come from
            // restoreDefaults(Units) below.
            SelectedFunctionID = String.Empty;
        }

        #endregion

        #region Methods & Functions

        /// <summary>
        /// Internal Copy Constructor
        /// </summary>
        /// <param name="m"></param>
        /// <returns></returns>
        public override MaterialStrength internal_clone(MaterialData m)
        {
            // Only the function ID and the unsaturated-soil settings are carried to the copy; the
            // function object itself is not copied.
            ShearNormalStrength ans = new ShearNormalStrength(m);
            ans.SelectedFunctionID = SelectedFunctionID;
            ans.UnsaturatedSoil.clone(UnsaturatedSoil);
            return ans;
        }

        public override void restoreDefaults(Units units)
        {
            // Clears the selection; the units reach only the unsaturated-soil defaults.
            SelectedFunctionID = String.Empty;

            UnsaturatedSoil.restoreDefaults(units);
        }

        public override XObjectElement toXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
        {
            base.toXML(xStrength, xDoc);
            xStrength.Item("SelectedFunctionID", SelectedFunctionID);
            return xStrength;
        }

        public override void fromXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xStrength, xDoc);
            SelectedFunctionID = xStrength.Item("SelectedFunctionID", SelectedFunctionID);
        }

        /// <summary>
        /// Has no body: the only stored value is a function ID, so nothing is rescaled.
        /// </summary>
        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
        }

        #endregion

        #region Properties

        #region Inherited Properties

        public override string Formula => @"\tau = func\left(\tau_{1},\sigma_{n1},\tau_{2},\sigma_{n2},...\right)";

        #endregion

        /// <summary>
        /// Holds the value that buildTree matches against RS3ShearNormalStrengthFunction.UUID; the
        /// setter raises a change only when the ID differs.
        /// </summary>
        [DisplayProperty("Selected Function", "SelectedFunctionID")]
        public string SelectedFunctionID
        {
            get => _selectedFunctionID;
            set
            {
                if (_selectedFunctionID != value)
                {
                    var oldVal = _selectedFunctionID;
                    _selectedFunctionID = value;
                    RaisePropertyChanged("SelectedFunctionID", oldVal, value);
                }
            }
        }

        [DisplayProperty("Shear/Normal Function", "ProjShearFunctions")]
        [ListComboProperty(typeof(RS3ShearNormalStrengthFunction), "Name","SelectedFunctionID", "UUID")]
        [SubDialogProperty]
        public List<RS3ShearNormalStrengthFunction> ProjShearFunctions
        {
            get
            {
                // Each read builds a new list from the project's shear/normal functions, or
                // returns null when the material's project is not an RS3Project. Editing the
                // returned list leaves the project unchanged, and the setter ignores assignments,
                // so a selection goes through SelectedFunctionID.
                RS3Project proj = material.StagedProject as RS3Project;
                if (proj is null)
                    return null;
                return proj.PropertyFunctions.ShearNormalFunctions.ToList();
            }
            set
            {

            }
        }

        #endregion

        #region Model Tree Override

        public override RFCPropertyTree buildTree(IStagedProject proj)
        {
            RS3Project proj_ = proj as RS3Project;
            RFCPropertyTree ans = new RFCPropertyTree(this);
            if (proj_ != null)
            {
                ans.AddNodeToRoot("ProjShearFunctions", new RFCPropertyNotFilter(eRFCPropertyTreeFilters.DIALOG));
                // UseSSR is added only when a function with the selected UUID exists, strength
                // reduction is on, the stiffness type is not DUNCAN_CHANG_HYPERBOLIC and that
                // function is plastic. If any condition fails, the tree has no UseSSR node.
                RS3ShearNormalStrengthFunction ShearStrengthFunc = proj_?.PropertyFunctions?.ShearNormalFunctions?.FirstOrDefault(f => f.UUID == _selectedFunctionID);
                if (ShearStrengthFunc != null && proj_.SSRSetting.SRF_is_on == true && material.StiffnessType != MaterialStiffnessType.DUNCAN_CHANG_HYPERBOLIC && ShearStrengthFunc.IsPlastic == true)
                {
                    ans.AddNodeToRoot("UseSSR");
                }
                // The unsaturated-soil subtree is added whether or not a function matched.
                ans.AddSubTreeToRoot(this.UnsaturatedSoil.buildTree(proj));
            }
            return ans;
        }

        #endregion
    }
}
