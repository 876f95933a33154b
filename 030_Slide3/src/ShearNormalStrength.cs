/*
 * Stores a material strength that refers to a shear/normal function in the project's function
 * library, keeping only that function's UUID. ProjShearFunctions lists the library's functions for
 * a combo box that shows each Name and writes the chosen UUID into SelectedFunctionID. An empty ID
 * means no function is selected; the constructor, restoreDefaults and a missing saved value leave
 * it that way. Only the ID is saved, so the function itself must be in the library when the
 * project is loaded.
 */
using LORRAVIA;
using System.Collections.Generic;
using System.Linq;

namespace Slide3
{
    public class ShearNormalStrength : strength
    {
        string _selectedFunctionID;

        public ShearNormalStrength(MaterialData m) : base(m)
        {
            this._selectedFunctionID = string.Empty;
        }

        public void copyFrom(ShearNormalStrength temp)
        {
            // Copies through the setter, so a change notification fires. restoreDefaults and
            // fromXML write the field directly and raise none.
            this.SelectedFunctionID = temp.SelectedFunctionID;
        }

        public override strength internal_clone(MaterialData m)
        {
            // The clone shares the same function ID, not a copy of the function.
            return new ShearNormalStrength(m) { SelectedFunctionID = this.SelectedFunctionID };
        }

        public override void restoreDefaults(Units units)
        {
            base.restoreDefaults(units);
            this._selectedFunctionID = string.Empty;
        }

        public override XObjectElement toXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
        {
            base.toXML(xStrength, xDoc);
            xStrength.Item("strength_type", MaterialStrengthType.SHEAR_NORMAL_FUNCTION.GetEnumFileLabel());
            xStrength.Item("SelectedFunctionID", this.SelectedFunctionID);
            return xStrength;
        }

        public override void fromXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xStrength, xDoc);
            this._selectedFunctionID = xStrength.Item("SelectedFunctionID", this._selectedFunctionID);
        }

        public override RFCPropertyTree buildTree(IStagedProject proj)
        {
            SlideProject slideProj = proj as SlideProject;
            RFCPropertyTree tree = new RFCPropertyTree(this);
            if (slideProj != null)
            {
                int water_node = tree.AddNodeToRoot("Strength", eRFCPropertyTreeFilters.NONE);
                // Like isTensile, the function picker is kept out of every filtered view.
                tree.AddNodeAsChild(water_node, "ProjShearFunctions", new RFCPropertyNotFilter(new eRFCPropertyTreeFilters[] { eRFCPropertyTreeFilters.NONE }));
                tree.AddNodeAsChild(water_node, "isTensile", new RFCPropertyNotFilter(new eRFCPropertyTreeFilters[] { eRFCPropertyTreeFilters.NONE }));
                if (this.isTensile)
                {
                    tree.AddNodeAsChild(water_node, "TensileStrength", eRFCPropertyTreeFilters.NONE);
                }
            }
            return tree;
        }

        [ResettingProperty]
        public string SelectedFunctionID
        {
            get
            {
                return this._selectedFunctionID;
            }
            set
            {
                // Unlike the setters in AnisotropicStrength, this raises the event without old and
                // new values.
                if (this._selectedFunctionID != value)
                {
                    this._selectedFunctionID = value;
                    RaisePropertyChanged("SelectedFunctionID");
                }
            }
        }

        [DisplayProperty(@"Shear/Normal Function", @"ProjShearFunctions")]
        [ListComboProperty(typeof(ShearNormalStrengthFunction), "Name", "SelectedFunctionID", "UUID"), SubDialogProperty]
        public List<ShearNormalStrengthFunction> ProjShearFunctions
        {
            // Builds a fresh list from the library on every read. The empty setter discards
            // assignments, so the library cannot be replaced through this property.
            get => (this.material.StagedProject as SlideProject).functionLibrary.ShearNormalFunctions.ToList();
            set { }
        }

        public override string Formula
        {
            get
            {
                return @"\tau = func\left(\tau_{1},\sigma_{n1},\tau_{2},\sigma_{n2},...\right)";
            }
        }
    }
}
