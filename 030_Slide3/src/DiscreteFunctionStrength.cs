/*
 * Stores only the id of a function in the project's function library and saves and loads it
 * alongside the base strength data. The property dialog offers the library's discrete functions as
 * a pick list, and choosing one writes its UUID into SelectedFunctionID. The list is read from the
 * project each time it is asked for, so it always matches the current library. The property tree
 * is filled only when the project is a SlideProject.
 */
#region

using System.Collections.Generic;
using System.Linq;
using LORRAVIA;

#endregion

namespace Slide3
{
    /// <summary>
    /// Strength model that takes its parameters from a project discrete function chosen by id:
    /// cohesion and friction angle, undrained strength, or Hoek-Brown parameters interpolated from
    /// the function's data points at each location.
    /// </summary>
    public class DiscreteFunctionStrength : strength
    {
        /// <summary>
        /// Starts empty and is emptied again by restoreDefaults. clone, toXML and fromXML carry it
        /// over unchanged.
        /// </summary>
        private string _selectedFunctionID;

        public DiscreteFunctionStrength(MaterialData m)
            : base(m)
        {
            _selectedFunctionID = string.Empty;
        }

        public override strength internal_clone(MaterialData m)
        {
            // The id is copied through the property setter onto the new instance built for
            // material m.
            DiscreteFunctionStrength ret = new DiscreteFunctionStrength(m)
                               {
                                   SelectedFunctionID = SelectedFunctionID
                               };
            return ret;
        }

        public override void restoreDefaults(LORRAVIA.Units units)
        {
            base.restoreDefaults(units);
            _selectedFunctionID = string.Empty;
        }

        public override LORRAVIA.XObjectElement toXML(LORRAVIA.XObjectElement xStrength, LORRAVIA.XDocumentWithMetadata xDoc)
        {
            // The base data is written first, then the type label and the selected id are added to
            // the same element.
            base.toXML(xStrength, xDoc);

            xStrength.Item("strength_type", LORRAVIA.EnumViewConverter.GetEnumFileLabel(MaterialStrengthType.DISCRETE_FUNCTION));
            xStrength.Item("SelectedFunctionID", SelectedFunctionID);

            return xStrength;
        }

        public override void fromXML(LORRAVIA.XObjectElement xStrength, LORRAVIA.XDocumentWithMetadata xDoc)
        {
            base.fromXML(xStrength, xDoc);

            // The current id is the fallback, so a file without this item leaves the selection as
            // it was. The field is set directly, so no change notification is raised.
            _selectedFunctionID = xStrength.Item("SelectedFunctionID", _selectedFunctionID);
        }

        public override LORRAVIA.RFCPropertyTree buildTree(LORRAVIA.IStagedProject proj)
        {
            SlideProject sproj = proj as SlideProject;

            LORRAVIA.RFCPropertyTree tree = new LORRAVIA.RFCPropertyTree(this);

            if (sproj != null)
            {
                // The Strength node carries the DIALOG filter, and the function picker and the
                // tensile switch under it carry the opposite, not-DIALOG filter.
                int iStrengthNode = tree.AddNodeToRoot("Strength", LORRAVIA.eRFCPropertyTreeFilters.DIALOG);

                tree.AddNodeAsChild(iStrengthNode, "ProjDiscreteFunctions", new LORRAVIA.RFCPropertyNotFilter(LORRAVIA.eRFCPropertyTreeFilters.DIALOG));
                tree.AddNodeAsChild(iStrengthNode, "isTensile", new LORRAVIA.RFCPropertyNotFilter(LORRAVIA.eRFCPropertyTreeFilters.DIALOG));

                // isTensile is read only when the tree is built, so the tensile strength row
                // appears or disappears only on a rebuild.
                if (isTensile)
                {
                    tree.AddNodeAsChild(iStrengthNode, "TensileStrength");
                }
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
                if (_selectedFunctionID != value)
                {
                    _selectedFunctionID = value;
                    RaisePropertyChanged(nameof(SelectedFunctionID));
                }
            }
        }

        /// <summary>
        /// The combo shows each function's Name and stores the chosen function's UUID in
        /// SelectedFunctionID.
        /// </summary>
        [DisplayProperty("Discrete Function", "ProjDiscreteFunctions")]
        [ListComboProperty(typeof(DiscreteFunctionStrengthFunction), nameof(DiscreteFunctionStrengthFunction.Name), nameof(SelectedFunctionID), nameof(DiscreteFunctionStrengthFunction.UUID))]
        [SubDialogProperty]
        public List<DiscreteFunctionStrengthFunction> ProjDiscreteFunctions
        {
            get
            {
                // ToList makes a new list on every call, so changing the returned list does not
                // change the function library.
                return (material.StagedProject as SlideProject).functionLibrary.DiscreteFunctions.ToList();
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
                return @"\tau = f\left(x,y,z\right)";
            }
        }
    }
}
