using System;
using LORRAVIA;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows.Media;



namespace Examine3
{
    /// <summary>
    /// This class stores a material's mechanical properties:
    ///     Stiffness Type, Strength Type,
    ///     and all parameters associated with these choices.
    /// </summary>
    public class MaterialData : MaterialProperty, IRFCProperty
    {
        #region Overrides
        /// <summary>
        /// Only derived materials get a texture. Others return null.
        /// </summary>
        public override string getPackURIForTextureImage()
        {
            string ret = null;

            if (isDerivedMaterial)
            {
                ret = "/ScientificComputing;component/Images/yellow_black.png";
            }
            return ret;
        }

        #endregion

        #region Fields
        // Stifness
        private Dictionary<MaterialStiffnessType, MaterialStiffness> _stiffnesses
            = new Dictionary<MaterialStiffnessType, MaterialStiffness>();

        private MaterialStiffnessType _stiffnessType;
        // Strengths
        private Dictionary<MaterialStrengthType, MaterialStrength> _strengths
            = new Dictionary<MaterialStrengthType, MaterialStrength>();

        private MaterialStrengthType _strengthType;
        #endregion

        #region Fields - Global Static

        public static IReadOnlyList<Color> DEFAULT_COLOURS => _DEFAULT_COLOURS;

        /// <summary>
        /// The applicable mesh face colours
        /// </summary>
        private static Color[] _DEFAULT_COLOURS = new Color[]
        { Color.FromArgb(255, 167, 147, 195) /* Alpine Violet */,
            Color.FromArgb(255, 226, 234, 142) /* Light Lime */, 
            Color.FromArgb(255, 243, 240, 243) /* Polar White */, 
            Color.FromArgb(255, 225, 145, 201) /* Raisin Rose */,
            Color.FromArgb(255, 208, 162, 107) /* Devonshire Tan */ };


        public static double BLEND_MAX_FACTOR => 0.7;

        public static double BLEND_STEP_SIZE => 0.2;
        #endregion
        
        #region Constructors
        public MaterialData(IStagedProject project, string name, Color colour)
            : base(name, colour, "Material", project)
        {
            // Every stiffness and strength model must exist before any property access. The
            // Stiffness and Strength getters index the dictionaries directly.
            initializeLists();
            material_type = MaterialProperty.MaterialType.STANDARD_MATERIAL;
        }

        public MaterialData(IStagedProject project)
            : base("", Color.FromArgb(255, 0, 0, 0),
                  "Material", project)
        {
            initializeLists();
            material_type = MaterialProperty.MaterialType.STANDARD_MATERIAL;
        }

        /// <summary>
        /// copy constructor (not a reference)
        /// </summary>
        /// <param name="other">the other material to copy</param>
        public MaterialData(MaterialData other, IStagedProject project)
            : base(other.Name, other.Colour, other.PropertyType,project)
        {
            // The lists must exist first, because copyProperties overwrites entries in them and
            // copies into _customFieldStress.
            initializeLists();
            copyFrom(other);
            MaterialIsHostRock = other.MaterialIsHostRock;
        }
        #endregion

        #region Properties

        /// <summary>
        /// whether this material is part of the details for the base rock
        /// </summary>
        public bool MaterialIsHostRock { get;protected set; }

        #endregion

        #region Methods

        /// <summary>
        /// set all members to default
        /// </summary>
        private void initializeLists()
        {
            // Each model is built with this material as owner. copyProperties clones with `this`
            // for the same reason, so copies never share models with the source.
            _stiffnesses[MaterialStiffnessType.ISOTROPIC]
                = new IsotropicStiffness(this);

            _strengths[MaterialStrengthType.ELASTIC]
                = new ElasticStrength(this);
            _strengths[MaterialStrengthType.MOHR_COULOMB]
                = new MohrCoulombStrength(this);
            _strengths[MaterialStrengthType.HOEK_BROWN]
                = new HoekBrownStrength(this);
            _strengths[MaterialStrengthType.GENERALIZED_HOEK_BROWN]
                = new GeneralizedHoekBrownStrength(this);

            _customFieldStress = new FieldStress();
            FileLabel = "Material Property";
        }

        /// <summary>
        /// comparison
        /// </summary>
        /// <param name="other">other</param>
        /// <returns></returns>
        public bool IsEqualTo(MaterialData other)
        {
            return Strength.IsEqualTo(other.Strength)
                && Stiffness.IsEqualTo(other.Stiffness);
        }

