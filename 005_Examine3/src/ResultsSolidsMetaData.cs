/*
 * Describes the solid result data types and keeps per-type value ranges. Every data type is a
 * ulong id. Ids whose int cast is below the SOLID_DATA_TYPES count are predefined enum values,
 * with a fixed display order, a category, a name, a units label and an icon path. Larger ids are
 * user data, resolved by name through the ResultsCache given to the constructor. Callers store a
 * (min, max, readiness) range per id with addModelSolidRange, read it back with
 * getInterstageRange, and reset it with discardModelSolidRange or clearModelSolidRanges.
 */
using LORRAVIA;
using static Examine3.Results;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Examine3
{
    /// <summary>
    /// A meta data class for solids results, similar in concept to the ResultsMetaData subtype in ToolkitPointMetaData.cs or ResultsMetaData in ToolkitMeshMetaData.cs.
    /// There's only one of these and it generically provides data on the solids results.
    /// </summary>
    public class ResultsSolidsMetaData
    {
        # region Static
        /// <summary>
        /// Groups data types for display. SolidDataTypeToCategory never returns USERS, so any
        /// grouping of user data under USERS has to happen in the caller.
        /// </summary>
        public enum SOLID_DATA_CATEGORIES
        { STRESSES, DISPLACEMENTS, STRENGTH_FACTOR, JOINT_DATA, USERS };

        /// <summary>
        /// The capacity is only a preallocation hint. The list holds the five categories in the
        /// order they are displayed.
        /// </summary>
        public static readonly IReadOnlyList<SOLID_DATA_CATEGORIES> SOLID_CATEGORY_DISPLAY_ORDER = new List<SOLID_DATA_CATEGORIES>(EnumUtil<SOLID_DATA_CATEGORIES>.Count)
        {
            SOLID_DATA_CATEGORIES.STRESSES,
            SOLID_DATA_CATEGORIES.DISPLACEMENTS,
            SOLID_DATA_CATEGORIES.STRENGTH_FACTOR,
            SOLID_DATA_CATEGORIES.JOINT_DATA,
            SOLID_DATA_CATEGORIES.USERS,
        };

        /// <summary>
        /// getAllSolidDataTypes walks this list, so it sets the order of the predefined types and
        /// which of them get listed. It also limits what nameToSolidDataType can find. It holds 26
        /// entries, and a predefined type left out of it cannot be enumerated or found by name
        /// through those methods.
        /// </summary>
        public static readonly IReadOnlyList<SOLID_DATA_TYPES> SOLID_DISPLAY_ORDER = new List<SOLID_DATA_TYPES>(EnumUtil<SOLID_DATA_TYPES>.Count)
        {
            SOLID_DATA_TYPES.MEAN_STRESS,
            SOLID_DATA_TYPES.DIFFERENTIAL_STRESS,
            SOLID_DATA_TYPES.VON_MISES_STRESS,
            SOLID_DATA_TYPES.ANGELIER_STRESS_RATIO,
            SOLID_DATA_TYPES.SIGMA3_OVER_SIGMA1,
            SOLID_DATA_TYPES.SIGMA_1,
            SOLID_DATA_TYPES.SIGMA_2,
            SOLID_DATA_TYPES.SIGMA_3,
            SOLID_DATA_TYPES.DISPLACEMENT_X,
            SOLID_DATA_TYPES.DISPLACEMENT_Y,
            SOLID_DATA_TYPES.DISPLACEMENT_Z,
            SOLID_DATA_TYPES.TOTAL_DISPLACEMENT,
            SOLID_DATA_TYPES.SIGMA_XX,
            SOLID_DATA_TYPES.SIGMA_YY,
            SOLID_DATA_TYPES.SIGMA_ZZ,
            SOLID_DATA_TYPES.SIGMA_XY,
            SOLID_DATA_TYPES.SIGMA_XZ,
            SOLID_DATA_TYPES.SIGMA_YZ,
            SOLID_DATA_TYPES.STRENGTH_FACTOR,
            SOLID_DATA_TYPES.SPALLING,
            SOLID_DATA_TYPES.NORMAL_DISPLACEMENT,
            SOLID_DATA_TYPES.TANGENTIAL_DISPLACEMENT,
            SOLID_DATA_TYPES.NORMAL_STRESS,
            SOLID_DATA_TYPES.SHEAR_STRESS,
            SOLID_DATA_TYPES.SLIP_TENDENCY,
            SOLID_DATA_TYPES.DILATION_TENDENCY
        };
        
        /// <summary>
        /// Maps each type to its category through fall-through case groups. Any type not named,
        /// SPALLING among them, reaches the default and is reported as DISPLACEMENTS.
        /// </summary>
        public static SOLID_DATA_CATEGORIES SolidDataTypeToCategory(SOLID_DATA_TYPES dt)
        {
            switch (dt)
            {
                case SOLID_DATA_TYPES.SIGMA_1:
                case SOLID_DATA_TYPES.SIGMA_2:
                case SOLID_DATA_TYPES.SIGMA_3:
                case SOLID_DATA_TYPES.MEAN_STRESS:
                case SOLID_DATA_TYPES.DIFFERENTIAL_STRESS:
                case SOLID_DATA_TYPES.VON_MISES_STRESS:
                case SOLID_DATA_TYPES.ANGELIER_STRESS_RATIO:
                case SOLID_DATA_TYPES.SIGMA3_OVER_SIGMA1:
                case SOLID_DATA_TYPES.SIGMA_XX:
                case SOLID_DATA_TYPES.SIGMA_YY:
                case SOLID_DATA_TYPES.SIGMA_ZZ:
                case SOLID_DATA_TYPES.SIGMA_XY:
                case SOLID_DATA_TYPES.SIGMA_YZ:
                case SOLID_DATA_TYPES.SIGMA_XZ:
                    return SOLID_DATA_CATEGORIES.STRESSES;

                case SOLID_DATA_TYPES.DISPLACEMENT_X:
                case SOLID_DATA_TYPES.DISPLACEMENT_Y:
                case SOLID_DATA_TYPES.DISPLACEMENT_Z:
                case SOLID_DATA_TYPES.TOTAL_DISPLACEMENT:
                    return SOLID_DATA_CATEGORIES.DISPLACEMENTS;

                case SOLID_DATA_TYPES.STRENGTH_FACTOR:
                    return SOLID_DATA_CATEGORIES.STRENGTH_FACTOR;

                case SOLID_DATA_TYPES.NORMAL_DISPLACEMENT:
                case SOLID_DATA_TYPES.TANGENTIAL_DISPLACEMENT:
                case SOLID_DATA_TYPES.NORMAL_STRESS:
                case SOLID_DATA_TYPES.SHEAR_STRESS:
                case SOLID_DATA_TYPES.SLIP_TENDENCY:
                case SOLID_DATA_TYPES.DILATION_TENDENCY:
                    return SOLID_DATA_CATEGORIES.JOINT_DATA;

                default:
                    return SOLID_DATA_CATEGORIES.DISPLACEMENTS;
            }
        }

        /// <summary>
        /// Returns the constant 1 whatever the model holds.
        /// </summary>
        public static int GetNumPredefinedElementDataTypes()
        {
            return 1;
        }
        # endregion //Static

        /// <summary>
        /// The cache is kept for user data lookups, and the range table starts empty, so every id
        /// reads as NOT_YET_COMPUTED until a range is added.
        /// </summary>
        public ResultsSolidsMetaData(ResultsCache cache)
        {
            CachedResults = cache;
            _modelSolidRanges = new Dictionary<ulong, System.Tuple<double, double, Results.RangeReadiness>>();
        }

        public ResultsCache CachedResults { get; private set; }

        /// <summary>
        /// Drops every stored range, so each later getInterstageRange call reports NOT_YET_COMPUTED
        /// until ranges are added again.
        /// </summary>
        public void clearModelSolidRanges()
        {
            _modelSolidRanges.Clear();
        }

        /// <summary>
        /// Note: It is assumed that the caller did check the prior range. We do not want to be pulling from the CachedResults again and do not want a revised version of the prior call.
        /// </summary>
        public void addModelSolidRange(ulong dataType, Tuple<double, double, RangeReadiness> range)
        {
            // An existing entry is replaced only while its readiness is not RANGE_READY. For
            // example, an entry stored as NOT_YET_COMPUTED is overwritten by a new range, but once
            // an entry is RANGE_READY, later calls are ignored until it is discarded or cleared.
            if (_modelSolidRanges.ContainsKey(dataType))
            {
                if (_modelSolidRanges[dataType].Item3 != RangeReadiness.RANGE_READY)
                    _modelSolidRanges[dataType] = range;
            }
            else
                _modelSolidRanges.Add(dataType, range);
        }

        /// <summary>
        /// Removing the entry lets the next addModelSolidRange store a fresh range even if the old
        /// one was RANGE_READY.
        /// </summary>
        public void discardModelSolidRange(ulong dataType)
        {
            _modelSolidRanges.Remove(dataType);
        }

        /// <summary>
        /// Copies the stored range into min and max and returns its readiness.
        /// </summary>
        public RangeReadiness getInterstageRange(ulong dataType, out double min, out double max)
        {
            RangeReadiness ready = RangeReadiness.NOT_YET_COMPUTED;
            // With no stored entry, min is double.MaxValue and max is the most negative double, so
            // min > max marks "no data" alongside NOT_YET_COMPUTED.
            min = double.MaxValue;
            max = double.MinValue;
            Tuple<double, double, RangeReadiness> inter_range;
            if (_modelSolidRanges.TryGetValue(dataType, out inter_range))
            {
                min = inter_range.Item1;
                max = inter_range.Item2;
                ready = inter_range.Item3;
            }
            return ready;
        }

        /// <summary>
        /// Use this function any time you need a list of all data types. If you are iterating over the data types, use this one.
        /// </summary>
        public List<ulong> getAllSolidDataTypes(bool includeUserDataTypes = true)
        {
            // The list holds the predefined ids in SOLID_DISPLAY_ORDER first, then user ids in the
            // order CachedResults.UserData enumerates them.
            int numEnums = SOLID_DISPLAY_ORDER.Count;
            // The capacity counts UserDataIDToName entries, while the loop below adds UserData
            // entries; capacity is only a preallocation size.
            var retlist = new List<ulong>(numEnums + CachedResults.UserDataIDToName.Count());
            for (int edt_ordinal = 0; edt_ordinal < numEnums; edt_ordinal++)
            {
                retlist.Add((ulong)SOLID_DISPLAY_ORDER[edt_ordinal]);
            }
            if (includeUserDataTypes)
            {
                int edt_ordinal = numEnums;
                foreach (var userdata in CachedResults.UserData)
                {
                    retlist.Add(userdata.ID);
                    ++edt_ordinal;
                }
            }
            return retlist;
        }

        /// <summary>
        /// Since certain results types require the presence of other results types, this function constructs a list of required types.
        /// </summary>
        public HashSet<SOLID_DATA_TYPES> getSolidTypeRequiredDataTypes(ulong dataType, bool includeThisOne)
        {
            HashSet<SOLID_DATA_TYPES> ret_val = new HashSet<SOLID_DATA_TYPES>();
            // TOTAL_DISPLACEMENT needs its three components. Ids past the enum defer to the user
            // expression's variables. Every other predefined type adds nothing here.
            if (dataType == (ulong)SOLID_DATA_TYPES.TOTAL_DISPLACEMENT)
            {
                ret_val.Add(SOLID_DATA_TYPES.DISPLACEMENT_X);
                ret_val.Add(SOLID_DATA_TYPES.DISPLACEMENT_Y);
                ret_val.Add(SOLID_DATA_TYPES.DISPLACEMENT_Z);
            }
            else if (EnumUtil<SOLID_DATA_TYPES>.Count <= (int)dataType)
            {
                // Replaces the empty set with the user data's prerequisites.
                ret_val = getUserDataRequiredDataTypes(dataType);
            }
            // Only a predefined id can be added to a set of enum values, so a user id is never
            // included itself. For example, TOTAL_DISPLACEMENT with includeThisOne gives
            // {DISPLACEMENT_X, DISPLACEMENT_Y, DISPLACEMENT_Z, TOTAL_DISPLACEMENT}.
            if (includeThisOne && (int)dataType < EnumUtil<SOLID_DATA_TYPES>.Count)
                ret_val.Add((SOLID_DATA_TYPES)dataType);
            return ret_val;
        }

        /// <summary>
        /// Finds the solid data types this user dataType requires.
        /// </summary>
        public HashSet<SOLID_DATA_TYPES> getUserDataRequiredDataTypes(ulong dataType)
        {
            // Resolves the id to a name, then the name to its UserDataEntry, and collects the
            // solid types behind the variable names its parser reports.
            HashSet<SOLID_DATA_TYPES> ret_val = new HashSet<SOLID_DATA_TYPES>();
            string name;
            // The result of TryGetValue is not checked, so the id is expected to exist in
            // UserDataIDToName.
            CachedResults.UserDataIDToName.TryGetValue(dataType, out name);
            UserDataEntry userdata;
            CachedResults.UserData.ReadOnlyTryGetValue(name, out userdata);
            var userdata_vars = userdata.parser.getVarNames();
            foreach (string var_name in userdata_vars)
            {
                // The ?. yields null for a variable name with no known type, and HasValue then
                // skips it. Item1 holds the solid variable kind.
                UserDataSolidVars? sol_var = Results.getUserDataVarType(var_name)?.Item1;
                if (sol_var.HasValue)
                {
                    // Each recognised variable maps to one predefined type. Variables named twice
                    // collapse in the set, and kinds not listed add nothing.
                    switch (sol_var.Value)
                    {
                        case UserDataSolidVars.SIGMA_XX: ret_val.Add(SOLID_DATA_TYPES.SIGMA_XX); break;
                        case UserDataSolidVars.SIGMA_YY: ret_val.Add(SOLID_DATA_TYPES.SIGMA_YY); break;
                        case UserDataSolidVars.SIGMA_ZZ: ret_val.Add(SOLID_DATA_TYPES.SIGMA_ZZ); break;
                        case UserDataSolidVars.SIGMA_XY: ret_val.Add(SOLID_DATA_TYPES.SIGMA_XY); break;
                        case UserDataSolidVars.SIGMA_YZ: ret_val.Add(SOLID_DATA_TYPES.SIGMA_YZ); break;
                        case UserDataSolidVars.SIGMA_XZ: ret_val.Add(SOLID_DATA_TYPES.SIGMA_XZ); break;
                        case UserDataSolidVars.DISP_X: ret_val.Add(SOLID_DATA_TYPES.DISPLACEMENT_X); break;
                        case UserDataSolidVars.DISP_Y: ret_val.Add(SOLID_DATA_TYPES.DISPLACEMENT_Y); break;
                        case UserDataSolidVars.DISP_Z: ret_val.Add(SOLID_DATA_TYPES.DISPLACEMENT_Z); break;
                        case UserDataSolidVars.DISP_TOTAL: ret_val.Add(SOLID_DATA_TYPES.TOTAL_DISPLACEMENT); break;
                        case UserDataSolidVars.STRENGTH_FACTOR: ret_val.Add(SOLID_DATA_TYPES.STRENGTH_FACTOR); break;
                        default: break;
                            
                    }

                }
            }
            return ret_val;
        }

        /// <summary>
        /// Only predefined ids count here. For example, the id equal to the enum count is user data
        /// and returns false.
        /// </summary>
        public static bool IsSolidTypeANodeDataType(ulong data_type)
        {
            return ((int)data_type) < EnumUtil<SOLID_DATA_TYPES>.Count;
        }

        /// <summary>
        /// Returns true for any id, predefined or user.
        /// </summary>
        public static bool IsSolidTypeAnElementDataType(ulong data_type)
        {
            return true;
        }

        /// <summary>
        /// Returns -1 for every id.
        /// </summary>
        public static int GetElementDataTypeIndexForSolidType(ulong dataType)
        {
            return -1;
        }

        /// <summary>
        /// Does a linear search over all ids, comparing each name without units for exact equality.
        /// It returns ulong.MaxValue when nothing matches, so a name carrying a units suffix never
        /// matches.
        /// </summary>
        public ulong nameToSolidDataType(string name)
        {
            ulong retval = ulong.MaxValue;
            var all_types = getAllSolidDataTypes(true);
            foreach (var type in all_types)
            {
                if (solidDataTypeToName(type) == name)
                {
                    retval = type;
                    break;
                }
            }
            return retval;
        }

        /// <summary>
        /// Predefined ids use the enum description, with units appended on request. User ids use
        /// the cached name. An unknown user id leaves the result null.
        /// </summary>
        public string solidDataTypeToName(ulong dataType, bool include_units = false, Units units = null)
        {
            string type_name = null;

            if ((int)dataType < EnumUtil<SOLID_DATA_TYPES>.Count)
            {
                type_name = predefinedSolidDataTypeToName((SOLID_DATA_TYPES)dataType, include_units, units);
            }
            else
            {
                CachedResults.UserDataIDToName.TryGetValue(dataType, out type_name);
            }
            return type_name;
        }

        /// <summary>
        /// For predefined ids, existence means the enum value has a description. For user ids, it
        /// means the id is present in UserDataIDToName.
        /// </summary>
        public bool doesSolidDataTypeExist(ulong dataType)
        {
            bool ret_val;
            if ((int)dataType < EnumUtil<SOLID_DATA_TYPES>.Count)
            {
                ret_val = predefinedSolidDataTypeToName((SOLID_DATA_TYPES)dataType) != null;
            }
            else
            {
                ret_val = CachedResults.UserDataIDToName.ContainsKey(dataType);
            }
            return ret_val;
        }

        /// <summary>
        /// Appends a space and the bracketed units label only when a description exists, units were
        /// asked for and a Units object is given. A unitless type such as STRENGTH_FACTOR gets an
        /// empty label, so the name ends with a trailing space.
        /// </summary>
        public static string predefinedSolidDataTypeToName(SOLID_DATA_TYPES dataType, bool include_units = false, Units units = null)
        {
            var name = dataType.GetEnumDescription();
            if (name != null && include_units && units != null)
            {
                name += " "; //make this 'less restrictive'... UI can deal with this extra space.
                name += DataTypeUnits((ulong)dataType, units, true);
            }
            return name;
        }

        /// <summary>
        /// Displacement types use the length label and stress types use the sigma label, both at
        /// the requested label length. Types not listed, and user ids cast to the enum, get an
        /// empty string. For the listed types, units is dereferenced, so it must not be null.
        /// </summary>
        public static string DataTypeUnits(ulong dataType, Units units, bool include_brackets = true, LORRAVIA.Units.LabelLength label_length = LORRAVIA.Units.LabelLength.LONG)
        {
            string parenth_text = "";
            switch ((SOLID_DATA_TYPES)dataType)
            {
                case SOLID_DATA_TYPES.DISPLACEMENT_X:
                case SOLID_DATA_TYPES.DISPLACEMENT_Y:
                case SOLID_DATA_TYPES.DISPLACEMENT_Z:
                case SOLID_DATA_TYPES.TOTAL_DISPLACEMENT:
                case SOLID_DATA_TYPES.NORMAL_DISPLACEMENT:
                case SOLID_DATA_TYPES.TANGENTIAL_DISPLACEMENT:
                    parenth_text = units.length(label_length);
                    break;

                case SOLID_DATA_TYPES.SIGMA_1:
                case SOLID_DATA_TYPES.SIGMA_2:
                case SOLID_DATA_TYPES.SIGMA_3:
                case SOLID_DATA_TYPES.MEAN_STRESS:
                case SOLID_DATA_TYPES.DIFFERENTIAL_STRESS:
                case SOLID_DATA_TYPES.VON_MISES_STRESS:
                case SOLID_DATA_TYPES.ANGELIER_STRESS_RATIO:
                case SOLID_DATA_TYPES.SIGMA_XX:
                case SOLID_DATA_TYPES.SIGMA_YY:
                case SOLID_DATA_TYPES.SIGMA_ZZ:
                case SOLID_DATA_TYPES.SIGMA_XY:
                case SOLID_DATA_TYPES.SIGMA_YZ:
                case SOLID_DATA_TYPES.SIGMA_XZ:
                case SOLID_DATA_TYPES.NORMAL_STRESS:
                case SOLID_DATA_TYPES.SHEAR_STRESS:
                    parenth_text = units.sigma(label_length);
                    break;

                default:
                    break;
            }

            // Brackets are added only around a non-empty label, so a unitless type returns ""
            // rather than "[]".
            if (include_brackets && parenth_text != "")
                parenth_text = "[" + parenth_text + "]";
            return parenth_text;
        }

        /// <summary>
        /// Builds a resource path from the results icon folder plus a file name. Several types
        /// share an icon: the x-axis stresses share one, and MEAN_STRESS reuses the SIGMA_2 icon.
        /// </summary>
        public static string predefinedDataTypeToIcon(ulong dataType)
        {
            var ret_val = "/Examine3/Icons/results/";

            switch (dataType)
            {
                case (ulong)SOLID_DATA_TYPES.DISPLACEMENT_X: ret_val += "dt_ux.ico"; break;
                case (ulong)SOLID_DATA_TYPES.DISPLACEMENT_Y: ret_val += "dt_uy.ico"; break;
                case (ulong)SOLID_DATA_TYPES.DISPLACEMENT_Z: ret_val += "dt_uz.ico"; break;
                case (ulong)SOLID_DATA_TYPES.TOTAL_DISPLACEMENT: ret_val += "dt_ut.ico"; break;
                case (ulong)SOLID_DATA_TYPES.SIGMA_XX: ret_val += "dt_sigmax.ico"; break;
                case (ulong)SOLID_DATA_TYPES.SIGMA_XZ: ret_val += "dt_sigmax.ico"; break;
                case (ulong)SOLID_DATA_TYPES.SIGMA_XY: ret_val += "dt_sigmax.ico"; break;
                case (ulong)SOLID_DATA_TYPES.SIGMA_YY: ret_val += "dt_sigmay.ico"; break;
                case (ulong)SOLID_DATA_TYPES.SIGMA_YZ: ret_val += "dt_sigmay.ico"; break;
                case (ulong)SOLID_DATA_TYPES.SIGMA_ZZ: ret_val += "dt_sigmaz.ico"; break;
                case (ulong)SOLID_DATA_TYPES.SIGMA_1: ret_val += "dt_sig1.ico"; break;
                case (ulong)SOLID_DATA_TYPES.SIGMA_2: ret_val += "dt_sig2.ico"; break;
                case (ulong)SOLID_DATA_TYPES.SIGMA_3: ret_val += "dt_sig3.ico"; break;
                case (ulong)SOLID_DATA_TYPES.MEAN_STRESS: ret_val += "dt_sig2.ico"; break;
                case (ulong)SOLID_DATA_TYPES.DIFFERENTIAL_STRESS: ret_val += "differential_stress.ico"; break;
                case (ulong)SOLID_DATA_TYPES.VON_MISES_STRESS: ret_val += "von_mises_stress.ico"; break;
                case (ulong)SOLID_DATA_TYPES.ANGELIER_STRESS_RATIO: ret_val += "angelier_stress_ratio.ico"; break;
                case (ulong)SOLID_DATA_TYPES.SIGMA3_OVER_SIGMA1: ret_val += "sigma3_over_sigma1.ico"; break;
                case (ulong)SOLID_DATA_TYPES.STRENGTH_FACTOR: ret_val += "dt_sf.ico"; break;
                case (ulong)SOLID_DATA_TYPES.SPALLING: ret_val += "dt_spalling_criterion.ico"; break;
                case (ulong)SOLID_DATA_TYPES.NORMAL_DISPLACEMENT: ret_val += "normal_displacement.ico"; break;
                case (ulong)SOLID_DATA_TYPES.TANGENTIAL_DISPLACEMENT: ret_val += "tangential_displacement.ico"; break;
                case (ulong)SOLID_DATA_TYPES.NORMAL_STRESS: ret_val += "dt_stress_normal.ico"; break;
                case (ulong)SOLID_DATA_TYPES.SHEAR_STRESS: ret_val += "dt_stress_shear.ico"; break;
                case (ulong)SOLID_DATA_TYPES.SLIP_TENDENCY: ret_val += "slip_tendency.ico"; break;
                case (ulong)SOLID_DATA_TYPES.DILATION_TENDENCY: ret_val += "dilation_tendency.ico"; break;
                // Unknown ids, user ids among them, return an empty string rather than the bare
                // folder path.
                default: ret_val = ""; break;
            }

            return ret_val;
        }

        /// <summary>
        /// Joins the results folder name, the solids prefix, "-", the stage text and ".ex3results"
        /// with no separator added between the folder and the prefix. For example, folder F, prefix
        /// P and stage text S give "FP-S.ex3results".
        /// </summary>
        public static string getResultsSolidsFilename(string baseFilename, Stage stage, IStagedProject stageSource)
        {
            return string.Concat(string.Concat(Results.getResultsFolderName(baseFilename) + Results.RESULTS_FILE_PREFIXES[Results.FileTypes.SOLIDS], "-",
                Results.getResultsFilenameStageText(stage, stageSource)), ".ex3results");
        }
        /// <summary>
        /// Keyed by data type id. Each value is (min, max, readiness), the per-type range that
        /// addModelSolidRange fills and getInterstageRange reads.
        /// </summary>
        private Dictionary<ulong, System.Tuple<double, double, RangeReadiness>> _modelSolidRanges;
    }
}
