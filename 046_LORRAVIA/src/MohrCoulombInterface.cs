/*
 * Holds the joint inputs of the MOHR_COULOMB interface type: peak tensile strength, cohesion,
 * friction and dilation angles; a residual-strength flag with residual tensile strength, friction
 * angle and cohesion; a directional flag; and normal and shear stiffness. Each input has a
 * property that stores the value and calls RaisePropertyChanged with old and new values. Each
 * numeric input has an AtStage method that multiplies the stored value by its MohrCoulomb_ factor
 * from InterfaceStageFactors when IsStaged says the stage applies. clone, restoreDefaults, toXML,
 * fromXML, ConvertToUnit and buildTree share the same private fields. buildTree shows the residual
 * inputs only while HasResidualStrength is true.
 */
using LORRAVIA.StageFactors;
#nullable disable
namespace LORRAVIA
{
    /// <summary>
    /// Returns InterfaceType.MOHR_COULOMB from Type. Its stage factors are the MohrCoulomb_ members
    /// of InterfaceStageFactors.
    /// </summary>
    public class MohrCoulombInterface : Interface
    {
        /// <summary>
        /// These backing fields are written directly by restoreDefaults (strengths and flags) and
        /// fromXML, so those writes raise no property-change notifications.
        /// </summary>
        private double _tensileStrength;
        private double _peakCohesion;
        private double _peakFrictionAngle;
        private double _dilationAngle;
        private bool _hasResidualStrength;
        private double _tensileStrengthResidual;
        private double _frictionAngleResidual;
        private double _cohesionResidual;
        private bool _isDirectional;
        private double _normalStiffness;
        private double _shearStiffness;

        public MohrCoulombInterface()
        {
            // A new instance starts with ApplySSR true, matching restoreDefaults; clone overwrites
            // it with the source's value.
            this.ApplySSR = true;
        }

        public override Stage SlipStage
        {
            get
            {
                return this._slipStage;
            }
            set
            {
                // Null always passes this test and is stored with a notification, even when the
                // slip stage was already null. An equal non-null stage returns early.
                if (value != null && value.Equals((object)this._slipStage))
                    return;
                Stage slipStage = this._slipStage;
                this._slipStage = value;
                this.RaisePropertyChanged(nameof(SlipStage), slipStage, value, null);
            }
        }

        public override InterfaceType Type
        {
            get
            {
                return InterfaceType.MOHR_COULOMB;
            }
        }

        public double TensileStrengthAtStage(
          Stage s,
          StageDictionary<InterfaceStageFactors> StageFactors,
          bool is_stage_prop_on)
        {
            // The stored tensile strength is returned unscaled when IsStaged is false. Otherwise
            // it is multiplied by the stage's factor, so 2.0 with a factor of 0.25 gives 0.5.
            return !this.IsStaged(s, StageFactors, is_stage_prop_on) ? this._tensileStrength : this._tensileStrength * StageFactors[s].MohrCoulomb_TensileStrengthFactor;
        }

        [DisplayProperty("Tensile Strength", Unit.UnitType.PRESSURE, "TensileStrength")]
        public double TensileStrength
        {
            get
            {
                return this._tensileStrength;
            }
            set
            {
                // double.Equals also treats NaN as equal to NaN, so reassigning the current value,
                // NaN included, raises no notification.
                if (value.Equals(this._tensileStrength))
                    return;
                double tensileStrength = this._tensileStrength;
                this._tensileStrength = value;
                this.RaisePropertyChanged(nameof(TensileStrength), tensileStrength, value, null);
            }
        }

        public double PeakCohesionAtStage(
          Stage s,
          StageDictionary<InterfaceStageFactors> StageFactors,
          bool is_stage_prop_on)
        {
            // Cohesion scales the same way. A stored 0, the restoreDefaults value before
            // conversion, stays 0 under any stage factor.
            return !this.IsStaged(s, StageFactors, is_stage_prop_on) ? this._peakCohesion : this._peakCohesion * StageFactors[s].MohrCoulomb_PeakCohesionFactor;
        }

        [DisplayProperty("Peak Cohesion", Unit.UnitType.PRESSURE, "PeakCohesion")]
        public double PeakCohesion
        {
            get
            {
                return this._peakCohesion;
            }
            set
            {
                if (value.Equals(this._peakCohesion))
                    return;
                double peakCohesion = this._peakCohesion;
                this._peakCohesion = value;
                this.RaisePropertyChanged(nameof(PeakCohesion), peakCohesion, value, null);
            }
        }

