/*
 * Holds the material and geometry of a beam made of a steel reinforcement section and a square
 * concrete section, and turns them into composite values for analysis. Most concrete properties
 * can be read per stage, scaled by a stage factor when staging applies, while reinforcement values
 * are always read as stored. Three compute_ methods combine these values by area or by rigidity
 * into equivalent strengths, an equivalent section, or a split of moment, shear and axial force
 * between the two parts, each gated by HasReinforcement and HasConcrete. restoreDefaults, clone
 * and fromXML fill the fields directly without change notifications, whereas most setters and most
 * conversions in ConvertToUnit raise them.
 */
using System;
using LORRAVIA.StageFactors;
namespace LORRAVIA {
    /// <summary>
    /// Keeps one beam definition; only the concrete thickness, Young's modulus, Poisson's ratio and
    /// the three concrete strengths have staged variants, and every reinforcement value is read
    /// unscaled.
    /// </summary>
    public class ReinforcedConcreteBeam : PropertyChangedRaiser {
        #region Fields

        /// <summary>
        /// _hasReinforcement and _hasConcrete decide whether the steel and concrete parts
        /// contribute to each compute_ method; with a flag off, that part's area and rigidity stay
        /// zero.
        /// </summary>
        private bool _hasReinforcement;
        private double _spacing;
        private double _sectionDepth;
        /// <summary>
        /// Steel section area; compute_equivalent_strength uses it as is, while the section and
        /// redistribution methods multiply it by the reinforcement Young's modulus to get axial
        /// rigidity.
        /// </summary>
        private double _area;
        /// <summary>
        /// Steel second moment of area, multiplied by the reinforcement Young's modulus to give the
        /// steel flexural rigidity.
        /// </summary>
        private double _momentOfInertia;
        /// <summary>
        /// Steel modulus is never staged, so a stage cannot change the steel rigidity in any
        /// compute method.
        /// </summary>
        private double _reinforcementYoungsModulus;
        private double _reinforcementPoissonsRatio;
        private double _reinforcementStrengthShear;
        private double _reinforcementStrengthCompressive;
        private double _reinforcementStrengthTensile;
        private double _reinforcementUnitWeight;

        private bool _hasConcrete;
        /// <summary>
        /// Concrete thickness serves as both the width and the depth of the concrete section, so
        /// the concrete area is thickness squared and its second moment is thickness to the fourth
        /// over 12.
        /// </summary>
        private double _thickness;
        private double _concreteYoungsModulus;
        private double _concretePoissonsRatio;
        private double _concreteStrengthShear;
        private double _concreteStrengthCompressive;
        private double _concreteStrengthTensile;
        private double _concreteUnitWeight;
        private bool _is_analysis_include_weight;

        private bool _isPlastic;     

        #endregion

        #region Constructors
        /// <summary>
        /// Leaves every field at its type default (false or 0) until restoreDefaults, fromXML or
        /// the setters fill it.
        /// </summary>
        public ReinforcedConcreteBeam() {}
        #endregion

        #region Properties

        public bool HasReinforcement {
            get { return _hasReinforcement; }
            // Boolean setters raise the notification on every assignment, even when the value is
            // unchanged, and pass no old or new value.
            set { _hasReinforcement = value; RaisePropertyChanged( "HasReinforcement" ); }
        }

        public double Spacing {
            get { return _spacing; }
            // The double setters compare with != first, so assigning the same value raises
            // nothing, and a change reports both the previous and the new value. NaN never
            // compares equal to itself, so assigning NaN raises every time.
            set { if (_spacing != value) {  var oldval = _spacing;  _spacing = value; base.RaisePropertyChanged("Spacing", oldval, value); } }
        }

        public double SectionDepth {
            get { return _sectionDepth; }
            set { if (_sectionDepth != value) {  var oldval = _sectionDepth;  _sectionDepth = value; base.RaisePropertyChanged("SectionDepth", oldval, value); } }
        }

        public double Area {
            get { return _area; }
            set { if ( value!=_area) {  var oldval = _area;  _area = value; base.RaisePropertyChanged("Area",oldval,value); } }
        }

