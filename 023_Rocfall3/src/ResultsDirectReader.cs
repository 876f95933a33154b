/*
 * Turns each path result in res into a finished ComputedResults and appends it to the caller's
 * list. Unlike the cache's Result setter, it keeps repeated rock ids and never clears the
 * destination.
 */
using static Rocfall3.Results;
using RF3Engine;
using LORRAVIA;
using System.Collections.Generic;
using System.Windows;

namespace Rocfall3
{
    public class ResultsDirectReader : IResultsReader
    {
        public ResultsDirectReader(Units units)
        {
            this.units = units;
        }

        public Units units { get; }
        public ComputeResultsWrapper<devDept.Geometry.Point3D, devDept.Geometry.Vector3D, devDept.Geometry.IndexTriangle, devDept.Geometry.Quaternion, ResultsMatrix> res { get; set; }

        public bool AreResultsAvailable()
        {
            // Only a Success status counts as available.
            return res != null && res.resultsStatus == eResultStatus.Success;
        }

        public void ReadResults(List<ComputedResults> resultsDestination)
        {

            // When res is null, nothing is added and no error is raised.
            if (res != null)
            {
                foreach (var pathResult in res.results)
                {
                    var computed = new ComputedResults(units) { pathResult = pathResult };
                    computed.FinishRead();
                    resultsDestination.Add(computed);
                }
            }
        }
    }
}
