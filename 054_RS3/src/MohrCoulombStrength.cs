/*
 * Holds the Mohr-Coulomb strength settings of one material: peak and residual cohesion, friction
 * angle and tensile strength, a dilation angle, and the unsaturated-zone options. Each of the six
 * strength values lives in a block-model parameter object that either carries a typed value or is
 * filled per material from block-model data. The peak setters copy into the matching residual
 * while the material is elastic or residual is tied to peak. IsPlastic decides what the residual
 * getters, the property tree and the negative pore-pressure flags report. Values move in and out
 * through cloning, XML, unit conversion and restoreDefaults, and many unsaturated settings are
 * forwarded to the base class's UnsaturatedSoil object.
 */
using System;
using System.ComponentModel;
using System.Linq;
using LORRAVIA;
using LORRAVIA.PropertyDefinitions;
using BlockModel;

// Settings for Mohr-Coulomb material strength:

namespace RS3
{
    /// <summary>
    /// The Mohr-Coulomb material strength.
    /// </summary>
    public class MohrCoulombStrength : MaterialStrength, INumericPerMaterialQueryable
    {
        #region Constants

        /// <summary>
        /// Passed as the decimal-place argument of every convert_pressure call in this class, for
        /// the cohesion and tensile strength defaults.
        /// </summary>
        private const int NUM_DECIMAL_PLACES_IN_CONVERT = 1;
        /// <summary>
        /// Default peak and residual friction angle; it is used as is, with no unit conversion, in
        /// restoreDefaults, the initializers, ResetToDefaultNumeric and as the fallback when a
        /// friction angle block-model query is invalid.
        /// </summary>
        private const double FRICTION_ANGLE_DEFAULT_VALUE = 35;
        /// <summary>
        /// Backing field for setResidualToPeak; the peak value setters read it directly to decide
        /// whether the residual follows the peak.
        /// </summary>
        private bool _setRtoP;

        /// <summary>
        /// Tensile strength default; unlike the friction angle it still goes through
        /// convert_pressure before it is stored.
        /// </summary>
        private const double TENSILE_STRENGTH_DEFAULT_VALUE = 0;
        /// <summary>
        /// Each of the six BlockModelMetaDataParameter fields holds one strength value plus its
        /// block-model switches. InitBMParameters creates them and RefreshBMParameters replaces all
        /// of them with new objects, so nothing should hold on to a reference to one.
        /// </summary>
        private BlockModelMetaDataParameter _tensileStrengthBMParameter;
        private BlockModelMetaDataParameter _frictionAngleBMParameter;
        private BlockModelMetaDataParameter _cohesionBMParameter;

        /// <summary>
        /// Backing field for IsJointed; fromXML writes it directly, so loading raises no change
        /// event.
        /// </summary>
        private bool _isJointed;
        /// <summary>
        /// Stored dilation angle. The DilationAngle getter hides it behind 0 while the material is
        /// elastic, but toXML, internal_clone and DilationAngleAtStage use the stored value.
        /// </summary>
        protected double _dilationAngle;

        private BlockModelMetaDataParameter _residualFrictionAngleBMParameter;

        /// <summary>
        /// UseLargeDefaults on the Units picks which of the two cohesion defaults applies; the
        /// choice then goes through convert_pressure, as in restoreDefaults, the cohesion
        /// initializers and GetDefaultCohesionValue.
        /// </summary>
        private const double COHESION_LARGE_DEFAULT_VALUE = 10.5;
        private const double COHESION_SMALL_DEFAULT_VALUE = 0.0105;
        private BlockModelMetaDataParameter _residualCohesionBMParameter;

        private const double RESIDUAL_TENSILTE_STRENGTH_DEFAULT_VALUE = 0;
        private BlockModelMetaDataParameter _residualTensileStrengthBMParameter;

        /// <summary>
        /// The phi-b angle and air entry value are kept in this object, unlike the settings
        /// forwarded to UnsaturatedSoil further down; both are scaled by stage factors in their
        /// AtStage methods.
        /// </summary>
        private double _unsaturatedShearStrengthPhiB;
        private double _unsaturatedShearStrengthAirEntry;
        /// <summary>
        /// Backing fields for the behaviour and equation choices. restoreDefaults, fromXML and
        /// internal_clone assign them directly, which skips the hydraulic-flag refresh that the
        /// MCUnsaturatedBehavior setter performs.
        /// </summary>
        private MCUnsaturatedBehaviorType _unsaturatedBehavior;
        private UnsaturatedShearStrengthType _unsaturatedShearStrength;

        #endregion Constants

        #region Construction

        /// <summary>
        /// The base constructor stores the material first, which InitBMParameters then reads; the
        /// material must already belong to a staged project, because its units are requested at
        /// once.
        /// </summary>
        public MohrCoulombStrength(MaterialData m) : base(m)
        {
            // DisableBMParameters is virtual and is read during this call, so a derived override
            // runs before the derived constructor body and must not depend on state set there.
            InitBMParameters();
        }
        #endregion Construction

        //Note: values are cloned from specifc values in later class since they are initialized there
        public override MaterialStrength internal_clone(MaterialData m)
        {
            // The initializer runs in the listed order: the peak setters run with the copy's own
            // IsPlastic and a _setRtoP still false, then _setRtoP and _dilationAngle are written.
            // The nested { UseBlockModelParameterMeta = ... } forms set properties on the
            // parameter objects the copy's constructor already built; they do not replace them.
            MohrCoulombStrength copy = new MohrCoulombStrength(m)
            {
                TensileStrengthValue = this.TensileStrengthValue,
                _tensileStrengthBMParameter = { UseBlockModelParameterMeta = _tensileStrengthBMParameter.UseBlockModelParameterMeta },

                FrictionAngleValue = this.FrictionAngleValue,
                _frictionAngleBMParameter = { UseBlockModelParameterMeta = _frictionAngleBMParameter.UseBlockModelParameterMeta, DisableBlockModelParameter = _frictionAngleBMParameter.DisableBlockModelParameter },

                CohesionValue = this.CohesionValue,
                _cohesionBMParameter = { UseBlockModelParameterMeta = _cohesionBMParameter.UseBlockModelParameterMeta },

                _setRtoP = this.setResidualToPeak,
                _dilationAngle = this._dilationAngle
            };

            // Residuals are copied after the peaks because the peak setters above may already have
            // written peak values into the residuals of an elastic copy; these SetValue calls
            // restore the source's own residuals.
            copy._residualFrictionAngleBMParameter.SetValue(_residualFrictionAngleBMParameter.GetValue(), false);
            copy._residualFrictionAngleBMParameter.UseBlockModelParameterMeta = _residualFrictionAngleBMParameter.UseBlockModelParameterMeta;
            copy._residualFrictionAngleBMParameter.DisableBlockModelParameter = _residualFrictionAngleBMParameter.DisableBlockModelParameter;

            copy._residualCohesionBMParameter.SetValue(_residualCohesionBMParameter.GetValue(), false);
            copy._residualCohesionBMParameter.UseBlockModelParameterMeta = _residualCohesionBMParameter.UseBlockModelParameterMeta;

            copy._residualTensileStrengthBMParameter.SetValue(_residualTensileStrengthBMParameter.GetValue(), false);
            copy._residualTensileStrengthBMParameter.UseBlockModelParameterMeta = _residualTensileStrengthBMParameter.UseBlockModelParameterMeta;

            // The two enums are copied into the fields, so the copy's MCUnsaturatedBehavior setter
            // and its change to the hydraulic flags do not run.
            copy.UnsaturatedShearStrengthPhiB = this.UnsaturatedShearStrengthPhiB;
            copy.UnsaturatedShearStrengthAirEntry = this.UnsaturatedShearStrengthAirEntry;
            copy._unsaturatedBehavior = this.MCUnsaturatedBehavior;
            copy._unsaturatedShearStrength = this.UnsaturatedShearStrength;

            // These go through the forwarding properties into the copy's UnsaturatedSoil. The
            // UseMaxNegPWP and UseCutOff setters also set their Enable flags, and the explicit
            // Enable copies that follow each of them then set the source's values.
            copy.SingleEffectiveStress = this.SingleEffectiveStress;
            copy.UseMaxNegPWPUnsaturatedShearStrength = this.UseMaxNegPWPUnsaturatedShearStrength;
            copy.MaxNegPWPUnsaturatedShearStrength = this.MaxNegPWPUnsaturatedShearStrength;
            copy.EnableMaxNegPWPUnsaturatedShearStrength = this.EnableMaxNegPWPUnsaturatedShearStrength;
            copy.UseCutOff = this.UseCutOff;
            copy.CutOff = this.CutOff;
            copy.EnableCutOff = this.EnableCutOff;
            copy.Alpha = this.Alpha;
            copy.AirEntrySuction = this.AirEntrySuction;
            copy.CriticalSuction = this.CriticalSuction;
            copy.MaterialParameter = this.MaterialParameter;
            copy.TabularValue = this.TabularValue;

            return copy;
        }

        /// <summary>
        /// Initialize Block Model parameters 
        /// </summary>
        private void InitBMParameters()
        {
            //needed to avoid crashes that sometimes happen when savemanager clones the project
            MaterialData localMaterial = this.material;

            // Units are read once and handed to the initializers, which use them to convert the
            // cohesion and tensile strength defaults.
            Units uts = localMaterial.StagedProject.GetUnits();

            // Each parameter receives GetBMFunctionData as a delegate, and its initializer also
            // calls it at once, so the existence check of each parameter is bound to the
            // block-model data present at this moment.
            _cohesionBMParameter = MohrCoulombStrength.InitCohesionBMParameter(GetBMFunctionData, uts, localMaterial, this.DisableBMParameters);
            _residualCohesionBMParameter = MohrCoulombStrength.InitResidualCohesionBMParameter(GetBMFunctionData, uts, localMaterial, this.DisableBMParameters);

            _frictionAngleBMParameter = MohrCoulombStrength.InitFrictionAngleBMParameter(GetBMFunctionData, uts, localMaterial, this.DisableBMParameters);
            _residualFrictionAngleBMParameter = MohrCoulombStrength.InitResidualFrictionAngleBMParameter(GetBMFunctionData, uts, localMaterial, this.DisableBMParameters);

            _tensileStrengthBMParameter = MohrCoulombStrength.InitTensileStrengthBMParameter(GetBMFunctionData, uts, localMaterial, this.DisableBMParameters);
            _residualTensileStrengthBMParameter = MohrCoulombStrength.InitResidualTensileStrengthBMParameter(GetBMFunctionData, material.StagedProject.GetUnits(), localMaterial, this.DisableBMParameters);
        }

