/*
 * Extends the isotropic stiffness data so that Poisson's ratio and Young's modulus can be sourced
 * from block model metadata parameters. The constructor builds one parameter per property, seeded
 * with the given defaults, and then subscribes to its own PropertyChanged. From then on, setting
 * the inherited PoissonsRatio or YoungsModulus pushes the new value into the matching parameter.
 * The Value properties go the other way, writing the parameter first and then the inherited field.
 * buildTree shows the block-model sources instead of the plain inputs only when the project has a
 * block model and the rock elastic method is off.
 */
using System.ComponentModel;

using BlockModel;

using static BlockModel.BlockModelMetaDataParameter;

using LORRAVIA;

namespace RS3
{
    public class IsotropicStiffnessDataWithBlockModelProvider : IsotropicStiffnessData
    {
        /// <summary>
        /// Both parameters are created once in the constructor and are never replaced.
        /// </summary>
        private readonly BlockModelMetaDataParameter _poissonsRatioBMParam;
        private readonly BlockModelMetaDataParameter _youngsModulusBMParam;

        /// <summary>
        /// The parameters are built before the handler is attached, so OnPropertyChanged never sees
        /// them unset. Both are created with disabled set to false.
        /// </summary>
        public IsotropicStiffnessDataWithBlockModelProvider(IsotropicStiffness stiff, bool isUnloading, BlockModelFunctionData funcData, 
                                                             BMFunctionObtainDelegate functionObtainer, double defaultPoissonRatio, double defaultYoungsModulus, 
                                                             bool isPerMaterialQuery) 
                                                             : base(stiff, isUnloading)
        {
            // get BM values for defaults
            _poissonsRatioBMParam = InstantiateBMParameter(isPerMaterialQuery, defaultPoissonRatio, stiff.material, RS3BlockModelDataTypeNamesSingleton.Instance.PoissonRatio, funcData, functionObtainer, false);
            _youngsModulusBMParam = InstantiateBMParameter(isPerMaterialQuery, defaultYoungsModulus, stiff.material, RS3BlockModelDataTypeNamesSingleton.Instance.YoungsModulus, funcData, functionObtainer, false);

            // hookup changes
            PropertyChanged += OnPropertyChanged;
        }

        /// <summary>
        /// Detaches the object's own handler during finalization.
        /// </summary>
        ~IsotropicStiffnessDataWithBlockModelProvider()
        {
            PropertyChanged -= OnPropertyChanged;
        }

        /// <summary>
        /// Exposes the parameter's Source for editing; buildTree lists this property in place of
        /// PoissonsRatio when a block model applies.
        /// </summary>
        [LORRAVIA.DisplayPropertyAttribute("Poisson's Ratio", "[0,0.5)", LORRAVIA.Unit.UnitType.UNITLESS, "PoissonsRatioFromBlockData")]
        [LORRAVIA.BlockModelPropertyAttribute()]
        public LORRAVIA.PropertyDefinitions.DynamicProperty<double> PoissonsRatioFromBlockData
        {
            get
            {
                return _poissonsRatioBMParam.Source;
            }
        }

        /// <summary>
        /// The getter reads the parameter, which can differ from the inherited PoissonsRatio field.
        /// </summary>
        public double PoissonsRatioValue
        {
            get
            {
                return _poissonsRatioBMParam.GetValue();
            }
            // The parameter is written first. Setting PoissonsRatio then raises PropertyChanged,
            // and the handler writes back only if the parameter's value still differs.
            set
            {
                // set value
                _poissonsRatioBMParam.SetValue(value, false);

                // sync updates
                PoissonsRatio = value;
            }
        }

        public bool PoissonRatioBlockModelParameterExist
        {
            get
            {
                return _poissonsRatioBMParam.BlockModelParameterExist;
            }
        }

        [LORRAVIA.DisplayPropertyAttribute("Young's Modulus", "[0,inf)", LORRAVIA.Unit.UnitType.PRESSURE, "YoungsModulusFromBlockData")]
        [LORRAVIA.BlockModelPropertyAttribute()]
        public LORRAVIA.PropertyDefinitions.DynamicProperty<double> YoungsModulusFromBlockData
        {
            get
            {
                return _youngsModulusBMParam.Source;
            }
        }

