/*
 * Holds the inputs for a barrier distribution bar chart: the barrier results options, the results
 * node, the unit system, the x and y value lists, the total barrier length and the value count.
 * Most read-only properties forward to Options and give the chart its label, unit string, bin
 * count, percentile choice and result type to plot. The values and the node are set in the
 * constructor and can be replaced later through public setters by code that recomputes them.
 */
using LORRAVIA;
using System.Collections.Generic;

namespace Rocfall3
    {
    public class BarrierBarGraphChartSetupModel : RocfallChartSetupModel
        {
        #region Constructor
        /// <summary>
        /// Stores the given list references as they are, so later changes to those lists by the
        /// caller show through this model.
        /// </summary>
        public BarrierBarGraphChartSetupModel(BarrierResultsNode barrierResultsNode_, BarrierResultsOptions options, Units units_, List<double> xValues_, List<double> yvalues_, double totalPolyLineLength, int numVals) : base()
            {
            Options = options;
            barrierResultsNode = barrierResultsNode_;
            xValues = xValues_;
            yValues = yvalues_;
            units = units_;
            totalBarrierLength = totalPolyLineLength;
            numberOfValues = numVals;
            }
        #endregion

        #region public properties
        public Units units { get; private set; }
        public BarrierResultsNode barrierResultsNode {  get; private set; }
        public void SetNewBarrierResultsNode(BarrierResultsNode newResultsNode)
            {
            barrierResultsNode = newResultsNode;
            }
        public BarrierResultsOptions Options { get; set; }
        public List<double> yValues { get; set; }
        public List<double> xValues { get; set; }
        public double totalBarrierLength { get; set; }
        public string resultTypeLabel
            {
            get
                {
                // The null-conditional makes a null Options give a null label, but resultTypeUnit,
                // numberOfBins and the other Options-backed getters dereference Options directly
                // and throw when it is null.
                return Options?.SelectedOption.label;
                }
            }

        public string resultTypeUnit
            {
            get
                {
                // Uses the unit system held by this model, not the units argument that
                // GetValueLabel receives.
                return Units.GetUnitString(Options.SelectedOption.unit, units);
                }
            }

        /// <summary>
        /// The value is read from Options on every get, so changing the options' bin count also
        /// changes the bar width that the chart view computes from this property.
        /// </summary>
        [LORRAVIA.DisplayProperty("Number of Bins","[1,10000]",LORRAVIA.Unit.UnitType.UNITLESS, "numberOfBins")]
        [LORRAVIA.SpinnerProperty()]
        public int numberOfBins
            {
            get
                {
                return Options.NumberOfBins;
                }            
            }

        public override string ChartTypeTitle
            {
            get
                {
                return "Distribution";
                }
            }

        public bool getImpactAngle
            {
            get
                {
                return Options.SelectedOption == BarrierResultsOptions.BarrierResultType.ImpactAngle;
                }
            }

        public bool usePercentileLabel
            {
            get
                {
                return Options.ValueDisplayOption == BarrierResultsOptions.eValueDisplayOptions.Percentile;
                }
            }

        public int percentileNumber
            {
            get
                {
                return Options.PercentileNumber;
                }
            }

        public int numberOfValues { get; set; }
        #endregion

        #region Public Methods
        /// <summary>
        /// The units argument is ignored, and the result is the label followed by the unit string
        /// in parentheses.
        /// </summary>
        public override string GetValueLabel(Units units)
            {
            return $"{resultTypeLabel} ({resultTypeUnit})";
            }

        public override bool IsResultTypeInput()
            {
            return false;
            }

        /// <summary>
        /// The grid shows the number of bins.
        /// </summary>
        public override RFCPropertyTree buildTree(IStagedProject proj)
            {
            // The property tree has a single node, so the bin count is the only thing the grid
            // edits.
            RFCPropertyTree tree = new RFCPropertyTree(this);
            tree.AddNodeToRoot(nameof(numberOfBins));
            return tree;
            }

        /// <summary>
        /// The result the options chose for the barrier.
        /// </summary>
        public override Results.IResultType dataToPlot()
            {
            return Options.SelectedResultType;
            }

        #endregion

        }
    }