        /// <summary>
        /// This property is overridden in child classes to disable BM parameters for child classes for specific purposes among
        /// Deformation material tabs, like Hoek-Brown. It defaults to false, since this will not happen in the base class.
        /// </summary>
        protected virtual bool DisableBMParameters { get { return false; } }

        /// <summary>
        /// Peak Mohr-Coulomb shear strength law as a TeX-style string: shear strength equals
        /// effective cohesion plus effective normal stress times the tangent of the effective
        /// friction angle.
        /// </summary>
        public override string Formula
        {
            get
            { return @"\tau = c' + \sigma'_{n} \tan{\phi'}"; }
        }

        /// <summary>
        /// Resets every setting to its default in the given units. For example, with
        /// UseLargeDefaults set, cohesion is 10.5 passed through convert_pressure with one decimal
        /// place. Each residual is set explicitly next to its peak, because a peak setter only
        /// mirrors into the residual while elastic or tied to peak, and for cohesion IsPlastic has
        /// not been cleared yet.
        /// </summary>
        public override void restoreDefaults(Units units)
        {
            double newCohesionValue = units.convert_pressure(units.UseLargeDefaults ? COHESION_LARGE_DEFAULT_VALUE : COHESION_SMALL_DEFAULT_VALUE, NUM_DECIMAL_PLACES_IN_CONVERT);
            CohesionValue = newCohesionValue;
            _residualCohesionBMParameter.SetValue(newCohesionValue, false);

            // If the material was plastic, clearing IsPlastic runs its setter, which refreshes the
            // hydraulic max negative pore-pressure flags through UnsaturatedSoil and raises change
            // events for the residual properties.
            IsPlastic = false;
            setResidualToPeak = false;

            double newTensileStrengthValue = units.convert_pressure(TENSILE_STRENGTH_DEFAULT_VALUE, NUM_DECIMAL_PLACES_IN_CONVERT);
            TensileStrengthValue = newTensileStrengthValue;
            _residualTensileStrengthBMParameter.SetValue(newTensileStrengthValue, false);

            FrictionAngleValue = FRICTION_ANGLE_DEFAULT_VALUE;
            _residualFrictionAngleBMParameter.SetValue(FRICTION_ANGLE_DEFAULT_VALUE, false);
            // Written to the field, so no DilationAngle change event is raised here.
            _dilationAngle = 0;

            IsJointed = false;
            UnsaturatedShearStrengthPhiB = 0;
            UnsaturatedShearStrengthAirEntry = 0;
            // Field writes: no change events and no hydraulic-flag refresh from the
            // MCUnsaturatedBehavior setter.
            _unsaturatedBehavior = MCUnsaturatedBehaviorType.NONE;
            _unsaturatedShearStrength = UnsaturatedShearStrengthType.FREDLUND;

            SingleEffectiveStress = SingleEffectiveStressType.BISHOP;
            UseMaxNegPWPUnsaturatedShearStrength = false;
            MaxNegPWPUnsaturatedShearStrength = 0;
            // Keeps the max negative pore-pressure value input disabled in step with its use flag,
            // which was just cleared.
            EnableMaxNegPWPUnsaturatedShearStrength = UseMaxNegPWPUnsaturatedShearStrength;

            UseCutOff = false;
            CutOff = 0;
            EnableCutOff = false;

            Alpha = 0;

            AirEntrySuction = 0;
            CriticalSuction = 0;
            MaterialParameter = 0;

            TabularValue = SingleEffectiveStressTabularDataType.SUCTION;
        }
        #region UseBlockModelSettings

        /// <summary>
        /// If set to true then use the block model data
        /// </summary>
        public bool UseBlockModelTensileStrength
        {
            // The Use and Exist properties in this region forward to the parameter objects: Use is
            // the user's choice to take the value from the block model, Exist reports whether
            // block-model data for that data type is present, and UnuseBMParameters clears every
            // Use flag.
            get { return _tensileStrengthBMParameter.UseBlockModelParameterMeta; }
            set { _tensileStrengthBMParameter.UseBlockModelParameterMeta = value; }
        }

        /// <summary>
        /// Returns true if the block model source exists
        /// </summary>
        public bool TensileStrengthBlockModelParameterExist { get { return _tensileStrengthBMParameter.BlockModelParameterExist; } }

        /// <summary>
        /// If set to true then use the block model data
        /// </summary>
        public bool UseBlockModelFrictionAngle
        {
            get { return _frictionAngleBMParameter.UseBlockModelParameterMeta; }
            set { _frictionAngleBMParameter.UseBlockModelParameterMeta = value; }
        }

        /// <summary>
        /// Returns true if the block model source exists
        /// </summary>
        public bool FrictionAngleBlockModelParameterExist { get { return _frictionAngleBMParameter.BlockModelParameterExist; } }

        /// <summary>
        /// If set to true then use the block model data
        /// </summary>
        public bool UseBlockModelCohesion
        {
            get { return _cohesionBMParameter.UseBlockModelParameterMeta; }
            set { _cohesionBMParameter.UseBlockModelParameterMeta = value; }
        }

        /// <summary>
        /// Returns true if the block model source exists
        /// </summary>
        public bool CohesionBlockModelParameterExist { get { return _cohesionBMParameter.BlockModelParameterExist; } }

        /// <summary>
        /// If set to true then use the block model data
        /// </summary>
        public bool UseBlockModelTensileStrengthResidual
        {
            get { return _residualTensileStrengthBMParameter.UseBlockModelParameterMeta; }
            set { _residualTensileStrengthBMParameter.UseBlockModelParameterMeta = value; }
        }

        /// <summary>
        /// Returns true if the block model source exists
        /// </summary>
        public bool TensileStrengthResidualBlockModelParameterExist { get { return _residualTensileStrengthBMParameter.BlockModelParameterExist; } }

        /// <summary>
        /// If set to true then use the block model data
        /// </summary>
        public bool UseBlockModelFrictionAngleResidual
        {
            get { return _residualFrictionAngleBMParameter.UseBlockModelParameterMeta; }
            set { _residualFrictionAngleBMParameter.UseBlockModelParameterMeta = value; }
        }

        /// <summary>
        /// Returns true if the block model source exists
        /// </summary>
        public bool FrictionAngleResidualBlockModelParameterExist { get { return _residualFrictionAngleBMParameter.BlockModelParameterExist; } }

        /// <summary>
        /// If set to true then use the block model data
        /// </summary>
        public bool UseBlockModelCohesionResidual
        {
            get { return _residualCohesionBMParameter.UseBlockModelParameterMeta; }
            set { _residualCohesionBMParameter.UseBlockModelParameterMeta = value; }
        }

        /// <summary>
        /// Returns true if the block model source exists
        /// </summary>
        public bool CohesionResidualBlockModelParameterExist { get { return _residualCohesionBMParameter.BlockModelParameterExist; } }

        /// <summary>
        /// Friction angle and residual friction angle are the only two parameters whose Disable
        /// flag is exposed here, and the only ones whose Disable flag internal_clone copies.
        /// </summary>
        public bool DisableBlockModelFrictionAngleParameter
        {
            get { return _frictionAngleBMParameter.DisableBlockModelParameter; }
            set { _frictionAngleBMParameter.DisableBlockModelParameter = value; }
        }

        public bool DisableBlockModelResidualFrictionAngleParameter
        {
            get { return _residualFrictionAngleBMParameter.DisableBlockModelParameter; }
            set { _residualFrictionAngleBMParameter.DisableBlockModelParameter = value; }
        }

        /// <summary>
        /// These give the same results as TensileStrengthBlockModelParameterExist and
        /// TensileStrengthResidualBlockModelParameterExist.
        /// </summary>
        public bool DoesBlockModelTensileStrengthParameterExist { get { return _tensileStrengthBMParameter.BlockModelParameterExist; } }
        public bool DoesBlockModelResidualTensileStrengthParameterExist { get { return _residualTensileStrengthBMParameter.BlockModelParameterExist; } }

        #endregion UseBlockModelSettings

