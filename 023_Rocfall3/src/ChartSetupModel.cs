/*
 * Chart setup models drive histogram charts in a layered hierarchy. The abstract base asks each
 * model for its property tree, whether it plots input data, and an axis label. The Rocfall layer
 * adds the result type to plot and a results group that starts at ROCKS. The distribution layer
 * adds a bin count, a frequency type, title strings and a minimum value. The input model plots the
 * input distribution and cannot build a tree. The endpoint model plots a path result, optionally
 * measured from a reference node. The collector model plots an energy, velocity or bounce-height
 * result on a chosen collector, with a cumulative mode that narrows the frequency choices.
 */
using static Rocfall3.Results;
using System;
using System.Collections.Generic;
using System.Linq;
using LORRAVIA;

/*!
 * \file ChartSetupModel.cs
 * \addtogroup Rocfall
 * @{
 * \mainpage
 * \brief Value interface for a general histogram chart
 */
namespace Rocfall3
{
    public abstract class ChartSetupModel : IRFCProperty
    {
        /// <summary>
        /// Returns the properties to display for this model, in the order they are added to the
        /// root.
        /// </summary>
        public abstract RFCPropertyTree buildTree(IStagedProject proj);
        
        /// <summary>
        /// Among the models here, only the input distribution model returns true.
        /// </summary>
        public abstract bool IsResultTypeInput();
        /// <summary>
        /// returns the x-axis label
        /// </summary>
        /// <returns></returns>
        public abstract string GetValueLabel(Units units);

        /// <summary>
        /// The base title is empty; the distribution models return "Distribution" instead.
        /// </summary>
        public virtual string ChartTypeTitle
        {
            get
            {
                return string.Empty;
            }
        }
    }

    public abstract class RocfallChartSetupModel : ChartSetupModel
    {
        /// <summary>
        /// The endpoint and collector models may return a combined type built from their current
        /// selections rather than a plain result type.
        /// </summary>
        public abstract IResultType dataToPlot();

        public RocfallChartSetupModel()
        {
            resultsGroup = ResultGroup.ROCKS;
        }

        public ResultGroup resultsGroup { get; set; }
    }

    public abstract class DistributionChartSetupModel : RocfallChartSetupModel
    {
        public DistributionChartSetupModel()
        {
            // Starts at 50 bins; the display attribute limits the value to the range 1 to 10000.
            numberOfBins = 50;
        }
        [DisplayProperty("Number of Bins", "[1,10000]", Unit.UnitType.UNITLESS, "numberOfBins")]
        [SpinnerProperty()]
        public int numberOfBins { get; set; }

        public override string ChartTypeTitle
        {
            get
            {
                return "Distribution";
            }
        }
        /// <summary>
        /// Names the point that values are measured from; the endpoint model replaces it with the
        /// reference node's name when one is in use.
        /// </summary>
        public virtual string ReferenceTitle
        {
            get
            {
                return "Origin";
            }
        }
        /// <summary>
        /// The base returns double.MaxValue; the endpoint and collector models override it with 0.
        /// </summary>
        public virtual double customMin
        {
            get => double.MaxValue;
        }

        /// <summary>
        /// Virtual so the collector model can derive the value from its cumulative setting.
        /// </summary>
        [DisplayProperty("Value to Plot", "FrequencyType")]
        [ComboProperty(typeof(HistogramEvaluationContext.eFrequencyType))]
        public virtual HistogramEvaluationContext.eFrequencyType FrequencyType { get; set; }
    }

    public class InputDistributionChartSetupModel : DistributionChartSetupModel
    {
        public override RFCPropertyTree buildTree(IStagedProject proj)
        {
            // No property tree exists for this model, so callers must not ask it for one.
            throw new NotSupportedException();
        }

        public override IResultType dataToPlot()
        {
            return ResultType.InputDistribution;
        }

        public override string GetValueLabel(Units units)
        {
            return string.Empty;
        }

        public override bool IsResultTypeInput()
        {
            return true;
        }
    }

    public class EndpointDistributionChartSetupModel : DistributionChartSetupModel
    {

        public enum eValue
        {
            [DescriptionWithFileLabel("Number of Rocks", "NumberofRocks")]
            NUMBER_OF_ROCKS,
            [DescriptionWithFileLabel("Percent of Rocks", "PercentofRocks")]
            PERCENT_OF_ROCKS
        }

