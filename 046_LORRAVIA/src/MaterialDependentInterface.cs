/*
 * Holds the input parameters of a material-dependent interface: an interface coefficient and
 * either explicit normal and shear stiffness or a stiffness coefficient, chosen by
 * IsDefineParameter. Setters raise a property-changed event with old and new value only when the
 * value differs, while clone and fromXML set fields directly and raise none. Each ...AtStage
 * method returns the stored value, scaled by that stage's factor when IsStaged reports the stage
 * as staged. toXML and fromXML use matching keys, ConvertToUnit rescales only the two stiffnesses,
 * and buildTree shows whichever stiffness input IsDefineParameter selects.
 */
using System;

namespace LORRAVIA
{
    public class MaterialDependentInterface : Interface
    {
        /// <summary>
        /// Shown in place of the explicit stiffnesses when IsDefineParameter is false.
        /// </summary>
        private double _stiffnessCoefficient;
        private double _interfaceCoefficient;
        private double _normalStiffness;
        private double _shearStiffness;

        public override Stage SlipStage
        {
            get { return _slipStage; }
            set
            {
                // Null is checked before Equals because Equals cannot be called on null, so
                // assigning null always raises the event.
                if (value == null || !value.Equals(_slipStage))
                {
                    Stage tmp = _slipStage;
                    _slipStage = value;
                    this.RaisePropertyChanged("SlipStage", tmp, value);
                }
            }
        }

        public override InterfaceType Type => InterfaceType.MATERIAL_DEPENDENT;

        public double StiffnessCoefficientAtStage(Stage s, StageFactors.StageDictionary<InterfaceStageFactors> StageFactors, bool is_stage_prop_on)
        {
            // Unstaged, the stored coefficient is returned; staged, it is scaled, e.g. 1.0 with
            // MaterialDependent_StiffnessCoefficient 0.5 gives 0.5.
            if (!IsStaged(s, StageFactors, is_stage_prop_on)) { return _stiffnessCoefficient; } else { return _stiffnessCoefficient * StageFactors[s].MaterialDependent_StiffnessCoefficient; }
        }

        [DisplayPropertyAttribute("Stiffness Coefficient", "StiffnessCoefficient")]
        public double StiffnessCoefficient
        {
            get => _stiffnessCoefficient;
            set
            {
                if (!value.Equals(_stiffnessCoefficient))
                {
                    double tmp = _stiffnessCoefficient;
                    _stiffnessCoefficient = value;
                    this.RaisePropertyChanged("StiffnessCoefficient", tmp, value);
                }
            }
        }

        /// <summary>
        /// Chooses the stiffness input: true shows NormalStiffness and ShearStiffness in buildTree,
        /// false shows StiffnessCoefficient. All three are stored and saved either way.
        /// </summary>
        public override bool IsDefineParameter
        {
            get => _isDefineParameter;
            set
            {
                if (!value.Equals(_isDefineParameter))
                {
                    bool tmp = _isDefineParameter;
                    _isDefineParameter = value;
                    this.RaisePropertyChanged("IsDefineParameter", tmp, value);
                }
            }
        }

        public double InterfaceCoefficientAtStage(Stage s, StageFactors.StageDictionary<InterfaceStageFactors> StageFactors, bool is_stage_prop_on)
        {
            // The interface coefficient has no unit and is not touched by ConvertToUnit; only its
            // stage factor changes it.
            if (!IsStaged(s, StageFactors, is_stage_prop_on)) { return _interfaceCoefficient; } else { return _interfaceCoefficient * StageFactors[s].MaterialDependent_InterfaceCoefficient; }
        }

        [DisplayPropertyAttribute("Joint Coefficient", "InterfaceCoefficient")]
        public double InterfaceCoefficient
        {
            get => _interfaceCoefficient;
            set
            {
                if (!value.Equals(_interfaceCoefficient))
                {
                    double tmp = _interfaceCoefficient;
                    _interfaceCoefficient = value;
                    this.RaisePropertyChanged("InterfaceCoefficient", tmp, value);
                }
            }
        }

        public double NormalStiffnessAtStage(Stage s, StageFactors.StageDictionary<InterfaceStageFactors> StageFactors, bool is_stage_prop_on)
        {
            // Stiffness is scaled linearly by the stage factor: 100000 with a factor of 0.2 gives
            // 20000.
            if (!IsStaged(s, StageFactors, is_stage_prop_on)) { return _normalStiffness; } else { return _normalStiffness * StageFactors[s].MaterialDependent_NormalStiffness; }
        }

        [DisplayPropertyAttribute("Normal Stiffness", Unit.UnitType.STIFFNESS, nameof(NormalStiffness))]
        public double NormalStiffness
        {
            get { return _normalStiffness; }
            set
            {
                if (!value.Equals(_normalStiffness))
                {
                    double tmp = _normalStiffness;
                    _normalStiffness = value;
                    this.RaisePropertyChanged("NormalStiffness", tmp, value);
                }
            }
        }

        public double ShearStiffnessAtStage(Stage s, StageFactors.StageDictionary<InterfaceStageFactors> StageFactors, bool is_stage_prop_on)
        {
            if (!IsStaged(s, StageFactors, is_stage_prop_on)) { return _shearStiffness; } else { return _shearStiffness * StageFactors[s].MaterialDependent_ShearStiffness; }
        }