        #region Sub-tab Build Tree
        /// <summary>
        /// Lists, by property name and in display order, which properties the material dialog
        /// shows; a project that is not an RS3Project gets an empty tree. The residual section
        /// appears only for plastic materials whose stiffness is not Duncan-Chang hyperbolic, and
        /// the unsaturated section depends on IsPlastic and the groundwater method.
        /// </summary>
        public override RFCPropertyTree buildTree(IStagedProject proj)
        {
            var rs3Proj = proj as RS3Project;
            var tree = new RFCPropertyTree(this);

            if (rs3Proj != null)
            {
                tree.AddNodeToRoot("IsPlastic");

                // Peak values
                int peakNode = tree.AddNodeToRoot("Peak Strength");
                tree.AddNodeAsChild(peakNode, "Cohesion");
                tree.AddNodeAsChild(peakNode, "FrictionAngle");
                tree.AddNodeAsChild(peakNode, "TensileStrength");
                if (IsPlastic && this.material.StiffnessType != MaterialStiffnessType.DUNCAN_CHANG_HYPERBOLIC)
                {
                    // When the project's block-model function contains blocks only the read-only
                    // residual-to-peak toggle is offered; fromXML likewise forces
                    // setResidualToPeak to false in that case.
                    if (rs3Proj.PropertyFunctions.BlockModelFunction.ContainsBlocks)
                        tree.AddNodeAsChild(peakNode, "readOnlySetResidualToPeak");
                    else
                        tree.AddNodeAsChild(peakNode, "setResidualToPeak");

                    // Residual strength
                    int residualHeader = tree.AddNodeToRoot("Residual Strength");
                    // With residual tied to peak the read-only residual properties are listed;
                    // their getters copy the current peak values into the residuals as they are
                    // read.
                    if (setResidualToPeak)
                    {
                        tree.AddNodeAsChild(residualHeader, "CohesionResidualReadOnly");
                        tree.AddNodeAsChild(residualHeader, "FrictionAngleResidualReadOnly");
                        tree.AddNodeAsChild(residualHeader, "TensileStrengthResidualReadOnly");
                    }
                    else
                    {
                        tree.AddNodeAsChild(residualHeader, "CohesionResidual");
                        tree.AddNodeAsChild(residualHeader, "FrictionAngleResidual");
                        tree.AddNodeAsChild(residualHeader, "TensileStrengthResidual");
                    }
                    tree.AddNodeAsChild(residualHeader, "DilationAngle");

                    // The strength-reduction toggle is added only when the project's SSR setting
                    // is on and CanSSR allows it.
                    if (rs3Proj.SSRSetting.SRF_is_on && CanSSR())
                    {
                        tree.AddNodeAsChild(residualHeader, "UseSSR");
                    }
                }
                // Elastic materials take their unsaturated settings from the UnsaturatedSoil
                // subtree; plastic materials get the options below, and only when a groundwater
                // method other than GW_NONE is selected.
                if (!IsPlastic)
                {
                    // Unsaturated zone settings
                    tree.AddSubTreeToRoot(this.UnsaturatedSoil.buildTree(proj));
                }
                else // Only show options for empirical methods
                {
                    // Behavior of mohr coulomb materials under negative pore pressures
                    if (rs3Proj.GWSetting.Method != GWMethod.GW_NONE)
                    {
                        int unsatNode = tree.AddNodeToRoot("Unsaturated Zone Calculations");
                        tree.AddNodeAsChild(unsatNode, "MCUnsaturatedBehavior");
                        // The child nodes follow the chosen behaviour and equation: Fredlund shows
                        // phi-b, air entry and the max negative pore-pressure pair, Vanapalli
                        // shows only the air entry value, and NONE shows nothing beyond the
                        // behaviour combo.
                        if (MCUnsaturatedBehavior == MCUnsaturatedBehaviorType.UNSATURATED_SHEAR_STRENGTH)
                        {
                            // Unsaturated shear strength equation options
                            tree.AddNodeAsChild(unsatNode, "UnsaturatedShearStrength");
                            if (this.UnsaturatedShearStrength == UnsaturatedShearStrengthType.FREDLUND)
                            {
                                tree.AddNodeAsChild(unsatNode, "UnsaturatedShearStrengthPhiB");
                                tree.AddNodeAsChild(unsatNode, "UnsaturatedShearStrengthAirEntry");
                                tree.AddNodeAsChild(unsatNode, "UseMaxNegPWPUnsaturatedShearStrength");
                                tree.AddNodeAsChild(unsatNode, "MaxNegPWPUnsaturatedShearStrength");
                            }
                            else if (this.UnsaturatedShearStrength == UnsaturatedShearStrengthType.VANAPALLI)
                            {
                                tree.AddNodeAsChild(unsatNode, "UnsaturatedShearStrengthAirEntry");
                            }
                        }
                        else if (MCUnsaturatedBehavior == MCUnsaturatedBehaviorType.SINGLE_EFFECTIVE_STRESS)
                        {
                            // Unsaturated shear strength equation options
                            tree.AddNodeAsChild(unsatNode, "SingleEffectiveStress");
                            // Each single effective stress equation adds only the inputs it uses:
                            // tabular data type, air entry suction, alpha, critical suction or
                            // material parameter. Any other choice, such as BISHOP, adds none, and
                            // the cutoff pair is listed for every choice.
                            if (this.SingleEffectiveStress == SingleEffectiveStressType.TABULAR)
                            {
                                tree.AddNodeAsChild(unsatNode, "TabularValue");
                            }
                            else if (this.SingleEffectiveStress == SingleEffectiveStressType.KHALILI)
                            {
                                tree.AddNodeAsChild(unsatNode, "AirEntrySuction");
                            }
                            else if (this.SingleEffectiveStress == SingleEffectiveStressType.AITCHISON)
                            {
                                tree.AddNodeAsChild(unsatNode, "Alpha");
                                tree.AddNodeAsChild(unsatNode, "AirEntrySuction");
                            }
                            else if (this.SingleEffectiveStress == SingleEffectiveStressType.KOHGO)
                            {
                                tree.AddNodeAsChild(unsatNode, "AirEntrySuction");
                                tree.AddNodeAsChild(unsatNode, "CriticalSuction");
                                tree.AddNodeAsChild(unsatNode, "MaterialParameter");
                            }

                            tree.AddNodeAsChild(unsatNode, "UseCutOff");
                            tree.AddNodeAsChild(unsatNode, "CutOff");
                        }
                    }
                }
            }


            return tree;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Set residual to peak values if the slope is plastic.
        /// </summary>
        [DisplayProperty("Set Residual Values to Peak Values", "setResidualToPeak")]
        [ResettingProperty()]
        public bool setResidualToPeak
        {
            get { return _setRtoP; }
            // Setting true copies the three peak values into the residuals, but only for a plastic
            // material; setting false leaves the residuals as they are. While true, the peak
            // setters keep the residuals in step with later peak changes.
            set
            {
                _setRtoP = value;
                if (value)
                {
                    if (IsPlastic)
                    {
                        CohesionResidualValue = CohesionValue;
                        FrictionAngleResidualValue = FrictionAngleValue;
                        TensileStrengthResidualValue = TensileStrengthValue;
                    }
                }
            }
        }
        
        /// <summary>
        /// A read-only version of setResidualToPeak used for when ModelFunction BlockModel parameters are present
        /// </summary>
        [DisplayProperty("Set Residual Values to Peak Values", "readOnlySetResidualToPeak")]
        [ReadOnly(true)]
        public bool readOnlySetResidualToPeak
        {
            // Mirrors setResidualToPeak for display only; buildTree lists this one instead when
            // block-model blocks are present.
            get { return setResidualToPeak; }
        }

         /// <summary>
        /// This is overriden in mohr coulomb strength so that when the corresponding property is enabled,
        /// the property's value must be reset when set to false.
        /// </summary>
        public override bool IsPlastic
        {
            get
            {
                return base.IsPlastic;
            }
            set
            {
                // Acts only on a real change. The base value is written first because
                // RefreshUseMaxNegativePWP branches on the new IsPlastic; the events name the
                // dilation and residual properties because their getters return 0 unless the
                // material is plastic.
                if (IsPlastic != value)
                {
                    base.IsPlastic = value;
                    RefreshUseMaxNegativePWP();

                    RaisePropertyChanged("DilationAngle");
                    RaisePropertyChanged("FrictionAngleResidual");
                    RaisePropertyChanged("CohesionResidual");
                    RaisePropertyChanged("TensileStrengthResidual");
                }
            }
        }

        #region Peak Strength

        /// <summary>
        /// Builds the peak tensile strength parameter with the tensile default converted to project
        /// pressure units; a material whose BlockType is CHILD gets the per-material query variant.
        /// </summary>
        private static BlockModelMetaDataParameter InitTensileStrengthBMParameter(BlockModelMetaDataParameter.BMFunctionObtainDelegate obtainer,
                                                                           Units units,
                                                                           MaterialData mat, bool disabled)
        {
            DataTypeNameSet.DataTypeName dataType = RS3BlockModelDataTypeNamesSingleton.Instance.MCTensileStrength;
            return InstantiateBMParameter(mat.BlockType == MaterialData.BlockModelType.CHILD, units.convert_pressure(TENSILE_STRENGTH_DEFAULT_VALUE, NUM_DECIMAL_PLACES_IN_CONVERT),
                                          mat, dataType, obtainer(), obtainer, disabled);
        }

        /// <summary>
        /// Protected storage field of the tensile strength
        /// </summary>
        [BlockModelProperty]
        [DisplayProperty("Peak Tensile Strength", "[0,inf)", Unit.UnitType.PRESSURE, "TensileStrength")]
        public DynamicProperty<double> TensileStrength
        {
            // Source is the typed DynamicProperty behind the value; the setter raises a change
            // carrying the old and new objects only when they differ by !=, the same pattern every
            // Source-backed property here follows.
            get { return _tensileStrengthBMParameter.Source; }
            set
            {
                if (_tensileStrengthBMParameter.Source != value)
                {
                    DynamicProperty<double> old = _tensileStrengthBMParameter.Source;
                    _tensileStrengthBMParameter.Source = value;
                    RaisePropertyChanged("TensileStrength", old, value);
                }
            }
        }
        /// <summary>
        /// Actual value of Tensile Strength
        /// </summary>
        public double TensileStrengthValue
        {
            get
            {
                return _tensileStrengthBMParameter.GetValue();
            }
            set
            {
                // The peak is stored first, then the residual mirrors it while the material is
                // elastic or tied to peak. For example, with IsPlastic false, setting 2 makes both
                // peak and residual 2; with IsPlastic true and _setRtoP false only the peak
                // changes.
                _tensileStrengthBMParameter.SetValue(value, false);
                if (!IsPlastic || _setRtoP)
                    _residualTensileStrengthBMParameter.SetValue(value, false);
            }
        }
        /// <summary>
        /// Tensile Strength at provided stage
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public double TensileStrengthAtStage(Stage s)
        {
            // When IsStaged reports false the plain value is returned; otherwise the stage's
            // MohrCoulomb_TensileStrength factor scales it, so a value of 4 with a factor of 0.5
            // gives 2.
            if (!IsStaged(s))
                return TensileStrengthValue;

            return TensileStrengthValue * material.StageFactors[s].MohrCoulomb_TensileStrength;
        }

        private static BlockModelMetaDataParameter InitFrictionAngleBMParameter(BlockModelMetaDataParameter.BMFunctionObtainDelegate obtainer,
                                                                          Units units,
                                                                          MaterialData mat, bool disabled)
        {
            // The friction angle default goes in unconverted, since angles do not depend on the
            // pressure units.
            DataTypeNameSet.DataTypeName dataType = RS3BlockModelDataTypeNamesSingleton.Instance.Phi;
            return InstantiateBMParameter(mat.BlockType == MaterialData.BlockModelType.CHILD, FRICTION_ANGLE_DEFAULT_VALUE, mat, dataType, obtainer(), obtainer, disabled);
        }

        /// <summary>
        ///  Storage for the Friction angle
        /// </summary>
        [DisplayName(@"Friction Angle")]
        [SearchableProperty(true, isSearchableAsFinalProperty: true)]
        [BlockModelProperty]
        [DisplayProperty("Peak Friction Angle", "[0,90]", Unit.UnitType.ANGLE, "FrictionAngle")]
        public DynamicProperty<double> FrictionAngle
        {
            get { return _frictionAngleBMParameter.Source; }
            set
            {
                if (_frictionAngleBMParameter.Source != value)
                {
                    DynamicProperty<double> old = _frictionAngleBMParameter.Source;
                    _frictionAngleBMParameter.Source = value;
                    RaisePropertyChanged("FrictionAngle", old, value);
                }
            }
        }
        /// <summary>
        /// Actual value of FrictionAngle
        /// </summary>
        [DisplayName(@"Peak Friction Angle")]
        public double FrictionAngleValue
        {
            get
            {
                return _frictionAngleBMParameter.GetValue();
            }
            set
            {
                // Same mirroring rule as TensileStrengthValue: the residual friction angle follows
                // the peak while the material is elastic or _setRtoP is set.
                _frictionAngleBMParameter.SetValue(value, false);
                if (!IsPlastic || _setRtoP)
                    _residualFrictionAngleBMParameter.SetValue(value, false);
            }
        }
        /// <summary>
        /// Friction Angle at provided stage
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public double FrictionAngleAtStage(Stage s)
        {
            if (!IsStaged(s))
                return FrictionAngleValue;

            // Scaled by the stage's friction angle factor, so 35 with a factor of 0.8 gives 28.
            return FrictionAngleValue * material.StageFactors[s].MohrCoulomb_FrictionAngle;
        }

        private static BlockModelMetaDataParameter InitCohesionBMParameter(BlockModelMetaDataParameter.BMFunctionObtainDelegate obtainer, 
                                                                           Units units,
                                                                           MaterialData mat, bool disabled)
        {
            DataTypeNameSet.DataTypeName dataType = RS3BlockModelDataTypeNamesSingleton.Instance.Cohesion;
            // Units pick the large or small cohesion default, and that value is converted with one
            // decimal place; with UseLargeDefaults set it is 10.5 before conversion.
            double defaultCohesion = units.UseLargeDefaults ? COHESION_LARGE_DEFAULT_VALUE : COHESION_SMALL_DEFAULT_VALUE;
            bool isperQuery = mat.BlockType == MaterialData.BlockModelType.CHILD;
            return InstantiateBMParameter(isperQuery, units.convert_pressure(defaultCohesion, NUM_DECIMAL_PLACES_IN_CONVERT), mat, dataType, obtainer(), obtainer, disabled);
        }

        /// <summary>
        /// Storage for the Cohesion
        /// </summary>
        [SearchableProperty(true, isSearchableAsFinalProperty: true)]
        [BlockModelProperty]
        [DisplayProperty("Peak Cohesion", "[0,inf)", Unit.UnitType.PRESSURE, "Cohesion")]
        public DynamicProperty<double> Cohesion
        {
            get { return _cohesionBMParameter.Source; }
            set
            {
                if (_cohesionBMParameter.Source != value)
                {
                    DynamicProperty<double> old = _cohesionBMParameter.Source;
                    _cohesionBMParameter.Source = value;
                    RaisePropertyChanged("Cohesion", old, value);
                }
            }
        }
        /// <summary>
        /// Cohesion as a plain number read from and written to the parameter object; the
        /// block-model query and unit conversion write through this setter, so the residual
        /// mirroring rule applies to them as well.
        /// </summary>
        public double CohesionValue
        {
            get
            {
                return _cohesionBMParameter.GetValue();
            }
            set
            {
                _cohesionBMParameter.SetValue(value, false);
                //The residual cohesion follows this value when the material is not plastic or residual is set to peak
                if (!IsPlastic || _setRtoP)
                    _residualCohesionBMParameter.SetValue(value, false);
            }
        }
        /// <summary>
        /// Cohesion at provided stage
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public double CohesionAtStage(Stage s)
        {
            if (!IsStaged(s))
                return CohesionValue;

            // Scaled by the stage's cohesion factor; for example 10 with a factor of 1.2 gives 12.
            return CohesionValue * material.StageFactors[s].MohrCoulomb_Cohesion;
        }

        [DisplayProperty("Jointed Material", "IsJointed")]
        [ResettingProperty()]
        public bool IsJointed
        {
            get
            { return _isJointed; }
            set
            {
                // Raises a change only on a real change; the value has no effect on the other
                // strength values in this class.
                if(_isJointed != value)
                {
                    bool old = _isJointed;
                    _isJointed = value;
                    RaisePropertyChanged("IsJointed", old, value);
                }
            }
        }
        #endregion Peak Strength

        #region Residual Strength

        /// <summary>
        /// Dilation angle of the slope.
        /// </summary>
        [DisplayName(@"Dilation Angle")]
        [DisplayProperty("Dilation Angle", "[0,FrictionAngleResidualValue]", Unit.UnitType.ANGLE, "DilationAngle")]
        [SearchableProperty(true, isSearchableAsFinalProperty: true)]
        public double DilationAngle
        {
            get
            {
                // Reports 0 for an elastic material whatever is stored, so turning IsPlastic back
                // on shows the earlier value again. The setter stores the value whether or not the
                // material is plastic.
                double value = 0;
                if (IsPlastic)
                {
                    value = this._dilationAngle;
                }
                return value;
            }
            set
            {
                if (value != this._dilationAngle)
                {
                    double old = this._dilationAngle;
                    this._dilationAngle = value;
                    RaisePropertyChanged("DilationAngle", old, value);
                }
            }
        }
        /// <summary>
        /// Dilation angle at provided stage
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public double DilationAngleAtStage(Stage s)
        {
            // Uses the stored field, so unlike the DilationAngle getter it does not report 0 for
            // an elastic material; staging scales it by the MohrCoulomb_DilationAngle factor.
            if (!IsStaged(s))
                return _dilationAngle;

            return _dilationAngle * material.StageFactors[s].MohrCoulomb_DilationAngle;
        }

        private static BlockModelMetaDataParameter InitResidualFrictionAngleBMParameter(BlockModelMetaDataParameter.BMFunctionObtainDelegate obtainer,
                                                                           Units units,
                                                                           MaterialData mat, bool disabled)
        {
            DataTypeNameSet.DataTypeName dataType = RS3BlockModelDataTypeNamesSingleton.Instance.MCResidualPhi;
            return InstantiateBMParameter(mat.BlockType == MaterialData.BlockModelType.CHILD, FRICTION_ANGLE_DEFAULT_VALUE, mat, dataType, obtainer(), obtainer, disabled);
        }

        /// <summary>
        ///  Storage for the Friction angle
        /// </summary>
        [BlockModelProperty]
        [DisplayProperty("Residual Friction Angle", "[0,90]", Unit.UnitType.ANGLE, "FrictionAngleResidual")]
        public DynamicProperty<double> FrictionAngleResidual
        {
            get { return _residualFrictionAngleBMParameter.Source; }
            set
            {
                if (_residualFrictionAngleBMParameter.Source != value)
                {
                    DynamicProperty<double> old = _residualFrictionAngleBMParameter.Source;
                    _residualFrictionAngleBMParameter.Source = value;
                    RaisePropertyChanged("FrictionAngleResidual", old, value);
                }
            }
        }
        /// <summary>
        /// Actual value of FrictionAngle
        /// </summary>
        public double FrictionAngleResidualValue
        {
            get
            {
                // An elastic material, or a missing parameter object, reports a residual friction
                // angle of 0.
                if (IsPlastic == false || _residualFrictionAngleBMParameter == null)
                    return 0.0;
                else
                    return _residualFrictionAngleBMParameter.GetValue();
            }
            set
            {
                // The comparison goes through the getter, so while elastic the stored value is
                // read as 0: assigning 0 then writes nothing, while any other value is stored.
                if (value != FrictionAngleResidualValue)
                {
                    _residualFrictionAngleBMParameter.SetValue(value, false);
                }
            }
        }
        /// <summary>
        /// Residual Friction Angle at provided stage
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public double FrictionAngleResidualAtStage(Stage s)
        {
            if (!IsStaged(s))
                return FrictionAngleResidualValue;

            return FrictionAngleResidualValue * material.StageFactors[s].MohrCoulomb_FrictionAngleResidual;
        }

        private static BlockModelMetaDataParameter InitResidualCohesionBMParameter(BlockModelMetaDataParameter.BMFunctionObtainDelegate obtainer,
                                                                            Units units,
                                                                            MaterialData mat, bool disabled)
        {
            DataTypeNameSet.DataTypeName dataType = RS3BlockModelDataTypeNamesSingleton.Instance.MCResidualCohesion;
            // The residual cohesion default is chosen and converted the same way as the peak
            // cohesion default.
            double defaultCohesion = units.UseLargeDefaults ? COHESION_LARGE_DEFAULT_VALUE : COHESION_SMALL_DEFAULT_VALUE;
            return InstantiateBMParameter(mat.BlockType == MaterialData.BlockModelType.CHILD, units.convert_pressure(defaultCohesion, NUM_DECIMAL_PLACES_IN_CONVERT),
                                          mat, dataType, obtainer(), obtainer, disabled);
        }
        /// <summary>
        /// Storage for the Cohesion
        /// </summary>
        [BlockModelProperty]
        [DisplayProperty("Residual Cohesion", "[0,inf)", Unit.UnitType.PRESSURE, "CohesionResidual")]
        public DynamicProperty<double> CohesionResidual
        {
            get { return _residualCohesionBMParameter.Source; }
            set
            {
                if (this._residualCohesionBMParameter == null) // this is needed for Solo Mode undo
                {
                    // Rebuilt with the project's current units and this class's block-model
                    // delegate, exactly as InitBMParameters builds it.
                    _residualCohesionBMParameter = MohrCoulombStrength.InitResidualCohesionBMParameter(GetBMFunctionData, material.StagedProject.GetUnits(), this.material, this.DisableBMParameters);
                }

                if (this._residualCohesionBMParameter.Source != value)
                {
                    DynamicProperty<double> old = _residualCohesionBMParameter.Source;
                    _residualCohesionBMParameter.Source = value;
                    RaisePropertyChanged("CohesionResidual", old, value);
                }
            }
        }
        public double CohesionResidualValue
        {
            get
            {
                // Same rule as the residual friction angle: 0 for an elastic material or a missing
                // parameter; the setter compares against this getter before writing.
                if (IsPlastic == false || _residualCohesionBMParameter == null)
                    return 0.0;
                else
                    return _residualCohesionBMParameter.GetValue();
            }
            set
            {
                if (value != CohesionResidualValue)
                {
                    _residualCohesionBMParameter.SetValue(value, false);
                }
            }
        }
        /// <summary>
        /// Residual Cohesion at provided stage
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public double CohesionResidualAtStage(Stage s)
        {
            if (!IsStaged(s))
                return CohesionResidualValue;

            return CohesionResidualValue * material.StageFactors[s].MohrCoulomb_CohesionResidual;
        }

        private static BlockModelMetaDataParameter InitResidualTensileStrengthBMParameter(BlockModelMetaDataParameter.BMFunctionObtainDelegate obtainer,
                                                                                   Units units,
                                                                                   MaterialData mat, bool disabled)
        {
            DataTypeNameSet.DataTypeName dataType = RS3BlockModelDataTypeNamesSingleton.Instance.MCResidualTensileStrength;
            // The residual tensile default is the literal 0.0 and is passed without unit
            // conversion.
            return InstantiateBMParameter(mat.BlockType == MaterialData.BlockModelType.CHILD, 0.0, mat, dataType, obtainer(), obtainer, disabled);
        }
        /// <summary>
        /// Protected storage field of the  residual tensile strength
        /// </summary>
        [BlockModelProperty]
        [DisplayProperty("Residual Tensile Strength", "[0,inf)", Unit.UnitType.PRESSURE, "TensileStrengthResidual")]
        public DynamicProperty<double> TensileStrengthResidual
        {
            get { return _residualTensileStrengthBMParameter.Source; }
            set
            {
                 if (_residualTensileStrengthBMParameter.Source != value)
                {
                    DynamicProperty<double> old = _residualTensileStrengthBMParameter.Source;
                    _residualTensileStrengthBMParameter.Source = value;
                    RaisePropertyChanged("TensileStrengthResidual", old, value);
                }
            }
        }
        public double TensileStrengthResidualValue
        {
            get
            {
                if (IsPlastic == false || _residualTensileStrengthBMParameter == null)
                    return 0.0;
                else
                    return _residualTensileStrengthBMParameter.GetValue();
            }
            set
            {
                if (value != TensileStrengthResidualValue)
                {
                    _residualTensileStrengthBMParameter.SetValue(value, false);
                }
            }
        }
        /// <summary>
        /// Residual Tensile Strength at provided stage
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public double TensileStrengthResidualAtStage(Stage s)
        {
            if (!IsStaged(s))
                return TensileStrengthResidualValue;

            return TensileStrengthResidualValue * material.StageFactors[s].MohrCoulomb_TensileStrengthResidual;
        }

        /// <summary>
        /// Creates a Block Model parameter, queried per material when requested
        /// </summary>
        /// <param name="isPerMaterialQuery"></param>
        /// <param name="defaultValue"></param>
        /// <param name="matData"></param>
        /// <param name="dt"></param>
        /// <param name="funcData"></param>
        /// <param name="functionObtainer"></param>
        /// <param name="disabled"></param>
        /// <returns></returns>
        private static BlockModelMetaDataParameter InstantiateBMParameter(bool isPerMaterialQuery, double defaultValue, MaterialData matData, DataTypeNameSet.DataTypeName dt,
                                                                          BlockModelFunctionData funcData,
                                                                          BlockModelMetaDataParameter.BMFunctionObtainDelegate functionObtainer,
                                                                           bool disabled)
        {
            // Both variants get the data type's name, an existence check and the default value.
            // The existence lambda captures funcData, the block-model data fetched when the
            // parameter was built, while functionObtainer is handed over for later use. The
            // per-material variant also receives the material and the Material data type name.
            if (!isPerMaterialQuery)
            { 
                return new BlockModelMetaDataParameter(dt.Name, dt, (b) => BlockModelHelperFunctions.BlockModelParametersExist(funcData, dt, b),
                                                       defaultValue, functionObtainer, disabled); 
            }
            else
            {
                return new PerMaterialQueryBlockModelMetaDataParameter(dt.Name, dt, (b) => BlockModelHelperFunctions.BlockModelParametersExist(funcData, dt, b),
                                                       defaultValue, functionObtainer, 
                                                       matData, RS3BlockModelDataTypeNamesSingleton.Instance.Material,
                                                       disabled);
            }
        }

        /// <summary>
        /// A read-only cohesion residual property for when the Set residual strength values to the peak values is set to true.
        /// </summary>
        [DisplayProperty("Residual Cohesion (set from peak)", "[0,inf)", Unit.UnitType.PRESSURE, "CohesionResidualReadOnly")]
        [ReadOnly(true)]
        public double CohesionResidualReadOnly
        {
            get
            {
                // Reading this property writes: when residual is tied to peak it first copies the
                // peak into the residual, so for a plastic material the shown value tracks the
                // peak. The residual getter still returns 0 for an elastic material, and so does
                // this; the two properties below behave the same way.
                if (setResidualToPeak)
                    CohesionResidualValue = CohesionValue;
                return CohesionResidualValue;
            }
        }

        /// <summary>
        /// A read-only friction angle residual property for when the Set residual strength values to the peak values is set to true.
        /// </summary>
        [DisplayProperty("Residual Friction Angle (set from peak)", "[0,90]", Unit.UnitType.ANGLE, "FrictionAngleResidualReadOnly")]
        [ReadOnly(true)]
        public double FrictionAngleResidualReadOnly
        {
            get
            {
                if (setResidualToPeak)
                    FrictionAngleResidualValue = FrictionAngleValue;
                return FrictionAngleResidualValue;
            }
        }

        /// <summary>
        /// A read-only tensile strength residual property for when the Set residual strength values to the peak values is set to true.
        /// </summary>
        [DisplayProperty("Residual Tensile Strength (set from peak)", "[0,inf)", Unit.UnitType.PRESSURE, "TensileStrengthResidualReadOnly")]
        [ReadOnly(true)]
        public double TensileStrengthResidualReadOnly
        {
            get
            {
                if (setResidualToPeak)
                    TensileStrengthResidualValue = TensileStrengthValue;
                return TensileStrengthResidualValue;
            }
        }
        #endregion Residual Strength

        #region Unsaturated Zone

        /// <summary>
        /// Unsaturated shear strength parameter (aka “phi b”) for steady-state pore pressure.
        /// </summary>
        [DisplayProperty("Unsaturated Shear Strength Angle", "[0,FrictionAngleValue]", Unit.UnitType.ANGLE, "UnsaturatedShearStrengthPhiB")]
        public double UnsaturatedShearStrengthPhiB
        {
            // The display range caps phi-b at the current peak friction angle.
            get { return _unsaturatedShearStrengthPhiB; }
            set
            {
                if (_unsaturatedShearStrengthPhiB != value)
                {
                    double old = _unsaturatedShearStrengthPhiB;
                    _unsaturatedShearStrengthPhiB = value;
                    RaisePropertyChanged("UnsaturatedShearStrengthPhiB", old, value);
                }
            }
        }
        /// <summary>
        /// UnsaturatedShearStrengthPhiB at provided stage
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public double UnsaturatedShearStrengthPhiBAtStage(Stage s)
        {
            if (!IsStaged(s))
                return _unsaturatedShearStrengthPhiB;

            // Scaled by the stage's MohrCoulomb_UnsaturatedPhiB factor; for example 20 with a
            // factor of 0.5 gives 10.
            return _unsaturatedShearStrengthPhiB * material.StageFactors[s].MohrCoulomb_UnsaturatedPhiB;
        }

        /// <summary>
        /// Air entry value, used in calculations of unsaturated strength for the steady-state case.
        /// </summary>
        [DisplayProperty("Air Entry Value", "[0,inf)", Unit.UnitType.PRESSURE, "UnsaturatedShearStrengthAirEntry")]
        public double UnsaturatedShearStrengthAirEntry
        {
            get { return _unsaturatedShearStrengthAirEntry; }
            set
            {
                if (_unsaturatedShearStrengthAirEntry != value)
                {
                    double old = _unsaturatedShearStrengthAirEntry;
                    _unsaturatedShearStrengthAirEntry = value;
                    RaisePropertyChanged("UnsaturatedShearStrengthAirEntry", old, value);
                }
            }
        }

        /// <summary>
        /// Air entry value scaled by the stage's MohrCoulomb_UnsaturatedAirEntry factor, or
        /// returned as is when IsStaged reports false.
        /// </summary>
        public double UnsaturatedShearStrengthAirEntryAtStage(Stage s)
        {
            if (!IsStaged(s))
                return _unsaturatedShearStrengthAirEntry;

            return _unsaturatedShearStrengthAirEntry * material.StageFactors[s].MohrCoulomb_UnsaturatedAirEntry;
        }

        /// <summary>
        ///  Unsaturated material method properties
        /// </summary>
        [DisplayProperty("Unsaturated Behavior", "MCUnsaturatedBehavior")]
        [ComboProperty(typeof(MCUnsaturatedBehaviorType))]
        [ResettingProperty()]
        public MCUnsaturatedBehaviorType MCUnsaturatedBehavior
        {
            get
            { return _unsaturatedBehavior; }
            set
            {
                if (_unsaturatedBehavior != value)
                {
                    MCUnsaturatedBehaviorType old = _unsaturatedBehavior;
                    _unsaturatedBehavior = value;
                    // The hydraulic max negative pore-pressure flags are adjusted before the
                    // change event, so listeners see the updated hydraulic state; this happens
                    // whether or not the material is plastic.
                    MCRefreshUseMaxNegativePWP();
                    RaisePropertyChanged("MCUnsaturatedBehavior", old, value);
                }
            }
        }
        /// <summary>
        /// The unsaturated equation method of the slope.
        /// </summary>
        [DisplayProperty("Unsaturated Shear Strength", "UnsaturatedShearStrength")]
        [ComboProperty(typeof(UnsaturatedShearStrengthType))]
        [ToggleEnable("EnableUnsaturatedShearStrength")]
        [ResettingProperty()]
        public UnsaturatedShearStrengthType UnsaturatedShearStrength
        {
            get
            { return _unsaturatedShearStrength; }
            set
            {
                if (_unsaturatedShearStrength != value)
                {
                    UnsaturatedShearStrengthType old = _unsaturatedShearStrength;
                    _unsaturatedShearStrength = value;
                    RaisePropertyChanged("UnsaturatedShearStrength", old, value);
                }
            }
        }
        [ResettingProperty()]
        public bool EnableUnsaturatedShearStrength
        {
            get
            {
                // The equation choice is editable except under steady-state groundwater; a
                // strength whose project is not an RS3Project reports true.
                RS3Project rs3proj = this.material.StagedProject as RS3Project;
                if (rs3proj == null)
                    return true;

                return (rs3proj?.GWSetting.Method != GWMethod.GW_STEADYSTATE);
            }
        }

        /// <summary>
        /// What single effective stress equation to use in MC calculation
        /// </summary>
        [DisplayProperty("Single Effective Stress", "SingleEffectiveStress")]
        [ComboProperty(typeof(SingleEffectiveStressType))]
        [ResettingProperty()]
        public SingleEffectiveStressType SingleEffectiveStress
        {
            // Stored on the base class's UnsaturatedSoil object rather than here, so this and the
            // forwarding properties below share their state with that object.
            get { return this.UnsaturatedSoil.SingleEffectiveStress; }
            set
            {
                if (this.UnsaturatedSoil.SingleEffectiveStress != value)
                {
                    SingleEffectiveStressType old = this.UnsaturatedSoil.SingleEffectiveStress;
                    this.UnsaturatedSoil.SingleEffectiveStress = value;
                    RaisePropertyChanged("SingleEffectiveStress", old, value);
                }
            }
        }

        [DisplayProperty("Define Max. Neg. PWP Unsaturated Shear Strength", "UseMaxNegPWPUnsaturatedShearStrength")]
        [ResettingProperty()]
        public bool UseMaxNegPWPUnsaturatedShearStrength
        {
            get { return this.UnsaturatedSoil.UseMaxNegPWPUnsaturatedShearStrength; }
            set
            {
                if (this.UnsaturatedSoil.UseMaxNegPWPUnsaturatedShearStrength != value)
                {
                    bool old = this.UnsaturatedSoil.UseMaxNegPWPUnsaturatedShearStrength;
                    this.UnsaturatedSoil.UseMaxNegPWPUnsaturatedShearStrength = value;
                    // Keeps the max negative pore-pressure value editable only while its use flag
                    // is on.
                    EnableMaxNegPWPUnsaturatedShearStrength = value;
                    RaisePropertyChanged("UseMaxNegPWPUnsaturatedShearStrength", old, value);
                }
            }
        }
        [DisplayProperty("Max. Neg. PWP Unsaturated Shear Strength", "(0, inf)", Unit.UnitType.PRESSURE, "MaxNegPWPUnsaturatedShearStrength")]
        [ToggleEnable("EnableMaxNegPWPUnsaturatedShearStrength")]
        public double MaxNegPWPUnsaturatedShearStrength
        {
            get { return this.UnsaturatedSoil.MaxNegPWPUnsaturatedShearStrength; }
            set
            {
                if (this.UnsaturatedSoil.MaxNegPWPUnsaturatedShearStrength != value)
                {
                    double old = this.UnsaturatedSoil.MaxNegPWPUnsaturatedShearStrength;
                    this.UnsaturatedSoil.MaxNegPWPUnsaturatedShearStrength = value;
                    RaisePropertyChanged("MaxNegPWPUnsaturatedShearStrength", old, value);
                }
            }
        }
        [ResettingProperty()]
        public bool EnableMaxNegPWPUnsaturatedShearStrength
        {
            get { return this.UnsaturatedSoil.EnableMaxNegPWPUnsaturatedShearStrength; }
            set
            {
                if (this.UnsaturatedSoil.EnableMaxNegPWPUnsaturatedShearStrength != value)
                {
                    bool old = this.UnsaturatedSoil.EnableMaxNegPWPUnsaturatedShearStrength;
                    this.UnsaturatedSoil.EnableMaxNegPWPUnsaturatedShearStrength = value;
                    RaisePropertyChanged("EnableMaxNegPWPUnsaturatedShearStrength", old, value);
                }
            }
        }
        [DisplayProperty("Use Cutoff", "UseCutOff")]
        [ResettingProperty()]
        public bool UseCutOff
        {
            get { return this.UnsaturatedSoil.UseCutOff; }
            set
            {
                if (this.UnsaturatedSoil.UseCutOff != value)
                {
                    bool old = this.UnsaturatedSoil.UseCutOff;
                    this.UnsaturatedSoil.UseCutOff = value;
                    // Keeps the cutoff value editable only while its use flag is on.
                    EnableCutOff = value;
                    RaisePropertyChanged("UseCutOff", old, value);
                }
            }
        }

        /// <summary>
        /// Unitless; editable only while EnableCutOff is set.
        /// </summary>
        [DisplayProperty("Cutoff", "(0, inf)", Unit.UnitType.UNITLESS)]
        [ToggleEnable("EnableCutOff")]
        public double CutOff
        {
            get { return this.UnsaturatedSoil.CutOff; }
            set
            {
                if (this.UnsaturatedSoil.CutOff != value)
                {
                    double old = this.UnsaturatedSoil.CutOff;
                    this.UnsaturatedSoil.CutOff = value;
                    RaisePropertyChanged("CutOff", old, value);
                }
            }
        }
        [ResettingProperty()]
        public bool EnableCutOff
        {
            get { return this.UnsaturatedSoil.EnableCutOff; }
            set
            {
                if (this.UnsaturatedSoil.EnableCutOff != value)
                {
                    bool old = this.UnsaturatedSoil.EnableCutOff;
                    this.UnsaturatedSoil.EnableCutOff = value;
                    RaisePropertyChanged("EnableCutOff", old, value);
                }
            }
        }

        /// <summary>
        /// Listed by buildTree only for the Aitchison equation.
        /// </summary>
        [DisplayProperty("Alpha", "(0, inf)", Unit.UnitType.UNITLESS)]
        public double Alpha
        {
            get { return this.UnsaturatedSoil.Alpha; }
            set
            {
                if (this.UnsaturatedSoil.Alpha != value)
                {
                    double old = this.UnsaturatedSoil.Alpha;
                    this.UnsaturatedSoil.Alpha = value;
                    RaisePropertyChanged("Alpha", old, value);
                }
            }
        }

        /// <summary>
        /// Listed by buildTree for the Khalili, Aitchison and Kohgo equations.
        /// </summary>
        [DisplayProperty("Air Entry Suction", "[0,inf)", Unit.UnitType.PRESSURE, "AirEntrySuction")]
        public double AirEntrySuction
        {
            get { return this.UnsaturatedSoil.AirEntrySuction; }
            set
            {
                if (this.UnsaturatedSoil.AirEntrySuction != value)
                {
                    double old = this.UnsaturatedSoil.AirEntrySuction;
                    this.UnsaturatedSoil.AirEntrySuction = value;
                    RaisePropertyChanged("AirEntrySuction", old, value);
                }
            }
        }

        /// <summary>
        /// Listed by buildTree only for the Kohgo equation, as is MaterialParameter below.
        /// </summary>
        [DisplayProperty("Critical Suction", "[0,inf)", Unit.UnitType.PRESSURE, "CriticalSuction")]
        public double CriticalSuction
        {
            get { return this.UnsaturatedSoil.CriticalSuction; }
            set
            {
                if (this.UnsaturatedSoil.CriticalSuction != value)
                {
                    double old = this.UnsaturatedSoil.CriticalSuction;
                    this.UnsaturatedSoil.CriticalSuction = value;
                    RaisePropertyChanged("CriticalSuction", old, value);
                }
            }
        }

        [DisplayProperty("Material Parameter", "(0, inf)", Unit.UnitType.UNITLESS)]
        public double MaterialParameter
        {
            get { return this.UnsaturatedSoil.MaterialParameter; }
            set
            {
                if (this.UnsaturatedSoil.MaterialParameter != value)
                {
                    double old = this.UnsaturatedSoil.MaterialParameter;
                    this.UnsaturatedSoil.MaterialParameter = value;
                    RaisePropertyChanged("MaterialParameter", old, value);
                }
            }
        }

        [DisplayProperty("Tabular Values", "TabularValue")]
        [ComboProperty(typeof(SingleEffectiveStressTabularDataType))]
        [SubDialogProperty()]
        [ResettingProperty()]
        public SingleEffectiveStressTabularDataType TabularValue
        {
            get { return this.UnsaturatedSoil.TabularValue; }
            set
            {
                if (this.UnsaturatedSoil.TabularValue != value)
                {
                    SingleEffectiveStressTabularDataType old = this.UnsaturatedSoil.TabularValue;
                    this.UnsaturatedSoil.TabularValue = value;
                    RaisePropertyChanged("TabularValue", old, value);
                }
            }
        }

        /// <summary>
        /// Speficies MC unsaturated behavior, one of None, Unsaturated Shear Strength, or Single Effective Stress
        /// </summary>
        public enum MCUnsaturatedBehaviorType
        {
            /// <summary>
            /// Each Description is the text shown for its member in the combo box. toXML stores
            /// these enums as ints, so the order of members decides how saved files are read back.
            /// </summary>
            [Description("None")]
            NONE,

            [Description("Unsaturated Shear Strength")]
            UNSATURATED_SHEAR_STRENGTH,

            [Description("Single Effective Stress")]
            SINGLE_EFFECTIVE_STRESS
        }
        /// <summary>
        /// The various unsaturated friction methods.
        /// </summary>
        public enum UnsaturatedShearStrengthType
        {
            /// <summary>
            /// Stored as an int like the enum above, so member order matters for saved files.
            /// </summary>
            [Description("Fredlund")]
            FREDLUND,

            [Description("Vanapalli")]
            VANAPALLI
        }
        #endregion Unsaturated Zone

        #endregion Properties

        #region Import/Export
        /// <summary>
        /// Writes after the base class's items. Residual values and the dilation angle are read
        /// straight from the parameters and the field, not through getters that return 0 when
        /// elastic, so an elastic material keeps its residuals in the file. Enums are written as
        /// ints.
        /// </summary>
        public override XObjectElement toXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
        {
            base.toXML(xStrength, xDoc);
            xStrength.Item("TensileStrength", TensileStrengthValue);
            xStrength.Item("FrictionAngle", FrictionAngleValue);
            xStrength.Item("Cohesion", CohesionValue);

            xStrength.Item("IsJointed", _isJointed);

            // Residual strength
            xStrength.Item("DilationAngle", this._dilationAngle);
            xStrength.Item("SetResidualToPeak", this._setRtoP);
            xStrength.Item("FrictionAngleResidual", _residualFrictionAngleBMParameter.GetValue());
            xStrength.Item("CohesionResidual", _residualCohesionBMParameter.GetValue());
            xStrength.Item("TensileStrengthResidual", _residualTensileStrengthBMParameter.GetValue());

            // Unsaturated zone settings
            xStrength.Item("UnsaturatedShearStrengthPhiB", _unsaturatedShearStrengthPhiB);
            xStrength.Item("UnsaturatedShearStrengthAirEntry", _unsaturatedShearStrengthAirEntry);

            //block model
            xStrength.Item("UseBlockModelTensileStrength", _tensileStrengthBMParameter.UseBlockModelParameterMeta);
            xStrength.Item("UseBlockModelFrictionAngle", _frictionAngleBMParameter.UseBlockModelParameterMeta);
            xStrength.Item("UseBlockModelCohesion", _cohesionBMParameter.UseBlockModelParameterMeta);

            xStrength.Item("UseBlockModelTensileStrengthResidual", _residualTensileStrengthBMParameter.UseBlockModelParameterMeta);
            xStrength.Item("UseBlockModelFrictionAngleResidual", _residualFrictionAngleBMParameter.UseBlockModelParameterMeta);
            xStrength.Item("UseBlockModelCohesionResidual", _residualCohesionBMParameter.UseBlockModelParameterMeta);

            // Unsaturated zone settings
            xStrength.Item("MCUnsaturatedBehavior", (int)_unsaturatedBehavior);
            xStrength.Item("UnsaturatedShearStrength", (int)_unsaturatedShearStrength);

            xStrength.Item("SingleEffectiveStress", (int)SingleEffectiveStress);
            xStrength.Item("UseMaxNegPWPUnsaturatedShearStrength", UseMaxNegPWPUnsaturatedShearStrength);
            xStrength.Item("MaxNegPWPUnsaturatedShearStrength", MaxNegPWPUnsaturatedShearStrength);
            xStrength.Item("EnableMaxNegPWPUnsaturatedShearStrength", EnableMaxNegPWPUnsaturatedShearStrength);
            xStrength.Item("UseCutOff", UseCutOff);
            xStrength.Item("CutOff", CutOff);
            xStrength.Item("EnableCutOff", EnableCutOff);
            xStrength.Item("Alpha", Alpha);
            xStrength.Item("AirEntrySuction", AirEntrySuction);
            xStrength.Item("CriticalSuction", CriticalSuction);
            xStrength.Item("MaterialParameter", MaterialParameter);
            xStrength.Item("TabularValue", (int)TabularValue);
            return xStrength;
        }

        public override void fromXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xStrength, xDoc);

