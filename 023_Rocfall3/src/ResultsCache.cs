using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using devDept.Geometry;
using RF3Engine;
using static Rocfall3.Results;
using LORRAVIA;

namespace Rocfall3
{
	/// <summary>
	/// A wrapper class around the <see cref="Result"/>. It computes relevant metadata when a new result is injected, 
    /// to make it easier to access the results. 
    /// 
    /// It is managed by the current <see cref="Project"/>.
	/// </summary>
	public class ResultsCache
    {
        private ComputeResultsWrapper<Point3D, Vector3D, IndexTriangle, Quaternion, ResultsMatrix> _result;
        private ResultsMetaData _ResultsMetaData;

        /// <summary>
        /// A list of rocks in <see cref="_result"/>. A single rock id may have produced multiple results,
        /// if it was seeded from multiple seeders; only the first result of each rock is kept.
        /// This is a heavily simplified version of <see cref="ResultsCache.Result"/>.
        /// </summary>
        private readonly List<ComputedResults> _rawResults = new List<ComputedResults>();

        public ResultsCache(Units units)
        {
            this.units = units;
            _ResultsMetaData = new ResultsMetaData(this);
            ResultsMetaDataRead = false;
        }

        public Units units { get; }
        public bool ResultsMetaDataRead { get; private set; }

        public IReadOnlyCollection<ComputedResults> RawResults => _rawResults.AsReadOnly();

        #region Memory Mapped File loading


        public ComputeResultsWrapper<Point3D, Vector3D, IndexTriangle, Quaternion, ResultsMatrix> Result
        {
            get => _result;
            set
            {
                // The previous wrapper is disposed before being replaced, so any reference to it
                // taken earlier must not be used after this assignment.
                _result?.Dispose();
                _result = value;
                // The list is rebuilt from scratch on every assignment, and assigning null leaves
                // it empty.
                _rawResults.Clear();
                // Tracks rock ids already kept, so that only the first result for each rock is
                // added.
                HashSet<int> rocksSet = new HashSet<int>();

                if (_result != null)
                {
                    foreach (var pathResult in _result.results)
                    {
                        var computed = new ComputedResults(units) {pathResult = pathResult};
                        // FinishRead runs for every path result, including duplicates that are
                        // then thrown away.
                        computed.FinishRead();
                        if (!rocksSet.Contains(computed.pathResult.rock_id))
                        {
                            _rawResults.Add(computed);
                            rocksSet.Add(computed.pathResult.rock_id);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true if there are computed results available.
        /// </summary>
        public bool HasVaidResults()
        { 
            // The null check never fires, because the list is readonly and created with the
            // object.
            return _rawResults != null && _rawResults.Count > 0;
        }


        public bool AllResultsRead { get; set; }

        #endregion

        /// <summary>
        /// Clears current results.
        /// </summary>
        public void clearResults()
        {
            // Clears the model ranges along with the list, but the wrapper in Result is kept and
            // not disposed.
            ResultsMetaData.clearModelRanges();
            _rawResults.Clear();
        }

        /// <summary>
        /// This method is used to quickly populate the the current charting framework. 
        /// Reading the <see cref="ComputedResults"/> from the binary file can be very slow, 
        /// so if this method is not used, the <see cref="ComputedResults"/> will 
        /// progressively be read and charted vs. all at once.
        /// </summary>
        public void readAllResults(bool clearExistingResults, IResultsReader resultsReader)
        {
            // Without clearing, the reader appends to the existing list, so the same rocks can
            // appear twice.
            if (clearExistingResults)
            {
                clearResults();
            }

            // The reader fills the cache's own list directly. The direct reader does not remove
            // duplicate rock ids the way the Result setter does.
            resultsReader.ReadResults(_rawResults);
        }

        /// <summary>
        /// Given a result type, provides a list of compatible data types whose results would make sense
        /// in a chart plot.
        /// </summary>
        /// <param name="material"></param>
        /// <returns></returns>
        public List<ulong> getAllDataTypesForResultGroup(ResultGroup material)
        {
            // Any group other than the rocks (their paths and path points) returns null rather
            // than an empty list, so callers must check for null.
            List<ulong> dataTypes = null;
            switch (material)
            {
                case ResultGroup.ROCKS:
                    dataTypes = ResultsMetaData.getAllResultDataTypes();
                    break;
            }
            return dataTypes;
        }

        /// <summary>
        /// Given a result group and a data type in the group, return the human readable string.
        /// </summary>
        /// <param name="mat"></param>
        /// <param name="dataType"></param>
        /// <param name="include_units"></param>
        /// <param name="units"></param>
        /// <returns></returns>
        public string DataTypeToName(ResultGroup mat, ulong dataType, bool include_units = false, Units units = null)
        {
            // The named argument order differs from the engine call, which takes units before
            // include_units.
            return Results.DataTypeToName(mat, dataType, units, include_units);
        }

        public ResultsMetaData ResultsMetaData => _ResultsMetaData;

        
    }
}
