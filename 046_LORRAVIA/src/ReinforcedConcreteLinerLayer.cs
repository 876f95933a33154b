/*
 * Holds one liner layer made of steel reinforcement plus concrete or shotcrete. It stores the
 * layer's inputs, exposes them as properties that raise change events, and can copy, reset,
 * convert units and save to and load from XML. The concrete thickness, modulus, Poisson's ratio
 * and strengths can each be scaled by a factor for an absolute stage or a relative stage offset.
 * The reinforcement values are never scaled. The compute_ methods mix the two materials by their
 * share of area or stiffness to give equivalent strengths, an equivalent thickness and modulus, a
 * split of the section forces, and a combined unit weight. get_unit_weight depends on
 * compute_equivalent_section for the steel part.
 */
using System;
using System.Collections.Generic;
using LORRAVIA.StageFactors;
using Dallatix;

namespace LORRAVIA
{
    public class ReinforcedConcreteLinerLayer : LinerLayer
    {
        /// <summary>
        /// Kept only so clone can give the copy the same LinerLayerData reference; no other member
        /// of this class reads it.
        /// </summary>
        LinerLayerData _ancestor;

        // reinforcement
        private Boolean _hasReinforcement;
        /// <summary>
        /// Distance between reinforcement members. The compute_ methods divide Area, EA and EI by
        /// it to turn one member's values into values per unit length of liner.
        /// </summary>
        private double _spacing;
        private double _sectionDepth;
        private double _area;
        private double _momentOfInertia;
        private double _reinforcementYoungsModulus;
        private double _reinforcementPoissonsRatio;
        private double _reinforcementStrengthShear;
        private double _reinforcementStrengthCompressive;
        private double _reinforcementStrengthTensile;
        private double _reinforcementUnitWeight;

        // concrete/shotcrete
        private Boolean _hasConcrete;
        /// <summary>
        /// Unscaled thickness. ThicknessAtStage and ThicknessAtRelativeStage apply any stage factor
        /// to it, and getThickness reads it only through them.
        /// </summary>
        private double _thickness;
        private double _concreteYoungsModulus;
        private double _concretePoissonsRatio;
        private double _concreteStrengthShear;
        private double _concreteStrengthCompressive;
        private double _concreteStrengthTensile;
        private double _concreteUnitWeight;

        // optional gui flags
        private Boolean is_analysis_include_weight;
        private Boolean is_analysis_include_sliding_gap; // means liner uses average of the two nodes (the one inside and outside of tunnel, so has same coordinates)
        // model review
        private double _lockingStrain;
        #region (ock) Constructors



        /// <summary>
        /// Only the two Has flags are set here; every numeric field stays 0.0 until
        /// restoreDefaults, fromXML or the setters fill it.
        /// </summary>
        public ReinforcedConcreteLinerLayer(LinerLayerData ancestor)
        {
            _ancestor = ancestor;
            _hasConcrete = true;
            _hasReinforcement = true;
        }


        #endregion (unlock)


        protected override void OnLinerLayerTypeChange()
        {

        }

        #region (locked) Properties




        // Reinforcement
        [DisplayPropertyAttribute("Has Reinforcement", "HasReinforcement")]
        public Boolean HasReinforcement
        {
            get { return _hasReinforcement; }
            // Unlike the numeric setters, this one has no equality check, so assigning the same
            // value still raises HasReinforcement.
            set
            {
                _hasReinforcement = value;
                RaisePropertyChanged("HasReinforcement");
            }
        }
        /// <summary>
        /// The range string marks the input as zero or more. The setter does not enforce it.
        /// </summary>
        [DisplayPropertyAttribute("Spacing", "[0,inf)", Unit.UnitType.LENGTH, "Spacing")]
        public double Spacing
        {
            get { return _spacing; }
            set
            {
                // An unchanged value raises no event. A changed one passes both the old and new
                // values, as the other numeric setters do.
                if (_spacing != value)
                {
                    var oldValue = _spacing;
                    _spacing = value;
                    RaisePropertyChanged("Spacing", oldValue, value);
                }
            }
        }
        [DisplayPropertyAttribute("Section Depth", "[0,inf)", Unit.UnitType.LENGTH, "SectionDepth")]
        public double SectionDepth
        {
            get { return _sectionDepth; }
            set
            {
                if (_sectionDepth != value)
                {
                    var oldValue = _sectionDepth;
                    _sectionDepth = value;
                    RaisePropertyChanged("SectionDepth", oldValue, value);
                }
            }
        }
        [DisplayPropertyAttribute("Area", "[0,inf)", Unit.UnitType.AREA, "Area")]
        public double Area
        {
            get { return _area; }
            set
            {
                if (value != _area)
                {
                    var oldValue = _area;
                    _area = value;
                    RaisePropertyChanged("Area", oldValue, value);
                }
            }
        }
        [DisplayPropertyAttribute("Moment of Inertia", "[0,inf)", Unit.UnitType.MOMENT_OF_INERTIA, "MomentOfInertia")]
        public double MomentOfInertia
        {
            get { return _momentOfInertia; }
            set
            {
                if (value != _momentOfInertia)
                {
                    var oldValue = _momentOfInertia;
                    _momentOfInertia = value;
                    RaisePropertyChanged("MomentOfInertia", oldValue, value);
                }
            }
        }
        [DisplayPropertyAttribute("Young's Modulus (reinforcement)", "[0,inf)", Unit.UnitType.PRESSURE, "ReinforcementYoungsModulus")]
        public double ReinforcementYoungsModulus
        {
            get { return _reinforcementYoungsModulus; }
            set
            {
                if (value != _reinforcementYoungsModulus)
                {
                    var oldValue = _reinforcementYoungsModulus;
                    _reinforcementYoungsModulus = value;
                    RaisePropertyChanged("ReinforcementYoungsModulus", oldValue, value);
                }
            }
        }
        /// <summary>
        /// This attribute, like the concrete one, gives no range or unit type, because the ratio is
        /// a plain number.
        /// </summary>
        [DisplayPropertyAttribute("Poisson's Ratio (reinforcement)", "ReinforcementPoissonsRatio")]
        public double ReinforcementPoissonsRatio
        {
            get { return _reinforcementPoissonsRatio; }
            set
            {
                if (_reinforcementPoissonsRatio != value)
                {
                    double oldValue = _reinforcementPoissonsRatio;
                    _reinforcementPoissonsRatio = value;
                    RaisePropertyChanged("ReinforcementPoissonsRatio", oldValue, value);
                }
            }
        }
        #region Plasticity ON
        /// <summary>
        /// The three reinforcement strengths are used as they are by compute_equivalent_strength,
        /// with no stage factor.
        /// </summary>
        [DisplayPropertyAttribute("Shear Strength (reinforcement)", "[0,inf)", Unit.UnitType.PRESSURE, "ReinforcementStrengthShear")]
        public double ReinforcementStrengthShear
        {
            get { return _reinforcementStrengthShear; }
            set
            {
                if (value != _reinforcementStrengthShear)
                {
                    var oldValue = _reinforcementStrengthShear;
                    _reinforcementStrengthShear = value;
                    RaisePropertyChanged("ReinforcementStrengthShear", oldValue, value);
                }
            }
        }
        [DisplayPropertyAttribute("Compressive Strength (reinforcement)", "[0,inf)", Unit.UnitType.PRESSURE, "ReinforcementStrengthCompressive")]
        public double ReinforcementStrengthCompressive
        {
            get { return _reinforcementStrengthCompressive; }
            set
            {
                if (value != _reinforcementStrengthCompressive)
                {
                    var oldValue = _reinforcementStrengthCompressive;
                    _reinforcementStrengthCompressive = value;
                    RaisePropertyChanged("ReinforcementStrengthCompressive", oldValue, value);
                }
            }
        }
        [DisplayPropertyAttribute("Tensile Strength (reinforcement)", "[0,inf)", Unit.UnitType.PRESSURE, "ReinforcementStrengthTensile")]
        public double ReinforcementStrengthTensile
        {
            get { return _reinforcementStrengthTensile; }
            set
            {
                if (value != _reinforcementStrengthTensile)
                {
                    var oldValue = _reinforcementStrengthTensile;
                    _reinforcementStrengthTensile = value;
                    RaisePropertyChanged("ReinforcementStrengthTensile", oldValue, value);
                }
            }
        }
        #endregion (unlock)

