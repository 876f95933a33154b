using System;
using System.Collections.Generic;
using LORRAVIA;

namespace Rocfall3
{

    public class ResultsMetaData
    {
        /// <summary>
        /// Predefined data type category known to this program
        /// </summary>
        public enum RESULTS_DATA_CATEGORIES : int
        {
            /// <summary>
            /// Each category value equals its result type value, so casting between them keeps the
            /// number.
            /// </summary>
            GROUP_1 = (int)RESULT_DATA_TYPES.DATA_TYPE_EXAMPLE_1,
            GROUP_2 = (int)RESULT_DATA_TYPES.DATA_TYPE_EXAMPLE_2
        }

        /// <summary>
        /// The capacity is sized from the enum count, which only reserves memory and does not
        /// decide the display content.
        /// </summary>
        public static readonly IReadOnlyList<RESULTS_DATA_CATEGORIES> CATEGORY_DISPLAY_ORDER =
          new List<RESULTS_DATA_CATEGORIES>(LORRAVIA.EnumUtil<RESULTS_DATA_CATEGORIES>.Count)
          {
              RESULTS_DATA_CATEGORIES.GROUP_1,
              RESULTS_DATA_CATEGORIES.GROUP_2
          };

        /// <summary>
        /// This list sets both the order and the membership returned by getAllResultDataTypes and
        /// searched by nameToResultDataType.
        /// </summary>
        public static readonly IReadOnlyList<RESULT_DATA_TYPES> RESULTS_DISPLAY_ORDER =
          new List<RESULT_DATA_TYPES>(LORRAVIA.EnumUtil<RESULT_DATA_TYPES>.Count)
          {
              RESULT_DATA_TYPES.DATA_TYPE_EXAMPLE_1,
              RESULT_DATA_TYPES.DATA_TYPE_EXAMPLE_2
          };

        #region Constructors
        public ResultsMetaData(ResultsCache cache)
        {
            CachedResults = cache;
            _modelRanges = new Dictionary<UInt64, Tuple<double, double, Results.RangeReadiness>>();
        }
        #endregion

        #region Accessors

        /// <summary>
        /// Convenience function to convert a result data type into its enclosing category.
        /// </summary>
        /// <param name="dt"> result data type</param>
        /// <returns>Category of the result data type</returns>
        public static RESULTS_DATA_CATEGORIES ResultsDataTypeToCategory(RESULT_DATA_TYPES dt)
        {
            // Unknown types fall back to GROUP_1 rather than failing.
            switch(dt)
            {
                case RESULT_DATA_TYPES.DATA_TYPE_EXAMPLE_1:                
                    return RESULTS_DATA_CATEGORIES.GROUP_1;
                case RESULT_DATA_TYPES.DATA_TYPE_EXAMPLE_2:
                    return RESULTS_DATA_CATEGORIES.GROUP_2;
                default:
                    return RESULTS_DATA_CATEGORIES.GROUP_1;
            }
        }
        #endregion



        #region Static Helpers


        /// <summary>
        /// Convenience function that conveys the number of predefined result data types known to the program
        /// A 'predefined' result value data type is one that the program has defined, as opposed to user-defined
        /// </summary>
        /// <returns>Number of predefined result data types</returns>
        public static int GetNumPredefinedElementDataTypes()
        {
            // This is a fixed value and is not derived from RESULT_DATA_TYPES or
            // RESULTS_DISPLAY_ORDER.
            return 1;
        }
        #endregion



        #region ResultsMetaData public interface

        public ResultsCache CachedResults { get; private set; }

        public void clearModelRanges()
        {
            _modelRanges.Clear();
        }