        /// <summary>
        /// copy from this other object
        /// ASSUMES same units for this and other
        /// </summary>
        /// <param name="other"></param>
        public override void copyProperties(PropertyData other)
        {
            if (other is MaterialData m)
            {
                // The type is set before the models are replaced, so the change events fire while
                // the old model objects are still in place.
                StiffnessType = m.StiffnessType;
                foreach (KeyValuePair<MaterialStiffnessType, MaterialStiffness>
                    pair in m._stiffnesses)
                {
                    _stiffnesses[pair.Key] = pair.Value.clone(this);
                }
                StrengthType = m.StrengthType;
                foreach (KeyValuePair<MaterialStrengthType,MaterialStrength> 
                    pair in m._strengths)
                {
                    _strengths[pair.Key] = pair.Value.clone(this);
                }
                // The field is assigned directly, so no UseCustomFieldStress change event is
                // raised during a copy.
                _useCustomFieldStress = m._useCustomFieldStress;
                _customFieldStress.copyFrom(m._customFieldStress);
                material_type = m.material_type;
            }
        }

        /// <summary>
        /// restore all material parameters to defaults
        /// </summary>
        public void restoreDefaults(Units units)
        {
            StiffnessType = MaterialStiffnessType.ISOTROPIC;
            foreach (KeyValuePair<MaterialStiffnessType, MaterialStiffness>
                 pair in _stiffnesses)
            {
                pair.Value.restoreDefaults(units);
            }
            // The active strength default is Generalized Hoek-Brown. This differs from the ELASTIC
            // fallback that XML loading uses when StrengthType is absent.
            StrengthType = MaterialStrengthType.GENERALIZED_HOEK_BROWN;
            foreach (KeyValuePair<MaterialStrengthType, MaterialStrength>
                 pair in _strengths)
            {
                pair.Value.restoreDefaults(units);
            }

            UseCustomFieldStress = false;
            _customFieldStress.restoreDefaults(units);
        }

 
        /// <summary>
        /// Set all this material's members to that of the other, converting between
        /// the other and this project's stages (ASSUMING THE SAME UNITS)
        /// </summary>
        /// <param name="otherProp"></param>
        /// <param name="otherStagelist"></param>
        public void fromDifferentProject(MaterialData otherProp,
            IReadOnlyList<Stage> otherStagelist)
        {
            copyFrom(otherProp);
        }

        #region XML
        public override void fromXML(XObjectElement xMaterialData,
            XDocumentWithMetadata xDoc)
        {
            base.fromXML(xMaterialData, xDoc);
            material_type = xMaterialData.Item("MaterialType", MaterialProperty.MaterialType.STANDARD_MATERIAL);
            // Backing fields are set directly while loading, so no change events fire.
            _stiffnessType = xMaterialData.Item("StiffnessType",
                MaterialStiffnessType.ISOTROPIC);
            XObjectElement xStiffnesses = xMaterialData.ObjectElement("Stiffnesses");
            if (xStiffnesses != null)
            {
                foreach (XObjectElement xStiffness in xStiffnesses.ObjectElements())
                {
                    MaterialStiffnessType key = xStiffness.Item("StiffnessType",
                        MaterialStiffnessType.ISOTROPIC);
                    // Keys come from the file. A type missing from the initialized dictionary
                    // throws KeyNotFoundException, and only models already present can be loaded.
                    _stiffnesses[key].fromXML(xStiffness, xDoc);
                }
            }

            _strengthType = xMaterialData.Item("StrengthType", MaterialStrengthType.ELASTIC);
            XObjectElement xStrengths = xMaterialData.ObjectElement("Strengths");
            if (xStrengths != null)
            {
                foreach (XObjectElement xStrength in xStrengths.ObjectElements())
                {
                    MaterialStrengthType key = xStrength.Item("StrengthType",
                        MaterialStrengthType.ELASTIC);
                    _strengths[key].fromXML(xStrength, xDoc);
                }
            }

            _useCustomFieldStress = xMaterialData.Item("UseCustomFieldStress", _useCustomFieldStress);

            XObjectElement xCustomFieldStr = xMaterialData.ObjectElement("CustomFieldStress");
            if (xCustomFieldStr != null)
            {
                _customFieldStress.fromXML(xCustomFieldStr, xDoc);
            }

            // Defaults to the current flag, so files without this item keep what the constructor
            // set, for example true for host rock.
            MaterialIsHostRock = xMaterialData.Item("MaterialIsHostRock", MaterialIsHostRock);

        }

