/*
 * Holds one result data type for a parent ComputedResults, with summary statistics and numerical
 * data sets both keyed by ulong. FileRead starts false and can only be changed inside the class.
 */
using System.Collections.Generic;
using devDept.Geometry;
using RF3Engine;
using static Rocfall3.Results;
using LORRAVIA;

namespace Rocfall3
{
    /// <summary>
    /// A single result column in results, when combined with a result group creates a 
    /// result category.  
    /// </summary>
    public class ResultByDataType
    {
        private Dictionary<ulong, SummaryStatistics> _summaryStats;
        public Dictionary<ulong, NumericalDataSet> DataTypeNumericalDataSets;


        public ResultByDataType(ComputedResults parent, IResultType type)
        {
            Parent = parent;
            DataType = type;
            FileRead = false;
        }

        #region properties

        public ComputedResults Parent { get; private set; }

        public IResultType DataType { get; set; }

        public bool FileRead { get; private set; }

        /// <summary>
        /// Null until SetSummaryStats is first called. It exposes the dictionary that was passed
        /// in, not a copy, so changes made through the caller's reference show through here.
        /// </summary>
        public IReadOnlyDictionary<ulong, SummaryStatistics> SummaryStats => _summaryStats;

        public void SetSummaryStats(Dictionary<ulong, SummaryStatistics> newStats)
        {
            _summaryStats = newStats;
        }
        #endregion


        public bool getDataTypeRead(ulong dataType)
        {
            return false;
        }
    }
}