        /// <summary>
        /// Stored in steel-set weight units, not unit-weight units. See restoreDefaults,
        /// ConvertToUnit and get_unit_weight for how it is converted and used.
        /// </summary>
        [DisplayPropertyAttribute("Unit Weight (reinforcement)", "[0,inf)", Unit.UnitType.UNIT_WEIGHT, "ReinforcementUnitWeight")]
        public double ReinforcementUnitWeight
        {
            get { return _reinforcementUnitWeight; }
            set
            {
                if (value != _reinforcementUnitWeight)
                {
                    var oldValue = _reinforcementUnitWeight;
                    _reinforcementUnitWeight = value;
                    RaisePropertyChanged("ReinforcementUnitWeight", oldValue, value);
                }
            }
        }

        // Concrete/Shotcrete
        [DisplayPropertyAttribute("Has Concrete", "HasConcrete")]
        public Boolean HasConcrete
        {
            get { return _hasConcrete; }
            set
            {
                _hasConcrete = value;
                RaisePropertyChanged("HasConcrete");
            }
        }

        /// <summary>
        /// When IsStaged says no, the raw thickness comes back. Otherwise it is scaled by that
        /// stage's ReinforcedConcrete_Thickness factor. Example: _thickness 0.2 with a factor of
        /// 0.5 gives 0.1.
        /// </summary>
        public double ThicknessAtStage(Stage s, StageDictionary<LinerStageFactors> StageFactors, Boolean is_stage_prop_on)
        {
            if (!IsStaged(s, StageFactors, is_stage_prop_on))
            {
                return _thickness;
            }
            else
            {
                // StageFactors is indexed only on this branch, so an unstaged call never looks up
                // s in the dictionary.
                return _thickness * StageFactors[s].ReinforcedConcrete_Thickness;
            }
        }
        /// <summary>
        /// Same as ThicknessAtStage, but keyed by an integer stage offset in a SortedDictionary.
        /// rSF[dstage] is read only when IsRelativeStaged passes.
        /// </summary>
        public double ThicknessAtRelativeStage(int dstage, SortedDictionary<int, LinerRelativeStageFactors> rSF, Boolean is_stage_prop_on)
        {
            if (!IsRelativeStaged(dstage, rSF, is_stage_prop_on))
            {
                return _thickness;
            }
            else
            {
                return _thickness * rSF[dstage].ReinforcedConcrete_Thickness;
            }
        }
        [DisplayPropertyAttribute("Thickness", "[0,inf)", Unit.UnitType.LENGTH, "Thickness")]
        public double Thickness
        {
            get { return _thickness; }
            set
            {
                if (value != _thickness)
                {
                    var oldValue = _thickness;
                    _thickness = value;
                    RaisePropertyChanged("Thickness", oldValue, value);
                }
            }
        }
        /// <summary>
        /// This and the other ...AtStage methods below follow the same pattern: return the stored
        /// concrete value, or multiply it by the matching ReinforcedConcrete_ factor of stage s.
        /// </summary>
        public double ConcreteYoungsModulusAtStage(Stage s, StageDictionary<LinerStageFactors> StageFactors, Boolean is_stage_prop_on)
        {
            if (!IsStaged(s, StageFactors, is_stage_prop_on))
            {
                return _concreteYoungsModulus;
            }
            else
            {
                return _concreteYoungsModulus * StageFactors[s].ReinforcedConcrete_YoungsModulus;
            }
        }
        /// <summary>
        /// Relative-stage form of the modulus lookup. Its factor comes from rSF[dstage] instead of
        /// the stage dictionary.
        /// </summary>
        public double ConcreteYoungsModulusAtRelativeStage(int dstage, SortedDictionary<int, LinerRelativeStageFactors> rSF, Boolean is_stage_prop_on)
        {
            if (!IsRelativeStaged(dstage, rSF, is_stage_prop_on))
            {
                return _concreteYoungsModulus;
            }
            else
            {
                return _concreteYoungsModulus * rSF[dstage].ReinforcedConcrete_YoungsModulus;
            }
        }

        [DisplayPropertyAttribute("Young's Modulus (concrete)", "[0,inf)", Unit.UnitType.PRESSURE, "ConcreteYoungsModulus")]
        public double ConcreteYoungsModulus
        {
            get { return _concreteYoungsModulus; }
            set
            {
                if (value != _concreteYoungsModulus)
                {
                    var oldValue = _concreteYoungsModulus;
                    _concreteYoungsModulus = value;
                    RaisePropertyChanged("ConcreteYoungsModulus", oldValue, value);
                }
            }
        }
        /// <summary>
        /// compute_equivalent_section and compute_redistribution read the plain
        /// ConcretePoissonsRatio property, not this method, so stage factors on Poisson's ratio
        /// don't reach them.
        /// </summary>
        public double ConcretePoissonsRatioAtStage(Stage s, StageDictionary<LinerStageFactors> StageFactors, Boolean is_stage_prop_on)
        {
            if (!IsStaged(s, StageFactors, is_stage_prop_on))
            {
                return _concretePoissonsRatio;
            }
            else
            {
                return _concretePoissonsRatio * StageFactors[s].ReinforcedConcrete_PoissonsRatio;
            }
        }
        public double ConcretePoissonsRatioAtRelativeStage(int dstage, SortedDictionary<int, LinerRelativeStageFactors> rSF, Boolean is_stage_prop_on)
        {
            if (!IsRelativeStaged(dstage, rSF, is_stage_prop_on))
            {
                return _concretePoissonsRatio;
            }
            else
            {
                return _concretePoissonsRatio * rSF[dstage].ReinforcedConcrete_PoissonsRatio;
            }
        }