        public override XObjectElement toXML(XObjectElement xMaterialData,
            XDocumentWithMetadata xDoc)
        {
            base.toXML(xMaterialData, xDoc);
            xMaterialData.Item("MaterialType", material_type);
            // Every model is written, not just the active one, so inactive parameter sets survive
            // a save and load.
            xMaterialData.Item("StiffnessType", _stiffnessType);

            XObjectElement xStiffnesses
                = new XObjectElement("Stiffnesses", typeof(MaterialStiffness[]));
            foreach (KeyValuePair<MaterialStiffnessType, MaterialStiffness>
                 pair in _stiffnesses)
            {
                XObjectElement xStiffness = new XObjectElement("Stiffness", pair.Value.GetType());
                xStiffness.Item("StiffnessType", pair.Key);
                xStiffnesses.Add(pair.Value.toXML(xStiffness, xDoc));
            }
            xMaterialData.Add(xStiffnesses);

            xMaterialData.Item("StrengthType", _strengthType);

            XObjectElement xStrengths = new XObjectElement("Strengths", typeof(MaterialStrength[]));
            foreach (KeyValuePair<MaterialStrengthType, MaterialStrength>
                 pair in _strengths)
            {
                XObjectElement xStrength = new XObjectElement("Strength", pair.Value.GetType());
                xStrength.Item("StrengthType", pair.Key);
                xStrengths.Add(pair.Value.toXML(xStrength, xDoc));
            }
            xMaterialData.Add(xStrengths);

            xMaterialData.Item("UseCustomFieldStress",_useCustomFieldStress);
            xMaterialData.Add(_customFieldStress.toXML(new XObjectElement("CustomFieldStress",
                    typeof(FieldStress)), xDoc));

            xMaterialData.Item("MaterialIsHostRock", MaterialIsHostRock);

            return xMaterialData;
        }

        #endregion


        #region IRFC Leafs
        /// <summary>
        /// Converts every model, not only the active ones, so that switching type after conversion
        /// sees consistent units.
        /// </summary>
        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            foreach (KeyValuePair<MaterialStiffnessType, MaterialStiffness> s in _stiffnesses)
            {
                s.Value.ConvertToUnit(oldUnit, newUnit);
            }
            foreach (KeyValuePair<MaterialStrengthType, MaterialStrength> s in _strengths)
            {
                s.Value.ConvertToUnit(oldUnit, newUnit);
            }
            CustomFieldStress.ConvertToUnit(oldUnit, newUnit);
        }
        #endregion
        #endregion

        #region IRFCMultiLeaf Properties
        /// <summary>
        /// Which stiffness type is used for the material behavior.
        /// Setting it will trigger a PropertyChanged event
        /// </summary>
        [DisplayProperty("Elastic Type", "StiffnessType")]
        [ComboProperty(typeof(MaterialStiffnessType))]
        [ResettingProperty]
        public MaterialStiffnessType StiffnessType
        {
            get { return _stiffnessType; }
            set
            {
                if (_stiffnessType != value)
                {
                    MaterialStiffnessType oldType = _stiffnessType;
                    _stiffnessType = value;
                    RaisePropertyChanged("StiffnessType", oldType, value);
                    RaisePropertyChanged("Stiffness");
                    // Also fire an update to the Stiffness Unloading Properties
                    RaisePropertyChanged("StiffnessTypeUnloading", oldType, value);
                    RaisePropertyChanged("StiffnessUnloading");
                    // this is a hack to cause the grid to update after 
                    // resetting a stage to the previous stage's materials
                    // in some circumstances, this message will not be sent to the grid
                    RaisePropertyChanged("StrengthType");
                    RaisePropertyChanged("Strength");
                }
            }
        }

        /// <summary>
        /// the underlying stiffness corresponding to the stiffness type
        /// </summary>
        public MaterialStiffness Stiffness
        {
            // Throws if the active type has no entry. Only ISOTROPIC is created in this class.
            get { return _stiffnesses[StiffnessType]; }
        }

        /// <summary>
        /// all stiffnesses
        /// </summary>
        public Dictionary<MaterialStiffnessType, MaterialStiffness> Stiffnesses
        {
            get { return _stiffnesses; }
        }

        /// <summary>
        /// This is for tag accessor in full app for this property
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public MaterialStiffness importAccessorStiffness(int key)
        {
            // Unknown integer keys return null rather than throwing. A defined key with no
            // dictionary entry still throws.
            if (!Enum.IsDefined(typeof(MaterialStiffnessType), key)) { return null; }
            MaterialStiffnessType t = (MaterialStiffnessType)Enum.ToObject(
                typeof(MaterialStiffnessType), key);
            return _stiffnesses[t];
        }

        /// <summary>
        /// Transfer GHB material parameters from dynamic constant or load curve
        /// </summary>
        /// <param name="otherGHBStrength"></param>
        public void transferGSIParameters(GeneralizedHoekBrownStrength otherGHBStrength,
            bool usePeak)
        {
            GeneralizedHoekBrownStrength ghbStrength
                = (GeneralizedHoekBrownStrength)(Strengths[MaterialStrengthType.GENERALIZED_HOEK_BROWN]);
            ghbStrength.copyFrom(otherGHBStrength, usePeak);
            // Young's modulus follows the rock-mass modulus only for isotropic stiffness and only
            // when peak parameters are used.
            if (StiffnessType == MaterialStiffnessType.ISOTROPIC)
            {
                IsotropicStiffness isoStiffness = (IsotropicStiffness)(Stiffness);
                if (usePeak)
                {
                    isoStiffness.YoungsModulus = ghbStrength.GsiParameters.ERM;
                }
            }
        }


