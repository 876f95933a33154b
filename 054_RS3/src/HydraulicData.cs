/*
 * Stores a material's groundwater and hydraulic input: permeability and its anisotropy, water
 * content or degree of saturation, porosity or void ratio, a maximum negative pore pressure, the
 * Biot coefficient, and a list of soil-water models from which one is selected by index. Edits go
 * through change-notifying properties whose attributes drive a property grid, and buildTree picks
 * which of them show for the project's groundwater and analysis methods. The AtStage getters scale
 * base values by the material's stage factors, and getPermeabilityTensorAtStage turns
 * permeability, ratios and orientations into a global tensor. The constructor fills the model
 * list, but most numbers stay zero until restoreDefaults runs. toXML and fromXML must agree on
 * element names, order and list counts.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Linq;

using LORRAVIA;

using devDept.Geometry;

using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using System.Collections.ObjectModel;

namespace RS3
{
    public class HydraulicData : PropertyChangedRaiser, IXMLConvertible, IRFCProperty
    {
        /// <summary>
        /// Picks how the Hu value is given; only Custom adds the HuValue row in buildTree, and
        /// fromXML falls back to Custom (value 0) when the item is missing.
        /// </summary>
        public enum HuType
        {
            [Description("Custom")]
            Custom,
            [Description("Auto")]
            Auto
        }

        /// <summary>
        /// Anisotropy mode for permeability, read by getPermeabilityTensorAtStage and buildTree. It
        /// is saved as its integer value, and fromXML falls back to ISOTROPIC (0) when the item is
        /// missing.
        /// </summary>
        public enum HydraulicMethodType
        {
            [Description("Linear Isotropic")]
            ISOTROPIC,
            [Description("Transversely Isotropic")]
            TRANSVERSELY_ISOTROPIC,
            [Description("Orthotropic")]
            ORTHOTROPIC
        }

        /// <summary>
        /// The soil water curve models by their index in the model list, the value ModelType holds
        /// (see initialize).
        /// </summary>
        public enum SoilWaterCurveID
        {
            BROOKS_COREY = 0,
            FREDLUND_XING = 1,
            GARDNER = 2,
            VANGENUCHTEN = 4
        }

        /// <summary>
        /// Chooses whether the saturated and residual values are entered as water content
        /// (WCSat/WCRes) or as degree of saturation (DoSSat/DoSRes); buildTree shows only the
        /// chosen pair, and the validators check only the active pair.
        /// </summary>
        public enum WCInputType
        {
            [Description("By Water Content")]
            WATERCONTENT,
            [Description("By Degree of Saturation")]
            DEGREEOFSATURATION
        }

        /// <summary>
        /// Owning material, passed to every built-in model and used for stage factors, strength
        /// type and the staged project; several members dereference it.
        /// </summary>
        private MaterialData _material;
        private PhreaticCondition _phreatic;
        /// <summary>
        /// Extra phreatic conditions; fromXML pre-sizes this list from the saved count before
        /// filling it by position.
        /// </summary>
        private List<PhreaticCondition> _userDefinedPWP = new List<PhreaticCondition>();
        /// <summary>
        /// Index into _models, not a curve ID; Model returns _models[_modelType], so it must stay
        /// inside the list. restoreDefaults sets 3, which initialize's order makes the
        /// SimpleHydraulicModel.
        /// </summary>
        private int _modelType;
        /// <summary>
        /// Built-in models sit at fixed positions 0 to 4 in initialize's order; custom models
        /// loaded from XML are appended from index 5 on.
        /// </summary>
        private ObservableCollection<HydraulicModel> _models = new ObservableCollection<HydraulicModel>();
        private HydraulicMethodType _methodType;
        private HuType _huFactorType;
        private double _huValue;
        private double _permeability;
        private double _wcSat;
        private double _wcRes;
        private double _mv;
        private double _k2k1Ratio;
        private double _k3k1Ratio;
        /// <summary>
        /// Biot settings start on with 0.995 at construction, the same values restoreDefaults
        /// writes.
        /// </summary>
        private bool _useBiotCoefficient = true;
        private double _biotCoefficient = 0.995;
        private WCInputType _wcInput = WCInputType.DEGREEOFSATURATION;
        private double _dosSat = 1.0;
        /// <summary>
        /// Principal directions for anisotropic permeability; K1 is used by both anisotropic modes,
        /// and K2 only by ORTHOTROPIC.
        /// </summary>
        private LinearDirection _k1Orientation = new LinearDirection();
        private LinearDirection _k2Orientation = new LinearDirection();
        private MaterialData.MaterialBehaviorTypes _materialBehaviorType;
        /// <summary>
        /// Tells GetPorosity whether _porosity is entered directly or derived from _voidRatio.
        /// </summary>
        private MaterialData.UnitWeightPorosity _isPorosity;
        private double _porosity;
        private double _voidRatio;
        private bool _useMaxNegativePWP;
        private double _maxNegativePWP;
        /// <summary>
        /// The two enable flags feed the ToggleEnable attributes that grey out the maximum negative
        /// pore pressure rows in the grid.
        /// </summary>
        private bool _enableMaxNegativePWP;
        private bool _enableUseMaxNegativePWP;
        private bool _useCustomBiotCoefficient;
        private double _dosRes;

        /// <summary>
        /// _material is set before initialize because each built-in model takes it. The constructor
        /// does not call restoreDefaults, so fields without initializers stay zero and ModelType is
        /// 0 (the Brooks-Corey model) until something else sets them.
        /// </summary>
        public HydraulicData(MaterialData m)
        {
            _material = m;
            initialize();
            _phreatic = new PhreaticCondition();
            apply_initial_water = false;
        }

        /// <summary>
        /// Copies values from another instance, assigning the UserDefinedPWP list itself, so both
        /// objects then hold the same list. Models are matched by position: positions this list
        /// already has are overwritten through copyFrom, and positions only the other has are
        /// appended as clones. Scalars go through property setters, which raise change events, or
        /// straight into fields, which do not.
        /// </summary>
        public void copyFrom(HydraulicData other)
        {
            _material = other._material;
            _phreatic = other.Phreatic;
            _userDefinedPWP = other.UserDefinedPWP;
            // ModelType is copied before the model list, so for a moment it can index a position
            // that the loop below has not yet appended.
            ModelType = other.ModelType;
            for (int i = 0; i < other.Models.Count(); i++)
            {
                if (i < _models.Count())
                {
                    _models[i].copyFrom(other._models[i]);
                }
                else
                {
                    _models.Add(other._models[i].clone());
                }
            }
            MethodType = other.MethodType;
            Permeability = other.Permeability;
            WCSat = other.WCSat;
            WCRes = other.WCRes;
            MV = other.MV;
            K2K1Ratio = other.K2K1Ratio;
            // K3K1Ratio reads other._k3k1Ratio directly rather than the getter, so the stored
            // value is copied even in transversely isotropic mode, where the getter would return
            // K2/K1.
            K3K1Ratio = other._k3k1Ratio;
            K1Orientation.copyFrom(other.K1Orientation);
            K2Orientation.copyFrom(other.K2Orientation);
            apply_initial_water = other.apply_initial_water;

            // From here on most values go straight to fields, bypassing change notification and
            // the setters' side effects, such as VoidRatio updating porosity or UseMaxNegativePWP
            // updating its enable flag.
            _materialBehaviorType = other.MaterialBehaviorType;
            _porosity = other._porosity;
            _isPorosity = other._isPorosity;
            _voidRatio = other._voidRatio;
            HuFactorType = other.HuFactorType;
            HuValue = other.HuValue;

            _useMaxNegativePWP = other._useMaxNegativePWP;
            _maxNegativePWP = other._maxNegativePWP;
            _enableUseMaxNegativePWP = other._enableUseMaxNegativePWP;
            _enableMaxNegativePWP = other._enableMaxNegativePWP;
            _useBiotCoefficient = other._useBiotCoefficient;
            _useCustomBiotCoefficient = other._useCustomBiotCoefficient;
            _biotCoefficient = other._biotCoefficient;
            _wcInput = other._wcInput;
            _dosSat = other._dosSat;
            _dosRes = other._dosRes;
        }

        /// <summary>
        /// Empties the list and rebuilds the five built-in models in a fixed order; ModelType
        /// indices and the XML model order both depend on that order.
        /// </summary>
        private void initialize()
        {
            _models.Clear();
            _models.Add(new BrooksCoreyModel(_material));
            _models.Add(new FredlundXingModel(_material));
            _models.Add(new GardnerModel(_material));
            _models.Add(new SimpleHydraulicModel(_material));
            _models.Add(new VanGenuchtenModel(_material));
        }

        /// <summary>
        /// Resets all inputs to defaults converted into the given units, and calls restoreDefaults
        /// on each model. Fields are mostly written directly, so no change events are raised except
        /// through the K2K1Ratio and K3K1Ratio setters.
        /// </summary>
        public void restoreDefaults(Units units)
        {
            _phreatic = new PhreaticCondition();
            _userDefinedPWP = new List<PhreaticCondition>();
            _modelType = 3;
            foreach (var m in _models)
            {
                m.restoreDefaults(units);
            }
            _methodType = HydraulicMethodType.ISOTROPIC;
            // The default permeability and mv are converted into the current units by the Units
            // helpers; the trailing integers are passed through to those helpers.
            _permeability = units.convert_permeability(1e-7, 10);
            _wcSat = 0.3;
            _wcRes = 0.0;
            _mv = units.convert_one_over_pressure(0.2, 5);
            // K2K1Ratio's setter copies its value into K3K1Ratio when the method is
            // TRANSVERSELY_ISOTROPIC. The method was set to ISOTROPIC just above, so K3K1Ratio is
            // also set explicitly here.
            K2K1Ratio = 1.0;
            K3K1Ratio = 1.0;
            apply_initial_water = false;
            // Each orientation's vector is set while its type is LINEAR_DIRECTION_VECTOR, and only
            // then is the type switched to trend and plunge, so the vertical K1 and the x-axis K2
            // are stored before the input form changes.
            K1Orientation.DirectionType = LinearDirectionType.LINEAR_DIRECTION_VECTOR;
            K1Orientation.Vector = new Vector3D(0, 0, 1);
            K1Orientation.DirectionType = LinearDirectionType.LINEAR_DIRECTION_TREND_PLUNGE;
            K2Orientation.DirectionType = LinearDirectionType.LINEAR_DIRECTION_VECTOR;
            K2Orientation.Vector = new Vector3D(1, 0, 0);
            K2Orientation.DirectionType = LinearDirectionType.LINEAR_DIRECTION_TREND_PLUNGE;

            _materialBehaviorType = MaterialData.MaterialBehaviorTypes.DRAINED;
            _isPorosity = MaterialData.UnitWeightPorosity.POROSITY;
            _porosity = 0.3;
            _voidRatio = 0.43;
            _huFactorType = HuType.Custom;
            _huValue = 1;

            _useMaxNegativePWP = false;
            _maxNegativePWP = 0.0;
            // A null material gives null, which is not BARCELONA_BASIC, so the toggle is enabled.
            // The dependent flag is then false because the toggle itself was just cleared.
            _enableUseMaxNegativePWP = _material?.StrengthType != MaterialStrengthType.BARCELONA_BASIC;
            _enableMaxNegativePWP = _enableUseMaxNegativePWP && _useMaxNegativePWP;

            _useBiotCoefficient = true;
            _useCustomBiotCoefficient = false;
            _biotCoefficient = 0.995;
            _wcInput = WCInputType.DEGREEOFSATURATION;
            _dosSat = 1;
            _dosRes = 0.0;
        }

        /// <summary>
        /// Writes every field into the given element and returns it. Each list is preceded by its
        /// count ("UserDefinedPWPCount", "ModelCount") because fromXML needs the counts to pre-size
        /// its lists before filling them by position.
        /// </summary>
        public XObjectElement toXML(XObjectElement xGWData, XDocumentWithMetadata xDoc)
        {
            xGWData.Add(_phreatic.toXML(new XObjectElement("PhreaticCondition", _phreatic.GetType()), xDoc));
            xGWData.Item("apply_initial_water", apply_initial_water);
            // A null list is saved with count 0, although the foreach below still enumerates
            // _userDefinedPWP.
            xGWData.Item("UserDefinedPWPCount", _userDefinedPWP?.Count() ?? 0);
            XObjectElement xUDPWP = new XObjectElement("UserDefinedPWP", typeof(List<PhreaticCondition>));
            foreach (var p in _userDefinedPWP)
            {
                xUDPWP.Add(p.toXML(new XObjectElement("UDPWP", p.GetType()), xDoc));
            }
            xGWData.Add(xUDPWP);
            xGWData.Item("ModelType", _modelType);
            xGWData.Item("ModelCount", _models.Count());
            XObjectElement xModels = new XObjectElement("Models", typeof(ObservableCollection<HydraulicModel>));
            foreach (var m in _models)
            {
                xModels.Add(m.toXML(new XObjectElement("Model", m.GetType()), xDoc));
            }
            xGWData.Add(xModels);
            // Enums are written inconsistently: MethodType and HuFactorType as integers, the
            // others through the generic Item overload. fromXML reads each one back in the same
            // way.
            xGWData.Item("MethodType", (int)_methodType);
            xGWData.Item("Permeability", _permeability);
            xGWData.Item("WCSat", _wcSat);
            xGWData.Item("WCRes", _wcRes);
            xGWData.Item("MV", _mv);
            xGWData.Item("K2K1Ratio", _k2k1Ratio);
            xGWData.Item("K3K1Ratio", _k3k1Ratio);
            xGWData.Add(_k1Orientation.toXML(new XObjectElement("K1Orientation", _k1Orientation.GetType()), xDoc));
            xGWData.Add(_k2Orientation.toXML(new XObjectElement("K2Orientation", _k2Orientation.GetType()), xDoc));

            xGWData.Item<MaterialData.MaterialBehaviorTypes>("MatBehaviorType", _materialBehaviorType);
            xGWData.Item<MaterialData.UnitWeightPorosity>("IsPorosity", _isPorosity);
            xGWData.Item("Porosity", _porosity);
            xGWData.Item("VoidRatio", _voidRatio);
            xGWData.Item("HuFactorType", (int)_huFactorType);
            xGWData.Item("HuValue", _huValue);

            xGWData.Item("UseMaxNegativePWP", _useMaxNegativePWP);
            xGWData.Item("MaxNegativePWP", _maxNegativePWP);
            xGWData.Item("EnableUseMaxNegativePWP", _enableUseMaxNegativePWP);
            xGWData.Item("EnableMaxNegativePWP", _enableMaxNegativePWP);
            xGWData.Item("UseBiotCoefficient", _useBiotCoefficient);
            xGWData.Item("UseCustomBiotCoefficient", _useCustomBiotCoefficient);
            xGWData.Item("BiotCoefficient", _biotCoefficient);
            xGWData.Item<WCInputType>("WCInput", _wcInput);
            xGWData.Item("DoSSat", _dosSat);
            xGWData.Item("DoSRes", _dosRes);
            return xGWData;
        }

        /// <summary>
        /// Reads values in the order toXML writes them. Each Item call falls back to the current
        /// field when the element is absent, except MethodType and HuFactorType, which fall back to
        /// 0. Lists are rebuilt only when their container element exists; otherwise the current
        /// lists stay as they are.
        /// </summary>
        public void fromXML(XObjectElement xGWData, XDocumentWithMetadata xDoc)
        {
            _phreatic.fromXML(xGWData.ObjectElement("PhreaticCondition"), xDoc);
            apply_initial_water = xGWData.Item("apply_initial_water", apply_initial_water);
            int UDPWPCount = xGWData.Item("UserDefinedPWPCount", _userDefinedPWP?.Count() ?? 0);
            int UDPWPindex;
            int index = 0;
            var e1 = xGWData.ObjectElement("UserDefinedPWP");
            if (e1 != null)
            {
                if (_userDefinedPWP == null)
                {
                    _userDefinedPWP = new List<PhreaticCondition>();
                }
                else
                {
                    _userDefinedPWP.Clear();
                }
                // Pre-creates the saved number of entries and then loads them by position; the
                // loop below assumes the element count does not exceed the saved count.
                for (int i = 0; i < UDPWPCount; ++i)
                {
                    _userDefinedPWP.Add(new PhreaticCondition());
                }
                foreach (var e in e1.ObjectElements())
                {
                    _userDefinedPWP[index].fromXML(e, xDoc);
                    index++;
                }
            }
            _modelType = xGWData.Item("ModelType", _modelType);
            // UDPWPindex is reused here to hold the saved model count.
            UDPWPindex = xGWData.Item("ModelCount", _models.Count());
            index = 0;
            var e2 = xGWData.ObjectElement("Models");
            if (e2 != null)
            {
                // Restores the five built-ins and then appends one empty CustomHydraulicModel for
                // each saved model beyond five, so a ModelCount of 7 adds two customs at indices 5
                // and 6, ready for their elements in order.
                initialize();
                if (UDPWPindex > 5)
                {
                    for (int i = 0; i < UDPWPindex - 5; ++i)
                    {
                        _models.Add(new CustomHydraulicModel(""));
                    }
                }
                foreach (var e in e2.ObjectElements())
                {
                    _models[index].fromXML(e, xDoc);
                    index++;
                }
            }
            _methodType = (HydraulicMethodType)xGWData.Item("MethodType", 0);
            _permeability = xGWData.Item("Permeability", _permeability);
            _wcSat = xGWData.Item("WCSat", _wcSat);
            _wcRes = xGWData.Item("WCRes", _wcRes);
            _mv = xGWData.Item("MV", _mv);
            _k2k1Ratio = xGWData.Item("K2K1Ratio", _k2k1Ratio);
            _k3k1Ratio = xGWData.Item("K3K1Ratio", _k3k1Ratio);
            _k1Orientation.fromXML(xGWData.ObjectElement("K1Orientation"), xDoc);
            _k2Orientation.fromXML(xGWData.ObjectElement("K2Orientation"), xDoc);

            _materialBehaviorType = xGWData.Item<MaterialData.MaterialBehaviorTypes>("MatBehaviorType", _materialBehaviorType);
            _isPorosity = xGWData.Item<MaterialData.UnitWeightPorosity>("IsPorosity", _isPorosity);
            _porosity = xGWData.Item("Porosity", _porosity);
            _voidRatio = xGWData.Item("VoidRatio", _voidRatio);
            _huFactorType = (HuType)xGWData.Item("HuFactorType", 0);
            _huValue = xGWData.Item("HuValue", _huValue);

            _useMaxNegativePWP = xGWData.Item("UseMaxNegativePWP", _useMaxNegativePWP);
            _maxNegativePWP = xGWData.Item("MaxNegativePWP", _maxNegativePWP);
            _enableUseMaxNegativePWP = xGWData.Item("EnableUseMaxNegativePWP", _enableUseMaxNegativePWP);
            _enableMaxNegativePWP = xGWData.Item("EnableMaxNegativePWP", _enableMaxNegativePWP);
            _useBiotCoefficient = xGWData.Item("UseBiotCoefficient", _useBiotCoefficient);
            _useCustomBiotCoefficient = xGWData.Item("UseCustomBiotCoefficient", _useCustomBiotCoefficient);
            _biotCoefficient = xGWData.Item("BiotCoefficient", _biotCoefficient);
            _wcInput = xGWData.Item<WCInputType>("WCInput", _wcInput);

            // A file whose metadata lacks this label gets water-content input regardless of what
            // was read just above, so older saves keep entering WCSat and WCRes directly.
            if (!xDoc.Metadata.TryGetValue("RS3_MATERIALDATA_VERSION_LABEL", out var version))
            {
                this._wcInput = WCInputType.WATERCONTENT;
            }
            _dosSat = xGWData.Item("DoSSat", _dosSat);
            _dosRes = xGWData.Item("DoSRes", _dosRes);
        }

        /// <summary>
        /// Converts every model and then the two dimensional values here. mv is inverse pressure,
        /// so it is turned into a pressure, converted and turned back: mv 0.2 becomes 5, is
        /// converted as a pressure, and is then inverted again. An mv of zero would give an
        /// infinity here.
        /// </summary>
        public void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            foreach (var h in _models)
            {
                h.ConvertToUnit(oldUnit, newUnit);
            }
            Permeability = Units.PermeabilitySpecialConversions(_permeability, oldUnit, newUnit, 10);
            MV = 1.0 / Units.SpecialConversions(1.0/_mv, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
        }

        /// <summary>
        /// Plain auto-property with no change notification; it is saved as "apply_initial_water"
        /// and is false after construction and after restoreDefaults.
        /// </summary>
        public bool apply_initial_water { get; set; }

        public PhreaticCondition Phreatic
        {
            get
            {
                return _phreatic;
            }
            set
            {
                if (_phreatic != value)
                {
                    var old_val = _phreatic;
                    _phreatic = value;
                    RaisePropertyChanged("Phreatic", old_val, value);
                }
            }
        }

        /// <summary>
        /// Get and set hand over the list reference itself and raise no change event.
        /// </summary>
        public List<PhreaticCondition> UserDefinedPWP
        {
            get => _userDefinedPWP;
            set => _userDefinedPWP = value;
        }

        /// <summary>
        /// The setter does not check the range; any index set here must exist in Models, because
        /// Model indexes the list directly.
        /// </summary>
        public int ModelType
        {
            get
            {
                return _modelType;
            }
            set
            {
                if (_modelType != value)
                {
                    var old_val = _modelType;
                    _modelType = value;
                    RaisePropertyChanged("ModelType", old_val, value);
                }
            }
        }

        public ObservableCollection<HydraulicModel> Models
        {
            get
            {
                return _models;
            }
        }

        /// <summary>
        /// The currently selected model. It throws if ModelType is outside Models, and it decides
        /// custom handling in the tensor, tree and validation code.
        /// </summary>
        [ExpandableObject]
        public HydraulicModel Model
        {
            get
            {
                return _models[ModelType];
            }
        }

        [DisplayProperty("Method", "MethodType")]
        [ComboProperty(typeof(HydraulicMethodType))]
        [ResettingProperty]
        public HydraulicMethodType MethodType
        {
            get
            {
                return _methodType;
            }
            set
            {
                if (_methodType != value)
                {
                    var old_val = _methodType;
                    _methodType = value;
                    RaisePropertyChanged("MethodType", old_val, value);
                }
            }
        }

        [DisplayProperty("Hu Type", "HuFactorType")]
        [ComboProperty(typeof(HuType))]
        [ResettingProperty]
        public HuType HuFactorType
        {
            get
            {
                return _huFactorType;
            }
            set
            {
                if (_huFactorType != value)
                {
                    var old_val = _huFactorType;
                    _huFactorType = value;
                    RaisePropertyChanged("HuFactorType", old_val, value);
                }
            }
        }

        [DisplayProperty("Hu Value", "[0,inf)", Unit.UnitType.UNITLESS, "HuValue")]
        public double HuValue
        {
            get
            {
                return _huValue;
            }
            set
            {
                if (_huValue != value)
                {
                    var old_val = _huValue;
                    _huValue = value;
                    RaisePropertyChanged("HuValue", old_val, value);
                }
            }
        }

        /// <summary>
        /// Stage factors apply only when every condition passes: a stage is given, a material
        /// exists, the material uses groundwater stage factors, and its stage factors contain that
        /// stage. Otherwise the AtStage methods return their base values unchanged.
        /// </summary>
        protected bool IsStaged(Stage s)
        {
            if (s == null || _material == null || !_material.UseGWStageFactors ||
                _material.StageFactors.ProjectContainsStage(s) == false)
            {
                return false;
            }
            return true;
        }


        [DisplayProperty("K1", "(-inf,inf)", Unit.UnitType.PERMEABILITY, "Permeability")]
        public double Permeability
        {
            get
            {
                return _permeability;
            }
            set
            {
                if (_permeability != value)
                {
                    var old_val = _permeability;
                    _permeability = value;
                    RaisePropertyChanged("Permeability", old_val, value);
                }
            }
        }

        /// <summary>
        /// Another grid name for Permeability, shown as "K" in ISOTROPIC mode. Its setter raises
        /// Permeability's event through that property and then its own event without old and new
        /// values.
        /// </summary>
        [DisplayProperty("K", "(-inf,inf)", Unit.UnitType.PERMEABILITY, "PermeabilityForLinearIsotropic")]
        public double PermeabilityForLinearIsotropic
        {
            get
            {
                return Permeability;
            }
            set
            {
                Permeability = value;
                RaisePropertyChanged("PermeabilityForLinearIsotropic");
            }
        }

        /// <summary>
        /// For example, a permeability of 1e-7 with a stage factor of 2 gives 2e-7 at that stage.
        /// </summary>
        public double PermeabilityAtStage(Stage s)
        {
            return IsStaged(s) ? _permeability * _material.StageFactors[s].GW_Permeability : _permeability;
        }

        /// <summary>
        /// Builds the six permeability tensor components for a stage, in units converted by
        /// Units.PermeabilitySpecialConversions_GlobalUnits. It returns false and all zeros for an
        /// unknown method. For a custom model the base k is 1.0 and the conversion is skipped,
        /// which leaves unitless scale values.
        /// </summary>
        public virtual bool getPermeabilityTensorAtStage(Stage s, Units units,
            out double kxx, out double kyy, out double kzz,
            out double kyz, out double kxz, out double kxy)
        {
            bool success = false;
            kxx = kyy = kzz = kyz = kxz = kxy = 0.0;
            HydraulicMethodType type = MethodType;
            switch (type)
            {
                // Isotropic mode puts k on the diagonal and leaves the off-diagonal terms at zero.
                case HydraulicMethodType.ISOTROPIC:
                    double k;
                    k = !(Model is CustomHydraulicModel) ? PermeabilityAtStage(s) : 1.0;
                    kxx = k;
                    kyy = k;
                    kzz = k;
                    success = true;
                    break;
                case HydraulicMethodType.TRANSVERSELY_ISOTROPIC:
                    double k1 = !(Model is CustomHydraulicModel) ? PermeabilityAtStage(s) : 1.0;
                    double k2 = K2K1RatioAtStage(s) * k1;
                    double k3 = k2;
                    Vector3D n1 = K1Orientation.toVector();
                    // Picks a vector perpendicular to n1; both branches have a zero dot product
                    // with n1. With the default K1 (0,0,1), Z is not less than X, so n2 is
                    // (0,-1,0) and n3 = n1 × n2 is (1,0,0).
                    Vector3D n2 = (n1.Z < n1.X ? new Vector3D(n1.Y, -n1.X, 0) : new Vector3D(0, -n1.Z, n1.Y));
                    n2.Normalize();
                    Vector3D n3 = Vector3D.Cross(n1, n2);
                    n3.Normalize();
                    // Sums of k1, k2 and k3 weighted by the components of n1, n2 and n3, with n1
                    // used as toVector returns it. With n1 (0,0,1), k1 1e-7 and ratio 0.5, this
                    // gives kxx = kyy = 5e-8, kzz = 1e-7 and zero off-diagonal terms.
                    kxx = k1 * n1.X * n1.X + k2 * n1.Y * n1.Y + k3 * n1.Z * n1.Z;
                    kyy = k1 * n2.X * n2.X + k2 * n2.Y * n2.Y + k3 * n2.Z * n2.Z;
                    kzz = k1 * n3.X * n3.X + k2 * n3.Y * n3.Y + k3 * n3.Z * n3.Z;
                    kxy = k1 * n1.X * n2.X + k2 * n1.Y * n2.Y + k3 * n1.Z * n2.Z;
                    kxz = k2 * n3.Y * n1.Y + k3 * n3.Z * n1.Z + k1 * n1.X * n3.X;
                    kyz = k2 * n3.Y * n2.Y + k3 * n3.Z * n2.Z + k1 * n2.X * n3.X;
                    success = true;
                    break;
                // Orthotropic mode takes n_2 straight from K2Orientation and builds only n_3 from
                // the cross product, normalised, so K1 and K2 are used as the user defined them.
                case HydraulicMethodType.ORTHOTROPIC:
                    double k11 = !(Model is CustomHydraulicModel) ? PermeabilityAtStage(s) : 1.0;
                    double k22 = K2K1RatioAtStage(s) * k11;
                    double k33 = K3K1RatioAtStage(s) * k11;
                    Vector3D n_1 = K1Orientation.toVector();
                    Vector3D n_2 = K2Orientation.toVector();
                    Vector3D n_3 = Vector3D.Cross(n_1, n_2);
                    n_3.Normalize();
                    kxx = k11 * n_1.X * n_1.X + k22 * n_1.Y * n_1.Y + k33 * n_1.Z * n_1.Z;
                    kyy = k11 * n_2.X * n_2.X + k22 * n_2.Y * n_2.Y + k33 * n_2.Z * n_2.Z;
                    kzz = k11 * n_3.X * n_3.X + k22 * n_3.Y * n_3.Y + k33 * n_3.Z * n_3.Z;
                    kxy = k11 * n_1.X * n_2.X + k22 * n_1.Y * n_2.Y + k33 * n_1.Z * n_2.Z;
                    kxz = k22 * n_3.Y * n_1.Y + k33 * n_3.Z * n_1.Z + k11 * n_1.X * n_3.X;
                    kyz = k22 * n_3.Y * n_2.Y + k33 * n_3.Z * n_2.Z + k11 * n_2.X * n_3.X;
                    success = true;
                    break;
                default:
                    break;
            }
            // Each component is converted separately, the off-diagonal terms included, and only
            // when a case above succeeded.
            if (success && !(Model is CustomHydraulicModel))
            {
                kxx = Units.PermeabilitySpecialConversions_GlobalUnits(units, kxx, false);
                kyy = Units.PermeabilitySpecialConversions_GlobalUnits(units, kyy, false);
                kzz = Units.PermeabilitySpecialConversions_GlobalUnits(units, kzz, false);
                kyz = Units.PermeabilitySpecialConversions_GlobalUnits(units, kyz, false);
                kxz = Units.PermeabilitySpecialConversions_GlobalUnits(units, kxz, false);
                kxy = Units.PermeabilitySpecialConversions_GlobalUnits(units, kxy, false);
            }
            return success;
        }

        [DisplayProperty("WC sat", "[0,inf)", Unit.UnitType.VOLUME_PER_VOLUME, "WCSat")]
        public double WCSat
        {
            get
            {
                return _wcSat;
            }
            set
            {
                if (_wcSat != value)
                {
                    var old_val = _wcSat;
                    _wcSat = value;
                    RaisePropertyChanged("WCSat", old_val, value);
                }
            }
        }

        /// <summary>
        /// Scales saturated water content by the stage's GW_WCSat factor when IsStaged holds.
        /// </summary>
        public double WCSatAtStage(Stage s)
        {
            return IsStaged(s) ? _wcSat * _material.StageFactors[s].GW_WCSat : _wcSat;
        }

        [DisplayProperty("WC res", "[0,inf)", Unit.UnitType.VOLUME_PER_VOLUME, "WCRes")]
        public double WCRes
        {
            get
            {
                return _wcRes;
            }
            set
            {
                if (_wcRes != value)
                {
                    var old_val = _wcRes;
                    _wcRes = value;
                    RaisePropertyChanged("WCRes", old_val, value);
                }
            }
        }

        public double WCResAtStage(Stage s)
        {
            return IsStaged(s) ? _wcRes * _material.StageFactors[s].GW_WCRes : _wcRes;
        }

        [DisplayProperty("mv", "[0,inf)", Unit.UnitType.INVERSE_PRESSURE, "MV")]
        public double MV
        {
            get
            {
                return _mv;
            }
            set
            {
                if (_mv != value)
                {
                    var old_val = _mv;
                    _mv = value;
                    RaisePropertyChanged("MV", old_val, value);
                }
            }
        }

        public double MVAtStage(Stage s)
        {
            return IsStaged(s) ? _mv * _material.StageFactors[s].GW_MV : _mv;
        }

        /// <summary>
        /// Allows any sign, per its display range. In TRANSVERSELY_ISOTROPIC mode the setter also
        /// writes K3K1Ratio, so the two stay equal.
        /// </summary>
        [DisplayProperty("K2/K1", "(-inf,inf)", Unit.UnitType.UNITLESS, "K2K1Ratio")]
        public double K2K1Ratio
        {
            get
            {
                return _k2k1Ratio;
            }
            set
            {
                if (_k2k1Ratio != value)
                {
                    var old_val = _k2k1Ratio;
                    _k2k1Ratio = value;
                    if (MethodType == HydraulicMethodType.TRANSVERSELY_ISOTROPIC)
                    {
                        K3K1Ratio = value;
                    }
                    RaisePropertyChanged("K2K1Ratio", old_val, value);
                    // The K3K1Ratio event is raised with K2/K1's old and new values, which matches
                    // what the K3K1Ratio getter returns in transversely isotropic mode.
                    RaisePropertyChanged("K3K1Ratio", old_val, value);
                }
            }
        }

        public double K2K1RatioAtStage(Stage s)
        {
            return IsStaged(s) ? _k2k1Ratio * _material.StageFactors[s].GW_K2K1Ratio : _k2k1Ratio;
        }

        /// <summary>
        /// In TRANSVERSELY_ISOTROPIC mode the getter returns K2/K1, whatever is stored.
        /// K3K1RatioAtStage reads the stored _k3k1Ratio instead, but the transversely isotropic
        /// tensor uses k3 = k2 and never calls it.
        /// </summary>
        [DisplayProperty("K3/K1", "(-inf,inf)", Unit.UnitType.UNITLESS, "K3K1Ratio")]
        public double K3K1Ratio
        {
            get
            {
                double v = _k3k1Ratio;
                if (MethodType == HydraulicMethodType.TRANSVERSELY_ISOTROPIC)
                {
                    v = _k2k1Ratio;
                }
                return v;
            }
            set
            {
                if (_k3k1Ratio != value)
                {
                    var old_val = _k3k1Ratio;
                    _k3k1Ratio = value;
                    RaisePropertyChanged("K3K1Ratio", old_val, value);
                }
            }
        }

        public double K3K1RatioAtStage(Stage s)
        {
            return IsStaged(s) ? _k3k1Ratio * _material.StageFactors[s].GW_K3K1Ratio : _k3k1Ratio;
        }

        [ComboProperty(typeof(MaterialData.MaterialBehaviorTypes))]
        [ResettingProperty]
        [DisplayProperty("Material Behavior Type", "MaterialBehaviorType")]
        public MaterialData.MaterialBehaviorTypes MaterialBehaviorType
        {
            get { return _materialBehaviorType; }
            set
            {
                if (_materialBehaviorType != value)
                {
                    var old_val = _materialBehaviorType;
                    _materialBehaviorType = value;
                    RaisePropertyChanged("MaterialBehaviorType", old_val, value);
                }
            }
        }

        [ComboProperty(typeof(MaterialData.UnitWeightPorosity))]
        [ResettingProperty]
        [DisplayProperty("Porosity Type", "IsPorosity")]
        public MaterialData.UnitWeightPorosity IsPorosity
        {
            get { return _isPorosity; }
            set
            {
                if (_isPorosity != value)
                {
                    var old_val = _isPorosity;
                    _isPorosity = value;
                    RaisePropertyChanged("IsPorosity", old_val, value);
                }
            }
        }

        /// <summary>
        /// Writing Porosity raises its own event. Setting VoidRatio can also overwrite _porosity,
        /// without an event.
        /// </summary>
        [DisplayProperty("Porosity", "[0,1]", Unit.UnitType.UNITLESS, "Porosity")]
        public double Porosity
        {
            get { return _porosity; }
            set
            {
                if (_porosity != value)
                {
                    var old_val = _porosity;
                    _porosity = value;
                    RaisePropertyChanged("Porosity", old_val, value);
                }
            }
        }

        /// <summary>
        /// The setter stores the ratio and then recomputes the stored porosity. That recompute
        /// changes _porosity only when IsPorosity is VOID_RATIO; otherwise GetPorosity returns the
        /// existing porosity.
        /// </summary>
        [DisplayProperty("Void Ratio", "(0,inf)", Unit.UnitType.UNITLESS, "VoidRatio")]
        public double VoidRatio
        {
            get { return _voidRatio; }
            set
            {
                if (_voidRatio != value)
                {
                    var old_val = _voidRatio;
                    _voidRatio = value;
                    SetPorosityFromVoidRatio();
                    RaisePropertyChanged("VoidRatio", old_val, value);
                }
            }
        }

        /// <summary>
        /// Gives the porosity actually in effect: the stored Porosity, or e/(1+e) rounded to three
        /// significant figures when void ratio is the input. For example, e = 0.43 gives 0.43/1.43
        /// ≈ 0.3007, rounded to 0.301.
        /// </summary>
        public double GetPorosity()
        {
            var ret = Porosity;

            if (IsPorosity == MaterialData.UnitWeightPorosity.VOID_RATIO)
            {
                ret = AuxMisc.RoundToSigFig(_voidRatio / (1 + _voidRatio), 3);
            }
            return ret;
        }

        /// <summary>
        /// Writes the field directly, so no Porosity change event is raised.
        /// </summary>
        internal void SetPorosityFromVoidRatio()
        {
            _porosity = GetPorosity();
        }


        /// <summary>
        /// Turning this on or off also sets EnableMaxNegativePWP, so the pressure row becomes
        /// editable together with the toggle. The toggle itself is enabled only by
        /// EnableUseMaxNegativePWP.
        /// </summary>
        [DisplayProperty("Define Maximum Negative Pore Water Pressure", "UseMaxNegativePWP")]
        [ResettingProperty]
        [ToggleEnable("EnableUseMaxNegativePWP")]
        public bool UseMaxNegativePWP
        {
            get { return _useMaxNegativePWP; }
            set
            {
                if (_useMaxNegativePWP != value)
                {
                    var old_val = _useMaxNegativePWP;
                    _useMaxNegativePWP = value;
                    EnableMaxNegativePWP = value;
                    RaisePropertyChanged("UseMaxNegativePWP", old_val, value);
                }
            }
        }

        [DisplayProperty("Maximum Negative Pore Water Pressure", "(-inf, inf)", Unit.UnitType.PRESSURE, "MaxNegativePWP")]
        [ToggleEnable("EnableMaxNegativePWP")]
        public double MaxNegativePWP
        {
            get { return _maxNegativePWP; }
            set
            {
                if (_maxNegativePWP != value)
                {
                    var old_val = _maxNegativePWP;
                    _maxNegativePWP = value;
                    RaisePropertyChanged("MaxNegativePWP", old_val, value);
                }
            }
        }

        /// <summary>
        /// Grid-only flag that enables the MaxNegativePWP row; UseMaxNegativePWP keeps it in step.
        /// </summary>
        [ResettingProperty]
        public bool EnableMaxNegativePWP
        {
            get { return _enableMaxNegativePWP; }
            set
            {
                if (_enableMaxNegativePWP != value)
                {
                    var old_val = _enableMaxNegativePWP;
                    _enableMaxNegativePWP = value;
                    RaisePropertyChanged("EnableMaxNegativePWP", old_val, value);
                }
            }
        }

        /// <summary>
        /// Enables the UseMaxNegativePWP toggle; restoreDefaults clears it when the material's
        /// strength type is BARCELONA_BASIC.
        /// </summary>
        [ResettingProperty]
        public bool EnableUseMaxNegativePWP
        {
            get { return _enableUseMaxNegativePWP; }
            set
            {
                if (_enableUseMaxNegativePWP != value)
                {
                    var old_val = _enableUseMaxNegativePWP;
                    _enableUseMaxNegativePWP = value;
                    RaisePropertyChanged("EnableUseMaxNegativePWP", old_val, value);
                }
            }
        }

        /// <summary>
        /// Sets the flag without raising a change event, unlike the UseBiotCoefficient property.
        /// </summary>
        public void SetUseBiotCoefficient(bool toUse)
        {
            this._useBiotCoefficient = toUse;
        }

        [DisplayProperty("Use Biot's Coefficient for Calculating Effective Stress", "UseBiotCoefficient")]
        [ToggleEnable("EnableUseBiotCoefficient")]
        [ResettingProperty]
        public bool UseBiotCoefficient
        {
            get
            {
                return _useBiotCoefficient;
            }
            set
            {
                if (_useBiotCoefficient != value)
                {
                    var old_val = _useBiotCoefficient;
                    _useBiotCoefficient = value;
                    RaisePropertyChanged("UseBiotCoefficient", old_val, value);
                }
            }
        }


        [ResettingProperty]
        public bool EnableUseBiotCoefficient
        {
            get
            {
                var proj = _material.StagedProject as RS3Project;
                return proj == null || (!proj.IsUseBiotForEffectiveStress(proj.AnalysisSetting, proj.GWSetting));
            }
        }

        [DisplayProperty("Use Custom Biot's Coefficient", "UseCustomBiotCoefficient")]
        [ResettingProperty]
        public bool UseCustomBiotCoefficient
        {
            get
            {
                return _useCustomBiotCoefficient;
            }
            set
            {
                if (_useCustomBiotCoefficient != value)
                {
                    var old_val = _useCustomBiotCoefficient;
                    _useCustomBiotCoefficient = value;
                    RaisePropertyChanged("UseCustomBiotCoefficient", old_val, value);
                }
            }
        }

        /// <summary>
        /// Editable only when UseCustomBiotCoefficient is on, and buildTree shows it only while
        /// UseBiotCoefficient is on.
        /// </summary>
        [DisplayProperty("Biot's Coefficient", "[0, 1)", Unit.UnitType.UNITLESS, "BiotCoefficient")]
        [ToggleEnable("UseCustomBiotCoefficient")]
        public double BiotCoefficient
        {
            get
            {
                return _biotCoefficient;
            }
            set
            {
                if (_biotCoefficient != value)
                {
                    var old_val = _biotCoefficient;
                    _biotCoefficient = value;
                    RaisePropertyChanged("BiotCoefficient", old_val, value);
                }
            }
        }

        [DisplayProperty("WC Input", "WCInput")]
        [ComboProperty(typeof(WCInputType))]
        [ResettingProperty]
        public WCInputType WCInput
        {
            get { return _wcInput; }
            set
            {
                if (_wcInput != value)
                {
                    var old_val = _wcInput;
                    _wcInput = value;

                    // Only a switch from degree of saturation to water content converts the
                    // values: each DoS is multiplied by the effective porosity and clamped to
                    // [0,1]. For example, DoSSat 1 with porosity 0.3 gives WCSat 0.3. A switch the
                    // other way leaves DoSSat and DoSRes as they were.
                    if (old_val == WCInputType.DEGREEOFSATURATION && _wcInput == WCInputType.WATERCONTENT)
                    {
                        WCSat = Math.Min(1, Math.Max(0, DoSSat * GetPorosity()));
                        WCRes = Math.Min(1, Math.Max(0, DoSRes * GetPorosity()));
                    }
                    RaisePropertyChanged("WCInput", old_val, value);
                }
            }
        }

        #region DoS
        [DisplayProperty("DoS sat", "[0,1]", Unit.UnitType.UNITLESS, "DoSSat")]
        public double DoSSat
        {
            get
            {
                return _dosSat;
            }
            set
            {
                if (_dosSat != value)
                {
                    var old_val = _dosSat;
                    _dosSat = value;
                    RaisePropertyChanged("DoSSat", old_val, value);
                }
            }
        }

        /// <summary>
        /// Staged degree of saturation reuses the water content stage factors: GW_WCSat here and
        /// GW_WCRes for DoSResAtStage.
        /// </summary>
        public double DoSSatAtStage(Stage s)
        {
            return IsStaged(s) ? _dosSat * _material.StageFactors[s].GW_WCSat : _dosSat;
        }


        [DisplayProperty("DoS res", "[0,1]", Unit.UnitType.UNITLESS, "DoSRes")]
        public double DoSRes
        {
            get
            {
                return _dosRes;
            }
            set
            {
                if (_dosRes != value)
                {
                    var old_val = _dosRes;
                    _dosRes = value;
                    RaisePropertyChanged("DoSRes", old_val, value);
                }
            }
        }

        public double DoSResAtStage(Stage s)
        {
            return IsStaged(s) ? _dosRes * _material.StageFactors[s].GW_WCRes : _dosRes;
        }

        #endregion DoS

        #region GTree
        /// <summary>
        /// Builds the grid tree for the property names declared above. For a project that is not an
        /// RS3Project, it returns a tree with no nodes added. Node names must match property names,
        /// and the branches below mirror which inputs apply.
        /// </summary>
        public RFCPropertyTree buildTree(IStagedProject proj)
        {
            RS3Project proj_asRS3 = proj as RS3Project;
            RFCPropertyTree gwtree = new RFCPropertyTree(this);
            if (proj_asRS3 != null)
            {
                int id1 = gwtree.AddNodeToRoot("Material Behavior");
                gwtree.AddNodeAsChild(id1, "MaterialBehaviorType");
                gwtree.AddNodeAsChild(id1, "IsPorosity");
                if (IsPorosity == MaterialData.UnitWeightPorosity.POROSITY)
                {
                    gwtree.AddNodeAsChild(id1, "Porosity");
                }
                else
                {
                    gwtree.AddNodeAsChild(id1, "VoidRatio");
                }

                // Hu rows appear only when the phreatic condition is a water surface, and the
                // value row appears only for a Custom Hu type.
                if (this._phreatic.Type == PhreaticCondition.WaterType.WATER_SURFACE)
                {
                    gwtree.AddNodeAsChild(id1, "HuFactorType");
                    if (_huFactorType == HuType.Custom)
                    {
                        gwtree.AddNodeAsChild(id1, "HuValue");
                    }
                }
                gwtree.AddNodeAsChild(id1, "UseMaxNegativePWP");
                gwtree.AddNodeAsChild(id1, "MaxNegativePWP");
                gwtree.AddNodeAsChild(id1, "UseBiotCoefficient");
                if (UseBiotCoefficient)
                {
                    gwtree.AddNodeAsChild(id1, "UseCustomBiotCoefficient");
                    gwtree.AddNodeAsChild(id1, "BiotCoefficient");
                }

                // The hydraulic group exists only for steady-state or transient groundwater
                // analysis; the selected model's own subtree is appended at the end of it.
                if (proj_asRS3.GWSetting.Method == GWMethod.GW_STEADYSTATE || proj_asRS3.GWSetting.Method == GWMethod.GW_TRANSIENT)
                {
                    int id = gwtree.AddNodeToRoot("Hydraulic Parameters");
                    gwtree.AddNodeAsChild(id, "MethodType");
                    // Custom models hide the permeability rows; getPermeabilityTensorAtStage
                    // likewise uses 1.0 for them.
                    if (!Model.IsCustom)
                    {
                        if (MethodType == HydraulicMethodType.ISOTROPIC)
                        {
                            gwtree.AddNodeAsChild(id, "PermeabilityForLinearIsotropic");
                        }
                        else
                        {
                            gwtree.AddNodeAsChild(id, "Permeability");
                        }
                    }
                    if (MethodType == HydraulicMethodType.TRANSVERSELY_ISOTROPIC)
                    {
                        gwtree.AddNodeAsChild(id, "K2K1Ratio");
                        gwtree.AddNodeAsChild(id, "K3K1Ratio");
                        gwtree.AddNodeAsChild(id, "K1Orientation", new RFCPropertyNotFilter(eRFCPropertyTreeFilters.PROPERTY_TABLE));
                    }
                    else if (MethodType == HydraulicMethodType.ORTHOTROPIC)
                    {
                        gwtree.AddNodeAsChild(id, "K2K1Ratio");
                        gwtree.AddNodeAsChild(id, "K3K1Ratio");
                        gwtree.AddNodeAsChild(id, "K2Orientation", new RFCPropertyNotFilter(eRFCPropertyTreeFilters.PROPERTY_TABLE));
                    }

                    // && binds before ||, so mv shows for transient groundwater with uncoupled
                    // analysis, or whenever IsSimpleModelMV holds.
                    if (proj_asRS3.GWSetting.Method == GWMethod.GW_TRANSIENT && proj_asRS3.AnalysisSetting.Method == AnalysisSettings.AnalysisMethod.UNCOUPLED || IsSimpleModelMV())
                    {
                        gwtree.AddNodeAsChild(id, "MV");
                    }
                    if (IsWaterContentOrDegOfSaturation())
                    {
                        gwtree.AddNodeAsChild(id, "WCInput");
                        if (WCInput == WCInputType.DEGREEOFSATURATION)
                        {
                            gwtree.AddNodeAsChild(id, "DoSSat");
                            gwtree.AddNodeAsChild(id, "DoSRes");
                        }
                        else
                        {
                            gwtree.AddNodeAsChild(id, "WCSat");
                            gwtree.AddNodeAsChild(id, "WCRes");
                        }
                    }
                    gwtree.AddSubTreeToRoot(Model.buildTree(proj));
                }
            }
            return gwtree;
        }

        /// <summary>
        /// True only for the simple model under steady-state or transient groundwater in an RS3
        /// project; any other project type returns false.
        /// </summary>
        public bool IsSimpleModelMV()
        {
            var proj = _material.StagedProject as RS3Project;
            if (proj == null)
            {
                return false;
            }
            return (Model is SimpleHydraulicModel) && ((proj.GWSetting.Method == GWMethod.GW_STEADYSTATE || proj.GWSetting.Method == GWMethod.GW_TRANSIENT));
        }

        /// <summary>
        /// True when the project is an RS3Project with steady-state groundwater, or with transient
        /// groundwater plus uncoupled analysis, and the selected model is not custom. The
        /// validators skip their checks when this is false.
        /// </summary>
        public bool IsWaterContentOrDegOfSaturation()
        {
            var proj = _material.StagedProject as RS3Project;
            if (proj == null)
            {
                return false;
            }
            return ((proj.GWSetting.Method == GWMethod.GW_STEADYSTATE || (proj.GWSetting.Method == GWMethod.GW_TRANSIENT && proj.AnalysisSetting.Method == AnalysisSettings.AnalysisMethod.UNCOUPLED)) && !Model.IsCustom);
        }


        [SubDialogProperty]
        [DisplayProperty("Define K1 Vector", "K1Orientation")]
        public LinearDirection K1Orientation
        {
            get { return _k1Orientation; }
            set { _k1Orientation = value; }
        }

        /// <summary>
        /// K2Orientation is shown only in ORTHOTROPIC mode, where it supplies n_2 for the tensor.
        /// </summary>
        [SubDialogProperty]
        [DisplayProperty("Define K1 and K2 Vectors", "K2Orientation")]
        public LinearDirection K2Orientation
        {
            get { return _k2Orientation; }
            set { _k2Orientation = value; }
        }
        #endregion

        /// <summary>
        /// Lowers only WCSat to the effective porosity, and only when WCSat is larger; it writes
        /// the field without a change event and leaves WCRes unchanged.
        /// </summary>
        public void CapWaterContentToPorosity()
        {
            _wcSat = Math.Min(_wcSat, GetPorosity());
        }
        /// <summary>
        /// Checks that 0 ≤ WCSat ≤ porosity, but only when water content input applies. For WCSat
        /// 0.35 with porosity 0.3, it returns false and a message ending "can not be more than
        /// Porosity (0.3)."; in void ratio mode the formula text is inserted before the number.
        /// </summary>
        public bool IsPorosityOK(out string errmsg)
        {
            errmsg = "";
            if (!IsWaterContentOrDegOfSaturation() || WCInput != WCInputType.WATERCONTENT)
            {
                return true;
            }
            double porosity = GetPorosity();
            bool val = (0 <= _wcSat && _wcSat <= porosity);
            errmsg = val ? "" : "Water content (WC sat = " + _wcSat + ") can not be more than Porosity";
            if (IsPorosity == MaterialData.UnitWeightPorosity.VOID_RATIO)
            {
                errmsg += " = Void Ratio / (1 + Void Ratio) =";
            }
            errmsg += " (" + porosity + ").";
            return val;
        }
        /// <summary>
        /// Checks that WCRes lies between 0 and both WCSat and porosity, though the message names
        /// only the comparison with WC sat. It is skipped unless water content input applies.
        /// </summary>
        public bool IsWaterContentOK(out string errmsg)
        {
            errmsg = "";
            if (!IsWaterContentOrDegOfSaturation() || WCInput != WCInputType.WATERCONTENT)
            {
                return true;
            }
            double porosity = GetPorosity();
            bool val = _wcRes <= _wcSat && 0 <= _wcRes && _wcRes <= porosity;
            errmsg = val ? "" : "WC res (" + _wcRes + ") can not be more than WC sat (" + _wcSat + ").";
            return val;
        }

        /// <summary>
        /// Compares only DoSRes ≤ DoSSat, when degree of saturation input applies; the [0,1] bounds
        /// are left to the grid's display ranges.
        /// </summary>
        public bool IsDegreeOfSaturationOK(out string errmsg)
        {
            errmsg = "";
            if (!IsWaterContentOrDegOfSaturation() || WCInput != WCInputType.DEGREEOFSATURATION)
            {
                return true;
            }
            bool val = _dosRes <= _dosSat;
            errmsg = val ? "" : "DoS res (" + _dosRes + ") can not be more than DoS sat (" + _dosSat + ").";
            return val;
        }
    }

}