        public double PeakFrictionAngleAtStage(
          Stage s,
          StageDictionary<InterfaceStageFactors> StageFactors,
          bool is_stage_prop_on)
        {
            // The peak friction angle is multiplied directly, so the default 35 with a factor of
            // 0.8 gives 28 at that stage.
            return !this.IsStaged(s, StageFactors, is_stage_prop_on) ? this._peakFrictionAngle : this._peakFrictionAngle * StageFactors[s].MohrCoulomb_PeakFrictionAngleFactor;
        }

        [DisplayProperty("Peak Friction Angle", Unit.UnitType.ANGLE, "PeakFrictionAngle")]
        public double PeakFrictionAngle
        {
            get
            {
                return this._peakFrictionAngle;
            }
            set
            {
                if (value.Equals(this._peakFrictionAngle))
                    return;
                double peakFrictionAngle = this._peakFrictionAngle;
                this._peakFrictionAngle = value;
                this.RaisePropertyChanged(nameof(PeakFrictionAngle), peakFrictionAngle, value, null);
            }
        }

        public double DilationAngleAtStage(
          Stage s,
          StageDictionary<InterfaceStageFactors> StageFactors,
          bool is_stage_prop_on)
        {
            // The default dilation angle of 0 gives 0 at every stage, whatever the factor.
            return !this.IsStaged(s, StageFactors, is_stage_prop_on) ? this._dilationAngle : this._dilationAngle * StageFactors[s].MohrCoulomb_DilationAngleFactor;
        }

        [DisplayProperty("Dilation Angle", Unit.UnitType.ANGLE, "DilationAngle")]
        public double DilationAngle
        {
            get
            {
                return this._dilationAngle;
            }
            set
            {
                if (value.Equals(this._dilationAngle))
                    return;
                double dilationAngle = this._dilationAngle;
                this._dilationAngle = value;
                this.RaisePropertyChanged(nameof(DilationAngle), dilationAngle, value, null);
            }
        }

        /// <summary>
        /// Unlike the other inputs, this flag has no DisplayProperty attribute. buildTree reads it
        /// to decide whether the three residual nodes are added.
        /// </summary>
        public bool HasResidualStrength
        {
            get
            {
                return this._hasResidualStrength;
            }
            set
            {
                if (value.Equals(this._hasResidualStrength))
                    return;
                bool hasResidualStrength = this._hasResidualStrength;
                this._hasResidualStrength = value;
                this.RaisePropertyChanged(nameof(HasResidualStrength), hasResidualStrength, value, null);
            }
        }

        public double TensileStrengthResidualAtStage(
          Stage s,
          StageDictionary<InterfaceStageFactors> StageFactors,
          bool is_stage_prop_on)
        {
            // Residual tensile strength uses its own factor,
            // MohrCoulomb_ResidualTensileStrengthFactor, separate from the peak tensile factor, so
            // peak and residual can be staged independently.
            return !this.IsStaged(s, StageFactors, is_stage_prop_on) ? this._tensileStrengthResidual : this._tensileStrengthResidual * StageFactors[s].MohrCoulomb_ResidualTensileStrengthFactor;
        }

        [DisplayProperty("Residual Tensile Strength", Unit.UnitType.PRESSURE, "TensileStrengthResidual")]
        public double TensileStrengthResidual
        {
            get
            {
                return this._tensileStrengthResidual;
            }
            set
            {
                if (value.Equals(this._tensileStrengthResidual))
                    return;
                double strengthResidual = this._tensileStrengthResidual;
                this._tensileStrengthResidual = value;
                this.RaisePropertyChanged(nameof(TensileStrengthResidual), strengthResidual, value, null);
            }
        }

        public double FrictionAngleResidualAtStage(
          Stage s,
          StageDictionary<InterfaceStageFactors> StageFactors,
          bool is_stage_prop_on)
        {
            // The residual friction angle is scaled by its own residual factor, so 30 with a
            // factor of 0.5 gives 15. The stored 30 is unchanged.
            return !this.IsStaged(s, StageFactors, is_stage_prop_on) ? this._frictionAngleResidual : this._frictionAngleResidual * StageFactors[s].MohrCoulomb_ResidualFrictionAngleFactor;
        }

