/*
 * Describes the context a graph is evaluated in and the samples it yields. A context is a list of
 * labelled dimensions, read by index up to NumDimensions. The stage-time variant adds a stage
 * index, an SRFValue and a primary data type code. Sample identifiers pair a value with
 * supplementary label and value strings, read by index.
 */
using System;
using System.Collections.Generic;

namespace LORRAVIA
{
    /// <summary>
    /// Resolves the stage, reference stage, data type code and contour range that a graph uses.
    /// </summary>
    public interface IGraphableContextResolver
    {
        Stage GetContextStage();
        Stage GetContextReferenceStage();
        ulong GetContextDataType();
        ContourRange GetContextContourRange();
    }

    /// <summary>
    /// Dimensions implement IEquatable, so they can be compared through Equals rather than by
    /// reference.
    /// </summary>
    public interface IGraphableEvaluationContextDimension : IEquatable<IGraphableEvaluationContextDimension>
    {
        string Label { get; }
    }

    /// <summary>
    /// Tells whether the stage number or the stage time counts as secondary data for this
    /// dimension.
    /// </summary>
    public interface IGraphableEavaluationContextDimensionForStageTime : IGraphableEvaluationContextDimension
    {
        bool IsStageNumberSecondaryData { get; }
        bool IsStageTimeSecondaryData { get; }
    }

    public interface IGraphableEvaluationContext
    {
        IEnumerable<IGraphableEvaluationContextDimension> Dimensions { get; }
        int NumDimensions { get; }
        IGraphableEvaluationContextDimension getDimension(int dimensionIndex);
        string Label { get; }
        string ChartTitle { get; }
    }

    public interface IGraphableEvaluationContextForStageTime : IGraphableEvaluationContext
    {
        int StageIndex { get; }
        SRFValue SRFValue { get; }
        ulong PrimaryDataType { get; }
        string PrimaryDataLabel { get; }
    }

    public interface IGraphableSampleIdentifier
    {
        string ValueTypeLabel { get; }
        GraphableDataValue DataValue { get; }
        int NumSupplementaryInfo { get; }
        /// <summary>
        /// The label method and the value method share one index, bounded by NumSupplementaryInfo;
        /// the entries at the same index belong together.
        /// </summary>
        string getSupplementaryInfoTypeLabel(int supplementaryInfoIndex);
        string getSupplementaryInfoValue(int supplementaryInfoIndex);
    }

    public interface INumberFormatSource
    {
        string getChartNumberFormat();
    }
}
