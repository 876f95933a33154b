/*
 * Holds the joint inputs of the BARTON_BANDIS interface type: JCS, JRC, residual friction angle, a
 * residual-strength flag, and normal and shear stiffness, together with the inherited slip stage
 * and ApplySSR flag. Each input has a property that stores the value and calls
 * RaisePropertyChanged with the old and new values. Each numeric input also has an AtStage method
 * that multiplies the stored value by a per-stage factor from an InterfaceStageFactors dictionary
 * when IsStaged says the stage applies. clone, restoreDefaults, toXML, fromXML, ConvertToUnit and
 * buildTree work over the same private fields, so a new input has to be added to each of them to
 * be copied, saved, converted and shown.
 */
using LORRAVIA.StageFactors;
#nullable disable
namespace LORRAVIA
{
    /// <summary>
    /// Returns InterfaceType.BARTON_BANDIS from Type, and reads the per-stage factors prefixed
    /// BartonBandis_ from InterfaceStageFactors.
    /// </summary>
    public class BartonBandisInterface : Interface
    {
        /// <summary>
        /// clone, toXML, fromXML and the AtStage methods read or write these backing fields
        /// directly, so writes made there raise no property-change notification.
        /// </summary>
        private double _jcs;
        private double _jrc;
        private double _FrictionAngleResidual;
        private bool _hasResidualStrength;
        private double _normalStiffness;
        private double _shearStiffness;

        public BartonBandisInterface()
        {
            // A new instance starts with ApplySSR true, the same value restoreDefaults sets; clone
            // then replaces it with the source's value.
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
                // A null value skips the equality test, so assigning null stores it and raises a
                // notification even when the slip stage was already null; an equal non-null stage
                // returns with no event.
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
                return InterfaceType.BARTON_BANDIS;
            }
        }

        public double JCSAtStage(
          Stage s,
          StageDictionary<InterfaceStageFactors> StageFactors,
          bool is_stage_prop_on)
        {
            // When IsStaged is false the stored JCS is returned unchanged; otherwise
            // StageFactors[s] supplies the JCS factor. For example, JCS 90 with a factor of 0.5
            // gives 45 at that stage, and the stored 90 is not altered.
            return !this.IsStaged(s, StageFactors, is_stage_prop_on) ? this._jcs : this._jcs * StageFactors[s].BartonBandis_JCSFactor;
        }

        [DisplayProperty("JCS", Unit.UnitType.PRESSURE, "JCS")]
        public double JCS
        {
            get
            {
                return this._jcs;
            }
            set
            {
                // double.Equals treats NaN as equal to NaN, so repeating any value, NaN included,
                // returns early with no notification; a different value is stored first and then
                // reported with the old one.
                if (value.Equals(this._jcs))
                    return;
                double jcs = this._jcs;
                this._jcs = value;
                this.RaisePropertyChanged(nameof(JCS), jcs, value, null);
            }
        }

        public double JRCAtStage(
          Stage s,
          StageDictionary<InterfaceStageFactors> StageFactors,
          bool is_stage_prop_on)
        {
            // JRC is scaled like JCS. For example, JRC 9 with a stage factor of 2 returns 18, and
            // unstaged calls return 9.
            return !this.IsStaged(s, StageFactors, is_stage_prop_on) ? this._jrc : this._jrc * StageFactors[s].BartonBandis_JRCFactor;
        }

        [DisplayProperty("JRC", "JRC")]
        public double JRC
        {
            get
            {
                return this._jrc;
            }
            set
            {
                if (value.Equals(this._jrc))
                    return;
                double jrc = this._jrc;
                this._jrc = value;
                this.RaisePropertyChanged(nameof(JRC), jrc, value, null);
            }
        }