        public double MomentOfInertia {
            get { return _momentOfInertia; }
            set { if ( value!=_momentOfInertia) {  var oldval = _momentOfInertia;  _momentOfInertia = value;  base.RaisePropertyChanged("MomentOfInertia", oldval, value); } }
        }

        public double ReinforcementYoungsModulus {
            get { return _reinforcementYoungsModulus; }
            set { if ( value!=_reinforcementYoungsModulus) {  var oldval = _reinforcementYoungsModulus;  _reinforcementYoungsModulus = value;  base.RaisePropertyChanged("ReinforcementYoungsModulus", oldval, value); } }
        }

        public double ReinforcementPoissonsRatio {
            get { return _reinforcementPoissonsRatio; }
            set { if (_reinforcementPoissonsRatio != value) { var oldval = _reinforcementPoissonsRatio; _reinforcementPoissonsRatio = value; base.RaisePropertyChanged("ReinforcementPoissonsRadio", oldval, value); } }
        }

        public double ReinforcementStrengthShear {
            get { return _reinforcementStrengthShear; }
            set { if ( value!=_reinforcementStrengthShear) {  var oldval = _reinforcementStrengthShear;  _reinforcementStrengthShear = value;  base.RaisePropertyChanged("ReinforcementStrengthShear", oldval, value); } }
        }

        public double ReinforcementStrengthCompressive {
            get { return _reinforcementStrengthCompressive; }
            set { if ( value!=_reinforcementStrengthCompressive) {  var oldval = _reinforcementStrengthCompressive;  _reinforcementStrengthCompressive = value;  base.RaisePropertyChanged("ReinforcementStrengthCompressive", oldval, value); } }
        }

        public double ReinforcementStrengthTensile {
            get { return _reinforcementStrengthTensile; }
            set { if ( value!=_reinforcementStrengthTensile) {  var oldval = _reinforcementStrengthTensile;  _reinforcementStrengthTensile = value;  base.RaisePropertyChanged("ReinforcementStrengthTensile", oldval, value); } }
        }

        public double ReinforcementUnitWeight {
            get { return _reinforcementUnitWeight; }
            set { if ( value!=_reinforcementUnitWeight) {  var oldval = _reinforcementUnitWeight;  _reinforcementUnitWeight = value;  base.RaisePropertyChanged("ReinforcementUnitWeight", oldval, value); } }
        }
        
        

        public bool HasConcrete {
            get { return _hasConcrete; }
            set { _hasConcrete = value; RaisePropertyChanged( "HasConcrete" ); }
        }

        /// <summary>
        /// Staging applies only when a stage is given, the stage toggle is on and the project
        /// contains that stage; &amp;&amp; stops at the first false test, so StageFactors is not
        /// touched when s is null or the toggle is off.
        /// </summary>
        protected bool IsStaged(Stage s, StageDictionary<BeamStageFactors> StageFactors, bool is_stage_prop_on) {
            return s != null && is_stage_prop_on && StageFactors.ProjectContainsStage(s);
        }

        /// <summary>
        /// Example: a base thickness of 0.2 with a stage factor of 0.5 returns 0.1; outside staging
        /// the base 0.2 is returned and no factor is read.
        /// </summary>
        public double ThicknessAtStage(Stage s, StageDictionary<BeamStageFactors> StageFactors, bool is_stage_prop_on) {
            if (!IsStaged(s, StageFactors, is_stage_prop_on))
                return _thickness;
            else
                // return base value * stage multiplication factor
                return _thickness * StageFactors[s].ReinforcedConcrete_Thickness;
        }

        public double Thickness {
            get { return _thickness; }
            set {
                if (value != _thickness) {
                    var oldval = _thickness;
                    _thickness = value;
                    RaisePropertyChanged("Thickness", oldval, value);
                }
            }
        }

        /// <summary>
        /// Only the concrete modulus is scaled, so staging shifts the concrete's share of rigidity
        /// in compute_equivalent_section and compute_redistribution while the steel share stays
        /// fixed.
        /// </summary>
        public double ConcreteYoungsModulusAtStage(Stage s, StageDictionary<BeamStageFactors> StageFactors, bool is_stage_prop_on) {
            if (!IsStaged(s, StageFactors, is_stage_prop_on))
                return _concreteYoungsModulus;
            else
                // return base value * stage multiplication factor
                return _concreteYoungsModulus * StageFactors[s].ReinforcedConcrete_YoungsModulus;
        }

