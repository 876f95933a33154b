using static Rocfall3.Results;
using System;
using System.Collections.Generic;
using System.Linq;
using LORRAVIA;

namespace Rocfall3
{
    /// <summary>
    /// Encapsulates a computed result set that houses all results for elements (which may be grouped).
    /// Each result set is segregated by source/scenario, order of progression (load symmetry permutation), element group. 
    /// Each result set contains one or more sets of result data for a single result category, such as displacements.
    /// Each result category result data set may contain multiple data types (DISPLACEMENT: X and Y, over/undercrossings: 
    /// entry X,Y,velocity, exit X,Y, velocity, overturning moment, etc).
    /// </summary>
    public class ComputedResults
    {
        protected List<ResultByDataType> result_data_types = new List<ResultByDataType>();

        # region Constructors

        /// <summary>
        /// Class constructor - sets up the result data types held by this object.
        /// </summary>
        /// <param name="units">Unit system of the results</param>
        public ComputedResults(Units units)
        {
            this.units = units;
            IsFinishedReading = false;
            EngineErrorStatus = Results.EngineError.NONE;
            // Only TranslationalVelocity is registered. GetResultDataType returns null for any
            // other type.
            result_data_types.Add(new ResultByDataType(this, ResultType.TranslationalVelocity));
        }
        #endregion


        public RF3Engine.PathResultWrapper<devDept.Geometry.Point3D, devDept.Geometry.Vector3D, devDept.Geometry.IndexTriangle, devDept.Geometry.Quaternion, Results.ResultsMatrix> pathResult { get; set; }

        /// <summary>
        /// The interpolated positions of the rockfall to be played back according to time
        /// </summary>
        public InterpolatedRockPath interpolatedData { get; protected set; }


        /// <summary>
        /// Finds the element data type with the given name
        /// </summary>
        /// <param name="type">Result type to look for</param>
        /// <returns>ElementResultDataByType, if found, else null</returns>
        public ResultByDataType GetResultDataType(IResultType type)
        {
            // SingleOrDefault throws if the same type was registered twice.
            return result_data_types.SingleOrDefault(x => x.DataType == type);
        }

        #region general properties



        /// <summary>
        /// Returns state of the object regarding whether or not all data has been read
        /// </summary>
        /// <returns>True if all data has been read, false otherwise</returns>
        public bool IsFinishedReading { get; private set; }


        /// <summary>
        /// Makes a note that the object data has been totally read in, and builds the 
        /// interpolated rock path used for playback.
        /// </summary>
        public void FinishRead()
        {
            // pathResult must be assigned before this call, because the interpolated path is built
            // from it here.
            interpolatedData = new InterpolatedRockPath(pathResult, units);
            IsFinishedReading = true;
        }

        #endregion

        public Results.EngineError EngineErrorStatus { get; private set; }


        public LORRAVIA.Units units { get; }





        public void CreateStatsFromAllResults()
        {
            var translationalVelocities = GetResultDataType(ResultType.TranslationalVelocity);
            // When the data sets are null, the existing summary statistics are left unchanged.
            if (translationalVelocities.DataTypeNumericalDataSets == null) return;
            if(translationalVelocities.DataTypeNumericalDataSets?.Count > 0)
            {
                var dataTypeNumericalDataSets = translationalVelocities.DataTypeNumericalDataSets;
                Dictionary<ulong, SummaryStatistics> newStats = new Dictionary<ulong, SummaryStatistics>(dataTypeNumericalDataSets.Count);
                foreach(var dt_nds_kv in dataTypeNumericalDataSets)
                {
                    ulong id = dt_nds_kv.Key;
                    NumericalDataSet newStat = dt_nds_kv.Value;
                    // Recalculating before reading keeps the summary in line with any data added
                    // since the last calculation.
                    newStat.recalculate();
                    newStats[id] = newStat.GetSummaryStats();
                }
                // Replaces the whole statistics map, keyed by the same IDs as the data sets.
                translationalVelocities.SetSummaryStats(newStats);
            }
        }
    }
}
