/*
 * Merges the bounding boxes of several bounded queries into one box that encloses all of them.
 */
using System;
using System.Collections.Generic;

namespace BlockModel
{
    public static class BoundingMinMaxHelper
    {
        /// <summary>
        /// Takes the smallest start and the largest end per axis: boxes (0,0,0)-(2,2,2) and
        /// (1,-1,0)-(3,1,1) give (0,-1,0)-(3,2,2). An empty input returns a start of all
        /// int.MaxValue and an end of all int.MinValue, which is an inverted box.
        /// </summary>
        public static Tuple<(int I, int J, int K), (int I, int J, int K)> CombineMinMaxes(IEnumerable<IBoundedBlockModelQuery> MinMaxes)
        {
            var minI = int.MaxValue;
            var minJ = int.MaxValue;
            var minK = int.MaxValue;

            var maxI = int.MinValue;
            var maxJ = int.MinValue;
            var maxK = int.MinValue;

            foreach (var query in MinMaxes)
            {
                var (start, end) = query.GetBoundingMinMax();
                minI = Math.Min(minI, start.Item1);
                minJ = Math.Min(minJ, start.Item2);
                minK = Math.Min(minK, start.Item3);

                maxI = Math.Max(maxI, end.Item1);
                maxJ = Math.Max(maxJ, end.Item2);
                maxK = Math.Max(maxK, end.Item3);
            }

            return Tuple.Create((minI, minJ, minK), (maxI, maxJ, maxK));
        }
        
    }
}