        /// <summary>
        /// Defaults to the first entry of availableResultsTypes, so the combo opens on a valid
        /// choice.
        /// </summary>
        public IResultType SelectedResultType { get; set; } = ResultType.RunoutXYOfPath;

        public EndpointDistributionChartSetupModel()
        {
            FrequencyType = HistogramEvaluationContext.eFrequencyType.Frequency; //for primitive geom, can only use this mode
        }

        public override bool IsResultTypeInput()
        {
            return false;
        }

        public override string GetValueLabel(Units units)
        {
            // For example, a selected type named "Runout" with a short unit string "m" gives
            // "Runout (m)".
            return string.Format("{0} ({1})", SelectedResultType.Name, Units.GetUnitString(SelectedResultType.UnitType, units, Units.LabelLength.SHORT));
        }

        public override IResultType dataToPlot()
        {
            // When isUseReference is set, the selected type is wrapped so runout is measured from
            // SelectedReference rather than the origin; otherwise the selection is returned
            // unchanged.
            if (isUseReference)
            {
                return ResultType.BuildRunoutResultOverReference(SelectedResultType as IResultType<double>, SelectedReference);
            }
            return SelectedResultType;
        }


        public override LORRAVIA.RFCPropertyTree buildTree(LORRAVIA.IStagedProject proj)
        {

            RFCPropertyTree tree = new RFCPropertyTree(this);
            // The tree shows only data to plot, frequency type and bin count; the reference and
            // seeder properties are not included.
            tree.AddNodeToRoot(nameof(availableResultsTypes));
            tree.AddNodeToRoot(nameof(FrequencyType));
            tree.AddNodeToRoot(nameof(numberOfBins));
            return tree;
        }

        [DisplayProperty("Data to Plot", "availableResultsTypes")]
        [ListComboProperty(typeof(IResultType), "Name", "SelectedResultType")]
        public List<IResultType> availableResultsTypes
        {
            get
            {
                // A new list of four path-level results is built on every read.
                return new List<IResultType>(){
                        ResultType.RunoutXYOfPath,
                        ResultType.RunoutZOfPath,
                        ResultType.RunoutTotalOfPath,
                        ResultType.TravelTimeOfPath,
                    };
            }
            // Assignments are discarded so the fixed list cannot be replaced; the user's pick goes
            // to SelectedResultType instead.
            set { } // Ignore. See http://stackoverflow.com/questions/501368/binding-a-list-property-to-a-combo-using-expression-trees-is-causing-a-null-sou
        }

        [DisplayProperty("Reference Location", "SelectedReference")]
        public PrimitiveGeomNode SelectedReference { get; set; }
        public IEnumerable<SeederNode> SelectedSeeders { get; set; }
        public override double customMin => 0.0;

        public bool isUseReference { get; set; } = false;

        public override string ReferenceTitle
        {
            get
            {
                // Falls back to "Origin" whenever no reference is in use or the reference lacks a
                // name or UID.
                if(SelectedReference?.Name != null && SelectedReference?.UID != null && isUseReference)
                {
                    return SelectedReference.Name;
                }
                return "Origin";
            }
        }
    }

    public class CollectorChartSetupModel : DistributionChartSetupModel
    {

        public enum eValue
        {
            [DescriptionWithFileLabel("Number of Rocks", "NumberofRocks")]
            NUMBER_OF_ROCKS,
            [DescriptionWithFileLabel("Percent of Rocks", "PercentofRocks")]
            PERCENT_OF_ROCKS
        }

        /// <summary>
        /// Holds the frequency type used when the plot is not cumulative.
        /// </summary>
        private HistogramEvaluationContext.eFrequencyType _freq; //for percentage shared option box

        /// <summary>
        /// The cumulative mode offers only these two choices, which map to the matching frequency
        /// types.
        /// </summary>
        public enum eOnlyFrequencyAndPercentageFrequencyTypes
        {
            [DescriptionWithFileLabel("Frequency", "Frequency")]
            Frequency,
            [DescriptionWithFileLabel("Percentage", "Percentage")]
            Percentage
        }

        private readonly IEnumerable<IResultCollector> _collectors;

        public CollectorChartSetupModel(IEnumerable<IResultCollector> collectors)
        {
            _collectors = collectors;
            // Picks the first collector, or null when the collection is empty; GetValueLabel and
            // dataToPlot both read this selection.
            SelectedCollector = availableCollectors.FirstOrDefault();
        }

