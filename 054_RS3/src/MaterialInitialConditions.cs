/*
 * Holds one material's initial-condition settings: how initial element loading is applied, a
 * single unit weight, and a moisture-based set of dry, moisture and saturated unit weights. The
 * UnitWeight getter returns the stored value only for dynamic materials or loadings that include
 * body force; otherwise it returns 0. Dry unit weight is never stored; it is derived from the
 * saturated weight minus pore-fluid weight times porosity, using the project's groundwater
 * settings. IsMoistureUnitWeightAvailable picks between the single weight and the moisture set,
 * and UnitWeightToUse, ValidateUnitWeight and buildTree all follow that choice. Cloning, XML,
 * defaults and unit conversion work on the five backing fields directly, without notifications.
 */
using System;
using BlockModel;
using LORRAVIA;

namespace RS3
{
    public class MaterialInitialConditions : PropertyChangedRaiser, IXMLConvertible, IRFCProperty, INumericPerMaterialQueryable
    {
        /// <summary>
        /// Set once by the constructor; most members dereference it without a null check.
        /// </summary>
        public MaterialData material { get; protected set; }
        public MaterialInitialConditions(MaterialData m)
        {
            material = m;            
        }

        private InitialElementLoading _initialElementLoading;
        [DisplayProperty("Initial Element Loading", "InitialElementLoading")]
        [ComboProperty(typeof(InitialElementLoading))]
        [ResettingProperty]
        public InitialElementLoading InitialElementLoading
        {
            get
            {
                return _initialElementLoading;
            }
            set
            {
                if (_initialElementLoading != value)
                {
                    var oldVal = _initialElementLoading;
                    _initialElementLoading = value;
                    // UnitWeight's getter depends on this loading, so listeners for UnitWeight and
                    // is_unitweight_applicable are notified as well.
                    RaisePropertyChanged("InitialElementLoading", oldVal, value);
                    RaisePropertyChanged("UnitWeight");
                    RaisePropertyChanged("is_unitweight_applicable");
                }
            }            
        }

        private double _unitWeight;
        [DisplayProperty("Unit Weight", "[0,inf)", Unit.UnitType.UNIT_WEIGHT, "UnitWeight")]
        public double UnitWeight
        {
            get
            {
                // For example, a stored 20 reads as 0 when the material is not dynamic and the
                // loading is neither of the two listed kinds.
                var unitWeight = 0.0;
                if (material.UseDynamic ||
                    InitialElementLoading == InitialElementLoading.BOTH_FIELD_AND_BODY ||
                    InitialElementLoading == InitialElementLoading.BODY_FORCE_ONLY) unitWeight = _unitWeight;
                return unitWeight;
            }
            set
            {
                // Compares against the stored field rather than the gated getter, so a value is
                // kept even while the getter reports 0.
                if (_unitWeight != value)
                {
                    var oldVal = _unitWeight;
                    _unitWeight = value;
                    RaisePropertyChanged("UnitWeight", oldVal, value);

                }
            }
        }
        private bool _useMoistureUnitWeight;
        [DisplayProperty("Account for Moisture Content in Unit Weight", "UseMoistureUnitWeight")]
        [ResettingProperty]
        public bool UseMoistureUnitWeight
        {
            get
            {
                return _useMoistureUnitWeight;
            }
            set
            {
                if (_useMoistureUnitWeight != value)
                {
                    var oldVal = _useMoistureUnitWeight;
                    _useMoistureUnitWeight = value;
                    RaisePropertyChanged("UseMoistureUnitWeight", oldVal, value);                  
                }
            }
        }

        /// <summary>
        /// Read-only and computed on each read; CanEditDryUnit, named in ToggleEnable, is
        /// constantly false.
        /// </summary>
        [DisplayProperty("Dry Unit Weight", "(0, inf)", Unit.UnitType.UNIT_WEIGHT, "DryUnitWeight")]
        [ToggleEnable("CanEditDryUnit")]
        public double DryUnitWeight
        {
            get
            {
                return GetDryUnitWeight();
            }
        }

        public bool CanEditDryUnit { get {  return false; } }

