/*
 * Holds one geotechnical material definition for a staged project. It owns one instance of every
 * stiffness model and every strength model, keyed by type, and two type fields pick the active
 * pair, although some strength types force their own stiffness through a static lookup table.
 * Around these sit three joint slots, initial conditions, hydraulic data, datum dependencies and
 * per-stage factor dictionaries, plus, for user-defined materials, a parameter list with staged
 * multipliers. init must run in every constructor first, because later members index directly into
 * the dictionaries it fills. Persistence goes through toXML and fromXML, with files older than
 * version 3.001 routed through legacy readers, while copyProperties and fromDifferentProject copy
 * between materials and re-key stage factors by stage UID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Media;
using devDept.Graphics;
using GeneralLib;
using LORRAVIA;

using System.Windows;

using RFC_Scripting.StageFactors;
using System.Collections.Specialized;
using BlockModel;

namespace RS3
{
    /// <summary>
    /// Two separate stage-keyed stores exist: StageFactors for ordinary staged values and
    /// UserDefinedMaterialStageFactors for user-defined parameter multipliers. Both are rebuilt
    /// when the material is copied to another project, and both are written in stage order by
    /// toXML.
    /// </summary>
    public class MaterialData : LORRAVIA.MaterialProperty, LORRAVIA.IStageFactorContainer<MaterialStageFactors>, LORRAVIA.IRFCProperty, RFC_Scripting.StageFactors.IStageFactorScriptingHandler, LORRAVIA.ICanRestoreDefaults
    {
        #region USER_DEFINED_MATERIAL

        /// <summary>
        /// Null unless material_type is USER_DEFINED_MATERIAL. copyProperties and fromXML create or
        /// drop it to match the type, and toXML reads it for that type without a null check, so a
        /// user-defined material needs it set.
        /// </summary>
        private UserDefinedMaterialData _userDefinedMaterialData = null;
        /// <summary>
        /// Gate for the staged multipliers. When false, getUserDefinedMaterialParametersAtStage
        /// returns the unfactored parameters whatever the dictionary holds.
        /// </summary>
        private bool _applyUserDefinedMaterialStageFactors = false;

        public UserDefinedMaterialData UserDefinedMaterialData 
        {
            get { return _userDefinedMaterialData; }
            private set
            {
                // Raises a change only for a new reference. copyProperties and fromXML write the
                // backing field directly, so those paths send no notification.
                if(_userDefinedMaterialData != value)
                {
                    var oldValue = _userDefinedMaterialData;
                    _userDefinedMaterialData = value;
                    this.RaisePropertyChanged(nameof(UserDefinedMaterialData), oldValue, value);
                }
            }
        }

        public bool ApplyUserDefinedMaterialStageFactors
        {
            get { return _applyUserDefinedMaterialStageFactors; }
            set
            {
                if (_applyUserDefinedMaterialStageFactors != value)
                {
                    _applyUserDefinedMaterialStageFactors = value;
                    // The flag has just flipped, so its negation is the previous value, and that
                    // is passed as the old value of the change.
                    this.RaisePropertyChanged(nameof(ApplyUserDefinedMaterialStageFactors), !_applyUserDefinedMaterialStageFactors, _applyUserDefinedMaterialStageFactors);
                }
            }
        }

        /// <summary>
        /// Keyed by stage. init creates it with a null default entry, so only stages added
        /// explicitly by fromXML, copyProperties or fromDifferentProject carry multipliers.
        /// </summary>
        public LORRAVIA.StageFactors.StageDictionary<UserDefinedMaterialParametersStageFactors> UserDefinedMaterialStageFactors { get; private set; }

        public bool IsUserDefinedMaterialStaged(LORRAVIA.Stage s)
        {
            // All four conditions must hold: the user-defined type, the apply flag, a non-null
            // stage and an entry for that stage in the project. If any one fails, callers fall
            // back to the datum parameters unscaled.
            return this.material_type == MaterialType.USER_DEFINED_MATERIAL
                && ApplyUserDefinedMaterialStageFactors
                && s != null
                && UserDefinedMaterialStageFactors.ProjectContainsStage(s);
        }

		/// <summary>
		/// Scales each datum parameter by the staged multiplier at the same list position, so the
		/// staged list must be at least as long as the datum list. For example, datum Value 10 with
		/// staged Value 0.5 gives a parameter with the same Name and Value 5.
		/// </summary>
		public List<UserDefinedMaterialData.UserDefinedMaterialParameter> getUserDefinedMaterialParametersAtStage(LORRAVIA.Stage s)
		{
            // Pre-sized to the datum parameter count. It is filled only on the staged path; on
            // every other path the variable is replaced by the datum list itself.
            var parameters = new List<UserDefinedMaterialData.UserDefinedMaterialParameter>(this.UserDefinedMaterialData.Parameters.Count);
            if (IsUserDefinedMaterialStaged(s))
            {
                UserDefinedMaterialParametersStageFactors stageParam;
                // A stage can pass IsUserDefinedMaterialStaged and still have no entry here, and
                // in that case the unscaled datum list is returned.
                if (this.UserDefinedMaterialStageFactors.TryGetValue(s, out stageParam))
                {
                    for (int i = 0; i < this.UserDefinedMaterialData.Parameters.Count; i++)
                    {
                        var datumParameter = this.UserDefinedMaterialData.Parameters[i];
                        var stagedParameter = stageParam.UserDefinedMaterialParameters[i];
                        var factoredParameter = new UserDefinedMaterialData.UserDefinedMaterialParameter();
                        factoredParameter.Name = datumParameter.Name;
                        // The factor is multiplicative. A staged Value of 1.0, which is the
                        // default fromXML uses when the value is missing, leaves the datum value
                        // unchanged.
                        factoredParameter.Value = datumParameter.Value * stagedParameter.Value;
                        parameters.Add(factoredParameter);
                    }
                }
                else
                    parameters = this.UserDefinedMaterialData.Parameters;
            }
            else
                parameters = this.UserDefinedMaterialData.Parameters;
            return parameters;
		}

        /// <summary>
        /// Same type test as the first clause of IsUserDefinedMaterialStaged, without the staging
        /// checks.
        /// </summary>
        public bool isUserDefinedMaterial => this.material_type == MaterialType.USER_DEFINED_MATERIAL;
        #endregion

        #region LUT

        /// <summary>
        /// Get the Pack URI for the image showing the material swatch. Derived materials differ.
        /// </summary>
        /// <returns></returns>
        public override string getPackURIForTextureImage()
        {
            // Materials that are not derived return null, so callers must handle a missing swatch
            // image.
            string packURI = null;
            if (this.isDerivedMaterial)
            {
                packURI = @"/ScientificComputing;component/Images/yellow_black.png";
            }
            return packURI;
        }

        #endregion

        #region FILE_CONSTS
        /// <summary>
        /// The second attribute argument is the label used in files. HydraulicData.IsPorosity holds
        /// one of these values, and fromXML recomputes porosity when VOID_RATIO is selected.
        /// </summary>
        public enum UnitWeightPorosity
        {
            [LORRAVIA.DescriptionWithFileLabel("Porosity", "Porosity")]
            POROSITY = 0,
            [LORRAVIA.DescriptionWithFileLabel("Void Ratio", "VoidRatio")]
            VOID_RATIO = 1
        };

        /// <summary>
        /// Kept on HydraulicData as the base behaviour and on each MaterialStageFactors as a staged
        /// value. MaterialBehaviorAtStage chooses between the two.
        /// </summary>
        public enum MaterialBehaviorTypes
        {
            [LORRAVIA.DescriptionWithFileLabel("Drained", "Drained")]
            DRAINED = 0,
            [LORRAVIA.DescriptionWithFileLabel("Undrained", "Undrained")]
            UNDRAINED = 1
        };
        #endregion

        // for user interface only
        public static IReadOnlyList<System.Windows.Media.Color> DEFAULT_COLOURS => _DEFAULT_COLOURS;

        /// <summary>
        /// Static and shared by every instance. Only the read-only wrapper DEFAULT_COLOURS is
        /// public, so callers cannot replace the array.
        /// </summary>
        private static System.Windows.Media.Color[] _DEFAULT_COLOURS = new System.Windows.Media.Color[]
        {
            System.Windows.Media.Color.FromArgb(255, 167, 147, 195),
            System.Windows.Media.Color.FromArgb(255, 226, 234, 142),
            System.Windows.Media.Color.FromArgb(255, 243, 240, 243),
            System.Windows.Media.Color.FromArgb(255, 225, 145, 201),
            System.Windows.Media.Color.FromArgb(255, 208, 162, 107)
        };

        /// <summary>
        /// The grey blend value at which indicates that an anisotropic material is maximally weak
        /// </summary>
        public static double BLEND_MAX_FACTOR => 0.7;

        /// <summary>
        /// The increment at which the blend value changes per blend material step
        /// </summary>
        public static double BLEND_STEP_SIZE => 0.2;

        /// <summary>
        /// For Block Model
        /// </summary>
        public enum BlockModelType
        {
            MASTER,
            CHILD,
            NONE
        }

        /// <summary>
        /// IsBlockModel is true for any value other than NONE. It is changed by SetBlockModelType,
        /// SetAsBlockModelMasterMaterial, copyProperties, copyPropertyDataFrom and fromXML.
        /// </summary>
        public BlockModelType BlockType { get; private set; } = BlockModelType.NONE;
        /// <summary>
        /// SetBlockModelType clears it for any type but MASTER, and SetBlockModelFileLocation
        /// ignores calls unless the type is MASTER. copyProperties, copyPropertyDataFrom and
        /// fromXML assign it directly without that check.
        /// </summary>
        public string BlockModelFileName { get; private set; } = "";

        #region CONSTANTS
        /// <summary>
        /// Legacy files stored the first seven stiffness types by position. This value is the
        /// default element count for those lists and the first position of the legacy new-unloading
        /// list, matching case 7 of legacyIntToStiffnessEnum.
        /// </summary>
        public const int NUM_OLD_STIFFNESS_TYPES = 7;
        /// <summary>
        /// Default for the legacy NewStiffnessCount and NewUnloadingStiffnessCount items when a
        /// file lacks them.
        /// </summary>
        public const int NUM_NEW_STIFFNESS_TYPES = 1;
        /// <summary>
        /// Fixes the length of _joints. init fills every slot and toXML always writes all of them,
        /// whatever JointsCount reports.
        /// </summary>
        public const int MAX_NUM_JOINT_SETS = 3;
        #endregion

        /// <summary>
        /// Raw stored stiffness type. The public StiffnessType can report a different value when
        /// the active strength type has an associated stiffness.
        /// </summary>
        private MaterialStiffnessType _stiffnessType;
        private MaterialStrengthType _strengthType;
        private int _jointsCount;
        private bool _applyStageFactors;
        private bool _useGWStageFactors;
        private bool _resetElementStressOnMaterialChange;
        /// <summary>
        /// Backing list reused by the AllowedStageFactorEntries getter, which clears and refills it
        /// on every read.
        /// </summary>
        private List<string> allowedStageFactorEntries;
        private bool _useCustomFieldStress;
        private FieldStress _customFieldStress;
        private HydraulicData _hydraulic;
        private MaterialInitialConditions _initialConditions;
        private double _solidParticleBulkModulus;
        private double _solidParticleUnitWeight;
        private bool _defineUnitWeight;
        private bool _useSSR;
        private bool _useDynamic;
        /// <summary>
        /// Empty after init. resetDatumDependency, copyProperties, or a fromXML file that has a
        /// DatumDependencyList element fills it with four entries.
        /// </summary>
        private Dictionary<DatumDependencyIndex, DatumDependency> _datumDependencyList;

        /// <summary>
        /// One entry per stiffness type, created in init. Changing StiffnessType only changes which
        /// entry Stiffness returns, so inactive models keep their edited values.
        /// </summary>
        private Dictionary<MaterialStiffnessType, MaterialStiffness> _stiffnesses = new Dictionary<MaterialStiffnessType, MaterialStiffness>();
        private Dictionary<MaterialStrengthType, MaterialStrength> _strengths = new Dictionary<MaterialStrengthType, MaterialStrength>();
        /// <summary>
        /// Fixed length. JointsCount decides how many slots are meaningful, not the array length.
        /// </summary>
        private MaterialJoint[] _joints = new MaterialJoint[MAX_NUM_JOINT_SETS];

        /// <summary>
        /// Builds a standard material with one joint set. init reads StagedProject to subscribe to
        /// the project's stage events before the type is set.
        /// </summary>
        public MaterialData(LORRAVIA.IStagedProject project, string name, System.Windows.Media.Color colour)
            : base(name, colour, "Material", project)
        {
            init();

            JointsCount = 1;
            material_type = MaterialType.STANDARD_MATERIAL;
        }

        /// <summary>
        /// material_type is set before the data is stored through the private setter, so listeners
        /// to the change see the two in agreement.
        /// </summary>
        public MaterialData(LORRAVIA.IStagedProject project, string name, System.Windows.Media.Color colour, UserDefinedMaterialData userDefinedMaterialData)
           : base(name, colour, "Material", project)
        {
            init();
            JointsCount = 1;
            material_type = MaterialType.USER_DEFINED_MATERIAL;
            UserDefinedMaterialData = userDefinedMaterialData;
        }

        /// <summary>
        /// Create a material from another material, copy its values
        /// </summary>
        public MaterialData(MaterialData other, LORRAVIA.IStagedProject project) : base(other.Name, other.Colour, other.PropertyType, project)
        {
            // Subscribes to stage events only when the target project differs from the source's
            // project. Copies made inside the same project, such as those from Clone, do not
            // subscribe. copyFrom then runs against the freshly initialised dictionaries.
            init(!object.ReferenceEquals(project, other.StagedProject));
            this.copyFrom(other);
        }

        /// <summary>
        /// Create a blank material
        /// </summary>
        public MaterialData(LORRAVIA.IStagedProject project) : base("Material", project)
        {
            // Unlike the other public constructors, it does not set material_type. The joint count
            // comes only from init.
            init();
        }

        /// <summary>
        /// The int argument only gives this constructor a distinct signature; its value is never
        /// read.
        /// </summary>
        private MaterialData(LORRAVIA.IStagedProject project, int baseMatConstructorFlag)
             : base("", System.Windows.Media.Color.FromArgb(255, 0, 0, 0), "Material", project)
        {
            // NOTE: this constructor
            // allows us to construct bad materials representing the input stiffness and strength
            // that can be used as the base material in anisotropic strength materials (see getBaseMaterialForAnisotropicStrength())

            init();
            material_type = MaterialType.STANDARD_MATERIAL;
        }

        /// <summary>
        /// See constructor comment
        /// </summary>
        /// <returns></returns>
        public static MaterialData getBaseMaterialForAnisotropicStrength(LORRAVIA.IStagedProject project)
        {
            // The argument 1 just selects the private constructor. The result is an unnamed,
            // black, standard material.
            return new MaterialData(project, 1);
        }
        #region INITIALIZE_HELPERS

        /// <summary>
        /// Builds every sub-object the rest of the class indexes into, each with this material as
        /// owner. The subscribe flag only controls the three project event handlers, and a null
        /// project skips them as well.
        /// </summary>
        private void init(bool subscribe = true)
        {
            if (subscribe && StagedProject != null)
            {
                StagedProject.PreviewStageCollectionChange += OnPreviewStagesChange;
                StagedProject.Stages.CollectionChanged += OnStagesChanged;
                StagedProject.PreviewStageCollectionChangeActionGenerator += GeneratePreActionForStageCollectionChange;
            }
            // Every stiffness key that other members look up must be registered here. Stiffness,
            // copyProperties and the fromXML loops index the dictionary directly, and a missing
            // key throws KeyNotFoundException.
            _stiffnesses[MaterialStiffnessType.ISOTROPIC]                   = new IsotropicStiffness(this);
            _stiffnesses[MaterialStiffnessType.TRANSVERSELY_ISOTROPIC]      = new TransverselyIsotropicStiffness(this);
            _stiffnesses[MaterialStiffnessType.ORTHOTROPIC]                 = new OrthotropicStiffness(this);
            _stiffnesses[MaterialStiffnessType.DUNCAN_CHANG_HYPERBOLIC]     = new DuncanChangHyperbolicStiffness(this);
            _stiffnesses[MaterialStiffnessType.NON_LINEAR_ISOTROPIC]        = new NonLinearStiffness(this);
            _stiffnesses[MaterialStiffnessType.CUSTOM]                      = new CustomFunctionStiffness(this);
            _stiffnesses[MaterialStiffnessType.ISOTROPIC_FOR_CAMCLAY_STRENGTH] = new IsotropicStiffnessForCamClay(this);
            _stiffnesses[MaterialStiffnessType.MANZARI_AND_DAFALIAS_STIFFNESS] = new ManzariAndDafaliasStiffness(this);
            _stiffnesses[MaterialStiffnessType.CH_SOIL_STIFFNESS] = new CHSoilStiffness(this);
            // CY_SOIL_STIFFNESS and DOUBLE_YIELD_STIFFNESS get separate instances of the same
            // class. So do SOFT_SOIL and SOFT_SOIL_CREEP below, so their values are edited and
            // saved independently.
            _stiffnesses[MaterialStiffnessType.CY_SOIL_STIFFNESS] = new CYSoilDoubleYieldStiffness(this);
            _stiffnesses[MaterialStiffnessType.DOUBLE_YIELD_STIFFNESS] = new CYSoilDoubleYieldStiffness(this);
            _stiffnesses[MaterialStiffnessType.HARDENING_SOIL_STIFFNESS] = new HardeningSoilStiffness(this);
            _stiffnesses[MaterialStiffnessType.HARDENING_SOIL_STIFFNESS_SMALL_STRAIN] = new HardeningSoilWithSmallStrainStiffness(this);
            _stiffnesses[MaterialStiffnessType.SOFT_SOIL] = new SoftSoilStiffness(this);
            _stiffnesses[MaterialStiffnessType.SOFT_SOIL_CREEP] = new SoftSoilStiffness(this);
            _stiffnesses[MaterialStiffnessType.SWELLING_ROCK] = new SwellingRockStiffness(this);
            _stiffnesses[MaterialStiffnessType.NORSAND_STIFFNESS] = new NorsandStiffness(this);
            _stiffnesses[MaterialStiffnessType.BARCELONA_BASIC] = new BarcelonaBasicStiffness(this);

            // Every strength key read elsewhere must be registered here. legacyMatStrengthFromXML,
            // transferGSIParameters and the block model methods look up entries by key and cast
            // them to concrete classes.
            _strengths[MaterialStrengthType.MOHR_COULOMB]   = new MohrCoulombStrength(this);
            _strengths[MaterialStrengthType.HOEK_BROWN]     = new HoekBrownStrength(this);
            _strengths[MaterialStrengthType.DRUCKER_PRAGER] = new DruckerPragerStrength(this);
            _strengths[MaterialStrengthType.GENERALIZED_HOEK_BROWN] = new GeneralizedHoekBrownStrength(this);
            _strengths[MaterialStrengthType.CAM_CLAY]               = new CamClayStrength(this);
            // The second argument true is the only difference from the CAM_CLAY entry; both keys
            // use CamClayStrength.
            _strengths[MaterialStrengthType.MODIFIED_CAM_CLAY]      = new CamClayStrength(this,true);
            _strengths[MaterialStrengthType.DISCRETE_FUNCTION]      = new DiscreteFunctionStrength(this);
            _strengths[MaterialStrengthType.MOHR_COULOMB_WITH_CAP]  = new MohrCoulombWithCapStrength(this);
            _strengths[MaterialStrengthType.SOFTENING_HARDENING_MODEL] = new SofteningHardeningStrength(this);
            _strengths[MaterialStrengthType.BOUNDING_SURFACE_PLASTICITY] = new BoundingSurfacePlasticityStrength(this);
            _strengths[MaterialStrengthType.MANZARI_AND_DAFALIAS] = new ManzariAndDafaliasStrength(this);
            _strengths[MaterialStrengthType.JOINTED_MOHR_COULOMB] = new JointedMohrCoulombStrength(this);
            _strengths[MaterialStrengthType.JOINTED_GENERALIZED_HOEK_BROWN] = new JointedGeneralizedHoekBrownStrength(this);
            _strengths[MaterialStrengthType.BARTON_BANDIS] = new BartonBandisStrength(this);
            _strengths[MaterialStrengthType.HYPERBOLIC] = new HyperbolicStrength(this);
            _strengths[MaterialStrengthType.POWER_CURVE] = new PowerCurveStrength(this);
            _strengths[MaterialStrengthType.CH_SOIL] = new CHSoilStrength(this);
            _strengths[MaterialStrengthType.CY_SOIL] = new CYSoilStrength(this);
            _strengths[MaterialStrengthType.DOUBLE_YIELD] = new DoubleYieldStrength(this);
            _strengths[MaterialStrengthType.HARDENING_SOIL] = new HardeningSoilStrength(this);
            // Both hardening-soil strength keys use HardeningSoilStrength, as separate instances.
            _strengths[MaterialStrengthType.HARDENING_SOIL_SMALL_STRAIN_STIFFNESS] = new HardeningSoilStrength(this);
            _strengths[MaterialStrengthType.SOFT_SOIL] = new SoftSoilStrength(this);
            _strengths[MaterialStrengthType.SOFT_SOIL_CREEP] = new SoftSoilCreepStrength(this);
            _strengths[MaterialStrengthType.SWELLING_ROCK] = new SwellingRockStrength(this);
            _strengths[MaterialStrengthType.SHANSEP] = new ShansepStrength(this);
            _strengths[MaterialStrengthType.NORSAND] = new NorsandStrength(this);
            _strengths[MaterialStrengthType.SHEAR_NORMAL_FUNCTION] = new ShearNormalStrength(this);
            _strengths[MaterialStrengthType.BARCELONA_BASIC] = new BarcelonaBasicStrength(this);
            _strengths[MaterialStrengthType.SNOWDEN_MODIFIED_ANISOTROPIC_LINEAR] = new SnowdenAnisotropicLinearStrength(this);
            // Both bedding keys hold their own BeddingStrengthFunction instance.
            _strengths[MaterialStrengthType.SNOWDEN_ANISOTROPIC_FUNCTION_BASE] = new BeddingStrengthFunction(this);
            _strengths[MaterialStrengthType.SNOWDEN_ANISOTROPIC_FUNCTION_JOINT] = new BeddingStrengthFunction(this);
            _strengths[MaterialStrengthType.ANISOTROPIC_LINEAR] = new AnisotropicLinearStrength(this);
            _strengths[MaterialStrengthType.GENERALIZED_ANISOTROPIC] = new GeneralizedAnisotropicStrength(this);
            _strengths[MaterialStrengthType.VERTICAL_STRESS_RATIO] = new VerticalStressRatioStrength(this);

            // Every slot is filled regardless of JointsCount, and each joint receives its slot
            // index.
            for (int i = 0; i < MAX_NUM_JOINT_SETS; i++)
            {
                Joints[i] = new MaterialJoint(this.StagedProject, i);
            }

            this._customFieldStress = new FieldStress();
            this._hydraulic = new HydraulicData(this);
            // The default entry is a fresh MaterialStageFactors. The user-defined dictionary below
            // is given null instead.
            StageFactors = new LORRAVIA.StageFactors.StageDictionary<MaterialStageFactors>(StagedProject, new MaterialStageFactors());

            allowedStageFactorEntries = new List<string>();
            this.UserDefinedMaterialStageFactors = new LORRAVIA.StageFactors.StageDictionary<UserDefinedMaterialParametersStageFactors>(StagedProject, null);

            _datumDependencyList = new Dictionary<DatumDependencyIndex, DatumDependency>();

            this._initialConditions = new MaterialInitialConditions(this);
            FileLabel = "Material Property";

            // Set through the property, which raises a change only when the stored count differs.
            JointsCount = 1;
        }

        public override object Clone()
        {
            // Uses the same project, so the copy constructor does not subscribe to stage events a
            // second time.
            return new MaterialData(this, StagedProject);
        }

        /// <summary>
        /// Deep copy from another MaterialData. Stiffnesses, strengths, initial conditions and
        /// datum dependencies are cloned with this material as owner, and joints, field stress and
        /// hydraulic data are copied into the existing objects. The source must be a MaterialData
        /// that holds all four datum dependency keys, because they are read by key.
        /// </summary>
        public override void copyProperties(LORRAVIA.PropertyData other)
        {
            MaterialData otherProp = other as MaterialData;
            // Reads the source's public StiffnessType. When the source's strength has an
            // associated stiffness, that mapped type is stored here instead of the source's raw
            // field.
            this.StiffnessType = otherProp.StiffnessType;
            foreach (KeyValuePair<MaterialStiffnessType, MaterialStiffness> p in otherProp._stiffnesses)
            {
                // Replaces each entry rather than copying into it, so references kept to this
                // material's earlier stiffness objects no longer point at its live data.
                this._stiffnesses[p.Key] = otherProp._stiffnesses[p.Key].clone(this);
            }
            this.StrengthType = otherProp.StrengthType;
            foreach (KeyValuePair<MaterialStrengthType, MaterialStrength> p in otherProp._strengths)
            {
                // Strengths are handled the same way: each is replaced by a clone owned by this
                // material.
                this._strengths[p.Key] = otherProp._strengths[p.Key].clone(this);
            }
            this._initialConditions          = otherProp._initialConditions.Clone(this);
            this._jointsCount                = otherProp._jointsCount;
            for (int i = 0; i < MAX_NUM_JOINT_SETS; i++)
            {
                // Copies into the existing joints, which keep their own project binding.
                this.Joints[i].copyProperties(otherProp.Joints[i]);
            }
            this.ResetElementStressOnMaterialChange = otherProp.ResetElementStressOnMaterialChange;
            this._useCustomFieldStress = otherProp._useCustomFieldStress;
            this._customFieldStress.copyFrom(otherProp._customFieldStress);
            this._hydraulic.copyFrom(otherProp._hydraulic);

            // Creates a new dictionary copied from the source, so the two materials do not share
            // one.
            this.StageFactors = new LORRAVIA.StageFactors.StageDictionary<MaterialStageFactors>(otherProp.StageFactors);
            // These fields are written directly, so no change events fire for them, unlike
            // ResetElementStressOnMaterialChange above.
            this._applyStageFactors = otherProp._applyStageFactors;
            this._useGWStageFactors = otherProp._useGWStageFactors;

            this._solidParticleBulkModulus = otherProp._solidParticleBulkModulus;
            this._solidParticleUnitWeight = otherProp._solidParticleUnitWeight;
            this._defineUnitWeight = otherProp._defineUnitWeight;

            this._useSSR = otherProp._useSSR;
            this._useDynamic = otherProp._useDynamic;

            // Cleared and refilled with the same four keys in the same order that
            // resetDatumDependency uses.
            this._datumDependencyList.Clear();
            this._datumDependencyList[DatumDependencyIndex.YOUNGS_MODULUS] = otherProp._datumDependencyList[DatumDependencyIndex.YOUNGS_MODULUS].clone(this);
            this._datumDependencyList[DatumDependencyIndex.COHESION] = otherProp._datumDependencyList[DatumDependencyIndex.COHESION].clone(this);
            this._datumDependencyList[DatumDependencyIndex.FRICTION_ANGLE] = otherProp._datumDependencyList[DatumDependencyIndex.FRICTION_ANGLE].clone(this);
            this._datumDependencyList[DatumDependencyIndex.UNLOADING_YOUNGS_MODULUS] = otherProp._datumDependencyList[DatumDependencyIndex.UNLOADING_YOUNGS_MODULUS].clone(this);

            this.material_type = otherProp.material_type;

            // Keeps an existing instance when this material is already user-defined, so copyFrom
            // writes into it. For any other type, the data is dropped.
            if (material_type == MaterialType.USER_DEFINED_MATERIAL)
            {
                if (_userDefinedMaterialData == null)
                    _userDefinedMaterialData = new UserDefinedMaterialData();
            }
            else
            {
                _userDefinedMaterialData = null;
            }

            if (_userDefinedMaterialData != null)
                _userDefinedMaterialData.copyFrom(otherProp._userDefinedMaterialData);

            this._applyUserDefinedMaterialStageFactors = otherProp._applyUserDefinedMaterialStageFactors;
            // Copies into the existing dictionary. The loop after it then runs
            // initializeWithMaterial with this material on every copied entry, in stage order.
            this.UserDefinedMaterialStageFactors.CopyFrom(otherProp.UserDefinedMaterialStageFactors);

            foreach (var udmf in this.UserDefinedMaterialStageFactors.OrderedValues())
                udmf.initializeWithMaterial(this, false);

            // Block model settings are copied last, and without the MASTER check that
            // SetBlockModelFileLocation applies.
            this.BlockType = otherProp.BlockType;
            this.BlockModelFileName = otherProp.BlockModelFileName;
    }

        public void restore_defaults()
        {
            // Uses the units of the owning project, so StagedProject must be set.
            restoreDefaults(StagedProject.GetUnits());
        }

        /// <summary>
        /// Returns every stiffness, strength, joint, field stress, hydraulic and initial condition
        /// component to its defaults in the given units. Derived and user-defined materials keep
        /// their type, and the datum dependencies are rebuilt last.
        /// </summary>
        public void restoreDefaults(LORRAVIA.Units units)
        {
            this.StiffnessType = MaterialStiffnessType.ISOTROPIC;
            foreach (KeyValuePair<MaterialStiffnessType, MaterialStiffness> p in _stiffnesses)
            {
                p.Value.restoreDefaults(units);
            }
            // MOHR_COULOMB has no associated stiffness, so once both types are set the public
            // StiffnessType reports ISOTROPIC.
            this.StrengthType = MaterialStrengthType.MOHR_COULOMB;
            foreach (KeyValuePair<MaterialStrengthType, MaterialStrength> p in _strengths)
            {
                p.Value.restoreDefaults(units);
            }
            this.ResetElementStressOnMaterialChange  = true;
            this._initialConditions.restoreDefaults(units);
            
            this.StiffnessType = MaterialStiffnessType.ISOTROPIC;

            // Writes the field directly, with no change event. JointsCount still reports 0 until a
            // jointed strength type is chosen.
            this._jointsCount                = 1;
            foreach (var joint in Joints)
            {
                joint.restoreDefaults(units);
            }
            UseCustomFieldStress = false;
            _customFieldStress.restoreDefaults(units);
            ApplyStageFactors = false;
            UseGWStageFactors = false;
            _hydraulic.restoreDefaults(units);
            // Defaults are given in one unit system and converted to the current one; the second
            // argument is passed through to the converter.
            _solidParticleBulkModulus = units.convert_pressure(1E5, 4);
            _solidParticleUnitWeight = units.convert_unit_weight(0.02, 4);
            _defineUnitWeight = false;
            _useSSR = false;
            _useDynamic = false;

            // Any other type is reset to standard.
            if (material_type != MaterialType.DERIVED_MATERIAL && material_type != MaterialType.USER_DEFINED_MATERIAL)
            {
                this.material_type = MaterialType.STANDARD_MATERIAL;
            }

            // Replaces all four datum dependency objects, so references held to the old ones are
            // detached.
            resetDatumDependency(units);
       }
        #endregion

        #region Events

        /// <summary>
        /// Empty hook registered in init for the project's preview event; subclasses can override
        /// it.
        /// </summary>
        public virtual void OnPreviewStagesChange(object sender, NotifyCollectionChangedEventArgs args)
        {
                
        }

        /// <summary>
        /// Empty hook registered in init on the project's stage collection; subclasses can override
        /// it.
        /// </summary>
        public virtual void OnStagesChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
               
        }

        /// <summary>
        /// Registered in init as one of the project's action generators. It returns an undoable
        /// action that updates this material's stage factors for the change described in args.
        /// </summary>
        public LORRAVIA.UndoableAction GeneratePreActionForStageCollectionChange(object sender, NotifyCollectionChangedEventArgs args)
        {
            return new LORRAVIA.UpdateStageFactorsForStageCollectionChangeAction<MaterialStageFactors>(this, args);
        }

        #endregion


        #region OTHER_PROPETY_DATA
        /// <summary>
        /// Copies a material from another project and re-keys both stage factor dictionaries onto
        /// this project's stages. A source stage is matched by finding its UID in otherStagelist
        /// and taking the stage at the same position in this project, so the two stage lists must
        /// be in matching order. Entries whose UID is not found, or whose position is beyond this
        /// project's stage count, are dropped.
        /// </summary>
        public void fromDifferentProject(MaterialData otherProp, IReadOnlyList<LORRAVIA.Stage> otherStagelist)
        {
            this.copyFrom(otherProp);

            //must also update stage factors
            if (material_type == MaterialType.USER_DEFINED_MATERIAL)
            {
                // Snapshot taken after copyFrom, while the dictionary still holds the source
                // project's stages and before it is replaced.
                var sortedOtherStageFactors = this.UserDefinedMaterialStageFactors.OrderedStageValues().ToList();

                this.UserDefinedMaterialStageFactors = new LORRAVIA.StageFactors.StageDictionary<UserDefinedMaterialParametersStageFactors>(StagedProject, null);

                foreach (KeyValuePair<LORRAVIA.Stage, UserDefinedMaterialParametersStageFactors> kvp in sortedOtherStageFactors)
                {
                    var UID = kvp.Key.UID;
                    // Starts as a sentinel past the end of this project's stages. If the UID is
                    // never found, it stays there and the entry is skipped.
                    int index = StagedProject.Stages.Count + 1;

                    UserDefinedMaterialParametersStageFactors stageParam;

                    //comparing stage UIDs
                    for (int i = 0; i < otherStagelist.Count; i++)
                    {
                        if (UID == otherStagelist[i].UID)
                        {
                            index = i;
                            break;
                        }
                    }

                    // Example: a UID found at position 2 in a project with 3 stages maps to
                    // Stages[2]. If this project has only 2 stages, the entry is dropped.
                    if (index < StagedProject.Stages.Count)
                    {
                        stageParam = new UserDefinedMaterialParametersStageFactors();
                        stageParam.Stage = StagedProject.Stages[index];

                        // Each parameter is copied into a new object, so the two projects share no
                        // parameter instances.
                        foreach (UserDefinedMaterialData.UserDefinedMaterialParameter param in kvp.Value.UserDefinedMaterialParameters)
                        {
                            UserDefinedMaterialData.UserDefinedMaterialParameter newParam =
                                new UserDefinedMaterialData.UserDefinedMaterialParameter();
                            newParam.Name = param.Name;
                            newParam.Value = param.Value;
                            stageParam.UserDefinedMaterialParameters.Add(newParam);
                        }

                        // Guards against two source stages mapping to the same target stage; the
                        // first in stage order is kept.
                        if (!this.UserDefinedMaterialStageFactors.ProjectContainsStage(stageParam.Stage))
                            this.UserDefinedMaterialStageFactors.Add(stageParam.Stage, stageParam);
                    }
                }
            }

            // The same snapshot-and-rebuild as above, for the ordinary stage factors. This part
            // runs for every material type.
            var sortedOtherRSFactors = this.StageFactors.OrderedStageValues().ToList();

            this.StageFactors = new LORRAVIA.StageFactors.StageDictionary<MaterialStageFactors>(StagedProject, new MaterialStageFactors());
            foreach (KeyValuePair<LORRAVIA.Stage, MaterialStageFactors> kvp in sortedOtherRSFactors)
            {
                //materials need to check that BOTH a valid stage index&project reference
                MaterialStageFactors matStageFactor = new MaterialStageFactors();

                var UID = kvp.Key.UID;
                int index = StagedProject.Stages.Count + 1;

                //comparing stage UIDs
                for (int i = 0; i < otherStagelist.Count; i++)
                {
                    if (UID == otherStagelist[i].UID)
                    {
                        index = i;
                        break;
                    }
                }
                

                if (index < StagedProject.Stages.Count)
                {
                    var stage = StagedProject.Stages[index];

                    // fromOtherProject copies the values and binds the factor to the target stage.
                    // The dictionary key is then read back from matStageFactor.Stage.
                    matStageFactor.fromOtherProject(kvp.Value, stage);
                    if (!this.StageFactors.ProjectContainsStage(matStageFactor.Stage))
                        this.StageFactors.Add(matStageFactor.Stage, matStageFactor);
                }
            }

        }

        /// <summary>
        /// Reads a material written by toXML. The base data and material type come first.
        /// Stiffness, strength, initial conditions and hydraulic data each take a legacy branch for
        /// files older than 3.001 and a keyed branch otherwise. materialWasDatum carries a finding
        /// from the legacy stiffness reader to the Young's modulus datum dependency created near
        /// the end.
        /// </summary>
        public override void fromXML(XObjectElement xMaterialData, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xMaterialData, xDoc);

            // A missing item gives 0, cast to MaterialType.
            material_type = (MaterialType)xMaterialData.Item("MaterialType", 0);

            if (material_type == MaterialType.USER_DEFINED_MATERIAL)
            {
                // A fresh instance replaces any earlier one, so nothing from before the load
                // survives for user-defined data.
                _userDefinedMaterialData = new UserDefinedMaterialData();
                var userMaterialPropsOE = xMaterialData.ObjectElement("UserDefinedMaterialData");
                _userDefinedMaterialData.fromXML(userMaterialPropsOE, xDoc);

                _applyUserDefinedMaterialStageFactors = userMaterialPropsOE.Item("ApplyUserDefinedMaterialStageFactors", false);

                var userMaterialStageFactorsCount = userMaterialPropsOE.Item("UserDefinedMaterialStageFactorsCount", 0);

                var userMaterialStageFactors = userMaterialPropsOE.ObjectElement("UserDefinedMaterialStageFactors");
                // Each entry refers to its stage by UID. Entries whose UID is not in
                // xDoc.ArbitraryData are skipped silently, so stages must be registered there
                // before materials are read.
                foreach (var sfOE in userMaterialStageFactors.ObjectElements())
                {
                    var stageGUID = sfOE.Item("Stage", "");
                    object stageObj = null;
                    if (xDoc.ArbitraryData.TryGetValue(stageGUID, out stageObj))
                    {
                        UserDefinedMaterialParametersStageFactors stageParam = new UserDefinedMaterialParametersStageFactors();

                        stageParam.Stage = (LORRAVIA.Stage)stageObj;

                        var userparamsXml = sfOE.ObjectElement("UserDefinedMaterialStageFactorParameters");
                        foreach (var val in userparamsXml.ObjectElements())
                        {
                            UserDefinedMaterialData.UserDefinedMaterialParameter newParam =
                                new UserDefinedMaterialData.UserDefinedMaterialParameter();
                            newParam.Name = val.Item("Name", "");
                            // A missing value defaults to 1.0, the neutral multiplier.
                            newParam.Value = val.Item("Value", 1.0);
                            stageParam.UserDefinedMaterialParameters.Add(newParam);
                        }

                        UserDefinedMaterialStageFactors.Add(stageParam.Stage, stageParam);
                    }

                 }

            }

            bool materialWasDatum = false;

            // Files before 3.001 stored stiffnesses by position; newer files tag each element with
            // its type.
            if (xDoc.getVersionMetadata("RS3_FILE_VERSION") < 3.001)
            {
                legacyMatStiffnessFromXML(xMaterialData, xDoc, ref materialWasDatum);

            }
            else
            {
                // In newer files each element carries its own StiffnessType, so element order does
                // not matter, and types absent from the file keep init's defaults.
                this._stiffnessType = xMaterialData.Item("StiffnessType", MaterialStiffnessType.ISOTROPIC);

                XObjectElement xStiffnesses = xMaterialData.ObjectElement("Stiffnesses");
                if (xStiffnesses != null)
                {
                    foreach (var stiffOE in xStiffnesses.ObjectElements())
                    {
                        MaterialStiffnessType stiffnessType = stiffOE.Item("StiffnessType", MaterialStiffnessType.ISOTROPIC);
                        // A tag naming a type not registered in init throws KeyNotFoundException
                        // here.
                        this._stiffnesses[stiffnessType].fromXML(stiffOE, xDoc);
                    }
                }
            }

            if (xDoc.getVersionMetadata("RS3_FILE_VERSION") < 3.001)
            {
                // Runs after the stiffness reader, because the legacy strength reader consults
                // StiffnessType.
                legacyMatStrengthFromXML(xMaterialData, xDoc);
            }
            else
            {
                // Same keyed reading for strengths, with MOHR_COULOMB as the fallback type.
                this._strengthType = xMaterialData.Item("StrengthType", MaterialStrengthType.MOHR_COULOMB);

                XObjectElement xStrengths = xMaterialData.ObjectElement("Strengths");
                if (xStrengths != null)
                {
                    foreach (var strenOE in xStrengths.ObjectElements())
                    {
                        MaterialStrengthType strengthType = strenOE.Item("StrengthType", MaterialStrengthType.MOHR_COULOMB);
                        this._strengths[strengthType].fromXML(strenOE, xDoc);
                    }
                }
            }

            if (xDoc.getVersionMetadata("RS3_FILE_VERSION") < 3.001)
            {
                // Legacy files held only these two items flat on the material. Fresh initial
                // conditions are created, and everything else in them stays at constructor
                // defaults.
                this._initialConditions = new MaterialInitialConditions(this);
                this._initialConditions.InitialElementLoading    = (InitialElementLoading)xMaterialData.Item("InitialElementLoading", (int)InitialElementLoading.BOTH_FIELD_AND_BODY);
                this._initialConditions.UnitWeight               = xMaterialData.Item("UnitWeight", this._initialConditions.UnitWeight);
            }
            else
            {
                // Newer files keep initial conditions in their own child element.
                this._initialConditions.fromXML(xMaterialData.ObjectElement("InitialConditions"), xDoc);
            }

            // A missing item keeps the count that init set.
            this._jointsCount = xMaterialData.Item("JointsCount", this._jointsCount);
            int jointsMaxCount = xMaterialData.Item("JointsMaxCount", MAX_NUM_JOINT_SETS);

            {
                XObjectElement xJoints = xMaterialData.ObjectElement("Joints");
                if (xJoints != null)
                {
                    int i = 0;

                    // Joint elements fill the slots in file order, starting at slot 0.
                    foreach (var jointOE in xJoints.ObjectElements())
                    {
                        this._joints[i].fromXML(jointOE, xDoc);
                        i++;
                    }
                }

                this._applyStageFactors = xMaterialData.Item("ApplyStageFactors", false);
                this._useGWStageFactors = xMaterialData.Item("UseGWStageFactors", false);

                // Cleared first so a reload does not merge with entries already present. Each
                // factor then supplies its own stage as the key.
                StageFactors.Clear();
                int materialStageFactorsCount = xMaterialData.Item("MaterialStageFactorsCount", 0);
                {
                    XObjectElement xStageFactors = xMaterialData.ObjectElement("MaterialStageFactors");
                    if (xStageFactors != null)
                    {
                        foreach (var factorOE in xStageFactors.ObjectElements())
                        {
                            MaterialStageFactors materialStageFactor = new MaterialStageFactors();
                            materialStageFactor.fromXML(factorOE.ObjectElement("Factor"), xDoc);

                            StageFactors.Add(materialStageFactor.Stage, materialStageFactor);
                        }
                    }
                }
                // Each of these reads keeps the current value when the item is missing.
                this._resetElementStressOnMaterialChange =xMaterialData.Item("ResetElementStressOnMaterialChange", this._resetElementStressOnMaterialChange);
                this._useCustomFieldStress = xMaterialData.Item("UseCustomFieldStress", this._useCustomFieldStress);
                XObjectElement xCustomFieldStress = xMaterialData.ObjectElement("CustomFieldStress");
                if (xCustomFieldStress != null)
                {
                    this._customFieldStress.fromXML(xCustomFieldStress, xDoc);
                }
                XObjectElement xHydraulic = xMaterialData.ObjectElement("Hydraulic");
                // Read before the legacy override below, so for old files the flat items win over
                // anything in this element.
                if (xHydraulic != null)
                    this._hydraulic.fromXML(xHydraulic, xDoc);

                // Legacy files kept these hydraulic values flat on the material, and they override
                // what the Hydraulic element gave.
                if (xDoc.getVersionMetadata("RS3_FILE_VERSION") < 3.001)
                {
                    this._hydraulic.IsPorosity    = (UnitWeightPorosity)xMaterialData.Item("IsPorosity", (int)UnitWeightPorosity.POROSITY);
                    this._hydraulic.Porosity      = xMaterialData.Item("Porosity", this._hydraulic.Porosity);
                    this._hydraulic.VoidRatio     = xMaterialData.Item("VoidRatio", this._hydraulic.VoidRatio);
                    this._hydraulic.MaterialBehaviorType = (MaterialBehaviorTypes)xMaterialData.Item("MaterialBehavior", (int)this._hydraulic.MaterialBehaviorType);
                }
                // When a void ratio is the chosen input, porosity is recomputed from it after
                // loading.
                if (this._hydraulic.IsPorosity == UnitWeightPorosity.VOID_RATIO)
                {
                    this._hydraulic.SetPorosityFromVoidRatio();
                }
                // Missing items keep the values set by the constructor or by earlier defaults.
                this._solidParticleBulkModulus   = xMaterialData.Item("SolidParticleBulkModulus", this._solidParticleBulkModulus);
                this._defineUnitWeight           = xMaterialData.Item("DefineUnitWeight", this._defineUnitWeight);
                this._solidParticleUnitWeight    = xMaterialData.Item("SolidParticleUnitWeight", this._solidParticleUnitWeight);

                this._useSSR                     = xMaterialData.Item("UseSSR", this._useSSR);
                this._useDynamic                 = xMaterialData.Item("UseDynamic", this._useDynamic);

                // for version 3: if this material uses unloading and the unloading stiffness
                if(xDoc.getVersionMetadata("RS3_FILE_VERSION") < 3)
                {
                    // store unloading data as temp local variables, we don't have to preserve it like loading stiffness
                    bool _useUnloading = false;
                    UnloadingStiffnessType _unloadingStiffness = UnloadingStiffnessType.LU_p;
                    // A temporary set covering only the eight older stiffness types, used to read
                    // the unloading values. It is discarded once they are copied.
                    var _unloadingStiffnesses = new Dictionary<MaterialStiffnessType, MaterialStiffness>()
                    {
                        { MaterialStiffnessType.ISOTROPIC                   , new IsotropicStiffness(this)               },
                        { MaterialStiffnessType.TRANSVERSELY_ISOTROPIC      , new TransverselyIsotropicStiffness(this)   },
                        { MaterialStiffnessType.ORTHOTROPIC                 , new OrthotropicStiffness(this)             },
                        { MaterialStiffnessType.DUNCAN_CHANG_HYPERBOLIC     , new DuncanChangHyperbolicStiffness(this)   },
                        { MaterialStiffnessType.NON_LINEAR_ISOTROPIC        , new NonLinearStiffness(this)               },
                        { MaterialStiffnessType.CUSTOM                      , new CustomFunctionStiffness(this)          },
                        { MaterialStiffnessType.ISOTROPIC_FOR_CAMCLAY_STRENGTH , new IsotropicStiffnessForCamClay(this)  },
                        { MaterialStiffnessType.MANZARI_AND_DAFALIAS_STIFFNESS , new ManzariAndDafaliasStiffness(this)   }
                    };

                    // Values read here reach the permanent stiffnesses only through the loop
                    // below.
                    _useUnloading = xMaterialData.Item("UseUnloading", _useUnloading);
                    _unloadingStiffness = (UnloadingStiffnessType)xMaterialData.Item("UnloadingStiffness", (int)UnloadingStiffnessType.LU_p);

                    XObjectElement xUnloadingStiffnesses = xMaterialData.ObjectElement("UnloadingStiffnesses");
                    if (xUnloadingStiffnesses != null)
                    {
                        int count = xMaterialData.Item("UnloadingStiffnessCount", NUM_OLD_STIFFNESS_TYPES);

                        int index = 0;
                        foreach (var materElement in xUnloadingStiffnesses.ObjectElements())
                        {
                            // Old unloading stiffnesses are positional: legacyIntToStiffnessEnum
                            // maps position 0 to ISOTROPIC and so on, through position 6 to
                            // ISOTROPIC_FOR_CAMCLAY_STRENGTH.
                            _unloadingStiffnesses[this.legacyIntToStiffnessEnum(index)].fromXML(materElement, xDoc);
                            index++;
                        }
                    }

                    int newUnloadingStiffnessCount = xMaterialData.Item("NewUnloadingStiffnessCount", NUM_NEW_STIFFNESS_TYPES);
                    {
                        int unloadingNewIndex = NUM_OLD_STIFFNESS_TYPES; // starts at 7
                        XObjectElement xUnloadingNewStiffnesses = xMaterialData.ObjectElement("NewUnloadingStiffnesses");
                        if (xUnloadingNewStiffnesses != null)
                        {
                            foreach (var materElement in xUnloadingNewStiffnesses.ObjectElements())
                            {
                                _unloadingStiffnesses[this.legacyIntToStiffnessEnum(unloadingNewIndex)].fromXML(materElement, xDoc);
                                unloadingNewIndex++;
                            }
                        }

                        // this material needs to be converted to a more complex type, i.e. with loading and unloading values
                        foreach(var kvp in _unloadingStiffnesses)
                        {
                            // These three types are left out. The remaining five of the temporary
                            // set receive the unloading flag, the unloading type and the loaded
                            // values.
                            if(kvp.Key != MaterialStiffnessType.MANZARI_AND_DAFALIAS_STIFFNESS && kvp.Key != MaterialStiffnessType.DUNCAN_CHANG_HYPERBOLIC
                                && kvp.Key != MaterialStiffnessType.ISOTROPIC_FOR_CAMCLAY_STRENGTH)
                            {
                                _stiffnesses[kvp.Key].UseUnloading = _useUnloading;
                                _stiffnesses[kvp.Key].UnloadingStiffness = _unloadingStiffness;
                                _stiffnesses[kvp.Key].CopyLoadingToUnloading(_unloadingStiffnesses[kvp.Key]);
                            }
                        }
                    }
                }

                // When the file has no DatumDependencyList element, the dictionary stays empty
                // after this clear, and DatumDependencyListShort then returns an empty list.
                this._datumDependencyList.Clear();
                int datumDependencyCount = xMaterialData.Item("DatumDependencyCount", 0);
                {
                    XObjectElement xDatumDependencyList = xMaterialData.ObjectElement("DatumDependencyList");
                    if (xDatumDependencyList != null)
                    {
                        // The Young's modulus entry receives materialWasDatum, which the legacy
                        // stiffness reader sets when an old file used
                        // ISOTROPIC_FOR_CAMCLAY_STRENGTH.
                        this._datumDependencyList[DatumDependencyIndex.YOUNGS_MODULUS] = new YoungsModulusDatumDependency(this, false, materialWasDatum);
                        this._datumDependencyList[DatumDependencyIndex.COHESION] = new CohesionDatumDependency(this);
                        this._datumDependencyList[DatumDependencyIndex.FRICTION_ANGLE] = new FrictionAngleDatumDependency(this);
                        this._datumDependencyList[DatumDependencyIndex.UNLOADING_YOUNGS_MODULUS] = new YoungsModulusDatumDependency(this, true, false);

                        var ddl = xDatumDependencyList.ObjectElements().ToList();

                        for (int i = 0; i < ddl.Count; i++)
                        {
                            // Element i is read into the entry whose index value is i. Elements
                            // beyond the number of DatumDependencyIndex values are ignored.
                            if (i >= EnumUtil<DatumDependencyIndex>.Count)
                                break;

                            this._datumDependencyList[(DatumDependencyIndex)i].fromXML(ddl[i], xDoc);
                        }
                    }
                    // Goes with the legacy switch of such materials to ISOTROPIC stiffness by
                    // marking the Young's modulus dependency as in use.
                    if (materialWasDatum)
                        this.DatumDependencyList[DatumDependencyIndex.YOUNGS_MODULUS].inuse = true;

                }

                // Missing items give NONE and an empty file name.
                this.BlockType = (BlockModelType)xMaterialData.Item("BlockType", (int)BlockModelType.NONE);
                this.BlockModelFileName = xMaterialData.Item("BlockModelFileName", "");
            }
        }

        /// <summary>
        /// Load in stiffnesses for XML file versions before 3.001
        /// </summary>
        private void legacyMatStiffnessFromXML(XObjectElement xMaterialData, XDocumentWithMetadata xDoc, ref bool materialWasDatum)
        {
            // Starts from the raw StiffnessType int; further down it is replaced by
            // NewStiffnessType when that item exists.
            this._stiffnessType = (MaterialStiffnessType)xMaterialData.Item("StiffnessType", 0);
            int stiffnessCount = xMaterialData.Item("StiffnessCount", NUM_OLD_STIFFNESS_TYPES);

            XObjectElement xStiffnesses = xMaterialData.ObjectElement("Stiffnesses");
            if (xStiffnesses != null)
            {
                int index = 0;

                bool isManzariConverted = false;
                // For files before version 3, the element at position 6 is skipped once without
                // advancing index, so the element after it lands on position 6. Example: elements
                // e0 to e7 fill positions 0 to 5, e6 is dropped, and e7 fills
                // ISOTROPIC_FOR_CAMCLAY_STRENGTH.
                foreach (var stiffOE in xStiffnesses.ObjectElements())
                {
                    if (xDoc.getVersionMetadata("RS3_FILE_VERSION") < 3 && !isManzariConverted && index == 6)  // if we're loading an older open document, check for the presence of Manzari and Dafalias Strengths
                    {
                        isManzariConverted = true;
                    }
                    else
                    {
                        this._stiffnesses[legacyIntToStiffnessEnum(index)].fromXML(stiffOE, xDoc);
                        index++;
                    }
                }
            }

            // Old Stiffness Type conversion
            var newStiffnessType = (MaterialStiffnessType)xMaterialData.Item("NewStiffnessType", (int)_stiffnessType);
            this._stiffnessType = newStiffnessType;
            if (xDoc.getVersionMetadata("RS3_FILE_VERSION") < 3)
            {
                // In files before version 3, the Cam-clay isotropic type becomes plain ISOTROPIC
                // and flags the material as datum-based. Any stored type above it shifts down by
                // one, so a type one value higher becomes ISOTROPIC_FOR_CAMCLAY_STRENGTH itself.
                if (_stiffnessType == MaterialStiffnessType.ISOTROPIC_FOR_CAMCLAY_STRENGTH)
                {
                    materialWasDatum = true;
                    _stiffnessType = MaterialStiffnessType.ISOTROPIC;
                }
                else if ((int)_stiffnessType > (int)MaterialStiffnessType.ISOTROPIC_FOR_CAMCLAY_STRENGTH)
                {
                    _stiffnessType = (MaterialStiffnessType)((int)_stiffnessType - 1);
                }
            }

            int newStiffnessCount = xMaterialData.Item("NewStiffnessCount", NUM_NEW_STIFFNESS_TYPES);
            {
                // The second legacy list begins at position 7, which legacyIntToStiffnessEnum maps
                // to MANZARI_AND_DAFALIAS_STIFFNESS.
                int newIndex = 7;

                XObjectElement xNewStiffnesses = xMaterialData.ObjectElement("NewStiffnesses");
                if (xNewStiffnesses != null)
                {
                    foreach (var stiffOE in xNewStiffnesses.ObjectElements())
                    {
                        bool isDatumMaterial = false;
                        // newStiffnessType is the value read from the file, before the shift
                        // above. For files before version 3 where it reads as NUM_STIFFNESS_TYPES,
                        // the element at position 8 goes into the ISOTROPIC entry instead of
                        // through legacyIntToStiffnessEnum.
                        if (xDoc.getVersionMetadata("RS3_FILE_VERSION") < 3 && newIndex == 8 && newStiffnessType == MaterialStiffnessType.NUM_STIFFNESS_TYPES)
                        {
                            isDatumMaterial = true;
                            this._stiffnesses[MaterialStiffnessType.ISOTROPIC].fromXML(stiffOE, xDoc);
                        }

                        if (!isDatumMaterial)
                            this._stiffnesses[legacyIntToStiffnessEnum(newIndex)].fromXML(stiffOE, xDoc);

                        newIndex++;
                    }
                }
            }
        }

        /// <summary>
        /// Maps a legacy list position to a stiffness type. Position 8 yields the
        /// NUM_STIFFNESS_TYPES sentinel that the caller checks for, and any other unlisted position
        /// falls back to ISOTROPIC.
        /// </summary>
        private MaterialStiffnessType legacyIntToStiffnessEnum(int index)
        {
            switch (index)
            {
                case 0:
                    return MaterialStiffnessType.ISOTROPIC;
                case 1:
                    return MaterialStiffnessType.TRANSVERSELY_ISOTROPIC;
                case 2:
                    return MaterialStiffnessType.ORTHOTROPIC;
                case 3:
                    return MaterialStiffnessType.DUNCAN_CHANG_HYPERBOLIC;
                case 4:
                    return MaterialStiffnessType.NON_LINEAR_ISOTROPIC;
                case 5:
                    return MaterialStiffnessType.CUSTOM;
                case 6:
                    return MaterialStiffnessType.ISOTROPIC_FOR_CAMCLAY_STRENGTH;
                case 7:
                    return MaterialStiffnessType.MANZARI_AND_DAFALIAS_STIFFNESS;
                case 8:
                    return MaterialStiffnessType.NUM_STIFFNESS_TYPES;       // for checking in legacyMatStiffnessFromXML
                default:
                    return MaterialStiffnessType.ISOTROPIC;
            }
        }

        /// <summary>
        /// Reads legacy strengths. The first nine elements are positional and must all be present.
        /// Jointed forms were stored as a flag on the plain Mohr-Coulomb and generalized Hoek-Brown
        /// strengths, and they are moved into the dedicated jointed entries.
        /// </summary>
        private void legacyMatStrengthFromXML(XObjectElement xMaterialData, XDocumentWithMetadata xDoc)
        {
            // OLD Strength Components
            this._strengthType = (MaterialStrengthType)xMaterialData.Item("StrengthType", 0);
            bool joints_were_used = false;
            XObjectElement xStrengths = xMaterialData.ObjectElement("Strengths");
            if (xStrengths != null)
            {
                var strengthElements = (from strenOE in xStrengths.ObjectElements()
                                        select strenOE).ToList();

                this._strengths[MaterialStrengthType.MOHR_COULOMB].fromXML(strengthElements[0], xDoc);
                this._strengths[MaterialStrengthType.HOEK_BROWN].fromXML(strengthElements[1], xDoc);
                this._strengths[MaterialStrengthType.DRUCKER_PRAGER].fromXML(strengthElements[2], xDoc);
                this._strengths[MaterialStrengthType.GENERALIZED_HOEK_BROWN].fromXML(strengthElements[3], xDoc);
                this._strengths[MaterialStrengthType.CAM_CLAY].fromXML(strengthElements[4], xDoc);
                this._strengths[MaterialStrengthType.MODIFIED_CAM_CLAY].fromXML(strengthElements[5], xDoc);
                this._strengths[MaterialStrengthType.DISCRETE_FUNCTION].fromXML(strengthElements[6], xDoc);
                this._strengths[MaterialStrengthType.MOHR_COULOMB_WITH_CAP].fromXML(strengthElements[7], xDoc);
                this._strengths[MaterialStrengthType.SOFTENING_HARDENING_MODEL].fromXML(strengthElements[8], xDoc);

                // Joint Strength Conversion Port
                // extract joint properties from joined strength:
                var mc = (MohrCoulombStrength)(this._strengths[MaterialStrengthType.MOHR_COULOMB]);
                // The flag is cleared on the plain strength and its values are copied into the
                // jointed entry. joints_were_used then swaps the active type further down.
                if (mc.IsJointed)
                {
                    // properties should already be in the correct place so we set this false
                    mc.IsJointed = false;
                    ((JointedMohrCoulombStrength)(this._strengths[MaterialStrengthType.JOINTED_MOHR_COULOMB])).SetFromUnjointed(mc);
                    joints_were_used = true;
                }

                var ghb = (GeneralizedHoekBrownStrength)(this._strengths[MaterialStrengthType.GENERALIZED_HOEK_BROWN]);
                if (ghb.IsJointed)
                {
                    ghb.IsJointed = false;
                    ((JointedGeneralizedHoekBrownStrength)(this._strengths[MaterialStrengthType.JOINTED_GENERALIZED_HOEK_BROWN])).SetFromUnjointed(ghb);
                    joints_were_used = true;
                }
            }

            var newStrengthType = (MaterialStrengthType)xMaterialData.Item("NewStrengthType", (int)this._strengthType);
            this._strengthType = newStrengthType;
            // For files before version 3, a Duncan-Chang stiffness forces Mohr-Coulomb strength.
            // StiffnessType here reflects the value the stiffness reader already loaded, so that
            // reader has to run first.
            if (xDoc.getVersionMetadata("RS3_FILE_VERSION") < 3)
            {
                if (StiffnessType == MaterialStiffnessType.DUNCAN_CHANG_HYPERBOLIC)
                    this._strengthType = MaterialStrengthType.MOHR_COULOMB;
            }
            if (joints_were_used)
            {
                // Goes through the StrengthType setter, so the hydraulic flags and change
                // notifications are refreshed as they would be for a user edit.
                switch (this.StrengthType)
                {
                    case MaterialStrengthType.MOHR_COULOMB:
                        {
                            this.StrengthType = MaterialStrengthType.JOINTED_MOHR_COULOMB;
                        }
                        break;
                    case MaterialStrengthType.GENERALIZED_HOEK_BROWN:
                        {
                            this.StrengthType = MaterialStrengthType.JOINTED_GENERALIZED_HOEK_BROWN;
                        }
                        break;
                    default: break;
                }
            }
            // The second legacy list is positional as well. The first two entries are always read,
            // GENERALIZED_ANISOTROPIC is read when there are more than two, and the two jointed
            // strengths when there are more than three.
            XObjectElement xNewStrengths = xMaterialData.ObjectElement("NewStrengths");
            if (xNewStrengths != null)
            {
                var newStrengthElements = (from strenOE in xNewStrengths.ObjectElements()
                                           select strenOE).ToList();

                this._strengths[MaterialStrengthType.BOUNDING_SURFACE_PLASTICITY].fromXML(newStrengthElements[0], xDoc);
                this._strengths[MaterialStrengthType.MANZARI_AND_DAFALIAS].fromXML(newStrengthElements[1], xDoc);
                
                if (newStrengthElements.Count > 2)
                    this._strengths[MaterialStrengthType.GENERALIZED_ANISOTROPIC].fromXML(newStrengthElements[2], xDoc);

                if (newStrengthElements.Count > 3)
                {
                    this._strengths[MaterialStrengthType.JOINTED_MOHR_COULOMB].fromXML(newStrengthElements[3], xDoc);
                    this._strengths[MaterialStrengthType.JOINTED_GENERALIZED_HOEK_BROWN].fromXML(newStrengthElements[4], xDoc);
                }
            }
        }

        /// <summary>
        /// Writes the full material. Every stiffness and strength is saved with its type tag, not
        /// just the active ones, so values edited under other types survive a reload. All joint
        /// slots, both stage factor stores and the datum dependencies are written too.
        /// </summary>
        public override XObjectElement toXML(XObjectElement xMaterialData, XDocumentWithMetadata xDoc)
        {
            base.toXML(xMaterialData, xDoc);
            // Recorded in the document metadata before any of this material's items are written.
            xDoc.addVersionMetadata("RS3_MATERIALDATA_VERSION_LABEL", 1.0, "F3");

            xMaterialData.Item("MaterialType", (int)material_type);

            if (material_type == MaterialType.USER_DEFINED_MATERIAL)
            {
                XObjectElement xUserMaterialData = new XObjectElement("UserDefinedMaterialData", typeof(UserDefinedMaterialData));
                _userDefinedMaterialData.toXML(xUserMaterialData, xDoc);
                xMaterialData.Add(xUserMaterialData);

                xUserMaterialData.Item("ApplyUserDefinedMaterialStageFactors", _applyUserDefinedMaterialStageFactors);

                xUserMaterialData.Item("UserDefinedMaterialStageFactorsCount", UserDefinedMaterialStageFactors.Count);

                XObjectElement xUserStageFactors = new XObjectElement("UserDefinedMaterialStageFactors", typeof(LORRAVIA.StageFactors.StageDictionary<UserDefinedMaterialParametersStageFactors>));
                {
                    foreach (KeyValuePair<LORRAVIA.Stage, UserDefinedMaterialParametersStageFactors> p in UserDefinedMaterialStageFactors.OrderedStageValues())
                    {
                        XObjectElement xStageFactor = new XObjectElement("UserDefinedMaterialStageFactor", typeof(UserDefinedMaterialParametersStageFactors));
                        // The stage is referenced by UID, which fromXML resolves through
                        // xDoc.ArbitraryData.
                        xStageFactor.Item("Stage", p.Key.UID);
                        
                        xStageFactor.Item("UserDefinedMaterialStageFactorParametersCount", p.Value.UserDefinedMaterialParameters.Count);

                        XObjectElement xUserParameters = new XObjectElement("UserDefinedMaterialStageFactorParameters", typeof(List<UserDefinedMaterialData.UserDefinedMaterialParameter>));
                        foreach (UserDefinedMaterialData.UserDefinedMaterialParameter param in p.Value.UserDefinedMaterialParameters)
                        {
                            XObjectElement xParameter = new XObjectElement("UserDefinedMaterialStageFactorParameter", typeof(UserDefinedMaterialData.UserDefinedMaterialParameter));
                            xParameter.Item("Name", param.Name);
                            xParameter.Item("Value", param.Value);
                            xUserParameters.Add(xParameter);
                        }
                        xStageFactor.Add(xUserParameters);

                        xUserStageFactors.Add(xStageFactor);
                    }
                }
                xUserMaterialData.Add(xUserStageFactors);
            }

            // The raw field is written, not the mapped value StiffnessType reports.
            xMaterialData.Item<MaterialStiffnessType>("StiffnessType", this._stiffnessType);

            XObjectElement xStiffnesses = new XObjectElement("Stiffnesses", typeof(MaterialStiffness[]));
            foreach (var stiffPair in _stiffnesses)
            {
                XObjectElement xStiffness = new XObjectElement("Stiffness", stiffPair.Value.GetType());
                // Each element is tagged with its dictionary key, which fromXML uses to route it
                // back, so iteration order does not matter.
                xStiffness.Item<MaterialStiffnessType>("StiffnessType", stiffPair.Key);

                xStiffnesses.Add(stiffPair.Value.toXML(xStiffness, xDoc));
            }
            xMaterialData.Add(xStiffnesses);

            xMaterialData.Item<MaterialStrengthType>("StrengthType", _strengthType);

            XObjectElement xStrengths = new XObjectElement("Strengths", typeof(MaterialStrength[]));
            foreach (var strenPair in _strengths)
            {
                XObjectElement xStrength = new XObjectElement("Strength", strenPair.Value.GetType());
                xStrength.Item<MaterialStrengthType>("StrengthType", strenPair.Key);

                xStrengths.Add(strenPair.Value.toXML(xStrength, xDoc));
            }
            xMaterialData.Add(xStrengths);

            // Always written as a child element, which is the form fromXML expects for version
            // 3.001 and later.
            XObjectElement xInitialConditions = new XObjectElement("InitialConditions", typeof(MaterialInitialConditions));
            this._initialConditions.toXML(xInitialConditions, xDoc);
            xMaterialData.Add(xInitialConditions);

            xMaterialData.Item("JointsCount", this._jointsCount);
            xMaterialData.Item("JointsMaxCount", MAX_NUM_JOINT_SETS);
            {
                XObjectElement xJoints = new XObjectElement("Joints", typeof(MaterialJoint[]));
                // Writes every slot of the array, matching the JointsMaxCount item written above.
                foreach (MaterialJoint joint in _joints)
                {
                    xJoints.Add(joint.toXML(new XObjectElement("MaterialJoint", joint.GetType()), xDoc));
                }
                xMaterialData.Add(xJoints);

                xMaterialData.Item("ApplyStageFactors", _applyStageFactors);
                xMaterialData.Item("UseGWStageFactors", _useGWStageFactors);

                xMaterialData.Item("MaterialStageFactorsCount", StageFactors.Count);                

                XObjectElement xStageFactors = new XObjectElement("MaterialStageFactors", typeof(Dictionary<LORRAVIA.Stage, MaterialStageFactors>));
                {
                    // Entries are written in stage order, one Factor element per stage.
                    foreach (KeyValuePair<LORRAVIA.Stage, MaterialStageFactors> p in StageFactors.OrderedStageValues())
                    {
                        XObjectElement xStageFactor = new XObjectElement("StageFactor", typeof(KeyValuePair<LORRAVIA.Stage, MaterialStageFactors>));
                        xStageFactor.Add(p.Value.toXML(new XObjectElement("Factor", typeof(MaterialStageFactors)), xDoc));

                        xStageFactors.Add(xStageFactor);
                    }
                }
                xMaterialData.Add(xStageFactors);

                xMaterialData.Item("ResetElementStressOnMaterialChange", this._resetElementStressOnMaterialChange);
                xMaterialData.Item("UseCustomFieldStress", this._useCustomFieldStress);
                xMaterialData.Add(this._customFieldStress.toXML(new XObjectElement("CustomFieldStress", typeof(FieldStress)), xDoc));

                xMaterialData.Add(this._hydraulic.toXML(new XObjectElement("Hydraulic", typeof(HydraulicData)), xDoc));


                xMaterialData.Item("SolidParticleBulkModulus", this._solidParticleBulkModulus);
                xMaterialData.Item("DefineUnitWeight", this._defineUnitWeight);
                xMaterialData.Item("SolidParticleUnitWeight", this._solidParticleUnitWeight);

                xMaterialData.Item("UseSSR", this._useSSR);
                xMaterialData.Item("UseDynamic", this._useDynamic);

                xMaterialData.Item("DatumDependencyCount", DatumDependencyList.Count);
                {
                    XObjectElement xDatumDependencyList = new XObjectElement("DatumDependencyList", typeof(List<DatumDependency>));
                    {
                        foreach (var el in DatumDependencyList)
                        {
                            // Written in dictionary enumeration order. fromXML assigns the i-th
                            // element to index value i, so this order has to follow the value
                            // order of DatumDependencyIndex.
                            xDatumDependencyList.Add(el.Value.toXML(new XObjectElement("one_datum_dependency", el.GetType()), xDoc));
                        }
                    }
                    xMaterialData.Add(xDatumDependencyList);

                }

                xMaterialData.Item("BlockType", (int)this.BlockType);
                xMaterialData.Item("BlockModelFileName", this.BlockModelFileName);
            }
            return xMaterialData;
        }

        /// <summary>
        /// Converts every stored component, active or not, so switching types after a unit change
        /// gives values already in the new units.
        /// </summary>
        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            foreach (KeyValuePair<MaterialStiffnessType, MaterialStiffness> p in _stiffnesses)
            {
                p.Value.ConvertToUnit(oldUnit, newUnit);
            }
            foreach (KeyValuePair<MaterialStrengthType, MaterialStrength> p in _strengths)
            {
                p.Value.ConvertToUnit(oldUnit, newUnit);
            }
            foreach (MaterialJoint joint in _joints)
            {
                joint.ConvertToUnit(oldUnit, newUnit);
            }

            foreach (KeyValuePair<DatumDependencyIndex, DatumDependency> p in DatumDependencyList)
            {
                p.Value.ConvertToUnit(oldUnit, newUnit);
            }

            InitialConditions.ConvertToUnit(oldUnit, newUnit);

            // Converted from the backing fields and stored through the setters, so change
            // notifications fire when a value moves.
            SolidParticleBulkModulus = Units.SpecialConversions(this._solidParticleBulkModulus, oldUnit, newUnit, Unit.UnitType.PRESSURE);
            SolidParticleUnitWeight = Units.SpecialConversions(this._solidParticleUnitWeight, oldUnit, newUnit, Unit.UnitType.UNIT_WEIGHT);

            this.Hydraulic.ConvertToUnit(oldUnit, newUnit);

            this.CustomFieldStress.ConvertToUnit(oldUnit, newUnit);
        }

        #endregion

        #region STIFFNESS

        [LORRAVIA.DisplayProperty("Elastic Type", "StiffnessType")]
        [LORRAVIA.ComboProperty(typeof(MaterialStiffnessType))]
        [LORRAVIA.ResettingProperty]
        public MaterialStiffnessType StiffnessType
        {
            // When the active strength type appears in strengthToStiffness, the mapped stiffness
            // is reported whatever _stiffnessType holds. For example, CAM_CLAY strength always
            // reports ISOTROPIC_FOR_CAMCLAY_STRENGTH.
            get {
                //the displayed StiffnessType has to mach the _stiffnessType stored on the to-be-resaved file
                //to achieve this, overwrite _stiffnessType withthe matching one from the dictionary above
                MaterialStiffnessType val = _stiffnessType;
                MaterialStiffnessType? potentialStiffnessType = StrengthTypeToStiffnessType(_strengthType);
                if (potentialStiffnessType != null)
                    val = (MaterialStiffnessType)potentialStiffnessType;
                        return val;
            }
            set
            {
                // Compares against the raw field, not the reported value. Assigning a type while a
                // strength forces another one still changes the stored field, even though the
                // getter keeps reporting the forced type.
                if(_stiffnessType != value)
                {
                    var oldValue = _stiffnessType;

                    _stiffnessType = value;
                    this.RaisePropertyChanged("StiffnessType", oldValue, value);
                    this.RaisePropertyChanged("Stiffness");
                    this.RaisePropertyChanged("StiffnessTypeUnloading", oldValue, value);
                    this.RaisePropertyChanged("StiffnessUnloading");


                    //if stiffness got changed, strength changed too
                    this.RaisePropertyChanged("StrengthType");
                    this.RaisePropertyChanged("Strength");

                    // Joint count, jointability and the short datum list are refreshed as well,
                    // because each of them reads the stiffness or strength choice.
                    this.RaisePropertyChanged("JointsCount");
                    this.RaisePropertyChanged("CanBeJointed");
                    this.RaisePropertyChanged("DatumDependencyListShort");// refresh datum dependency
                }
            }
        }

        [Xceed.Wpf.Toolkit.PropertyGrid.Attributes.ExpandableObject]
        public MaterialStiffness Stiffness
        {
            get
            {
                    // Indexes with the reported type, so a strength with an associated stiffness
                    // always gets that stiffness object.
                    return _stiffnesses[this.StiffnessType];
            }
        }

        public Dictionary<MaterialStiffnessType, MaterialStiffness> Stiffnesses
        {
            get
            {
                return _stiffnesses;
            }
        }

        /// <summary>
        /// Direct keyed access; it throws KeyNotFoundException for a type not registered in init.
        /// </summary>
        public MaterialStiffness importAccessorStiffness(MaterialStiffnessType key) => _stiffnesses[key];
        

        /// <summary>
        /// If MaterialData has a GHB Strength, tell this material what to update it's parameters to
        /// Some models with GHB Strength have plain stiffness that is dependent on them (ISO and ORT)
        ///     Dependent means that stiffness can be set to use MR/MH as factors in E and shear modulus calcs
        ///     These values are used (if dependent on) when at initial loading and computation of stiffness takes place
        /// </summary>
        public void transferGSIParameters(GeneralizedHoekBrownStrength otherGHBStrength, bool usePeak, bool useResidual, bool useJointed = false)
        {
            // Picks the plain or jointed entry to receive the copy, independent of the active
            // strength type.
            GeneralizedHoekBrownStrength thisGHBStrength = !useJointed ?
                (GeneralizedHoekBrownStrength)(this.Strengths[MaterialStrengthType.GENERALIZED_HOEK_BROWN]) :
                (GeneralizedHoekBrownStrength)(this.Strengths[MaterialStrengthType.JOINTED_GENERALIZED_HOEK_BROWN]);

            thisGHBStrength.copyFrom(otherGHBStrength, usePeak, useResidual);

            // The copied ERM then goes into the active stiffness. Isotropic updates the loading
            // modulus and, when used, the unloading modulus. Orthotropic sets all three loading
            // moduli. Transversely isotropic sets E1E3 and E2 for loading and, when used, for
            // unloading. Other stiffness types are left alone.
            switch (this.StiffnessType)
            {
                case MaterialStiffnessType.ISOTROPIC:
                    {
                        IsotropicStiffness thisStiffness = (IsotropicStiffness)this.Stiffness;
                        if (usePeak)
                        {
                            thisStiffness.LoadingData.YoungsModulus = thisGHBStrength.GsiParameters.ERM;
                            if(thisStiffness.UseUnloading)
                                thisStiffness.UnloadingData.YoungsModulus = thisGHBStrength.GsiParameters.ERM;
                        }

                        // Residual moduli are only written where the data uses them, so a
                        // stiffness without a residual value is left untouched.
                        if (useResidual)
                        {
                            if (thisStiffness.LoadingData.UsesYoungsModulusResidual)
                                thisStiffness.LoadingData.YoungsModulusResidual = thisGHBStrength.GsiParameters.ERMResidual;

                            if (thisStiffness.UseUnloading && thisStiffness.UnloadingData.UsesYoungsModulusResidual)
                                thisStiffness.UnloadingData.YoungsModulusResidual = thisGHBStrength.GsiParameters.ERMResidual;
                        }
                    }
                    break;
                case MaterialStiffnessType.ORTHOTROPIC:
                    {
                        OrthotropicStiffness thisStiffness = (OrthotropicStiffness)this.Stiffness;
                        if (usePeak)
                        {
                            // Only the loading data is updated for orthotropic stiffness, and only
                            // from the peak value.
                            thisStiffness.LoadingData.E1 = thisGHBStrength.GsiParameters.ERM;
                            thisStiffness.LoadingData.E2 = thisGHBStrength.GsiParameters.ERM;
                            thisStiffness.LoadingData.E3 = thisGHBStrength.GsiParameters.ERM;
                        }
                    }
                    break;
                case MaterialStiffnessType.TRANSVERSELY_ISOTROPIC:
                    {
                        TransverselyIsotropicStiffness thisStiffness = (TransverselyIsotropicStiffness)this.Stiffness;
                        if (usePeak)
                        {
                            thisStiffness.LoadingData.E1E3 = thisGHBStrength.GsiParameters.ERM;
                            thisStiffness.LoadingData.E2   = thisGHBStrength.GsiParameters.ERM;

                            if (thisStiffness.UseUnloading)
                            {
                                thisStiffness.UnloadingData.E1E3 = thisGHBStrength.GsiParameters.ERM;
                                thisStiffness.UnloadingData.E2 = thisGHBStrength.GsiParameters.ERM;
                            }
                        }
                    }
                    break;
                default: break;
            }
        }

        #endregion

        #region STRENGTH

        [DisplayName("Strength")]
        [LORRAVIA.SearchableSelectorProperty(
            "GetStrengthIfMatchingStrengthType",
            "GetTypeFromStrengthType",
            LORRAVIA.SearchableSelectorLocation.InDeclaringClass,   // value selector location
            LORRAVIA.SearchableSelectorLocation.InDeclaringClass,   // type selector location
            true, // recursive search
            true,  // expand with force
            true  // is search result
            )]
        [LORRAVIA.DisplayProperty("Failure Criterion", "StrengthType")]
        [LORRAVIA.ComboProperty(typeof(MaterialStrengthType))]
        [LORRAVIA.ResettingProperty]
        public MaterialStrengthType StrengthType
        {
            get {

                return _strengthType;
            }
            set
            {
                if (value != this._strengthType)
                {
                    // The stiffness dropdown is hidden when the new strength dictates its own
                    // stiffness through strengthToStiffness.
                    ShowStiffnessDropDown = !DoesStrengthHaveAssociatedStiffness(value);

                    var oldValue = _strengthType;
                    this._strengthType = value;

                    // Barcelona basic forces UseMaxNegativePWP on with MaxNegativePWP 0 and
                    // disables both editors. Any other type re-enables the option and enables the
                    // value editor only when the option is on.
                    if(_strengthType == MaterialStrengthType.BARCELONA_BASIC)
                    {
                        _hydraulic.UseMaxNegativePWP = true;
                        _hydraulic.MaxNegativePWP = 0;
                        // set to true in "Hydraulic" Barcelona clean up
                        _hydraulic.EnableUseMaxNegativePWP = false;
                        _hydraulic.EnableMaxNegativePWP = false;
                    }

                    else
                    {
                        _hydraulic.EnableUseMaxNegativePWP = true;
                        _hydraulic.EnableMaxNegativePWP = _hydraulic.UseMaxNegativePWP;
                    }

                    // StiffnessType and Stiffness are raised as well, because the reported
                    // stiffness depends on the strength type.
                    this.RaisePropertyChanged("StrengthType", oldValue, value);
                    this.RaisePropertyChanged("Strength");
                    this.RaisePropertyChanged("StiffnessType");
                    this.RaisePropertyChanged("Stiffness");
                    this.RaisePropertyChanged("JointsCount");
                    this.RaisePropertyChanged("CanBeJointed");
                    this.RaisePropertyChanged("DatumDependencyListShort");// refresh datum dependency
                }
            }
        }

        /// <summary>
        /// The setter raises a change on every assignment, even when the value is unchanged.
        /// </summary>
        public bool ShowStiffnessDropDown
        {
            get => _showStiffnessDropDown;
            set
            {
                _showStiffnessDropDown = value;
                this.RaisePropertyChanged(nameof(ShowStiffnessDropDown));
            }
        }

        /// <summary>
        /// Only this setter changes the flag; StrengthType and the rest of the class leave it at
        /// its initial true.
        /// </summary>
        public bool ShowHydraulicModelDropDown
        {
            get => _showHydraulicModelDropDown;
            set
            {
                _showHydraulicModelDropDown = value;
                this.RaisePropertyChanged(nameof(ShowHydraulicModelDropDown));
            }
        }

        [Xceed.Wpf.Toolkit.PropertyGrid.Attributes.ExpandableObject]
        public MaterialStrength Strength
        {
            get
            {
                    return GeneralLib.Lut.Get(_strengths, StrengthType, _strengths[MaterialStrengthType.MOHR_COULOMB]);

            }
        }


        public Dictionary<MaterialStrengthType, MaterialStrength> Strengths { get { return _strengths; } }

        public MaterialStrength importAccessorStrength(MaterialStrengthType key) => _strengths[key];


        /// <summary>
        /// Named by string in the searchable-selector attribute on StrengthType. It returns the
        /// live strength only for the active type, and null for the NUM_STRENGTH_TYPES sentinel or
        /// any other type.
        /// </summary>
        public MaterialStrength GetStrengthIfMatchingStrengthType(MaterialStrengthType strengthType)
        {
            if (strengthType == MaterialStrengthType.NUM_STRENGTH_TYPES)
                return null;
            if (strengthType == StrengthType)
                return Strength;
            return null;
        }

        /// <summary>
        /// Type lookup for the same selector. The sentinel returns null, and other types go through
        /// MaterialStrength.StrengthTypeToType.
        /// </summary>
        public static System.Type GetTypeFromStrengthType(MaterialStrengthType strengthType)
        {
            if (strengthType == MaterialStrengthType.NUM_STRENGTH_TYPES)
                return null;
            return MaterialStrength.StrengthTypeToType[strengthType];
        }

        /// <summary>
        /// Strength types that carry their own stiffness model. The StiffnessType getter, the
        /// stiffness dropdown flag and the three static helpers below all read this table.
        /// </summary>
        static readonly Dictionary<MaterialStrengthType, MaterialStiffnessType> strengthToStiffness =
            new Dictionary<MaterialStrengthType, MaterialStiffnessType>()
            {
                { MaterialStrengthType.CAM_CLAY, MaterialStiffnessType.ISOTROPIC_FOR_CAMCLAY_STRENGTH },
                { MaterialStrengthType.MODIFIED_CAM_CLAY, MaterialStiffnessType.ISOTROPIC_FOR_CAMCLAY_STRENGTH },
                { MaterialStrengthType.MANZARI_AND_DAFALIAS, MaterialStiffnessType.MANZARI_AND_DAFALIAS_STIFFNESS },
                { MaterialStrengthType.CH_SOIL, MaterialStiffnessType.CH_SOIL_STIFFNESS },
                { MaterialStrengthType.CY_SOIL, MaterialStiffnessType.CY_SOIL_STIFFNESS },
                { MaterialStrengthType.DOUBLE_YIELD, MaterialStiffnessType.DOUBLE_YIELD_STIFFNESS },
                { MaterialStrengthType.HARDENING_SOIL, MaterialStiffnessType.HARDENING_SOIL_STIFFNESS },
                { MaterialStrengthType.HARDENING_SOIL_SMALL_STRAIN_STIFFNESS, MaterialStiffnessType.HARDENING_SOIL_STIFFNESS_SMALL_STRAIN },
                { MaterialStrengthType.SOFT_SOIL, MaterialStiffnessType.SOFT_SOIL },
                { MaterialStrengthType.SOFT_SOIL_CREEP, MaterialStiffnessType.SOFT_SOIL_CREEP },
                { MaterialStrengthType.NORSAND, MaterialStiffnessType.NORSAND_STIFFNESS },
                { MaterialStrengthType.SWELLING_ROCK, MaterialStiffnessType.SWELLING_ROCK },
                { MaterialStrengthType.BARCELONA_BASIC, MaterialStiffnessType.BARCELONA_BASIC },

            }; // other soil strengths have shared stiffnesses

        public static bool DoesStrengthHaveAssociatedStiffness(MaterialStrengthType strengthType)
        {
            return strengthToStiffness.ContainsKey(strengthType);
        }

        /// <summary>
        /// Reverse check: true when some strength type forces this stiffness, such as
        /// SOFT_SOIL_CREEP.
        /// </summary>
        public static bool IsStiffnessStrengthSpecific(MaterialStiffnessType stiffnessType)
        {
            return strengthToStiffness.ContainsValue(stiffnessType);
        }

        /// <summary>
        /// Null means the strength type leaves the stiffness choice to _stiffnessType.
        /// </summary>
        public static MaterialStiffnessType? StrengthTypeToStiffnessType(MaterialStrengthType strengthType)
        {
            if (strengthToStiffness.ContainsKey(strengthType))
                return strengthToStiffness[strengthType];
            return null;
        }

        #endregion

        #region JOINTED STRENGTH

        public bool CanBeJointed
        {
            get
            {
                // True only for the two jointed strength types. JointsCount reads this to decide
                // whether the stored count is shown.
                if (
                    StrengthType == MaterialStrengthType.JOINTED_MOHR_COULOMB ||
                    StrengthType == MaterialStrengthType.JOINTED_GENERALIZED_HOEK_BROWN
                    )
                    return true;
                else
                    return false;
            }
            set { }
        }

        [LORRAVIA.DisplayProperty("Number of Joints", "[1,3]", LORRAVIA.Unit.UnitType.UNITLESS, "JointsCount")]
        public int JointsCount
        {
            get
            {
                // Reports 0 for non-jointed strengths while keeping the stored count, so switching
                // back to a jointed type brings the previous count back.
                if (CanBeJointed)
                    return this._jointsCount;
                else
                    return 0;
            }
            set
            {
                // Compares and stores the raw count; no range check is made here.
                if (this._jointsCount != value)
                {
                    var oldValue = this._jointsCount;
                    this._jointsCount = value;
                    this.RaisePropertyChanged("JointsCount", oldValue, value);
                }
            }
        }

        [Xceed.Wpf.Toolkit.PropertyGrid.Attributes.ExpandableObject]
        public MaterialJoint[] Joints
        {
            get { return _joints; }
            set { _joints = value; }
        }

        #endregion

        #region STAGE_FACTORS

        /// <summary>
        /// When false, AllowedStageFactorEntries lists only the stage and material behaviour
        /// entries.
        /// </summary>
        public bool ApplyStageFactors
        {
            get { return _applyStageFactors; }
            set
            {
                if (_applyStageFactors != value)
                {
                    var oldValue = _applyStageFactors;
                    _applyStageFactors = value;
                    this.RaisePropertyChanged("ApplyStageFactors", oldValue, value);
                }
            }
        }

        /// <summary>
        /// Enables the GW entries in GWAddAllowedStageFactorEntries. Together with
        /// ApplyStageFactors, it also lets MaterialBehaviorAtStage read the staged behaviour.
        /// </summary>
        public bool UseGWStageFactors
        {
            get { return _useGWStageFactors; }
            set
            {
                if (_useGWStageFactors != value)
                {
                    var oldValue = _useGWStageFactors;
                    _useGWStageFactors = value;
                    this.RaisePropertyChanged("UseGWStageFactors", oldValue, value);
                }
            }
        }
        /// <summary>
        /// restoreDefaults sets it to true.
        /// </summary>
        public bool ResetElementStressOnMaterialChange
        {
            get { return _resetElementStressOnMaterialChange; }
            set
            {
                if (_resetElementStressOnMaterialChange != value)
                {
                    var oldValue = _resetElementStressOnMaterialChange;
                    _resetElementStressOnMaterialChange = value;
                    this.RaisePropertyChanged("ResetElementStressOnMaterialChange", oldValue, value);
                }
            }
        }

        #region SCRIPTING
        public Type StageFactorType { get { return typeof(MaterialStageFactors); } }

        /// <summary>
        /// Replaced as a whole by copyProperties and fromDifferentProject, so anything holding the
        /// previous dictionary sees stale data.
        /// </summary>
        public LORRAVIA.StageFactors.StageDictionary<MaterialStageFactors> StageFactors { get; set; }
        /// <summary>
        /// Rebuilt on every read. Keys are UI stage numbers, converted from each stage's model
        /// index through StageIndexConverter.
        /// </summary>
        public Dictionary<int, StageableValues> DefinedStageFactors
        {
            get
            {
                // Note this does not currently take under consideration for allowing inactive stages
                Dictionary<int, StageableValues> res = new Dictionary<int, StageableValues>();

                foreach (var sfPair in StageFactors.OrderedStageValues())
                {
                    res[StageIndexConverter.GetUIStageFromModelStage(StagedProject.getIndex(sfPair.Key))] = sfPair.Value;
                }

                return res;
            }
        }
        /// <summary>
        /// Stage numbers are 1-based. With 5 stages, 1 to 5 pass, while 0 or 6 return false with a
        /// message naming the valid range.
        /// </summary>
        public bool CheckForValidStage(int stageNumBaseOne,out String log)
        {
            return CheckForValidStage_Absolute(stageNumBaseOne, out log);
        }

        private bool CheckForValidStage_Absolute(int stageNumBaseOne, out String log)
        {
            log = "";

            if(stageNumBaseOne < 1 || stageNumBaseOne > StagedProject.NumStages)
            {
                log = string.Format("Stage not in the valid range. Stage must be between 1 and {0} inclusive.", StagedProject.NumStages);
                return false;
            }

            return true;
        }

        private bool _showStiffnessDropDown = true;     // if this is false, hide the dropdown box for material stiffness and enforce that it is the same as for the strength
        private bool _showHydraulicModelDropDown = true; // if this is false, hide the dropdown box for material hydraulic model

        /// <summary>
        /// Rebuilt on every read from the current strength and stiffness, into the same list
        /// instance, so a caller holding an earlier result sees it change. Entries are "Group :
        /// Label" strings, and strength entries come before stiffness entries.
        /// </summary>
        public List<string> AllowedStageFactorEntries
        {
            get
            {
                allowedStageFactorEntries.Clear();

                allowedStageFactorEntries.Add("Other : Stage");

                allowedStageFactorEntries.Add("Material Behavior");

                // only add other materials if toggle is on
                if (ApplyStageFactors)
                {

                    #region FAILURE_TYPES
                    if (StrengthType.Equals(MaterialStrengthType.MOHR_COULOMB) ||
                        StrengthType.Equals(MaterialStrengthType.JOINTED_MOHR_COULOMB))
                    {
                        var mc = Strength as MohrCoulombStrength;
                        allowedStageFactorEntries.Add("MohrCoulomb : Tensile Strength (peak)");
                        allowedStageFactorEntries.Add("MohrCoulomb : Friction Angle (peak)");
                        allowedStageFactorEntries.Add("MohrCoulomb : Cohesion (peak)");
                        // Residual and dilation entries appear only for plastic behaviour, and
                        // never with Duncan-Chang stiffness.
                        if (mc.IsPlastic && StiffnessType != MaterialStiffnessType.DUNCAN_CHANG_HYPERBOLIC)
                        {
                            allowedStageFactorEntries.Add("MohrCoulomb : Tensile Strength (Res)");
                            allowedStageFactorEntries.Add("MohrCoulomb : Friction Angle (Res)");
                            allowedStageFactorEntries.Add("MohrCoulomb : Cohesion (Res)");
                            allowedStageFactorEntries.Add("MohrCoulomb : Dilation Angle");
                        }
                        allowedStageFactorEntries.Add("MohrCoulomb : Phi B");
                        allowedStageFactorEntries.Add("MohrCoulomb : Air Entry");
                        allowedStageFactorEntries.Add("MohrCoulomb : Reset Yield");
                    }
                    else if (StrengthType.Equals(MaterialStrengthType.HOEK_BROWN))
                    {
                        var hb = Strength as HoekBrownStrength;
                        allowedStageFactorEntries.Add("HoekBrown : Intact Comp. Strength");
                        allowedStageFactorEntries.Add("HoekBrown : mb Parameter (peak)");
                        allowedStageFactorEntries.Add("HoekBrown : s Parameter (peak)");
                        // Hoek-Brown dilation and residual entries require plastic behaviour.
                        if (hb.IsPlastic)
                        {
                            allowedStageFactorEntries.Add("HoekBrown : Dilation Parameter");
                            allowedStageFactorEntries.Add("HoekBrown : mb Parameter (Res)");
                            allowedStageFactorEntries.Add("HoekBrown : s Parameter (Res)");
                        }
                    }
                    else if (StrengthType.Equals(MaterialStrengthType.DRUCKER_PRAGER))
                    {
                        var dp = Strength as DruckerPragerStrength;
                        allowedStageFactorEntries.Add("DruckerPrager : Tensile Strength (peak)");
                        allowedStageFactorEntries.Add("DruckerPrager : q Parameter (peak)");
                        allowedStageFactorEntries.Add("DruckerPrager : k Parameter (peak)");
                        if (dp.IsPlastic)
                        {
                            allowedStageFactorEntries.Add("DruckerPrager : Tensile Strength (Res)");
                            allowedStageFactorEntries.Add("DruckerPrager : q Parameter (Res)");
                            allowedStageFactorEntries.Add("DruckerPrager : k Parameter (Res)");
                            allowedStageFactorEntries.Add("DruckerPrager : Dilation Parameter");
                        }
                    }
                    else if (StrengthType.Equals(MaterialStrengthType.GENERALIZED_HOEK_BROWN) ||
                        StrengthType.Equals(MaterialStrengthType.JOINTED_GENERALIZED_HOEK_BROWN))
                    {
                        var ghb = Strength as GeneralizedHoekBrownStrength;
                        allowedStageFactorEntries.Add("GenHoekBrown : Intact Comp. Strength");
                        allowedStageFactorEntries.Add("GenHoekBrown : mb Parameter (peak)");
                        allowedStageFactorEntries.Add("GenHoekBrown : a Parameter (peak)");
                        allowedStageFactorEntries.Add("GenHoekBrown : s Parameter (peak)");
                        if (ghb.IsPlastic)
                        {
                            allowedStageFactorEntries.Add("GenHoekBrown : Dilation Parameter");
                            allowedStageFactorEntries.Add("GenHoekBrown : mb Parameter (Res)");
                            allowedStageFactorEntries.Add("GenHoekBrown : a Parameter (Res)");
                            allowedStageFactorEntries.Add("GenHoekBrown : s Parameter (Res)");
                        }
                    }
                    else if (StrengthType.Equals(MaterialStrengthType.CAM_CLAY) ||
                         StrengthType.Equals(MaterialStrengthType.MODIFIED_CAM_CLAY))
                    {
                        var ccs = Strength as CamClayStrength;
                        allowedStageFactorEntries.Add("CamClay : Critical State Line Slope");
                        allowedStageFactorEntries.Add("CamClay : Lambda");
                        allowedStageFactorEntries.Add("CamClay : Kappa");
                        // Gamma or N is listed depending on how specific volume at unit pressure
                        // is given.
                        if (ccs.SpecificVolumeAtUnitPressure.Equals(CamClayStrength.SpecificVolumeAtUnitPressureType.CRITICAL_STATE_LINE_GAMMA))
                        {
                            allowedStageFactorEntries.Add("CamClay : Gamma");
                        }
                        else
                        {
                            allowedStageFactorEntries.Add("CamClay : N");
                        }

                        // OCR or Po is listed depending on how the initial consolidation state is
                        // given.
                        if (ccs.InitialStateOfConsolidation.Equals(CamClayStrength.InitialStateOfConsolidationType.OVERCONSOLIDATION_RATIO_OCR))
                        {
                            allowedStageFactorEntries.Add("CamClay : OCR");
                        }
                        else
                        {
                            allowedStageFactorEntries.Add("CamClay : Po");
                        }
                    }
                    else if (StrengthType.Equals(MaterialStrengthType.MOHR_COULOMB_WITH_CAP))
                    {
                        allowedStageFactorEntries.Add("MohrCoulombWithCap : Tensile Strength (peak)");
                        allowedStageFactorEntries.Add("MohrCoulombWithCap : Friction Angle (peak)");
                        allowedStageFactorEntries.Add("MohrCoulombWithCap : Cohesion (peak)");
                        allowedStageFactorEntries.Add("MohrCoulombWithCap : Dilation Angle");
                    }
                    else if (StrengthType.Equals(MaterialStrengthType.SOFTENING_HARDENING_MODEL))
                    {
                        allowedStageFactorEntries.Add("SofteningHardeningModel : Tensile Strength (peak)");
                        allowedStageFactorEntries.Add("SofteningHardeningModel : Friction Angle (peak)");
                        allowedStageFactorEntries.Add("SofteningHardeningModel : Cohesion (peak)");
                        allowedStageFactorEntries.Add("SofteningHardeningModel : Dilation Angle");
                        allowedStageFactorEntries.Add("SofteningHardeningModel : Hardening Property");

                    }
                    #endregion

                    #region STIFFNESS_TYPES
                    if (StiffnessType.Equals(MaterialStiffnessType.ISOTROPIC))
                    {
                        IsotropicStiffness isotropic = Stiffness as IsotropicStiffness;

                        // Switches to the datum-dependent names when the Young's modulus
                        // dependency is in use. Reading DatumDependencyYoungModulus can create
                        // that object on first access.
                        if (DatumDependencyYoungModulus.inuse)
                        {
                            allowedStageFactorEntries.Add("DatumDependent : Young's Modulus");
                            allowedStageFactorEntries.Add("DatumDependent : Poisson's Ratio");
                        }
                        else
                        {
                            allowedStageFactorEntries.Add("Isotropic : Young's Modulus");
                            allowedStageFactorEntries.Add("Isotropic : Poisson's Ratio");

                            if (isotropic.LoadingData.UsesYoungsModulusResidual)
                                allowedStageFactorEntries.Add("Isotropic : Young's Modulus (Res)");
                        }
                    }

                    else if (StiffnessType.Equals(MaterialStiffnessType.TRANSVERSELY_ISOTROPIC))
                    {
                        allowedStageFactorEntries.Add("Transverse : Shear Modulus G12");
                        allowedStageFactorEntries.Add("Transverse : Angle x to E1");
                        allowedStageFactorEntries.Add("Transverse : E1 = E3");
                        allowedStageFactorEntries.Add("Transverse : E2");
                        allowedStageFactorEntries.Add("Transverse : v12");
                        allowedStageFactorEntries.Add("Transverse : v=v13");


                    }
                    else if (StiffnessType.Equals(MaterialStiffnessType.ORTHOTROPIC))
                    {
                        allowedStageFactorEntries.Add("Orthotropic : Shear Modulus G12");
                        allowedStageFactorEntries.Add("Orthotropic : Shear Modulus G13");
                        allowedStageFactorEntries.Add("Orthotropic : Shear Modulus G23");
                        allowedStageFactorEntries.Add("Orthotropic : Angle x to E1");
                        allowedStageFactorEntries.Add("Orthotropic : E1");
                        allowedStageFactorEntries.Add("Orthotropic : E2");
                        allowedStageFactorEntries.Add("Orthotropic : E3");
                        allowedStageFactorEntries.Add("Orthotropic : v12");
                        allowedStageFactorEntries.Add("Orthotropic : v13");
                        allowedStageFactorEntries.Add("Orthotropic : v23");


                    }
                    else if (StiffnessType.Equals(MaterialStiffnessType.DUNCAN_CHANG_HYPERBOLIC))
                    {
                        var duncanchang = Stiffness as DuncanChangHyperbolicStiffness;

                        allowedStageFactorEntries.Add("DuncanChang : Modulus Number");
                        allowedStageFactorEntries.Add("DuncanChang : Modulus exp (n)");
                        allowedStageFactorEntries.Add("DuncanChang : Unloading Modulus Number");
                        allowedStageFactorEntries.Add("DuncanChang : Failure Ratio");
                        allowedStageFactorEntries.Add("DuncanChang : Atmospheric Pressure");

                        // A constant Poisson's ratio gives one entry; otherwise the bulk modulus
                        // number and exponent are listed.
                        if (duncanchang.PoissonRatioSource.Equals(DuncanChangHyperbolicStiffness.PoissonsRatioType.CONSTANT))
                            allowedStageFactorEntries.Add("DuncanChang : Poisson's Ratio");
                        else //if you are using the advanced poissons ratio, you will need to validate these values
                        {
                            allowedStageFactorEntries.Add("DuncanChang : Bulk Modulus Number");
                            allowedStageFactorEntries.Add("DuncanChang : Bulk Modulus exp (m)");
                        }
                    }
                    else if (StiffnessType.Equals(MaterialStiffnessType.NON_LINEAR_ISOTROPIC))
                    {
                        var nonlinear = Stiffness as NonLinearStiffness;

                        allowedStageFactorEntries.Add("NonLinear : Young's Modulus (Res)");
                        allowedStageFactorEntries.Add("NonLinear : Poisson's Ratio");

                        // Each formula choice lists only its own parameters. Any other formula
                        // value adds nothing beyond the two common entries above.
                        if (nonlinear.FormulaSource.Equals(NonLinearStiffness.FormulaType.FORMULA_1))
                        {
                            allowedStageFactorEntries.Add("Formula1 : Initial E");
                            allowedStageFactorEntries.Add("Formula1 : Alpha");
                            allowedStageFactorEntries.Add("Formula1 : Pref");
                        }
                        else if (nonlinear.FormulaSource.Equals(NonLinearStiffness.FormulaType.FORMULA_2))
                        {
                            allowedStageFactorEntries.Add("Formula2 : Initial E");
                            allowedStageFactorEntries.Add("Formula2 : Alpha");
                            allowedStageFactorEntries.Add("Formula2 : Pref");
                            allowedStageFactorEntries.Add("Formula2 : a");
                            allowedStageFactorEntries.Add("Formula2 : b");
                            allowedStageFactorEntries.Add("Formula2 : m");
                        }
                        else if (nonlinear.FormulaSource.Equals(NonLinearStiffness.FormulaType.FORMULA_3))
                        {
                            allowedStageFactorEntries.Add("Formula3 : a");
                            allowedStageFactorEntries.Add("Formula3 : r");
                            allowedStageFactorEntries.Add("Formula3 : Tao YFactor");
                            allowedStageFactorEntries.Add("Formula3 : G Max");
                        }
                    }
                    #endregion
                }

                return allowedStageFactorEntries;
            }
            set { allowedStageFactorEntries = value; }
        }

        /// <summary>
        /// Will add GW SFs if staged, else will not
        /// </summary>
        /// <param name="entries"></param>
        /// <param name="gwsettings"></param>
        /// <returns></returns>
        public List<string> GWAddAllowedStageFactorEntries(List<string> entries, GroundwaterSettings gwsettings)
        {
            // Appends to the list passed in and returns that same list, not a copy.
            List<string> allowedStageFactorEntries = entries;
            // Only the steady-state and surfaces methods add permeability and water-curve entries,
            // and only when UseGWStageFactors is on. Every other method falls to the empty default
            // case.
            switch (gwsettings.Method)
            {
                default:
                    break;
                case LORRAVIA.GWMethod.GW_STEADYSTATE:
                case LORRAVIA.GWMethod.GW_SURFACES:
                    {
                        if (this.UseGWStageFactors)
                        {
                            allowedStageFactorEntries.Add("GW : K (%u) : %permeability");

                            // The directional ratios are listed only for the two anisotropic
                            // hydraulic method types.
                            if (this.Hydraulic.MethodType == HydraulicData.HydraulicMethodType.TRANSVERSELY_ISOTROPIC)
                            {
                                allowedStageFactorEntries.Add("GW : K2/K1");
                                allowedStageFactorEntries.Add("GW : K1 Angle"); 
                            }
                            else if (this.Hydraulic.MethodType == HydraulicData.HydraulicMethodType.ORTHOTROPIC)
                            {
                                allowedStageFactorEntries.Add("GW : K2/K1");
                                allowedStageFactorEntries.Add("GW : K3/K1");
                            }
                            // A custom model lists only the saturated water content.
                            if (!Hydraulic.Model.IsCustom)
                            {
                                allowedStageFactorEntries.Add("GW : WC sat (%u3/%u3) : %length");
                                allowedStageFactorEntries.Add("GW : WC res (%u3/%u3) : %length");

                                allowedStageFactorEntries.Add("GW : mv (1/%u) : %pressure");
                            }
                            else
                            {
                                allowedStageFactorEntries.Add("GW : WC sat (%u3/%u3) : %length");
                            }

                            // Each water-curve model adds its own parameters; a model not listed
                            // here adds none.
                            if (this.Hydraulic.ModelType == (int)HydraulicData.SoilWaterCurveID.BROOKS_COREY)
                            {
                                allowedStageFactorEntries.Add("GWBrooksCorey : Pore Size Index");
                                allowedStageFactorEntries.Add("GWBrooksCorey : Bubbling Pressure (%u) : %pressure");
                            }
                            else if (this.Hydraulic.ModelType == (int)HydraulicData.SoilWaterCurveID.FREDLUND_XING)
                            {
                                allowedStageFactorEntries.Add("GWFredXing : A (%u) : %pressure");
                                allowedStageFactorEntries.Add("GWFredXing : B");
                                allowedStageFactorEntries.Add("GWFredXing : C");
                            }
                            else if (this.Hydraulic.ModelType == (int)HydraulicData.SoilWaterCurveID.GARDNER)
                            {
                                allowedStageFactorEntries.Add("GWGardner : a");
                                allowedStageFactorEntries.Add("GWGardner : n");
                            }
                            else if (this.Hydraulic.ModelType == (int)HydraulicData.SoilWaterCurveID.VANGENUCHTEN)
                            {
                                allowedStageFactorEntries.Add("GWVanGnu : Alpha (1/%u) : %length");
                                allowedStageFactorEntries.Add("GWVanGnu : n");
                                allowedStageFactorEntries.Add("GWVanGnu : Use m");
                                allowedStageFactorEntries.Add("GWVanGnu : m");
                            }
                        }
                    }
                    break;
            }

            // surfacesWithPWPByStage already requires GW_SURFACES, so the test reduces to
            // UseGWStageFactors with the surfaces method, whether or not PWPMethodByStage is set.
            bool surfacesWithPWPByStage = gwsettings.Method == LORRAVIA.GWMethod.GW_SURFACES && gwsettings.PWPMethodByStage;
            if (this.UseGWStageFactors && ((gwsettings.Method == LORRAVIA.GWMethod.GW_SURFACES) | surfacesWithPWPByStage))
            {
                allowedStageFactorEntries.Add("GW : Water Condition");
            }

            return allowedStageFactorEntries;
        }
   #endregion
    #endregion

    #region INITIAL_CONDITIONS

    public bool UseCustomFieldStress
        {
            get { return _useCustomFieldStress; }
            set
            {
                if (_useCustomFieldStress != value)
                {
                    var oldValue = _useCustomFieldStress;
                    _useCustomFieldStress = value;
                    this.RaisePropertyChanged("UseCustomFieldStress", oldValue, value);
                    // Also raises CustomFieldStress so that views bound to it refresh.
                    this.RaisePropertyChanged("CustomFieldStress");
            }
            }
        }

        public FieldStress CustomFieldStress
        {
            get { return _customFieldStress; }
        }

        public HydraulicData Hydraulic
        {
            get { return _hydraulic; }
        }

        public MaterialInitialConditions InitialConditions
        {
            get { return _initialConditions; }
            set
            {
                if (value != _initialConditions)
                {
                    _initialConditions = value;
                    this.RaisePropertyChanged("InitialConditions");
                }
            }
        }

        /// <summary>
        /// Unit weight matters under dynamic analysis, or under any initial loading other than none
        /// or field stress only.
        /// </summary>
        public bool is_unitweight_applicable => UseDynamic ||
            !(this._initialConditions.InitialElementLoading == InitialElementLoading.NONE || this._initialConditions.InitialElementLoading == InitialElementLoading.FIELD_STRESS_ONLY);

        /// <summary>
        /// Staged behaviour applies only when a stage is given, either staging flag is on, and the
        /// stage has an entry. Otherwise the hydraulic behaviour is returned. Example: with
        /// ApplyStageFactors off and UseGWStageFactors on, the staged entry is still read.
        /// </summary>
        public MaterialBehaviorTypes MaterialBehaviorAtStage(LORRAVIA.Stage s)
        {
            if (s != null)
            {
                if (this.ApplyStageFactors || this.UseGWStageFactors)
                {
                    if (this.StageFactors.ProjectContainsStage(s))
                    {
                        return this.StageFactors[s].MaterialBehaviorType;
                    }
                }
            }
            return this.Hydraulic.MaterialBehaviorType;
        }

        public double SolidParticleBulkModulus
        {
            get
            {
                return 1E8;
            }
            // The setter updates the backing field that toXML, copyProperties and ConvertToUnit
            // read.
            set
            {
                if (this._solidParticleBulkModulus != value)
                {
                    var oldValue = this._solidParticleBulkModulus;
                    this._solidParticleBulkModulus = value;
                    this.RaisePropertyChanged("SolidParticleBulkModulus", oldValue, value);
                }
            }
        }

        public double SolidParticleUnitWeight
        {
            get
            {
                return this._solidParticleUnitWeight;
            }
            set
            {
                if (this._solidParticleUnitWeight != value)
                {
                    var oldValue = this._solidParticleUnitWeight;
                    this._solidParticleUnitWeight = value;
                    this.RaisePropertyChanged("SolidParticleUnitWeight", oldValue, value);
                }
            }
        }

        public bool DefineUnitWeight
        {
            get
            {
                return this._defineUnitWeight;
            }
            set
            {
                if (this._defineUnitWeight != value)
                {
                    var oldValue = this._defineUnitWeight;
                    this._defineUnitWeight = value;
                    this.RaisePropertyChanged("DefineUnitWeight", oldValue, value);
                }
            }
        }
        #endregion

        #region STRENGTH_REDUCTION

        /// <summary>
        /// Plain flags. restoreDefaults resets both to false, and copyProperties and fromXML write
        /// the fields directly.
        /// </summary>
        public bool UseSSR
        {
            get { return _useSSR; }
            set
            {
                if (_useSSR != value)
                {
                    var oldValue = _useSSR;
                    _useSSR = value;
                    this.RaisePropertyChanged("UseSSR", oldValue, value);
                }
            }
        }

        public bool UseDynamic
        {
            get { return _useDynamic; }
            set
            {
                if (_useDynamic != value)
                {
                    var oldValue = _useDynamic;
                    _useDynamic = value;
                    this.RaisePropertyChanged("UseDynamic", oldValue, value);
                    // Also raises is_unitweight_applicable, which depends on this flag.
                    this.RaisePropertyChanged("is_unitweight_applicable");
                }
            }
        }
        #endregion

        #region DATUM DEPENDENCY
        public Dictionary<DatumDependencyIndex, DatumDependency> DatumDependencyList
        {
            get { return _datumDependencyList; }
            // The setter replaces the dictionary object, so every member reads the new one from
            // then on.
            set { _datumDependencyList = value; }
        }

        /// <summary>
        /// Output as list - html friendly
        /// </summary>
        public List<DatumDependency> DatumDependencyListShort
        {
            // Builds a short display list. Cohesion and friction angle are added only for plastic
            // plain Mohr-Coulomb, Young's modulus only for isotropic stiffness, and its unloading
            // counterpart only when unloading is used.
            get
            {
                List<DatumDependency> datumDependenciesList = new List<DatumDependency>();

                if (_datumDependencyList.Any() == false)
                {
                    // Returning early also avoids the keyed lookups below, which would throw on an
                    // empty dictionary.
                    return datumDependenciesList; // must be zero if the material has not yet been loaded, this nullifies the problem of using it on close
                }

                if (StrengthType == MaterialStrengthType.MOHR_COULOMB)
                {
                    var mohrcoulobm = Strength as MohrCoulombStrength;
                    if(mohrcoulobm.IsPlastic)
                    {
                        datumDependenciesList.Add(_datumDependencyList[DatumDependencyIndex.COHESION]);
                        datumDependenciesList.Add(_datumDependencyList[DatumDependencyIndex.FRICTION_ANGLE]);
                    }
                }

                
                if (StiffnessType == MaterialStiffnessType.ISOTROPIC)
                {
                    datumDependenciesList.Add(_datumDependencyList[DatumDependencyIndex.YOUNGS_MODULUS]);
                    if (Stiffness.UseUnloading)
                    {
                        datumDependenciesList.Add(_datumDependencyList[DatumDependencyIndex.UNLOADING_YOUNGS_MODULUS]);
                    }
                }

                return datumDependenciesList;
            }
        }


        /// <summary>
        /// When the stored entry is not a YoungsModulusDatumDependency, it is replaced with a fresh
        /// non-unloading one, so reading this property can change the dictionary.
        /// </summary>
        public YoungsModulusDatumDependency DatumDependencyYoungModulus
        {
            get
            {
                //create new one if its of the base element type
                if (DatumDependencyList[DatumDependencyIndex.YOUNGS_MODULUS] as YoungsModulusDatumDependency == null)
                {
                    DatumDependencyList[DatumDependencyIndex.YOUNGS_MODULUS] = new YoungsModulusDatumDependency(this, false, false);
                }
                return DatumDependencyList[DatumDependencyIndex.YOUNGS_MODULUS] as YoungsModulusDatumDependency;
            }
            set
            {
                DatumDependencyList[DatumDependencyIndex.YOUNGS_MODULUS] = value;
            }
        }

        /// <summary>
        /// Same replace-on-read rule for the unloading entry, created with the unloading flag true.
        /// </summary>
        public YoungsModulusDatumDependency DatumDependencyUnloadingYoungsModulus
        {
            get
            {
                //create new one if its of the base element type
                if (DatumDependencyList[DatumDependencyIndex.UNLOADING_YOUNGS_MODULUS] as YoungsModulusDatumDependency == null)
                {
                    DatumDependencyList[DatumDependencyIndex.UNLOADING_YOUNGS_MODULUS] = new YoungsModulusDatumDependency(this, true, false);
                }
                return DatumDependencyList[DatumDependencyIndex.UNLOADING_YOUNGS_MODULUS] as YoungsModulusDatumDependency;
            }
            set
            {
                DatumDependencyList[DatumDependencyIndex.UNLOADING_YOUNGS_MODULUS] = value;
            }
        }

        /// <summary>
        /// If any datum dependencies are in use (Youngs Modulus, Cohesion, Friction Angle)
        /// </summary>
        /// <returns></returns>
        public bool IsAnyDatumDependencyInUse()
        {
            // DatumDependencyListShort always returns a list, so this checks the dependencies
            // shown there; entries it omits are not considered.
            if(this.DatumDependencyListShort != null)
                return this.DatumDependencyListShort.Any(d => d.inuse == true);
            return false;
        }

        /// <summary>
        /// Called last by restoreDefaults. It creates fresh objects for all four keys and then
        /// resets each one to the defaults in the given units.
        /// </summary>
        public void resetDatumDependency(LORRAVIA.Units units)
        {
            //add new objects to override geneic one
            _datumDependencyList[DatumDependencyIndex.YOUNGS_MODULUS]  = new YoungsModulusDatumDependency(this, false, false);
            _datumDependencyList[DatumDependencyIndex.COHESION]        = new CohesionDatumDependency(this);
            _datumDependencyList[DatumDependencyIndex.FRICTION_ANGLE]  = new FrictionAngleDatumDependency(this);
            _datumDependencyList[DatumDependencyIndex.UNLOADING_YOUNGS_MODULUS] = new YoungsModulusDatumDependency(this, true, false);

            //this sets the default for my material datum dependency objects in question
            foreach (KeyValuePair<DatumDependencyIndex, DatumDependency> p in _datumDependencyList)
            {
                p.Value.restoreDefault(units);
            }
            
            //no need to update young's modulus here, this will be done when defaults are restored to the entire material
        }

        public void remove_reference_to_water(string id_to_kill)
        {
            // A matching reference is replaced with a new default PhreaticCondition; any other
            // phreatic reference is kept.
            if (this.Hydraulic.Phreatic.UID == id_to_kill)
            {
                this.Hydraulic.Phreatic = new PhreaticCondition();
            }
        }

        #endregion
        #region PROPERTY TREE

        /// <summary>
        /// Builds the tree representation of this material for the property explorer to use.
        /// </summary>
        /// <returns></returns>
        public LORRAVIA.RFCPropertyTree buildTree(LORRAVIA.IStagedProject proj)
        {
            // Build a new tree base tested on object of this type.
            var tree = new LORRAVIA.RFCPropertyTree(this);

            // Build and add root and nodes/sub trees

            // Display Name and Colour first
            tree.AddNodeToRoot(nameof(Name), new LORRAVIA.RFCPropertyFilter(LORRAVIA.eRFCPropertyTreeFilters.NONE, LORRAVIA.eRFCPropertyTreeFilters.NONE));
            tree.AddNodeToRoot(nameof(Colour), new LORRAVIA.RFCPropertyFilter(LORRAVIA.eRFCPropertyTreeFilters.NONE, LORRAVIA.eRFCPropertyTreeFilters.NONE));

            // Then initial conditions
            tree.AddSubTreeToRoot(this.InitialConditions.buildTree(proj));

            // Strength Properties
            tree.AddNodeToRoot(nameof(StrengthType), LORRAVIA.eRFCPropertyTreeFilters.NONE);
            // Strength and stiffness subtrees come from the active entries, so the tree follows
            // the current type choice.
            tree.AddSubTreeToRoot(this.Strength.buildTree(proj));

            // Stiffness Properties
            tree.AddNodeToRoot(nameof(StiffnessType), LORRAVIA.eRFCPropertyTreeFilters.NONE);
            tree.AddSubTreeToRoot(this.Stiffness.buildTree(proj));

            tree.AddSubTreeToRoot(this.Hydraulic.buildTree(proj));

            return tree;
        }

        public void NotifyOfChange(string propertyName)
        {
            // Raises a change for whatever property name is given, with no check that the name
            // exists.
            this.RaisePropertyChanged(propertyName);
        }

        #endregion

        #region BLOCK MODEL

        public bool IsBlockModel
        {
            // True for MASTER and CHILD.
            get => this.BlockType != BlockModelType.NONE;
        }

        public void SetBlockModelType(BlockModelType b)
        {
            // Any type but MASTER clears the file name.
            this.BlockType = b;

            if (this.BlockType != BlockModelType.MASTER)
                this.BlockModelFileName = "";
        }

        public void SetAsBlockModelMasterMaterial()
        {
            this.BlockType = BlockModelType.MASTER;
            // Goes through the StrengthType setter, so the hydraulic flags and notifications
            // update; the Mohr-Coulomb strength is then made non-plastic.
            this.StrengthType = MaterialStrengthType.MOHR_COULOMB;
            this.Strength.IsPlastic = false;
        }

        public void SetBlockModelFileLocation(string file_loc)
        {
            // Calls on materials that are not MASTER are ignored silently.
            if (this.BlockType != BlockModelType.MASTER)
                return;

            this.BlockModelFileName = file_loc;
        }

        // Block Model Functionality, set when building B. Model and Initial Stress
        // Used to check for interim block model values
        public BlockModel.BlockModelFunctionData BlockModelInterim { get; private set; } 

        // Whenever Block Model C++ is updated, this will be run, each material needs to update its block model parameters
        public void SetInterimBlockModel(BlockModel.BlockModelFunctionData bm)
        {
            // Stores the data first, then refreshes the initial conditions, the Mohr-Coulomb and
            // generalized Hoek-Brown strengths and the isotropic stiffness. No other model is
            // refreshed.
            this.BlockModelInterim = bm;

            _initialConditions.RefreshBMParameters();
            MohrCoulombStrength mcs = _strengths[MaterialStrengthType.MOHR_COULOMB] as MohrCoulombStrength;
            if(mcs != null) mcs.RefreshBMParameters();

            GeneralizedHoekBrownStrength ghbs = _strengths[MaterialStrengthType.GENERALIZED_HOEK_BROWN] as GeneralizedHoekBrownStrength;
            if (ghbs != null) ghbs.RefreshBMParameters();

            IsotropicStiffness isos = _stiffnesses[MaterialStiffnessType.ISOTROPIC] as IsotropicStiffness;
            if (isos != null) isos.RefreshBMParameters();
        }

        /// <summary>
        /// Counterpart for the same three models. It leaves BlockModelInterim set;
        /// ClearInterimBlockModel clears that separately.
        /// </summary>
        public void UnuseBlockModelParameters()
        {
            MohrCoulombStrength mcs = _strengths[MaterialStrengthType.MOHR_COULOMB] as MohrCoulombStrength;
            if (mcs != null) mcs.UnuseBMParameters();

            GeneralizedHoekBrownStrength ghbs = _strengths[MaterialStrengthType.GENERALIZED_HOEK_BROWN] as GeneralizedHoekBrownStrength;
            if (ghbs != null) ghbs.UnuseBMParameters();

            IsotropicStiffness isos = _stiffnesses[MaterialStiffnessType.ISOTROPIC] as IsotropicStiffness;
            if (isos != null) isos.UnuseBMParameters();
        }

        public void ClearInterimBlockModel()
        {
            this.BlockModelInterim = null;
        }

        public override void copyPropertyDataFrom(PropertyData other)
        {
            // The base copy runs first. Block model settings are copied only when the source is a
            // MaterialData, so other sources get only the base copy.
            base.copyPropertyDataFrom(other);

            MaterialData otherMat = other as MaterialData;
            if (otherMat != null)
            {
                this.BlockType = otherMat.BlockType;
                this.BlockModelFileName = otherMat.BlockModelFileName;
            }
        }

        #endregion
    }
}