            // Peaks are read first; their setters may copy into the residuals, which the explicit
            // residual reads further down then overwrite.
            TensileStrengthValue = xStrength.Item("TensileStrength", TensileStrengthValue);
            FrictionAngleValue = xStrength.Item("FrictionAngle", FrictionAngleValue);
            CohesionValue = xStrength.Item("Cohesion", CohesionValue);

            // Field writes, so loading raises no IsJointed or DilationAngle change events.
            _isJointed = xStrength.Item("IsJointed", _isJointed);

            _dilationAngle = xStrength.Item("DilationAngle", _dilationAngle);
            RS3Project rs3Proj = this.material.StagedProject as RS3Project;

            // This prevents setResidualToPeak = true if model function block model is present
            if (rs3Proj?.PropertyFunctions?.BlockModelFunction != null && rs3Proj.PropertyFunctions.BlockModelFunction.ContainsBlocks)
                setResidualToPeak = false;
            else
                setResidualToPeak = xStrength.Item("SetResidualToPeak", setResidualToPeak);

            // Saved residuals are applied after setResidualToPeak, replacing anything its setter
            // copied from the peaks.
            _residualFrictionAngleBMParameter.SetValue(xStrength.Item("FrictionAngleResidual", _residualFrictionAngleBMParameter.GetValue()), false);
            _residualCohesionBMParameter.SetValue(xStrength.Item("CohesionResidual", _residualCohesionBMParameter.GetValue()), false);
            _residualTensileStrengthBMParameter.SetValue(xStrength.Item("TensileStrengthResidual", _residualTensileStrengthBMParameter.GetValue()), false);