        /// <summary>
        /// These initial values stand until restoreDefaults replaces them with unit-converted
        /// defaults.
        /// </summary>
        private double _moistureUnitWeight = 18;
        [DisplayProperty("Moisture Unit Weight", "(0, inf)", Unit.UnitType.UNIT_WEIGHT, "MoistureUnitWeight")]
        public double MoistureUnitWeight
        {
            get { return _moistureUnitWeight; }
            set
            {
                if (_moistureUnitWeight != value)
                {
                    var oldVal = _moistureUnitWeight;
                    _moistureUnitWeight = value;
                    RaisePropertyChanged("MoistureUnitWeight", oldVal, value);
                }
            }
        }
        private double _saturatedUnitWeight = 20;
        /// <summary>
        /// The lower bound of the display range names the SaturatedUnitWeightMin property instead
        /// of a number.
        /// </summary>
        [DisplayProperty("Saturated Unit Weight", "(SaturatedUnitWeightMin, inf)", Unit.UnitType.UNIT_WEIGHT, "SaturatedUnitWeight")]
        public double SaturatedUnitWeight
        {
            get { return _saturatedUnitWeight; }
            set
            {
                if (_saturatedUnitWeight != value)
                {
                    var oldVal = _saturatedUnitWeight;
                    _saturatedUnitWeight = value;
                    RaisePropertyChanged("SaturatedUnitWeight", oldVal, value);
                }
            }
        }
        [DisplayProperty("Min. Saturated Unit Weight", "(0, inf)", Unit.UnitType.UNIT_WEIGHT, "SaturatedUnitWeightMin")]
        public double SaturatedUnitWeightMin
        {
            // This is pore-fluid weight times porosity, rounded to 4 significant figures. For
            // example, a fluid weight of 9.81 and porosity 0.3 give 2.943.
            get
            {
                double result = GetGammaFluid() * material.Hydraulic.GetPorosity();
                return AuxMisc.RoundToSigFig(result, 4);
            }
        }
        /// <summary>
        /// Without hydraulic data the saturated weight is returned unchanged. Otherwise, for
        /// example, 20 - 9.81 * 0.3 = 17.057, which rounds to 17.06.
        /// </summary>
        private double GetDryUnitWeight()
        {
            if (material?.Hydraulic == null) return _saturatedUnitWeight;
            double result = _saturatedUnitWeight - GetGammaFluid() * material.Hydraulic.GetPorosity();
            return AuxMisc.RoundToSigFig(result, 4);
        }
        /// <summary>
        /// Returns 0 when there is no material or when the staged project is not an RS3Project.
        /// </summary>
        public double GetGammaFluid()
        {
            var project = material?.StagedProject as RS3Project;
            return project?.GWSetting.PoreFluidWeight ?? 0;
        }

        /// <summary>
        /// Returns an empty string when nothing is wrong; otherwise one line per failed check, each
        /// ending in a newline. Checks run only when the material's unit weight applies and the
        /// moisture scheme is active.
        /// </summary>
        public string ValidateUnitWeight()
        {
            var project = material?.StagedProject as RS3Project;
            GWMethod? gwMethod = project?.GWSetting?.Method;
            string result = "";

            if (!material.is_unitweight_applicable) return result;

            if (!IsMoistureUnitWeightAvailable()) return result;


            if (DryUnitWeight > MoistureUnitWeight)
                result = result + "Dry unit weight must be less than or equal to Moisture unit weight" + Environment.NewLine;

            if (MoistureUnitWeight > SaturatedUnitWeight)
                result = result + "Moisture unit weight must be less than or equal to Saturated unit weight" + Environment.NewLine;
            if (DryUnitWeight > SaturatedUnitWeight)
                result = result + "Dry unit weight must be less than or equal to Saturated unit weight" + Environment.NewLine;
            // This check uses >=, so equality is also reported; the other checks use >. For
            // example, a fluid weight of 10, porosity 0.5 and saturated weight 5 produce a
            // message.
            double result1 = GetGammaFluid() * material.Hydraulic.Porosity;
            if (result1 >= SaturatedUnitWeight)
                result = result + "Moisture unit weight * Porosity = " + result1 + " must be less than or equal to Saturated unit weight" + Environment.NewLine;
            return result;


        }
        /// <summary>
        /// When the project is not an RS3Project, the method compares null against GW_NONE, which
        /// is unequal, so the flag alone decides the result.
        /// </summary>
        public bool IsMoistureUnitWeightAvailable()
        {
            var project = material.StagedProject as RS3Project;
            return project?.GWSetting?.Method != GWMethod.GW_NONE && UseMoistureUnitWeight;
        }        

        /// <summary>
        /// The non-moisture branch returns the gated UnitWeight, which can be 0 depending on
        /// loading and dynamic settings.
        /// </summary>
        public double UnitWeightToUse()
        {
            
            if (!IsMoistureUnitWeightAvailable())
                return UnitWeight;
            else return MoistureUnitWeight;
        }

        private void InitBMParameters()
        {
        }
        /// <summary>
        /// Prefers the material's interim block model data and falls back to the project's property
        /// functions; the result may be null.
        /// </summary>
        private BlockModelFunctionData GetBMFunctionData()
        {
            if (material.BlockModelInterim != null) return material.BlockModelInterim;
            return (material.StagedProject as RS3Project).PropertyFunctions?.BlockModelFunction;
        }        
        internal void RefreshBMParameters()
        {
            InitBMParameters();
            BlockModelFunctionData bmFuncData = GetBMFunctionData();
            OnQueryNumericParametersByMaterial(bmFuncData, material);
        }

