/*
 * Links a material's strength to one generalized anisotropic function chosen by its UUID, storing
 * only that ID plus a tensile flag and a tensile strength. ConstructJoints looks the ID up among
 * the project's functions and copies the function's base material ID, anisotropy definition and
 * data points onto read-only properties, which stay unset until it finds a match. The editor shows
 * the project's functions in a combo box that writes the chosen UUID back into SelectedFunctionID.
 * The IsPlastic getter always returns true for this strength.
 */
using LORRAVIA;
using LORRAVIA.StageFactors;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;

namespace RS3
{
    /// <summary>
    /// Class GeneralizedAnisotropicStrength.
    /// </summary>
    /// <seealso cref="RS3.MaterialStrength" />
    public class GeneralizedAnisotropicStrength : MaterialStrength, IMultiYieldGeneralSurfaceStrength
    {
        /// <summary>
        /// UUID matched against the project's functions in ConstructJoints; set to an empty string
        /// by the constructor and restoreDefaults.
        /// </summary>
        private string _selectedFunctionID;
        /// <summary>
        /// Function object held by reference; unlike SelectedFunctionID it is not written to XML.
        /// </summary>
        private GeneralizedAnisotropicStrengthFunction _anisotropicFunction;
        private bool _isTensile = false;
        private double _tensileStrength = 0;
        public List<MaterialData> ConstructJoints(RS3Project proj)
        {
            // FirstOrDefault takes the first function whose UUID matches; with no match the three
            // properties below keep their previous values.
            var selectedFunction = proj.PropertyFunctions.GeneralizedAnisotropicFunctions.FirstOrDefault(x => x.UUID == _selectedFunctionID);
            if (selectedFunction != null)
            {
                BaseMaterialID = selectedFunction.BaseMaterialID;
                anisotropyDefinition = selectedFunction.anisotropyDefinition;
                // ToList gives this object its own list, so adding or removing points in the
                // function later does not change it.
                multiYieldGeneralSurfaceJoints = selectedFunction.DataPoints.ToList();
            }
            return null;
        }
        public eAnisotropyDefinition anisotropyDefinition { get; private set; }
        public string BaseMaterialID { get; private set; }
        public List<GeneralizedAnisotropicPoint> multiYieldGeneralSurfaceJoints { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="GeneralizedAnisotropicStrength"/> class.
        /// </summary>
        /// <param name="m">The m.</param>
        public GeneralizedAnisotropicStrength(MaterialData m) : base(m)
        {
            _selectedFunctionID = string.Empty;
            _isTensile = false;
            _tensileStrength = 0;
        }

        /// <summary>
        /// Copies from.
        /// </summary>
        /// <param name="temp">The temporary.</param>
        public void copyFrom(GeneralizedAnisotropicStrength temp)
        {
            // Assignments go through the properties, so each differing value raises a change
            // event; the function object is shared with temp by reference, not duplicated.
            SelectedFunctionID = temp.SelectedFunctionID;
            AnisotropicFunction = temp.AnisotropicFunction;
            IsTensile = temp.IsTensile;
            TensileStrength = temp.TensileStrength;
            UnsaturatedSoil.clone(temp.UnsaturatedSoil);
        }

        /// <summary>
        /// Internals the clone.
        /// </summary>
        /// <param name="m">The m.</param>
        /// <returns>MaterialStrength.</returns>
        public override MaterialStrength internal_clone(MaterialData m)
        {
            // The copy shares the same AnisotropicFunction object and gets its own copy of the
            // unsaturated-soil settings.
            GeneralizedAnisotropicStrength tsRet = new GeneralizedAnisotropicStrength(m);
            tsRet.AnisotropicFunction = AnisotropicFunction;
            tsRet.SelectedFunctionID = SelectedFunctionID;
            tsRet.IsTensile = IsTensile;
            tsRet.TensileStrength = TensileStrength;
            tsRet.UnsaturatedSoil.clone(UnsaturatedSoil);
            return tsRet;
        }

        /// <summary>
        /// Restores the defaults.
        /// </summary>
        /// <param name="units">The units.</param>
        public override void restoreDefaults(Units units)
        {
            // Writes fields directly, so no change events fire; AnisotropicFunction and the
            // unsaturated-soil settings are left as they are.
            _selectedFunctionID = string.Empty;
            _isTensile = false;
            _tensileStrength = 0;
        }

        public override XObjectElement toXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
        {
            base.toXML(xStrength, xDoc);
            // The strength type label is written explicitly after the base data, followed by only
            // the selected ID and the tensile values.
            xStrength.Item("strength_type", EnumViewConverter.GetEnumFileLabel(MaterialStrengthType.GENERALIZED_ANISOTROPIC));
            xStrength.Item("SelectedFunctionID", SelectedFunctionID);
            xStrength.Item("IsTensile", IsTensile);
            xStrength.Item("TensileStrength", TensileStrength);
            return xStrength;
        }

        public override void fromXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xStrength, xDoc);
            // Missing items keep the current values; fields are set directly, so loading raises no
            // change events.
            _selectedFunctionID = xStrength.Item("SelectedFunctionID", _selectedFunctionID);
            _isTensile = xStrength.Item("IsTensile", _isTensile);
            _tensileStrength = xStrength.Item("TensileStrength", TensileStrength);
        }

