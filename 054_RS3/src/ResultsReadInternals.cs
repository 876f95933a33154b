/*
 * Holds small parameter bundles used when reading results, and helpers that compute an interstage
 * min/max range for supports. The three readonly structs carry progress counters with an optional
 * background worker, the material, data types and SRF values to read, and post-read options.
 * EnumerateStagedThenSrf lazily yields summary statistics from staged results and then from SRF
 * results. FoldSupportInterstageMinMax reduces such a sequence to one range with a readiness flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RS3;

public readonly struct ReadProgressState(int numStagesRead, int numStagesToRead, LORRAVIA.RFCBackgroundWorker bw)
{
    public int NumStagesRead { get; } = numStagesRead;
    public int NumStagesToRead { get; } = numStagesToRead;
    public LORRAVIA.RFCBackgroundWorker? Bw { get; } = bw;
}

public readonly struct ReadScope(Results.Material material, HashSet<ulong>? solidDataTypes, SortedSRFValueSet srfValues)
{
    public Results.Material Material { get; } = material;
    public HashSet<ulong>? SolidDataTypes { get; } = solidDataTypes;
    public SortedSRFValueSet SrfValues { get; } = srfValues;
}

public readonly struct PostReadOptions(
    bool updateSolidInterstageRanges,
    Dictionary<string, object> propertyChangeContext,
    IReadOnlyCollection<ulong>? solidTypesForInterstageUpdate = null)
{
    public bool UpdateSolidInterstageRanges { get; } = updateSolidInterstageRanges;
    public Dictionary<string, object> PropertyChangeContext { get; } = propertyChangeContext;
    /// <summary>
    /// Defaults to null when the caller leaves it out.
    /// </summary>
    public IReadOnlyCollection<ulong>? SolidTypesForInterstageUpdate { get; } = solidTypesForInterstageUpdate;
}

/// <summary>
/// Pure fold over <see cref="RFC.SummaryStatistics"/> candidates.
/// </summary>
public static class SupportInterstageMinMaxReduction
{
    /// <summary>
    /// Folds <paramref name="candidates"/> like the interstage refresh path:
    /// global min/max of per-stage/per-result min/max ranges, skipping sentinel-range candidates.
    /// </summary>
    /// <returns>When no candidate passed the sentinel filter, readiness is <see cref="Results.RangeReadiness.NOT_APPLICABLE"/> and min/max remain sentinel double.MaxValue/double.MinValue.</returns>
    public static (double Min, double Max, Results.RangeReadiness Readiness) FoldSupportInterstageMinMax(
        IEnumerable<LORRAVIA.SummaryStatistics> candidates)
    {
        if (candidates == null)
        {
            throw new ArgumentNullException(nameof(candidates));
        }

        // Start at the opposite extremes so the first accepted candidate sets both bounds.
        double retMin = double.MaxValue;
        double retMax = double.MinValue;
        foreach (LORRAVIA.SummaryStatistics stats in candidates)
        {
            double candidateMin = stats.min;
            double candidateMax = stats.max;
            // A candidate counts only if both ends have an absolute value below double.MaxValue,
            // so sentinels, infinities and NaN are skipped. For example, (-2, 5), (MaxValue,
            // MinValue) and (-1, 8) fold to (-2, 8), with the middle one dropped.
            if (!(Math.Abs(candidateMin) < double.MaxValue && Math.Abs(candidateMax) < double.MaxValue))
            {
                continue;
            }

            retMin = Math.Min(retMin, candidateMin);
            retMax = Math.Max(retMax, candidateMax);
        }

        // If nothing passed the filter, or the sequence was empty, retMin and retMax are still
        // MaxValue and MinValue, whose absolute values equal MaxValue, so readiness stays
        // NOT_APPLICABLE.
        Results.RangeReadiness retReadiness = Results.RangeReadiness.NOT_APPLICABLE;
        if (Math.Abs(retMin) < double.MaxValue && Math.Abs(retMax) < double.MaxValue)
        {
            retReadiness = Results.RangeReadiness.RANGE_READY;
        }

        return (retMin, retMax, retReadiness);
    }
}

/// <summary>
/// Candidate enumeration order for interstage support min/max folds: stages in mesh order first, then SRF results.
/// </summary>
public static class SupportInterstageSummaryCandidateEnumeration
{
    public static IEnumerable<LORRAVIA.SummaryStatistics> EnumerateStagedThenSrf(
        IEnumerable<KeyValuePair<LORRAVIA.Stage, ResultsForStage>> stagedResults,
        IEnumerable<KeyValuePair<LORRAVIA.SRFValue, ResultsForStage>> srfResults,
        Predicate<ResultsForStage> includeStage,
        Func<ResultsForStage, LORRAVIA.SummaryStatistics> selectSummaryStatistics)
    {
        // Because this is an iterator method, these null checks run only when the result is first
        // enumerated, not at the call itself.
        if (stagedResults == null)
        {
            throw new ArgumentNullException(nameof(stagedResults));
        }
        if (srfResults == null)
        {
            throw new ArgumentNullException(nameof(srfResults));
        }
        if (includeStage == null)
        {
            throw new ArgumentNullException(nameof(includeStage));
        }
        if (selectSummaryStatistics == null)
        {
            throw new ArgumentNullException(nameof(selectSummaryStatistics));
        }

        // Staged entries are filtered and mapped in the order the caller supplies them, and only
        // then SRF entries; nothing is sorted here.
        foreach (KeyValuePair<LORRAVIA.Stage, ResultsForStage> kv in stagedResults)
        {
            if (!includeStage(kv.Value))
            {
                continue;
            }

            yield return selectSummaryStatistics(kv.Value);
        }

        foreach (KeyValuePair<LORRAVIA.SRFValue, ResultsForStage> kv in srfResults)
        {
            if (!includeStage(kv.Value))
            {
                continue;
            }

            yield return selectSummaryStatistics(kv.Value);
        }
    }
}
