/*
 * Holds the generalized Hoek-Brown strength settings of one material. These are the peak and
 * residual mb, s and a, dilation, the tensile cutoff and the intact compressive strength, plus a
 * nested GSIParameters object with GSI, mi, D and rock-mass modulus inputs. The GSIValue, MIValue
 * and D_FACTOR_Value setters and their residual twins pass each new value through computeMBAS or
 * computeMBASResidual, which rewrite mb, s and a. computeAndSetGSIMiD runs those relations
 * backwards. Values that an imported block model can supply live in BlockModelMetaDataParameter
 * objects whose existence checks capture the block model function when built, so
 * RefreshBMParameters rebuilds them and then fills in per-material means. State moves through
 * toXML/fromXML, internal_clone and copyFrom, and buildTree picks which properties the grid shows.
 */
using System;
using System.ComponentModel;
using System.Linq;
using BlockModel;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace RS3
{
    /// <summary>
    /// Peak values are always stored in the mb, s, a fields, whichever define mode is on; GSI, mi
    /// and D live in _gsiParameters and reach those fields only through the compute methods.
    /// </summary>
    public class GeneralizedHoekBrownStrength : MaterialStrength, INumericPerMaterialQueryable
    {
        /// <summary>
        /// Backing flag for setResidualToPeak; the GSIValue, MIValue and D_FACTOR_Value setters
        /// read it directly to mirror peak inputs into the residual ones.
        /// </summary>
        private bool _setRtoP;
        /// <summary>
        /// Holds the intact compressive strength value and whether it comes from the block model;
        /// it is rebuilt, not just reset, by restoreDefaults and RefreshBMParameters.
        /// </summary>
        private BlockModelMetaDataParameter _intactCompressiveStrengthBMParam;

        /// <summary>
        /// Peak strength constants and dilation; in GSI mode they are recomputed whenever a GSI
        /// input changes through the Value setters.
        /// </summary>
        protected double _mbParameter;
        protected double _aParameter;
        protected double _sParameter;
        protected double _dilationParameter;
        /// <summary>
        /// Residual constants; their public getters return 0 unless IsPlastic, but these fields
        /// keep their values and are what XML, cloning and the AtStage methods use.
        /// </summary>
        protected double _mbParameterResidual;
        protected double _sParameterResidual;
        protected double _aParameterResidual;
        protected bool _isJointed;
        protected bool _ssrOption;
        /// <summary>
        /// Starts true, so a newly built object is in GSI, mi, D mode until restoreDefaults,
        /// fromXML or copyFrom changes it.
        /// </summary>
        protected bool _usingGSI = true;

        /// <summary>
        /// Replaced wholesale by internal_clone and refilled by Init in restoreDefaults and
        /// RefreshBMParameters; the constructor leaves it without block-model parameters.
        /// </summary>
        protected GSIParameters _gsiParameters;

        /// <summary>
        /// Cutoff choice and one shared number; TensionCutoffMi and TensionCutoffUD both read and
        /// write _TensionCutoffValue.
        /// </summary>
        private TensionCutoffOption _TensionCutoff;
        private double _TensionCutoffValue;

        /// <summary>
        /// Builds the UCS block-model parameter but does not set defaults or GSI block-model
        /// parameters; restoreDefaults, fromXML, internal_clone or RefreshBMParameters must follow
        /// before GSI values are read.
        /// </summary>
        public GeneralizedHoekBrownStrength(MaterialData m)
            : base(m)
        {
            initialize();
        }

        /// <summary>
        /// LaTeX markup for display of the criterion, where sigma_ci is the intact compressive
        /// strength and mb, s, a are the constants held here.
        /// </summary>
        public override string Formula { get { return @"\sigma'_{1} = \sigma'_{3} + \sigma_{ci}\left(m_{b}*\left(\sigma'_{3}/\sigma_{ci}\right) + s\right)^{a}"; } }

        /// <summary>
        /// The GSIParameters created here has null block-model parameters until its Init or clone
        /// path runs, so reading GSIValue before then dereferences null.
        /// </summary>
        private void initialize()
        {
            _gsiParameters = new GSIParameters();
            _intactCompressiveStrengthBMParam = InitIntactCompressiveStrengthBMParameter(DisableUCSBMParameter);
        }

        /// <summary>
        /// Subclasses can override this to build the UCS parameter in its disabled state; every
        /// rebuild of the parameter passes it through.
        /// </summary>
        protected virtual bool DisableUCSBMParameter => false;

        /// <summary>
        /// A material-level interim block model, when present, wins over the project's block model
        /// function; the result may be null when the project has neither.
        /// </summary>
        private BlockModelFunctionData GetBMFunctionData()
        {
            if (material.BlockModelInterim != null)
            {
                return material.BlockModelInterim;
            }

            return (material.StagedProject as RS3Project).PropertyFunctions?.BlockModelFunction;
        }
        
        /// <summary>
        /// Rebuilds every block-model parameter so existence checks capture the current block
        /// model. GSIParameters.Init also restores defaults, so earlier GSI, mi and D entries are
        /// replaced by 50, 10 and 0 before the query refills any that have block model data. The
        /// peak and residual mb, s, a are not recomputed here.
        /// </summary>
        internal void RefreshBMParameters()
        {
            _intactCompressiveStrengthBMParam = InitIntactCompressiveStrengthBMParameter(DisableUCSBMParameter);
            _gsiParameters.Init(material.StagedProject.GetUnits(), GetBMFunctionData, material);
            // Modulus computation is switched off whenever parameters are tied to the block model
            // again.
            _gsiParameters.ComputeRockMassElasticModulus = false;
            OnQueryNumericParametersByMaterial(GetBMFunctionData(), material);
        }

        /// <summary>
        /// Detaches UCS and all six GSI, mi, D parameters from the block model, then turns off
        /// rock-mass modulus computation.
        /// </summary>
        internal void UnuseBMParameters()
        {
            UseBlockModelIntactCompressiveStrength = false;
            ImportBlockModelSelection(false, false, false);
            _gsiParameters.ComputeRockMassElasticModulus = false;
        }

        /// <summary>
        /// Copies every setting into a fresh instance for material m. Assignments in the
        /// initializer run in written order after the constructor, so the UCS value lands before
        /// its block-model flag.
        /// </summary>
        public override MaterialStrength internal_clone(MaterialData m)
        {
            // The nested initializer sets the flag on the parameter object the new instance's
            // constructor built instead of sharing this one. Dilation and residual values are read
            // from fields so values hidden by the IsPlastic-gated getters still carry over.
            GeneralizedHoekBrownStrength new_elastic =
                new GeneralizedHoekBrownStrength(m)
                {
                    IntactCompressiveStrengthValue = IntactCompressiveStrengthValue,
                    _intactCompressiveStrengthBMParam =
                    {
                        UseBlockModelParameterMeta = _intactCompressiveStrengthBMParam.UseBlockModelParameterMeta
                    },
                    _setRtoP = setResidualToPeak,
                    _mbParameter = MbParameter,
                    _aParameter = AParameter,
                    _sParameter = SParameter,
                    _dilationParameter = _dilationParameter,
                    _mbParameterResidual = _mbParameterResidual,
                    _aParameterResidual = _aParameterResidual,
                    _sParameterResidual = _sParameterResidual,
                    TensionCutoff = TensionCutoff,
                    TensionCutoffValue = TensionCutoffValue,
                    _gsiParameters = _gsiParameters.clone(GetBMFunctionData, material),
                    _usingGSI = _usingGSI,
                    _isJointed = _isJointed,
                    _ssrOption = _ssrOption
                };
            // The unsaturated-soil settings are copied into the object the new instance already
            // owns.
            new_elastic.UnsaturatedSoil.clone(UnsaturatedSoil);
            return new_elastic;
        }

        /// <summary>
        /// Routes to the UCS block-model parameter; switching it changes where
        /// IntactCompressiveStrengthValue reads from.
        /// </summary>
        public bool UseBlockModelIntactCompressiveStrength
        {
            get
            {
                return _intactCompressiveStrengthBMParam.UseBlockModelParameterMeta;
            }
            set
            {
                _intactCompressiveStrengthBMParam.UseBlockModelParameterMeta = value;
            }
        }

        /// <summary>
        /// Whether the current block model has a UCS column, as judged by the check captured when
        /// the parameter was last built.
        /// </summary>
        public bool IntactCompressiveStrengthBlockModelParameterExist
        {
            get
            {
                return _intactCompressiveStrengthBMParam.BlockModelParameterExist;
            }
        }

        /// <summary>
        /// Copies settings from temp, optionally skipping peak or residual constants. IsPlastic
        /// comes first so the setResidualToPeak setter below sees temp's plastic state.
        /// </summary>
        public void copyFrom(GeneralizedHoekBrownStrength temp, bool usePeak = true, bool useResidual = true)
        {
            IsPlastic = temp.IsPlastic;
            IntactCompressiveStrengthValue = temp.IntactCompressiveStrengthValue;
            _intactCompressiveStrengthBMParam.UseBlockModelParameterMeta =
                temp._intactCompressiveStrengthBMParam.UseBlockModelParameterMeta;
            // If true while plastic, this copies this object's current peak GSI, mi and D into the
            // residual ones; the GsiParameters copy further down then overwrites them with temp's.
            setResidualToPeak = temp.setResidualToPeak;
            if (usePeak)
            {
                MbParameter = temp.MbParameter;
                AParameter = temp.AParameter;
                SParameter = temp.SParameter;
            }
            // Dilation and residual values come from temp's fields so they survive even when temp
            // is not plastic.
            IsJointed = temp.IsJointed;
            DilationParameter = temp._dilationParameter;
            if (useResidual)
            {
                MbParameterResidual = temp._mbParameterResidual;
                AParameterResidual = temp._aParameterResidual;
                SParameterResidual = temp._sParameterResidual;
            }
            TensionCutoff = temp.TensionCutoff;
            TensionCutoffValue = temp.TensionCutoffValue;
            // Copies all six GSI, mi, D values, modulus options and block-model flags; the modulus
            // flag is then cleared when a block model is imported.
            _gsiParameters.copyFrom(temp._gsiParameters);
            if (!ProjectHasNoImportedBlockModel)
            {
                _gsiParameters.ComputeRockMassElasticModulus = false;
            }
            // If this changes the mode, the setter recomputes peak and residual mb, s, a from the
            // just-copied GSI values, replacing the constants copied above; if the mode is
            // unchanged the copied constants stand.
            UsingGSI_MI_D_Calc = temp.UsingGSI_MI_D_Calc;
            SsrOption = temp._ssrOption;
            // Unsaturated settings are copied last, after all strength values.
            UnsaturatedSoil.clone(temp.UnsaturatedSoil);
        }

        /// <summary>
        /// Resets every strength setting and rebuilds the UCS parameter, dropping any block-model
        /// link.
        /// </summary>
        public override void restoreDefaults(LORRAVIA.Units units)
        {
            _intactCompressiveStrengthBMParam = InitIntactCompressiveStrengthBMParameter(DisableUCSBMParameter);
            // Default UCS is 100 passed through units.convert_pressure, the same default the UCS
            // parameter is built with.
            IntactCompressiveStrengthValue = units.convert_pressure(100, 0);
            IsPlastic = false;
            setResidualToPeak = false;
            _gsiParameters.Init(units, GetBMFunctionData, material);
            if (!ProjectHasNoImportedBlockModel)
            {
                _gsiParameters.ComputeRockMassElasticModulus = false;
            }
            // The setter only recomputes on a change, so the explicit computeMBAS calls below
            // ensure mb, s, a match the defaults either way: GSI 50, mi 10, D 0 give mb ≈ 1.677, s
            // ≈ 0.00387, a ≈ 0.506.
            UsingGSI_MI_D_Calc = true;
            computeMBAS(_gsiParameters.IntactRockConstantMI, _gsiParameters.GSI, _gsiParameters.DisturbanceFactorD);
            computeMBASResidual(_gsiParameters.IntactRockConstantMIResidual, _gsiParameters.GSIResidual, _gsiParameters.DisturbanceFactorDResidual);
            DilationParameter = 0;
            IsJointed = false;
            SsrOption = true;
            UnsaturatedSoil.restoreDefaults(units);
        }

        /// <summary>
        /// Writes fields, not gated getters, so residual and dilation values persist while the
        /// material is elastic.
        /// </summary>
        public override LORRAVIA.XObjectElement toXML(LORRAVIA.XObjectElement xStrength, LORRAVIA.XDocumentWithMetadata xDoc)
        {
            base.toXML(xStrength, xDoc);
            xStrength.Item("IntactCompressiveStrength", IntactCompressiveStrengthValue);
            xStrength.Item("MbParameter", _mbParameter);
            xStrength.Item("AParameter", _aParameter);
            xStrength.Item("SParameter", _sParameter);
            xStrength.Item("IsJointed", _isJointed);
            xStrength.Item("DilationParameter", _dilationParameter);
            xStrength.Item("MbParameterResidual", _mbParameterResidual);
            xStrength.Item("AParameterResidual", _aParameterResidual);
            xStrength.Item("SParameterResidual", _sParameterResidual);
            // GSI, mi, D and modulus settings go into their own child element, read back by
            // fromXML only when that element is present.
            xStrength.Add(_gsiParameters.toXML(new LORRAVIA.XObjectElement("GSIParameters", typeof(GSIParameters)), xDoc));
            // The cutoff enum is stored as its integer, so member order in TensionCutoffOption is
            // part of the file format.
            xStrength.Item("TensionCutOff", (int)_TensionCutoff);
            xStrength.Item("TensionCutOffValue", _TensionCutoffValue);
            xStrength.Item("SSROption", _ssrOption);

            xStrength.Item("UsingGSI", UsingGSI_MI_D_Calc);
            xStrength.Item("UseBlockModelUCS", _intactCompressiveStrengthBMParam.UseBlockModelParameterMeta);
            xStrength.Item("SetResidualToPeak", _setRtoP);

            return xStrength;
        }

        /// <summary>
        /// Reads the keys toXML writes. Most fields are assigned directly without change events;
        /// UCS, setResidualToPeak and the block-model flag go through their properties.
        /// </summary>
        public override void fromXML(LORRAVIA.XObjectElement xStrength, LORRAVIA.XDocumentWithMetadata xDoc)
        {
            base.fromXML(xStrength, xDoc);
            IntactCompressiveStrengthValue = xStrength.Item("IntactCompressiveStrength", IntactCompressiveStrengthValue);
            _mbParameter = xStrength.Item("MbParameter", _mbParameter);
            _aParameter = xStrength.Item("AParameter", _aParameter);
            _sParameter = xStrength.Item("SParameter", _sParameter);
            _isJointed = xStrength.Item("IsJointed", _isJointed);
            _dilationParameter = xStrength.Item("DilationParameter", _dilationParameter);
            _mbParameterResidual = xStrength.Item("MbParameterResidual", _mbParameterResidual);
            _aParameterResidual = xStrength.Item("AParameterResidual", _aParameterResidual);
            _sParameterResidual = xStrength.Item("SParameterResidual", _sParameterResidual);

            _TensionCutoff = (TensionCutoffOption)xStrength.Item("TensionCutOff", (int)_TensionCutoff);
            _TensionCutoffValue = xStrength.Item("TensionCutOffValue", _TensionCutoffValue);

            _usingGSI = xStrength.Item("UsingGSI", _usingGSI);
            _intactCompressiveStrengthBMParam.UseBlockModelParameterMeta = xStrength.Item("UseBlockModelUCS", _intactCompressiveStrengthBMParam.UseBlockModelParameterMeta);
            // setResidualToPeak is forced off when the project's block model function holds
            // blocks, matching buildTree, which then shows only the read-only flag.
            RS3Project proj = material.StagedProject as RS3Project;
            bool b = proj?.PropertyFunctions?.BlockModelFunction != null && proj.PropertyFunctions.BlockModelFunction.ContainsBlocks;
            setResidualToPeak = !b && xStrength.Item("SetResidualToPeak", setResidualToPeak);

            Version currVersion, firstGSIVersion;
            // For the jointed subclass, a file saved by an assembly version at or below the fixed
            // threshold ends up in mb, s, a mode whatever its UsingGSI entry says.
            if ((this is JointedGeneralizedHoekBrownStrength) && xDoc.Metadata.ContainsKey("RS3_ASSEMBLY_VERSION"))
            {
                currVersion = new Version(xDoc.Metadata["RS3_ASSEMBLY_VERSION"]);
                firstGSIVersion = new Version("4.0.2.7");
                if ((currVersion.CompareTo(firstGSIVersion) < 0) || currVersion.CompareTo(firstGSIVersion) == 0)
                    _usingGSI = false;
            }
            // Older data without this element keeps the current GSI values.
            LORRAVIA.XObjectElement xGSIParams = xStrength.ObjectElement("GSIParameters");
            if (xGSIParams != null)
            {
                _gsiParameters.fromXML(xGSIParams, xDoc);
            }

            // In GSI mode the stored mb, s, a are discarded and recomputed from the loaded GSI, mi
            // and D, so only mb, s, a mode keeps the saved constants.
            if (UsingGSI_MI_D_Calc)
            {
                computeMBAS(_gsiParameters.IntactRockConstantMI, _gsiParameters.GSI, _gsiParameters.DisturbanceFactorD);
                computeMBASResidual(_gsiParameters.IntactRockConstantMIResidual, _gsiParameters.GSIResidual, _gsiParameters.DisturbanceFactorDResidual);
            }

            _ssrOption = xStrength.Item("SSROption", _ssrOption);
        }

        /// <summary>
        /// Only UCS and the generalized modulus Ei are pressures; mb, s, a, GSI, mi and D are
        /// unitless and stay as they are.
        /// </summary>
        public override void ConvertToUnit(LORRAVIA.Units oldUnit, LORRAVIA.Units newUnit)
        {
            IntactCompressiveStrengthValue = LORRAVIA.Units.SpecialConversions(IntactCompressiveStrengthValue, oldUnit, newUnit, LORRAVIA.Unit.UnitType.PRESSURE, 3);
            GsiParameters.ConvertToUnit(oldUnit, newUnit);
        }

        /// <summary>
        /// Raises change events for dilation and the residual constants because their getters
        /// return 0 unless the material is plastic.
        /// </summary>
        public override bool IsPlastic
        {
            get
            {
                return base.IsPlastic;

            }
            set
            {
                base.IsPlastic = value;
                RaisePropertyChanged("DilationParameter");
                RaisePropertyChanged("MbParameterResidual");
                RaisePropertyChanged("SParameterResidual");
                RaisePropertyChanged("AParameterResidual");
            }
        }

        /// <summary>
        /// Any change of mode, in either direction, recomputes peak and residual mb, s, a from the
        /// current GSI inputs. Switching to mb, s, a mode therefore starts from the GSI-derived
        /// constants. Setting the same value does nothing.
        /// </summary>
        [LORRAVIA.DisplayPropertyAttribute("Define by", "UsingGSI_MI_D_Calc")]
        [LORRAVIA.ResettingPropertyAttribute]
        [LORRAVIA.SubDialogPropertyAttribute("GSICalculator")]
        [LORRAVIA.ComboPropertyAttribute(typeof(DefineType), "mb, s, a")]
        public bool UsingGSI_MI_D_Calc
        {
            get { return _usingGSI; }
            set
            {
                if (_usingGSI != value)
                {
                    _usingGSI = value;
                    computeMBAS(_gsiParameters.IntactRockConstantMI, _gsiParameters.GSI, _gsiParameters.DisturbanceFactorD);
                    computeMBASResidual(_gsiParameters.IntactRockConstantMIResidual, _gsiParameters.GSIResidual, _gsiParameters.DisturbanceFactorDResidual);
                }
            }
        }

        /// <summary>
        /// Labels for the two define modes offered by the combo on UsingGSI_MI_D_Calc; each also
        /// carries a file label string.
        /// </summary>
        public enum DefineType { [LORRAVIA.DescriptionWithFileLabelAttribute("mb, s, a", "MB-S-A-Parameters")] MB_S_A, [LORRAVIA.DescriptionWithFileLabelAttribute("GSI, mi, d", "GSI-MI-D-Parameters")] GSIType };

        /// <summary>
        /// Turning this on while plastic copies peak GSI, mi and D into the residual inputs. Each
        /// of the three residual setters recomputes residual mb, s, a, so the last one leaves them
        /// matching peak. Turning it off copies nothing back.
        /// </summary>
        [LORRAVIA.DisplayPropertyAttribute("Set Residual Values to Peak Values", "setResidualToPeak")]
        [LORRAVIA.ResettingPropertyAttribute]
        public bool setResidualToPeak
        {
            get
            {
                return _setRtoP;
            }
            set
            {
                _setRtoP = value;
                if (value && IsPlastic)
                {
                    GSIResidualValue = GSIValue;
                    MIResidualValue = MIValue;
                    D_FACTORResidual_Value = D_FACTOR_Value;
                }
            }
        }

        /// <summary>
        /// Read-only mirror of setResidualToPeak that buildTree shows when the block model contains
        /// blocks.
        /// </summary>
        [LORRAVIA.DisplayPropertyAttribute("Set Residual Values to Peak Values", "readOnlySetResidualToPeak")]
        [System.ComponentModel.ReadOnly(true)]
        public bool readOnlySetResidualToPeak
        {
            get
            {
                return setResidualToPeak;
            }
        }

        /// <summary>
        /// Reads and writes through the UCS block-model parameter; a change raises an event under
        /// the name of the IntactCompressiveStrength dynamic property so its bindings refresh.
        /// </summary>
        public double IntactCompressiveStrengthValue
        {
            get
            {
                return _intactCompressiveStrengthBMParam.GetValue();
            }
            set
            {
                double fromVal = _intactCompressiveStrengthBMParam.GetValue();
                if (fromVal != value)
                {
                    _intactCompressiveStrengthBMParam?.SetValue(value);
                    RaisePropertyChanged("IntactCompressiveStrength", fromVal, value);
                }
            }
        }

        /// <summary>
        /// CHILD materials get a per-material query parameter keyed by the material data type;
        /// others get a plain one. Both existence checks capture bmFunc now, so a later block model
        /// change needs this method to run again.
        /// </summary>
        private BlockModelMetaDataParameter InitIntactCompressiveStrengthBMParameter(bool disabled)
        {
            string displayName = "Intact Compressive Strength";
            DataTypeNameSet.DataTypeName dataType = RS3BlockModelDataTypeNamesSingleton.Instance.UCS;
            double defVal =  material.StagedProject.GetUnits().convert_pressure(100, 0);
            BlockModelFunctionData bmFunc = GetBMFunctionData();
            if (material.BlockType == MaterialData.BlockModelType.CHILD)
            {
                return new PerMaterialQueryBlockModelMetaDataParameter(displayName, dataType,
                    (b) => { return BlockModelHelperFunctions.BlockModelParametersExist(bmFunc, dataType, b); }, defVal,
                    GetBMFunctionData, material, RS3BlockModelDataTypeNamesSingleton.Instance.Material, disabled);
            }

            return new BlockModelMetaDataParameter(displayName, dataType,
                (b) => { return BlockModelHelperFunctions.BlockModelParametersExist(bmFunc, dataType, b); }, defVal,
                GetBMFunctionData, disabled);
        }

        /// <summary>
        /// Exposes the UCS parameter's dynamic source for the grid; replacing it is a reference
        /// comparison, so assigning the same object raises nothing.
        /// </summary>
        [System.ComponentModel.DisplayName("Intact Compressive Strength")]
        [LORRAVIA.SubDialogPropertyAttribute("PickList")]
        [LORRAVIA.SearchablePropertyAttribute(true, true)]

        [LORRAVIA.DisplayPropertyAttribute("UCS of intact rock (intact)", "(0,inf)", LORRAVIA.Unit.UnitType.PRESSURE, "IntactCompressiveStrength")]
        [LORRAVIA.BlockModelProperty]
        public LORRAVIA.PropertyDefinitions.DynamicProperty<double> IntactCompressiveStrength
        {
            get { return _intactCompressiveStrengthBMParam.Source; }
            set
            {
                if (!ReferenceEquals(_intactCompressiveStrengthBMParam.Source, value))
                {
                    var from = _intactCompressiveStrengthBMParam.Source;
                    _intactCompressiveStrengthBMParam.Source = value;
                    RaisePropertyChanged("IntactCompressiveStrength", from, value);
                } 
            }
        }

        /// <summary>
        /// Unstaged stages return the base value; otherwise the stage factor scales it, e.g. UCS
        /// 100 with factor 0.8 gives 80.
        /// </summary>
        public double IntactCompressiveStrengthAtStage(LORRAVIA.Stage s)
        {
            if (!IsStaged(s))
                return IntactCompressiveStrengthValue;

            return IntactCompressiveStrengthValue * material.StageFactors[s].GenHoekBrown_IntactCompressiveStrength;
        }

        /// <summary>
        /// Peak mb; in GSI mode it is overwritten whenever a peak GSI input changes.
        /// </summary>
        [System.ComponentModel.DisplayName("mb")]
        [LORRAVIA.SearchablePropertyAttribute(true, true)]
        [LORRAVIA.DisplayPropertyAttribute("mb Parameter", "[0,inf)", LORRAVIA.Unit.UnitType.UNITLESS, "MbParameter")]
        public double MbParameter
        {
            get { return _mbParameter; }
            set
            {
                if (_mbParameter != value)
                {
                    double mb = _mbParameter;
                    _mbParameter = value;
                    RaisePropertyChanged("MbParameter", mb, value);
                }
            }
        }

        /// <summary>
        /// Like the other AtStage methods, scales the stored field by the stage's factor; mb 1.677
        /// with factor 0.5 gives about 0.839.
        /// </summary>
        public double MbParameterAtStage(LORRAVIA.Stage s)
        {
            if (!IsStaged(s))
                return _mbParameter;

            return _mbParameter * material.StageFactors[s].GenHoekBrown_mbParameterPeak;
        }

        /// <summary>
        /// Peak a; GSI mode gives values just above 0.5, e.g. about 0.506 at GSI 50.
        /// </summary>
        [System.ComponentModel.DisplayName("a")]
        [LORRAVIA.SearchablePropertyAttribute(true, true)]
        [LORRAVIA.DisplayPropertyAttribute("a Parameter", "(0,1]", LORRAVIA.Unit.UnitType.UNITLESS, "AParameter")]
        public double AParameter
        {
            get { return _aParameter; }
            set
            {
                if (_aParameter != value)
                {
                    double a = _aParameter;
                    _aParameter = value;
                    RaisePropertyChanged("AParameter", a, value);
                }
            }
        }

        public double AParameterAtStage(LORRAVIA.Stage s)
        {
            if (!IsStaged(s))
                return _aParameter;

            return _aParameter * material.StageFactors[s].GenHoekBrown_aParameterPeak;
        }

        /// <summary>
        /// Peak s; GSI mode gives 1 at GSI 100 and D 0, and smaller values below.
        /// </summary>
        [System.ComponentModel.DisplayName("s")]
        [LORRAVIA.SearchablePropertyAttribute(true, true)]
        [LORRAVIA.DisplayPropertyAttribute("s Parameter", "[0,inf)", LORRAVIA.Unit.UnitType.UNITLESS, "SParameter")]
        public double SParameter
        {
            get { return _sParameter; }
            set
            {
                if (_sParameter != value)
                {
                    double s = _sParameter;
                    _sParameter = value;
                    RaisePropertyChanged("SParameter", s, value);
                }
            }
        }

        public double SParameterAtStage(LORRAVIA.Stage s)
        {
            if (!IsStaged(s))
                return _sParameter;

            return _sParameter * material.StageFactors[s].GenHoekBrown_sParameterPeak;
        }

        /// <summary>
        /// Reads 0 while the material is not plastic, though the stored value is kept and written
        /// to XML.
        /// </summary>
        [System.ComponentModel.DisplayName("Dilation")]
        [LORRAVIA.SearchablePropertyAttribute(true, true)]
        [LORRAVIA.DisplayPropertyAttribute("Dilation Parameter", "[0,MbParameterResidual]", LORRAVIA.Unit.UnitType.UNITLESS, "DilationParameter")]
        public double DilationParameter
        {
            get {
                double val = 0;
                if (IsPlastic)
                {
                    val = _dilationParameter;
                }
                return val;
            }
            set
            {
                if (value != _dilationParameter)
                {
                    double m = _dilationParameter;
                    _dilationParameter = value;
                    RaisePropertyChanged("DilationParameter", m, value);
                }
            }
        }

        /// <summary>
        /// Uses the stored field, so a non-plastic material can still return a nonzero staged
        /// dilation here.
        /// </summary>
        public double DilationParameterAtStage(LORRAVIA.Stage s)
        {
            if (!IsStaged(s))
                return _dilationParameter;

            return _dilationParameter * material.StageFactors[s].GenHoekBrown_DilationParameter;
        }

        /// <summary>
        /// Residual mb, shown as 0 while not plastic; in GSI mode it is rewritten whenever a
        /// residual GSI input changes.
        /// </summary>
        [LORRAVIA.DisplayPropertyAttribute("Residual mb Parameter", "[0,inf)", LORRAVIA.Unit.UnitType.UNITLESS, "MbParameterResidual")]
        public double MbParameterResidual
        {
            get
            {
                double val = 0;
                if (IsPlastic)
                {
                    val = _mbParameterResidual;
                }
                return val;
            }
            set
            {
                if (value != _mbParameterResidual)
                {
                    double m = _mbParameterResidual;
                    _mbParameterResidual = value;
                    RaisePropertyChanged("MbParameterResidual", m, value);
                }

            }
        }

        /// <summary>
        /// Scales the stored residual field, not the IsPlastic-gated getter.
        /// </summary>
        public double MbParameterResidualAtStage(LORRAVIA.Stage s)
        {
            if (!IsStaged(s))
                return _mbParameterResidual;

            return _mbParameterResidual * material.StageFactors[s].GenHoekBrown_mbParameterResidual;
        }

        [LORRAVIA.DisplayPropertyAttribute("Residual s Parameter", "[0,inf)", LORRAVIA.Unit.UnitType.UNITLESS, "SParameterResidual")]
        public double SParameterResidual
        {
            get
            {
                double val = 0;
                if (IsPlastic)
                {
                    val = _sParameterResidual;
                }
                return val;
            }
            set
            {
                if (value != _sParameterResidual)
                {
                    double s = _sParameterResidual;
                    _sParameterResidual = value;
                    RaisePropertyChanged("SParameterResidual", s, value);
                }
            }
        }

        /// <summary>
        /// Residual s staged from the stored field and the stage's residual s factor.
        /// </summary>
        public double SParameterResidualAtStage(LORRAVIA.Stage s)
        {
            if (!IsStaged(s))
                return _sParameterResidual;

            return _sParameterResidual * material.StageFactors[s].GenHoekBrown_sParameterResidual;
        }

        [LORRAVIA.DisplayPropertyAttribute("Residual a Parameter", "(0,1]", LORRAVIA.Unit.UnitType.UNITLESS, "AParameterResidual")]
        public double AParameterResidual
        {
            get
            {
                double val = 0;
                if (IsPlastic)
                {
                    val = _aParameterResidual;
                }
                return val;
            }
            set
            {
                if (value != _aParameterResidual)
                {
                    double a = _aParameterResidual;
                    _aParameterResidual = value;
                    RaisePropertyChanged("AParameterResidual", a, value);
                }
            }
        }

        /// <summary>
        /// Residual a staged from the stored field and the stage's residual a factor.
        /// </summary>
        public double AParameterResidualAtStage(LORRAVIA.Stage s)
        {
            if (!IsStaged(s))
                return _aParameterResidual;

            return _aParameterResidual * material.StageFactors[s].GenHoekBrown_aParameterResidual;
        }

        /// <summary>
        /// Marks the material as jointed; resetting, so toggling it can rebuild the property grid.
        /// </summary>
        [LORRAVIA.DisplayPropertyAttribute("Jointed Material", "IsJointed")]
        [LORRAVIA.ResettingPropertyAttribute]
        public bool IsJointed
        {
            get { return _isJointed; }
            set
            {
                if (_isJointed != value)
                {
                    bool ij = _isJointed;
                    _isJointed = value;
                    RaisePropertyChanged("IsJointed", ij, value);
                }
            }
        }

        /// <summary>
        /// Stored and copied here; buildTree adds a UseSSR node only when the project's strength
        /// reduction is on and CanSSR allows it.
        /// </summary>
        public bool SsrOption
        {
            get { return _ssrOption; }
            set
            {
                if (_ssrOption != value)
                {
                    bool ssr = _ssrOption;
                    _ssrOption = value;
                    RaisePropertyChanged("SsrOption", ssr, value);
                }
            }
        }

        /// <summary>
        /// Dynamic source of the peak GSI block-model parameter, exposed for the grid and pick
        /// list.
        /// </summary>
        [LORRAVIA.DisplayPropertyAttribute("GSI", "(0,100]", LORRAVIA.Unit.UnitType.UNITLESS, "GSI")]
        [LORRAVIA.SubDialogPropertyAttribute("PickList")]

        [LORRAVIA.BlockModelProperty]
        public LORRAVIA.PropertyDefinitions.DynamicProperty<double> GSI => GsiParameters.GSIBMParam;

        /// <summary>
        /// Stores the GSI and recomputes peak mb, s, a with the current mi and D, even in mb, s, a
        /// mode.
        /// </summary>
        public double GSIValue
        {
            get { return GsiParameters.GSI; }
            set
            {
                GsiParameters.GSI = value;
                computeMBAS(MIValue, value, D_FACTOR_Value);
                // With residual tied to peak, the residual GSI follows and residual constants are
                // recomputed; unlike the setResidualToPeak setter, this runs whether or not the
                // material is plastic.
                if (_setRtoP) GSIResidualValue = value;
            }
        }

        [LORRAVIA.DisplayPropertyAttribute("mi", "(0,50]", LORRAVIA.Unit.UnitType.UNITLESS, "MI")]
        [LORRAVIA.SubDialogPropertyAttribute("PickList")]

        [LORRAVIA.BlockModelProperty]
        public LORRAVIA.PropertyDefinitions.DynamicProperty<double> MI => GsiParameters.IntactRockConstantMIBMParam;
        /// <summary>
        /// Stores mi and recomputes peak constants; e.g. mi 10 with GSI 50 and D 0 gives mb ≈
        /// 1.677, and doubling mi doubles mb.
        /// </summary>
        public double MIValue
        {
            get { return GsiParameters.IntactRockConstantMI; }
            set
            {
                GsiParameters.IntactRockConstantMI = value;
                computeMBAS(value, GSIValue, D_FACTOR_Value);
                if (_setRtoP) MIResidualValue = value;
            }
        }

        [LORRAVIA.DisplayPropertyAttribute("d", "[0,1]", LORRAVIA.Unit.UnitType.UNITLESS, "D_FACTOR")]
        [LORRAVIA.SubDialogPropertyAttribute("PickList")]

        [LORRAVIA.BlockModelProperty]
        public LORRAVIA.PropertyDefinitions.DynamicProperty<double> D_FACTOR => GsiParameters.DisturbanceFactorDBMParam;
        /// <summary>
        /// Stores D and recomputes peak constants; raising D shrinks the exponent divisors of mb
        /// and s, lowering both for GSI below 100.
        /// </summary>
        public double D_FACTOR_Value
        {
            get { return GsiParameters.DisturbanceFactorD; }
            set
            {
                GsiParameters.DisturbanceFactorD = value;
                computeMBAS(MIValue, GSIValue, value);
                if (_setRtoP) D_FACTORResidual_Value = value;
            }
        }

        [LORRAVIA.DisplayPropertyAttribute("GSI Residual", "(0,100]", LORRAVIA.Unit.UnitType.UNITLESS, "GSIResidual")]
        [LORRAVIA.SubDialogPropertyAttribute("PickList")]

        [LORRAVIA.BlockModelProperty]
        public LORRAVIA.PropertyDefinitions.DynamicProperty<double> GSIResidual => GsiParameters.GSIResidualBMParam;

        /// <summary>
        /// Stores the residual GSI and recomputes only the residual constants, using the residual
        /// mi and D.
        /// </summary>
        public double GSIResidualValue
        {
            get { return GsiParameters.GSIResidual; }
            set
            {
                GsiParameters.GSIResidual = value;
                computeMBASResidual(MIResidualValue, value, D_FACTORResidual_Value);
            }
        }

        [LORRAVIA.DisplayPropertyAttribute("mi Residual", "(0,50]", LORRAVIA.Unit.UnitType.UNITLESS, "MIResidual")]
        [LORRAVIA.SubDialogPropertyAttribute("PickList")]

        [LORRAVIA.BlockModelProperty]
        public LORRAVIA.PropertyDefinitions.DynamicProperty<double> MIResidual => GsiParameters.IntactRockConstantMIResidualBMParam;

        /// <summary>
        /// Stores residual mi and recomputes residual constants with the residual GSI and D.
        /// </summary>
        public double MIResidualValue
        {
            get { return GsiParameters.IntactRockConstantMIResidual; }
            set
            {
                GsiParameters.IntactRockConstantMIResidual = value;
                computeMBASResidual(value, GSIResidualValue, D_FACTORResidual_Value);
            }
        }

        [LORRAVIA.DisplayPropertyAttribute("d Residual", "[0,1]", LORRAVIA.Unit.UnitType.UNITLESS, "D_FACTORResidual")]
        [LORRAVIA.SubDialogPropertyAttribute("PickList")]

        [LORRAVIA.BlockModelProperty]
        public LORRAVIA.PropertyDefinitions.DynamicProperty<double> D_FACTORResidual => GsiParameters.DisturbanceFactorDResidualBMParam;

        /// <summary>
        /// Stores residual D and recomputes residual constants with the residual mi and GSI.
        /// </summary>
        public double D_FACTORResidual_Value
        {
            get { return GsiParameters.DisturbanceFactorDResidual; }
            set
            {
                GsiParameters.DisturbanceFactorDResidual = value;
                computeMBASResidual(MIResidualValue, GSIResidualValue, value);
            }
        }

        /// <summary>
        /// Reading this while residual is tied to peak writes the peak GSI into the residual slot
        /// directly on GsiParameters, without recomputing residual mb, s, a.
        /// </summary>
        [LORRAVIA.DisplayPropertyAttribute("GSI Residual (set from peak)", "(0,inf)", LORRAVIA.Unit.UnitType.UNITLESS, "GSIResidualReadOnly")]
        [ReadOnly(true)]
        public double GSIResidualReadOnly
        {
            get
            {
                if (setResidualToPeak)
                    GsiParameters.GSIResidual = GSIValue;
                return GsiParameters.GSIResidual;
            }
        }

        /// <summary>
        /// Same read-time sync as GSIResidualReadOnly, for mi.
        /// </summary>
        [LORRAVIA.DisplayPropertyAttribute("mi Residual (set from peak)", "(0,inf)", LORRAVIA.Unit.UnitType.UNITLESS, "MIResidualReadOnly")]
        [ReadOnly(true)]
        public double MIResidualReadOnly
        {
            get
            {
                if (setResidualToPeak)
                    GsiParameters.IntactRockConstantMIResidual = MIValue;
                return GsiParameters.IntactRockConstantMIResidual;
            }
        }

        /// <summary>
        /// Same read-time sync, for D.
        /// </summary>
        [LORRAVIA.DisplayPropertyAttribute("d Residual (set from peak)", "[0,1]", LORRAVIA.Unit.UnitType.UNITLESS, "D_FACTORResidualReadOnly")]
        [ReadOnly(true)]
        public double D_FACTORResidualReadOnly
        {
            get
            {
                if (setResidualToPeak)
                    GsiParameters.DisturbanceFactorDResidual = D_FACTOR_Value;
                return GsiParameters.DisturbanceFactorDResidual;
            }
        }

        /// <summary>
        /// mb = mi·exp((GSI−100)/(28−14D)); with mi 10, GSI 50, D 0: 10·exp(−50/28) ≈ 1.677. At GSI
        /// 100 mb equals mi.
        /// </summary>
        public double computeMB(double mi, double gsi, double d)
        {
            return mi * Math.Exp((gsi - 100.0) / (28 - 14 * d));
        }
        /// <summary>
        /// s = exp((GSI−100)/(9−3D)) and ignores mi; GSI 50, D 0 gives exp(−5.556) ≈ 0.00387.
        /// </summary>
        public double computeS(double mi, double gsi, double d)
        {
            return Math.Exp((gsi - 100) / (9 - 3 * d));
        }
        /// <summary>
        /// a depends only on GSI: 0.5 + (exp(−GSI/15) − exp(−20/3))/6; GSI 50 gives 0.5 + (0.0357 −
        /// 0.0013)/6 ≈ 0.506, and GSI 100 gives exactly 0.5.
        /// </summary>
        public double computeA(double mi, double gsi, double d)
        {
            return 0.5 + (1.0 / 6.0) * (Math.Exp(-gsi / 15.0) - Math.Exp(-20.0 / 3.0));
        }

        /// <summary>
        /// Writes through the public setters so each changed constant raises its own change event.
        /// </summary>
        public void computeMBAS(double mi, double gsi, double d)
        {
            //Update peak MBAS
            MbParameter = computeMB(mi, gsi, d);
            // s and a are set after mb, each independently of the others' new values.
            SParameter = computeS(mi, gsi, d);
            AParameter = computeA(mi, gsi, d);
        }

        /// <summary>
        /// Residual counterpart of computeMBAS, writing the residual setters, which fire events
        /// even while the getters show 0.
        /// </summary>
        public void computeMBASResidual(double mi, double gsi, double d)
        {
            //Update residual MBAS
            MbParameterResidual = computeMB(mi, gsi, d);
            SParameterResidual = computeS(mi, gsi, d);
            AParameterResidual = computeA(mi, gsi, d);
        }

        /// <summary>
        /// Inverts computeA for GSI; mb and s are unused.
        /// </summary>
        private double computeGSI(double mb, double a, double s)
        {
            double retrievedGSI = 0;
            //if a < 0.5, GSI is indeterminate 
            if (a >= 0.5)
            {
                // a 0.5057 gives −15·ln(6·0.0057 + 0.0013) ≈ −15·ln(0.0357) ≈ 50; a exactly 0.5
                // gives 100. a below 0.5 returns 0, and results are clamped to [0,100].
                retrievedGSI = -15.0 * Math.Log(6.0 * (a - 0.5) + Math.Exp(-20.0 / 3.0));
                retrievedGSI = retrievedGSI > 100.0 ? 100.0 : retrievedGSI < 0.0 ? 0.0 : retrievedGSI;
            }

            return retrievedGSI;
        }

        /// <summary>
        /// Ignores a and s and reads the current GSIValue and D_FACTOR_Value instead, dividing mb
        /// by the factor computeMB multiplies by; mb 1.677 with GSI 50, D 0 gives mi ≈ 10.
        /// </summary>
        private double computeMi(double mb, double a, double s)
        {
            return mb / Math.Exp((GSIValue - 100.0) / (28 - 14 * D_FACTOR_Value));
        }

        /// <summary>
        /// Inverts computeS for D using the current GSIValue rather than an argument, clamping the
        /// result to [0,1].
        /// </summary>
        private double computeD(double mb, double a, double s)
        {
            double retrievedD = 0;
            //if s < 0, D is indeterminate
            if (s >= 0)
            {
                // GSI 50 and s 0.003866 give ln s ≈ −5.556, so 3 − (−50)/(−16.67) = 3 − 3 = 0.
                retrievedD = 3.0 - (GSIValue - 100.0) / (3.0 * Math.Log(s));
                retrievedD = retrievedD > 1.0 ? 1.0 : retrievedD < 0.0 ? 0.0 : retrievedD;
            }

            return retrievedD;
        }

        /// <summary>
        /// Sets GSI first, so computeMi and computeD then see the new GSI; computeMi still sees the
        /// D that was in place before this call. Values go straight into GsiParameters, so mb, s, a
        /// are not recomputed.
        /// </summary>
        public void computeAndSetGSIMiD(double mb, double a, double s)
        {
            GsiParameters.GSI = computeGSI(mb, a, s);
            RaisePropertyChanged("GSI");
            GsiParameters.IntactRockConstantMI = computeMi(mb, a, s);
            RaisePropertyChanged("MI");
            GsiParameters.DisturbanceFactorD = computeD(mb, a, s);
            RaisePropertyChanged("D_FACTOR");
        }

        /// <summary>
        /// Fills the residual slots using computeMi and computeD, which read the peak GSIValue and
        /// D_FACTOR_Value.
        /// </summary>
        public void computeAndSetGSIMiDResidual(double mb, double a, double s)
        {
            GsiParameters.GSIResidual = computeGSI(mb, a, s);
            RaisePropertyChanged("GSIResidual");
            GsiParameters.IntactRockConstantMIResidual = computeMi(mb, a, s);
            RaisePropertyChanged("MIResidual");
            GsiParameters.DisturbanceFactorDResidual = computeD(mb, a, s);
            RaisePropertyChanged("D_FACTORResidual");
        }

        /// <summary>
        /// Sets raw GSI, mi and D on GsiParameters with change events, without recomputing mb, s,
        /// a; callers needing new constants must run computeMBAS.
        /// </summary>
        public void ImportGSIMID(double gsi, double mi, double dFactor)
        {
            ImportGSI(gsi);
            ImportMI(mi);
            ImportDFactor(dFactor);
        }

        public void ImportDFactor(double dFactor)
        {
            GsiParameters.DisturbanceFactorD = dFactor;
            RaisePropertyChanged("D_FACTOR");
        }

        public void ImportMI(double mi)
        {
            GsiParameters.IntactRockConstantMI = mi;
            RaisePropertyChanged("MI");
        }

        public void ImportGSI(double gsi)
        {
            GsiParameters.GSI = gsi;
            RaisePropertyChanged("GSI");
        }

        /// <summary>
        /// Residual version of ImportGSIMID, also leaving the residual constants untouched.
        /// </summary>
        public void ImportGSIMIDResidual(double gsi, double mi, double dFactor)
        {
            ImportGSIResidual(gsi);
            ImportMIResidual(mi);
            ImportDFactorResidual(dFactor);
        }

        public void ImportDFactorResidual(double dFactor)
        {
            GsiParameters.DisturbanceFactorDResidual = dFactor;
            RaisePropertyChanged("D_FACTORResidual");
        }

        public void ImportMIResidual(double mi)
        {
            GsiParameters.IntactRockConstantMIResidual = mi;
            RaisePropertyChanged("MIResidual");
        }

        public void ImportGSIResidual(double gsi)
        {
            GsiParameters.GSIResidual = gsi;
            RaisePropertyChanged("GSIResidual");
        }

        /// <summary>
        /// Unitless view of the shared cutoff number, shown when the Hoek-Martin option is chosen.
        /// </summary>
        [LORRAVIA.DisplayPropertyAttribute("Hoek-Martin mi", "[0,inf)", LORRAVIA.Unit.UnitType.UNITLESS, "TensionCutoffMi")]
        public double TensionCutoffMi
        {
            get
            {
                return TensionCutoffValue;
            }
            set
            {
                TensionCutoffValue = value;
            }
        }

        /// <summary>
        /// Pressure view of the same number, shown for the user-defined option; switching options
        /// keeps the stored number as it is.
        /// </summary>
        [LORRAVIA.DisplayPropertyAttribute("Tensile Cutoff", "[0,inf)", LORRAVIA.Unit.UnitType.PRESSURE, "TensionCutoffUD")]
        public double TensionCutoffUD
        {
            get
            {
                return TensionCutoffValue;
            }
            set
            {
                TensionCutoffValue = value;
            }
        }

        /// <summary>
        /// Builds the grid tree only for an RS3Project; any other project gets an empty tree rooted
        /// at this object.
        /// </summary>
        public override LORRAVIA.RFCPropertyTree buildTree(LORRAVIA.IStagedProject proj)
        {
            RS3Project stagedProject = proj as RS3Project;
            LORRAVIA.RFCPropertyTree tree = new LORRAVIA.RFCPropertyTree(this);
            if (stagedProject != null)
            {
                tree.AddNodeToRoot("IsPlastic");
                tree.AddNodeToRoot("UsingGSI_MI_D_Calc");

                int peak = tree.AddNodeToRoot("Peak Strength");

                tree.AddNodeAsChild(peak, "IntactCompressiveStrength");


                // GSI mode shows the three GSI inputs; otherwise the constants themselves.
                if (UsingGSI_MI_D_Calc)
                {
                    tree.AddNodeAsChild(peak, "GSI");
                    tree.AddNodeAsChild(peak, "MI");
                    tree.AddNodeAsChild(peak, "D_FACTOR");
                }
                else
                {
                    tree.AddNodeAsChild(peak, "MbParameter");
                    tree.AddNodeAsChild(peak, "SParameter");
                    tree.AddNodeAsChild(peak, "AParameter");
                }

                // Residual strength, dilation and the SSR node appear only for plastic materials.
                if (IsPlastic)
                {
                    int residual = tree.AddNodeToRoot("Residual Strength");

                    if (UsingGSI_MI_D_Calc)
                    {
                        // The residual-to-peak flag is placed under the peak node and is read-only
                        // when the block model contains blocks, matching fromXML forcing it off in
                        // that case.
                        if (stagedProject.PropertyFunctions.BlockModelFunction.ContainsBlocks)
                            tree.AddNodeAsChild(peak, nameof(readOnlySetResidualToPeak));
                        else
                            tree.AddNodeAsChild(peak, nameof(setResidualToPeak));

                        // When tied to peak, the read-only residual views are shown; reading them
                        // syncs residual to peak.
                        if (setResidualToPeak)
                        {
                            tree.AddNodeAsChild(residual, nameof(GSIResidualReadOnly));
                            tree.AddNodeAsChild(residual, nameof(MIResidualReadOnly));
                            tree.AddNodeAsChild(residual, nameof(D_FACTORResidualReadOnly));
                        }
                        else
                        {
                            tree.AddNodeAsChild(residual, nameof(GSIResidual));
                            tree.AddNodeAsChild(residual, nameof(MIResidual));
                            tree.AddNodeAsChild(residual, nameof(D_FACTORResidual));
                        }
                    }
                    else
                    {
                        tree.AddNodeAsChild(residual, "MbParameterResidual");
                        tree.AddNodeAsChild(residual, "SParameterResidual");
                        tree.AddNodeAsChild(residual, "AParameterResidual");
                    }
                    tree.AddNodeAsChild(residual, "DilationParameter");
                    // UseSSR is listed only if strength reduction is on for the project and CanSSR
                    // allows it.
                    if (stagedProject.SSRSetting.SRF_is_on && CanSSR())
                    {
                        tree.AddNodeAsChild(residual, "UseSSR");
                    }
                }

                tree.AddNodeToRoot("TensionCutoff");

                // The shared cutoff number appears under the view whose unit fits the chosen
                // option; NONE adds no value node.
                if (TensionCutoff == TensionCutoffOption.USER_DEFINED)
                    tree.AddNodeToRoot("TensionCutoffUD");
                else if (TensionCutoff == TensionCutoffOption.HOEK_MARTIN)
                    tree.AddNodeToRoot("TensionCutoffMi");

                // Unsaturated soil settings are appended as the last subtree.
                tree.AddSubTreeToRoot(UnsaturatedSoil.buildTree(proj));
            }
            return tree;
        }

        /// <summary>
        /// Fills values from block-model means for this material's blocks. It does nothing unless a
        /// block model is loaded and the material is a CHILD.
        /// </summary>
        public void OnQueryNumericParametersByMaterial(BlockModelFunctionData bmFuncData, LORRAVIA.PropertyData propData)
        {
            if (bmFuncData?.BlockModelNew == null || material.BlockType != MaterialData.BlockModelType.CHILD)
                return;

            if (_intactCompressiveStrengthBMParam.BlockModelParameterExist)
            {
                NumericPerMaterialQuery query =
                    new NumericPerMaterialQuery(bmFuncData.BlockModelNew,
                        bmFuncData.BlockModelNew.TryGetDataType<double>(RS3BlockModelDataTypeNamesSingleton.Instance
                            .UCS),
                        bmFuncData.BlockModelNew.TryGetDataType<string>(RS3BlockModelDataTypeNamesSingleton.Instance
                            .Material), material.ID);

                // The mean of the UCS column over blocks tagged with this material's ID; an
                // invalid query sets 0.
                IntactCompressiveStrengthValue = query.IsQueryValid ? query.mean() : 0;
            }

            // GSI, mi and D are filled by the nested object, using propData's ID for the material
            // match.
            _gsiParameters.OnQueryNumericParametersByMaterial(bmFuncData, propData);
        }

        /// <summary>
        /// Only parameters that have a block-model column are reset: UCS to 0, GSI inputs per the
        /// nested reset.
        /// </summary>
        public void ResetToDefaultNumeric()
        {
            if (_intactCompressiveStrengthBMParam.BlockModelParameterExist)
            {
                IntactCompressiveStrengthValue = 0;
            }

            _gsiParameters.ResetToDefaultNumeric();
        }

        /// <summary>
        /// True when the project has no property functions, no block model function, or no imported
        /// block model in it.
        /// </summary>
        public bool ProjectHasNoImportedBlockModel => (material.StagedProject as RS3Project).PropertyFunctions?.BlockModelFunction?.BlockModelNew == null;

        /// <summary>
        /// Expandable in the grid; nested property changes also raise a "GsiParameters" event under
        /// this name.
        /// </summary>
        [ExpandableObject]
        public GSIParameters GsiParameters => _gsiParameters;

        /// <summary>
        /// Holds GSI, mi and D for peak and residual in block-model-aware parameters, plus the
        /// inputs and results of the rock-mass modulus calculation.
        /// </summary>
        public class GSIParameters : LORRAVIA.PropertyChangedRaiser, LORRAVIA.IXMLConvertible, INumericPerMaterialQueryable
        {
            /// <summary>
            /// Defaults used by RestoreDefaults, the per-material query fallbacks and
            /// ResetToDefaultNumeric.
            /// </summary>
            private const double DEFAULT_GSI = 50;
            private const double DEFAULT_INTACT_ROCK_CONSTANT_MI = 10;
            private const double DEFAULT_DISTURBANCE_FACTOR_D = 0;
            /// <summary>
            /// Stored in XML as an integer, so member order is part of the file format; computeERM
            /// switches on it.
            /// </summary>
            public enum RockMassElasticModulusMethod
            {
                [System.ComponentModel.Description("Generalized Hoek Diederichs")]
                GENERALIZED_HOEK_DIEDERICHS = 0,
                [System.ComponentModel.Description("Simplified Hoek Diederichs")]
                SIMPLIFIED_HOEK_DIEDERICHS,
                [System.ComponentModel.Description("Hoek, Carranza-Torres, Corkum")]
                HOEK_CARRANZA_TORRES_CORKUM
            }

            /// <summary>
            /// One parameter per peak or residual input; each holds a value and whether it comes
            /// from the block model.
            /// </summary>
            private BlockModelMetaDataParameter _gsiBMParam;
            private BlockModelMetaDataParameter _gsiResidualBMParam;
            private BlockModelMetaDataParameter _miBMParam;
            private BlockModelMetaDataParameter _miResidualBMParam;
            private BlockModelMetaDataParameter _dBMParam;
            private BlockModelMetaDataParameter _dResidualBMParam;

            /// <summary>
            /// ERM and ERMResidual are outputs of updateERM; the GHD fields feed the generalized
            /// method, which uses Ei directly or MR times UCS.
            /// </summary>
            private bool _computeRockMassElasticModulus;
            private double _erm;
            private double _ermResidual;
            private RockMassElasticModulusMethod _ermMethod;
            private bool _ghd_UseEiNotMR;
            private double _ghd_MR;
            private double _ghd_Ei;

            private BlockModelMetaDataParameter.BMFunctionObtainDelegate _bmFuncObtainer;

            /// <summary>
            /// Leaves all six parameter fields null; Init or clone must run before any GSI, mi or D
            /// property is read or written.
            /// </summary>
            public GSIParameters()
            {
                
            }

            /// <summary>
            /// Builds the parameters and then writes defaults into them, so any prior values are
            /// lost.
            /// </summary>
            public void Init(LORRAVIA.Units units, BlockModelMetaDataParameter.BMFunctionObtainDelegate bmFuncObtainer, MaterialData mat)
            {
                InitBMParameters(bmFuncObtainer, mat);
                RestoreDefaults(units);
            }

            /// <summary>
            /// The block model function is fetched once here and captured by every existence check,
            /// so a later block model change needs this to run again.
            /// </summary>
            private void InitBMParameters(BlockModelMetaDataParameter.BMFunctionObtainDelegate bmFuncObtainer, MaterialData mat)
            {
                bool isPerMaterialQuery = mat.BlockType == MaterialData.BlockModelType.CHILD;
                BlockModelFunctionData bmFuncData = bmFuncObtainer();


                _gsiBMParam = InstantiateBMParameter(isPerMaterialQuery, DEFAULT_GSI, mat,
                    RS3BlockModelDataTypeNamesSingleton.Instance.GSI, bmFuncData, bmFuncObtainer);
                _gsiResidualBMParam = InstantiateBMParameter(isPerMaterialQuery, DEFAULT_GSI, mat,
                    RS3BlockModelDataTypeNamesSingleton.Instance.GHBResidualGSI, bmFuncData, bmFuncObtainer);
                _miBMParam = InstantiateBMParameter(isPerMaterialQuery, DEFAULT_INTACT_ROCK_CONSTANT_MI, mat,
                    RS3BlockModelDataTypeNamesSingleton.Instance.MI, bmFuncData, bmFuncObtainer);
                _miResidualBMParam = InstantiateBMParameter(isPerMaterialQuery, DEFAULT_INTACT_ROCK_CONSTANT_MI, mat,
                    RS3BlockModelDataTypeNamesSingleton.Instance.GHBResidualMI, bmFuncData, bmFuncObtainer);
                _dBMParam = InstantiateBMParameter(isPerMaterialQuery, 0.0, mat,
                    RS3BlockModelDataTypeNamesSingleton.Instance.D, bmFuncData, bmFuncObtainer);
                _dResidualBMParam = InstantiateBMParameter(isPerMaterialQuery, 0.0, mat,
                    RS3BlockModelDataTypeNamesSingleton.Instance.GHBResidualD, bmFuncData, bmFuncObtainer);
            }


            /// <summary>
            /// CHILD materials get per-material query parameters keyed by the material data type;
            /// the parameter's display name is the data type's own name.
            /// </summary>
            static BlockModelMetaDataParameter InstantiateBMParameter(bool isPerMaterialQuery, double defaultValue,
                MaterialData matData, DataTypeNameSet.DataTypeName dt, BlockModelFunctionData funcData, BlockModelMetaDataParameter.BMFunctionObtainDelegate functionObtainer, bool disabled = false)
            {
                if (isPerMaterialQuery)
                {
                    return new PerMaterialQueryBlockModelMetaDataParameter(dt.Name, dt,
                        (b) => { return BlockModelHelperFunctions.BlockModelParametersExist(funcData, dt, b); },
                        defaultValue, functionObtainer, matData, RS3BlockModelDataTypeNamesSingleton.Instance.Material, disabled);
                }

                return new BlockModelMetaDataParameter(dt.Name, dt,
                    (b) => { return BlockModelHelperFunctions.BlockModelParametersExist(funcData, dt, b); },
                    defaultValue, functionObtainer, disabled);
            }

            /// <summary>
            /// Writes through the properties, so change events fire for values that differ. Ei is
            /// 20000 converted to the given units, while MR stays a plain 400 ratio.
            /// </summary>
            public void RestoreDefaults(LORRAVIA.Units units)
            {
                GSI = DEFAULT_GSI;
                GSIResidual = DEFAULT_GSI;
                IntactRockConstantMI = DEFAULT_INTACT_ROCK_CONSTANT_MI;
                IntactRockConstantMIResidual = DEFAULT_INTACT_ROCK_CONSTANT_MI;
                DisturbanceFactorD = 0;
                DisturbanceFactorDResidual = 0;
                ComputeRockMassElasticModulus = true;
                ERMMethod = RockMassElasticModulusMethod.GENERALIZED_HOEK_DIEDERICHS;
                GHD_UseEiNotMR = true;
                GHD_Ei = units.convert_pressure(20000, 0);
                GHD_MR = 400;
            }

            /// <summary>
            /// Builds fresh parameters for the given material and copies values and block-model
            /// flags into them, without running RestoreDefaults.
            /// </summary>
            public GSIParameters clone(BlockModelMetaDataParameter.BMFunctionObtainDelegate bmFuncObtainer, MaterialData mat)
            {
                GSIParameters new_params = new GSIParameters();

                new_params.InitBMParameters(bmFuncObtainer, mat);
                new_params.GSI = GSI;
                new_params.GSIResidual = GSIResidual;
                new_params.IntactRockConstantMI = IntactRockConstantMI;
                new_params.IntactRockConstantMIResidual = IntactRockConstantMIResidual;
                new_params.DisturbanceFactorD = DisturbanceFactorD;
                new_params.DisturbanceFactorDResidual = DisturbanceFactorDResidual;
                new_params._erm = _erm;
                new_params._ermResidual = _ermResidual;
                new_params._ghd_Ei = _ghd_Ei;
                new_params._ghd_MR = _ghd_MR;
                new_params._ghd_UseEiNotMR = _ghd_UseEiNotMR;
                new_params._ermMethod = _ermMethod;
                new_params._gsiBMParam.UseBlockModelParameterMeta = _gsiBMParam.UseBlockModelParameterMeta;
                new_params._gsiResidualBMParam.UseBlockModelParameterMeta = _gsiResidualBMParam.UseBlockModelParameterMeta;
                new_params._miBMParam.UseBlockModelParameterMeta = _miBMParam.UseBlockModelParameterMeta;
                new_params._miResidualBMParam.UseBlockModelParameterMeta = _miResidualBMParam.UseBlockModelParameterMeta;
                new_params._dBMParam.UseBlockModelParameterMeta = _dBMParam.UseBlockModelParameterMeta;
                new_params._dResidualBMParam.UseBlockModelParameterMeta = _dResidualBMParam.UseBlockModelParameterMeta;

                // The copy computes the rock-mass modulus only if the source did and no block
                // model is imported; bmFuncObtainer must return non-null here.
                bool hasImportedModel = bmFuncObtainer().BlockModelNew != null;
                new_params._computeRockMassElasticModulus = !hasImportedModel && _computeRockMassElasticModulus;

                return new_params;
            }

            /// <summary>
            /// GSI, mi and D go through the properties with events; the modulus settings are
            /// written to fields without events, and the compute flag is copied as is.
            /// </summary>
            public void copyFrom(GSIParameters temp)
            {
                GSI = temp.GSI;
                GSIResidual = temp.GSIResidual;
                IntactRockConstantMI = temp.IntactRockConstantMI;
                IntactRockConstantMIResidual = temp.IntactRockConstantMIResidual;
                DisturbanceFactorD = temp.DisturbanceFactorD;
                DisturbanceFactorDResidual = temp.DisturbanceFactorDResidual;
                _computeRockMassElasticModulus = temp._computeRockMassElasticModulus;
                _erm = temp._erm;
                _ermResidual = temp._ermResidual;
                _ghd_Ei = temp._ghd_Ei;
                _ghd_MR = temp._ghd_MR;
                _ghd_UseEiNotMR = temp._ghd_UseEiNotMR;
                _ermMethod = temp._ermMethod;
                _gsiBMParam.UseBlockModelParameterMeta = temp._gsiBMParam.UseBlockModelParameterMeta;
                _gsiResidualBMParam.UseBlockModelParameterMeta = temp._gsiResidualBMParam.UseBlockModelParameterMeta;
                _miBMParam.UseBlockModelParameterMeta = temp._miBMParam.UseBlockModelParameterMeta;
                _miResidualBMParam.UseBlockModelParameterMeta = temp._miResidualBMParam.UseBlockModelParameterMeta;
                _dBMParam.UseBlockModelParameterMeta = temp._dBMParam.UseBlockModelParameterMeta;
                _dResidualBMParam.UseBlockModelParameterMeta = temp._dResidualBMParam.UseBlockModelParameterMeta;
            }

            /// <summary>
            /// Keys here must match fromXML; ERMMethod is written as its integer.
            /// </summary>
            public virtual LORRAVIA.XObjectElement toXML(LORRAVIA.XObjectElement xGSI, LORRAVIA.XDocumentWithMetadata xDoc)
            {
                xGSI.Item("GSI", GSI);
                xGSI.Item("GSIResidual", GSIResidual);
                xGSI.Item("IntactRockConstantMI", IntactRockConstantMI);
                xGSI.Item("IntactRockConstantMIResidual", IntactRockConstantMIResidual);
                xGSI.Item("DisturbanceFactorD", DisturbanceFactorD);
                xGSI.Item("DisturbanceFactorDResidual", DisturbanceFactorDResidual);
                xGSI.Item("ComputeRockMassElasticModulus", this.ComputeRockMassElasticModulus);
                xGSI.Item("ERMMethod", (int)ERMMethod);
                xGSI.Item("GHD_UseEiNotMR", this.GHD_UseEiNotMR);
                xGSI.Item("GHD_Ei", this.GHD_Ei);
                xGSI.Item("GHD_MR", this.GHD_MR);
                xGSI.Item("UseBlockModelGSI", _gsiBMParam.UseBlockModelParameterMeta);
                xGSI.Item("UseBlockModelGSIResidual", _gsiResidualBMParam.UseBlockModelParameterMeta);
                xGSI.Item("UseBlockModelMI", _miBMParam.UseBlockModelParameterMeta);
                xGSI.Item("UseBlockModelMIResidual", _miResidualBMParam.UseBlockModelParameterMeta);
                xGSI.Item("UseBlockModelD", _dBMParam.UseBlockModelParameterMeta);
                xGSI.Item("UseBlockModelDResidual", _dResidualBMParam.UseBlockModelParameterMeta);
                return xGSI;
            }

            /// <summary>
            /// Reads through the properties, so each changed value raises its events.
            /// </summary>
            public virtual void fromXML(LORRAVIA.XObjectElement xGSI, LORRAVIA.XDocumentWithMetadata xDoc)
            {
                GSI = xGSI.Item("GSI", GSI);
                GSIResidual = xGSI.Item("GSIResidual", GSIResidual);
                IntactRockConstantMI = xGSI.Item("IntactRockConstantMI", IntactRockConstantMI);
                IntactRockConstantMIResidual = xGSI.Item("IntactRockConstantMIResidual", IntactRockConstantMIResidual);
                DisturbanceFactorD = xGSI.Item("DisturbanceFactorD", DisturbanceFactorD);
                DisturbanceFactorDResidual = xGSI.Item("DisturbanceFactorDResidual", DisturbanceFactorDResidual);
                ComputeRockMassElasticModulus = xGSI.Item("ComputeRockMassElasticModulus", ComputeRockMassElasticModulus);
                ERMMethod = (RockMassElasticModulusMethod)xGSI.Item("ERMMethod", (int)ERMMethod);
                GHD_UseEiNotMR = xGSI.Item("GHD_UseEiNotMR", GHD_UseEiNotMR);
                GHD_Ei = xGSI.Item("GHD_Ei", GHD_Ei);
                GHD_MR = xGSI.Item("GHD_MR", GHD_MR);
                _gsiBMParam.UseBlockModelParameterMeta = xGSI.Item("UseBlockModelGSI", _gsiBMParam.UseBlockModelParameterMeta);
                _gsiResidualBMParam.UseBlockModelParameterMeta = xGSI.Item("UseBlockModelGSIResidual", _gsiResidualBMParam.UseBlockModelParameterMeta);
                _miBMParam.UseBlockModelParameterMeta = xGSI.Item("UseBlockModelMI", _miBMParam.UseBlockModelParameterMeta);
                _miResidualBMParam.UseBlockModelParameterMeta = xGSI.Item("UseBlockModelMIResidual", _miResidualBMParam.UseBlockModelParameterMeta);
                _dBMParam.UseBlockModelParameterMeta = xGSI.Item("UseBlockModelD", _dBMParam.UseBlockModelParameterMeta);
                _dResidualBMParam.UseBlockModelParameterMeta = xGSI.Item("UseBlockModelDResidual", _dResidualBMParam.UseBlockModelParameterMeta);
            }

            /// <summary>
            /// Each UseBlockModel property only flips the flag on its parameter; the matching Exist
            /// property reports whether the block model holds that column.
            /// </summary>
            public bool UseBlockModelGSI
            {
                get{ return _gsiBMParam.UseBlockModelParameterMeta; }
                set{ _gsiBMParam.UseBlockModelParameterMeta = value; }
            }

            public bool GSIBlockModelParameterExist => _gsiBMParam.BlockModelParameterExist;

            public bool UseBlockModelGSIResidual
            {
                get { return _gsiResidualBMParam.UseBlockModelParameterMeta; }
                set { _gsiResidualBMParam.UseBlockModelParameterMeta = value; }
            }

            public bool GSIResidualBlockModelParameterExist => _gsiResidualBMParam.BlockModelParameterExist;
            
            public bool UseBlockModelIntactRockConstantMI
            {
                get { return _miBMParam.UseBlockModelParameterMeta; }
                set { _miBMParam.UseBlockModelParameterMeta = value; }
            }

            public bool IntactRockConstantMIBlockModelParameterExist => _miBMParam.BlockModelParameterExist;
            
            public bool UseBlockModelIntactRockConstantMIResidual
            {
                get { return _miResidualBMParam.UseBlockModelParameterMeta; }
                set { _miResidualBMParam.UseBlockModelParameterMeta = value; }
            }

            public bool IntactRockConstantMIResidualBlockModelParameterExist => _miResidualBMParam.BlockModelParameterExist;
            
            public bool UseBlockModelDisturbanceFactorD
            {
                get { return _dBMParam.UseBlockModelParameterMeta; }
                set { _dBMParam.UseBlockModelParameterMeta = value; }
            }

            public bool DisturbanceFactorDBlockModelParameterExist => _dBMParam.BlockModelParameterExist;
            
            public bool UseBlockModelDisturbanceFactorDResidual
            {
                get { return _dResidualBMParam.UseBlockModelParameterMeta; }
                set { _dResidualBMParam.UseBlockModelParameterMeta = value; }
            }

            public bool DisturbanceFactorDResidualBlockModelParameterExit => _dResidualBMParam.BlockModelParameterExist;
            
            /// <summary>
            /// Peak and residual moduli share the method, Ei, MR and UCS and differ only in the GSI
            /// and D passed in.
            /// </summary>
            public void updateERM(double intactCompressiveStrength, LORRAVIA.Units units)
            {
                ERM = this.computeERM(ERMMethod, GSI, DisturbanceFactorD, GHD_UseEiNotMR, GHD_Ei, GHD_MR, intactCompressiveStrength, units);
                ERMResidual = this.computeERM(ERMMethod, GSIResidual, DisturbanceFactorDResidual, GHD_UseEiNotMR, GHD_Ei, GHD_MR, intactCompressiveStrength, units);
            }

            /// <summary>
            /// Only Ei is a pressure here; MR, GSI, mi and D are unitless.
            /// </summary>
            public virtual void ConvertToUnit(LORRAVIA.Units oldUnit, LORRAVIA.Units newUnit)
            {
                GHD_Ei = LORRAVIA.Units.SpecialConversions(_ghd_Ei, oldUnit, newUnit, LORRAVIA.Unit.UnitType.PRESSURE, 3);
            }

            public LORRAVIA.PropertyDefinitions.DynamicProperty<double> GSIBMParam => _gsiBMParam.Source;

            /// <summary>
            /// Each of these six properties raises its own change and a "GsiParameters" change only
            /// when the value differs, so the parent's expandable view refreshes too.
            /// </summary>
            public double GSI
            {
                get { return _gsiBMParam.GetValue(); }
                set
                {
                    var from = _gsiBMParam.GetValue();
                    if (from != value)
                    {
                        _gsiBMParam?.SetValue(value);
                        RaisePropertyChanged("GSI", from, value);
                        RaisePropertyChanged("GsiParameters");
                    }
                }
            }

            public LORRAVIA.PropertyDefinitions.DynamicProperty<double> GSIResidualBMParam => _gsiResidualBMParam.Source;

            public double GSIResidual
            {
                get { return _gsiResidualBMParam.GetValue(); }
                set
                {
                    var from = _gsiResidualBMParam.GetValue();
                    if (from != value)
                    {
                        _gsiResidualBMParam?.SetValue(value);
                        RaisePropertyChanged("GSIResidual", from, value);
                        RaisePropertyChanged("GsiParameters");
                    }
                }
            }

            public LORRAVIA.PropertyDefinitions.DynamicProperty<double> IntactRockConstantMIBMParam => _miBMParam.Source;

            public double IntactRockConstantMI
            {
                get { return _miBMParam.GetValue(); }
                set
                {
                    var from = _miBMParam.GetValue();
                    if (from != value)
                    {
                        _miBMParam?.SetValue(value);
                        RaisePropertyChanged("IntactRockConstantMI", from, value);
                        RaisePropertyChanged("GsiParameters");
                    }
                }
            }

            public LORRAVIA.PropertyDefinitions.DynamicProperty<double> IntactRockConstantMIResidualBMParam =>
                _miResidualBMParam.Source;

            public double IntactRockConstantMIResidual
            {
                get { return _miResidualBMParam.GetValue(); }
                set
                {
                    var from = _miResidualBMParam.GetValue();
                    if (from != value)
                    {
                        _miResidualBMParam?.SetValue(value);
                        RaisePropertyChanged("IntactRockConstantMIResidual", from, value);
                        RaisePropertyChanged("GsiParameters");
                    }
                }
            }

            public LORRAVIA.PropertyDefinitions.DynamicProperty<double> DisturbanceFactorDBMParam => _dBMParam.Source;

            public double DisturbanceFactorD
            {
                get { return _dBMParam.GetValue(); }
                set
                {
                    var from = _dBMParam.GetValue();
                    if (from != value)
                    {
                        _dBMParam?.SetValue(value);
                        RaisePropertyChanged("DisturbanceFactorD", from, value);
                        RaisePropertyChanged("GsiParameters");
                    }
                }
            }

            public LORRAVIA.PropertyDefinitions.DynamicProperty<double> DisturbanceFactorDResidualBMParam =>
                _dResidualBMParam.Source;

            public double DisturbanceFactorDResidual
            {
                get { return _dResidualBMParam.GetValue(); }
                set
                {
                    var from = _dResidualBMParam.GetValue();
                    if (from != value)
                    {
                        _dResidualBMParam?.SetValue(value);
                        RaisePropertyChanged("DisturbanceFactorDResidual", from, value);
                        RaisePropertyChanged("GsiParameters");
                    }
                }
            }

            /// <summary>
            /// Toggled off by the owning strength whenever a block model is imported or parameters
            /// are refreshed.
            /// </summary>
            public bool ComputeRockMassElasticModulus
            {
                get { return _computeRockMassElasticModulus; }
                set
                {
                    if (_computeRockMassElasticModulus != value)
                    {
                        bool from = _computeRockMassElasticModulus;
                        _computeRockMassElasticModulus = value;
                        RaisePropertyChanged("ComputeRockMassElasticModulus", from, value);
                        RaisePropertyChanged("GsiParameters");
                    }
                }
            }

            public double ERM
            {
                get { return _erm; }
                set
                {
                    if (_erm != value)
                    {
                        double from = _erm;
                        _erm = value;
                        RaisePropertyChanged("ERM", from, value);
                        RaisePropertyChanged("GsiParameters");
                    }
                }
            }

            public double ERMResidual
            {
                get { return _ermResidual; }
                set
                {
                    if (_ermResidual != value)
                    {
                        double from = _ermResidual;
                        _ermResidual = value;
                        RaisePropertyChanged("ERMResidual", from, value);
                        RaisePropertyChanged("GsiParameters");
                    }
                }
            }

            public RockMassElasticModulusMethod ERMMethod
            {
                get { return _ermMethod; }
                set
                {
                    if (_ermMethod != value)
                    {
                        RockMassElasticModulusMethod from = _ermMethod;
                        _ermMethod = value;
                        RaisePropertyChanged("ERMMethod", from, value);
                    }
                }
            }

            /// <summary>
            /// Chooses between Ei used directly and MR times UCS in the generalized method.
            /// </summary>
            public bool GHD_UseEiNotMR
            {
                get { return _ghd_UseEiNotMR; }
                set
                {
                    if (_ghd_UseEiNotMR != value)
                    {
                        bool from = _ghd_UseEiNotMR;
                        _ghd_UseEiNotMR = value;
                        RaisePropertyChanged("GHD_UseEiNotMR", from, value);
                        RaisePropertyChanged("GsiParameters");
                    }
                }
            }

            /// <summary>
            /// Modulus ratio multiplied by UCS when Ei is not used; unitless.
            /// </summary>
            public double GHD_MR
            {
                get { return _ghd_MR; }
                set
                {
                    if (_ghd_MR != value)
                    {
                        double from = _ghd_MR;
                        _ghd_MR = value;
                        RaisePropertyChanged("GHD_MR", from, value);
                        RaisePropertyChanged("GsiParameters");
                    }
                }
            }

            public double GHD_Ei
            {
                get { return _ghd_Ei; }
                set
                {
                    if (_ghd_Ei != value)
                    {
                        double from = _ghd_Ei;
                        _ghd_Ei = value;
                        RaisePropertyChanged("GHD_Ei", from, value);
                        RaisePropertyChanged("GsiParameters");
                    }
                }
            }

            //This rock mass elastic modulus computation is already in usi and si form with the units passed in, 
            //if this is to be used with a non unit system sensitive field, then either fix this to always return in ksi, or pass in imperial units
            //units parameter not necessary unless we stop returning ERM in stress units that are dictated by argument `units`
            public double computeERM(RockMassElasticModulusMethod method, double gsi, double d, bool useEiNotMR, double Ei, double MR, double ICS, LORRAVIA.Units units)
            {
                // Converts UCS and Ei into the metric MPa system, evaluates the chosen method
                // there and converts the result back into units; an unmatched method leaves 0.
                double val = 0;
                LORRAVIA.Units usiUnits = new LORRAVIA.Units();
                usiUnits.Unit_System = LORRAVIA.Units.UnitSystem.LORRAVIA_METRIC_MPA;
                double ICSUSI = LORRAVIA.Units.SpecialConversions(ICS, units, usiUnits, LORRAVIA.Unit.UnitType.PRESSURE, 3);
                double EiUSI = LORRAVIA.Units.SpecialConversions(Ei, units, usiUnits, LORRAVIA.Unit.UnitType.PRESSURE, 3);
                switch (method)
                {
                    case RockMassElasticModulusMethod.HOEK_CARRANZA_TORRES_CORKUM:
                        // UCS 50 MPa, GSI 50, D 0: 1000·1·√0.5·10^1 ≈ 7071 MPa. At UCS 100 both
                        // branches give the same value since √1 = 1.
                        if (ICSUSI < 100)
                        {
                            val = 1000 * (1 - d / 2) * Math.Sqrt(ICSUSI / 100) * Math.Pow(10, ((gsi - 10.0) / 40.0)); //if ICSUSI unconstrained compressive strength < 100 MPa
                        }
                        else
                        {
                            val = 1000 * (1 - d / 2) * Math.Pow(10, ((gsi - 10.0) / 40.0));  //if ICSUSI unconstrained compressive strength > 100 MPa
                        }
                        break;
                    case RockMassElasticModulusMethod.SIMPLIFIED_HOEK_DIEDERICHS:
                        // GSI 50, D 0: 100000/(1 + e^(25/11)) ≈ 100000/10.71 ≈ 9340 MPa; D raises
                        // the threshold in the exponent and halves the top at D 1.
                        val = 100000 * ((1 - d / 2) / (1 + Math.Exp((75 + 25 * d - gsi) / 11)));
                        break;
                    case RockMassElasticModulusMethod.GENERALIZED_HOEK_DIEDERICHS:
                        // MR 400 and UCS 100 MPa give Ei 40000. With Ei 20000, GSI 50, D 0:
                        // 20000·(0.02 + 1/(1 + e^(10/11))) ≈ 20000·0.307 ≈ 6144 MPa.
                        double computedEi = useEiNotMR ? EiUSI : MR * ICSUSI;
                        val = computedEi * (0.02 + (1 - d / 2) / (1 + Math.Exp((60 + 15 * d - gsi) / 11)));
                        break;
                    default:
                        break;
                }

                // The result returns to the caller's unit system, so ERM is in the units passed
                // in, not fixed MPa.
                val = LORRAVIA.Units.SpecialConversions(val, usiUnits, units, LORRAVIA.Unit.UnitType.PRESSURE, 3);
                return val;
            }
            
            /// <summary>
            /// Caller must pass a block model; each existing column is averaged over blocks whose
            /// material matches propData's ID. Peak values are set before residuals because
            /// residuals fall back to them.
            /// </summary>
            public void OnQueryNumericParametersByMaterial(BlockModelFunctionData bmFuncData, LORRAVIA.PropertyData propData)
            {
                if (_gsiBMParam.BlockModelParameterExist)
                {
                    NumericPerMaterialQuery query =
                        new NumericPerMaterialQuery(bmFuncData.BlockModelNew,
                            bmFuncData.BlockModelNew.TryGetDataType<double>(RS3BlockModelDataTypeNamesSingleton.Instance.GSI),
                            bmFuncData.BlockModelNew.TryGetDataType<string>(RS3BlockModelDataTypeNamesSingleton.Instance
                                .Material), propData.ID);

                    // An invalid query falls back to the default GSI 50.
                    GSI = query.IsQueryValid ? query.mean() : DEFAULT_GSI;
                }

                if (_gsiResidualBMParam.BlockModelParameterExist)
                {
                    NumericPerMaterialQuery query =
                        new NumericPerMaterialQuery(bmFuncData.BlockModelNew,
                            bmFuncData.BlockModelNew.TryGetDataType<double>(RS3BlockModelDataTypeNamesSingleton.Instance.GHBResidualGSI),
                            bmFuncData.BlockModelNew.TryGetDataType<string>(RS3BlockModelDataTypeNamesSingleton.Instance
                                .Material), propData.ID);

                    // No residual column, or an invalid query, makes residual GSI equal the peak
                    // GSI just set above.
                    GSIResidual = query.IsQueryValid ? query.mean() : GSI;
                }
                else
                {
                    GSIResidual = GSI;
                }

                if (_miBMParam.BlockModelParameterExist)
                {
                    NumericPerMaterialQuery query =
                        new NumericPerMaterialQuery(bmFuncData.BlockModelNew,
                            bmFuncData.BlockModelNew.TryGetDataType<double>(RS3BlockModelDataTypeNamesSingleton.Instance.MI),
                            bmFuncData.BlockModelNew.TryGetDataType<string>(RS3BlockModelDataTypeNamesSingleton.Instance
                                .Material), propData.ID);

                    // Invalid mi queries fall back to 10, and residual mi then follows peak the
                    // same way as GSI.
                    IntactRockConstantMI = query.IsQueryValid ? query.mean() : DEFAULT_INTACT_ROCK_CONSTANT_MI;
                }

                if (_miResidualBMParam.BlockModelParameterExist)
                {
                    NumericPerMaterialQuery query =
                        new NumericPerMaterialQuery(bmFuncData.BlockModelNew,
                            bmFuncData.BlockModelNew.TryGetDataType<double>(RS3BlockModelDataTypeNamesSingleton.Instance.GHBResidualMI),
                            bmFuncData.BlockModelNew.TryGetDataType<string>(RS3BlockModelDataTypeNamesSingleton.Instance
                                .Material), propData.ID);

                    IntactRockConstantMIResidual = query.IsQueryValid ? query.mean() : IntactRockConstantMI;
                }
                else
                {
                    IntactRockConstantMIResidual = IntactRockConstantMI;
                }

                if (_dBMParam.BlockModelParameterExist)
                {
                    NumericPerMaterialQuery query = new NumericPerMaterialQuery(bmFuncData.BlockModelNew,
                        bmFuncData.BlockModelNew.TryGetDataType<double>(RS3BlockModelDataTypeNamesSingleton.Instance.D),
                        bmFuncData.BlockModelNew.TryGetDataType<string>(RS3BlockModelDataTypeNamesSingleton.Instance
                            .Material), propData.ID);

                    // Invalid D queries fall back to 0, and residual D then follows peak.
                    DisturbanceFactorD = query.IsQueryValid ? query.mean() : 0;
                }

                if (_dResidualBMParam.BlockModelParameterExist)
                {
                    NumericPerMaterialQuery query = new NumericPerMaterialQuery(bmFuncData.BlockModelNew,
                        bmFuncData.BlockModelNew.TryGetDataType<double>(RS3BlockModelDataTypeNamesSingleton.Instance.GHBResidualD),
                        bmFuncData.BlockModelNew.TryGetDataType<string>(RS3BlockModelDataTypeNamesSingleton.Instance
                            .Material), propData.ID);

                    DisturbanceFactorDResidual = query.IsQueryValid ? query.mean() : DisturbanceFactorD;
                }
                else
                {
                    DisturbanceFactorDResidual = DisturbanceFactorD;
                }
            }

            /// <summary>
            /// Resets only block-model-backed inputs. Each residual is set to its peak after that
            /// peak may have been reset, so order matters.
            /// </summary>
            public void ResetToDefaultNumeric()
            {
                if (_gsiBMParam.BlockModelParameterExist)
                {
                    GSI = DEFAULT_GSI;
                }

                if (_gsiResidualBMParam.BlockModelParameterExist)
                {
                    GSIResidual = GSI;
                }

                if (_miBMParam.BlockModelParameterExist)
                {
                    IntactRockConstantMI = DEFAULT_INTACT_ROCK_CONSTANT_MI;
                }

                if (_miResidualBMParam.BlockModelParameterExist)
                {
                    IntactRockConstantMIResidual = IntactRockConstantMI;
                }

                if (_dBMParam.BlockModelParameterExist)
                {
                    DisturbanceFactorD = 0;
                }

                if (_dResidualBMParam.BlockModelParameterExist)
                {
                    DisturbanceFactorDResidual = DisturbanceFactorD;
                }
            }
        }

        /// <summary>
        /// Stored in XML as an integer, so NONE 0, HOEK_MARTIN 1 and USER_DEFINED 2 must keep their
        /// order.
        /// </summary>
        public enum TensionCutoffOption { [System.ComponentModel.Description("None")] NONE = 0, [System.ComponentModel.Description("Hoek-Martin 2014")] HOEK_MARTIN, [System.ComponentModel.Description("User Defined")] USER_DEFINED };

        /// <summary>
        /// Resetting, so a change rebuilds the grid and buildTree swaps which view of the shared
        /// cutoff number is shown.
        /// </summary>
        [LORRAVIA.DisplayPropertyAttribute("Tensile Cutoff Type", "TensionCutoff")]
        [LORRAVIA.ComboPropertyAttribute(typeof(TensionCutoffOption))]
        [LORRAVIA.ResettingPropertyAttribute]
        public TensionCutoffOption TensionCutoff
        {
            get { return _TensionCutoff; }
            set
            {
                if (value != _TensionCutoff)
                {
                    TensionCutoffOption tco = _TensionCutoff;
                    _TensionCutoff = value;
                    RaisePropertyChanged("TensionCutoff", tco, value);
                }
            }
        }

        /// <summary>
        /// The one number behind both TensionCutoffMi and TensionCutoffUD; its meaning depends on
        /// TensionCutoff.
        /// </summary>
        public double TensionCutoffValue
        {
            get { return _TensionCutoffValue; }
            set
            {
                if (_TensionCutoffValue != value)
                {
                    double t = _TensionCutoffValue;
                    _TensionCutoffValue = value;
                    RaisePropertyChanged("TensionCutoffValue", t, value);
                }
            }
        }

        /// <summary>
        /// Residual block-model flags always follow the peak choices; UnuseBMParameters calls this
        /// with all false.
        /// </summary>
        public void ImportBlockModelSelection(bool useBlockModelGSI, bool useBlockModelMi, bool useBlockModelD)
        {
            GsiParameters.UseBlockModelGSI = useBlockModelGSI;
            GsiParameters.UseBlockModelIntactRockConstantMI = useBlockModelMi;
            GsiParameters.UseBlockModelDisturbanceFactorD = useBlockModelD;
            GsiParameters.UseBlockModelGSIResidual = useBlockModelGSI;
            GsiParameters.UseBlockModelIntactRockConstantMIResidual = useBlockModelMi;
            GsiParameters.UseBlockModelDisturbanceFactorDResidual = useBlockModelD;
        }
    }
}