        [DisplayPropertyAttribute("Poisson's Ratio (concrete)", "ConcretePoissonsRatio")]
        public double ConcretePoissonsRatio
        {
            get { return _concretePoissonsRatio; }
            set
            {
                // Raises the event with only the property name, without the old and new values
                // that the other numeric setters pass.
                if (_concretePoissonsRatio != value)
                {
                    double oldValue = _concretePoissonsRatio;
                    _concretePoissonsRatio = value;
                    RaisePropertyChanged("ConcretePoissonsRatio");
                }
            }
        }
        #region Plasticity ON
        /// <summary>
        /// Scaled by the stage's ReinforcedConcrete_ShearStrength factor.
        /// compute_equivalent_strength uses it to weight the concrete part of tau.
        /// </summary>
        public double ConcreteStrengthShearAtStage(Stage s, StageDictionary<LinerStageFactors> StageFactors, Boolean is_stage_prop_on)
        {
            if (!IsStaged(s, StageFactors, is_stage_prop_on))
            {
                return _concreteStrengthShear;
            }
            else
            {
                return _concreteStrengthShear * StageFactors[s].ReinforcedConcrete_ShearStrength;
            }
        }
        public double ConcreteStrengthShearAtRelativeStage(int dstage, SortedDictionary<int, LinerRelativeStageFactors> rSF, Boolean is_stage_prop_on)
        {
            if (!IsRelativeStaged(dstage, rSF, is_stage_prop_on))
            {
                return _concreteStrengthShear;
            }
            else
            {
                return _concreteStrengthShear * rSF[dstage].ReinforcedConcrete_ShearStrength;
            }
        }
        [DisplayPropertyAttribute("Shear Strength (concrete)", "[0,inf)", Unit.UnitType.PRESSURE, "ConcreteStrengthShear")]
        public double ConcreteStrengthShear
        {
            get { return _concreteStrengthShear; }
            set
            {
                if (value != _concreteStrengthShear)
                {
                    var oldValue = _concreteStrengthShear;
                    _concreteStrengthShear = value;
                    RaisePropertyChanged("ConcreteStrengthShear", oldValue, value);
                }
            }
        }
        /// <summary>
        /// compute_equivalent_strength uses this stage-scaled value twice, for sigc and for sigcr.
        /// </summary>
        public double ConcreteStrengthCompressiveAtStage(Stage s, StageDictionary<LinerStageFactors> StageFactors, Boolean is_stage_prop_on)
        {
            if (!IsStaged(s, StageFactors, is_stage_prop_on))
            {
                return _concreteStrengthCompressive;
            }
            else
            {
                return _concreteStrengthCompressive * StageFactors[s].ReinforcedConcrete_CompressiveStrength;
            }
        }
        public double ConcreteStrengthCompressiveAtRelativeStage(int dstage, SortedDictionary<int, LinerRelativeStageFactors> rSF, Boolean is_stage_prop_on)
        {
            if (!IsRelativeStaged(dstage, rSF, is_stage_prop_on))
            {
                return _concreteStrengthCompressive;
            }
            else
            {
                return _concreteStrengthCompressive * rSF[dstage].ReinforcedConcrete_CompressiveStrength;
            }
        }
        [DisplayPropertyAttribute("Compressive Strength (concrete)", "[0,inf)", Unit.UnitType.PRESSURE, "ConcreteStrengthCompressive")]
        public double ConcreteStrengthCompressive
        {
            get { return _concreteStrengthCompressive; }
            set
            {
                if (value != _concreteStrengthCompressive)
                {
                    var oldValue = _concreteStrengthCompressive;
                    _concreteStrengthCompressive = value;
                    RaisePropertyChanged("ConcreteStrengthCompressive", oldValue, value);
                }
            }
        }
        /// <summary>
        /// Stage-scaled concrete tensile strength, used only for sigt. sigtr leaves out the
        /// concrete entirely.
        /// </summary>
        public double ConcreteStrengthTensileAtStage(Stage s, StageDictionary<LinerStageFactors> StageFactors, Boolean is_stage_prop_on)
        {
            if (!IsStaged(s, StageFactors, is_stage_prop_on))
            {
                return _concreteStrengthTensile;
            }
            else
            {
                return _concreteStrengthTensile * StageFactors[s].ReinforcedConcrete_TensileStrength;
            }
        }
        public double ConcreteStrengthTensileAtRelativeStage(int dstage, SortedDictionary<int, LinerRelativeStageFactors> rSF, Boolean is_stage_prop_on)
        {
            if (!IsRelativeStaged(dstage, rSF, is_stage_prop_on))
            {
                return _concreteStrengthTensile;
            }
            else
            {
                return _concreteStrengthTensile * rSF[dstage].ReinforcedConcrete_TensileStrength;
            }
        }
        [DisplayPropertyAttribute("Tensile Strength (concrete)", "[0,inf)", Unit.UnitType.PRESSURE, "ConcreteStrengthTensile")]
        public double ConcreteStrengthTensile
        {
            get { return _concreteStrengthTensile; }
            set
            {
                if (value != _concreteStrengthTensile)
                {
                    var oldValue = _concreteStrengthTensile;
                    _concreteStrengthTensile = value;
                    RaisePropertyChanged("ConcreteStrengthTensile", oldValue, value);
                }
            }
        }
        #endregion (unlock)

        [DisplayPropertyAttribute("Unit Weight (concrete)", "[0,inf)", Unit.UnitType.UNIT_WEIGHT, "ConcreteUnitWeight")]
        public double ConcreteUnitWeight
        {
            // get_unit_weight adds this value directly to the weight total, with no conversion or
            // scaling.
            get { return _concreteUnitWeight; }
            set
            {
                if (value != _concreteUnitWeight)
                {
                    var oldValue = _concreteUnitWeight;
                    _concreteUnitWeight = value;
                    RaisePropertyChanged("ConcreteUnitWeight", oldValue, value);
                }
            }
        }

        /// <summary>
        /// buildTree shows the two unit-weight inputs only when this flag is set.
        /// </summary>
        [DisplayPropertyAttribute("Include Weight in Analysis", "Is_analysis_include_weight")]
        public Boolean Is_analysis_include_weight
        {
            get { return is_analysis_include_weight; }
            set
            {
               is_analysis_include_weight = value;
               RaisePropertyChanged("Is_analysis_include_weight");
            }
        }

        /// <summary>
        /// Carries no display attribute, and buildTree adds no node for it.
        /// </summary>
        public Boolean Is_analysis_include_sliding_gap
        {
            get { return is_analysis_include_sliding_gap; }
            set
            {
                is_analysis_include_sliding_gap = value;
                RaisePropertyChanged("Is_analysis_include_sliding_gap");
            }
        }