        /// <summary>
        /// This property is labelled with the ANGLE unit type, like PeakFrictionAngle.
        /// </summary>
        [DisplayProperty("Residual Friction Angle", Unit.UnitType.ANGLE, "FrictionAngleResidual")]
        public double FrictionAngleResidual
        {
            get
            {
                return this._frictionAngleResidual;
            }
            set
            {
                if (value.Equals(this._frictionAngleResidual))
                    return;
                double angleResidual = this._frictionAngleResidual;
                this._frictionAngleResidual = value;
                this.RaisePropertyChanged(nameof(FrictionAngleResidual), angleResidual, value, null);
            }
        }

        public double CohesionResidualAtStage(
          Stage s,
          StageDictionary<InterfaceStageFactors> StageFactors,
          bool is_stage_prop_on)
        {
            // Residual cohesion is scaled by MohrCoulomb_ResidualCohesionFactor when staged and
            // returned as stored otherwise.
            return !this.IsStaged(s, StageFactors, is_stage_prop_on) ? this._cohesionResidual : this._cohesionResidual * StageFactors[s].MohrCoulomb_ResidualCohesionFactor;
        }

        [DisplayProperty("Residual Cohesion", Unit.UnitType.PRESSURE, "CohesionResidual")]
        public double CohesionResidual
        {
            get
            {
                return this._cohesionResidual;
            }
            set
            {
                if (value.Equals(this._cohesionResidual))
                    return;
                double cohesionResidual = this._cohesionResidual;
                this._cohesionResidual = value;
                this.RaisePropertyChanged(nameof(CohesionResidual), cohesionResidual, value, null);
            }
        }

        /// <summary>
        /// A plain boolean with no stage variant. It is copied, saved, loaded and shown in the
        /// tree, and ConvertToUnit leaves it as it is.
        /// </summary>
        [DisplayProperty("Is Directional", "IsDirectional")]
        public bool IsDirectional
        {
            get
            {
                return this._isDirectional;
            }
            set
            {
                if (value.Equals(this._isDirectional))
                    return;
                bool isDirectional = this._isDirectional;
                this._isDirectional = value;
                this.RaisePropertyChanged(nameof(IsDirectional), isDirectional, value, null);
            }
        }

        public double NormalStiffnessAtStage(
          Stage s,
          StageDictionary<InterfaceStageFactors> StageFactors,
          bool is_stage_prop_on)
        {
            // Normal stiffness is scaled by MohrCoulomb_NormalStiffness only when staged, so
            // 100000 with a factor of 0.1 gives 10000.
            return !this.IsStaged(s, StageFactors, is_stage_prop_on) ? this._normalStiffness : this._normalStiffness * StageFactors[s].MohrCoulomb_NormalStiffness;
        }

        [DisplayProperty("Normal Stiffness", Unit.UnitType.STIFFNESS, "NormalStiffness")]
        public double NormalStiffness
        {
            get
            {
                return this._normalStiffness;
            }
            set
            {
                if (value.Equals(this._normalStiffness))
                    return;
                double normalStiffness = this._normalStiffness;
                this._normalStiffness = value;
                this.RaisePropertyChanged(nameof(NormalStiffness), normalStiffness, value, null);
            }
        }

        public double ShearStiffnessAtStage(
          Stage s,
          StageDictionary<InterfaceStageFactors> StageFactors,
          bool is_stage_prop_on)
        {
            // Shear stiffness uses MohrCoulomb_ShearStiffness, so it can change by stage
            // independently of normal stiffness.
            return !this.IsStaged(s, StageFactors, is_stage_prop_on) ? this._shearStiffness : this._shearStiffness * StageFactors[s].MohrCoulomb_ShearStiffness;
        }

        [DisplayProperty("Shear Stiffness", Unit.UnitType.STIFFNESS, "ShearStiffness")]
        public double ShearStiffness
        {
            get
            {
                return this._shearStiffness;
            }
            set
            {
                if (value.Equals(this._shearStiffness))
                    return;
                double shearStiffness = this._shearStiffness;
                this._shearStiffness = value;
                this.RaisePropertyChanged(nameof(ShearStiffness), shearStiffness, value, null);
            }
        }

        protected override void OnInterfaceTypeChange()
        {
        }