        public double FrictionAngleResidualAtStage(
          Stage s,
          StageDictionary<InterfaceStageFactors> StageFactors,
          bool is_stage_prop_on)
        {
            // The angle itself is multiplied by the factor, so a residual friction angle of 28
            // with a factor of 0.5 returns 14 at that stage.
            return !this.IsStaged(s, StageFactors, is_stage_prop_on) ? this._FrictionAngleResidual : this._FrictionAngleResidual * StageFactors[s].BartonBandis_FrictionAngleResidual;
        }

        [DisplayProperty("Residual Friction Angle", Unit.UnitType.ANGLE, "FrictionAngleResidual")]
        public double FrictionAngleResidual
        {
            get
            {
                return this._FrictionAngleResidual;
            }
            set
            {
                if (value.Equals(this._FrictionAngleResidual))
                    return;
                double frictionAngleResidual = this._FrictionAngleResidual;
                this._FrictionAngleResidual = value;
                this.RaisePropertyChanged(nameof(FrictionAngleResidual), frictionAngleResidual, value, null);
            }
        }

        [DisplayProperty("Has Residual Strength", "HasResidualStrength")]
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

        public double NormalStiffnessAtStage(
          Stage s,
          StageDictionary<InterfaceStageFactors> StageFactors,
          bool is_stage_prop_on)
        {
            // The stored normal stiffness is multiplied by the BartonBandis_NormalStiffness factor
            // only when the stage is staged, so 100000 with a factor of 0.1 gives 10000.
            return !this.IsStaged(s, StageFactors, is_stage_prop_on) ? this._normalStiffness : this._normalStiffness * StageFactors[s].BartonBandis_NormalStiffness;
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
            // Shear stiffness follows the same rule with its own factor, so a stage can soften
            // shear without changing normal stiffness.
            return !this.IsStaged(s, StageFactors, is_stage_prop_on) ? this._shearStiffness : this._shearStiffness * StageFactors[s].BartonBandis_ShearStiffness;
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
            // Fields are copied through an object initializer, so the copy raises no
            // notifications. Stage is a reference type, so the copy points at the same slip-stage
            // object rather than a duplicate.
            return new BartonBandisInterface()
            {
                _slipStage = this._slipStage,
                _jcs = this._jcs,
                _jrc = this._jrc,
                _FrictionAngleResidual = this._FrictionAngleResidual,
                _hasResidualStrength = this._hasResidualStrength,
                _normalStiffness = this._normalStiffness,
                _shearStiffness = this._shearStiffness,
                ApplySSR = this.ApplySSR
            };
        }

        public override void restoreDefaults(Units units, IStagedProject proj)
        {
            // The base defaults run first. ApplySSR is set again at the end, so it is true
            // whatever the base call left.
            base.restoreDefaults(units, proj);
            // Each assignment goes through its setter, so every default that differs from the
            // current value raises a notification.
            this.JCS = units.convert_pressure(90.0, 0);
            this.JRC = 9.0;
            this.FrictionAngleResidual = 28.0;
            this.HasResidualStrength = false;
            // The default normal stiffness, 100000 before conversion, is ten times the default
            // shear stiffness, 10000.
            this.NormalStiffness = units.convert_joint_stiffness(100000.0, 0);
            this.ShearStiffness = units.convert_joint_stiffness(10000.0, 0);
            this.ApplySSR = true;
        }

        public override XObjectElement toXML(
          XObjectElement xInterfaces,
          XDocumentWithMetadata xDoc)
        {
            // A null slip stage is saved as the UID of Stage.BEFORE_FIRST, so after a reload the
            // slip stage reads as BEFORE_FIRST instead of null.
            if (this._slipStage == null)
                xInterfaces.Item("SlipStage", Stage.BEFORE_FIRST.UID);
            else
                xInterfaces.Item("SlipStage", this._slipStage.UID);
            xInterfaces.Item("JCS", this._jcs);
            xInterfaces.Item("JRC", this._jrc);
            xInterfaces.Item("FrictionAngleResidual", this._FrictionAngleResidual);
            xInterfaces.Item("HasResidualStrength", this._hasResidualStrength);
            xInterfaces.Item("NormalStiffness", this._normalStiffness);
            xInterfaces.Item("ShearStiffness", this._shearStiffness);
            xInterfaces.Item("ApplySSR", this.ApplySSR);
            return xInterfaces;
        }