        /// <summary>
        /// If proj is not an RS3Project, the tree has only its root. The choice between a single
        /// UnitWeight node and the three moisture nodes uses the same test as
        /// IsMoistureUnitWeightAvailable. UseMoistureUnitWeight is offered whenever groundwater is
        /// active, even while it is false.
        /// </summary>
        public RFCPropertyTree buildTree(IStagedProject proj)
        {
            var project = proj as RS3Project;
            RFCPropertyTree tree = new RFCPropertyTree(this);
            if (project != null)
            {
                tree.AddNodeToRoot("InitialElementLoading");

                if (material.is_unitweight_applicable)
                {

                    if (project.GWSetting.Method != GWMethod.GW_NONE)
                    {
                        tree.AddNodeToRoot("UseMoistureUnitWeight");
                    }

                    if (!UseMoistureUnitWeight || project.GWSetting.Method == GWMethod.GW_NONE)
                    {
                        tree.AddNodeToRoot("UnitWeight");

                    }
                    else
                    {
                        tree.AddNodeToRoot("DryUnitWeight");
                        tree.AddNodeToRoot("MoistureUnitWeight");
                        tree.AddNodeToRoot("SaturatedUnitWeight");
                    }
                }
            }
            return tree;
        }

        #region INumericQueryable Members

        public void OnQueryNumericParametersByMaterial(BlockModelFunctionData bmFuncData, PropertyData propData)
        {
            if (bmFuncData?.BlockModelNew != null)
            {
                int materialType = (int)material.BlockType;
            }
        }
        public void ResetToDefaultNumeric()
        {
        }

        #endregion

        private double GetDefaultUnitWeightValue()
        {
            return GetDefaultUnitWeightValue(material.StagedProject.GetUnits()); 
        }

        /// <summary>
        /// Uses the same base value, 0.02, that restoreDefaults uses for the unit weight and the
        /// saturated unit weight.
        /// </summary>
        static double GetDefaultUnitWeightValue(Units units)
        {
            return units.convert_unit_weight(0.02, 4);
        }
        /// <summary>
        /// The object initializer sets the private fields directly, so the copy, bound to material
        /// m, raises no notifications.
        /// </summary>
        public MaterialInitialConditions Clone(MaterialData m) => new MaterialInitialConditions(m)
        {
            _initialElementLoading = this._initialElementLoading,
            _unitWeight = this._unitWeight,
            _useMoistureUnitWeight = this._useMoistureUnitWeight,
            _moistureUnitWeight = this._moistureUnitWeight,
            _saturatedUnitWeight = this._saturatedUnitWeight,            
        };

        /// <summary>
        /// Any item missing from the element keeps its current field value.
        /// </summary>
        public void fromXML(XObjectElement xElement, XDocumentWithMetadata xDoc)
        {
            _initialElementLoading = xElement.Item("InitialElementLoading", _initialElementLoading);
            _unitWeight = xElement.Item("UnitWeight", _unitWeight);
            _useMoistureUnitWeight = xElement.Item("UseMoistureUnitWeight", _useMoistureUnitWeight);
            _moistureUnitWeight = xElement.Item("MoistureUnitWeight", _moistureUnitWeight);
            _saturatedUnitWeight = xElement.Item("SaturatedUnitWeight", _saturatedUnitWeight);
        }

        public XObjectElement toXML(XObjectElement xElement, XDocumentWithMetadata xDoc)
        {
            xElement.Item("InitialElementLoading", _initialElementLoading);
            xElement.Item("UnitWeight", _unitWeight);
            xElement.Item("UseMoistureUnitWeight", _useMoistureUnitWeight);
            xElement.Item("MoistureUnitWeight", _moistureUnitWeight);
            xElement.Item("SaturatedUnitWeight", _saturatedUnitWeight);
            return xElement;
        }

        /// <summary>
        /// Sets the fields directly, so no change notifications are raised. Moisture defaults to
        /// 0.018 before conversion, while the unit weight and saturated weight default to 0.02.
        /// </summary>
        public void restoreDefaults(Units units)
        {
            _initialElementLoading = InitialElementLoading.BOTH_FIELD_AND_BODY;
            _unitWeight = units.convert_unit_weight(0.02, 4);
            _useMoistureUnitWeight = false;
            _moistureUnitWeight = units.convert_unit_weight(0.018, 4);
            _saturatedUnitWeight = units.convert_unit_weight(0.02, 4);
        }

        /// <summary>
        /// Converts only the three stored weights; loading and the moisture flag do not depend on
        /// units.
        /// </summary>
        public void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            _unitWeight = Units.SpecialConversions(_unitWeight, oldUnit, newUnit, Unit.UnitType.UNIT_WEIGHT, 3);
            _moistureUnitWeight = Units.SpecialConversions(_moistureUnitWeight, oldUnit, newUnit, Unit.UnitType.UNIT_WEIGHT, 3);
            _saturatedUnitWeight = Units.SpecialConversions(_saturatedUnitWeight, oldUnit, newUnit, Unit.UnitType.UNIT_WEIGHT, 3);
        }
    }
}
