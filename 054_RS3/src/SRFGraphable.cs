/*
 * Turns the shear strength reduction values cached in ResultsCache into a polyline whose X is
 * maximum total displacement and whose Y is the SRF. initializeGraphableData sizes the sample list
 * to one fewer point than there are SRF values, all NaN. generateGraphableSampleValues then calls
 * ComputeValues, which sorts the values by displacement and fills the points in place. The
 * Converged flag, taken from the evaluation context, decides whether converged or non-converged
 * values get a Y, and the sample identifier reports the displacement together with that flag.
 */
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;
using LORRAVIA;

namespace RS3
{
    public class SSRGraphable : IGraphablePolyline
    {
        private bool _resultsComputed;

        protected List<Point2D> _sampleValues = new List<Point2D>();

        public const string ENTITY_NAME = "Shear Strength Reduction";

        public SSRGraphable(INumberFormatSource formatSource, ResultsCache results)
        {
            this.FormatSource = formatSource;
            this.Results = results;
        }

        public INumberFormatSource FormatSource { get; private set; }
        public ResultsCache Results { get; private set; }
        public bool Converged { get; private set; }

        public int NodeMaterial
        {
            get { return 0; }
        }

        public bool ResultsComputed
        {
            get { return _resultsComputed; }
        }

        public IReadOnlyList<Point2D> SampleValues
        {
            get { return _sampleValues; }
        }

        /// <summary>
        /// Resets every point to NaN in place rather than removing it, so the sample count stays as
        /// initializeGraphableData set it. Nothing happens if values were never computed.
        /// </summary>
        public void InvalidateValues()
        {
            if(_resultsComputed)
            {
                _resultsComputed = false;
                foreach(Point2D p in _sampleValues)
                {
                    p.X = double.NaN;
                    p.Y = double.NaN;
                }
            }
        }

        /// <summary>
        /// Example: SRFValues holding SRFNONE, A (displacement 0.3, converged) and B (displacement
        /// 0.1, not converged) sort to B, A. With Converged true the points become (0.1, NaN) and
        /// (0.3, A.SRF). Points whose value has the other convergence state keep the NaN Y left by
        /// InvalidateValues.
        /// </summary>
        public void ComputeValues()
        {
            InvalidateValues();

            // sort the results by increasing displacement
            SRFValue[] sortedResults = new SRFValue[Results.SRFValues.Count - 1]; // skip the NONE slot
            int i = 0;
            // Copies every entry except SRFNONE into the array, which is sized for exactly one
            // SRFNONE entry among the cached values.
            for(int j = 0; j < Results.SRFValues.Count; j++)
            {
                if(Results.SRFValues[j] != SRFValue.SRFNONE)
                {
                    sortedResults[i] = Results.SRFValues[j];
                    i++;
                }
            }
            System.Array.Sort(sortedResults, new SRFComparer());

            // populate the samples list with the resulting data
            if(sortedResults.Length == _sampleValues.Count)
            {
                // Points are filled only when the list was sized by initializeGraphableData for
                // the same number of results. Otherwise they stay NaN, yet the values are still
                // marked computed below.
                int j = 0;
                foreach(SRFValue r in sortedResults)
                {
                    _sampleValues[j].X = r.MaxTotalDisplacement;
                    if(r.Converged == Converged)
                        _sampleValues[j].Y = r.SRF;
                    j++;
                }
            }

            _resultsComputed = true;
        }

        /// <summary>
        /// Orders SRF values by ascending maximum total displacement, so X increases along the
        /// samples.
        /// </summary>
        private class SRFComparer : IComparer<SRFValue>
        {
            public int Compare(SRFValue x, SRFValue y)
            {
                return x.MaxTotalDisplacement.CompareTo(y.MaxTotalDisplacement);
            }
        }

        public void disposeGraphableData()
        {
        }

        public bool generateGraphableSampleValues()
        {
            ComputeValues();
            return true;
        }

        public GraphableConstantData[] getGraphableConstantData(IGraphableEvaluationContext context)
        {
            return null;
        }

