/*
 * Holds one stage's results, split into a solids part and a field-points part that are created at
 * construction and share the stage's cache. getAllMinMaxValuesUsingReferenceStage merges the two
 * parts' data for each type into fresh statistics against a reference stage.
 * CreateSolidStatsFromAllResults and CreateSolidStatsForResult instead add field point data into
 * the solids' own data sets and push the summaries back into Solids. StageRead stays false until
 * FinishRead is called.
 */
using System.Collections.Generic;
using LORRAVIA;
using Results = Examine3.Results;

namespace Examine3
{
    /// <summary>
    /// A mapper for the Results - looking up a solid by ID provides a Results.SolidResults with the results at that solid.
    /// </summary>
    public class ResultsForStage
    {
        public readonly ResultsCache Cache;
        public readonly Stage CurrentStage;

        public bool ReadError = false;

        /// <summary>
        /// Cache and CurrentStage are assigned before the two parts are created, because both parts
        /// receive this object while the constructor is still running.
        /// </summary>
        public ResultsForStage(ResultsCache cache, Stage stage)
        {
            Cache = cache;
            CurrentStage = stage;
            StageRead = false;
            EngineErrorStatus = Results.EngineError.NONE;
            Solids = new ResultsSolidsForStage(this);
            FieldPoints = new ResultsFieldPointsForStage(this);
        }

        public bool StageRead { get; private set; }
        public void FinishRead()
        {
            //We don't set this flag in the constructor, but we need (causing a deadlock on a stage tool update-check),
            //as the inner stuff accesses the results cache, which can try to call the use this stage if nothing's 
            //loaded already
            StageRead = true;
        }

        public Results.EngineError EngineErrorStatus { get; private set; }

        public ulong TotalNumNodes { get; private set; }

        public ResultsSolidsForStage Solids { get; private set; }
        public ResultsFieldPointsForStage FieldPoints { get; private set; }

        #region Stats
        /// <summary>
        /// For every type in the solid results, a new totals set is filled with that type's solid
        /// data plus any field point data for the same type, then recalculated. Types found only in
        /// the field point results get no entry. A type whose totals hold no data keeps the empty
        /// stats from getEmptyStats. For example, 4 solid values and 2 field point values give
        /// num_data 6, with min and max taken over all 6.
        /// </summary>
        public Dictionary<ulong, SummaryStatistics> getAllMinMaxValuesUsingReferenceStage(ResultsForStage referenceResults)
        {
            Dictionary<ulong, SummaryStatistics> rval = new Dictionary<ulong, SummaryStatistics>();

            //Map of datatype to NumericalDataSet, ordered by node number
            Dictionary<ulong, NumericalDataSet> nodeResults = Solids.getAllMinMaxValuesUsingReferenceStage(referenceResults.Solids);
            Dictionary<ulong, NumericalDataSet> fieldPointResults = FieldPoints.getAllMinMaxValuesUsingReferenceStage(referenceResults.FieldPoints);

            foreach(KeyValuePair<ulong, NumericalDataSet> kvp in nodeResults)
            {
                SummaryStatistics sumStats = SummaryStatistics.getEmptyStats();
                rval.Add(kvp.Key, sumStats);

                NumericalDataSet totals = new NumericalDataSet();
                totals.data += kvp.Value.GetAllData();

                NumericalDataSet fieldPointData;
                if (fieldPointResults.TryGetValue(kvp.Key, out fieldPointData))
                {
                    totals.data += fieldPointData.GetAllData();
                }

                // Adding data does not update the mean, deviation, min and max, so recalculate
                // must run before they are read.
                totals.recalculate();

                if (totals.num_data > 0)
                {
                    sumStats.mean = totals.mean;
                    sumStats.stdv = totals.std_dev;
                    sumStats.min = totals.min;
                    sumStats.max = totals.max;
                    sumStats.num_data = totals.num_data;

                    totals.copy_data_to(ref sumStats.data);
                }
            }

            return rval;
        }

        /// <summary>
        /// Only SOLIDS has comparison measures, one per SOLID_DATA_TYPES value; every other
        /// material gives 0.
        /// </summary>
        public int getNumResultsComparisonMeasures(Results.Material mat)
        {
            int rval = 0;
            switch(mat)
            {
                case Results.Material.SOLIDS:
                    rval = EnumUtil<SOLID_DATA_TYPES>.Count;
                    break;
                default:
                    break;
            }
            return rval;
        }

        /// <summary>
        /// Returns without touching stats if either part has a null or empty set of data sets.
        /// Field point data is added into the solid data set itself. Only types present in both
        /// parts get a summary, and SetSummaryStats receives just those.
        /// </summary>
        public void CreateSolidStatsFromAllResults()
        {
            if (Solids?.DataTypeNumericalDataSets == null || Solids.DataTypeNumericalDataSets.Count == 0)
                return;
            if (FieldPoints?.DataTypeNumericalDataSets == null || FieldPoints.DataTypeNumericalDataSets.Count == 0)
                return;

            Dictionary<ulong, SummaryStatistics> stats = new Dictionary<ulong, SummaryStatistics>(Solids.DataTypeNumericalDataSets.Count);
            foreach (KeyValuePair<ulong, NumericalDataSet> kvp in Solids.DataTypeNumericalDataSets)
            {
                ulong resultType = kvp.Key;
                NumericalDataSet soliddata = kvp.Value;
                NumericalDataSet fpdata;
                if (FieldPoints.DataTypeNumericalDataSets.TryGetValue(resultType, out fpdata))
                {
                    //NOTE: adds to same NumericalDataSet, does not recreate
                    soliddata.data += fpdata.GetAllData();

                    //Need to manually update the averaging, min, max etc
                    soliddata.recalculate();

                    stats[resultType] = soliddata.GetSummaryStats();
                }
            }

            Solids.SetSummaryStats(stats);
        }

        /// <summary>
        /// Single-type form of CreateSolidStatsFromAllResults: it does nothing unless both parts
        /// hold data for dataType, and then adds that one summary through AddSummaryStats.
        /// </summary>
        public void CreateSolidStatsForResult(ulong dataType)
        {
            if (Solids?.DataTypeNumericalDataSets == null || Solids.DataTypeNumericalDataSets.Count == 0)
                return;
            if (FieldPoints?.DataTypeNumericalDataSets == null || FieldPoints.DataTypeNumericalDataSets.Count == 0)
                return;

            NumericalDataSet solidData, fieldPointData;
            if (Solids.DataTypeNumericalDataSets.TryGetValue(dataType, out solidData) &&
                FieldPoints.DataTypeNumericalDataSets.TryGetValue(dataType, out fieldPointData))
            {
                solidData.data += fieldPointData.GetAllData();
                solidData.recalculate();
                Solids.AddSummaryStats(dataType, solidData.GetSummaryStats());
            }
        }     

        #endregion //Stats

    }

}