        #region RFCPropertyTree

        public override RFCPropertyTree buildTree(IStagedProject proj)
        {
            // Returns an empty tree unless the project is an RS3Project.
            var rs3 = proj as RS3Project;
            var tree = new RFCPropertyTree(this);

            if (rs3 != null)
            {
                tree.AddNodeToRoot("ProjGeneralizedAnisotropicStrengthFunctions", new RFCPropertyNotFilter(eRFCPropertyTreeFilters.PROPERTY_TABLE));
                // UseSSR appears only when the project's SRF setting is on and CanSSR allows it.
                if (rs3.SSRSetting.SRF_is_on && CanSSR())
                {
                    tree.AddNodeToRoot("UseSSR");
                }
                tree.AddSubTreeToRoot(UnsaturatedSoil.buildTree(proj));
            }
            return tree;
        }

        #endregion RFCPropertyTree



        public string SelectedFunctionID
        {
            get { return _selectedFunctionID; }
            set
            {
                // Raises a change event without the old and new values, unlike IsTensile and
                // TensileStrength.
                if (_selectedFunctionID != value)
                {
                    _selectedFunctionID = value;
                    RaisePropertyChanged("SelectedFunctionID");
                }
            }
        }

        [DisplayProperty("Generalized Function", "ProjGeneralizedAnisotropicStrengthFunctions")]
        [ListComboPropertyAttribute(typeof(GeneralizedAnisotropicStrengthFunction), nameof(GeneralizedAnisotropicStrengthFunction.Name), nameof(SelectedFunctionID), nameof(GeneralizedAnisotropicStrengthFunction.UUID))]
        [SubDialogProperty]
        public List<GeneralizedAnisotropicStrengthFunction> ProjGeneralizedAnisotropicStrengthFunctions
        {
            // Each read returns a new list holding the project's functions, or null when the
            // material's project is not an RS3Project; assignments are ignored, and a choice
            // reaches this object through SelectedFunctionID as named in the combo attribute.
            get => (material.StagedProject as RS3Project)?.PropertyFunctions.GeneralizedAnisotropicFunctions.ToList();
            set { }
        }

        /// <summary>
        /// Gets or sets the material function.
        /// </summary>
        /// <value>The material function.</value>
        public GeneralizedAnisotropicStrengthFunction AnisotropicFunction
        {
            get { return _anisotropicFunction; }
            set
            {
                // Compares by reference, so assigning a different but equal function object still
                // counts as a change.
                if (!ReferenceEquals(_anisotropicFunction, value))
                {
                    _anisotropicFunction = value;
                    RaisePropertyChanged("AnisotropicFunction");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is tensile.
        /// </summary>
        /// <value><c>true</c> if this instance is tensile; otherwise, <c>false</c>.</value>
        public virtual bool IsTensile
        {
            get { return _isTensile; }
            set
            {
                if (_isTensile != value)
                {
                    bool oldValue = _isTensile;
                    _isTensile = value;
                    RaisePropertyChanged("IsTensile", oldValue, value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the tensile strength.
        /// </summary>
        /// <value>The tensile strength.</value>
        public virtual double TensileStrength
        {
            get { return _tensileStrength; }
            set
            {
                if (_tensileStrength != value)
                {
                    double oldValue = _tensileStrength;
                    _tensileStrength = value;
                    RaisePropertyChanged("TensileStrength", oldValue, value);
                }
            }
        }


        /// <summary>
        /// The getter always returns true, whatever the base stores.
        /// </summary>
        public override bool IsPlastic => true;

        public bool IsImplicitSSRMaterial { get; set; }
    }
}