        public double ConcreteYoungsModulus {
            get { return _concreteYoungsModulus; }
            set {
                if (value != _concreteYoungsModulus) {
                    var oldval = _concreteYoungsModulus;
                    _concreteYoungsModulus = value;
                    RaisePropertyChanged("ConcreteYoungsModulus", oldval, value);
                }
            }
        }

        /// <summary>
        /// The staged ratio is the base ratio times its factor, for example 0.15 × 2 = 0.3.
        /// </summary>
        public double ConcretePoissonsRatioAtStage(Stage s, StageDictionary<BeamStageFactors> StageFactors, bool is_stage_prop_on) {
            if (!IsStaged(s, StageFactors, is_stage_prop_on))
                return _concretePoissonsRatio;
            else
                // return base value * stage multiplication factor
                return _concretePoissonsRatio * StageFactors[s].ReinforcedConcrete_PoissonsRatio;
        }

        public double ConcretePoissonsRatio {
            get { return _concretePoissonsRatio; }
            set {
                if (_concretePoissonsRatio != value) {
                    var oldval = _concretePoissonsRatio;
                    _concretePoissonsRatio = value;
                    RaisePropertyChanged("ConcretePoissonsRatio");
                }
            }
        }

        /// <summary>
        /// Feeds the tau result of compute_equivalent_strength, weighted there by the concrete area
        /// ratio.
        /// </summary>
        public double ConcreteStrengthShearAtStage(Stage s, StageDictionary<BeamStageFactors> StageFactors, bool is_stage_prop_on) {
            if (!IsStaged(s, StageFactors, is_stage_prop_on))
                return _concreteStrengthShear;
            else
                // return base value * stage multiplication factor
                return _concreteStrengthShear * StageFactors[s].ReinforcedConcrete_ShearStrength;
        }

        public double ConcreteStrengthShear {
            get { return _concreteStrengthShear; }
            set {
                if (value != _concreteStrengthShear) {
                    var oldval = _concreteStrengthShear;
                    _concreteStrengthShear = value;
                    RaisePropertyChanged("ConcreteStrengthShear", oldval, value);
                }
            }
        }

        /// <summary>
        /// compute_equivalent_strength reads this twice, at full value for sigc and at 20% for
        /// sigcr.
        /// </summary>
        public double ConcreteStrengthCompressiveAtStage(Stage s, StageDictionary<BeamStageFactors> StageFactors, bool is_stage_prop_on) {
            if (!IsStaged(s, StageFactors, is_stage_prop_on))
                return _concreteStrengthCompressive;
            else
                // return base value * stage multiplication factor
                return _concreteStrengthCompressive * StageFactors[s].ReinforcedConcrete_CompressiveStrength;
        }

        public double ConcreteStrengthCompressive {
            get { return _concreteStrengthCompressive; }
            set {
                if (value != _concreteStrengthCompressive) {
                    var oldval = _concreteStrengthCompressive;
                    _concreteStrengthCompressive = value;
                    RaisePropertyChanged("ConcreteStrengthCompressive", oldval, value);
                }
            }
        }

        /// <summary>
        /// Returns the base value times the stage's tensile factor when IsStaged holds, and the
        /// base value otherwise.
        /// </summary>
        public double ConcreteStrengthTensileAtStage(Stage s, StageDictionary<BeamStageFactors> StageFactors, bool is_stage_prop_on) {
            if (!IsStaged(s, StageFactors, is_stage_prop_on))
                return _concreteStrengthTensile;
            else
                // return base value * stage multiplication factor
                return _concreteStrengthTensile * StageFactors[s].ReinforcedConcrete_TensileStrength;
        }

        public double ConcreteStrengthTensile {
            get { return _concreteStrengthTensile; }
            set {
                if (value != _concreteStrengthTensile) {
                    var oldval = _concreteStrengthTensile;
                    _concreteStrengthTensile = value;
                    RaisePropertyChanged("ConcreteStrengthTensile", oldval, value);
                }
            }
        }

        public double ConcreteUnitWeight {
            get { return _concreteUnitWeight; }
            set { if ( value!=_concreteUnitWeight) {  var oldval = _concreteUnitWeight;  _concreteUnitWeight = value;  base.RaisePropertyChanged("ConcreteUnitWeight", oldval, value); } }
        }

