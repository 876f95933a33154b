/*
 * Keeps the sampling method of a probabilistic analysis, Latin hypercube unless set otherwise. It
 * raises a change notification only when the value actually changes. fromXML does nothing on a
 * null element and otherwise reads the stored method with the current one as fallback, and toXML
 * writes it under the same key.
 */
using LORRAVIA;

namespace JointBlock_Model
{
    /// <summary>
    /// How a probabilistic block analysis draws its samples.
    /// </summary>
    public class StatisticsSettings : PropertyChangedRaiser, IXMLConvertible
    {
        public enum SamplingMethod
        {
            [DescriptionWithFileLabel("Monte-Carlo", "MonteCarlo")]
            MONTE_CARLO,
            [DescriptionWithFileLabel("Latin-Hypercube", "LatinHypercube")]
            LATIN_HYPERCUBE
        }

        SamplingMethod _samplingMethod = SamplingMethod.LATIN_HYPERCUBE;

        public SamplingMethod samplingMethod
        {
            get { return _samplingMethod; }
            set
            {
                // The equality check stops a load that reads back the same method from raising a
                // change notification.
                if (_samplingMethod != value)
                {
                    _samplingMethod = value;
                    RaisePropertyChanged("samplingMethod");
                }
            }
        }

        public void fromXML(XObjectElement xStatsSettings, XDocumentWithMetadata xDoc)
        {
            // A missing element leaves the current method in place instead of failing.
            if (xStatsSettings == null)
                return;
            samplingMethod = xStatsSettings.Item("sampling_method", samplingMethod);
        }

        public XObjectElement toXML(XObjectElement xStatsSettings, XDocumentWithMetadata xDoc)
        {
            xStatsSettings.Item("sampling_method", samplingMethod);
            return xStatsSettings;
        }
    }
}
