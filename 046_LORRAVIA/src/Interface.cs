/*
 * Abstract base for one slip-criterion variant of a joint interface. Subclasses supply cloning,
 * XML round-tripping, unit conversion and property-tree building. The base holds the slip stage,
 * the SSR switch and a shared staging test.
 */
using System;
using LORRAVIA.Unit;
using LORRAVIA.StageFactors;

namespace LORRAVIA
{
    public abstract class Interface : PropertyChangedRaiser, IXMLConvertible, IRFCProperty
    {
        protected abstract void OnInterfaceTypeChange();

        public abstract Interface clone();

        public abstract XObjectElement toXML(XObjectElement xInterfaces, XDocumentWithMetadata xDoc);
        public abstract void fromXML(XObjectElement xInterfaces, XDocumentWithMetadata xDoc);
        public abstract void ConvertToUnit(Units oldUnit, Units newUnit);
        public abstract RFCPropertyTree buildTree(IStagedProject proj);

        /// <summary>
        /// The base reports true and discards any assignment, so a subclass must override both
        /// accessors to make the flag settable.
        /// </summary>
        public virtual bool IsDefineParameter { get { return true; } set { } }

        protected Stage _slipStage;
        public virtual Stage SlipStage { get; set; }

        protected bool _isDefineParameter;

        public virtual InterfaceType Type { get; }

        public bool ApplySSR { get; set; }


        public virtual void restoreDefaults(Units units, IStagedProject proj)
        {
            // A null project, a null stage list or zero stages all make the null-conditional
            // comparison false, so the slip stage falls back to Stage.BEFORE_FIRST.
            SlipStage = proj?.Stages?.Count > 0 ? proj.Stages[0] : Stage.BEFORE_FIRST;
        }

        protected bool IsStaged(Stage s, StageDictionary<InterfaceStageFactors> StageFactors, bool is_stage_prop_on)
        {
            // Staging applies only when all three hold: the stage is non-null, staging is switched
            // on, and the stage belongs to the project.
            return s != null && is_stage_prop_on && StageFactors.ProjectContainsStage(s);
        }
    }
}
