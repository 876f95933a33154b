/*
 * Evaluation contexts that tell the graphing layer which result data a chart shows and how to
 * label it. The outer context always carries a DataTypeDimension naming a result group and a data
 * type. When it is built with a barrier bar-graph setup model, it also holds a
 * BarrierDataTypeDimension that snapshots that model's x and y values into sample sets, and Label
 * switches to a barrier-specific text. DataTypeDimension compares by group and data type, so equal
 * selections match across instances, while a barrier dimension matches only itself.
 */
namespace Rocfall3
{
    using System;
    using System.Collections.Generic;
    using DevExpress.Xpf.Charts;
    using LORRAVIA;

    public class Rocfall3LocalEvaluationContext : IGraphableEvaluationContext
    {
        /// <summary>
        /// Optional setup model; its runtime type decides both whether a barrier dimension exists
        /// and which Label text is built.
        /// </summary>
        public RocfallChartSetupModel rcm { get; set; }

        public Rocfall3LocalEvaluationContext(Rocfall3Project proj, RocfallChartSetupModel rcm_ = null)
        {
            // DataType starts with the group count and ulong.MaxValue. Callers such as
            // BarrierResultsModel.getGraphableLocalContext overwrite the data type through an
            // object initializer after construction.
            Rocfall3Proj = proj;
            //initialize the data dimension
            DataType = new DataTypeDimension(proj, Results.ResultGroup.NUM_RESULT_GROUPS, ulong.MaxValue);
            rcm = rcm_;

            //initialize optional barrier dimension
            if (rcm is BarrierBarGraphChartSetupModel bbc)
            {
                // Built only here, so for any other setup model BarrierDataType stays null.
                BarrierDataType = new BarrierDataTypeDimension(proj, bbc);
            }
        }

        // This contextDimension "DataTypeDimension" includes the results group and a data type within that group (e.g. Max Translational Velocity)
        public DataTypeDimension DataType { get; private set; }

        public BarrierDataTypeDimension BarrierDataType { get; private set; }

        public Rocfall3Project Rocfall3Proj { get; private set; }

        public IEnumerable<IGraphableEvaluationContextDimension> Dimensions =>
            // implicit typing of dimensions, NumDimensions
            new List<IGraphableEvaluationContextDimension>(NumDimensions)
            {
                DataType
            };

        public int NumDimensions => 2;

        public IGraphableEvaluationContextDimension getDimension(int dimensionIndex)
        {
            IGraphableEvaluationContextDimension dimension = null;

            // Index 0 returns DataType; every other index returns null.
            if (dimensionIndex == 0)
            {
                dimension = DataType;
            }

            return dimension;
        }

        public string Label
        {
            get
            {
                // This branch reads BarrierDataType, which the constructor builds only when rcm
                // held this same setup model type.
                if (rcm is BarrierBarGraphChartSetupModel mbc)
                {
                    string l = mbc.resultTypeLabel;
                    // With no unit text the bare result label is kept. Otherwise a label "Impact
                    // Height" with unit "m" and percentile 95 becomes "Max 95th Percentile Impact
                    // Height (m)", or "Max Impact Height (m)" without the percentile flag. The
                    // else pairs with the inner if.
                    if (!string.IsNullOrEmpty(mbc.resultTypeUnit))
                        if (mbc.usePercentileLabel)
                            l = "Max " + mbc.percentileNumber + "th Percentile " + l + " (" + mbc.resultTypeUnit + ")";
                        else
                            l = "Max " + l + " (" + mbc.resultTypeUnit + ")";

                    // A second line with the count, such as "12 Values", is always appended.
                    l += string.Format("\n{0} Values", BarrierDataType.numberOfValues);

                    return l;
                }

                // Without a barrier setup model the label comes from the data type dimension.
                return DataType.Label;
            }
        }

        public string ChartTitle => string.Empty;

        public class DataTypeDimension : IGraphableEvaluationContextDimension
        {
            public DataTypeDimension(Project proj, Results.ResultGroup resultsGroup, ulong dataType)
            {
                // Rocfall3Proj is null when proj is not a Rocfall3Project, and Label and getUnits
                // both read its Units.
                Rocfall3Proj = proj as Rocfall3Project;
                DataType = dataType;
                ResultsGroup = resultsGroup;
            }