        public override Interface clone()
        {
            // The strength inputs and flags are copied through the new object's setters. Its
            // fields start at 0 or false, so only values that differ from those raise
            // notifications on the copy.
            MohrCoulombInterface coulombInterface = new MohrCoulombInterface();
            // When the source slip stage is null, the setter's null path stores null and notifies.
            // A non-null stage is shared by reference, not duplicated.
            coulombInterface.SlipStage = this.SlipStage;
            coulombInterface.TensileStrength = this.TensileStrength;
            coulombInterface.PeakCohesion = this.PeakCohesion;
            coulombInterface.PeakFrictionAngle = this.PeakFrictionAngle;
            coulombInterface.DilationAngle = this.DilationAngle;
            coulombInterface.HasResidualStrength = this.HasResidualStrength;
            coulombInterface.TensileStrengthResidual = this.TensileStrengthResidual;
            coulombInterface.FrictionAngleResidual = this.FrictionAngleResidual;
            coulombInterface.CohesionResidual = this.CohesionResidual;
            coulombInterface.IsDirectional = this.IsDirectional;
            // The two stiffnesses are copied by field, so unlike the lines above they raise no
            // notification on the copy.
            coulombInterface._normalStiffness = this._normalStiffness;
            coulombInterface._shearStiffness = this._shearStiffness;
            coulombInterface.ApplySSR = this.ApplySSR;
            return coulombInterface;
        }

        public override void restoreDefaults(Units units, IStagedProject proj)
        {
            base.restoreDefaults(units, proj);
            // Strength, angle and flag defaults are written straight to the fields, so they raise
            // no notifications. Only the two stiffness setters below can notify.
            this._tensileStrength = units.convert_pressure(0.0, 1);
            this._peakCohesion = units.convert_pressure(0.0, 1);
            // The default peak friction angle is 35, while the residual friction angle defaults to
            // 0 and HasResidualStrength to false.
            this._peakFrictionAngle = 35.0;
            this._dilationAngle = 0.0;
            this._hasResidualStrength = false;
            this._tensileStrengthResidual = units.convert_pressure(0.0, 1);
            this._frictionAngleResidual = 0.0;
            this._cohesionResidual = units.convert_pressure(0.0, 1);
            this._isDirectional = false;
            // As in the other interface types, the default normal stiffness of 100000 is ten times
            // the default shear stiffness of 10000 before conversion.
            this.NormalStiffness = units.convert_joint_stiffness(100000.0, 0);
            this.ShearStiffness = units.convert_joint_stiffness(10000.0, 0);
            // ApplySSR is reset after the base defaults run, so it ends up true whatever the base
            // call set.
            this.ApplySSR = true;
        }

        public override XObjectElement toXML(
          XObjectElement xInterfaces,
          XDocumentWithMetadata xDoc)
        {
            // A null slip stage is written as the UID of Stage.BEFORE_FIRST, so reloading gives
            // BEFORE_FIRST, not null.
            if (this._slipStage == null)
                xInterfaces.Item("SlipStage", Stage.BEFORE_FIRST.UID);
            else
                xInterfaces.Item("SlipStage", this._slipStage.UID);
            xInterfaces.Item("TensileStrength", this._tensileStrength);
            xInterfaces.Item("PeakCohesion", this._peakCohesion);
            xInterfaces.Item("PeakFrictionAngle", this._peakFrictionAngle);
            xInterfaces.Item("DilationAngle", this._dilationAngle);
            xInterfaces.Item("HasResidualStrength", this._hasResidualStrength);
            xInterfaces.Item("TensileStrengthResidual", this._tensileStrengthResidual);
            xInterfaces.Item("FrictionAngleResidual", this._frictionAngleResidual);
            xInterfaces.Item("CohesionResidual", this._cohesionResidual);
            xInterfaces.Item("IsDirectional", this._isDirectional);
            xInterfaces.Item("NormalStiffness", this._normalStiffness);
            xInterfaces.Item("ShearStiffness", this._shearStiffness);
            xInterfaces.Item("ApplySSR", this.ApplySSR);
            return xInterfaces;
        }

