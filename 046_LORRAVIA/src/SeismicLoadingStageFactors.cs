/*
 * Stores a per-stage seismic coefficient factor, which defaults to 1, and writes and reads it in
 * XML together with the stage's UID.
 */
namespace LORRAVIA
{
    public class SeismicLoadingStageFactors : StageableValues
    {
        private double _seismicCoefficient = 1;

        [System.ComponentModel.DisplayName("Seismic Coefficient Factor")]
        public double SeismicCoefficient {
            get { return _seismicCoefficient; }
            set { _seismicCoefficient = value; RaisePropertyChanged("Factor"); }
        }

        public override void fromXML(XObjectElement xStageFactors, XDocumentWithMetadata xDoc)
        {
            // Without a Stage element the method returns and leaves the stage and the factor
            // unchanged.
            if (xStageFactors.ObjectElement("Stage") == null)
                return;

            var stageUID = xStageFactors.Item("Stage", "");
            // Stage UIDs are resolved through the document's ArbitraryData; an unknown UID falls
            // back to BEFORE_FIRST.
            if (xDoc.ArbitraryData.ContainsKey(stageUID))
            {
                _stage = xDoc.ArbitraryData[stageUID] as Stage;
            }
            else
            {
                _stage = Stage.BEFORE_FIRST;
            }

            // A missing factor keeps the current value.
            _seismicCoefficient = xStageFactors.Item("Seismic_Coefficient_Factor", _seismicCoefficient);
        }

        public override XObjectElement toXML(XObjectElement xStageFactors, XDocumentWithMetadata xDoc)
        {
            xStageFactors.Item("Stage", _stage.UID);
            xStageFactors.Item("Seismic_Coefficient_Factor", _seismicCoefficient);
            return xStageFactors;
        }
    }
}
