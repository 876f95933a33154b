/*
 * Contracts for data that can be plotted: an IGraphable produces a number of samples, and each
 * sample is read by index as an identifier and a data value. It can also give constant lines, all
 * under an evaluation context made of labelled dimensions. Stage-time variants add a stage index,
 * an SRF value and a primary data type. A resolver supplies the stage, the reference stage, the
 * data type and the contour range for the current context.
 */
using System;
using System.Collections.Generic;

namespace LORRAVIA
{
    public interface IGraphableProvider
    {
        GraphableBase GraphContext
        {
            get;
        }
    }

    public interface IGraphable
    {
        IGraphable getGraphableCopy();
        void initializeGraphableData();
        string getGraphableID();    //should be the same one as given in the evaluation context in case the graph has more than one sample type
        string getGraphableLabel();    //should be the same one as given in the evaluation context in case the graph has more than one sample type
        string getGraphableEntityTypeName(bool plural);

        IGraphableEvaluationContext getGraphableLocalContext();
        void setGraphableLocalContext(IGraphableEvaluationContext context);

        bool generateGraphableSampleValues();

        int getGraphableTotalNumSamples();
        /// <summary>
        /// The optional previousSampleID defaults to null, so callers can ask for an identifier
        /// without passing the earlier one.
        /// </summary>
        IGraphableSampleIdentifier getGraphableSampleID(int sampleIndex, IGraphableSampleIdentifier previousSampleID = null);
        GraphableDataValue getGraphableSampleValue(int sampleIndex);

        /// <summary>
        /// Constants are queried for a given context, so one graphable may report different
        /// constant lines for each context.
        /// </summary>
        bool getGraphableHasConstants(IGraphableEvaluationContext context);
        GraphableConstantData[] getGraphableConstantData(IGraphableEvaluationContext context);

        void disposeGraphableData();

        int NodeMaterial
        {
            get;
        }
    }

    public interface IGraphableEvaluationContext
    {
        IEnumerable<IGraphableEvaluationContextDimension> Dimensions
        {
            get;
        }

        int NumDimensions
        {
            get;
        }
        /// <summary>
        /// Gives indexed access alongside the Dimensions sequence, with NumDimensions giving the
        /// count.
        /// </summary>
        IGraphableEvaluationContextDimension getDimension(int dimensionIndex);
        string Label
        {
            get;
        }
        string ChartTitle
        {
            get;
        }
    }

    /// <summary>
    /// Dimensions compare with each other through IEquatable, so implementers decide which
    /// dimensions count as equal.
    /// </summary>
    public interface IGraphableEvaluationContextDimension : IEquatable<IGraphableEvaluationContextDimension>
    {
        string Label
        {
            get;
        }
    }

    public interface IGraphableEavaluationContextDimensionForStageTime : IGraphableEvaluationContextDimension, IEquatable<IGraphableEvaluationContextDimension>
    {
        bool IsStageNumberSecondaryData
        {
            get;
        }
        bool IsStageTimeSecondaryData
        {
            get;
        }
    }

    public interface IGraphableEvaluationContextForStageTime : IGraphableEvaluationContext
    {
        int StageIndex
        {
            get;
        }

        SRFValue SRFValue
        {
            get;
        }

        /// <summary>
        /// The primary data type is a 64-bit unsigned value, the same type that the context
        /// resolver returns for its data type.
        /// </summary>
        ulong PrimaryDataType
        {
            get;
        }
        string PrimaryDataLabel
        {
            get;
        }
    }

    public interface IGraphableSampleIdentifier
    {
        string ValueTypeLabel
        {
            get;
        }
        GraphableDataValue DataValue
        {
            get;
        }

        /// <summary>
        /// Supplementary info is read as label and value pairs through a shared index, and
        /// NumSupplementaryInfo gives how many pairs exist.
        /// </summary>
        int NumSupplementaryInfo
        {
            get;
        }
        string getSupplementaryInfoTypeLabel(int supplementaryInfoIndex);
        string getSupplementaryInfoValue(int supplementaryInfoIndex);
    }

    /// <summary>
    /// One constant line: its label, a WPF colour and its value.
    /// </summary>
    public struct GraphableConstantData
    {
        public string label;
        public System.Windows.Media.Color colour;
        public double value;
    }

    /// <summary>
    /// Adds a location, given both as a string and as X, Y and Z data values.
    /// </summary>
    public interface IGraphableSampleWithLocationIdentifier : IGraphableSampleIdentifier
    {
        string LocationString
        {
            get;
        }

        GraphableDataValue LocationX
        {
            get;
        }
        GraphableDataValue LocationY
        {
            get;
        }
        GraphableDataValue LocationZ
        {
            get;
        }
    }

    public interface IGraphableContextResolver
    {
        Stage GetContextStage();
        Stage GetContextReferenceStage();
        UInt64 GetContextDataType();
        ContourRange GetContextContourRange();
    }
}
