/*
 * Contract for a one-variable distribution whose mean, standard deviation and bounds are set
 * directly or relative to the mean, which draws samples and round-trips through XML.
 */
using System;

namespace DFN3DModel
{
    public interface IUnivariateDistributionModel
    {
        UnivariateDistributionType Type { get; }
        string FileLabel { get; }
        double Mean { get;  }
        double StdDev { get;  }
        double Min { get;  }
        double Max { get;  }
        void UpdateMean(double mu);
        void UpdateStdDev(double sigma);
        void UpdateMin(double min);
        void UpdateMax(double max);
        /// <summary>
        /// The bounds as offsets from the mean: Min = Mean - RelMin, Max = Mean + RelMax.
        /// </summary>
        double RelMin { get; }
        double RelMax { get; }
        /// <summary>
        /// E.g. Mean 10, RelMin 3 and RelMax 5 give Min 7 and Max 15.
        /// </summary>
        void UpdateRelativeMin(double relMin);
        void UpdateRelativeMax(double relMax);
        bool IsValid();
        double GetTruncatedSample();
        double[] GetTruncatedSamples(int n);

        void fromXML(LORRAVIA.XObjectElement xData, LORRAVIA.XDocumentWithMetadata xDoc);
        LORRAVIA.XObjectElement toXML(LORRAVIA.XObjectElement xData, LORRAVIA.XDocumentWithMetadata xDoc);
    }
}
