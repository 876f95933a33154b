/*
 * Carries a filter's outcome: a success with its set of kept triangle indices and an empty
 * message, or a failure with a message and a null result set.
 */
using System.Collections.Generic;

namespace LORRAVIA.Imprinting
{
    public class FilterResult
    {
        public bool Succeed { get; }
        public string ErrorMessage { get; }
        public HashSet<int> FilteredResults { get; }

        /// <summary>
        /// The constructor is private, so results come only from the two factory methods below.
        /// </summary>
        private FilterResult(bool succeed, string errorMsg, HashSet<int> filtered = null)
        {
            Succeed = succeed;
            ErrorMessage = errorMsg;
            FilteredResults = filtered;
        }

        public static FilterResult MakeFailureResult(string errorMsg)
        {
            return new FilterResult(false, errorMsg);
        }

        public static FilterResult MakeSucceedResult(HashSet<int> filtered)
        {
            return new FilterResult(true, string.Empty, filtered);
        }
    }
}