        public override void fromXML(XObjectElement xInterfaces, XDocumentWithMetadata xDoc)
        {
            string uid = xInterfaces.Item("SlipStage", "");
            // The UID is resolved through xDoc.ArbitraryData, so stages must be registered there
            // before this runs. An unknown UID gives BEFORE_FIRST, and an entry that is not a
            // Stage becomes null through the as cast.
            this._slipStage = !xDoc.ArbitraryData.ContainsKey(uid) ? Stage.BEFORE_FIRST : xDoc.ArbitraryData[uid] as Stage;
            // Each read passes the field's current value as its second argument. Results go
            // straight into the fields, so loading raises no notifications.
            this._tensileStrength = xInterfaces.Item("TensileStrength", this._tensileStrength);
            this._peakCohesion = xInterfaces.Item("PeakCohesion", this._peakCohesion);
            this._peakFrictionAngle = xInterfaces.Item("PeakFrictionAngle", this._peakFrictionAngle);
            this._dilationAngle = xInterfaces.Item("DilationAngle", this._dilationAngle);
            this._hasResidualStrength = xInterfaces.Item("HasResidualStrength", this._hasResidualStrength);
            this._tensileStrengthResidual = xInterfaces.Item("TensileStrengthResidual", this._tensileStrengthResidual);
            this._frictionAngleResidual = xInterfaces.Item("FrictionAngleResidual", this._frictionAngleResidual);
            this._cohesionResidual = xInterfaces.Item("CohesionResidual", this._cohesionResidual);
            this._isDirectional = xInterfaces.Item("IsDirectional", this._isDirectional);
            this._normalStiffness = xInterfaces.Item("NormalStiffness", this._normalStiffness);
            this._shearStiffness = xInterfaces.Item("ShearStiffness", this._shearStiffness);
            // ApplySSR is the one value loaded through a property rather than a field.
            this.ApplySSR = xInterfaces.Item("ApplySSR", this.ApplySSR);
        }

        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            // Every strength here is converted as PRESSURE and each stiffness as a joint
            // stiffness, with argument 3. The angle fields are left as they are;
            // FrictionAngleResidual goes through the ANGLE conversion, which keeps its value.
            this.TensileStrength = Units.SpecialConversions(this._tensileStrength, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
            // Each converted value is read from the field before its setter writes the result, so
            // any value that changes raises a notification. PeakFrictionAngle, DilationAngle and
            // the two flags are not passed through any conversion.
            this.PeakCohesion = Units.SpecialConversions(this._peakCohesion, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
            this.TensileStrengthResidual = Units.SpecialConversions(this._tensileStrengthResidual, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
            this.FrictionAngleResidual = Units.SpecialConversions(this._frictionAngleResidual, oldUnit, newUnit, Unit.UnitType.ANGLE, 3);
            this.CohesionResidual = Units.SpecialConversions(this._cohesionResidual, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
            this.NormalStiffness = Units.SpecialConversions(this._normalStiffness, oldUnit, newUnit, Unit.UnitType.JOINT_STIFFNESS_PRESSURE_PER_LENGTH, 3);
            this.ShearStiffness = Units.SpecialConversions(this._shearStiffness, oldUnit, newUnit, Unit.UnitType.JOINT_STIFFNESS_PRESSURE_PER_LENGTH, 3);
        }

        public override RFCPropertyTree buildTree(IStagedProject proj)
        {
            // Node names are property names, matching the last DisplayProperty argument. The tree
            // reflects HasResidualStrength only as it stands at this call.
            RFCPropertyTree rfcPropertyTree = new RFCPropertyTree(this);
            rfcPropertyTree.AddNodeToRoot("TensileStrength", eRFCPropertyTreeFilters.NONE);
            rfcPropertyTree.AddNodeToRoot("PeakCohesion", eRFCPropertyTreeFilters.NONE);
            rfcPropertyTree.AddNodeToRoot("PeakFrictionAngle", eRFCPropertyTreeFilters.NONE);
            rfcPropertyTree.AddNodeToRoot("DilationAngle", eRFCPropertyTreeFilters.NONE);
            // With HasResidualStrength false, the three residual inputs are left out of the tree
            // but are still stored, copied, saved and converted. Turning the flag on shows their
            // kept values once the tree is rebuilt.
            if (this.HasResidualStrength)
            {
                rfcPropertyTree.AddNodeToRoot("TensileStrengthResidual", eRFCPropertyTreeFilters.NONE);
                rfcPropertyTree.AddNodeToRoot("FrictionAngleResidual", eRFCPropertyTreeFilters.NONE);
                rfcPropertyTree.AddNodeToRoot("CohesionResidual", eRFCPropertyTreeFilters.NONE);
            }
            rfcPropertyTree.AddNodeToRoot("IsDirectional", eRFCPropertyTreeFilters.NONE);
            // The key returned for the Stiffness group node is the parent passed to
            // AddNodeAsChild, which nests both stiffnesses under it.
            int parentKey = rfcPropertyTree.AddNodeToRoot("Stiffness", eRFCPropertyTreeFilters.NONE);
            rfcPropertyTree.AddNodeAsChild(parentKey, "NormalStiffness", eRFCPropertyTreeFilters.NONE);
            rfcPropertyTree.AddNodeAsChild(parentKey, "ShearStiffness", eRFCPropertyTreeFilters.NONE);
            return rfcPropertyTree;
        }
    }
}