            // Used for representing the Data Type Dimension Representing Kinetic Energy Data ... e.g.

            public Rocfall3Project Rocfall3Proj { get; private set; }

            public Results.ResultGroup ResultsGroup { get; set; }

            public ulong DataType { get; set; }

            public string Label => Rocfall3Charting.chartingDataTypeToName(this, Rocfall3Proj.Units, true);

            public string getUnits(bool includeBrackets = false,
                Units.LabelLength labelLength = Units.LabelLength.SHORT)
            {
                return Results.DataTypeUnits(ResultsGroup, DataType, Rocfall3Proj.Units, includeBrackets, labelLength);
            }

            public bool Equals(IGraphableEvaluationContextDimension other)
            {
                bool rval = false;
                // Only another DataTypeDimension can match, and only when both the group and the
                // data type agree.
                if (other is DataTypeDimension otherDtd)
                {
                    rval = ResultsGroup == otherDtd.ResultsGroup && DataType == otherDtd.DataType;
                }

                return rval;
            }

            public override bool Equals(object obj)
            {
                // Requires the exact same runtime type, so an instance of a derived type never
                // equals a base instance here.
                if (obj == null || !GetType().Equals(obj.GetType()))
                {
                    return false;
                }

                DataTypeDimension item = (DataTypeDimension) obj;
                return Equals(item);
            }

            public static bool operator ==(DataTypeDimension v1, IGraphableEvaluationContextDimension v2)
            {
                // When either side is null, the static object.Equals returns true only if both are
                // null.
                if (ReferenceEquals(v1, null) || ReferenceEquals(v2, null))
                    return Equals(v1, v2);

                return v1.Equals(v2);
            }

            public static bool operator !=(DataTypeDimension v1, IGraphableEvaluationContextDimension v2)
            {
                if (ReferenceEquals(v1, null) || ReferenceEquals(v2, null))
                    return !Equals(v1, v2);

                return !v1.Equals(v2);
            }

            public override int GetHashCode()
            {
                // Uses only the two fields that Equals compares, so equal dimensions hash alike.
                return 17 * ResultsGroup.GetHashCode() + 23 * DataType.GetHashCode();
            }
        }

        public class BarrierDataTypeDimension : IGraphableEvaluationContextDimension
        {
            public Rocfall3Project Rocfall3Proj { get; private set; }

            public BarrierDataTypeDimension(Rocfall3Project proj, BarrierBarGraphChartSetupModel mbcModel)
            {
                Rocfall3Proj = proj;
                mbcm = mbcModel;
                // Snapshots the setup model's values at construction.
                RebuildData();
            }

            private readonly BarrierBarGraphChartSetupModel mbcm;

            public string Label => "BARRIERS";

            public string resultTypeLabel => mbcm.resultTypeLabel;
            public string resultTypeUnit => mbcm.resultTypeUnit;

            public bool usePercentileLabel => mbcm.usePercentileLabel;

            public int percentileNumber => mbcm.percentileNumber;


            public bool getImpactAngle => mbcm.getImpactAngle;

            public int numberOfValues => mbcm.numberOfValues;

            public bool Equals(IGraphableEvaluationContextDimension other)
            {
                // Uses reference identity only, so two barrier dimensions over the same setup
                // model are still unequal.
                return ReferenceEquals(this, other);
            }

            public Rocfall3StatsSamples data_y_values { get; set; }
            public Rocfall3StatsSamples data_x_values { get; set; }

            /// <summary>
            /// Replaces both sample sets with fresh copies of the setup model's current yValues and
            /// xValues. The sets do not follow later changes to those lists, so call this again
            /// after they change.
            /// </summary>
            public void RebuildData()
            {
                data_y_values = new Rocfall3StatsSamples("barrier y data", String.Empty);
                data_x_values = new Rocfall3StatsSamples("barrier x data", String.Empty);
                for (int i = 0; i < mbcm.yValues.Count; i++)
                    data_y_values.add_data(mbcm.yValues[i]);
                for (int i = 0; i < mbcm.xValues.Count; i++)
                    data_x_values.add_data(mbcm.xValues[i]);
            }
        }
    }
}
