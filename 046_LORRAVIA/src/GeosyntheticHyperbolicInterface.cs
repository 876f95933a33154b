/*
 * Holds the input parameters of a hyperbolic geosynthetic interface: peak and residual adhesion
 * and friction angle, K, an optional DeltaPr, a work-softening flag and normal and shear
 * stiffness. Every public setter stores a value only when it differs and then raises a
 * property-changed event carrying the old and new value. clone and fromXML write the fields
 * directly, so they raise no events. Each ...AtStage method returns the stored value, multiplied
 * by that stage's factor when IsStaged reports the stage as staged. toXML and fromXML use the same
 * keys, ConvertToUnit rescales only the pressure and stiffness values, and buildTree lists the
 * fields for display.
 */
using System;

namespace LORRAVIA
{
    public class GeosyntheticHyperbolicInterface : Interface
    {
        /// <summary>
        /// Peak values; the matching residual values below are kept and staged on their own, each
        /// with its own stage factor.
        /// </summary>
        private double _peakAdhesion;
        private double _peakFrictionAngle;

        private double _residualAdhesion;
        private double _residualFrictionAngle;

        private double _k;
        /// <summary>
        /// Only controls whether buildTree shows DeltaPr; _deltaPr is still stored, cloned and
        /// saved when this is false.
        /// </summary>
        private bool _hasDeltaPr;
        private double _deltaPr;
        private bool _hasWorkSoftening;

        private double _normalStiffness;
        private double _shearStiffness;

        /// <summary>
        /// A new instance has all numeric fields at zero until restoreDefaults or fromXML fills
        /// them.
        /// </summary>
        public GeosyntheticHyperbolicInterface()
        {
            // Set here and again in restoreDefaults; clone overwrites it with the source's value
            // after construction.
            this.ApplySSR = true;
        }

        public override Stage SlipStage
        {
            get { return _slipStage; }
            set
            {
                // Null is tested first because Equals cannot be called on a null value, so
                // assigning null always raises the event, even when the stage is already null.
                if (value == null || !value.Equals(_slipStage))
                {
                    Stage tmp = _slipStage;
                    _slipStage = value;
                    this.RaisePropertyChanged("SlipStage", tmp, value);
                }
            }
        }

        public override InterfaceType Type => InterfaceType.GEOSYNTHETIC_HYPERBOLIC;

        public double PeakAdhesionAtStage(Stage s, StageFactors.StageDictionary<InterfaceStageFactors> StageFactors, bool is_stage_prop_on)
        {
            // When IsStaged is false the stored value is returned unchanged; otherwise it is
            // scaled by the stage's factor, e.g. a peak adhesion of 10 with
            // Geosynthetic_PeakAdhesionFactor 0.5 gives 5 for that stage.
            if (!IsStaged(s, StageFactors, is_stage_prop_on)) { return _peakAdhesion; } else { return _peakAdhesion * StageFactors[s].Geosynthetic_PeakAdhesionFactor; }
        }

        [DisplayPropertyAttribute("Peak Adhesion at Sigh", Unit.UnitType.PRESSURE, nameof(PeakAdhesion))]
        public double PeakAdhesion
        {
            get => _peakAdhesion;
            set
            {
                // Uses double.Equals, so reassigning the current value raises no event and no
                // change is recorded.
                if (!value.Equals(_peakAdhesion))
                {
                    double tmp = _peakAdhesion;
                    _peakAdhesion = value;
                    this.RaisePropertyChanged("PeakAdhesion", tmp, value);
                }
            }
        }

        public double PeakFrictionAngleAtStage(Stage s, StageFactors.StageDictionary<InterfaceStageFactors> StageFactors, bool is_stage_prop_on)
        {
            // The angle itself is scaled, not its tangent: 20 degrees with a factor of 0.8 gives
            // 16 degrees at that stage.
            if (!IsStaged(s, StageFactors, is_stage_prop_on)) { return _peakFrictionAngle; } else { return _peakFrictionAngle * StageFactors[s].Geosynthetic_PeakFrictionAngleFactor; }
        }