        /// <summary>
        /// Saved, loaded, cloned and reset like the other fields, but ConvertToUnit leaves it
        /// unchanged and buildTree shows no node for it.
        /// </summary>
        public double LockingStrain
        {
            get { return _lockingStrain; }
            set
            {
                if (_lockingStrain != value)
                {
                    double oldValue = _lockingStrain;
                    _lockingStrain = value;
                    RaisePropertyChanged("LockingStrain", oldValue, value);
                }
            }
        }
        #endregion (unlock)
        /// <summary>
        /// Makes a copy that shares the same _ancestor reference. The object initializer writes the
        /// fields directly, so no change events fire. The constructor's true values for both Has
        /// flags are overwritten by this layer's flags. Of the base-class state, only isPlastic is
        /// copied here.
        /// </summary>
        public override LinerLayer clone()
        {
            return new ReinforcedConcreteLinerLayer(_ancestor)
            {
                isPlastic = isPlastic,
                // Reinforcement
                _hasReinforcement = _hasReinforcement,
                _spacing = _spacing,
                _sectionDepth = _sectionDepth,
                _area = _area,
                _momentOfInertia = _momentOfInertia,
                _reinforcementYoungsModulus = _reinforcementYoungsModulus,
                _reinforcementPoissonsRatio = _reinforcementPoissonsRatio,
                _reinforcementStrengthShear = _reinforcementStrengthShear,
                _reinforcementStrengthCompressive = _reinforcementStrengthCompressive,
                _reinforcementStrengthTensile = _reinforcementStrengthTensile,
                _reinforcementUnitWeight = _reinforcementUnitWeight,

                // Concrete
                _hasConcrete = _hasConcrete,
                _thickness = _thickness,
                _concreteYoungsModulus = _concreteYoungsModulus,
                _concretePoissonsRatio = _concretePoissonsRatio,
                _concreteStrengthShear = _concreteStrengthShear,
                _concreteStrengthCompressive = _concreteStrengthCompressive,
                _concreteStrengthTensile = _concreteStrengthTensile,
                _concreteUnitWeight = _concreteUnitWeight,

                // Other options
                is_analysis_include_weight = is_analysis_include_weight,
                is_analysis_include_sliding_gap = is_analysis_include_sliding_gap,
                _lockingStrain = _lockingStrain,
            };
        }
        /// <summary>
        /// Writes the fields directly, so none of the property change events fire for them. Only
        /// IsPlastic is set through a property. Each length, area, pressure and weight default goes
        /// through the matching Units converter.
        /// </summary>
        public override void restoreDefaults(Units units)
        {
            // Reinforcement Parameters
            _hasReinforcement = true;
            _spacing = units.convert_length(0.6, 2);
            _sectionDepth = units.convert_length(0.162, 3);
            _area = units.convert_area(0.00474, 6);
            _momentOfInertia = units.convert_moment_of_inertia(0.0000222, 8);
            _reinforcementYoungsModulus = units.convert_pressure(200000, 0);
            // Poisson's ratios have no units, so they are assigned without a converter.
            // ConvertToUnit leaves them alone for the same reason.
            _reinforcementPoissonsRatio = 0.25;
            _reinforcementStrengthShear = units.convert_pressure(400, 0);
            _reinforcementStrengthCompressive = units.convert_pressure(400, 0);
            _reinforcementStrengthTensile = units.convert_pressure(400, 0);
            // Uses the steel-set weight converter, not convert_unit_weight, to match the units
            // that ConvertToUnit and get_unit_weight expect for this field.
            _reinforcementUnitWeight = units.convert_steelset_weight(37.1, 4);

            // Concrete Parameters
            _hasConcrete = true;
            _thickness = units.convert_length(0.2, 3);
            _concreteYoungsModulus = units.convert_pressure(30000, 0);
            _concretePoissonsRatio = 0.15;
            _concreteStrengthShear = units.convert_pressure(20, 0);
            _concreteStrengthCompressive = units.convert_pressure(40.0, 0);
            _concreteStrengthTensile = units.convert_pressure(3.0, 0);
            // The concrete weight uses convert_unit_weight, so it is stored in unit-weight units,
            // unlike the reinforcement weight above.
            _concreteUnitWeight = units.convert_unit_weight(0.024, 4);

            // Optional GUI flags and additional material properties
            IsPlastic = false;
            is_analysis_include_weight = false;
            is_analysis_include_sliding_gap = false;
            // Assigned with no unit conversion.
            _lockingStrain = 5.0;
        }
        /// <summary>
        /// Thickness for the liner base class. It goes through ThicknessAtStage, so stage factors
        /// apply.
        /// </summary>
        public override double getThickness(Stage s, StageDictionary<LinerStageFactors> StageFactors, Boolean is_stage_prop_on)
        {
            return ThicknessAtStage(s, StageFactors, is_stage_prop_on);
        }

        /// <summary>
        /// Relative-stage counterpart of getThickness. The compute_..._at_relative_stage methods
        /// call it.
        /// </summary>
        public override double getThicknessAtRelativeStage(int dstage, SortedDictionary<int, LinerRelativeStageFactors> rSF, Boolean is_stage_prop_on)
        {
            return ThicknessAtRelativeStage(dstage, rSF, is_stage_prop_on);
        }

        #region (locked) File IO
        /// <summary>
        /// Runs the base writer first, then adds one item per field under the field's own name.
        /// fromXML reads those same names back, so a renamed key must change in both places.
        /// </summary>
        public override XObjectElement toXML(XObjectElement xLinerType, XDocumentWithMetadata xDoc)
        {
            // Write Liner type-specific xml nodes to the existing child XObject (liner type) element, xLinerType
            base.toXML(xLinerType, xDoc);

            // [reinforcement]
            xLinerType.Item("_hasReinforcement", _hasReinforcement);
            xLinerType.Item("_spacing", _spacing);
            xLinerType.Item("_sectionDepth", _sectionDepth);
            xLinerType.Item("_area", _area);
            xLinerType.Item("_momentOfInertia", _momentOfInertia);
            xLinerType.Item("_reinforcementYoungsModulus", _reinforcementYoungsModulus);
            xLinerType.Item("_reinforcementPoissonsRatio", _reinforcementPoissonsRatio);
            xLinerType.Item("_reinforcementStrengthShear", _reinforcementStrengthShear);
            xLinerType.Item("_reinforcementStrengthCompressive", _reinforcementStrengthCompressive);
            xLinerType.Item("_reinforcementStrengthTensile", _reinforcementStrengthTensile);
            xLinerType.Item("_reinforcementUnitWeight", _reinforcementUnitWeight);
            
            // [concrete]
            xLinerType.Item("_hasConcrete", _hasConcrete);
            xLinerType.Item("_thickness", _thickness);
            xLinerType.Item("_concreteYoungsModulus", _concreteYoungsModulus);
            xLinerType.Item("_concretePoissonsRatio", _concretePoissonsRatio);
            xLinerType.Item("_concreteStrengthShear", _concreteStrengthShear);
            xLinerType.Item("_concreteStrengthCompressive", _concreteStrengthCompressive);
            xLinerType.Item("_concreteStrengthTensile", _concreteStrengthTensile);
            xLinerType.Item("_concreteUnitWeight", _concreteUnitWeight);

            // [optional]
            xLinerType.Item("isPlastic", isPlastic);
            xLinerType.Item("is_analysis_include_weight", is_analysis_include_weight);
            xLinerType.Item("is_analysis_include_sliding_gap", is_analysis_include_sliding_gap);
            
            // [model review]
            xLinerType.Item("_lockingStrain", _lockingStrain);
            // Returns the same element it was given, now holding the extra items.
            return xLinerType;
        }
        /// <summary>
        /// Runs the base reader first, then reads each field by the key toXML wrote. It passes the
        /// current field value as the second argument of each read. The fields are assigned
        /// directly, so no change events fire.
        /// </summary>
        public override void fromXML(XObjectElement xStiffness, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xStiffness, xDoc);

