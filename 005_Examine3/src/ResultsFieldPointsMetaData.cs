using System;
using System.Collections.Generic;
using devDept.Geometry;
using LORRAVIA;

namespace Examine3
{
    /// <summary>
    /// Contains the meta-information needed to lookup the data for a given field point, as well as abstracting
    /// loading and managing our external field point data
    /// Derived from Results.cs metadata - just didn't want to clutter that file any more than it already was
    /// </summary>
    public class ResultsFieldPointsMetaData
    {
        //The order we want to hierarchically resports our data categories
        public static readonly List<FIELD_POINT_DATA_CATEGORIES> FIELD_POINT_CATEGORY_DISPLAY_ORDER;

        //Category of field point data types
        public enum FIELD_POINT_DATA_CATEGORIES
        {
            STRESSES,
            DISPLACEMENTS,
            USERS,
        }

        /// <summary>
        /// Cache shared with the stage results this metadata is read for.
        /// </summary>
        public ResultsCache CachedResults { get; private set; }
        //Field points per solid lookup for single stage - acts as a 
        //(as it does not know the total # of nodes, since some may be stored in geoview, others in external files
        Dictionary<ulong, Tuple<double, double, Results.RangeReadiness>> _modelFieldPointRanges;

        public ResultsFieldPointsMetaData(ResultsCache cache)
        {
            CachedResults = cache;

            _modelFieldPointRanges = new Dictionary<ulong, Tuple<double, double, Results.RangeReadiness>>();
        }

        #region Lookup/Read operations
        /// <summary>
        /// Builds the field point results file path from the results folder, the stress-grid prefix
        /// and the stage text, with the ".ex3results" extension.
        /// </summary>
        public static string getResultsFieldPointsFilename(string baseFilename, Stage stage, IStagedProject stageSource)
        {
            return Results.getResultsFolderName(baseFilename) + Results.RESULTS_FILE_PREFIXES[Results.FileTypes.STRESS_GRIDS] + "-" + Results.getResultsFilenameStageText(stage, stageSource) + ".ex3results";
        }
        #endregion Lookup/Read operations

        /// <summary>
        /// Field point IDs below the number of solid data types share the node data type numbering;
        /// any larger ID is treated as a separate type.
        /// </summary>
        public static bool IsFieldPointTypeANodeDataType(ulong data_type) {return (int)data_type < EnumUtil<SOLID_DATA_TYPES>.Count;}
    }
}
