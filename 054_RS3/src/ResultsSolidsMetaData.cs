/*
 * Holds the fixed catalog of solid, groundwater, spring, dynamic and discharge-section result
 * types. It turns their numeric IDs into display names, unit labels, icon paths, required-input
 * sets and result file names. Predefined solid types are the SOLID_DATA_TYPES values below
 * TOTAL_DATA_TYPES (52), and the velocity and acceleration values sit at 5000 and up. Any other ID
 * is resolved as a user-defined type through the ResultsCache given to the constructor. An
 * instance also keeps model-wide min/max ranges for solid and spring types, plus a keyed
 * collection of discharge-section parts that storeDischargeSections fills and the clear methods
 * drop. Much of the classification uses numeric range tests, so it depends on the exact order of
 * the enum members.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Newtonsoft.Json;


namespace RS3
{
    /// <summary>
    /// Basic meta data for solid (non-GW, non-dynamic) results.
    /// </summary>
    public class ResultsSolidsMetaData
    {
        
        /// <summary>
        /// Displace section results collection.
        /// </summary>
        public class DischargeSectionResultsCollectionBySectionID : System.Collections.ObjectModel.KeyedCollection<int, DischargeSectionResults> {
            /// <summary>
            /// Keys each entry by its sectionID, so the indexer and Contains look results up by
            /// section ID. KeyedCollection.Add throws ArgumentException when a second item with the
            /// same sectionID is added.
            /// </summary>
            protected override int GetKeyForItem(DischargeSectionResults item) {
                return item.sectionID;
            }
        }
        /// <summary>
        /// Collection by descrete sub-section
        /// </summary>
        public class DischargeSectionElementCollectionBySectionID : System.Collections.ObjectModel.KeyedCollection<int, DischargeSectionInElement> {
            /// <summary>
            /// storeDischargeSections relies on this key. A sectionID that repeats across all the
            /// stored sections makes Add throw ArgumentException.
            /// </summary>
            protected override int GetKeyForItem(DischargeSectionInElement item) {
                return item.sectionID;
            }
        }
        /// <summary>
        /// Results for a discharge section
        /// </summary>
        public struct DischargeSectionResults {

            /// <summary>
            /// This is the key that DischargeSectionResultsCollectionBySectionID reads. The other
            /// three fields carry the same names as SEEPAGE, STORAGE_N and STORAGE_N1 in
            /// DISCHARGE_SECTION_DATA_TYPES.
            /// </summary>
            public int sectionID;
            public double seepage;
            public double storageN;
            public double storageN1;
        }
        /// <summary>
        /// Discharge section data types
        /// </summary>
        public enum DISCHARGE_SECTION_DATA_TYPES {
            /// <summary>
            /// Numbering from zero lets each value act as an index. TOTAL_DATA_TYPES is a count
            /// (3), not a data type, and DischargeSectionDataTypeUnits returns one label for all
            /// three.
            /// </summary>
            SEEPAGE = 0,
            STORAGE_N,
            STORAGE_N1,
            TOTAL_DATA_TYPES
        }
        /// <summary>
        /// Failure element types.
        /// </summary>
        public enum LegacySolidGaussPointFailureType {
            /// <summary>
            /// Each value indexes LEGACY_SOLID_GAUSS_POINT_FAILURE_BITS, where value n selects the
            /// single bit 2 to the n. So SHEAR gives 1, TENSION (4) gives 16 and CRITICAL (8) gives
            /// 256, and NUM_TYPES (9) equals that array's length.
            /// </summary>
            SHEAR = 0,
            JOINT1_SHEAR,
            JOINT2_SHEAR,
            JOINT3_SHEAR,
            TENSION,
            JOINT1_TENSION,
            JOINT2_TENSION,
            JOINT3_TENSION,
            CRITICAL,

            NUM_TYPES
        }

        /// <summary>
        /// Solid failure types.
        /// </summary>
        public enum SolidGaussPointFailureType {
            /// <summary>
            /// SHEAR, TENSION and CRITICAL index SOLID_GAUSS_POINT_FAILURE_BITS. Its values 1, 16
            /// and 256 are the same bits that the legacy enum gives its SHEAR, TENSION and CRITICAL
            /// members. The Description texts are labels attached through System.ComponentModel.
            /// </summary>
            [Description("Shear")]
            SHEAR = 0,
            [Description("Tension")]
            TENSION,
            [Description("Critical State")]
            CRITICAL,

            NUM_TYPES
        }

        /// <summary>
        /// Joint failure types.
        /// </summary>
        public enum SolidJointGaussPointFailureType {
            /// <summary>
            /// NONE is 0 and NUM_TYPES counts the four members before it. No bit table in this
            /// class is indexed by this enum.
            /// </summary>
            [Description("None")]
            NONE = 0,
            [Description("Shear")]
            SHEAR,
            [Description("Tension")]
            TENSION,
            [Description("Shear and Tension")]
            SHEAR_TENSION,

            NUM_TYPES
        }

        /// <summary>
        /// Solid data categories.
        /// </summary>
        public enum SOLID_DATA_CATEGORIES {
            /// <summary>
            /// TOTAL_CATEGORIES (8) is a count. SOLID_CATEGORY_DISPLAY_ORDER lists each of the
            /// eight categories once, in its own order.
            /// </summary>
            STRAINS = 0,
            STRESSES,
            STRESSES_TOTAL,
            FAILURES,
            DISPLACEMENTS,
            STRENGTH_FACTOR,
            SEEPAGES,
            USERS,

            TOTAL_CATEGORIES
        }

        // Velocities (5000)
        public enum SOLID_DATA_TYPES
        {
            /// <summary>
            /// Numeric order matters here, because range checks in this class depend on it. They
            /// treat 0 to 2 as displacements, 0 to 4 as node types, 3 to 11 as groundwater and 34
            /// to 44 as total stresses. Anything at or above TOTAL_DATA_TYPES (52) is treated as
            /// user-defined or dynamic. Inserting or reordering members shifts those ranges and
            /// breaks the display-order arrays.
            /// </summary>
            X_DISP = 0,
            Y_DISP,
            Z_DISP,
            PWP_EXCESS, PWP_TOTAL,
            /// <summary>
            /// TOTAL_NODE_TYPES (5) is both the count of the five node types above it and, through
            /// X_FLUX = TOTAL_NODE_TYPES, the X flux value. A switch can name only one of two equal
            /// values, so the switches here use TOTAL_NODE_TYPES where X flux is meant.
            /// </summary>
            TOTAL_NODE_TYPES, 
            X_FLUX = TOTAL_NODE_TYPES, Y_FLUX, Z_FLUX,
            X_GRAD, Y_GRAD, Z_GRAD,
            SATURATION_DEGREE,
            SIGMA_XX, SIGMA_XY, SIGMA_XZ, SIGMA_YY, SIGMA_YZ, SIGMA_ZZ,
            STRAIN_XX, STRAIN_XY, STRAIN_XZ, STRAIN_YY, STRAIN_YZ, STRAIN_ZZ,
            STRAIN_VOLUMETRIC, STRAIN_SHEAR_MAX,
            STRAIN_P_MAJOR, STRAIN_P_MEAN, STRAIN_P_MINOR,
            STRESS_P_MAJOR, 
            STRESS_P_MEAN, 
            STRESS_P_MINOR,
            STRESS_MEAN, 
            STRESS_DEVIATORIC,
            STRESS_P_MAJOR_TOTAL_FROM_ENGINE,
            STRESS_P_MEAN_TOTAL_FROM_ENGINE,
            STRESS_P_MINOR_TOTAL_FROM_ENGINE,
            SIGMA_XX_TOTAL_FROM_ENGINE,
            SIGMA_YY_TOTAL_FROM_ENGINE,
            SIGMA_ZZ_TOTAL_FROM_ENGINE,
            SIGMA_YZ_TOTAL_FROM_ENGINE,
            SIGMA_XZ_TOTAL_FROM_ENGINE,
            SIGMA_XY_TOTAL_FROM_ENGINE,
            STRESS_MEAN_TOTAL_FROM_ENGINE,
            STRESS_DEVIATORIC_TOTAL_FROM_ENGINE,
            /// <summary>
            /// TOTAL_NONCOMPUTED_TYPES (45) shares its value with PRESSURE_HEAD. The display arrays
            /// and the name, icon and user-variable switches use this name for pressure head.
            /// </summary>
            TOTAL_NONCOMPUTED_TYPES, 
            PRESSURE_HEAD = TOTAL_NONCOMPUTED_TYPES, TOTAL_HEAD,
            DISPLACEMENT_TOTAL,
            FLUX_TOTAL,
            GRAD_TOTAL,
            ELEMENT_YIELDS,
            STRENGTH_FACTOR,

            /// <summary>
            /// TOTAL_DATA_TYPES is 52, the number of predefined storable types. The loops in
            /// getAllSolidDataTypes read exactly this many entries from SOLID_DISPLAY_ORDER.
            /// </summary>
            TOTAL_DATA_TYPES,

            /// <summary>
            /// The dynamic values start at 5000, well clear of the 0 to 51 range.
            /// IsSolidTypeADynamicDataType tests 5000 to 5005, and getAllSolidDataTypes never lists
            /// these values.
            /// </summary>
            X_VELO = 5000, Y_VELO, Z_VELO,
            X_ACC, Y_ACC, Z_ACC,

        }

        /// <summary>
        /// Spring data types.
        /// </summary>
        public enum SPRING_DATA_TYPES
        {
            /// <summary>
            /// Values 0 to 3 double as indexes into SPRING_DISPLAY_ORDER and into the per-stage
            /// spring SummaryStatistics arrays read by getInterstageSpringRange. TOTAL_DATA_TYPES
            /// (4) is a count.
            /// </summary>
            FORCE_X = 0,
            FORCE_Y,
            FORCE_Z,
            FORCE_TOTAL,

            TOTAL_DATA_TYPES
        }

        /// <summary>
        /// Holds the same eight categories as SOLID_DATA_CATEGORIES, reordered so stresses come
        /// first and strains follow strength factor.
        /// </summary>
        public static readonly SOLID_DATA_CATEGORIES[] SOLID_CATEGORY_DISPLAY_ORDER = new SOLID_DATA_CATEGORIES[] {
            SOLID_DATA_CATEGORIES.STRESSES, 
            SOLID_DATA_CATEGORIES.STRESSES_TOTAL,
            SOLID_DATA_CATEGORIES.FAILURES,
            SOLID_DATA_CATEGORIES.DISPLACEMENTS, 
            SOLID_DATA_CATEGORIES.STRENGTH_FACTOR, 
            SOLID_DATA_CATEGORIES.STRAINS,
            SOLID_DATA_CATEGORIES.SEEPAGES,
            SOLID_DATA_CATEGORIES.USERS,
        };

        /// <summary>
        /// Holds exactly 52 entries, one for each value from 0 to 51, and getAllSolidDataTypes
        /// reads it by index up to TOTAL_DATA_TYPES. A new predefined enum member must be added
        /// here as well, or that loop reads past the end and throws IndexOutOfRangeException.
        /// TOTAL_NODE_TYPES and TOTAL_NONCOMPUTED_TYPES stand for X flux and pressure head.
        /// </summary>
        public static readonly SOLID_DATA_TYPES[] SOLID_DISPLAY_ORDER = new SOLID_DATA_TYPES[] {
            // Stresses
            SOLID_DATA_TYPES.STRESS_P_MAJOR, SOLID_DATA_TYPES.STRESS_P_MEAN, SOLID_DATA_TYPES.STRESS_P_MINOR, SOLID_DATA_TYPES.STRESS_MEAN, SOLID_DATA_TYPES.STRESS_DEVIATORIC,
            SOLID_DATA_TYPES.STRESS_P_MAJOR_TOTAL_FROM_ENGINE, SOLID_DATA_TYPES.STRESS_P_MEAN_TOTAL_FROM_ENGINE, SOLID_DATA_TYPES.STRESS_P_MINOR_TOTAL_FROM_ENGINE, SOLID_DATA_TYPES.STRESS_MEAN_TOTAL_FROM_ENGINE, SOLID_DATA_TYPES.STRESS_DEVIATORIC_TOTAL_FROM_ENGINE,
            // Displacements
            SOLID_DATA_TYPES.X_DISP, SOLID_DATA_TYPES.Y_DISP, SOLID_DATA_TYPES.Z_DISP, SOLID_DATA_TYPES.DISPLACEMENT_TOTAL,
            // Strains
            SOLID_DATA_TYPES.STRAIN_VOLUMETRIC, SOLID_DATA_TYPES.STRAIN_SHEAR_MAX,
            // Stresses
            SOLID_DATA_TYPES.SIGMA_XX, SOLID_DATA_TYPES.SIGMA_YY, SOLID_DATA_TYPES.SIGMA_ZZ, SOLID_DATA_TYPES.SIGMA_XY, SOLID_DATA_TYPES.SIGMA_XZ, SOLID_DATA_TYPES.SIGMA_YZ,
            SOLID_DATA_TYPES.SIGMA_XX_TOTAL_FROM_ENGINE, SOLID_DATA_TYPES.SIGMA_YY_TOTAL_FROM_ENGINE, SOLID_DATA_TYPES.SIGMA_ZZ_TOTAL_FROM_ENGINE, SOLID_DATA_TYPES.SIGMA_XY_TOTAL_FROM_ENGINE, SOLID_DATA_TYPES.SIGMA_XZ_TOTAL_FROM_ENGINE, SOLID_DATA_TYPES.SIGMA_YZ_TOTAL_FROM_ENGINE,
            // Strains
            SOLID_DATA_TYPES.STRAIN_P_MAJOR, SOLID_DATA_TYPES.STRAIN_P_MEAN, SOLID_DATA_TYPES.STRAIN_P_MINOR, 
            SOLID_DATA_TYPES.STRAIN_XX, SOLID_DATA_TYPES.STRAIN_YY, SOLID_DATA_TYPES.STRAIN_ZZ,
            SOLID_DATA_TYPES.STRAIN_XY, SOLID_DATA_TYPES.STRAIN_XZ, SOLID_DATA_TYPES.STRAIN_YZ,

            // groundwater
            SOLID_DATA_TYPES.PWP_EXCESS, SOLID_DATA_TYPES.PWP_TOTAL,
            SOLID_DATA_TYPES.TOTAL_NONCOMPUTED_TYPES, SOLID_DATA_TYPES.TOTAL_HEAD,
            SOLID_DATA_TYPES.TOTAL_NODE_TYPES, SOLID_DATA_TYPES.Y_FLUX, SOLID_DATA_TYPES.Z_FLUX, SOLID_DATA_TYPES.FLUX_TOTAL,
            SOLID_DATA_TYPES.X_GRAD, SOLID_DATA_TYPES.Y_GRAD, SOLID_DATA_TYPES.Z_GRAD, SOLID_DATA_TYPES.GRAD_TOTAL, SOLID_DATA_TYPES.SATURATION_DEGREE,

            //other
            SOLID_DATA_TYPES.ELEMENT_YIELDS,
            SOLID_DATA_TYPES.STRENGTH_FACTOR,
        };

        /// <summary>
        /// Has four entries, matching SPRING_DATA_TYPES.TOTAL_DATA_TYPES, which is how far
        /// getAllSpringDataTypes reads.
        /// </summary>
        public static readonly SPRING_DATA_TYPES[] SPRING_DISPLAY_ORDER = new SPRING_DATA_TYPES[] {
            SPRING_DATA_TYPES.FORCE_X,
            SPRING_DATA_TYPES.FORCE_Y,
            SPRING_DATA_TYPES.FORCE_Z,
            SPRING_DATA_TYPES.FORCE_TOTAL
        };

        /// <summary>
        /// Lists the 39 non-groundwater predefined types. Together with the 13 in
        /// GROUNDWATER_DATA_RANGE_ORDER, it covers every value from 0 to 51 exactly once, with no
        /// overlap.
        /// </summary>
        public static readonly SOLID_DATA_TYPES[] SOLID_DATA_RANGE_ORDER = new SOLID_DATA_TYPES[] {
            SOLID_DATA_TYPES.X_DISP, SOLID_DATA_TYPES.Y_DISP, SOLID_DATA_TYPES.Z_DISP,
            SOLID_DATA_TYPES.STRESS_P_MAJOR, SOLID_DATA_TYPES.STRESS_P_MEAN, SOLID_DATA_TYPES.STRESS_P_MINOR, SOLID_DATA_TYPES.SIGMA_XX, SOLID_DATA_TYPES.SIGMA_YY, SOLID_DATA_TYPES.SIGMA_ZZ, SOLID_DATA_TYPES.SIGMA_YZ, SOLID_DATA_TYPES.SIGMA_XZ, SOLID_DATA_TYPES.SIGMA_XY, SOLID_DATA_TYPES.STRESS_MEAN, SOLID_DATA_TYPES.STRESS_DEVIATORIC, 
            SOLID_DATA_TYPES.STRESS_P_MAJOR_TOTAL_FROM_ENGINE, SOLID_DATA_TYPES.STRESS_P_MEAN_TOTAL_FROM_ENGINE, SOLID_DATA_TYPES.STRESS_P_MINOR_TOTAL_FROM_ENGINE, SOLID_DATA_TYPES.SIGMA_XX_TOTAL_FROM_ENGINE, SOLID_DATA_TYPES.SIGMA_YY_TOTAL_FROM_ENGINE, SOLID_DATA_TYPES.SIGMA_ZZ_TOTAL_FROM_ENGINE, SOLID_DATA_TYPES.SIGMA_YZ_TOTAL_FROM_ENGINE, SOLID_DATA_TYPES.SIGMA_XZ_TOTAL_FROM_ENGINE, SOLID_DATA_TYPES.SIGMA_XY_TOTAL_FROM_ENGINE, SOLID_DATA_TYPES.STRESS_MEAN_TOTAL_FROM_ENGINE, SOLID_DATA_TYPES.STRESS_DEVIATORIC_TOTAL_FROM_ENGINE,
            SOLID_DATA_TYPES.STRAIN_P_MAJOR, SOLID_DATA_TYPES.STRAIN_P_MEAN, SOLID_DATA_TYPES.STRAIN_P_MINOR,
            SOLID_DATA_TYPES.STRAIN_XX, SOLID_DATA_TYPES.STRAIN_YY, SOLID_DATA_TYPES.STRAIN_ZZ,
            SOLID_DATA_TYPES.STRAIN_YZ, SOLID_DATA_TYPES.STRAIN_XZ, SOLID_DATA_TYPES.STRAIN_XY,
            SOLID_DATA_TYPES.STRAIN_VOLUMETRIC, SOLID_DATA_TYPES.STRAIN_SHEAR_MAX,
            SOLID_DATA_TYPES.DISPLACEMENT_TOTAL,
            SOLID_DATA_TYPES.ELEMENT_YIELDS,
            SOLID_DATA_TYPES.STRENGTH_FACTOR,

        };

        /// <summary>
        /// These 13 values are exactly the ones IsSolidTypeAGroundwaterDataType accepts: 3 to 11,
        /// 45, 46, 48 and 49. TOTAL_NODE_TYPES and TOTAL_NONCOMPUTED_TYPES here mean X flux and
        /// pressure head.
        /// </summary>
        public static readonly SOLID_DATA_TYPES[] GROUNDWATER_DATA_RANGE_ORDER = new SOLID_DATA_TYPES[] {
            SOLID_DATA_TYPES.PWP_EXCESS, SOLID_DATA_TYPES.PWP_TOTAL,
            SOLID_DATA_TYPES.TOTAL_NODE_TYPES, SOLID_DATA_TYPES.Y_FLUX, SOLID_DATA_TYPES.Z_FLUX,
            SOLID_DATA_TYPES.X_GRAD, SOLID_DATA_TYPES.Y_GRAD, SOLID_DATA_TYPES.Z_GRAD,
            SOLID_DATA_TYPES.TOTAL_NONCOMPUTED_TYPES, SOLID_DATA_TYPES.TOTAL_HEAD, SOLID_DATA_TYPES.FLUX_TOTAL, SOLID_DATA_TYPES.GRAD_TOTAL, SOLID_DATA_TYPES.SATURATION_DEGREE,
        };

        

        /// <summary>
        /// The types.
        /// </summary>
        public const int TOTAL_GROUNDWATER_RESULT_NONCOMPUTED_TYPES = 9; // this is the number of data types that cannot be saved because they are not stored by the solver, but are calculated by model and need to be saved locally
        /// <summary>
        /// Equals both the length of GROUNDWATER_DATA_RANGE_ORDER and the number of IDs that
        /// IsSolidTypeAGroundwaterDataType accepts.
        /// </summary>
        public const int TOTAL_GROUNDWATER_RESULT_DATA_TYPES = 13;
        /// <summary>
        /// Nine matches the entries that getAllDynamicDataTypes returns and uses as its list
        /// capacity: three displacements, three velocities and three accelerations.
        /// </summary>
        public static readonly int TOTAL_DYNAMIC_DATA_TYPES = 9; // START AT 5000! // velocities and accelerations

        /// <summary>
        /// Returns 1 because ELEMENT_YIELDS is the only predefined element type.
        /// GetElementDataTypeIndexForSolidType maps it to index 0, the single valid slot.
        /// </summary>
        public static int GetNumPredefinedElementDataTypes() {
            return 1;
        }

        /// <summary>
        /// Holds one single-bit mask per LegacySolidGaussPointFailureType value, so entry n is 2 to
        /// the n.
        /// </summary>
        public static readonly ulong[] LEGACY_SOLID_GAUSS_POINT_FAILURE_BITS = new ulong[] {1ul, 2ul, 4ul, 8ul, 16ul, 32ul, 64ul, 128ul, 256ul };
        /// <summary>
        /// Holds three masks indexed by SolidGaussPointFailureType. They reuse the legacy bit
        /// positions 0, 4 and 8 for shear, tension and critical.
        /// </summary>
        public static readonly ulong[] SOLID_GAUSS_POINT_FAILURE_BITS = new ulong[] { 1ul, 16ul, 256ul };

        /// <summary>
        /// Looks up the mask for jointType in the legacy table and reports whether every bit of
        /// that mask is set in failBits. jointType must lie between 0 and 8, or the array access
        /// throws IndexOutOfRangeException. Example: failBits 5 (binary 101) with jointType 2 gives
        /// mask 4, and 5 &amp; 4 = 4, so the result is true. With jointType 1 the mask is 2, and 5
        /// &amp; 2 = 0, so the result is false.
        /// </summary>
        public static bool IsFailureElement(ulong failBits, int jointType) {
            ulong comparisonFailBits = LEGACY_SOLID_GAUSS_POINT_FAILURE_BITS[jointType];
            return (failBits & comparisonFailBits) == comparisonFailBits;
        }

        /// <summary>
        /// Stays null until storeDischargeSections runs, and becomes null again after
        /// clearDischargeSections. The readers treat null as having no parts.
        /// </summary>
        private DischargeSectionElementCollectionBySectionID _dischargeSectionElements = null;

        
        /// <summary>
        /// The dataType argument is not consulted, so every discharge-section type gets the same
        /// short flow-rate label from units.
        /// </summary>
        public static string DischargeSectionDataTypeUnits(DISCHARGE_SECTION_DATA_TYPES dataType, LORRAVIA.Units units) {
            return units.flow_rate(LORRAVIA.Units.LabelLength.SHORT); // -- Discharge sections are always in /time units, no volumetric; storage is /time too
        }
        

        /// <summary>
        /// Builds the spring type list, starting with the four predefined IDs in
        /// SPRING_DISPLAY_ORDER order. When includeUserDataTypes is true, it then appends the ID of
        /// every entry in CachedResults.UserData, in that collection's enumeration order. These are
        /// the same user IDs the solid list gets. nameToSpringDataType searches this list.
        /// </summary>
        public List<ulong> getAllSpringDataTypes(bool includeUserDataTypes = true) {
            List<ulong> retval = new List<ulong>(4 + CachedResults.UserDataIDToName.Count());
            int count = (int)SPRING_DATA_TYPES.TOTAL_DATA_TYPES;
            for( int i=0; i<count; i++ ) {
                retval.Add( (ulong)(int)SPRING_DISPLAY_ORDER[i] );
            }
            if( includeUserDataTypes ) {
                int userIdx = count;
                foreach (LORRAVIA.UserDataEntry ude in CachedResults.UserData) {
                    retval.Add(ude.ID);
                    ++userIdx;
                }
            }
            return retval;
        }


        /// <summary>
        /// Constructor.
        /// </summary>
        public ResultsSolidsMetaData(ResultsCache cache) {
            // The cache supplies user data names and IDs and the per-stage spring summaries.
            // Nothing in this class reassigns it after construction.
            CachedResults = cache;
            // Both range stores start empty. The spring store is sized for the four predefined
            // spring types.
            _modelSolidRanges = new Dictionary<ulong, Tuple<double, double, Results.RangeReadiness>>();
            _modelSpringRanges = new Dictionary<ulong, (double min, double max, Results.RangeReadiness readiness)>((int)SPRING_DATA_TYPES.TOTAL_DATA_TYPES);
        }

        public ResultsCache CachedResults { get; private set; }

        #region Constant range storage

        /// <summary>
        /// Holds model-wide solid ranges keyed by data type ID, predefined or user-defined. Each
        /// entry is a min, a max and how ready the range is. addModelSolidRange fills the store and
        /// getInterstageRange reads it.
        /// </summary>
        private Dictionary<ulong, Tuple<double, double, Results.RangeReadiness>> _modelSolidRanges;

        /// <summary>
        /// Filled lazily by getInterstageSpringRange itself, once all stage and SRF summaries are
        /// loaded. Entries are only added, never replaced, until ClearModelSpringRanges runs.
        /// </summary>
        private Dictionary<ulong, (double min, double max, Results.RangeReadiness readiness)> _modelSpringRanges;

        #endregion

        public void clearMeshEntities() {
            // The discharge-section parts are the only mesh entities this class holds, so this is
            // all that clearing them involves.
            clearDischargeSections();
        }

        /// <summary>
        /// Clear out the discharge section mesh entities.
        /// </summary>
        public void clearDischargeSections() {
            _dischargeSectionElements = null;
        }
        /// <summary>
        /// Store the discharge section mesh entities.
        /// </summary>
        /// <param name="dsUIDToDSElements"></param>
        public void storeDischargeSections(IReadOnlyDictionary<string, Tuple<int, IList<DischargeSectionInElement>>> dsUIDToDSElements) {
            // Any previous parts are dropped first, so a call replaces the stored parts rather
            // than merging with them. The per-UID structure is flattened: the int in each tuple is
            // ignored, and all parts of all sections go into one collection keyed by sectionID.
            // sectionIDs must therefore be unique across the whole dictionary, or Add throws
            // ArgumentException. A null argument leaves an empty, non-null collection.
            clearDischargeSections();
            _dischargeSectionElements = new DischargeSectionElementCollectionBySectionID();
            if (dsUIDToDSElements != null) {
                foreach (KeyValuePair<string, Tuple<int, IList<DischargeSectionInElement>>> dsInfo in dsUIDToDSElements) {
                    foreach (DischargeSectionInElement dsPart in dsInfo.Value.Item2) {
                        _dischargeSectionElements.Add(dsPart);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the number of discharge section parts.
        /// </summary>
        /// <returns>The number of parts.</returns>
        public int getNumDischargeSectionParts() {
            // Both a null store (never stored, or cleared) and an empty store give 0.
            if (_dischargeSectionElements == null) { return 0; }
            return _dischargeSectionElements.Count;
        }
        /// <summary>
        /// Gets the discharge section part by the given section ID
        /// </summary>
        /// <param name="sectionID">The unique section index ID.</param>
        /// <returns>Null if nothing was found.</returns>
        public DischargeSectionInElement getDischargeSectionPartFromSectionID(int sectionID) {
            // Contains is checked first because the KeyedCollection indexer throws
            // KeyNotFoundException for an absent key. The method returns null when nothing is
            // stored or when no part has this ID.
            DischargeSectionInElement retval = null;
            if (_dischargeSectionElements != null && _dischargeSectionElements.Contains(sectionID)) {
                retval = _dischargeSectionElements[sectionID];
            }
            return retval;
        }

        /// <summary>
        /// Clears all params
        /// </summary>
        public void ClearModelSpringRanges() {
            // Afterwards, getInterstageSpringRange recomputes each range on its next request, once
            // all summaries are loaded.
            _modelSpringRanges.Clear();
        }

        /// <summary>
        /// Clear out the constant ranges.
        /// </summary>
        public void clearModelSolidRanges() {
            // After this call, addModelSolidRange accepts new values even for types that had a
            // ready range.
            _modelSolidRanges.Clear();
        }

        /// <summary>
        /// Add a model range between stages.
        /// </summary>
        /// <param name="dataType">The data type, could be non-predefined.</param>
        /// <param name="range">The range result from post.</param>
        public void addModelSolidRange(ulong dataType, Tuple<double, double, Results.RangeReadiness> range) {
            // A stored RANGE_READY entry is final, and later calls for that type are ignored. A
            // stored entry in any other state is overwritten by the incoming one, whatever the
            // incoming readiness. Example: with (0, 10, RANGE_READY) stored, an incoming (-5, 20,
            // …) leaves the range at 0 to 10. If the stored entry is NOT_YET_COMPUTED instead, the
            // range becomes -5 to 20.
            if( _modelSolidRanges.ContainsKey(dataType) ) {
                if( _modelSolidRanges[dataType].Item3 != Results.RangeReadiness.RANGE_READY ) {
                    _modelSolidRanges[dataType] = range;
                }
            } else {
                _modelSolidRanges.Add(dataType, range);
            }
        }

        /// <summary>
        /// Discard a non-ready range result.
        /// </summary>
        /// <param name="dataType">The data type.</param>
        public void discardModelSolidRange(ulong dataType) {
            // Removes the entry whatever its readiness, which is the way to replace a single ready
            // range without clearing them all. Removing an absent key does nothing.
            _modelSolidRanges.Remove(dataType);
        }

        /// <summary>
        /// Get the constant range for a given data type.
        /// </summary>
        /// <param name="dataType">The data type.</param>
        /// <param name="min">The min value.</param>
        /// <param name="max">The max value.</param>
        /// <returns>The readiness.</returns>
        public Results.RangeReadiness getInterstageRange(ulong dataType, out double min, out double max) {
            // Without a stored entry, the method returns NOT_YET_COMPUTED with min at
            // Double.MaxValue and max at Double.MinValue, so min exceeds max. Callers must check
            // the readiness before using the values.
            Results.RangeReadiness retval = Results.RangeReadiness.NOT_YET_COMPUTED;
            min = Double.MaxValue;
            max = Double.MinValue;
            if( _modelSolidRanges.TryGetValue(dataType, out Tuple<double, double, Results.RangeReadiness> val) ) {
                min = val.Item1;
                max = val.Item2;
                retval = val.Item3;
            }
            return retval;
        }

        /// <summary>
        /// Get the constant range for a given spring data type based on the global presumption that stages are interactive (non cumulative which effects the min)
        /// </summary>
        /// <param name="dataType">The data type.</param>
        /// <param name="min">The min value.</param>
        /// <param name="max">The max value.</param>
        /// <returns>The readiness.</returns>
        public Results.RangeReadiness getInterstageSpringRange(ulong dataType, long total_stages, out double min, out double max) {
            Results.RangeReadiness retval = Results.RangeReadiness.NOT_YET_COMPUTED;
            min = Double.MaxValue;
            max = Double.MinValue;
            // A cached range is returned as is. Otherwise the range is built only when the cache's
            // stage and SRF spring summaries together number total_stages. Until then the method
            // returns NOT_YET_COMPUTED with the Double.MaxValue/Double.MinValue sentinels and
            // caches nothing, so each later call tries again.
            if( _modelSpringRanges.TryGetValue(dataType, out (double min, double max, Results.RangeReadiness readiness) val) ) {
                min = val.min;
                max = val.max;
                retval = val.readiness;
            } else {
                // only compute it once fully loaded as for stage results which includes SRF
                var stageResultsToLoad = CachedResults.AllStageSpringSummary();
                var srfResultsToLoad = CachedResults.AllSRFSpringSummary();

                if( stageResultsToLoad.Count + srfResultsToLoad.Count == total_stages ) {
                    // not cumulative spring datatype so max is simply the highest value across all stages (min is 0 and if cumulative, it returns the min as long as some element doesn't = 0)
                    foreach( LORRAVIA.SummaryStatistics[] val_array in stageResultsToLoad.Values ) {
                        // dataType is used directly as an index into each summary array, so it
                        // must be below that array's length. Example: stage summaries with min/max
                        // of -2/5 and 0/8, plus one SRF summary of -1/3, with total_stages 3, give
                        // min -2 and max 8.
                        min = Math.Min(min, val_array[dataType].min);
                        max = Math.Max(max, val_array[dataType].max);
                    }
                    foreach( LORRAVIA.SummaryStatistics[] val_array in srfResultsToLoad.Values ) {
                        min = Math.Min(min, val_array[dataType].min);
                        max = Math.Max(max, val_array[dataType].max);
                    }

                    // Only a complete pass is stored, and later calls return the stored entry
                    // until ClearModelSpringRanges runs. When total_stages is 0 and no summaries
                    // exist, the counts still match, so the untouched sentinels are stored as
                    // ready.
                    retval = Results.RangeReadiness.RANGE_READY;
                    _modelSpringRanges.Add(dataType, (min, max, retval));
                }
            }
            return retval;
        }

        
        /// <summary>
        /// Gets all solid data types.
        /// </summary>
        /// <returns>The list for display in the gui.</returns>
        public List<ulong> getAllSolidDataTypes(bool includeUserDataTypes = true) {
            // Returns the 52 predefined IDs in SOLID_DISPLAY_ORDER order, so index 0 is
            // STRESS_P_MAJOR (29), not X_DISP. When includeUserDataTypes is true, every user data
            // ID follows. The velocity and acceleration IDs are never included.
            List<ulong> retval = new List<ulong>((int)SOLID_DATA_TYPES.TOTAL_DATA_TYPES + CachedResults.UserDataIDToName.Count());
            int count = (int)SOLID_DATA_TYPES.TOTAL_DATA_TYPES;
            for(int i=0;i<count;i++ ) { 
                retval.Add( (ulong)(int)SOLID_DISPLAY_ORDER[i] );
            }
            if( includeUserDataTypes ) {
                int userIdx = count;
                foreach (LORRAVIA.UserDataEntry ude in CachedResults.UserData) {
                    retval.Add(ude.ID);
                    ++userIdx;
                }
            }
            return retval;
        }


        /// <summary>
        /// Gets all solid data types.
        /// </summary>
        /// <returns>The list for display in the gui.</returns>
        public static List<ulong> GetAllSolidDataTypes(ResultsCache cachedResult, bool includeUserDataTypes = true)
        {
            // Gives the same result as getAllSolidDataTypes, but reads user data from the cache
            // passed in, so it needs no instance.
            List<ulong> retval = new List<ulong>((int)SOLID_DATA_TYPES.TOTAL_DATA_TYPES + cachedResult.UserDataIDToName.Count());
            int count = (int)SOLID_DATA_TYPES.TOTAL_DATA_TYPES;
            for (int i = 0; i < count; i++)
            {
                retval.Add((ulong)(int)SOLID_DISPLAY_ORDER[i]);
            }
            if (includeUserDataTypes)
            {
                int userIdx = count;
                foreach (LORRAVIA.UserDataEntry ude in cachedResult.UserData)
                {
                    retval.Add(ude.ID);
                    ++userIdx;
                }
            }
            return retval;
        }

        /// <summary>
        /// Gets all pre-defined dynamic data types
        /// </summary>
        /// <returns>The list for display in the GUI</returns>
        public List<ulong> getAllDynamicDataTypes() {
            // Returns nine IDs in component order: displacements 0, 1 and 2, then the dynamic IDs
            // 5000 to 5005. User types are never included.
            var retval = new List<ulong>(TOTAL_DYNAMIC_DATA_TYPES) { // velocities
                (ulong)SOLID_DATA_TYPES.X_DISP, (ulong)SOLID_DATA_TYPES.Y_DISP, (ulong)SOLID_DATA_TYPES.Z_DISP,
                (ulong)SOLID_DATA_TYPES.X_VELO, (ulong)SOLID_DATA_TYPES.Y_VELO, (ulong)SOLID_DATA_TYPES.Z_VELO,
                (ulong)SOLID_DATA_TYPES.X_ACC, (ulong)SOLID_DATA_TYPES.Y_ACC, (ulong)SOLID_DATA_TYPES.Z_ACC,
            };

            return retval;
        }
        

        public static ulong getEffectiveStressDataTypeForTotalStressDataType(ulong totalStressDataType) {
            ulong retval = UInt64.MaxValue;
            // TOTAL_DATA_TYPES serves as the "no match" marker, since no case can produce it.
            // Example: SIGMA_XX_TOTAL_FROM_ENGINE (37) maps to SIGMA_XX (12). Every other input,
            // effective types and user IDs included, returns UInt64.MaxValue.
            SOLID_DATA_TYPES dataType = SOLID_DATA_TYPES.TOTAL_DATA_TYPES;

            switch ((SOLID_DATA_TYPES)totalStressDataType) {
                case SOLID_DATA_TYPES.STRESS_P_MAJOR_TOTAL_FROM_ENGINE:
                    dataType = SOLID_DATA_TYPES.STRESS_P_MAJOR;
                    break;
                case SOLID_DATA_TYPES.STRESS_P_MEAN_TOTAL_FROM_ENGINE:
                    dataType = SOLID_DATA_TYPES.STRESS_P_MEAN;
                    break;
                case SOLID_DATA_TYPES.STRESS_P_MINOR_TOTAL_FROM_ENGINE:
                    dataType = SOLID_DATA_TYPES.STRESS_P_MINOR;
                    break;
                case SOLID_DATA_TYPES.SIGMA_XX_TOTAL_FROM_ENGINE:
                    dataType = SOLID_DATA_TYPES.SIGMA_XX;
                    break;
                case SOLID_DATA_TYPES.SIGMA_YY_TOTAL_FROM_ENGINE:
                    dataType = SOLID_DATA_TYPES.SIGMA_YY;
                    break;
                case SOLID_DATA_TYPES.SIGMA_ZZ_TOTAL_FROM_ENGINE:
                    dataType = SOLID_DATA_TYPES.SIGMA_ZZ;
                    break;
                case SOLID_DATA_TYPES.SIGMA_YZ_TOTAL_FROM_ENGINE:
                    dataType = SOLID_DATA_TYPES.SIGMA_YZ;
                    break;
                case SOLID_DATA_TYPES.SIGMA_XZ_TOTAL_FROM_ENGINE:
                    dataType = SOLID_DATA_TYPES.SIGMA_XZ;
                    break;
                case SOLID_DATA_TYPES.SIGMA_XY_TOTAL_FROM_ENGINE:
                    dataType = SOLID_DATA_TYPES.SIGMA_XY;
                    break;
                case SOLID_DATA_TYPES.STRESS_MEAN_TOTAL_FROM_ENGINE:
                    dataType = SOLID_DATA_TYPES.STRESS_MEAN;
                    break;
                case SOLID_DATA_TYPES.STRESS_DEVIATORIC_TOTAL_FROM_ENGINE:
                    dataType = SOLID_DATA_TYPES.STRESS_DEVIATORIC;
                    break;
            }

            if( dataType != SOLID_DATA_TYPES.TOTAL_DATA_TYPES ) {
                retval = (ulong)dataType;
            }
            return retval;
        }
        public static bool isATotalStressType(ulong dt) {
            SOLID_DATA_TYPES firstTotal = SOLID_DATA_TYPES.STRESS_P_MAJOR_TOTAL_FROM_ENGINE;
            SOLID_DATA_TYPES lastTotal = SOLID_DATA_TYPES.STRESS_DEVIATORIC_TOTAL_FROM_ENGINE;
            // Range test over 34 to 44 inclusive, which holds only while the eleven total-stress
            // members stay contiguous and in that position. Example: 40
            // (SIGMA_YZ_TOTAL_FROM_ENGINE) is true, while 33 and 45 are false.
            return ((ulong)firstTotal) <= dt && dt <= (ulong)lastTotal;
        }

        /// <summary>
        /// Gets a list of predefined solid datatypes
        /// </summary>
        /// <param name="dataType"></param>
        /// <param name="includeThisOne"></param>
        /// <returns></returns>
        public HashSet<SOLID_DATA_TYPES> getSolidTypeRequiredDataTypes(ulong dataType, bool includeThisOne) {
            // Gives the predefined types whose results must be present to produce dataType.
            // Derived predefined types list their components, and user types go through
            // getUserDataRequiredDataTypes. A predefined type with no case here needs nothing
            // except, optionally, itself.
            HashSet<SOLID_DATA_TYPES> retval = new HashSet<SOLID_DATA_TYPES>();

            switch (dataType) {
                case (ulong)SOLID_DATA_TYPES.PRESSURE_HEAD: // PWP
                    retval.Add(SOLID_DATA_TYPES.PWP_TOTAL);
                    break;
                case (ulong)SOLID_DATA_TYPES.TOTAL_HEAD: // PWP - if it has no PWP result, do not save it
                    retval.Add(SOLID_DATA_TYPES.PWP_TOTAL);
                    break;
                case (ulong)SOLID_DATA_TYPES.DISPLACEMENT_TOTAL: // DISPLACEMENTS
                    ResultsSolidsForStage.AddDisplacementComponentSolidDataTypes(retval);
                    break;
                case (ulong)SOLID_DATA_TYPES.FLUX_TOTAL: // FLUX COMPONENTS
                    // TOTAL_NODE_TYPES here is the X flux ID (5), so FLUX_TOTAL needs IDs 5, 6 and
                    // 7.
                    retval.Add(SOLID_DATA_TYPES.TOTAL_NODE_TYPES);
                    retval.Add(SOLID_DATA_TYPES.Y_FLUX);
                    retval.Add(SOLID_DATA_TYPES.Z_FLUX);
                    break;
                case (ulong)SOLID_DATA_TYPES.GRAD_TOTAL: // GRAD COMPONENTS
                    retval.Add(SOLID_DATA_TYPES.X_GRAD);
                    retval.Add(SOLID_DATA_TYPES.Y_GRAD);
                    retval.Add(SOLID_DATA_TYPES.Z_GRAD);
                    break;
                case (ulong)SOLID_DATA_TYPES.STRENGTH_FACTOR: // STRENGTH FACTOR
                    // Strength factor needs thirteen inputs: PWP_TOTAL, the six effective stress
                    // components and the six strain components. Principal stresses are not
                    // requested.
                    retval.Add(SOLID_DATA_TYPES.PWP_TOTAL); // for saturation
                    retval.Add(SOLID_DATA_TYPES.SIGMA_XX);
                    retval.Add(SOLID_DATA_TYPES.SIGMA_YY);
                    retval.Add(SOLID_DATA_TYPES.SIGMA_ZZ);
                    retval.Add(SOLID_DATA_TYPES.SIGMA_YZ);
                    retval.Add(SOLID_DATA_TYPES.SIGMA_XZ);
                    retval.Add(SOLID_DATA_TYPES.SIGMA_XY);
                    retval.Add(SOLID_DATA_TYPES.STRAIN_XX);
                    retval.Add(SOLID_DATA_TYPES.STRAIN_YY);
                    retval.Add(SOLID_DATA_TYPES.STRAIN_ZZ);
                    retval.Add(SOLID_DATA_TYPES.STRAIN_YZ);
                    retval.Add(SOLID_DATA_TYPES.STRAIN_XZ);
                    retval.Add(SOLID_DATA_TYPES.STRAIN_XY);
                    break;
                default:
                    // Any ID from 52 up, including the dynamic 5000 to 5005, is handled by ID
                    // lookup in the user data. An ID with no user name yields an empty set.
                    if (dataType >= (ulong)SOLID_DATA_TYPES.TOTAL_DATA_TYPES) {
                        // user data types
                        retval = getUserDataRequiredDataTypes(dataType);
                    }
                    break;
            }

            // TOTAL_DATA_TYPES - 1 is 51, so only predefined storable types can add themselves;
            // user and dynamic IDs never do. Example: FLUX_TOTAL with includeThisOne gives {5, 6,
            // 7, 48}, while SIGMA_XX without it gives an empty set.
            if (includeThisOne && dataType <= (ulong)(SOLID_DATA_TYPES.TOTAL_DATA_TYPES - 1)) {
                retval.Add((SOLID_DATA_TYPES)dataType);
            }

            return retval;
        }

        /// <summary>
        /// Gets the list of predefined solid dat types needed for a user data type
        /// </summary>
        /// <param name="dataType"></param>
        /// <returns></returns>
        public HashSet<SOLID_DATA_TYPES> getUserDataRequiredDataTypes(ulong dataType) {
            // Resolves the user type in two steps: ID to name through UserDataIDToName, then name
            // to entry through UserData. A miss at either step returns an empty set. Each variable
            // name the entry's parser reports is then classified by Results.getUserDataVarType and
            // mapped to one predefined type. Unclassified names add nothing, as do classified
            // variables with no case below, such as MESH_QUALITY. The HashSet drops repeats.
            HashSet<SOLID_DATA_TYPES> retval = new HashSet<SOLID_DATA_TYPES>();

            string userString = null;
            CachedResults.UserDataIDToName.TryGetValue(dataType, out userString);
            if (userString == null) {
                return retval;
            }
            LORRAVIA.UserDataEntry res;
            CachedResults.UserData.ReadOnlyTryGetValue(userString, out res);
            if (res == null) {
                return retval;
            }

            foreach (string parserVar in res.parser.getVarNames()) {
                var arrCheck = Results.getUserDataVarType(parserVar);
                if (arrCheck != null) {
                    switch (arrCheck.Item1) {
                        case Results.UserDataSolidVars.MAT_UNIT_WEIGHT: // no predefined data types needed
                        case Results.UserDataSolidVars.LOC_X:
                        case Results.UserDataSolidVars.LOC_Y:
                        case Results.UserDataSolidVars.LOC_Z:
                            // nothing to add here
                            break;
                        case Results.UserDataSolidVars.SIGMA_1:
                            retval.Add(SOLID_DATA_TYPES.STRESS_P_MAJOR);
                            break;
                        case Results.UserDataSolidVars.SIGMA_2:
                            retval.Add(SOLID_DATA_TYPES.STRESS_P_MEAN);
                            break;
                        case Results.UserDataSolidVars.SIGMA_3:
                            retval.Add(SOLID_DATA_TYPES.STRESS_P_MINOR);
                            break;
                        case Results.UserDataSolidVars.STRESS_MEAN:
                            retval.Add(SOLID_DATA_TYPES.STRESS_MEAN);
                            break;
                        case Results.UserDataSolidVars.STRESS_DEV:
                            retval.Add(SOLID_DATA_TYPES.STRESS_DEVIATORIC);
                            break;
                        case Results.UserDataSolidVars.SIGMA_XX:
                            retval.Add(SOLID_DATA_TYPES.SIGMA_XX);
                            break;
                        case Results.UserDataSolidVars.SIGMA_YY:
                            retval.Add(SOLID_DATA_TYPES.SIGMA_YY);
                            break;
                        case Results.UserDataSolidVars.SIGMA_ZZ:
                            retval.Add(SOLID_DATA_TYPES.SIGMA_ZZ);
                            break;
                        case Results.UserDataSolidVars.SIGMA_XY:
                            retval.Add(SOLID_DATA_TYPES.SIGMA_XY);
                            break;
                        case Results.UserDataSolidVars.SIGMA_YZ:
                            retval.Add(SOLID_DATA_TYPES.SIGMA_YZ);
                            break;
                        case Results.UserDataSolidVars.SIGMA_XZ:
                            retval.Add(SOLID_DATA_TYPES.SIGMA_XZ);
                            break;
                        case Results.UserDataSolidVars.SIGMA_1_TOT:
                            retval.Add(SOLID_DATA_TYPES.STRESS_P_MAJOR_TOTAL_FROM_ENGINE);
                            break;
                        case Results.UserDataSolidVars.SIGMA_2_TOT:
                            retval.Add(SOLID_DATA_TYPES.STRESS_P_MEAN_TOTAL_FROM_ENGINE);
                            break;
                        case Results.UserDataSolidVars.SIGMA_3_TOT:
                            retval.Add(SOLID_DATA_TYPES.STRESS_P_MINOR_TOTAL_FROM_ENGINE);
                            break;
                        case Results.UserDataSolidVars.STRESS_MEAN_TOT:
                            retval.Add(SOLID_DATA_TYPES.STRESS_MEAN_TOTAL_FROM_ENGINE);
                            break;
                        case Results.UserDataSolidVars.STRESS_DEVIATORIC_TOT:
                            retval.Add(SOLID_DATA_TYPES.STRESS_DEVIATORIC_TOTAL_FROM_ENGINE);
                            break;
                        case Results.UserDataSolidVars.SIGMA_XX_TOT:
                            retval.Add(SOLID_DATA_TYPES.SIGMA_XX_TOTAL_FROM_ENGINE);
                            break;
                        case Results.UserDataSolidVars.SIGMA_YY_TOT:
                            retval.Add(SOLID_DATA_TYPES.SIGMA_YY_TOTAL_FROM_ENGINE);
                            break;
                        case Results.UserDataSolidVars.SIGMA_ZZ_TOT:
                            retval.Add(SOLID_DATA_TYPES.SIGMA_ZZ_TOTAL_FROM_ENGINE);
                            break;
                        case Results.UserDataSolidVars.SIGMA_YZ_TOT:
                            retval.Add(SOLID_DATA_TYPES.SIGMA_YZ_TOTAL_FROM_ENGINE);
                            break;
                        case Results.UserDataSolidVars.SIGMA_XZ_TOT:
                            retval.Add(SOLID_DATA_TYPES.SIGMA_XZ_TOTAL_FROM_ENGINE);
                            break;
                        case Results.UserDataSolidVars.SIGMA_XY_TOT:
                            retval.Add(SOLID_DATA_TYPES.SIGMA_XY_TOTAL_FROM_ENGINE);
                            break;
                        case Results.UserDataSolidVars.ELEMENT_YIELDS:
                            retval.Add(SOLID_DATA_TYPES.ELEMENT_YIELDS);
                            break;
                        case Results.UserDataSolidVars.DISP_X:
                            retval.Add(SOLID_DATA_TYPES.X_DISP);
                            break;
                        case Results.UserDataSolidVars.DISP_Y:
                            retval.Add(SOLID_DATA_TYPES.Y_DISP);
                            break;
                        case Results.UserDataSolidVars.DISP_Z:
                            retval.Add(SOLID_DATA_TYPES.Z_DISP);
                            break;
                        // Derived variables such as DISP_TOTAL, FLUX_TOTAL and STRENGTH_FACTOR map
                        // to the derived type itself, not to its components. This method does not
                        // expand them further.
                        case Results.UserDataSolidVars.DISP_TOTAL:
                            retval.Add(SOLID_DATA_TYPES.DISPLACEMENT_TOTAL);
                            break;
                        case Results.UserDataSolidVars.STRENGTH_FACTOR:
                            retval.Add(SOLID_DATA_TYPES.STRENGTH_FACTOR);
                            break;
                        case Results.UserDataSolidVars.PWP_EXCESS:
                            retval.Add(SOLID_DATA_TYPES.PWP_EXCESS);
                            break;
                        case Results.UserDataSolidVars.PWP_TOTAL:
                            retval.Add(SOLID_DATA_TYPES.PWP_TOTAL);
                            break;
                        // TOTAL_NONCOMPUTED_TYPES is the pressure head ID (45).
                        case Results.UserDataSolidVars.PRESSURE_HEAD:
                            retval.Add(SOLID_DATA_TYPES.TOTAL_NONCOMPUTED_TYPES);
                            break;
                        case Results.UserDataSolidVars.TOTAL_HEAD:
                            retval.Add(SOLID_DATA_TYPES.TOTAL_HEAD);
                            break;
                        // TOTAL_NODE_TYPES is the X flux ID (5).
                        case Results.UserDataSolidVars.FLUX_X:
                            retval.Add(SOLID_DATA_TYPES.TOTAL_NODE_TYPES);
                            break;
                        case Results.UserDataSolidVars.FLUX_Y:
                            retval.Add(SOLID_DATA_TYPES.Y_FLUX);
                            break;
                        case Results.UserDataSolidVars.FLUX_Z:
                            retval.Add(SOLID_DATA_TYPES.Z_FLUX);
                            break;
                        case Results.UserDataSolidVars.FLUX_TOTAL:
                            retval.Add(SOLID_DATA_TYPES.FLUX_TOTAL);
                            break;
                        case Results.UserDataSolidVars.GRAD_X:
                            retval.Add(SOLID_DATA_TYPES.X_GRAD);
                            break;
                        case Results.UserDataSolidVars.GRAD_Y:
                            retval.Add(SOLID_DATA_TYPES.Y_GRAD);
                            break;
                        case Results.UserDataSolidVars.GRAD_Z:
                            retval.Add(SOLID_DATA_TYPES.Z_GRAD);
                            break;
                        case Results.UserDataSolidVars.GRAD_TOTAL:
                            retval.Add(SOLID_DATA_TYPES.GRAD_TOTAL);
                            break;
                        case Results.UserDataSolidVars.SATURATION_DEGREE:
                            retval.Add(SOLID_DATA_TYPES.SATURATION_DEGREE);
                            break;
                        case Results.UserDataSolidVars.STRAIN_VOLUMETRIC:
                            retval.Add(SOLID_DATA_TYPES.STRAIN_VOLUMETRIC);
                            break;
                        case Results.UserDataSolidVars.STRAIN_SHEAR_MAX:
                            retval.Add(SOLID_DATA_TYPES.STRAIN_SHEAR_MAX);
                            break;
                        case Results.UserDataSolidVars.STRAIN_P_MAJOR:
                            retval.Add(SOLID_DATA_TYPES.STRAIN_P_MAJOR);
                            break;
                        case Results.UserDataSolidVars.STRAIN_P_MEAN:
                            retval.Add(SOLID_DATA_TYPES.STRAIN_P_MEAN);
                            break;
                        case Results.UserDataSolidVars.STRAIN_P_MINOR:
                            retval.Add(SOLID_DATA_TYPES.STRAIN_P_MINOR);
                            break;
                        case Results.UserDataSolidVars.STRAIN_XX:
                            retval.Add(SOLID_DATA_TYPES.STRAIN_XX);
                            break;
                        case Results.UserDataSolidVars.STRAIN_YY:
                            retval.Add(SOLID_DATA_TYPES.STRAIN_YY);
                            break;
                        case Results.UserDataSolidVars.STRAIN_ZZ:
                            retval.Add(SOLID_DATA_TYPES.STRAIN_ZZ);
                            break;
                        case Results.UserDataSolidVars.STRAIN_XY:
                            retval.Add(SOLID_DATA_TYPES.STRAIN_XY);
                            break;
                        case Results.UserDataSolidVars.STRAIN_YZ:
                            retval.Add(SOLID_DATA_TYPES.STRAIN_YZ);
                            break;
                        case Results.UserDataSolidVars.STRAIN_XZ:
                            retval.Add(SOLID_DATA_TYPES.STRAIN_XZ);
                            break;
                    }
                }

            }

            return retval;
        }

        /// <summary>
        /// A type needs groundwater data when it is a groundwater type itself, or when any type in
        /// its one-level required set is. Example: STRENGTH_FACTOR is not a groundwater type, but
        /// its required set holds PWP_TOTAL (4), so the answer is true. A user type built only from
        /// SIGMA_1 gives false.
        /// </summary>
        public bool getSolidTypeRequiresGroundwaterData(ulong data_type) {
            bool retval = IsSolidTypeAGroundwaterDataType(data_type);
            if (!retval) {
                // loop over the types and check - this could be recursive if we ever need it to be
                HashSet<SOLID_DATA_TYPES> requiredTypes = getSolidTypeRequiredDataTypes(data_type, false);
                foreach (SOLID_DATA_TYPES requiredType in requiredTypes) {
                    if (IsSolidTypeAGroundwaterDataType((ulong)requiredType)) {
                        retval = true;
                        break;
                    }
                }
            }
            return retval;
        }

        /// <summary>
        /// True for 0 to 2 and for 5000 to 5005. Displacements count as dynamic output alongside
        /// velocity and acceleration, matching getAllDynamicDataTypes.
        /// </summary>
        public static bool IsSolidTypeADynamicDataType(ulong data_type) {
            bool retval = false;
            if (((ulong)SOLID_DATA_TYPES.X_DISP <= data_type && data_type <= (ulong)SOLID_DATA_TYPES.Z_DISP)
                || ((ulong)SOLID_DATA_TYPES.X_VELO <= data_type && data_type <= (ulong)SOLID_DATA_TYPES.Z_ACC)) {
                retval = true;
            }
            return retval;
        }

        public static bool IsSolidTypeANodeDataType(ulong data_type) {
            // Node types are IDs 0 to 4: the three displacements and both pore pressures. Velocity
            // and acceleration IDs fail this test.
            return data_type < (ulong)SOLID_DATA_TYPES.TOTAL_NODE_TYPES;
        }
        public bool IsSolidTypeAnElementDataType(ulong data_type) {
            bool retval = false;
            // True for ELEMENT_YIELDS, or for a user type whose stored name equals the name
            // Results gives the MESH_QUALITY variable. The match is by name string, not by ID.
            bool userDataType = CachedResults.UserDataIDToName.TryGetValue(data_type, out string arrCheck);
            if (data_type == (ulong)SOLID_DATA_TYPES.ELEMENT_YIELDS || (userDataType && arrCheck == Results.userDataVarTypeToName(Results.UserDataSolidVars.MESH_QUALITY))) {
                retval = true;
            }
            return retval;
        }
        /// <summary>
        /// Only ELEMENT_YIELDS has a slot (0). All other types, including a mesh-quality user type,
        /// get -1.
        /// </summary>
        public static int  GetElementDataTypeIndexForSolidType(ulong dataType){
            int retval = -1;
            if(dataType == (ulong) SOLID_DATA_TYPES.ELEMENT_YIELDS) {
                retval = 0;
            }
            return retval;
        }
        public static bool IsSolidTypeAGroundwaterDataType(ulong data_type) {
            bool retval = false;

            // Accepts 3 to 11, 45 to 46 and 48 to 49, the same thirteen IDs as
            // GROUNDWATER_DATA_RANGE_ORDER. The && operators bind tighter than ||, so the
            // unparenthesized second and third ranges group correctly.
            if ((data_type >= (ulong)SOLID_DATA_TYPES.PWP_EXCESS && data_type <= (ulong)SOLID_DATA_TYPES.SATURATION_DEGREE)
                || ((ulong)SOLID_DATA_TYPES.TOTAL_NONCOMPUTED_TYPES) <= data_type && data_type <= (ulong)SOLID_DATA_TYPES.TOTAL_HEAD
                || ((ulong)SOLID_DATA_TYPES.FLUX_TOTAL) <= data_type && data_type <= (ulong)SOLID_DATA_TYPES.GRAD_TOTAL) {
                retval = true;
            }
            return retval;
        }


        /// <summary>
        /// Rebuilds the full list and searches it in order, comparing each ID's plain name with ==,
        /// so matching is exact and case-sensitive. Predefined IDs come first, so a user type that
        /// shares a predefined name is never returned. Velocity and acceleration names are not in
        /// the list, so they give UInt64.MaxValue, as any unknown name does.
        /// </summary>
        public ulong nameToSolidDataType(string name) {
            ulong retval = UInt64.MaxValue;

            List<ulong> solidDataTypes = getAllSolidDataTypes();

            foreach (ulong dataType in solidDataTypes) {
                string dataTypeName = solidDataTypeToName(dataType);
                if (dataTypeName == name) {
                    retval = dataType;
                    break;
                }
            }

            return retval;
        }
        /// <summary>
        /// Runs the same search over getAllSpringDataTypes, and an unmatched name returns
        /// UInt64.MaxValue.
        /// </summary>
        public ulong nameToSpringDataType(string name) {
            ulong retval = UInt64.MaxValue;

            List<ulong> springDataTypes = getAllSpringDataTypes();

            foreach (ulong dataType in springDataTypes) {
                string dataTypeName = springDataTypeToName(dataType);
                if (dataTypeName == name) {
                    retval = dataType;
                    break;
                }
            }

            return retval;
        }

        public string solidDataTypeToName(ulong dataType, bool include_units = false, LORRAVIA.Units units = null) {
            string retname = null;
            // Predefined and dynamic IDs get the built-in name, with units if requested. Any other
            // ID is looked up as a user type and yields null when absent. Units are never appended
            // to user names.
            if (dataType < (ulong)SOLID_DATA_TYPES.TOTAL_DATA_TYPES || IsSolidTypeADynamicDataType(dataType) == true) {
                retname = predefinedSolidDataTypeToName((SOLID_DATA_TYPES)dataType, include_units, units);
            } else {
                CachedResults.UserDataIDToName.TryGetValue(dataType, out retname);
            }
            return retname;
        }
        public bool doesSolidDataTypeExist(ulong dataType) {
            bool retval = false;
            // Every ID from 0 to 51 has a built-in name, so this branch is true for all of them.
            // From 52 up, dynamic IDs included, only IDs present in the user data count.
            if (dataType < (ulong)SOLID_DATA_TYPES.TOTAL_DATA_TYPES) {
                retval = (predefinedSolidDataTypeToName((SOLID_DATA_TYPES)dataType) != null);
            } else {
                retval = CachedResults.UserDataIDToName.ContainsKey(dataType);
            }
            return retval;
        }

        public string springDataTypeToName(ulong dataType, bool include_units = false, LORRAVIA.Units units = null) {
            string retname = null;
            // IDs 0 to 3 are the predefined forces. Higher IDs are looked up as user types, and an
            // absent one gives null.
            if (dataType < (ulong)SPRING_DATA_TYPES.TOTAL_DATA_TYPES) {
                retname = predefinedSpringDataTypeToName((SPRING_DATA_TYPES)dataType, include_units, units);
            } else {
                CachedResults.UserDataIDToName.TryGetValue(dataType, out retname);
            }
            return retname;
        }

        /// <summary>
        /// Converts a predefined solid data type into a string name.
        /// No data type range check is performed.
        /// </summary>
        /// <param name="dataType">The solid data type.</param>
        /// <param name="units">The unit system.</param>
        /// <returns>The string representing the data type.</returns>
        public static string predefinedSolidDataTypeToName(SOLID_DATA_TYPES dataType, bool include_units = false, LORRAVIA.Units units = null) {
            // Effective stresses are labelled "Effective" and the *_TOTAL_FROM_ENGINE types
            // "Total". TOTAL_NODE_TYPES and TOTAL_NONCOMPUTED_TYPES give the X discharge velocity
            // and pressure head names. A value with no case returns null and never gets units.
            string retval = null;
            switch (dataType) {
                case SOLID_DATA_TYPES.X_DISP:
                    retval = "X Displacement";
                    break;
                case SOLID_DATA_TYPES.Y_DISP:
                    retval = "Y Displacement";
                    break;
                case SOLID_DATA_TYPES.Z_DISP:
                    retval = "Z Displacement";
                    break;
                case SOLID_DATA_TYPES.X_VELO:
                    retval = "X Velocity";
                    break;
                case SOLID_DATA_TYPES.Y_VELO:
                    retval = "Y Velocity";
                    break;
                case SOLID_DATA_TYPES.Z_VELO:
                    retval = "Z Velocity";
                    break;
                case SOLID_DATA_TYPES.X_ACC:
                    retval = "X Acceleration";
                    break;
                case SOLID_DATA_TYPES.Y_ACC:
                    retval = "Y Acceleration";
                    break;
                case SOLID_DATA_TYPES.Z_ACC:
                    retval = "Z Acceleration";
                    break;
                case SOLID_DATA_TYPES.TOTAL_NODE_TYPES:
                    retval = "X Discharge Velocity";
                    break;
                case SOLID_DATA_TYPES.Y_FLUX:
                    retval = "Y Discharge Velocity";
                    break;
                case SOLID_DATA_TYPES.Z_FLUX:
                    retval = "Z Discharge Velocity";
                    break;
                case SOLID_DATA_TYPES.X_GRAD:
                    retval = "X Hydraulic Gradient";
                    break;
                case SOLID_DATA_TYPES.Y_GRAD:
                    retval = "Y Hydraulic Gradient";
                    break;
                case SOLID_DATA_TYPES.Z_GRAD:
                    retval = "Z Hydraulic Gradient";
                    break;
                case SOLID_DATA_TYPES.SATURATION_DEGREE:
                    retval = "Degree of Saturation";
                    break;
                case SOLID_DATA_TYPES.SIGMA_XX:
                    retval = "SigmaXX Effective";
                    break;
                case SOLID_DATA_TYPES.SIGMA_XY:
                    retval = "SigmaXY Effective";
                    break;
                case SOLID_DATA_TYPES.SIGMA_XZ:
                    retval = "SigmaXZ Effective";
                    break;
                case SOLID_DATA_TYPES.SIGMA_YY:
                    retval = "SigmaYY Effective";
                    break;
                case SOLID_DATA_TYPES.SIGMA_YZ:
                    retval = "SigmaYZ Effective";
                    break;
                case SOLID_DATA_TYPES.SIGMA_ZZ:
                    retval = "SigmaZZ Effective";
                    break;
                case SOLID_DATA_TYPES.SIGMA_XX_TOTAL_FROM_ENGINE:
                    retval = "SigmaXX Total";
                    break;
                case SOLID_DATA_TYPES.SIGMA_XY_TOTAL_FROM_ENGINE:
                    retval = "SigmaXY Total";
                    break;
                case SOLID_DATA_TYPES.SIGMA_XZ_TOTAL_FROM_ENGINE:
                    retval = "SigmaXZ Total";
                    break;
                case SOLID_DATA_TYPES.SIGMA_YY_TOTAL_FROM_ENGINE:
                    retval = "SigmaYY Total";
                    break;
                case SOLID_DATA_TYPES.SIGMA_YZ_TOTAL_FROM_ENGINE:
                    retval = "SigmaYZ Total";
                    break;
                case SOLID_DATA_TYPES.SIGMA_ZZ_TOTAL_FROM_ENGINE:
                    retval = "SigmaZZ Total";
                    break;
                case SOLID_DATA_TYPES.STRAIN_XX:
                    retval = "StrainXX";
                    break;
                case SOLID_DATA_TYPES.STRAIN_XY:
                    retval = "StrainXY";
                    break;
                case SOLID_DATA_TYPES.STRAIN_XZ:
                    retval = "StrainXZ";
                    break;
                case SOLID_DATA_TYPES.STRAIN_YY:
                    retval = "StrainYY";
                    break;
                case SOLID_DATA_TYPES.STRAIN_YZ:
                    retval = "StrainYZ";
                    break;
                case SOLID_DATA_TYPES.STRAIN_ZZ:
                    retval = "StrainZZ";
                    break;
                case SOLID_DATA_TYPES.STRAIN_VOLUMETRIC:
                    retval = "Volumetric Strain";
                    break;
                case SOLID_DATA_TYPES.STRAIN_SHEAR_MAX:
                    retval = "Max Shear Strain";
                    break;
                case SOLID_DATA_TYPES.STRAIN_P_MAJOR:
                    retval = "Major Principal Strain";
                    break;
                case SOLID_DATA_TYPES.STRAIN_P_MEAN:
                    retval = "Mean Principal Strain";
                    break;
                case SOLID_DATA_TYPES.STRAIN_P_MINOR:
                    retval = "Minor Principal Strain";
                    break;
                case SOLID_DATA_TYPES.STRESS_P_MAJOR:
                    retval = "Sigma 1 Effective";
                    break;
                case SOLID_DATA_TYPES.STRESS_P_MEAN:
                    retval = "Sigma 2 Effective";
                    break;
                case SOLID_DATA_TYPES.STRESS_P_MINOR:
                    retval = "Sigma 3 Effective";
                    break;
                case SOLID_DATA_TYPES.STRESS_MEAN:
                    retval = "Mean Stress Effective";
                    break;
                case SOLID_DATA_TYPES.STRESS_DEVIATORIC:
                    retval = "Von Mises Stress Effective";
                    break;
                case SOLID_DATA_TYPES.STRESS_P_MAJOR_TOTAL_FROM_ENGINE:
                    retval = "Sigma 1 Total";
                    break;
                case SOLID_DATA_TYPES.STRESS_P_MEAN_TOTAL_FROM_ENGINE:
                    retval = "Sigma 2 Total";
                    break;
                case SOLID_DATA_TYPES.STRESS_P_MINOR_TOTAL_FROM_ENGINE:
                    retval = "Sigma 3 Total";
                    break;
                case SOLID_DATA_TYPES.STRESS_MEAN_TOTAL_FROM_ENGINE:
                    retval = "Mean Stress Total";
                    break;
                case SOLID_DATA_TYPES.STRESS_DEVIATORIC_TOTAL_FROM_ENGINE:
                    retval = "Von Mises Stress Total";
                    break;
                case SOLID_DATA_TYPES.PWP_TOTAL:
                    retval = "Total Pore Water Pressure";
                    break;
                case SOLID_DATA_TYPES.PWP_EXCESS:
                    retval = "Excess Pore Water Pressure";
                    break;
                case SOLID_DATA_TYPES.TOTAL_NONCOMPUTED_TYPES:
                    retval = "Pressure Head";
                    break;
                case SOLID_DATA_TYPES.TOTAL_HEAD:
                    retval = "Total Head";
                    break;
                case SOLID_DATA_TYPES.DISPLACEMENT_TOTAL:
                    retval = "Total Displacement";
                    break;
                case SOLID_DATA_TYPES.FLUX_TOTAL:
                    retval = "Total Discharge Velocity";
                    break;
                case SOLID_DATA_TYPES.GRAD_TOTAL:
                    retval = "Total Hydraulic Gradient";
                    break;
                case SOLID_DATA_TYPES.ELEMENT_YIELDS:
                    retval = "Yielded Elements";
                    break;
                case SOLID_DATA_TYPES.STRENGTH_FACTOR:
                    retval = "Strength Factor";
                    break;
            }

            // include units in string
            if (retval != null & include_units && units != null) {
                // Units are added only when a name was found, include_units is set and units is
                // given. The label comes from DataTypeUnits with its default brackets and short
                // length. So SIGMA_XX gives "SigmaXX Effective", then a space and the bracketed
                // sigma label.
                retval += " ";
                retval += DataTypeUnits((ulong)dataType, units);
            }

            return retval;
        }

        /// <summary>
        /// Values outside 0 to 3 give null and therefore never get units.
        /// </summary>
        public static string predefinedSpringDataTypeToName(SPRING_DATA_TYPES dataType, bool include_units = false, LORRAVIA.Units units = null) {
            string retval = null;
            switch (dataType) {
                case SPRING_DATA_TYPES.FORCE_X:
                    retval = "Force X";
                    break;
                case SPRING_DATA_TYPES.FORCE_Y:
                    retval = "Force Y";
                    break;
                case SPRING_DATA_TYPES.FORCE_Z:
                    retval = "Force Z";
                    break;
                case SPRING_DATA_TYPES.FORCE_TOTAL:
                    retval = "Total Force";
                    break;
            }

            // include units in string
            if (retval != null & include_units && units != null) {
                retval += " ";
                retval += SpringDataTypeUnits((ulong)dataType, units);
            }

            return retval;
        }

        /// <summary>
        /// Chooses a unit label for each type by asking units for the matching quantity at
        /// label_length. Displacement components, pressure head, total head and total displacement
        /// all share the length label. Unknown IDs, user types included, get an empty string.
        /// </summary>
        public static string DataTypeUnits(ulong dataType, LORRAVIA.Units units, bool include_brackets = true, LORRAVIA.Units.LabelLength label_length = LORRAVIA.Units.LabelLength.SHORT) {
            string units_name = "";
            switch ((SOLID_DATA_TYPES)dataType) {
                case SOLID_DATA_TYPES.X_DISP:
                case SOLID_DATA_TYPES.Y_DISP:
                case SOLID_DATA_TYPES.Z_DISP:
                    units_name = units.length(label_length);
                    break;
                case SOLID_DATA_TYPES.X_VELO:
                case SOLID_DATA_TYPES.Y_VELO:
                case SOLID_DATA_TYPES.Z_VELO:
                    units_name = units.velocity(label_length);
                    break;
                case SOLID_DATA_TYPES.X_ACC:
                case SOLID_DATA_TYPES.Y_ACC:
                case SOLID_DATA_TYPES.Z_ACC:
                    units_name = units.acceleration(label_length);
                    break;
                case SOLID_DATA_TYPES.TOTAL_NODE_TYPES:
                case SOLID_DATA_TYPES.Y_FLUX:
                case SOLID_DATA_TYPES.Z_FLUX:
                    units_name = units.flux(label_length);
                    break;
                case SOLID_DATA_TYPES.X_GRAD:
                case SOLID_DATA_TYPES.Y_GRAD:
                case SOLID_DATA_TYPES.Z_GRAD:
                    units_name = ""; // this is dimensionless
                    break;
                case SOLID_DATA_TYPES.SIGMA_XX:
                case SOLID_DATA_TYPES.SIGMA_XY:
                case SOLID_DATA_TYPES.SIGMA_XZ:
                case SOLID_DATA_TYPES.SIGMA_YY:
                case SOLID_DATA_TYPES.SIGMA_YZ:
                case SOLID_DATA_TYPES.SIGMA_ZZ:
                case SOLID_DATA_TYPES.SIGMA_XX_TOTAL_FROM_ENGINE:
                case SOLID_DATA_TYPES.SIGMA_YY_TOTAL_FROM_ENGINE:
                case SOLID_DATA_TYPES.SIGMA_ZZ_TOTAL_FROM_ENGINE:
                case SOLID_DATA_TYPES.SIGMA_YZ_TOTAL_FROM_ENGINE:
                case SOLID_DATA_TYPES.SIGMA_XZ_TOTAL_FROM_ENGINE:
                case SOLID_DATA_TYPES.SIGMA_XY_TOTAL_FROM_ENGINE:
                    units_name = units.sigma(label_length);
                    break;
                case SOLID_DATA_TYPES.STRAIN_XX:
                case SOLID_DATA_TYPES.STRAIN_XY:
                case SOLID_DATA_TYPES.STRAIN_XZ:
                case SOLID_DATA_TYPES.STRAIN_YY:
                case SOLID_DATA_TYPES.STRAIN_YZ:
                case SOLID_DATA_TYPES.STRAIN_ZZ:
                case SOLID_DATA_TYPES.STRAIN_VOLUMETRIC:
                case SOLID_DATA_TYPES.STRAIN_SHEAR_MAX:
                case SOLID_DATA_TYPES.STRAIN_P_MAJOR:
                case SOLID_DATA_TYPES.STRAIN_P_MEAN:
                case SOLID_DATA_TYPES.STRAIN_P_MINOR:
                    units_name = ""; // this is dimensionless
                    break;
                case SOLID_DATA_TYPES.STRESS_P_MAJOR:
                case SOLID_DATA_TYPES.STRESS_P_MEAN:
                case SOLID_DATA_TYPES.STRESS_P_MINOR:
                case SOLID_DATA_TYPES.STRESS_MEAN:
                case SOLID_DATA_TYPES.STRESS_DEVIATORIC:
                case SOLID_DATA_TYPES.STRESS_P_MAJOR_TOTAL_FROM_ENGINE:
                case SOLID_DATA_TYPES.STRESS_P_MEAN_TOTAL_FROM_ENGINE:
                case SOLID_DATA_TYPES.STRESS_P_MINOR_TOTAL_FROM_ENGINE:
                case SOLID_DATA_TYPES.STRESS_MEAN_TOTAL_FROM_ENGINE:
                case SOLID_DATA_TYPES.STRESS_DEVIATORIC_TOTAL_FROM_ENGINE:
                    units_name = units.stress(label_length);
                    break;
                case SOLID_DATA_TYPES.PWP_EXCESS:
                case SOLID_DATA_TYPES.PWP_TOTAL:
                    units_name = units.pressure(label_length);
                    break;
                case SOLID_DATA_TYPES.PRESSURE_HEAD:
                case SOLID_DATA_TYPES.TOTAL_HEAD:
                case SOLID_DATA_TYPES.DISPLACEMENT_TOTAL:
                    units_name = units.length(label_length);
                    break;
                case SOLID_DATA_TYPES.FLUX_TOTAL:
                    units_name = units.flux(label_length);
                    break;
                case SOLID_DATA_TYPES.SATURATION_DEGREE:
                case SOLID_DATA_TYPES.ELEMENT_YIELDS:
                    // Saturation and yielded elements use "%", which appears as "[%]" when
                    // brackets are on.
                    units_name = "%";
                    break;
                case SOLID_DATA_TYPES.GRAD_TOTAL:
                case SOLID_DATA_TYPES.STRENGTH_FACTOR:
                    units_name = ""; // this is dimensionless
                    break;
            }

            // Brackets are added only to a non-empty label, so dimensionless types return an empty
            // string either way.
            if (include_brackets && units_name != "") {
                units_name = "[" + units_name + "]";
            }
            return units_name;
        }

        /// <summary>
        /// Every predefined spring type uses the force label, and any other ID gets an empty
        /// string.
        /// </summary>
        public static string SpringDataTypeUnits(ulong dataType, LORRAVIA.Units units, bool include_brackets = true, LORRAVIA.Units.LabelLength label_length = LORRAVIA.Units.LabelLength.SHORT) {
            string units_name = "";
            switch ((SPRING_DATA_TYPES)dataType) {
                case SPRING_DATA_TYPES.FORCE_X:
                case SPRING_DATA_TYPES.FORCE_Y:
                case SPRING_DATA_TYPES.FORCE_Z:
                case SPRING_DATA_TYPES.FORCE_TOTAL:
                    units_name = units.force(label_length);
                    break;
            }

            if (include_brackets && units_name != "") {
                units_name = "[" + units_name + "]";
            }
            return units_name;
        }


        public static string predefinedDataTypeToIcon(ulong dataType) {
            // Builds an icon resource path from this fixed folder plus a file name. ELEMENT_YIELDS
            // and any type without a case, user IDs included, replace the whole path with an empty
            // string. Callers therefore get either a full path or nothing.
            string retval = "/RS3/Icons/results/";
            switch ((SOLID_DATA_TYPES)dataType) {
                case SOLID_DATA_TYPES.X_DISP:
                    retval += "dt_ux.ico";
                    break;
                case SOLID_DATA_TYPES.Y_DISP:
                    retval += "dt_uy.ico";
                    break;
                case SOLID_DATA_TYPES.Z_DISP:
                    retval += "dt_uz.ico";
                    break;
                // velocity, not storable, but possible nonetheless
                case SOLID_DATA_TYPES.X_VELO:
                    retval += "dt_ux.ico";
                    break;
                case SOLID_DATA_TYPES.Y_VELO:
                    retval += "dt_uy.ico";
                    break;
                case SOLID_DATA_TYPES.Z_VELO:
                    retval += "dt_uz.ico";
                    break;
                // Accelerations also reuse the X, Y and Z displacement icons.
                case SOLID_DATA_TYPES.X_ACC:
                    retval += "dt_ux.ico";
                    break;
                case SOLID_DATA_TYPES.Y_ACC:
                    retval += "dt_uy.ico";
                    break;
                case SOLID_DATA_TYPES.Z_ACC:
                    retval += "dt_uz.ico";
                    break;
                case SOLID_DATA_TYPES.TOTAL_NODE_TYPES:
                    retval += "dt_dischargex.ico";
                    break;
                case SOLID_DATA_TYPES.Y_FLUX:
                    retval += "dt_dischargey.ico";
                    break;
                case SOLID_DATA_TYPES.Z_FLUX:
                    retval += "dt_dischargez.ico";
                    break;
                case SOLID_DATA_TYPES.X_GRAD:
                    retval += "dt_gradientx.ico";
                    break;
                case SOLID_DATA_TYPES.Y_GRAD:
                    retval += "dt_gradienty.ico";
                    break;
                case SOLID_DATA_TYPES.Z_GRAD:
                    retval += "dt_gradientz.ico";
                    break;
                // Shear components share a normal-stress icon: XZ and XY show the X icon, and YZ
                // shows the Y icon. Total stresses use the same icons as the effective ones.
                case SOLID_DATA_TYPES.SIGMA_XZ:
                case SOLID_DATA_TYPES.SIGMA_XX:
                case SOLID_DATA_TYPES.SIGMA_XZ_TOTAL_FROM_ENGINE:
                case SOLID_DATA_TYPES.SIGMA_XX_TOTAL_FROM_ENGINE:
                    retval += "dt_sigmax.ico";
                    break;
                case SOLID_DATA_TYPES.SIGMA_XY:
                case SOLID_DATA_TYPES.SIGMA_XY_TOTAL_FROM_ENGINE:
                    retval += "dt_sigmax.ico";
                    break;
                case SOLID_DATA_TYPES.SIGMA_YZ:
                case SOLID_DATA_TYPES.SIGMA_YY:
                case SOLID_DATA_TYPES.SIGMA_YZ_TOTAL_FROM_ENGINE:
                case SOLID_DATA_TYPES.SIGMA_YY_TOTAL_FROM_ENGINE:
                    retval += "dt_sigmay.ico";
                    break;
                case SOLID_DATA_TYPES.SIGMA_ZZ:
                case SOLID_DATA_TYPES.SIGMA_ZZ_TOTAL_FROM_ENGINE:
                    retval += "dt_sigmaz.ico";
                    break;
                case SOLID_DATA_TYPES.STRAIN_XX:
                    retval += "dt_strainxx.ico";
                    break;
                case SOLID_DATA_TYPES.STRAIN_XY:
                    retval += "dt_strainxy.ico";
                    break;
                case SOLID_DATA_TYPES.STRAIN_XZ:
                    retval += "dt_strainxz.ico";
                    break;
                case SOLID_DATA_TYPES.STRAIN_YY:
                    retval += "dt_strainyy.ico";
                    break;
                case SOLID_DATA_TYPES.STRAIN_YZ:
                    retval += "dt_strainyz.ico";
                    break;
                case SOLID_DATA_TYPES.STRAIN_ZZ:
                    retval += "dt_strainzz.ico";
                    break;
                case SOLID_DATA_TYPES.STRAIN_VOLUMETRIC:
                    retval += "dt_volstrain.ico";
                    break;
                case SOLID_DATA_TYPES.STRAIN_SHEAR_MAX:
                    retval += "dt_maxshearstrain.ico";
                    break;
                case SOLID_DATA_TYPES.STRAIN_P_MAJOR:
                    retval += "dt_strain1.ico";
                    break;
                case SOLID_DATA_TYPES.STRAIN_P_MEAN:
                    retval += "dt_strain2.ico";
                    break;
                case SOLID_DATA_TYPES.STRAIN_P_MINOR:
                    retval += "dt_strain3.ico";
                    break;
                case SOLID_DATA_TYPES.STRESS_P_MAJOR:
                    retval += "dt_sig1.ico";
                    break;
                case SOLID_DATA_TYPES.STRESS_P_MEAN:
                    retval += "dt_sig2.ico";
                    break;
                case SOLID_DATA_TYPES.STRESS_P_MINOR:
                    retval += "dt_sig3.ico";
                    break;
                case SOLID_DATA_TYPES.STRESS_MEAN:
                    retval += "dt_meanstress.ico";
                    break;
                case SOLID_DATA_TYPES.STRESS_DEVIATORIC:
                    retval += "dt_vonmises.ico";
                    break;
                case SOLID_DATA_TYPES.STRESS_P_MAJOR_TOTAL_FROM_ENGINE:
                    retval += "dt_sig1.ico";
                    break;
                case SOLID_DATA_TYPES.STRESS_P_MEAN_TOTAL_FROM_ENGINE:
                    retval += "dt_sig2.ico";
                    break;
                case SOLID_DATA_TYPES.STRESS_P_MINOR_TOTAL_FROM_ENGINE:
                    retval += "dt_sig3.ico";
                    break;
                case SOLID_DATA_TYPES.STRESS_MEAN_TOTAL_FROM_ENGINE:
                    retval += "dt_meanstress.ico";
                    break;
                case SOLID_DATA_TYPES.STRESS_DEVIATORIC_TOTAL_FROM_ENGINE:
                    retval += "dt_vonmises.ico";
                    break;
                case SOLID_DATA_TYPES.PWP_TOTAL:
                    retval += "bc_pore_pressure.ico";
                    break;
                case SOLID_DATA_TYPES.PWP_EXCESS:
                    retval += "bc_pore_pressure.ico";
                    break;
                case SOLID_DATA_TYPES.TOTAL_NONCOMPUTED_TYPES:
                    retval += "bc_pressure_head.ico";
                    break;
                case SOLID_DATA_TYPES.TOTAL_HEAD:
                    retval += "bc_total_head.ico";
                    break;
                case SOLID_DATA_TYPES.DISPLACEMENT_TOTAL:
                    retval += "dt_ut.ico";
                    break;
                case SOLID_DATA_TYPES.FLUX_TOTAL:
                    retval += "dt_dischargetotal.ico";
                    break;
                case SOLID_DATA_TYPES.GRAD_TOTAL:
                    retval += "dt_gradienttotal.ico";
                    break;
                case SOLID_DATA_TYPES.SATURATION_DEGREE:
                    retval += "dos.ico";
                    break;
                case SOLID_DATA_TYPES.ELEMENT_YIELDS:
                    retval = "";
                    break;
                case SOLID_DATA_TYPES.STRENGTH_FACTOR:
                    retval += "dt_sf.ico";
                    break;
                default:
                    retval = "";
                    break;
            }
            return retval;
        }

        public static string getResultsSolidsFilename(string baseFilename, LORRAVIA.Stage stage, LORRAVIA.SRFValue srf, LORRAVIA.IStagedProject stageSource, IReadOnlyDictionary<LORRAVIA.SRFValue, int> srfSource) {
            // The path is made of the results folder, the SOLIDS prefix, a dash, the stage/SRF
            // text from Results and the .rs3results extension. The groundwater and interface
            // variants below differ only in the prefix.
            return Results.getResultsFolderName(baseFilename) + Results.RESULTS_FILE_PREFIXES[(int)Results.FileTypes.SOLIDS]
                   + "-" + Results.getResultsFilenameStageText(stage, srf, stageSource, srfSource)
                   + ".rs3results";
        }
        public static string getResultsGroundwaterFilename(string baseFilename, LORRAVIA.Stage stage, LORRAVIA.SRFValue srf, LORRAVIA.IStagedProject stageSource, IReadOnlyDictionary<LORRAVIA.SRFValue, int> srfSource) {
            return Results.getResultsFolderName(baseFilename) + Results.RESULTS_FILE_PREFIXES[(int)Results.FileTypes.GW]
            + "-" + Results.getResultsFilenameStageText(stage, srf, stageSource, srfSource)
            + ".rs3results";
        }
        public static string getResultsTimeQueryFilename(string baseFilename, int stage_id) {
            // Dynamic results are keyed by the numeric stage ID alone, joined with an underscore
            // instead of a dash, and use their own extension.
            return Results.getResultsFolderName(baseFilename) + Results.RESULTS_FILE_PREFIXES[(int)Results.FileTypes.DYNAMIC]
                + "_" + stage_id.ToString() 
                + ".rs3_dynamic_results";
        }
        public static string getResultsInterfacesFilename(string baseFilename, LORRAVIA.Stage stage, LORRAVIA.SRFValue srf, LORRAVIA.IStagedProject stageSource, IReadOnlyDictionary<LORRAVIA.SRFValue, int> srfSource) {
            return Results.getResultsFolderName(baseFilename) + Results.RESULTS_FILE_PREFIXES[(int)Results.FileTypes.INTERFACE] + "-" + Results.getResultsFilenameStageText(stage, srf, stageSource, srfSource)
            + ".rs3results";
        }

        public static string getInterstageSolidRangesFilename(string baseFilename) {
            // Model-wide range files have no stage part: just the folder, the SOLIDS_ALL prefix
            // and the extension. The groundwater variant uses GW_ALL.
            return Results.getResultsFolderName(baseFilename)
                        + Results.RESULTS_FILE_PREFIXES[(int)Results.FileTypes.SOLIDS_ALL] + ".rs3results";
        }
           
        public static string getInterstageGroundwaterRangesFilename(string baseFilename) {
            return Results.getResultsFolderName(baseFilename)
                        + Results.RESULTS_FILE_PREFIXES[(int)Results.FileTypes.GW_ALL] + ".rs3results";
        }

    }
}