            // [reinforcement]
            _hasReinforcement = xStiffness.Item("_hasReinforcement", _hasReinforcement);
            _spacing = xStiffness.Item("_spacing", _spacing);
            _sectionDepth = xStiffness.Item("_sectionDepth", _sectionDepth);
            _area = xStiffness.Item("_area", _area);
            _momentOfInertia = xStiffness.Item("_momentOfInertia", _momentOfInertia);
            _reinforcementYoungsModulus = xStiffness.Item("_reinforcementYoungsModulus", _reinforcementYoungsModulus);
            _reinforcementPoissonsRatio = xStiffness.Item("_reinforcementPoissonsRatio", _reinforcementPoissonsRatio);
            _reinforcementStrengthShear = xStiffness.Item("_reinforcementStrengthShear", _reinforcementStrengthShear);
            _reinforcementStrengthCompressive = xStiffness.Item("_reinforcementStrengthCompressive", _reinforcementStrengthCompressive);
            _reinforcementStrengthTensile = xStiffness.Item("_reinforcementStrengthTensile", _reinforcementStrengthTensile);
            _reinforcementUnitWeight = xStiffness.Item("_reinforcementUnitWeight", _reinforcementUnitWeight);

            // [concrete]
            _hasConcrete = xStiffness.Item("_hasConcrete", _hasConcrete);
            _thickness = xStiffness.Item("_thickness", _thickness);
            _concreteYoungsModulus = xStiffness.Item("_concreteYoungsModulus", _concreteYoungsModulus);
            _concretePoissonsRatio = xStiffness.Item("_concretePoissonsRatio", _concretePoissonsRatio);
            _concreteStrengthShear = xStiffness.Item("_concreteStrengthShear", _concreteStrengthShear);
            _concreteStrengthCompressive = xStiffness.Item("_concreteStrengthCompressive", _concreteStrengthCompressive);
            _concreteStrengthTensile = xStiffness.Item("_concreteStrengthTensile", _concreteStrengthTensile);
            _concreteUnitWeight = xStiffness.Item("_concreteUnitWeight", _concreteUnitWeight);

            // [optional]
            isPlastic = xStiffness.Item("isPlastic", isPlastic);
            is_analysis_include_weight = xStiffness.Item("is_analysis_include_weight", is_analysis_include_weight);
            is_analysis_include_sliding_gap = xStiffness.Item("is_analysis_include_sliding_gap", is_analysis_include_sliding_gap);

            // [model review]
            _lockingStrain = xStiffness.Item("_lockingStrain", _lockingStrain);
        }
        #endregion (unlock)

