/*
 * Histogram evaluation context driven by a distribution chart setup model. Both constructors copy
 * the bin count, plotted data type, custom minimum and frequency type from the model. The
 * overrides switch bin-offset, custom-minimum and axis-label behaviour depending on whether the
 * model is an endpoint distribution.
 */
namespace Rocfall3
{
    using System.Collections.Generic;
    using LORRAVIA;

    public class RocfallDistributionEvaluationContext : HistogramEvaluationContext
    {
        public DistributionChartSetupModel distChartSetupModel { get; set; }
        public Dictionary<StatsDistribution.StatsDistributionType, bool> BestFitDistributions;

        public RocfallDistributionEvaluationContext(Rocfall3Project proj, DistributionChartSetupModel cm) : base(proj)
        {
            distChartSetupModel = cm;
            UpdateFromChartSetupModel();
        }

        /// <summary>
        /// Copies the best-fit dictionary into a new instance so later edits on either context stay
        /// separate, but both contexts share the same setup model object.
        /// </summary>
        public RocfallDistributionEvaluationContext(RocfallDistributionEvaluationContext other) : base(other)
        {
            if (other.BestFitDistributions != null)
                BestFitDistributions =
                    new Dictionary<StatsDistribution.StatsDistributionType, bool>(other.BestFitDistributions);

            distChartSetupModel = other.distChartSetupModel;
            // Re-reads the settings from the shared model, so any values copied by the base
            // constructor are replaced by the model's current ones.
            UpdateFromChartSetupModel();
        }

        public void UpdateFromChartSetupModel()
        {
            number_of_bins = distChartSetupModel.numberOfBins;
            DataType = Rocfall3Charting.GetStatsPlotData(distChartSetupModel, Proj as Rocfall3Project);
            customMin = distChartSetupModel.customMin;
            RelativeFrequency = distChartSetupModel.FrequencyType;
        }

        /// <summary>
        /// Endpoint models never get a bin offset. Others get one only when the stats were
        /// calculated rather than input and the min and max pass the dimension's range check.
        /// </summary>
        public override bool ShouldCalcBinOffset(double minVal, double maxVal)
        {
            if (distChartSetupModel is EndpointDistributionChartSetupModel)
                return false;

            return HasStatsBeenCalculatedNotInput() &&
                   DataTypeStatsDimension.IsMinMaxValInRangeForCalcBinOffset(minVal, maxVal);
        }

        public override bool HasStatsBeenCalculatedNotInput()
        {
            return !distChartSetupModel.IsResultTypeInput();
        }

        /// <summary>
        /// Only endpoint models use customMin, which UpdateFromChartSetupModel copies from the
        /// setup model; the same type test turns custom axis labels off.
        /// </summary>
        public override bool isCustomMin =>
            distChartSetupModel is EndpointDistributionChartSetupModel;

        public override double customMin { get; set; }

        public override bool use_custom_axis_labels => !(distChartSetupModel is EndpointDistributionChartSetupModel);

        public override string Label => "CHARTLABEL EvaluationContextDistribution:Label";

        /// <summary>
        /// Joins the setup model's chart type title, its value label in the project's units and its
        /// reference title as "A of B - C".
        /// </summary>
        public override string ChartTitle => string.Format("{0} of {1} - {2}", distChartSetupModel.ChartTypeTitle,
            distChartSetupModel.GetValueLabel(Proj.Units), distChartSetupModel.ReferenceTitle);
    }
}