            // Unsaturated zone settings
            _unsaturatedShearStrengthPhiB = xStrength.Item("UnsaturatedShearStrengthPhiB", _unsaturatedShearStrengthPhiB);
            _unsaturatedShearStrengthAirEntry = xStrength.Item("UnsaturatedShearStrengthAirEntry", _unsaturatedShearStrengthAirEntry);

            //block model
            _tensileStrengthBMParameter.UseBlockModelParameterMeta = xStrength.Item("UseBlockModelTensileStrength", _tensileStrengthBMParameter.UseBlockModelParameterMeta);
            _frictionAngleBMParameter.UseBlockModelParameterMeta = xStrength.Item("UseBlockModelFrictionAngle", _frictionAngleBMParameter.UseBlockModelParameterMeta);
            _cohesionBMParameter.UseBlockModelParameterMeta = xStrength.Item("UseBlockModelCohesion", _cohesionBMParameter.UseBlockModelParameterMeta);

            _residualTensileStrengthBMParameter.UseBlockModelParameterMeta = xStrength.Item("UseBlockModelTensileStrengthResidual", _residualTensileStrengthBMParameter.UseBlockModelParameterMeta);
            _residualFrictionAngleBMParameter.UseBlockModelParameterMeta = xStrength.Item("UseBlockModelFrictionAngleResidual", _residualFrictionAngleBMParameter.UseBlockModelParameterMeta);
            _residualCohesionBMParameter.UseBlockModelParameterMeta = xStrength.Item("UseBlockModelCohesionResidual", _residualCohesionBMParameter.UseBlockModelParameterMeta);