        public bool Is_analysis_include_weight {
            get { return _is_analysis_include_weight; }
            set { _is_analysis_include_weight = value; RaisePropertyChanged( "Is_analysis_include_weight" ); }
        }

        public bool IsPlastic {
            get { return _isPlastic; }
            set {
                _isPlastic = value;
            }
        }
        #endregion
        #region Create an easy-to-use clean copy of self
        /// <summary>
        /// Builds a new beam and copies each field directly rather than through the setters, so
        /// filling the copy raises no change notifications; all fields are bool or double, so the
        /// copy shares no state with the original.
        /// </summary>
        public ReinforcedConcreteBeam clone() {
            ReinforcedConcreteBeam t = new ReinforcedConcreteBeam();
            t._hasReinforcement = (_hasReinforcement);
            t._spacing = (_spacing);
            t._sectionDepth = (_sectionDepth);
            t._area = (_area);
            t._momentOfInertia = (_momentOfInertia);
            t._reinforcementYoungsModulus = (_reinforcementYoungsModulus);
            t._reinforcementPoissonsRatio = (_reinforcementPoissonsRatio);
            t._reinforcementStrengthShear = (_reinforcementStrengthShear);
            t._reinforcementStrengthCompressive = (_reinforcementStrengthCompressive);
            t._reinforcementStrengthTensile = (_reinforcementStrengthTensile);
            t._reinforcementUnitWeight = (_reinforcementUnitWeight);
            t._hasConcrete = (_hasConcrete);
            t._thickness = (_thickness);
            t._concreteYoungsModulus = (_concreteYoungsModulus);
            t._concretePoissonsRatio = (_concretePoissonsRatio);
            t._concreteStrengthShear = (_concreteStrengthShear);
            t._concreteStrengthCompressive = (_concreteStrengthCompressive);
            t._concreteStrengthTensile = (_concreteStrengthTensile);
            t._concreteUnitWeight = (_concreteUnitWeight);
            t._isPlastic = (_isPlastic);
            t._is_analysis_include_weight = (_is_analysis_include_weight);

            return t;
        }
        #endregion
        #region Restore Defaults
        /// <summary>
        /// Writes fields directly, so listeners are not told of the new values.
        /// </summary>
        public void restoreDefaults(Units units) {
            _hasReinforcement = true;
            // Dimensioned defaults are given as plain numbers and passed through units for the
            // active unit system, while the two Poisson's ratios are dimensionless and assigned as
            // is.
            _spacing = units.convert_length(0.6, 2);
            _sectionDepth = units.convert_length(0.162, 3);
            _area = units.convert_area(0.00474, 6);
            _momentOfInertia = units.convert_moment_of_inertia(0.0000222, 8);
            _reinforcementYoungsModulus = units.convert_pressure(200000, 0);
            _reinforcementPoissonsRatio = 0.25;
            _reinforcementStrengthShear = units.convert_pressure(400, 0);
            _reinforcementStrengthCompressive = units.convert_pressure(400, 0);
            _reinforcementStrengthTensile = units.convert_pressure(400, 0);
            _reinforcementUnitWeight = Convert.ToDouble(units.convert_steelset_weight(37.1, 2));

            _hasConcrete = true;
            // The default thickness also sets the concrete depth in every compute method, so the
            // default concrete section is 0.2 by 0.2 before conversion.
            _thickness = units.convert_length(0.2, 3);
            _concreteYoungsModulus = units.convert_pressure(30000, 0);
            _concretePoissonsRatio = 0.15;
            _concreteStrengthShear = units.convert_pressure(20, 0);
            _concreteStrengthCompressive = units.convert_pressure(40, 0);
            _concreteStrengthTensile = units.convert_pressure(3, 0);
            
            _concreteUnitWeight = Convert.ToDouble(units.convert_unit_weight(0.024, 4));
            _isPlastic = false;
            _is_analysis_include_weight = false;
        }
        #endregion
        #region Serialization/Deserialization Functions

