/*
 * Lets a material's strength point at one undrained/vertical stress function by its ID. The ID
 * starts empty and restoreDefaults clears it. XML stores it under SelectedFunctionID next to the
 * UNDRAINED_VERTICAL_STRESS_FUNCTION type label, and internal_clone and copyFrom carry it over.
 * ProjUndrainedVerticalStressFunctions exposes the project's function library as the list to
 * choose from, and buildTree adds a single dialog node for it.
 */
#region

using System.Collections.Generic;
using System.Linq;
using LORRAVIA;

#endregion

namespace Slide3
{
    public class UndrainedVerticalStressStrength : strength
    {
        private string _selectedFunctionID;

        public UndrainedVerticalStressStrength(MaterialData m)
            : base(m)
        {
            _selectedFunctionID = string.Empty;
        }

        public void copyFrom(UndrainedVerticalStressStrength temp)
        {
            // Goes through the property, so a changed ID raises PropertyChanged; the C/Phi
            // strength's copyFrom writes its field instead.
            SelectedFunctionID = temp.SelectedFunctionID;
        }

        public override strength internal_clone(MaterialData m)
        {
            // Only the ID is copied, so the clone and the source refer to the same library
            // function.
            UndrainedVerticalStressStrength ret = new UndrainedVerticalStressStrength(m)
                                                  {
                                                      SelectedFunctionID = SelectedFunctionID
                                                  };
            return ret;
        }

        public override void restoreDefaults(LORRAVIA.Units units)
        {
            base.restoreDefaults(units);
            // Cleared through the field after the base reset, so no change notification is raised.
            _selectedFunctionID = string.Empty;
        }

        public override LORRAVIA.XObjectElement toXML(LORRAVIA.XObjectElement xStrength, LORRAVIA.XDocumentWithMetadata xDoc)
        {
            base.toXML(xStrength, xDoc);

            xStrength.Item("strength_type",
                           LORRAVIA.EnumViewConverter.GetEnumFileLabel(MaterialStrengthType.UNDRAINED_VERTICAL_STRESS_FUNCTION));
            xStrength.Item("SelectedFunctionID", SelectedFunctionID);

            return xStrength;
        }

        public override void fromXML(LORRAVIA.XObjectElement xStrength, LORRAVIA.XDocumentWithMetadata xDoc)
        {
            base.fromXML(xStrength, xDoc);

            // A missing key keeps the current ID.
            _selectedFunctionID = xStrength.Item("SelectedFunctionID", _selectedFunctionID);
        }

        public override LORRAVIA.RFCPropertyTree buildTree(LORRAVIA.IStagedProject proj)
        {
            SlideProject sproj = proj as SlideProject;

            LORRAVIA.RFCPropertyTree tree = new LORRAVIA.RFCPropertyTree(this);

            // For any other project type the tree has only its root.
            if (sproj != null)
            {
                int iStrengthNode = tree.AddNodeToRoot("Strength", LORRAVIA.eRFCPropertyTreeFilters.DIALOG);

                tree.AddNodeAsChild(iStrengthNode, "ProjUndrainedVerticalStressFunctions", new LORRAVIA.RFCPropertyNotFilter(LORRAVIA.eRFCPropertyTreeFilters.DIALOG));
            }

            return tree;
        }

        #region Public Properties

        [ResettingProperty]
        public string SelectedFunctionID
        {
            get
            {
                return _selectedFunctionID;
            }
            set
            {
                // Assigning the same ID again raises no event.
                if (_selectedFunctionID != value)
                {
                    _selectedFunctionID = value;
                    RaisePropertyChanged(nameof(SelectedFunctionID));
                }
            }
        }

        /// <summary>
        /// The attribute arguments pair each function's Name for display with its UUID, the value
        /// stored in SelectedFunctionID.
        /// </summary>
        [DisplayProperty("Undrained/Vertical Stress Function", "ProjUndrainedVerticalStressFunctions")]
        [ListComboProperty(typeof(UndrainedVerticalStressStrengthFunction), nameof(UndrainedVerticalStressStrengthFunction.Name), nameof(SelectedFunctionID), nameof(UndrainedVerticalStressStrengthFunction.UUID))]
        [SubDialogProperty]
        public List<UndrainedVerticalStressStrengthFunction> ProjUndrainedVerticalStressFunctions
        {
            get
            {
                // A new list is built from the library on every read, and the setter ignores
                // whatever is assigned. The material's StagedProject is cast to SlideProject and
                // used at once, so it has to be one.
                return (material.StagedProject as SlideProject).functionLibrary.UndrainedVerticalStressFunctions.ToList();
            }
            set
            {
            }
        }

        #endregion

        public override string Formula
        {
            get
            {
                // LaTeX text for shear strength as a function of pairs of shear and normal stress.
                return @"\tau = func\left(\tau_{1},\sigma_{n1},\tau_{2},\sigma_{n2},...\right)";
            }
        }
    }
}