        /// <summary>
        /// The getter reads the block-model parameter, not the inherited field.
        /// </summary>
        public double YoungsModulusValue
        {
            get
            {
                return _youngsModulusBMParam.GetValue();
            }
            // Unlike PoissonsRatioValue, this setter assigns the inherited field directly. No
            // PropertyChanged is raised and the handler does not run.
            set
            {
                // set value
                _youngsModulusBMParam.SetValue(value, false);

                // sync updates
                _youngsModulus = value;
            }
        }

        public bool YoungsModulusBlockModelParameterExist
        {
            get
            {
                return _youngsModulusBMParam.BlockModelParameterExist;
            }
        }

        /// <summary>
        /// When a block model is present and the modulus is not computed from rock-mass parameters,
        /// both inputs are shown as block-model sources, followed by the same residual nodes the
        /// base shows. Otherwise the base tree is used.
        /// </summary>
        public override LORRAVIA.RFCPropertyTree buildTree(LORRAVIA.IStagedProject proj)
        {
            if (_stiffness.ProjectHasBlockModel && !_stiffness.UseRockElasticMethod)
            {
                var tree = new LORRAVIA.RFCPropertyTree(this);
                tree.AddNodeToRoot("PoissonsRatioFromBlockData");
                tree.AddNodeToRoot("YoungsModulusFromBlockData");

                if (_stiffness.material.Strength.IsPlastic)
                {
                    tree.AddNodeToRoot("UsesYoungsModulusResidual");
                    if (UsesYoungsModulusResidual)
                    {
                        tree.AddNodeToRoot("YoungsModulusResidual");
                    }
                }

                return tree;
            }

            return base.buildTree(proj);
        }

        /// <summary>
        /// Only the two named properties are synced. YoungsModulus is read through its getter,
        /// which under Hoek-Brown strength with rock-mass computation can call updateERM before the
        /// comparison.
        /// </summary>
        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "PoissonsRatio" && _poissonsRatioBMParam.GetValue() != PoissonsRatio)
            {
                _poissonsRatioBMParam.SetValue(PoissonsRatio, false);
            }
            else if (e.PropertyName == "YoungsModulus" && _youngsModulusBMParam.GetValue() != YoungsModulus)
            {
                _youngsModulusBMParam.SetValue(YoungsModulus, false);
            }
        }

        /// <summary>
        /// Pass-through to the parameter's UseBlockModelParameterMeta flag; nothing is stored here.
        /// </summary>
        public bool UseBlockModelPoissonsRatio
        {
            get
            {
                return _poissonsRatioBMParam.UseBlockModelParameterMeta;
            }
            set
            {
                _poissonsRatioBMParam.UseBlockModelParameterMeta = value;
            }
        }

        public bool UseBlockModelYoungsModulus
        {
            get
            {
                return _youngsModulusBMParam.UseBlockModelParameterMeta;
            }
            set
            {
                _youngsModulusBMParam.UseBlockModelParameterMeta = value;
            }
        }

        private static BlockModel.BlockModelMetaDataParameter InstantiateBMParameter(bool isPerMaterialQuery, double defaultValue, MaterialData matData, BlockModel.DataTypeNameSet.DataTypeName dt, BlockModelFunctionData funcData, BMFunctionObtainDelegate functionObtainer, bool disabled = false)
        {
            // Without per-material querying, the plain parameter receives a lambda that checks the
            // block model for this data type. Its last argument is true only for a MASTER block
            // type.
            if (!isPerMaterialQuery)
                return new BlockModelMetaDataParameter(dt.Name, dt, (b) => BlockModelHelperFunctions.BlockModelParametersExist(funcData, dt, b), defaultValue, functionObtainer, matData.BlockType == MaterialData.BlockModelType.MASTER);

            // The per-material variant also receives the material, the Material type name and the
            // disabled flag.
            return new PerMaterialQueryBlockModelMetaDataParameter(dt.Name, dt, (b) => BlockModelHelperFunctions.BlockModelParametersExist(funcData, dt, b), defaultValue, functionObtainer, matData, RS3BlockModelDataTypeNamesSingleton.Instance.Material, disabled);
        }
    }
}
