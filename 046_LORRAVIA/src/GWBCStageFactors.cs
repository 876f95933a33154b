using LORRAVIA.StageFactors;
using System.ComponentModel;

namespace LORRAVIA
{
    public class GWBCStageFactors : StageableValues
    {
        private double _Factor;

        /// <summary>
        /// Creates an instance that has a default stage (start stage) and all factors
        /// at 100%.
        /// </summary>
        public GWBCStageFactors() : base()
        {
            // A new factor defaults to the stage before the first one with factor 1.0, so it
            // leaves the value unchanged.
            Stage = Stage.BEFORE_FIRST;
            Factor = 1.0;
        }

        public GWBCStageFactors(GWBCStageFactors other)
        {
            // A null source leaves Stage and Factor at their defaults, Factor being 0 rather than
            // 1.
            if (other == null)
            {
                return;
            }
            Stage = other.Stage;
            Factor = other.Factor;
        }

        /// <summary>
        /// The factor that the boundary condition value is multiplied by. Default is 100%.
        /// </summary>
        [DisplayName("Factor")]
        public double Factor
        {
            get { return _Factor; }
            set
            {
                    _Factor = value;
                    RaisePropertyChanged("Factor");
            }
        }

        /// <summary>
        /// Serializes this factor to Xml.
        /// </summary>
        /// <param name="xLoadStageFactor">the xml object to serialize this into</param>
        /// <param name="xDoc">the xml document to use that manages objects</param>
        /// <returns>the serialized xml object</returns>
        public override XObjectElement toXML(XObjectElement xLoadStageFactor, XDocumentWithMetadata xDoc)
        {
            xLoadStageFactor.Item("Stage_", this.Stage.UID);
            xLoadStageFactor.Item("Factor_", (double)this.Factor);
            return xLoadStageFactor;
        }

        /// <summary>
        /// Deserializes an Xml object into this object.
        /// </summary>
        /// <param name="xLoadStageFactor">the xml object to get the data from</param>
        /// <param name="xDoc">the xml document that manages the objects</param>
        public override void fromXML(XObjectElement xLoadStageFactor, XDocumentWithMetadata xDoc)
        {
            string stageUID = xLoadStageFactor.Item("Stage_", "not_def");
            // Stage UIDs resolve through objects already registered in the document, so stages
            // must load before factors.
            if (xDoc.ArbitraryData.ContainsKey(stageUID))
            {
                _stage = xDoc.ArbitraryData[stageUID] as Stage;
            }
            else
            {
                _stage = LORRAVIA.Stage.BEFORE_FIRST;
            }
            // A missing factor keeps the current value, which is 1.0 for a new instance.
            Factor = xLoadStageFactor.Item("Factor_", Factor);
        }
    }
}