        /// <summary>
        /// Writes each persistent field under a key and returns the same element it was given. Keys
        /// match the field names except isPlastic and is_analysis_include_weight, which drop the
        /// leading underscore, and fromXML must read exactly these keys.
        /// </summary>
        public XObjectElement toXML(XObjectElement xRCBeam, XDocumentWithMetadata xDoc) {
           
            // persistent members
            xRCBeam.Item("_hasReinforcement", _hasReinforcement);
            xRCBeam.Item("_spacing", _spacing);
            xRCBeam.Item("_sectionDepth", _sectionDepth);
            xRCBeam.Item("_area", _area);
            xRCBeam.Item("_momentOfInertia", _momentOfInertia);
            xRCBeam.Item("_reinforcementYoungsModulus", _reinforcementYoungsModulus);
            xRCBeam.Item("_reinforcementPoissonsRatio", _reinforcementPoissonsRatio);
            xRCBeam.Item("_reinforcementStrengthShear", _reinforcementStrengthShear);
            xRCBeam.Item("_reinforcementStrengthCompressive", _reinforcementStrengthCompressive);
            xRCBeam.Item("_reinforcementStrengthTensile", _reinforcementStrengthTensile);
            xRCBeam.Item("_reinforcementUnitWeight", _reinforcementUnitWeight);
            
            xRCBeam.Item("_hasConcrete", _hasConcrete);
            xRCBeam.Item("_thickness", _thickness);
            xRCBeam.Item("_concreteYoungsModulus", _concreteYoungsModulus);
            xRCBeam.Item("_concretePoissonsRatio", _concretePoissonsRatio);
            xRCBeam.Item("_concreteStrengthShear", _concreteStrengthShear);
            xRCBeam.Item("_concreteStrengthCompressive", _concreteStrengthCompressive);
            xRCBeam.Item("_concreteStrengthTensile", _concreteStrengthTensile);
            xRCBeam.Item("_concreteUnitWeight", _concreteUnitWeight);
            
            xRCBeam.Item("isPlastic", _isPlastic);
            xRCBeam.Item("is_analysis_include_weight", _is_analysis_include_weight);
            

            return xRCBeam;
        }

        /// <summary>
        /// Reads back every key written by toXML, handing in each field's current value alongside
        /// the key, and assigns fields directly so no change notifications fire. Renaming a key on
        /// one side alone breaks the round trip.
        /// </summary>
        public void fromXML(XObjectElement xRCBeam, XDocumentWithMetadata xDoc) {
            _hasReinforcement = xRCBeam.Item("_hasReinforcement", _hasReinforcement);
            _spacing = xRCBeam.Item("_spacing", _spacing);
            _sectionDepth = xRCBeam.Item("_sectionDepth", _sectionDepth);
            _area = xRCBeam.Item("_area", _area);
            _momentOfInertia = xRCBeam.Item("_momentOfInertia", _momentOfInertia);
            _reinforcementYoungsModulus = xRCBeam.Item("_reinforcementYoungsModulus", _reinforcementYoungsModulus);
            _reinforcementPoissonsRatio = xRCBeam.Item("_reinforcementPoissonsRatio", _reinforcementPoissonsRatio);
            _reinforcementStrengthShear = xRCBeam.Item("_reinforcementStrengthShear", _reinforcementStrengthShear);
            _reinforcementStrengthCompressive = xRCBeam.Item("_reinforcementStrengthCompressive", _reinforcementStrengthCompressive);
            _reinforcementStrengthTensile = xRCBeam.Item("_reinforcementStrengthTensile", _reinforcementStrengthTensile);
            _reinforcementUnitWeight = xRCBeam.Item("_reinforcementUnitWeight", _reinforcementUnitWeight);
            
            _hasConcrete = xRCBeam.Item("_hasConcrete", _hasConcrete);
            _thickness = xRCBeam.Item("_thickness", _thickness);
            _concreteYoungsModulus = xRCBeam.Item("_concreteYoungsModulus", _concreteYoungsModulus);
            _concretePoissonsRatio = xRCBeam.Item("_concretePoissonsRatio", _concretePoissonsRatio);
            _concreteStrengthShear = xRCBeam.Item("_concreteStrengthShear", _concreteStrengthShear);
            _concreteStrengthCompressive = xRCBeam.Item("_concreteStrengthCompressive", _concreteStrengthCompressive);
            _concreteStrengthTensile = xRCBeam.Item("_concreteStrengthTensile", _concreteStrengthTensile);
            _concreteUnitWeight = xRCBeam.Item("_concreteUnitWeight", _concreteUnitWeight);

            _isPlastic = xRCBeam.Item("isPlastic", _isPlastic);
            _is_analysis_include_weight = xRCBeam.Item("is_analysis_include_weight", _is_analysis_include_weight);
        }