            // Unsaturated zone settings
            _unsaturatedBehavior = (MCUnsaturatedBehaviorType)xStrength.Item("MCUnsaturatedBehavior", (int)_unsaturatedBehavior);
            // Both enum fields are written directly, so MCRefreshUseMaxNegativePWP is not run
            // while loading.
            _unsaturatedShearStrength = (UnsaturatedShearStrengthType)xStrength.Item("UnsaturatedShearStrength",
                                                                                    (int)_unsaturatedShearStrength);

            // These go through their setters. UseMaxNegPWP and UseCutOff also set their Enable
            // flags, which the saved Enable values read right after them then replace.
            SingleEffectiveStress = (SingleEffectiveStressType)xStrength.Item("SingleEffectiveStress", (int)SingleEffectiveStress);
            UseMaxNegPWPUnsaturatedShearStrength = xStrength.Item("UseMaxNegPWPUnsaturatedShearStrength", UseMaxNegPWPUnsaturatedShearStrength);
            MaxNegPWPUnsaturatedShearStrength = xStrength.Item("MaxNegPWPUnsaturatedShearStrength", MaxNegPWPUnsaturatedShearStrength);
            EnableMaxNegPWPUnsaturatedShearStrength = xStrength.Item("EnableMaxNegPWPUnsaturatedShearStrength", EnableMaxNegPWPUnsaturatedShearStrength);
            UseCutOff = xStrength.Item("UseCutOff", UseCutOff);
            CutOff = xStrength.Item("CutOff", CutOff);
            EnableCutOff = xStrength.Item("EnableCutOff", EnableCutOff);
            Alpha = xStrength.Item("Alpha", Alpha);
            AirEntrySuction = xStrength.Item("AirEntrySuction", AirEntrySuction);
            CriticalSuction = xStrength.Item("CriticalSuction", CriticalSuction);
            MaterialParameter = xStrength.Item("MaterialParameter", MaterialParameter);
            TabularValue = (SingleEffectiveStressTabularDataType)xStrength.Item("TabularValue", (int)TabularValue);
        }

