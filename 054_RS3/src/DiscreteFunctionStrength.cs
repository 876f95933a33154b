/*
 * Describes a strength model whose shear strength comes from a discrete function chosen from the
 * project's list; it stores only the selected function's ID. The selection is copied, cloned,
 * saved and loaded together with the shared unsaturated-soil settings. buildTree offers the
 * function list, plus the strength reduction switch when the project has it turned on and the
 * material's stiffness type allows it.
 */
using LORRAVIA;
using System.Collections.Generic;
using System.Linq;

namespace RS3
{
    public class DiscreteFunctionStrength : MaterialStrength, IPlasticStrengthOnly
    {
        #region Constructor
        public DiscreteFunctionStrength(MaterialData m) : base(m) { }
        #endregion

        #region Model Properties
        private string _selectedFunctionID = "";
        public override string Formula => "\\tau = f\\left(x_{1},y_{1},x_{2},y_{2},x_{3},y_{3}...\\right)";
        #endregion

        #region Clone / Defaults
        /// <summary>
        /// Copies the ID straight into the field, so, unlike internal_clone, no change event is
        /// raised for it.
        /// </summary>
        public void copyFrom(DiscreteFunctionStrength temp)
        {
            _selectedFunctionID = temp.SelectedFunctionID;
            UnsaturatedSoil.clone(temp.UnsaturatedSoil);
        } 

        public override MaterialStrength internal_clone(MaterialData m )
        {
            var clone = new DiscreteFunctionStrength(m)
            {
                SelectedFunctionID = SelectedFunctionID
            };
            clone.UnsaturatedSoil.clone(UnsaturatedSoil);
            return clone;
        }

        /// <summary>
        /// Leaves the selected function unchanged; only the unsaturated-soil settings are reset.
        /// </summary>
        public override void restoreDefaults(Units units)
        {
            UnsaturatedSoil.restoreDefaults(units);
        }
        #endregion

        #region XML
        public override XObjectElement toXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
        {
            _ = base.toXML(xStrength, xDoc);
            xStrength.Item("SelectedFunctionID", SelectedFunctionID);
            return xStrength;
        }

        public override void fromXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xStrength, xDoc);
            // Goes through the setter rather than the field, so loading a different ID raises
            // SelectedFunctionID's change event.
            SelectedFunctionID = xStrength.Item("SelectedFunctionID", SelectedFunctionID);
        }
        #endregion

        /// <summary>
        /// Strength reduction is offered unless the owning material uses the Duncan-Chang
        /// hyperbolic stiffness type.
        /// </summary>
        protected override bool CanSSR()
        {
            return !(material.StiffnessType == MaterialStiffnessType.DUNCAN_CHANG_HYPERBOLIC);
        }

        #region Properties
        [DisplayProperty("Discrete Function", "ProjDiscreteFunctions"), ListComboProperty(typeof(DiscreteFunctionStrengthFunction), nameof(DiscreteFunctionStrengthFunction.Name), nameof(SelectedFunctionID), nameof(DiscreteFunctionStrengthFunction.UUID)), SubDialogProperty]
        public List<DiscreteFunctionStrengthFunction> ProjDiscreteFunctions
        {
            // Builds a new list from the project's discrete functions on every read, and returns
            // null when the material's project is not an RS3 project. The empty setter ignores any
            // assignment.
            get
            {
                var rs3 = material.StagedProject as RS3Project;
                if (rs3 == null) return null;
                return rs3.PropertyFunctions.DiscreteFunctions.ToList();
            }
            set { }
        }

        public string SelectedFunctionID
        {
            get => _selectedFunctionID;
            set
            {
                if (_selectedFunctionID != value)
                {
                    _selectedFunctionID = value;
                    // Unlike the numeric properties in this model family, the event carries only
                    // the name, not the old and new values.
                    RaisePropertyChanged(nameof(SelectedFunctionID));
                }
            }
        }
        #endregion

        public override RFCPropertyTree buildTree(IStagedProject proj)
        {
            var rs3 = proj as RS3Project;
            var root = new RFCPropertyTree(this);
            if (rs3 != null)
            {
                root.AddNodeToRoot(nameof(ProjDiscreteFunctions), new RFCPropertyNotFilter(eRFCPropertyTreeFilters.PROPERTY_TABLE));

                // UseSSR appears only when the project's strength reduction setting is on and
                // CanSSR allows it for this material.
                if (rs3.SSRSetting.SRF_is_on && CanSSR())
                    root.AddNodeToRoot(nameof(UseSSR));

                root.AddSubTreeToRoot(UnsaturatedSoil.buildTree(proj));
            }

            return root;
        }
    }
}