        #endregion

        #region unit
        /// <summary>
        /// Converts each dimensioned value from oldUnit to newUnit with a precision argument of 3,
        /// mostly through the property setters so changed values raise their notifications.
        /// Poisson's ratios are dimensionless and the booleans carry no unit, so they are left
        /// alone.
        /// </summary>
        public void ConvertToUnit(Units oldUnit , Units newUnit) {
            Spacing = Units.SpecialConversions(_spacing, oldUnit, newUnit, Unit.UnitType.LENGTH, 3);
            SectionDepth = Units.SpecialConversions(_sectionDepth, oldUnit, newUnit, Unit.UnitType.LENGTH, 3);
            Area = Units.SpecialConversions(_area, oldUnit, newUnit, Unit.UnitType.AREA, 3);
            MomentOfInertia = Units.SpecialConversions(_momentOfInertia, oldUnit, newUnit, Unit.UnitType.MOMENT_OF_INERTIA, 3);
            ReinforcementYoungsModulus = Units.SpecialConversions(_reinforcementYoungsModulus, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
            ReinforcementStrengthShear = Units.SpecialConversions(_reinforcementStrengthShear, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
            ReinforcementStrengthCompressive = Units.SpecialConversions(_reinforcementStrengthCompressive, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
            ReinforcementStrengthTensile = Units.SpecialConversions(_reinforcementStrengthTensile, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
            // Reinforcement weight is a steel-set weight (kg/m or lb/ft), not a unit weight.
            ReinforcementUnitWeight = Math.Round(_reinforcementUnitWeight / oldUnit.convert_steelset_weight(1.0, -1) * newUnit.convert_steelset_weight(1.0, -1), 3);

            Thickness = Units.SpecialConversions(_thickness, oldUnit, newUnit, Unit.UnitType.LENGTH, 3);
            ConcreteYoungsModulus = Units.SpecialConversions(_concreteYoungsModulus, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
            ConcreteStrengthShear = Units.SpecialConversions(_concreteStrengthShear, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
            ConcreteStrengthCompressive = Units.SpecialConversions(_concreteStrengthCompressive, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
            ConcreteStrengthTensile = Units.SpecialConversions(_concreteStrengthTensile, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
            _concreteUnitWeight = Units.SpecialConversions(_concreteUnitWeight, oldUnit, newUnit, Unit.UnitType.UNIT_WEIGHT, 3);
        }
        #endregion

        #region Compute equivalent strength, section and redistribution

        /// <summary> equivalent strength ratio: force carried by conrete : total equilibrium force </summary>
        public bool compute_equivalent_strength(
                out double tau,
                out double sigc,
                out double sigt,
                out double sigcr,
                out double sigtr,
                Stage s,
                StageDictionary<BeamStageFactors> StageFactors, bool isStagePropOn ) {
            // depth is set equal to the staged thickness, so the concrete area is thickness
            // squared and a thickness factor acts quadratically, e.g. a factor of 0.5 turns 0.04
            // into 0.01.
            var thickness = ThicknessAtStage(s, StageFactors, isStagePropOn); var depth = thickness;
            bool success = false;
            double realsteelarea = 0;
            double rcconcretearea = 0;

            // Every output starts at zero, so the values are defined even when the method returns
            // false.
            tau = 0; sigc = 0; sigt = 0;
            sigcr = 0; sigtr = 0;

            if ( HasReinforcement ) {
                // Raw steel area is used here, unlike the section and redistribution methods,
                // which weight it by the steel modulus.
                realsteelarea = Area;
            }
            if ( HasConcrete ) {
                rcconcretearea = depth * thickness;
            }

            // Rule of mixture
            if (rcconcretearea > 0 | realsteelarea > 0) {

                // Each ratio is that component's share of the combined area, and the two ratios
                // sum to 1. For example, concrete 0.2 × 0.2 = 0.04 and steel 0.00474 give
                // concreteratio ≈ 0.894 and steelratio ≈ 0.106.
                var concreteratio = rcconcretearea / (rcconcretearea + realsteelarea);
                var steelratio = realsteelarea / (rcconcretearea + realsteelarea);

                // Shear and compressive strengths are area-weighted averages; with the defaults,
                // tau = 20 × 0.894 + 400 × 0.106 ≈ 60.3 and sigc = 40 × 0.894 + 42.4 ≈ 78.2. Only
                // the concrete terms are staged.
                tau = ConcreteStrengthShearAtStage(s, StageFactors, isStagePropOn) * concreteratio + ReinforcementStrengthShear * steelratio;
                sigc = ConcreteStrengthCompressiveAtStage(s, StageFactors, isStagePropOn) * concreteratio + ReinforcementStrengthCompressive * steelratio;
                // The residual compressive strength keeps 20% of the staged concrete compressive
                // strength plus the full steel share. With 40 and concreteratio 0.894, the
                // concrete term is 0.2 × 40 × 0.894 ≈ 7.15.
                sigcr = 0.2 * ConcreteStrengthCompressiveAtStage(s, StageFactors, isStagePropOn) * concreteratio + ReinforcementStrengthCompressive * steelratio;
                // Tensile strength and its residual both come from the steel share alone, 400 ×
                // 0.106 ≈ 42.4 with the defaults, so a beam without reinforcement gets sigt =
                // sigtr = 0.
                sigt = ReinforcementStrengthTensile * steelratio;
                sigtr = ReinforcementStrengthTensile * steelratio;
                success = true;
            }
            // Returns false only when neither part has positive area, for instance with both flags
            // off, or with reinforcement off and a zero thickness.
            return success;
        }

        /// <summary> Equivalent section ratio: equalivent section modulus : sum of real section modulus </summary>
        public bool compute_equivalent_section(
            out double CompositeArea,
            out double CompositeMomentOfInertiaMax,
            out double CompositeMomentOfInertiaMin,
            out double CompositeModulus,
            Stage s,
            StageDictionary<BeamStageFactors> StageFactors,
            bool isStagePropOn) {
            // Areas and moments below are weighted by Young's modulus, so the sums are axial
            // rigidity EA and flexural rigidity EI rather than plain geometry.
            var thickness = ThicknessAtStage(s, StageFactors, isStagePropOn); var depth = thickness;
            bool success = false;
            double realsteelarea = 0;
            double realsteelmoi = 0;

            var rcconcretearea = 0.0;
            var rcconcretemoi = 0.0;
          
            if (HasReinforcement) {
                realsteelmoi = ReinforcementYoungsModulus * MomentOfInertia; 
                realsteelarea = ReinforcementYoungsModulus * Area;
            }

            if (HasConcrete) {
                var E = ConcreteYoungsModulusAtStage(s, StageFactors, isStagePropOn);
                var concretearea = depth * thickness;
                // Second moment of the square concrete section, thickness × depth³ / 12; with
                // thickness 0.2 this is 0.2⁴ / 12 ≈ 0.000133.
                var concretemoi = thickness * Math.Pow(depth, 3) / 12;
                rcconcretemoi = E*concretemoi;
                rcconcretearea = E*concretearea;    
            }

            // Outputs are zeroed first, so they are defined even when the method returns false.
            CompositeArea = 0;
            CompositeMomentOfInertiaMax = 0;
            CompositeMomentOfInertiaMin = 0;
            CompositeModulus = 0;
            // Rule of mixture
            if (rcconcretearea > 0 | realsteelarea > 0) {

                var totalmoi = realsteelmoi + rcconcretemoi;
                var totalarea = realsteelarea + rcconcretearea;
                // CompositeArea is width times the depth of a solid rectangle whose EI to EA ratio
                // matches the combined one, since sqrt(12 EI / EA) is that depth. With the
                // defaults, EI = 4.44 + 4 = 8.44 and EA = 948 + 1200 = 2148, giving a depth of
                // about 0.217 and an area of about 0.0434; for concrete alone the formula gives
                // back thickness squared.
                CompositeArea = Math.Sqrt(12 * totalmoi / totalarea) * thickness;
                // Spreads the total axial rigidity over that area so EA is kept: 2148 / 0.0434 ≈
                // 49,460 with the defaults, and for concrete alone it equals the staged concrete
                // modulus.
                CompositeModulus = (totalarea) / (CompositeArea);

                success = true;
            }
            // Returns false, with outputs left at zero, when neither part has a positive axial
            // rigidity.
            return success;
        }

        /// <summary> Moment redistribution ratio: moment carried by conrete : moment carried by steel </summary>
        public bool compute_redistribution(
            Stage s,
            double axialforce,
            double moment,
            double shearforce,
            out double shotcrete_axialforce,
            out double shotcrete_moment, out double shotcrete_shearforce, 
            out double steel_axialforce,
            out double steel_moment, out double steel_shearforce, 
            StageDictionary<BeamStageFactors> StageFactors, bool isStagePropOn) {
            // Builds the same per-part EA and EI as compute_equivalent_section, using the staged
            // concrete thickness and modulus, and then splits the input forces by each part's
            // share of them.
            var thickness = ThicknessAtStage(s, StageFactors, isStagePropOn); var depth = thickness;
            double realsteelarea = 0;
            double realsteelmoi = 0;
            var rcconcretearea = 0.0;
            var rcconcretemoi = 0.0;
            if (HasReinforcement) {
                realsteelmoi = ReinforcementYoungsModulus * MomentOfInertia; 
                realsteelarea = ReinforcementYoungsModulus * Area;
            }

            if (HasConcrete) {
                var E = ConcreteYoungsModulusAtStage(s, StageFactors, isStagePropOn);
                var concretearea = depth * thickness;
                var concretemoi = thickness * Math.Pow(depth, 3) / 12;
                rcconcretemoi = E*concretemoi;
                rcconcretearea = E*concretearea;
            }

            if (HasReinforcement) {
                // Moment and shear are split by each part's share of total flexural rigidity, and
                // axial force by its share of axial rigidity. Example: steel EI = 200000 ×
                // 0.0000222 = 4.44 and concrete EI = 30000 × 0.2⁴/12 = 4 give a steel share of
                // 4.44 / 8.44 ≈ 0.53 of the moment. If both rigidities are zero, the division
                // yields NaN.
                steel_moment = moment * realsteelmoi / (realsteelmoi + rcconcretemoi);
                // The axial split uses EA instead of EI: with the defaults, 948 / 2148 ≈ 0.44 of
                // the axial force goes to steel.
                steel_axialforce = axialforce * realsteelarea / (realsteelarea + rcconcretearea);
                // Shear follows the flexural share, the same fraction as the moment, not the axial
                // one.
                steel_shearforce = shearforce * realsteelmoi / (realsteelmoi + rcconcretemoi);
            } else { 
                // Without reinforcement the steel part takes nothing, and because its rigidities
                // stayed zero, the concrete branch below receives the full forces.
                steel_moment = 0;
                steel_shearforce = 0;
                steel_axialforce = 0;
            }

            // The concrete shares use the same denominators as the steel ones, so when both parts
            // are present each steel and concrete pair sums to the input force.
            if (HasConcrete) {
                shotcrete_moment = moment * rcconcretemoi / (realsteelmoi + rcconcretemoi);
                shotcrete_axialforce = axialforce * rcconcretearea / (realsteelarea + rcconcretearea);
                shotcrete_shearforce = shearforce * rcconcretemoi / (realsteelmoi + rcconcretemoi);
            } else {
                shotcrete_moment = 0;
                shotcrete_axialforce = 0;
                shotcrete_shearforce = 0;
            }
            
            // Returns true in every case, including when both flags are off and every output is
            // zero.
            return true;
        }
        #endregion

        #region Functions Independent of Analysis Method

        /// <summary> Convienence function to get total unit weight of all elements that use this definition.</summary>
        public double get_unit_weight(Stage s, StageDictionary<BeamStageFactors> StageFactors, bool isStagePropOn, Units units) {
            // Gives the stored concrete unit weight when HasConcrete is set and 0 otherwise, with
            // no stage factor applied.
            var shotcreteweight = 0.0;
            if (HasConcrete)
                shotcreteweight = ConcreteUnitWeight;
            return shotcreteweight;
        }
        #endregion


    }
}