        public override void fromXML(XObjectElement xInterfaces, XDocumentWithMetadata xDoc)
        {
            string uid = xInterfaces.Item("SlipStage", "");
            // The saved UID is looked up in xDoc.ArbitraryData, so the stages must be registered
            // there before interfaces are read. A UID that is not a key gives BEFORE_FIRST, and an
            // entry that is not a Stage gives null through the as cast.
            this._slipStage = !xDoc.ArbitraryData.ContainsKey(uid) ? Stage.BEFORE_FIRST : xDoc.ArbitraryData[uid] as Stage;
            // Each read passes the field's current value as the second argument, and the results
            // go straight into the fields, so loading raises no notifications for these inputs.
            this._jcs = xInterfaces.Item("JCS", this._jcs);
            this._jrc = xInterfaces.Item("JRC", this._jrc);
            this._FrictionAngleResidual = xInterfaces.Item("FrictionAngleResidual", this._FrictionAngleResidual);
            this._hasResidualStrength = xInterfaces.Item("HasResidualStrength", this._hasResidualStrength);
            this._normalStiffness = xInterfaces.Item("NormalStiffness", this._normalStiffness);
            this._shearStiffness = xInterfaces.Item("ShearStiffness", this._shearStiffness);
            // ApplySSR is the one value here assigned through a property rather than a field.
            this.ApplySSR = xInterfaces.Item("ApplySSR", this.ApplySSR);
        }

        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            // JCS is converted as a pressure, matching its defaults in restoreDefaults.
            // FrictionAngleResidual is passed through the ANGLE conversion.
            this.JCS = Units.SpecialConversions(this._jcs, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
            this.FrictionAngleResidual = Units.SpecialConversions(this._FrictionAngleResidual, oldUnit, newUnit, Unit.UnitType.ANGLE, 3);
            // Both stiffnesses are converted with the joint-stiffness unit type. Each result
            // passes through its setter, so a changed value notifies. JRC and HasResidualStrength
            // are not converted.
            this.NormalStiffness = Units.SpecialConversions(this._normalStiffness, oldUnit, newUnit, Unit.UnitType.JOINT_STIFFNESS_PRESSURE_PER_LENGTH, 3);
            this.ShearStiffness = Units.SpecialConversions(this._shearStiffness, oldUnit, newUnit, Unit.UnitType.JOINT_STIFFNESS_PRESSURE_PER_LENGTH, 3);
        }

        public override RFCPropertyTree buildTree(IStagedProject proj)
        {
            // Node names are property names and match the last DisplayProperty argument of each
            // property. FrictionAngleResidual is listed whether or not HasResidualStrength is set.
            RFCPropertyTree rfcPropertyTree = new RFCPropertyTree(this);
            rfcPropertyTree.AddNodeToRoot("JCS", eRFCPropertyTreeFilters.NONE);
            rfcPropertyTree.AddNodeToRoot("JRC", eRFCPropertyTreeFilters.NONE);
            rfcPropertyTree.AddNodeToRoot("FrictionAngleResidual", eRFCPropertyTreeFilters.NONE);
            rfcPropertyTree.AddNodeToRoot("HasResidualStrength", eRFCPropertyTreeFilters.NONE);
            // AddNodeToRoot returns the key of the Stiffness group node, and that key is used as
            // the parent for the two stiffness nodes below.
            int parentKey = rfcPropertyTree.AddNodeToRoot("Stiffness", eRFCPropertyTreeFilters.NONE);
            rfcPropertyTree.AddNodeAsChild(parentKey, "NormalStiffness", eRFCPropertyTreeFilters.NONE);
            rfcPropertyTree.AddNodeAsChild(parentKey, "ShearStiffness", eRFCPropertyTreeFilters.NONE);
            return rfcPropertyTree;
        }
    }
}
