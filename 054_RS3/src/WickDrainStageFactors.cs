/*
 * A single scaling factor tied to one stage, stored in the wick drain stage dictionaries and
 * written to and read from XML by stage UID.
 */
using LORRAVIA;
using System.ComponentModel;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace RS3
{
    public class WickDrainStageFactors : StageableValues
    {
        private double _Factor;

        /// <summary>
        /// A new factor starts at the first stage with a neutral value of 1.0.
        /// </summary>
        public WickDrainStageFactors()
        {
            Stage = RS3Stage.BEFORE_FIRST;

            Factor = 1.0;
        }

        public WickDrainStageFactors(WickDrainStageFactors other)
        {
            // If other is null the constructor returns without setting anything, so Factor keeps
            // its field default of 0.
            if (other == null)
                return;

            Stage = other.Stage;

            Factor = other.Factor;
        }

        [DisplayName("Factor")]
        public double Factor
        {
            set
            {
                // Unlike the wick drain property setters, this raises a notice on every
                // assignment, even when the value is unchanged.
                _Factor = value;
                RaisePropertyChanged("Factor");
            }
            get { return _Factor; }
        }

        public override XObjectElement toXML(XObjectElement xLoadStageFactor, XDocumentWithMetadata xDoc)
        {
            xLoadStageFactor.Item("Stage_", Stage.UID);
            xLoadStageFactor.Item("Factor_", (double)Factor);

            return xLoadStageFactor;
        }

        /// <summary>
        /// The stage UID is resolved through xDoc.ArbitraryData, so that map must hold the
        /// project's stages by UID before this runs. A missing or unknown UID, including the
        /// "not_def" fallback, maps to the first stage. The backing field _stage is set directly
        /// instead of going through the Stage property.
        /// </summary>
        public override void fromXML(XObjectElement xLoadStageFactor, XDocumentWithMetadata xDoc)
        {
            string temp = xLoadStageFactor.Item("Stage_", "not_def");
            if (xDoc.ArbitraryData.ContainsKey(temp))
                _stage = xDoc.ArbitraryData[temp] as LORRAVIA.Stage;
            else
                _stage = RS3Stage.BEFORE_FIRST;

            Factor = xLoadStageFactor.Item("Factor_", Factor);
        }
    }
}