        [DisplayPropertyAttribute("Peak Friction Angle at Sign", Unit.UnitType.ANGLE, nameof(PeakFrictionAngle))]
        public double PeakFrictionAngle
        {
            get => _peakFrictionAngle;
            set
            {
                if (!value.Equals(_peakFrictionAngle))
                {
                    double tmp = _peakFrictionAngle;
                    _peakFrictionAngle = value;
                    this.RaisePropertyChanged("PeakFrictionAngle", tmp, value);
                }
            }
        }

        public double ResidualAdhesionAtStage(Stage s, StageFactors.StageDictionary<InterfaceStageFactors> StageFactors, bool is_stage_prop_on)
        {
            // Staged with its own residual factor, so peak and residual adhesion can be scaled
            // differently at the same stage.
            if (!IsStaged(s, StageFactors, is_stage_prop_on)) { return _residualAdhesion; } else { return _residualAdhesion * StageFactors[s].Geosynthetic_ResidualAdhesionFactor; }
        }

        [DisplayPropertyAttribute("Residual Adhesion at Sigh", Unit.UnitType.PRESSURE, nameof(ResidualAdhesion))]
        public double ResidualAdhesion
        {
            get => _residualAdhesion;
            set
            {
                if (!value.Equals(_residualAdhesion))
                {
                    double tmp = _residualAdhesion;
                    _residualAdhesion = value;
                    this.RaisePropertyChanged("ResidualAdhesion", tmp, value);
                }
            }
        }

        public double ResidualFrictionAngleAtStage(Stage s, StageFactors.StageDictionary<InterfaceStageFactors> StageFactors, bool is_stage_prop_on)
        {
            if (!IsStaged(s, StageFactors, is_stage_prop_on)) { return _residualFrictionAngle; } else { return _residualFrictionAngle * StageFactors[s].Geosynthetic_ResidualFrictionAngleFactor; }
        }

        [DisplayPropertyAttribute("Residual Friction Angle", Unit.UnitType.ANGLE, nameof(ResidualFrictionAngle))]
        public double ResidualFrictionAngle
        {
            get => _residualFrictionAngle;
            set
            {
                if (!value.Equals(_residualFrictionAngle))
                {
                    double tmp = _residualFrictionAngle;
                    _residualFrictionAngle = value;
                    this.RaisePropertyChanged("ResidualFrictionAngle", tmp, value);
                }
            }
        }



        public double KAtStage(Stage s, StageFactors.StageDictionary<InterfaceStageFactors> StageFactors, bool is_stage_prop_on)
        {
            // K has no unit in its display attribute and is left out of ConvertToUnit, so unit
            // changes never alter it.
            if (!IsStaged(s, StageFactors, is_stage_prop_on)) { return _k; } else { return _k * StageFactors[s].Geosynthetic_KFactor; }
        }

        [DisplayPropertyAttribute("K", "K")]
        public double K
        {
            get => _k;
            set
            {
                if (!value.Equals(_k))
                {
                    double tmp = _k;
                    _k = value;
                    this.RaisePropertyChanged("K", tmp, value);
                }
            }
        }

        public bool HasDeltaPr
        {
            get => _hasDeltaPr;
            set
            {
                if (!value.Equals(_hasDeltaPr))
                {
                    bool tmp = _hasDeltaPr;
                    _hasDeltaPr = value;
                    this.RaisePropertyChanged("HasDeltaPr", tmp, value);
                }
            }
        }

        public double DeltaPrAtStage(Stage s, StageFactors.StageDictionary<InterfaceStageFactors> StageFactors, bool is_stage_prop_on)
        {
            // Returns the staged value even when HasDeltaPr is false; callers must check the flag
            // themselves.
            if (!IsStaged(s, StageFactors, is_stage_prop_on)) { return _deltaPr; } else { return _deltaPr * StageFactors[s].Geosynthetic_DeltaPrFactor; }
        }

        [DisplayPropertyAttribute("Delta Pr", "DeltaPr")]
        public double DeltaPr
        {
            get => _deltaPr;
            set
            {
                if (!value.Equals(_deltaPr))
                {
                    double tmp = _deltaPr;
                    _deltaPr = value;
                    this.RaisePropertyChanged("DeltaPr", tmp, value);
                }
            }
        }