        /// <summary>
        /// Sets the model range for a result type.  The most OPTIMISTC range will always prevail, 
        /// i.e. if there is an outright range already present, it will supersede any sample-based 
        /// range, even if the supplied one is from such a sample.  This because a sample-based range 
        /// will tend to under-estimate the range, whereas the confined elements 
        /// option will be an upper estimate.
        /// </summary>
        /// <param name="dataType">Result data type</param>
        /// <param name="range">Range of that data type as min, max, and whether or not such min or max is definitive</param>
        public void addModelRange(ulong dataType, Tuple<double, double, Results.RangeReadiness> range)
        {
            // Once a stored range is RANGE_READY it is never overwritten. Any other stored
            // readiness is replaced by whatever arrives, including another non-ready range.
            if(_modelRanges.ContainsKey(dataType))
            {
                // No matter what comes around, whether the confined elements option is turned on or not,
                // never allow a previous neverBeforeComputed to be replaced, or other "available" range, by 
                // anything else.  It's impractical to recompute outright value ranges between scenario playback
                // start/stop changes.
                if(_modelRanges[dataType].Item3 != Results.RangeReadiness.RANGE_READY)
                {
                    _modelRanges[dataType] = range;
                }
            }
            else
            {
                // A first range for a type is stored whatever its readiness. discardModelRange or
                // clearModelRanges is the only way to drop a ready range.
                _modelRanges.Add(dataType, range);
            }
        }

        /// <summary>
        /// Removes the model range (for all elements) for a result type, if it exists
        /// </summary>
        /// <param name="dataType">Result data type</param>
        public void discardModelRange(ulong dataType)
        {
            _modelRanges.Remove(dataType);
        }

        /// <summary>
        /// Get the interstage minimum, maximum, and range readiness (confined or sample-wise) for the given result data type. 
        /// This value represents the minimum and/or maximum values of the data set at any interstage in the playback time series. 
        /// Range readiness is an enum telling whether or not the range amounts to a confined elements range, where the min 
        /// and/or the max can only get no worse by factors involving other cases or resilience.
        /// </summary>
        /// <param name="dataType">Result data type</param>
        /// <param name="min">Minimum of the range, or double.MaxValue if no range is known</param>
        /// <param name="max">Maximum of the range, or double.MinValue if no range is known</param>
        /// <returns>Range readiness of the stored range, or NOT_YET_COMPUTED if no range is known</returns>
        public Results.RangeReadiness getInterstageRange(ulong dataType, out double min, out double max)
        {
            Results.RangeReadiness result = Results.RangeReadiness.NOT_YET_COMPUTED;
            // With no range, min is greater than max. Callers can detect this inverted pair or
            // check for NOT_YET_COMPUTED.
            min = double.MaxValue;
            max = double.MinValue;

            Tuple<double, double, Results.RangeReadiness> temp;
            if(_modelRanges.TryGetValue(dataType, out temp))
            {
                min = temp.Item1;
                max = temp.Item2;
                result = temp.Item3;
            }

            return result;
        }

        public List<UInt64> getAllResultDataTypes()
        {
            // First count up the number of supported data types, so memory is not wasted
            int total_num_ordered_data_types = RESULTS_DISPLAY_ORDER.Count;
            var sortedDataTypes = new List<UInt64>(total_num_ordered_data_types);
            // Then add them all
            for(int i = 0; i < total_num_ordered_data_types; ++i)
            {
                // The enum value is widened to UInt64 so the result can be used as a key in
                // _modelRanges and similar maps.
                sortedDataTypes.Add((UInt64)RESULTS_DISPLAY_ORDER[i]);
            }
            return sortedDataTypes;
        }



        /// <summary>
        /// Convenience function to convert the result datatype name into its corresponding enum
        /// If no match found, returns UINT64_MAX
        /// </summary>
        /// <param name="name">The result data type name/label string</param>
        /// <returns>The result data type enum, if found, or UINT64_MAX</returns>
        public UInt64 nameToResultDataType(string name)
        {
            // UInt64.MaxValue is the not-found marker and cannot collide with a listed type.
            UInt64 result = UInt64.MaxValue;

            List<UInt64> allDataTypesInOrder = getAllResultDataTypes();

            foreach(var dt in allDataTypesInOrder)
            {
                // Only names without units are compared, so a label that includes units never
                // matches.
                if(resultDataTypeToName(dt) == name)
                {
                    result = dt;
                    break;
                }
            }
            return result;
        }


