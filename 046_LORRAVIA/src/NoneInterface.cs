/*
 * Holds only normal and shear stiffness for the NONE interface type. Each has a notifying property
 * and an AtStage method that multiplies it by its None_ factor from InterfaceStageFactors when
 * IsStaged says the stage applies. The slip stage always reads as null, and values assigned to it
 * are discarded. clone, restoreDefaults, toXML, fromXML, ConvertToUnit and buildTree all cover
 * just these two fields.
 */
using LORRAVIA.StageFactors;
#nullable disable
namespace LORRAVIA
{
    public class NoneInterface : Interface
    {
        private double _normalStiffness;
        private double _shearStiffness;

        public override InterfaceType Type
        {
            get
            {
                return InterfaceType.NONE;
            }
        }

        public double NormalStiffnessAtStage(
          Stage s,
          StageDictionary<InterfaceStageFactors> StageFactors,
          bool is_stage_prop_on)
        {
            // Unstaged calls return the stored normal stiffness. Staged calls multiply it by
            // None_NormalStiffness, so 100000 with a factor of 0.5 gives 50000.
            return !this.IsStaged(s, StageFactors, is_stage_prop_on) ? this._normalStiffness : this._normalStiffness * StageFactors[s].None_NormalStiffness;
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

        public override Stage SlipStage
        {
            get
            {
                // The getter always returns null and the setter ignores its value, so this type
                // never holds a slip stage and never raises a notification for one.
                return null;
            }
            set
            {
            }
        }

        public double ShearStiffnessAtStage(
          Stage s,
          StageDictionary<InterfaceStageFactors> StageFactors,
          bool is_stage_prop_on)
        {
            // Shear stiffness is scaled by None_ShearStiffness only when the stage is staged;
            // otherwise the stored value is returned.
            return !this.IsStaged(s, StageFactors, is_stage_prop_on) ? this._shearStiffness : this._shearStiffness * StageFactors[s].None_ShearStiffness;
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
            // Only the two stiffness fields are copied, through an object initializer, so the copy
            // raises no notifications.
            return new NoneInterface()
            {
                _normalStiffness = this._normalStiffness,
                _shearStiffness = this._shearStiffness
            };
        }

        public override void restoreDefaults(Units units, IStagedProject proj)
        {
            base.restoreDefaults(units, proj);
            // Setters are used here, so each stiffness that differs from the current value
            // notifies. The normal default of 100000 is ten times the shear default of 10000
            // before conversion.
            this.NormalStiffness = units.convert_joint_stiffness(100000.0, 0);
            this.ShearStiffness = units.convert_joint_stiffness(10000.0, 0);
        }

        public override XObjectElement toXML(
          XObjectElement xInterfaces,
          XDocumentWithMetadata xDoc)
        {
            // Only the two stiffness values are written, under the same item names used by the
            // other interface types.
            xInterfaces.Item("NormalStiffness", this._normalStiffness);
            xInterfaces.Item("ShearStiffness", this._shearStiffness);
            return xInterfaces;
        }

        public override void fromXML(XObjectElement xInterfaces, XDocumentWithMetadata xDoc)
        {
            // Each read passes the current field as its second argument and writes the field
            // directly, so loading raises no notifications.
            this._normalStiffness = xInterfaces.Item("NormalStiffness", this._normalStiffness);
            this._shearStiffness = xInterfaces.Item("ShearStiffness", this._shearStiffness);
        }

        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            // Both stiffnesses are converted as joint stiffness, the unit of their defaults, with
            // argument 3, the same call used for stiffness in the other interface models.
            this.NormalStiffness = Units.SpecialConversions(this._normalStiffness, oldUnit, newUnit, Unit.UnitType.JOINT_STIFFNESS_PRESSURE_PER_LENGTH, 3);
            this.ShearStiffness = Units.SpecialConversions(this._shearStiffness, oldUnit, newUnit, Unit.UnitType.JOINT_STIFFNESS_PRESSURE_PER_LENGTH, 3);
        }

        public override RFCPropertyTree buildTree(IStagedProject proj)
        {
            RFCPropertyTree rfcPropertyTree = new RFCPropertyTree(this);
            // A single Stiffness group is added at the root, and its returned key is the parent of
            // both stiffness nodes.
            int parentKey = rfcPropertyTree.AddNodeToRoot("Stiffness", eRFCPropertyTreeFilters.NONE);
            rfcPropertyTree.AddNodeAsChild(parentKey, "NormalStiffness", eRFCPropertyTreeFilters.NONE);
            rfcPropertyTree.AddNodeAsChild(parentKey, "ShearStiffness", eRFCPropertyTreeFilters.NONE);
            return rfcPropertyTree;
        }
    }
}
