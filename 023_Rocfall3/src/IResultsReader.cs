/*
 * Declares a reader that checks whether results are available and fills a given list with them. It
 * also lists result data types with display and file labels.
 */
using System.Collections.Generic;
using LORRAVIA;

namespace Rocfall3
{
    public interface IResultsReader
    {
        void ReadResults(List<ComputedResults> resultsDestination);
        bool AreResultsAvailable();
    }

    public enum RESULT_DATA_TYPES
    {
        [DescriptionWithFileLabel("Data Type 1", "DataType1")]
        DATA_TYPE_EXAMPLE_1,
        [DescriptionWithFileLabel("Data Type 2", "DataType2")]
        DATA_TYPE_EXAMPLE_2
    }
}