        /// <summary>
        /// Converts only the pressure-valued strengths with Units.SpecialConversions; angles and
        /// the unsaturated pressures such as the air entry values are left as they are. Peaks are
        /// converted first, and their setters may copy into the residuals of an elastic or tied
        /// material before the residual lines run.
        /// </summary>
        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            TensileStrengthValue = Units.SpecialConversions(TensileStrengthValue, oldUnit, newUnit, Unit.UnitType.PRESSURE);
            CohesionValue = Units.SpecialConversions(CohesionValue, oldUnit, newUnit, Unit.UnitType.PRESSURE);
            CohesionResidualValue = Units.SpecialConversions(CohesionResidualValue, oldUnit, newUnit, Unit.UnitType.PRESSURE);
            TensileStrengthResidualValue = Units.SpecialConversions(TensileStrengthResidualValue, oldUnit, newUnit, Unit.UnitType.PRESSURE);
        }

        #endregion Import/Export

        #region Block_model

        /// <summary>
        /// An interim block model set on the material takes precedence; otherwise the project's
        /// PropertyFunctions supply the block-model function, and a null PropertyFunctions yields
        /// null.
        /// </summary>
        private BlockModelFunctionData GetBMFunctionData()
        {
            if(this.material.BlockModelInterim != null)
            {
                return this.material.BlockModelInterim;
            }
            else
            {
                RS3Project proj = material.StagedProject as RS3Project;
                var cacher = proj.PropertyFunctions;
                return cacher?.BlockModelFunction;
            }
        }

        /// <summary>
        /// Recreate Block model queryable values.
        /// </summary>
        internal void RefreshBMParameters()
        {
            // First recreate block model parameters such that MinMax and DataNameChanged events
            // are removed.
            this.InitBMParameters();

            // After the parameters have been rebuilt with the default values passed to
            // InstantiateBMParameter, the query writes the block-model values back for CHILD
            // materials.
            this.OnQueryNumericParametersByMaterial(this.GetBMFunctionData(), this.material);
        }

        /// <summary>
        /// Turns off block-model use for all six parameters; stored values and the data-existence
        /// checks are untouched.
        /// </summary>
        internal void UnuseBMParameters()
        {
            this.UseBlockModelCohesion = false;
            this.UseBlockModelCohesionResidual = false;
            this.UseBlockModelFrictionAngle = false;
            this.UseBlockModelFrictionAngleResidual = false;
            this.UseBlockModelTensileStrength = false;
            this.UseBlockModelTensileStrengthResidual = false;
        }

        #endregion

        #region BMNumericQueryableInterface

        /// <summary>
        /// Sets the numeric parameters from the block model values of this material
        /// </summary>
        /// <param name="bmFuncData"></param>
        /// <param name="propData"></param>
        public void OnQueryNumericParametersByMaterial(BlockModelFunctionData bmFuncData, PropertyData propData)
        {
            // Only CHILD materials with a loaded BlockModelNew are filled; for anything else the
            // values are left as they are.
            if (bmFuncData?.BlockModelNew == null || this.material.BlockType != MaterialData.BlockModelType.CHILD)
                return;

            if (_cohesionBMParameter.BlockModelParameterExist)
            {
                var cohesionVal = new NumericPerMaterialQuery(bmFuncData.BlockModelNew, bmFuncData.BlockModelNew.TryGetDataType<double>(RS3BlockModelDataTypeNamesSingleton.Instance.Cohesion),
                                                                                          bmFuncData.BlockModelNew.TryGetDataType<string>(RS3BlockModelDataTypeNamesSingleton.Instance.Material), this.material.ID);

                // Each query is built from the value column, the Material column and this
                // material's ID. A valid query supplies its mean, so values 8, 10 and 12 give 10;
                // an invalid one falls back to the converted default.
                this.CohesionValue = cohesionVal.IsQueryValid ? cohesionVal.mean() : this.GetDefaultCohesionValue();
            }

            if (_tensileStrengthBMParameter.BlockModelParameterExist)
            {
                var tensileStrengthVal = new NumericPerMaterialQuery(bmFuncData.BlockModelNew, bmFuncData.BlockModelNew.TryGetDataType<double>(RS3BlockModelDataTypeNamesSingleton.Instance.MCTensileStrength),
                                                                                               bmFuncData.BlockModelNew.TryGetDataType<string>(RS3BlockModelDataTypeNamesSingleton.Instance.Material), this.material.ID);
                this.TensileStrengthValue = tensileStrengthVal.IsQueryValid ? tensileStrengthVal.mean() : this.GetDefaultTensileStrengthValue();
            }

            if (_frictionAngleBMParameter.BlockModelParameterExist)
            {
                var frictionAngleVal = new NumericPerMaterialQuery(bmFuncData.BlockModelNew, bmFuncData.BlockModelNew.TryGetDataType<double>(RS3BlockModelDataTypeNamesSingleton.Instance.Phi),
                                                                                               bmFuncData.BlockModelNew.TryGetDataType<string>(RS3BlockModelDataTypeNamesSingleton.Instance.Material), this.material.ID);

                this.FrictionAngleValue = frictionAngleVal.IsQueryValid ? frictionAngleVal.mean() : FRICTION_ANGLE_DEFAULT_VALUE;
            }
            // Residuals come after all peaks, so their fallbacks and the copies made when no
            // residual data exists use the freshly queried peaks. Each residual setter compares
            // against its getter, which reads 0 for an elastic material.
            if (_residualCohesionBMParameter.BlockModelParameterExist)
            {
                var residualCohesionVal = new NumericPerMaterialQuery(bmFuncData.BlockModelNew, bmFuncData.BlockModelNew.TryGetDataType<double>(RS3BlockModelDataTypeNamesSingleton.Instance.MCResidualCohesion),
                                                                                               bmFuncData.BlockModelNew.TryGetDataType<string>(RS3BlockModelDataTypeNamesSingleton.Instance.Material), this.material.ID); 

                this.CohesionResidualValue = residualCohesionVal.IsQueryValid ? residualCohesionVal.mean() : this.CohesionValue;
            }
            else
            {
                this.CohesionResidualValue = CohesionValue;
            }

            if (_residualTensileStrengthBMParameter.BlockModelParameterExist)
            {
                var residualTensileStrengthVal = new NumericPerMaterialQuery(bmFuncData.BlockModelNew, bmFuncData.BlockModelNew.TryGetDataType<double>(RS3BlockModelDataTypeNamesSingleton.Instance.MCResidualTensileStrength),
                                                                                                       bmFuncData.BlockModelNew.TryGetDataType<string>(RS3BlockModelDataTypeNamesSingleton.Instance.Material), this.material.ID);

                this.TensileStrengthResidualValue = residualTensileStrengthVal.IsQueryValid ? residualTensileStrengthVal.mean() : this.TensileStrengthValue;
            }
            else
            {
                this.TensileStrengthResidualValue = TensileStrengthValue;
            }

            if (_residualFrictionAngleBMParameter.BlockModelParameterExist)
            {
                var residualFrictionAngleVal = new NumericPerMaterialQuery(bmFuncData.BlockModelNew, bmFuncData.BlockModelNew.TryGetDataType<double>(RS3BlockModelDataTypeNamesSingleton.Instance.MCResidualPhi),
                                                                                                   bmFuncData.BlockModelNew.TryGetDataType<string>(RS3BlockModelDataTypeNamesSingleton.Instance.Material), this.material.ID);

                this.FrictionAngleResidualValue = residualFrictionAngleVal.IsQueryValid ? residualFrictionAngleVal.mean() : this.FrictionAngleValue;
            }
            else
            {
                this.FrictionAngleResidualValue = this.FrictionAngleValue;
            }
        }

        /// <summary>
        /// Default peak cohesion in the project's pressure units.
        /// </summary>
        /// <returns></returns>
        private double GetDefaultCohesionValue()
        {
            // The same computation as the cohesion default in InitCohesionBMParameter and
            // ResetToDefaultNumeric.
            Units uts = this.material.StagedProject.GetUnits();
            double cohesion = uts.UseLargeDefaults ? MohrCoulombStrength.COHESION_LARGE_DEFAULT_VALUE : MohrCoulombStrength.COHESION_SMALL_DEFAULT_VALUE;
            return uts.convert_pressure(cohesion, NUM_DECIMAL_PLACES_IN_CONVERT);
        }

        private double GetDefaultTensileStrengthValue()
        {
            return this.material.StagedProject.GetUnits().convert_pressure(MohrCoulombStrength.TENSILE_STRENGTH_DEFAULT_VALUE, NUM_DECIMAL_PLACES_IN_CONVERT);
        }

        /// <summary>
        /// Puts back defaults only for values that have block-model data; the rest keep their
        /// values. The peak setters may also overwrite the residuals of an elastic or tied material
        /// before the residual lines run, and those lines run only where residual data exists.
        /// </summary>
        public void ResetToDefaultNumeric()
        {
            Units uts = this.material.StagedProject.GetUnits();

            if(_cohesionBMParameter.BlockModelParameterExist)
            {
                double cohesion = uts.UseLargeDefaults ? MohrCoulombStrength.COHESION_LARGE_DEFAULT_VALUE : MohrCoulombStrength.COHESION_SMALL_DEFAULT_VALUE;
                this.CohesionValue = uts.convert_pressure(cohesion, NUM_DECIMAL_PLACES_IN_CONVERT);
            }

            if (_tensileStrengthBMParameter.BlockModelParameterExist)
                this.TensileStrengthValue = uts.convert_pressure(MohrCoulombStrength.TENSILE_STRENGTH_DEFAULT_VALUE, NUM_DECIMAL_PLACES_IN_CONVERT);
            if (_frictionAngleBMParameter.BlockModelParameterExist)
                this.FrictionAngleValue = FRICTION_ANGLE_DEFAULT_VALUE;

            if (_residualCohesionBMParameter.BlockModelParameterExist)
            {
                double cohesion = uts.UseLargeDefaults ? MohrCoulombStrength.COHESION_LARGE_DEFAULT_VALUE : MohrCoulombStrength.COHESION_SMALL_DEFAULT_VALUE;
                this.CohesionResidualValue = uts.convert_pressure(cohesion, NUM_DECIMAL_PLACES_IN_CONVERT);
            }

            if (_residualTensileStrengthBMParameter.BlockModelParameterExist)
                this.TensileStrengthResidualValue = uts.convert_pressure(MohrCoulombStrength.TENSILE_STRENGTH_DEFAULT_VALUE, NUM_DECIMAL_PLACES_IN_CONVERT);
            if (_residualFrictionAngleBMParameter.BlockModelParameterExist)
                this.FrictionAngleResidualValue = FRICTION_ANGLE_DEFAULT_VALUE;
        }
        #endregion
        
        /// <summary>
        /// Drives the material's hydraulic max negative pore-pressure settings from the behaviour
        /// choice. Unsaturated shear strength forces use on with value 0 and locks both inputs;
        /// single effective stress forces use off with value 0 and locks both; NONE unlocks the use
        /// flag and enables the value input only while use is on.
        /// </summary>
        private void MCRefreshUseMaxNegativePWP()
        {
            if (_unsaturatedBehavior == MCUnsaturatedBehaviorType.UNSATURATED_SHEAR_STRENGTH)
            {
                this.material.Hydraulic.UseMaxNegativePWP = true;
                this.material.Hydraulic.MaxNegativePWP = 0;
                this.material.Hydraulic.EnableUseMaxNegativePWP = false;
                this.material.Hydraulic.EnableMaxNegativePWP = false;
            }
            else if (_unsaturatedBehavior == MCUnsaturatedBehaviorType.SINGLE_EFFECTIVE_STRESS)
            {
                this.material.Hydraulic.UseMaxNegativePWP = false;
                this.material.Hydraulic.MaxNegativePWP = 0;
                this.material.Hydraulic.EnableUseMaxNegativePWP = false;
                this.material.Hydraulic.EnableMaxNegativePWP = false;
            }
            else
            {
                this.material.Hydraulic.EnableUseMaxNegativePWP = true;
                this.material.Hydraulic.EnableMaxNegativePWP = this.material.Hydraulic.UseMaxNegativePWP;
            }
        }

        /// <summary>
        /// This function is to adjust UseMaxNegativePWP to handle the case for MohrCoulomb plastic materials.
        /// </summary>
        private void RefreshUseMaxNegativePWP()
        {
            // Plastic materials follow the behaviour choice here; elastic ones defer to
            // UnsaturatedSoil's own refresh.
            if (IsPlastic)
            {
                this.MCRefreshUseMaxNegativePWP();
            }
            else
            {
                this.UnsaturatedSoil.RefreshUseMaxNegativePWP();
            }
        }

        /// <summary>
        /// Applies the refresh and reports whether it flipped UseMaxNegativePWP. For example, a
        /// plastic material using unsaturated shear strength with the flag off returns true and is
        /// left with the flag on. The refresh stays applied even when the caller only wants the
        /// answer.
        /// </summary>
        public override bool IsUseMaxNegativePWPCorrected()
        {
            bool oldpara = this.material.Hydraulic.UseMaxNegativePWP;
            this.RefreshUseMaxNegativePWP();
            bool newpara = this.material.Hydraulic.UseMaxNegativePWP;

            return !(oldpara == newpara);
        }
    }
}