        /// <summary>
        /// Converts every stored quantity that has units from oldUnit to newUnit. Poisson's ratios,
        /// the Has flags, the analysis flags and _lockingStrain are unitless or left out and stay
        /// as they are.
        /// </summary>
        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            // reinforcement
            _spacing = Units.SpecialConversions(_spacing, oldUnit, newUnit, Unit.UnitType.LENGTH, 3);
            _sectionDepth = Units.SpecialConversions(_sectionDepth, oldUnit, newUnit, Unit.UnitType.LENGTH, 3);
            _area = Units.SpecialConversions(_area, oldUnit, newUnit, Unit.UnitType.AREA, 3);
            _momentOfInertia = Units.SpecialConversions(_momentOfInertia, oldUnit, newUnit, Unit.UnitType.MOMENT_OF_INERTIA, 3);
            _reinforcementYoungsModulus = Units.SpecialConversions(_reinforcementYoungsModulus, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
            _reinforcementStrengthShear = Units.SpecialConversions(_reinforcementStrengthShear, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
            _reinforcementStrengthCompressive = Units.SpecialConversions(_reinforcementStrengthCompressive, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
            _reinforcementStrengthTensile = Units.SpecialConversions(_reinforcementStrengthTensile, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
            // Reinforcement weight is a steel-set weight (kg/m or lb/ft), so it is converted with
            // the steel-set factors rather than as a unit weight.
            _reinforcementUnitWeight = Math.Round(_reinforcementUnitWeight / oldUnit.convert_steelset_weight(1.0, -1) * newUnit.convert_steelset_weight(1.0, -1), 3);
            // Concrete/Shotcrete
            _thickness = Units.SpecialConversions(_thickness, oldUnit, newUnit, Unit.UnitType.LENGTH, 3);
            _concreteYoungsModulus = Units.SpecialConversions(_concreteYoungsModulus, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
            _concreteStrengthShear = Units.SpecialConversions(_concreteStrengthShear, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
            _concreteStrengthCompressive = Units.SpecialConversions(_concreteStrengthCompressive, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
            _concreteStrengthTensile = Units.SpecialConversions(_concreteStrengthTensile, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
            // The concrete weight converts as UNIT_WEIGHT, which matches convert_unit_weight in
            // restoreDefaults.
            _concreteUnitWeight = Units.SpecialConversions(_concreteUnitWeight, oldUnit, newUnit, Unit.UnitType.UNIT_WEIGHT, 3);
        }

        // Calculate equivalent material strengths according to rock mechanics manual 11.4.4
        public Boolean compute_equivalent_strength(out double tau, out double sigc, out double sigt, out double sigcr, out double sigtr, Stage s, StageDictionary<LinerStageFactors> StageFactors, bool isStagePropOn, double shotcrete_thickness_factor = 1.0)
        {
            // Mixes concrete and steel strengths in proportion to their area per unit length. The
            // out values stay 0.0 and false comes back when neither material adds any area.
            Boolean ret = false;

            double steelArea = 0.0;
            double concreteArea = 0.0;
            tau = 0.0;
            sigc = 0.0;
            sigt = 0.0;
            sigcr = 0.0;
            sigtr = 0.0;

            if (HasReinforcement)
            {
                // Area of one member divided by the spacing gives steel area per unit length.
                // Example: 0.00474 / 0.6 = 0.0079.
                steelArea = 1.0 / Spacing * Area;
            }

            if (HasConcrete)
            {
                // The concrete area per unit length is its thickness, staged and then scaled by
                // shotcrete_thickness_factor. With 0.2 and a factor of 1.0 it is 0.2.
                concreteArea = getThickness(s, StageFactors, isStagePropOn) * shotcrete_thickness_factor; // simply multiply thickness by 1m
            }

            // Checks that the sum used as a divisor below is positive, which holds when at least
            // one area is positive and neither is negative.
            if (concreteArea > 0.0 || steelArea > 0.0)
            {
                // The two weights always add to 1. Example: 0.2 / 0.2079 ≈ 0.962 for concrete and
                // 0.0079 / 0.2079 ≈ 0.038 for steel.
                var kconc = concreteArea / (concreteArea + steelArea);
                var ksteel = steelArea / (concreteArea + steelArea);

                // Only the concrete strengths are staged; the reinforcement strengths are used
                // unscaled. With 40 and 400 in the weights above, sigc ≈ 40 × 0.962 + 400 × 0.038
                // ≈ 53.7.
                tau = ConcreteStrengthShearAtStage(s, StageFactors, isStagePropOn) * kconc + ReinforcementStrengthShear * ksteel;
                sigc = ConcreteStrengthCompressiveAtStage(s, StageFactors, isStagePropOn) * kconc + ReinforcementStrengthCompressive * ksteel;
                // sigcr takes 0.2 of the concrete compressive strength but the full steel
                // strength. With the numbers above it is about 0.2 × 40 × 0.962 + 15.2 ≈ 22.9.
                sigcr = 0.2 * ConcreteStrengthCompressiveAtStage(s, StageFactors, isStagePropOn) * kconc + ReinforcementStrengthCompressive * ksteel;
                sigt = ConcreteStrengthTensileAtStage(s, StageFactors, isStagePropOn) * kconc + ReinforcementStrengthTensile * ksteel;
                // sigtr has no concrete term, so it is zero when HasReinforcement is false.
                sigtr = ReinforcementStrengthTensile * ksteel;

                ret = true;
            }

            // true means the five out values hold the weighted results. false means they are all
            // 0.0.
            return ret;
        }

        public Boolean compute_equivalent_strength_at_relative_stage(out double tau, out double sigc, out double sigt, out double sigcr, out double sigtr, int dstage, SortedDictionary<int, LinerRelativeStageFactors> rSF, bool isStagePropOn, double shotcrete_thickness_factor = 1.0)
        {
            // Same weighting as compute_equivalent_strength, but the thickness and concrete
            // strengths come from the relative-stage lookups for dstage.
            Boolean ret = false;

            double steelArea = 0.0;
            double concreteArea = 0.0;
            tau = 0.0;
            sigc = 0.0;
            sigt = 0.0;
            sigcr = 0.0;
            sigtr = 0.0;

            if (HasReinforcement)
            {
                steelArea = 1.0 / Spacing * Area;
            }

            if (HasConcrete)
            {
                // Thickness comes from getThicknessAtRelativeStage, so the rSF factor for dstage
                // applies before shotcrete_thickness_factor.
                concreteArea = getThicknessAtRelativeStage(dstage, rSF, isStagePropOn) * shotcrete_thickness_factor; // simply multiply thickness by 1m
            }

            if (concreteArea > 0.0 || steelArea > 0.0)
            {
                var kconc = concreteArea / (concreteArea + steelArea);
                var ksteel = steelArea / (concreteArea + steelArea);

                tau = ConcreteStrengthShearAtRelativeStage(dstage, rSF, isStagePropOn) * kconc + ReinforcementStrengthShear * ksteel;
                sigc = ConcreteStrengthCompressiveAtRelativeStage(dstage, rSF, isStagePropOn) * kconc + ReinforcementStrengthCompressive * ksteel;
                sigcr = 0.2 * ConcreteStrengthCompressiveAtRelativeStage(dstage, rSF, isStagePropOn) * kconc + ReinforcementStrengthCompressive * ksteel;
                sigt = ConcreteStrengthTensileAtRelativeStage(dstage, rSF, isStagePropOn) * kconc + ReinforcementStrengthTensile * ksteel;
                sigtr = ReinforcementStrengthTensile * ksteel;

                ret = true;
            }

            return ret;
        }

        // Calculate equivalent section according to rock mechanics manual 11.4.4
        public Boolean compute_equivalent_section(out double thickness, out double modulus, Stage s, StageDictionary<LinerStageFactors> StageFactors, bool isStagePropOn, double shotcrete_thickness_factor = 1.0, double shotcrete_modulus_factor=1.0)
        {
            // Builds a single solid section with the combined axial stiffness EA and bending
            // stiffness EI of steel and concrete per unit length. It returns its thickness and
            // modulus, or false and zeros when neither material gives any axial stiffness.
            Boolean ret = false;

            double steelEA = 0.0;
            double steelEI = 0.0;
            double concreteEA = 0.0;
            double concreteEI = 0.0;

            // Stays 1.0 without reinforcement, so KS is 1 and does no harm since steelEA and
            // steelEI are zero.
            double spacing = 1.0;

            if (HasReinforcement)
            {
                // Both steel stiffnesses are divided by (1 − ν²). Example: ν 0.25 gives 0.9375, so
                // E 200000 and I 0.0000222 give EI ≈ 4.736, and A 0.00474 gives EA ≈ 1011.2.
                steelEI = ReinforcementYoungsModulus * MomentOfInertia / (1.0 - ReinforcementPoissonsRatio * ReinforcementPoissonsRatio);
                steelEA = ReinforcementYoungsModulus * Area / (1.0 - ReinforcementPoissonsRatio * ReinforcementPoissonsRatio);
                spacing = Spacing;
            }

            if (HasConcrete)
            {
                // For a unit-width strip, area equals thickness and I = t³/12. The thickness and
                // modulus factors scale only the concrete.
                double t = getThickness(s, StageFactors, isStagePropOn) * shotcrete_thickness_factor;  //simply multiply thickness by 1m to get rid of spacing which is 1m in this case
                double e = ConcreteYoungsModulusAtStage(s, StageFactors, isStagePropOn) * shotcrete_modulus_factor;
                double A = t;
                double I = t * t * t / 12.0;

                // Example: t 0.2, E 30000, ν 0.15 give I ≈ 0.000667, EI ≈ 20.46 and EA ≈ 6138.1.
                concreteEI = e * I / (1.0 - ConcretePoissonsRatio * ConcretePoissonsRatio);
                concreteEA = e * A / (1.0 - ConcretePoissonsRatio * ConcretePoissonsRatio);
            }

            thickness = 0.0;
            modulus = 0.0;
            if (concreteEA > 0.0 || steelEA > 0.0)
            {
                ret = true;

                // Dividing by spacing turns the steel per-member stiffnesses into per-unit-length
                // values before they are added to the concrete's.
                var KS = 1.0 / spacing;
                var EI = KS * steelEI + concreteEI;
                var EA = KS * steelEA + concreteEA;

                // A solid rectangle has EI/EA = t²/12, so t = √(12·EI/EA). With 1.667 × 4.736 +
                // 20.46 ≈ 28.35 and 1.667 × 1011.2 + 6138.1 ≈ 7823.4, the thickness is about
                // 0.209.
                thickness = Math.Sqrt(12.0 * EI / EA);
                // The modulus is chosen so that modulus × thickness reproduces EA. With the
                // numbers above it is about 7823.4 / 0.209 ≈ 37,500.
                modulus = EA / thickness;
            }

            return ret;
        }

        /// <summary>
        /// Relative-stage form of compute_equivalent_section. The thickness and concrete modulus
        /// come from the dstage lookups, and the Poisson's ratios stay unstaged.
        /// </summary>
        public Boolean compute_equivalent_section_at_relative_stage(out double thickness, out double modulus, int dstage, SortedDictionary<int, LinerRelativeStageFactors> rSF, bool isStagePropOn, double shotcrete_thickness_factor = 1.0, double shotcrete_modulus_factor = 1.0)
        {
            Boolean ret = false;

            double steelEA = 0.0;
            double steelEI = 0.0;
            double concreteEA = 0.0;
            double concreteEI = 0.0;

            double spacing = 1.0;

            if (HasReinforcement)
            {
                steelEI = ReinforcementYoungsModulus * MomentOfInertia / (1.0 - ReinforcementPoissonsRatio * ReinforcementPoissonsRatio);
                steelEA = ReinforcementYoungsModulus * Area / (1.0 - ReinforcementPoissonsRatio * ReinforcementPoissonsRatio);
                spacing = Spacing;
            }

            if (HasConcrete)
            {
                // getThicknessAtRelativeStage applies the rSF factor before the shotcrete factor
                // scales it.
                double t = getThicknessAtRelativeStage(dstage, rSF, isStagePropOn) * shotcrete_thickness_factor;  //simply multiply thickness by 1m to get rid of spacing which is 1m in this case
                double e = ConcreteYoungsModulusAtRelativeStage(dstage, rSF, isStagePropOn) * shotcrete_modulus_factor;
                double A = t;
                double I = t * t * t / 12.0;

                concreteEI = e * I / (1.0 - ConcretePoissonsRatio * ConcretePoissonsRatio);
                concreteEA = e * A / (1.0 - ConcretePoissonsRatio * ConcretePoissonsRatio);
            }

            thickness = 0.0;
            modulus = 0.0;
            if (concreteEA > 0.0 || steelEA > 0.0)
            {
                ret = true;

                var KS = 1.0 / spacing;
                var EI = KS * steelEI + concreteEI;
                var EA = KS * steelEA + concreteEA;

                thickness = Math.Sqrt(12.0 * EI / EA);
                modulus = EA / thickness;
            }

            return ret;
        }

        public Boolean compute_redistribution(Stage s, double axialforce, double moment, double shearforce, out double shotcrete_axialforce, out double shotcrete_moment, out double shotcrete_shearforce, out double steel_axialforce, out double steel_moment, out double steel_shearforce, StageDictionary<LinerStageFactors> StageFactors, bool isStagePropOn)
        {
            // Splits one set of section forces between steel and concrete by their stiffness
            // shares. It uses the same EA and EI terms as compute_equivalent_section, without the
            // shotcrete factors, and always returns true.
            double steelEA = 0.0;
            double steelEI = 0.0;
            double concreteEA = 0.0;
            double concreteEI = 0.0;

            double spacing = 1.0;

            if (HasReinforcement)
            {
                steelEI = ReinforcementYoungsModulus * MomentOfInertia / (1.0 - ReinforcementPoissonsRatio * ReinforcementPoissonsRatio);
                steelEA = ReinforcementYoungsModulus * Area / (1.0 - ReinforcementPoissonsRatio * ReinforcementPoissonsRatio);
                spacing = Spacing;
            }

            if (HasConcrete)
            {
                double t = getThickness(s, StageFactors, isStagePropOn);  //simply multiply thickness by 1m to get rid of spacing which is 1m in this case
                double e = ConcreteYoungsModulusAtStage(s, StageFactors, isStagePropOn);
                double A = t;
                double I = t * t * t / 12.0;

                concreteEI = e * I / (1.0 - ConcretePoissonsRatio * ConcretePoissonsRatio);
                concreteEA = e * A / (1.0 - ConcretePoissonsRatio * ConcretePoissonsRatio);
            }

            // The steel stiffness in each denominator is multiplied by KS, so KS × steel share +
            // concrete share equals the input force.
            var KS = 1.0 / spacing;
            if (HasReinforcement)
            {
                // The moment and the shear force are both split by EI. With the example
                // stiffnesses, the steel gets 4.736 / 28.35 ≈ 0.167 of the moment and the concrete
                // gets 20.46 / 28.35 ≈ 0.722. Then 1.667 × 0.167 + 0.722 ≈ 1.
                steel_moment = moment * steelEI / (KS * steelEI + concreteEI);
                // The axial force is split by EA instead of EI.
                steel_axialforce = axialforce * steelEA / (KS * steelEA + concreteEA);
                steel_shearforce = shearforce * steelEI / (KS * steelEI + concreteEI);
            }
            else
            {
                // Without reinforcement, all three steel outputs are set to zero and not computed.
                steel_moment = 0.0;
                steel_shearforce = 0.0;
                steel_axialforce = 0.0;
            }

            if (HasConcrete)
            {
                // The concrete shares share their denominators with the steel shares. Without
                // reinforcement steelEI is 0, so the whole force goes to the concrete.
                shotcrete_moment = moment * concreteEI / (KS * steelEI + concreteEI);
                shotcrete_axialforce = axialforce * concreteEA / (KS * steelEA + concreteEA);
                shotcrete_shearforce = shearforce * concreteEI / (KS * steelEI + concreteEI);
            }
            else
            {
                // Without concrete, the concrete outputs are zero. When both Has flags are false,
                // every output is zero.
                shotcrete_moment = 0.0;
                shotcrete_axialforce = 0.0;
                shotcrete_shearforce = 0.0;
            }

            // No outcome other than true is returned.
            return true;
        }

        /// <summary>
        /// Adds a steel part spread over the equivalent section to the concrete unit weight. When
        /// HasReinforcement is false the result is just ConcreteUnitWeight, or 0 when neither flag
        /// is set.
        /// </summary>
        public double get_unit_weight(Stage s, StageDictionary<LinerStageFactors> StageFactors, bool isStagePropOn, Units units)
        {
            //calculate the weight due to reinforcements
            double wgt = 0;
            if (HasReinforcement)
            {
                double sas = 0.0;
                double ri = 0.0;
                // The equivalent thickness sas (here with both shotcrete factors at 1.0) is the
                // divisor that spreads the steel-set weight per unit length. The modulus output ri
                // is not used.
                if (compute_equivalent_section(out sas, out ri, s, StageFactors, isStagePropOn)) //this is the array cross sectional area for steel
                {
                    if (units.IsMetric)
                    {
                        // Divides the steel-set weight by the spacing and by sas, multiplies by
                        // 9.81, divides by 1000 twice, then converts the result with
                        // convert_unit_weight.
                        double tmpUnitWgt = 9.81 * (ReinforcementUnitWeight / Spacing / sas) / 1000.0 / 1000.0; //convert to kN/m3
                        wgt += units.convert_unit_weight(tmpUnitWgt, 6);
                    }
                    else
                    {
                        // For non-metric units, the stored weight is first divided by the
                        // steel-set factor for 1.0. This undoes the convert_steelset_weight
                        // applied in restoreDefaults and ConvertToUnit before the metric formula
                        // runs.
                        double Unit_Steelset_per_kNm3 = 1 / units.convert_steelset_weight(1.0, -1);
                        double tmpUnitWgt = 9.81 * (Unit_Steelset_per_kNm3 * ReinforcementUnitWeight / Spacing / sas) / 1000.0 / 1000.0;
                        wgt += units.convert_unit_weight(tmpUnitWgt, 6); //we have to do this complicated conversion operation because we store unit weight in kN/m2, if we directly convert it from imperial to kN/m3 units, then the convert function would treat the conversion
                                                                        //using sigma instead of unit weight, then the base dimensional conversion would be significantly different from the correct one.
                    }
                }
            }

            //calculate the weight due to HasConcrete
            if (HasConcrete) //always return the weight now
            {
                // The concrete unit weight is added as stored, with no stage factor and no
                // thickness weighting.
                wgt += ConcreteUnitWeight;
            }

            return wgt;
        }

        /// <summary>
        /// Same as get_unit_weight, but sas comes from
        /// compute_equivalent_section_at_relative_stage, so thickness and concrete modulus use the
        /// rSF factors for dstage.
        /// </summary>
        public double get_unit_weight_at_relative_stage(int dstage, SortedDictionary<int, LinerRelativeStageFactors> rSF, bool isStagePropOn, Units units)
        {
            //calculate the weight due to reinforcements
            double wgt = 0;
            if (HasReinforcement)
            {
                double sas = 0.0;
                double ri = 0.0;
                if (compute_equivalent_section_at_relative_stage(out sas, out ri, dstage, rSF, isStagePropOn)) //this is the array cross sectional area for steel
                {
                    if (units.IsMetric)
                    {
                        // The same spreading as the absolute-stage version: steel-set weight
                        // divided by spacing and equivalent thickness, scaled by 9.81 and divided
                        // by 1000 twice.
                        double tmpUnitWgt = 9.81 * (ReinforcementUnitWeight / Spacing / sas) / 1000.0 / 1000.0; //convert to kN/m3
                        wgt += units.convert_unit_weight(tmpUnitWgt, 6);
                    }
                    else
                    {
                        double Unit_Steelset_per_kNm3 = 1 / units.convert_steelset_weight(1.0, -1);
                        double tmpUnitWgt = 9.81 * (Unit_Steelset_per_kNm3 * ReinforcementUnitWeight / Spacing / sas) / 1000.0 / 1000.0;
                        wgt += units.convert_unit_weight(tmpUnitWgt, 6); //we have to do this complicated conversion operation because we store unit weight in kN/m2, if we directly convert it from imperial to kN/m3 units, then the convert function would treat the conversion
                                                                         //using sigma instead of unit weight, then the base dimensional conversion would be significantly different from the correct one.
                    }
                }
            }

            //calculate the weight due to HasConcrete
            if (HasConcrete) //always return the weight now
            {
                wgt += ConcreteUnitWeight;
            }

            return wgt;
        }

        #region Property Tree
        /// <summary>
        /// Builds the property tree from the flags as they are at call time. Nodes for
        /// reinforcement or concrete inputs appear only under their Has flag. A tree already built
        /// does not change when a flag changes later.
        /// </summary>
        public override RFCPropertyTree buildTree(IStagedProject proj)
        {
            RFCPropertyTree tree = new RFCPropertyTree(this);
            tree.AddNodeToRoot("IsPlastic", eRFCPropertyTreeFilters.NONE);
            tree.AddNodeToRoot("Is_analysis_include_weight", eRFCPropertyTreeFilters.NONE);

            tree.AddNodeToRoot("HasReinforcement", eRFCPropertyTreeFilters.NONE);
            if (HasReinforcement)
            {
                tree.AddNodeToRoot("Spacing", eRFCPropertyTreeFilters.NONE);
                tree.AddNodeToRoot("SectionDepth", eRFCPropertyTreeFilters.NONE);
                tree.AddNodeToRoot("Area", eRFCPropertyTreeFilters.NONE);
                tree.AddNodeToRoot("MomentOfInertia", eRFCPropertyTreeFilters.NONE);
                tree.AddNodeToRoot("ReinforcementYoungsModulus", eRFCPropertyTreeFilters.NONE);
                tree.AddNodeToRoot("ReinforcementPoissonsRatio", eRFCPropertyTreeFilters.NONE);
                // The strength inputs are shown only when the layer is plastic, because
                // compute_equivalent_strength is the only member here that uses them.
                if (IsPlastic)
                {
                    tree.AddNodeToRoot("ReinforcementStrengthShear", eRFCPropertyTreeFilters.NONE);
                    tree.AddNodeToRoot("ReinforcementStrengthCompressive", eRFCPropertyTreeFilters.NONE);
                    tree.AddNodeToRoot("ReinforcementStrengthTensile", eRFCPropertyTreeFilters.NONE);
                }
                // The unit-weight nodes depend on Is_analysis_include_weight, so they are hidden
                // while weight is left out of the analysis.
                if (Is_analysis_include_weight) tree.AddNodeToRoot("ReinforcementUnitWeight", eRFCPropertyTreeFilters.NONE);
            }

            tree.AddNodeToRoot("HasConcrete", eRFCPropertyTreeFilters.NONE);
            if (HasConcrete)
            {
                tree.AddNodeToRoot("Thickness", eRFCPropertyTreeFilters.NONE);
                tree.AddNodeToRoot("ConcreteYoungsModulus", eRFCPropertyTreeFilters.NONE);
                tree.AddNodeToRoot("ConcretePoissonsRatio", eRFCPropertyTreeFilters.NONE);
                // Same plasticity rule for the concrete strengths.
                if (IsPlastic)
                {
                    tree.AddNodeToRoot("ConcreteStrengthShear", eRFCPropertyTreeFilters.NONE);
                    tree.AddNodeToRoot("ConcreteStrengthCompressive", eRFCPropertyTreeFilters.NONE);
                    tree.AddNodeToRoot("ConcreteStrengthTensile", eRFCPropertyTreeFilters.NONE);
                }
                // Concrete unit weight is shown only while weight is included in the analysis.
                if (Is_analysis_include_weight) tree.AddNodeToRoot("ConcreteUnitWeight", eRFCPropertyTreeFilters.NONE);
            }

            return tree;
        }
        #endregion
    }
}