        /// <summary>
        /// Which material type is used for the material behavior.
        /// Setting it will trigger a PropertyChanged event
        /// </summary>
        [DisplayName("Strength")]
        [SearchableSelectorProperty("GetStrengthIfMatchingStrengthType",
            "GetTypeFromStrengthType")]
        [DisplayProperty("Strength Criterion", "StrengthType")]
        [ComboProperty(typeof(MaterialStrengthType))]
        [ResettingProperty]
        public MaterialStrengthType StrengthType
        {
            get { return _strengthType; }
            set
            {
                if (value != _strengthType)
                {
                    MaterialStrengthType oldType = _strengthType;
                    _strengthType = value;
                    RaisePropertyChanged("StrengthType", oldType, value);
                    RaisePropertyChanged("Strength");
                    // this is a hack to cause the grid to update after 
                    // resetting a stage to the previous stage's materials
                    // in some circumstances, this message will not be sent to the grid
                    RaisePropertyChanged("StiffnessType");
                    RaisePropertyChanged("Stiffness");
                }
            }
        }

        /// <summary>
        /// the underlying strength corresponding to the strength type
        /// </summary>
        public MaterialStrength Strength
        {
            get { return _strengths[StrengthType]; }
        }

        /// <summary>
        /// all strengths
        /// </summary>
        public Dictionary<MaterialStrengthType, MaterialStrength> Strengths
        {
            get { return _strengths; }
        }

        /// <summary>
        /// This is for tag accessor in full app for this property
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public MaterialStrength importAccessorStrength(int key)
        {
            if (!Enum.IsDefined(typeof(MaterialStrengthType), key)) { return null; }
            MaterialStrengthType t = (MaterialStrengthType)Enum.ToObject(
                typeof(MaterialStrengthType), key);
            return _strengths[t];
        }

        public MaterialStrength GetStrengthIfMatchingStrengthType(MaterialStrengthType strengthType)
        {
            // Returns null unless the queried type is the active one.
            if (strengthType == StrengthType) { return Strength; }
            return null;
        }

        public static Type GetTypeFromStrengthType(MaterialStrengthType strengthType)
        {
            return MaterialStrength.StrengthTypeToType[strengthType];
        }

        #region Const
        public const int NUM_OLD_STRENGTH_TYPES = 10;
        public const int NUM_NEW_STRENGTH_TYPES = 5;

        #endregion

        #endregion

        #region Unsupported Functionality
        /// <summary>
        /// whether to use custom field stress ignoring project field stress
        /// </summary>
        private bool _useCustomFieldStress = false;

        /// <summary>
        /// whether to use custom field stress ignoring project field stress
        /// </summary>
        public bool UseCustomFieldStress
        {
            get { return _useCustomFieldStress; }
            set
            {
                if (_useCustomFieldStress != value)
                {
                    bool temp = _useCustomFieldStress;
                    _useCustomFieldStress = value;
                    RaisePropertyChanged("UseCustomFieldStress", temp, value);
                    RaisePropertyChanged("CustomFieldStress");
                }
            }
        }

        /// <summary>
        /// custom field stress for this material
        /// </summary>
        private FieldStress _customFieldStress;

        /// <summary>
        /// custom field stress for this material
        /// </summary>
        public FieldStress CustomFieldStress => _customFieldStress;
        #endregion

        #region INotifyField
        /// <summary>
        /// build a tree out of a list of properties and attributes
        /// 
        /// Important Note: The root of the tree is a dummy and may be ignored, the first level children,
        /// pre-filtered, are the desired roots of the tree.  By default, this method JUST calls the
        /// children's buildTree methods with an empty set of filters.
        /// </summary>
        public RFCPropertyTree buildTree(IStagedProject proj)
        {
            RFCPropertyTree tree = new RFCPropertyTree(this);
            tree.AddNodeToRoot("Name", new RFCPropertyFilter(eRFCPropertyTreeFilters.NONE, eRFCPropertyTreeFilters.NONE));
            tree.AddNodeToRoot("Colour", new RFCPropertyFilter(eRFCPropertyTreeFilters.NONE, eRFCPropertyTreeFilters.NONE));
            tree.AddSubTreeToRoot(Stiffness.buildTree(proj));
            tree.AddSubTreeToRoot(Strength.buildTree(proj));
            return tree;
        }

        public void NotifyOfChange(string propertyName)
        {
            RaisePropertyChanged(propertyName);
        }

        #endregion
    }
}