        public override bool IsResultTypeInput()
        {
            return false;
        }

        public override string GetValueLabel(Units units)
        {
            // SelectedResultType starts as the first listed result type until the user picks
            // another.
            return string.Format("{0} on {1} ({2})", SelectedResultType.Name, SelectedCollector.CollectorName, Units.GetUnitString(SelectedResultType.UnitType, units, Units.LabelLength.SHORT));
        }

        public override IResultType dataToPlot()
        {
            // Pairs the chosen collector with the chosen result type so values are taken from
            // rocks as they pass that collector.
            return ResultType.BuildCollectedResultOverType(SelectedCollector, SelectedResultType as IResultType<double>);
        }

        public override RFCPropertyTree buildTree(IStagedProject proj)
        {
            RFCPropertyTree tree = new RFCPropertyTree(this);
            tree.AddNodeToRoot(nameof(availableCollectors));
            tree.AddNodeToRoot(nameof(availableResultsTypes));
            // Toggling IsCumulative swaps the frequency combo between the limited two-value list
            // and the full frequency type.
            if (IsCumulative)
            {
                tree.AddNodeToRoot(nameof(FrequncyTypeLimited));
            }
            else
            {
                tree.AddNodeToRoot(nameof(FrequencyType));
            }
            tree.AddNodeToRoot(nameof(numberOfBins));
            tree.AddNodeToRoot(nameof(IsCumulative));
            return tree;
        }

        [DisplayProperty("Collector", "availableCollectors")]
        [ListComboProperty(typeof(IResultCollector), "CollectorName", "SelectedCollector")]
        public IEnumerable<IResultCollector> availableCollectors
        {
            get
            {
                // Returns the collection passed to the constructor without copying it.
                return _collectors;
            }
            set { } // Ignore. See http://stackoverflow.com/questions/501368/binding-a-list-property-to-a-combo-using-expression-trees-is-causing-a-null-sou
        }
        public IResultCollector SelectedCollector { get; set; }

        [DisplayProperty("Data to Plot", "availableResultsTypes")]
        [ListComboProperty(typeof(IResultType), "Name", "SelectedResultType")]
        public IEnumerable<IResultType> availableResultsTypes
        {
            get
            {
                // A new list of six energy, velocity and height results is built on every read.
                return new List<IResultType>(){
                    ResultType.TotalKineticEnergy,
                    Results.ResultType.TranslationalKineticEnergy,
                    Results.ResultType.RotationalKineticEnergy,
                    Results.ResultType.TranslationalVelocity,
                    Results.ResultType.RotationalVelocity,
                    Results.ResultType.BounceHeight,
                };
            }
            set { } // Ignore. See http://stackoverflow.com/questions/501368/binding-a-list-property-to-a-combo-using-expression-trees-is-causing-a-null-sou
        }
        /// <summary>
        /// Defaults to total kinetic energy, the first entry of availableResultsTypes.
        /// </summary>
        public IResultType SelectedResultType { get; set; } = ResultType.TotalKineticEnergy;
        [DisplayProperty("Cumulative Plot", "IsCumulative")]
        [ResettingProperty]
        public bool IsCumulative { get; set; }

        [DisplayProperty("Value to Plot", "FrequncyTypeLimited")]
        [ComboProperty(typeof(eOnlyFrequencyAndPercentageFrequencyTypes))]
        public eOnlyFrequencyAndPercentageFrequencyTypes FrequncyTypeLimited
        {
            get;
            set;
        }//for percentage shared option box
        /// <summary>
        /// In cumulative mode the result follows FrequncyTypeLimited; for example, with
        /// IsCumulative true and Percentage chosen, it returns Percentage whatever _freq holds. The
        /// setter always writes _freq, so a value set while cumulative only takes effect after
        /// IsCumulative is cleared.
        /// </summary>
        public override HistogramEvaluationContext.eFrequencyType FrequencyType
        {
            get
            {
                if (IsCumulative)
                {
                    if (this.FrequncyTypeLimited == eOnlyFrequencyAndPercentageFrequencyTypes.Frequency)
                    {
                        return HistogramEvaluationContext.eFrequencyType.Frequency;
                    }
                    else
                    {
                        return HistogramEvaluationContext.eFrequencyType.Percentage;
                    }
                }
                else
                {
                    return _freq;
                }
            }
            set
            {
                _freq = value;
            }
        }

        public override double customMin => 0.0;
    }
}
/*! @} */