        /// <summary>
        /// Convenience function to convert a result data type into a display-friendly string
        /// Where is it known, units are included after the displayed name, such as Displacement [m].
        /// Returns null if such a result data type name cannot be found
        /// </summary>
        /// <param name="dataType">Result data type, possibly user defined</param>
        /// <param name="include_units">Whether or not to include the string with units as parentheticals</param>
        /// <param name="units">Unit system, such as US in or SI m, or some user defined one</param>
        /// <returns>Display-friendly string with optional unit suffix, or null if unknown enum</returns>
        public string resultDataTypeToName(UInt64 dataType, bool include_units = false, Units units = null)
        {
            string result = null;
            // The cast to int truncates the 64-bit value. For example, 0x1_0000_0000 becomes 0, so
            // large values could pass this check.
            if((int)dataType < EnumUtil<RESULT_DATA_TYPES>.Count)
            {
                result = predefinedResultDataTypeToName((RESULT_DATA_TYPES)dataType, include_units, units);
            }
            return result;
        }


        /// <summary>
        /// Convenience function to convert a predefined result data type into a display-friendly string
        /// </summary>
        /// <param name="dataType">A Model result data type</param>
        /// <param name="include_units">Whether or not to append the units in brackets</param>
        /// <param name="units">Unit system used for the unit suffix</param>
        /// <returns>Description of the result data type with optional unit suffix</returns>
        public static string predefinedResultDataTypeToName(RESULT_DATA_TYPES dataType, bool include_units = false, Units units = null)
        {
            string result = EnumViewConverter.GetEnumDescription(dataType);
            // The single & still evaluates both sides, with the same result here because neither
            // side has side effects.
            if(result != null & include_units && units != null)
            {
                result += " ";
                // Example: the description "X" with a length unit "m" gives "X [m]".
                result += DataTypeUnits((ulong)dataType, units);
            }
            return result;
        }



        public static string DataTypeUnits(ulong dataType, Units units,
                                            bool include_brackets = true,
                                            Units.LabelLength label_length = Units.LabelLength.SHORT)
        {
            // Note that not all of these have units associated with them. But for display
            // purposes, it's good to show what units the results are being displayed as, such 
            // as degrees °, pct %, mph, ksi's, etc.

            string unit_suffix = "";
            // A type not handled here gets an empty suffix, and no brackets are added for it.
            switch((RESULT_DATA_TYPES)dataType)
            {

                // units is dereferenced only for matched types, so a null units argument fails for
                // the listed types.
                case RESULT_DATA_TYPES.DATA_TYPE_EXAMPLE_1: unit_suffix = units.length(label_length);
                    break;
                case RESULT_DATA_TYPES.DATA_TYPE_EXAMPLE_2: unit_suffix = units.sigma(label_length);
                    break;
            }
            if(include_brackets && unit_suffix != "")
            {
                string s = unit_suffix;
                unit_suffix = "[" + s + "]";
            }

            return unit_suffix;
        }


        /// <summary>
        /// Convenience function to convert a result data type into its corresponding icon file
        /// </summary>
        /// <param name="dataType">A Model result data type</param>
        /// <returns>Relative path and file of icon (relative to the rocfall3 directory)</returns>
        public static string predefinedDataTypeToIcon(UInt64 dataType)
        {
            // This is a resource path prefix. An unknown type gives an empty string instead of a
            // bare folder path.
            string result = @"/Rocfall3/Icons/results/";

            // Keep in mind this icon prefix function will be referenced by the main Model as well.
            switch(dataType)
            {

                case (ulong)RESULT_DATA_TYPES.DATA_TYPE_EXAMPLE_1:
                    result += @"dt_ux.ico";
                    break;
                case (ulong)RESULT_DATA_TYPES.DATA_TYPE_EXAMPLE_2:
                    result += @"dt_uy.ico";
                    break;
                default:
                    result = "";
                    break;
            }
            return result;
        }


        /// <summary>
        /// Makes a full absolute path to the results file based upon the base filename
        /// </summary>
        /// <param name="baseFilename">Filename of the model in question</param>
        /// <returns>Full path and filename of the results file</returns>
        public static string getResultsFilename(string baseFilename)
        {
            // The folder name and prefix are joined with no separator, so any separator must
            // already be part of getResultsFolderName's return value.
            return Results.getResultsFolderName(baseFilename) + Results.RESULTS_FILE_PREFIXES[Results.FileTypes.FILE_RESULT_TYPE_1] + ".r3Dresults";
        }

        #endregion

        private Dictionary<UInt64, Tuple<double, double, Results.RangeReadiness>> _modelRanges;
    }
}