        /// <summary>
        /// The copy shares the format source and results, but it starts with no samples and with
        /// Converged false until its own context and data are set.
        /// </summary>
        public IGraphable getGraphableCopy()
        {
            return new SSRGraphable(FormatSource, Results);
        }

        public string getGraphableEntityTypeName(bool plural)
        {
            return ENTITY_NAME;
        }

        public bool getGraphableHasConstants(IGraphableEvaluationContext context)
        {
            return false;
        }

        public string getGraphableID()
        {
            return ENTITY_NAME;
        }

        public string getGraphableLabel()
        {
            return ENTITY_NAME;
        }

        /// <summary>
        /// Throws if the context is not an SSRGraphableEvaluationContext. Only the convergence flag
        /// is taken from it, and it affects the next ComputeValues, not points already filled.
        /// </summary>
        public void setGraphableLocalContext(IGraphableEvaluationContext context)
        {
            SSRGraphableEvaluationContext ssrContext = (SSRGraphableEvaluationContext)context;
            Converged = ssrContext.Convergence.Converged;
        }

        public IGraphableEvaluationContext getGraphableLocalContext()
        {
            return new SSRGraphableEvaluationContext() { Convergence = { Converged = Converged } };
        }

        /// <summary>
        /// An index outside the sample list gives a NaN displacement instead of failing;
        /// getGraphableSampleValue below has no such check.
        /// </summary>
        public IGraphableSampleIdentifier getGraphableSampleID(int sampleIndex, IGraphableSampleIdentifier previousSampleID = null)
        {
            double displacement = double.NaN;
            if(0 <= sampleIndex && sampleIndex < SampleValues.Count)
            {
                displacement = SampleValues[sampleIndex].X;
            }
            return new SSRGraphableSampleIdentifier(FormatSource, Results.Project.Units, displacement, Converged);
        }

        public GraphableDataValue getGraphableSampleValue(int sampleIndex)
        {
            return new GraphableDataValue(FormatSource, SampleValues[sampleIndex].Y, GraphableDataValue.NON_STRING);
        }

        public int getGraphableTotalNumSamples()
        {
            return SampleValues.Count;
        }

        public void initializeGraphableData()
        {
            _sampleValues.Clear();
            // Adds one point for each SRF value except one slot, which matches the array size in
            // ComputeValues.
            for(int i = 0, n = Results.SRFValues.Count - 1; i < n; i++)
            {
                _sampleValues.Add(new Point2D(double.NaN, double.NaN));
            }
        }
    }

    public class SSRGraphableSampleIdentifier : IGraphableSampleIdentifier
    {
        public SSRGraphableSampleIdentifier(INumberFormatSource numberFormatSource, Units units, double maxTotalDisp, bool converged)
        {
            this.Units = units;
            DataValue = new GraphableDataValue(numberFormatSource, maxTotalDisp, GraphableDataValue.NON_STRING);
            Converged = converged;
        }

        public Units Units { get; private set; }
        public string ValueTypeLabel
        {
            get { return "Maximum Total Displacement [" + Units.length(Units.LabelLength.SHORT) + "]"; }
        }

        public bool Converged { get; private set; }
        public LORRAVIA.GraphableDataValue DataValue { get; private set; }
        public int NumSupplementaryInfo
        {
            get { return 1; }
        }

        /// <summary>
        /// Only index 0 exists, matching NumSupplementaryInfo; any other index returns null here
        /// and in getSupplementaryInfoValue.
        /// </summary>
        public string getSupplementaryInfoTypeLabel(int supplementaryInfoIndex)
        {
            string label = null;
            switch(supplementaryInfoIndex)
            {
                case 0:
                    label = "Convergence";
                    break;
            }
            return label;
        }

        public string getSupplementaryInfoValue(int supplementaryInfoIndex)
        {
            string value = null;
            switch(supplementaryInfoIndex)
            {
                case 0:
                    value = Converged ?
                        "Converged" :
                        "Failed to Converge";
                    break;
            }
            return value;
        }
    }
}