        [DisplayPropertyAttribute("Shear Stiffness", Unit.UnitType.STIFFNESS, nameof(ShearStiffness))]
        public double ShearStiffness
        {
            get => _shearStiffness;
            set
            {
                if (!value.Equals(_shearStiffness))
                {
                    double tmp = _shearStiffness;
                    _shearStiffness = value;
                    this.RaisePropertyChanged("ShearStiffness", tmp, value);
                }
            }
        }

        protected override void OnInterfaceTypeChange()
        {
        }

        /// <summary>
        /// Copies the backing fields directly, so no change events are raised on the copy; the
        /// Stage reference is shared.
        /// </summary>
        public override Interface clone()
        {
            MaterialDependentInterface i = new MaterialDependentInterface();
            i._slipStage = _slipStage;
            i._normalStiffness = _normalStiffness;
            i._shearStiffness = _shearStiffness;
            i._stiffnessCoefficient = _stiffnessCoefficient;
            i._isDefineParameter = _isDefineParameter;
            i._interfaceCoefficient = _interfaceCoefficient;
            return i;
        }

        /// <summary>
        /// Base defaults are applied first; each setter below then raises an event when its value
        /// changes.
        /// </summary>
        public override void restoreDefaults(Units units, IStagedProject proj)
        {
            base.restoreDefaults(units, proj);
            this.NormalStiffness = units.convert_joint_stiffness(100000.0, 0);
            this.ShearStiffness = units.convert_joint_stiffness(10000.0, 0);
            // Both coefficients default to 1.0, and IsDefineParameter defaults to true, so the
            // explicit stiffnesses are the active input.
            this.InterfaceCoefficient = 1.0;
            this.StiffnessCoefficient = 1.0;
            this.IsDefineParameter = true;
        }

        public override XObjectElement toXML(XObjectElement xInterfaces, XDocumentWithMetadata xDoc)
        {
            // A null slip stage is saved as the UID of Stage.BEFORE_FIRST so the key always holds
            // a valid UID.
            if (_slipStage == null) { xInterfaces.Item("SlipStage", Stage.BEFORE_FIRST.UID); }
            else { xInterfaces.Item("SlipStage", _slipStage.UID); }
            xInterfaces.Item("NormalStiffness", _normalStiffness);
            xInterfaces.Item("ShearStiffness", _shearStiffness);
            xInterfaces.Item("StiffnessCoefficient", _stiffnessCoefficient);
            xInterfaces.Item("IsDefineParameter", _isDefineParameter);
            xInterfaces.Item("InterfaceCoefficient", _interfaceCoefficient);

            return xInterfaces;
        }
        public override void fromXML(XObjectElement xInterfaces, XDocumentWithMetadata xDoc)
        {
            // The UID is resolved through the document's ArbitraryData; a missing key or empty
            // string gives BEFORE_FIRST, and a non-Stage entry leaves the stage null.
            String prop = xInterfaces.Item("SlipStage", "");
            if (xDoc.ArbitraryData.ContainsKey(prop)) { _slipStage = xDoc.ArbitraryData[prop] as Stage; }
            else { _slipStage = Stage.BEFORE_FIRST; }
            // Fields are set directly, bypassing the setters, so loading raises no change events.
            _normalStiffness = xInterfaces.Item("NormalStiffness", _normalStiffness);
            _shearStiffness = xInterfaces.Item("ShearStiffness", _shearStiffness);
            _stiffnessCoefficient = xInterfaces.Item("StiffnessCoefficient", _stiffnessCoefficient);
            _isDefineParameter = xInterfaces.Item("IsDefineParameter", _isDefineParameter);
            _interfaceCoefficient = xInterfaces.Item("InterfaceCoefficient", _interfaceCoefficient);
        }
        /// <summary>
        /// Only the stiffnesses carry a unit; both coefficients are unitless and stay unchanged.
        /// </summary>
        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            NormalStiffness = Units.SpecialConversions(_normalStiffness, oldUnit, newUnit, LORRAVIA.Unit.UnitType.JOINT_STIFFNESS_PRESSURE_PER_LENGTH, 3);
            ShearStiffness = Units.SpecialConversions(_shearStiffness, oldUnit, newUnit, LORRAVIA.Unit.UnitType.JOINT_STIFFNESS_PRESSURE_PER_LENGTH, 3);
        }

        public override RFCPropertyTree buildTree(IStagedProject proj)
        {
            RFCPropertyTree prop = new RFCPropertyTree(this);
            prop.AddNodeToRoot("InterfaceCoefficient");

            int stiffness = prop.AddNodeToRoot("Stiffness");
            // Only one branch is shown, so switching IsDefineParameter needs a fresh buildTree
            // call to swap the stiffness inputs.
            if (this.IsDefineParameter)
            {
                prop.AddNodeAsChild(stiffness, "NormalStiffness");
                prop.AddNodeAsChild(stiffness, "ShearStiffness");
            }
            else { prop.AddNodeAsChild(stiffness, "StiffnessCoefficient"); }

            return prop;
        }
    }
}