        [DisplayPropertyAttribute("Has Work Softening", "HasWorkSoftening")]
        public bool HasWorkSoftening
        {
            get => _hasWorkSoftening;
            set
            {
                if (!value.Equals(_hasWorkSoftening))
                {
                    bool tmp = _hasWorkSoftening;
                    _hasWorkSoftening = value;
                    this.RaisePropertyChanged("hasWorkSoftening", tmp, value);
                }
            }
        }



        public double NormalStiffnessAtStage(Stage s, StageFactors.StageDictionary<InterfaceStageFactors> StageFactors, bool is_stage_prop_on)
        {
            // Stiffness is scaled linearly: 100000 with a factor of 0.1 gives 10000 at that stage.
            if (!IsStaged(s, StageFactors, is_stage_prop_on)) { return _normalStiffness; } else { return _normalStiffness * StageFactors[s].Geosynthetic_NormalStiffness; }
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
            if (!IsStaged(s, StageFactors, is_stage_prop_on)) { return _shearStiffness; } else { return _shearStiffness * StageFactors[s].Geosynthetic_ShearStiffness; }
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

        /// <summary>
        /// A change of interface type needs no adjustment of these fields, so the override does
        /// nothing.
        /// </summary>
        protected override void OnInterfaceTypeChange()
        {
        }

        /// <summary>
        /// Copies the backing fields directly, so the copy raises no change events; the Stage
        /// reference is shared, not duplicated.
        /// </summary>
        public override Interface clone()
        {
            GeosyntheticHyperbolicInterface i = new GeosyntheticHyperbolicInterface();
            i._slipStage = _slipStage;
            i._peakAdhesion = _peakAdhesion;
            i._peakFrictionAngle = _peakFrictionAngle;
            i._residualAdhesion = _residualAdhesion;
            i._residualFrictionAngle = _residualFrictionAngle;
            i._k = _k;
            i._hasDeltaPr = _hasDeltaPr;
            i._deltaPr = _deltaPr;
            i._hasWorkSoftening = _hasWorkSoftening;
            i._normalStiffness = _normalStiffness;
            i._shearStiffness = _shearStiffness;
            i.ApplySSR = this.ApplySSR;
            return i;
        }

        /// <summary>
        /// The base defaults are applied first, then each setter below runs, so each value that
        /// differs raises its own change event.
        /// </summary>
        public override void restoreDefaults(Units units, IStagedProject proj)
        {
            base.restoreDefaults(units, proj);
            // Both adhesions default to zero converted into the current pressure unit; the angles,
            // K and DeltaPr are unitless defaults.
            this.PeakAdhesion = units.convert_pressure(0.0, 0);
            this.PeakFrictionAngle = 20.0;
            this.ResidualAdhesion = units.convert_pressure(0.0, 0);
            this.ResidualFrictionAngle = 10.0;
            this.K = 0.2;
            // DeltaPr still gets a default of 0.1 so that turning HasDeltaPr on later shows a
            // usable value.
            this.HasDeltaPr = false;
            this.DeltaPr = 0.1;
            this.HasWorkSoftening = false;
            // Default stiffnesses keep a ten-to-one ratio of normal to shear, both converted into
            // the current joint-stiffness unit.
            this.NormalStiffness = units.convert_joint_stiffness(100000.0, 0);
            this.ShearStiffness = units.convert_joint_stiffness(10000.0, 0);
            this.ApplySSR = true;
        }

        public override XObjectElement toXML(XObjectElement xInterfaces, XDocumentWithMetadata xDoc)
        {
            // A null slip stage is written as the UID of Stage.BEFORE_FIRST, so a saved file
            // always holds a stage UID.
            if (_slipStage == null) { xInterfaces.Item("SlipStage", Stage.BEFORE_FIRST.UID); }
            else { xInterfaces.Item("SlipStage", _slipStage.UID); }
            xInterfaces.Item("PeakAdhesion", _peakAdhesion);
            xInterfaces.Item("PeakFrictionAngle", _peakFrictionAngle);
            xInterfaces.Item("ResidualAdhesion", _residualAdhesion);
            xInterfaces.Item("ResidualFrictionAngle", _residualFrictionAngle);
            xInterfaces.Item("K", _k);
            xInterfaces.Item("HasDeltaPr", _hasDeltaPr);
            xInterfaces.Item("DeltaPr", _deltaPr);
            xInterfaces.Item("HasWorkSoftening", _hasWorkSoftening);
            xInterfaces.Item("NormalStiffness", _normalStiffness);
            xInterfaces.Item("ShearStiffness", _shearStiffness);
            xInterfaces.Item("ApplySSR", ApplySSR);

            return xInterfaces;
        }
        public override void fromXML(XObjectElement xInterfaces, XDocumentWithMetadata xDoc)
        {
            // The saved UID is looked up in the document's ArbitraryData, which must already hold
            // the project's stages; a missing key or empty string falls back to BEFORE_FIRST.
            String prop = xInterfaces.Item("SlipStage", "");
            // The as cast leaves _slipStage null if the stored object is not a Stage.
            if (xDoc.ArbitraryData.ContainsKey(prop)) { _slipStage = xDoc.ArbitraryData[prop] as Stage; }
            else { _slipStage = Stage.BEFORE_FIRST; }

            // Fields are set directly rather than through the setters, so loading raises no change
            // events.
            _peakAdhesion = xInterfaces.Item("PeakAdhesion", _peakAdhesion);
            _peakFrictionAngle = xInterfaces.Item("PeakFrictionAngle", _peakFrictionAngle);
            _residualAdhesion = xInterfaces.Item("ResidualAdhesion", _residualAdhesion);
            _residualFrictionAngle = xInterfaces.Item("ResidualFrictionAngle", _residualFrictionAngle);
            _k = xInterfaces.Item("K", _k);
            _hasDeltaPr = xInterfaces.Item("HasDeltaPr", _hasDeltaPr);
            _deltaPr = xInterfaces.Item("DeltaPr", _deltaPr);
            _hasWorkSoftening = xInterfaces.Item("HasWorkSoftening", _hasWorkSoftening);
            _normalStiffness = xInterfaces.Item("NormalStiffness", _normalStiffness);
            _shearStiffness = xInterfaces.Item("ShearStiffness", _shearStiffness);
            this.ApplySSR = xInterfaces.Item("ApplySSR", this.ApplySSR);
        }

        /// <summary>
        /// Only adhesion and stiffness carry units; friction angles, K and DeltaPr are left as they
        /// are. The setters are used, so each changed value raises an event.
        /// </summary>
        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            PeakAdhesion = Units.SpecialConversions(_peakAdhesion, oldUnit, newUnit, LORRAVIA.Unit.UnitType.PRESSURE, (int)LORRAVIA.Unit.UnitType.PRESSURE);
            ResidualAdhesion = Units.SpecialConversions(_residualAdhesion, oldUnit, newUnit, LORRAVIA.Unit.UnitType.PRESSURE, (int)LORRAVIA.Unit.UnitType.PRESSURE);
            NormalStiffness = Units.SpecialConversions(_normalStiffness, oldUnit, newUnit, LORRAVIA.Unit.UnitType.JOINT_STIFFNESS_PRESSURE_PER_LENGTH, 3);
            ShearStiffness = Units.SpecialConversions(_shearStiffness, oldUnit, newUnit, LORRAVIA.Unit.UnitType.JOINT_STIFFNESS_PRESSURE_PER_LENGTH, 3);
        }

        public override RFCPropertyTree buildTree(IStagedProject proj)
        {
            RFCPropertyTree prop = new RFCPropertyTree(this);
            prop.AddNodeToRoot("PeakAdhesion");
            prop.AddNodeToRoot("PeakFrictionAngle");
            prop.AddNodeToRoot("ResidualAdhesion");
            prop.AddNodeToRoot("ResidualFrictionAngle");
            prop.AddNodeToRoot("K");
            // The tree is built once per call, so toggling HasDeltaPr shows or hides DeltaPr only
            // after buildTree runs again.
            if (this.HasDeltaPr) { prop.AddNodeToRoot("DeltaPr"); }
            prop.AddNodeToRoot("HasWorkSoftening");

            // AddNodeToRoot returns the new node's index, which is used as the parent for the two
            // stiffness entries.
            int stiffness = prop.AddNodeToRoot("Stiffness");
            prop.AddNodeAsChild(stiffness, "NormalStiffness");
            prop.AddNodeAsChild(stiffness, "ShearStiffness");

            return prop;
        }
    }
}
