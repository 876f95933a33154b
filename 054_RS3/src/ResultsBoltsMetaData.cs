/*
 * Holds the bolt side of a results model: fixed tables of bolt and bolt-interface result types
 * (file order, display order, names, units, icons and matching solid types), the bolt mesh rebuilt
 * from geometry elements, and cached value ranges per result type. storeBolts must run before the
 * mesh queries. It groups each bolt's elements by install/remove stage pair, splits each group
 * into node-connected pieces, orders pieces and elements along the bolt's dominant axis, and fills
 * two lookups keyed by element ID and by interface element ID. The section, element, node and
 * stage-filter queries then read those shared structures, and clearMeshEntities sets them back to
 * null. Bolt properties such as type, direction and capacity are fetched on demand from the
 * project geometry graph through the borrowed ResultsCache.
 */
using System;
using System.Collections.Generic;
using System.Linq;


using LORRAVIA;
using Tooler;
using System.Collections.ObjectModel;
using devDept.Geometry;
using Dallatix;
using static RS3.Results;
using static RS3.ResultsBoltsMetaData;

namespace RS3
{
    ///<summary>
    ///
    ///</summary>
    public class ResultsBoltsMetaData
    {

        #region Predefind Data Types

        /// <summary>
        /// Bolt data types, per PRESEA_Engine File Format (BoltResultHeader) v1.8
        /// </summary>
        public enum BOLT_DATA_TYPES
        {
            /// <summary>
            /// Values 0 to 2 are the displacement components. From here on the enum mixes real
            /// types with count markers that share their values, so TOTAL_BOLT_NODE_TYPES and
            /// BOLT_AXIAL_FORCE_X are both 3, and a switch can use only one name per value.
            /// </summary>
            BOLT_DISPLACEMENT_X = 0, //persea 0
            BOLT_DISPLACEMENT_Y,
            BOLT_DISPLACEMENT_Z,

            /// <summary>
            /// This marker equals 3. It is the count of node types tested by
            /// getIsPredefinedBoltDataTypeANodeType, and it is also the value of
            /// BOLT_AXIAL_FORCE_X, so switches elsewhere use this name to mean axial force.
            /// </summary>
            TOTAL_BOLT_NODE_TYPES,
            BOLT_AXIAL_FORCE_X = 3,
            BOLT_SHEAR_FORCE_Y,
            BOLT_SHEAR_FORCE_Z,
            BOLT_MOMENT_Y,
            BOLT_MOMENT_Z,

            /// <summary>
            /// Value 8 is shared with BOLT_DISPLACEMENT_TOTAL. The switches in this class use this
            /// marker name as the label for total bolt displacement.
            /// </summary>
            TOTAL_BOLT_NONCOMPUTED_TYPES = 8,           
            BOLT_DISPLACEMENT_TOTAL = 8,

            BOLT_AXIAL_STRESS = 9,

            /// <summary>
            /// Value 10 marks the first interface type. getIsPredefinedBoltDataTypeAnInterfaceType
            /// is true from here up, and the switches use this name for interface shear force.
            /// </summary>
            TOTAL_BOLT_ONLY_TYPES = 10,
            INTERFACE_SHEAR_FORCE = 10,             
            INTERFACE_NORMAL_FORCE_X = 11,              
            INTERFACE_NORMAL_FORCE_Y = 12,              
            INTERFACE_CONFINING_STRESS = 13,                


            /// <summary>
            /// The rock displacement components take 14, 15 and 16. The flag member after them
            /// takes 17, which is also the total rock displacement.
            /// </summary>
            INTERFACE_ROCK_DISP_X = 14,
            INTERFACE_ROCK_DISP_Y,
            INTERFACE_ROCK_DISP_Z,
            INTERFACE_NONCOMPUTED_TYPES_FLAG,
            INTERFACE_ROCK_DISPLACEMENT_TOTAL = INTERFACE_NONCOMPUTED_TYPES_FLAG,

            /// <summary>
            /// Equals 18, one past the last real type. It is the count used by
            /// getAllDisplayedAndNondisplayedBoltDataTypes and the upper bound checked in
            /// boltDataTypeToName.
            /// </summary>
            TOTAL_BOLT_AND_INTERFACE_TYPES
        };


        /// <summary>
        /// element node types
        /// </summary>
        public enum BoltSectionElementNodeType
        {
#pragma warning disable CS1591 // disables XML documentation build error
            /// <summary>
            /// These follow the order of BoltSectionElement.nodeLocations and nodeIDs: FIRST is
            /// Item1, LAST is Item2 and MIDSIDE is Item3. The begin, end and mid getters read them
            /// the same way.
            /// </summary>
            FIRST = 0, LAST = 1, MIDSIDE = 2
#pragma warning restore CS1591 //restore
        }

        /// <summary>
        /// Point errors that could occur during simulation
        /// </summary>
        public enum BoltGaussPointFailureType
        {
#pragma warning disable CS1591 // disables XML documentation build error
            /// <summary>
            /// NUM_TYPES is a count equal to the three failure kinds listed before it, not a
            /// failure kind itself.
            /// </summary>
            SHEAR = 0, TENSION = 1, COMPRESSION = 2, NUM_TYPES = 3

#pragma warning restore CS1591 //restore
        }

        /// <summary>
        /// Point/(Gauss point?) failure combinations.
        /// This allows us to have a single set of colours per type combination (ie should shear show with tension's colour or compression's?)
        /// </summary>
        public enum BoltGaussPointFailureCombinations
        {
#pragma warning disable CS1591 // disables XML documentation build error
            /// <summary>
            /// The values are not consecutive: no member has value 4, and NUM_COMBINATIONS is a
            /// count, so getFailureTypeString returns null for both.
            /// </summary>
            NONE = 0, SHEAR=1, TENSION=2, TENSION_SHEAR=3, COMPRESSION=5, NUM_COMBINATIONS = 6

#pragma warning restore CS1591 //restore

        }

        /// <summary>
        /// Get the name of a de-coded failure combination
        /// </summary>
        /// <param name="failureType"></param>
        /// <returns></returns>
        public static string getFailureTypeString(BoltGaussPointFailureCombinations failureType )
        {
            // Maps each named combination to display text. NUM_COMBINATIONS and any value without
            // a case fall to default and return null, so callers must handle a missing label.
            switch (failureType)
            {
                case BoltGaussPointFailureCombinations.NONE:
                    return "No failure";
                case BoltGaussPointFailureCombinations.SHEAR:
                    return "Shear failure";
                case BoltGaussPointFailureCombinations.TENSION:
                    return "Tension failure";
                case BoltGaussPointFailureCombinations.TENSION_SHEAR:
                    return "Shear + tension failure";
                case BoltGaussPointFailureCombinations.COMPRESSION:
                    return "Compression failure";


                default:
                    break;
            }
            return null;
        }




        #endregion

        #region Model Entities

        /// <summary>
        /// Convenience collection for storing bolt metadata
        /// </summary>
        public class BoltIdentifier : Tuple<string, int>
        {
            // 1: bolt ID
            // 2: index into pattern

            /// <summary>
            /// 
            /// </summary>
            /// <param name="id"></param>
            /// <param name="indexIntoPattern"></param>
            public BoltIdentifier(string id, int indexIntoPattern) : base(id, indexIntoPattern) { }
        }

        /// <summary>
        /// Convenience collection for storing sub-bolt metadata
        /// </summary>
        public class BoltSectionIdentifier : Tuple<string, int, int>
        {
            // 1: bolt ID
            // 2: index into pattern
            // 3: index into sub-bolt group

            /// <summary>
            /// 
            /// </summary>
            /// <param name="id"></param>
            /// <param name="indexIntoPattern"></param>
            /// <param name="indexIntoSection"></param>
            public BoltSectionIdentifier(string id, int indexIntoPattern, int indexIntoSection) : base(id, indexIntoPattern, indexIntoSection) { }

            /// <summary>
            /// 
            /// </summary>
            /// <param name="boltID"></param>
            /// <param name="indexIntoSection"></param>
            public BoltSectionIdentifier(BoltIdentifier boltID, int indexIntoSection) : this(boltID.Item1, boltID.Item2, indexIntoSection) { }

            /// <summary>
            /// 
            /// </summary>
            /// <returns></returns>
            public BoltIdentifier getBoltIdentifier()
            {
                // Drops the section index and keeps the bolt ID and pattern index. Through Tuple's
                // item-by-item equality the result matches the BoltIdentifier keys in
                // _modelBoltIDs and _modelBoltSections.
                return new BoltIdentifier(Item1, Item2);
            }
        }

        /// <summary>
        /// One connected run of a bolt's elements that share the same install and remove stages.
        /// storeBolts builds these and replaces the section index in sectionID with the sorted
        /// position once all sections exist.
        /// </summary>
        public class BoltSection
        {
#pragma warning disable CS1591 // disables XML documentation build error

            /// <summary>
            /// The section index stays -1 while storeBolts is building sections. Afterwards it is
            /// the 0-based position in the bolt's sorted section list.
            /// </summary>
            public BoltSectionIdentifier sectionID;

            /// <summary>
            /// Pair of install stage and remove stage. The stage filters count the section as
            /// present when install &lt;= stage &lt; remove.
            /// </summary>
            public Tuple<LORRAVIA.Stage, LORRAVIA.Stage> duration;

            /// <summary>
            /// Once storeBolts finishes, elements are ordered along the bolt by the first node's
            /// coordinate on the bolt's dominant axis.
            /// </summary>
            public List<BoltSectionElement> elements;
#pragma warning restore CS1591 //restore
        }

        /// <summary>
        /// Groups sections by their duration tuple during storeBolts, so elements with the same
        /// install and remove stages land in one section. KeyedCollection rejects a second section
        /// with an equal duration key.
        /// </summary>
        public class BoltSectionCollectionByDuration : KeyedCollection<Tuple<LORRAVIA.Stage, LORRAVIA.Stage>, BoltSection>
        {

#pragma warning disable CS1591 // disables XML documentation build error
            /// <summary>
            /// Keys compare through Tuple equality, which compares the two Stage items with their
            /// own Equals.
            /// </summary>
            protected override Tuple<Stage, Stage> GetKeyForItem(BoltSection item)
            {
                return item.duration;
            }
#pragma warning restore CS1591 //restore

        }


        /// <summary>
        /// Convenience collection for storing bolt section element metadata
        /// </summary>
        public class BoltSectionElementIdentifier : Tuple<string, int, int, int>
        {
            // 1: bolt ID
            // 2: index into pattern
            // 3: index into sub-bolt group
            // 4: element ID

            /// <summary>
            /// 
            /// </summary>
            /// <param name="id"></param>
            /// <param name="indexIntoPattern"></param>
            /// <param name="indexIntoSection"></param>
            /// <param name="elementID"></param>
            public BoltSectionElementIdentifier(string id, int indexIntoPattern, int indexIntoSection, int elementID) : base(id, indexIntoPattern, indexIntoSection, elementID) { }

            /// <summary>
            /// 
            /// </summary>
            /// <param name="boltSectionID"></param>
            /// <param name="elementID"></param>
            public BoltSectionElementIdentifier(BoltSectionIdentifier boltSectionID, int elementID) : this(boltSectionID.Item1, boltSectionID.Item2, boltSectionID.Item3, elementID) { }

            /// <summary>
            /// 
            /// </summary>
            /// <returns></returns>
            public BoltIdentifier getBoltIdentifier()
            {
                // Like the BoltSectionIdentifier version, this drops the section and element
                // indices. The stage filters use the result to find the owning bolt's section
                // list.
                return new BoltIdentifier(Item1, Item2);
            }
        }

        /// <summary>
        /// One bolt element with its optional interface element merged in. storeBolts creates it
        /// from whichever of the two arrives first and fills in the other part when its partner is
        /// read.
        /// </summary>
        public class BoltSectionElement
        {
#pragma warning disable CS1591 // disables XML documentation build error

            /// <summary>
            /// Stays -1 when no interface element points at this bolt element. Otherwise it holds
            /// the 1-based interface ID, and only such elements are added to _interfaceElementIDs.
            /// </summary>
            public int interfaceElementID = -1;

            /// <summary>
            /// Item4 holds the 1-based element ID used as the key in _elementIDs. Item3 is the
            /// section index, which is correct only after storeBolts renumbers sections.
            /// </summary>
            public BoltSectionElementIdentifier elementID;

            /// <summary>
            /// Holds the first node, the last node and then the midside node. The third item is
            /// null for two-node elements.
            /// </summary>
            public Tuple<Point3D, Point3D, Point3D> nodeLocations;
            /// <summary>
            /// Holds 1-based node IDs in the same order as nodeLocations. The third is -1 for
            /// two-node elements, so code that collects node IDs skips -1.
            /// </summary>
            public Tuple<int, int, int> nodeIDs;

#pragma warning restore CS1591 // Undoes prior pragma warning disable
        }

        /// <summary>
        /// Indexes every stored element by its 1-based element ID. Adding two elements with the
        /// same ID throws, as KeyedCollection does on any duplicate key.
        /// </summary>
        public class BoltSectionElementCollectionByID : KeyedCollection<int, BoltSectionElement>
        {
#pragma warning disable CS1591 // disables XML documentation build error

            protected override int GetKeyForItem(BoltSectionElement item)
            {
                return item.elementID.Item4;
            }
#pragma warning restore CS1591 // Undoes prior pragma warning disable


        }

        /// <summary>
        /// Indexes elements by interface element ID. storeBolts adds only elements whose ID is not
        /// -1; otherwise every element without an interface would share key -1 and the second Add
        /// would throw.
        /// </summary>
        public class BoltSectionElementCollectionByInterfaceID : KeyedCollection<int, BoltSectionElement>
        {
#pragma warning disable CS1591 // disables XML documentation build error

            protected override int GetKeyForItem(BoltSectionElement item)
            {
                return item.interfaceElementID;
            }
#pragma warning restore CS1591 // Undoes prior pragma warning disable


        }

        #endregion

        #region Engine Bolt Data and Metadata
        /// <summary>
        /// 7 matches the entries before INTERFACE_ROCK_DISPLACEMENT_TOTAL in
        /// BOLT_INTERFACE_FILE_RESULTS_ORDER, and 8 is that array's full length.
        /// </summary>
        public const int TOTAL_BOLT_INTERFACE_NONCOMPUTED_TYPES = 7;
        public const int TOTAL_BOLT_INTERFACE_DATA_TYPES = 8;

        /// <summary>
        /// The order in which each result appears in a bolt-only result file (PRESEA_Engine File Format (BoltResultHeader) v1.8)
        /// </summary>
        public static readonly BOLT_DATA_TYPES[] BOLT_FILE_RESULTS_ORDER =
        {
            BOLT_DATA_TYPES.BOLT_DISPLACEMENT_X,
            BOLT_DATA_TYPES.BOLT_DISPLACEMENT_Y,
            BOLT_DATA_TYPES.BOLT_DISPLACEMENT_Z,
            BOLT_DATA_TYPES.BOLT_DISPLACEMENT_TOTAL,

            BOLT_DATA_TYPES.BOLT_AXIAL_FORCE_X,
            BOLT_DATA_TYPES.BOLT_SHEAR_FORCE_Y,
            BOLT_DATA_TYPES.BOLT_SHEAR_FORCE_Z,
            BOLT_DATA_TYPES.BOLT_MOMENT_Y,
            BOLT_DATA_TYPES.BOLT_MOMENT_Z,

            BOLT_DATA_TYPES.BOLT_AXIAL_STRESS,
        };

        /// <summary>
        /// The order in which each interface result appears in a bolt-only result file (PRESEA_Engine File Format (BoltResultHeader) v1.8)
        /// </summary>
        public static readonly BOLT_DATA_TYPES[] BOLT_INTERFACE_FILE_RESULTS_ORDER =
        {
            BOLT_DATA_TYPES.INTERFACE_SHEAR_FORCE,
            BOLT_DATA_TYPES.INTERFACE_NORMAL_FORCE_X,
            BOLT_DATA_TYPES.INTERFACE_NORMAL_FORCE_Y,
            BOLT_DATA_TYPES.INTERFACE_CONFINING_STRESS,
            BOLT_DATA_TYPES.INTERFACE_ROCK_DISP_X,
            BOLT_DATA_TYPES.INTERFACE_ROCK_DISP_Y,
            BOLT_DATA_TYPES.INTERFACE_ROCK_DISP_Z,
            BOLT_DATA_TYPES.INTERFACE_ROCK_DISPLACEMENT_TOTAL
        };

        /// <summary>
        /// Lists all 18 values 0 to 17 once each: the ten bolt types in bolt file order, then the
        /// eight interface types. getAllDisplayedBoltDataTypes therefore returns the same set as
        /// getAllDisplayedAndNondisplayedBoltDataTypes in a different order. For example, its
        /// fourth entry is total displacement (8), where the numeric list has axial force (3).
        /// </summary>
        public static readonly BOLT_DATA_TYPES[] BOLT_DISPLAY_ORDER =
{
            BOLT_DATA_TYPES.BOLT_DISPLACEMENT_X,
            BOLT_DATA_TYPES.BOLT_DISPLACEMENT_Y,
            BOLT_DATA_TYPES.BOLT_DISPLACEMENT_Z,
            BOLT_DATA_TYPES.BOLT_DISPLACEMENT_TOTAL,

            BOLT_DATA_TYPES.BOLT_AXIAL_FORCE_X,
            BOLT_DATA_TYPES.BOLT_SHEAR_FORCE_Y,
            BOLT_DATA_TYPES.BOLT_SHEAR_FORCE_Z,
            BOLT_DATA_TYPES.BOLT_MOMENT_Y,
            BOLT_DATA_TYPES.BOLT_MOMENT_Z,

            BOLT_DATA_TYPES.BOLT_AXIAL_STRESS,

            BOLT_DATA_TYPES.INTERFACE_SHEAR_FORCE,
            BOLT_DATA_TYPES.INTERFACE_NORMAL_FORCE_X,
            BOLT_DATA_TYPES.INTERFACE_NORMAL_FORCE_Y,
            BOLT_DATA_TYPES.INTERFACE_CONFINING_STRESS,
            BOLT_DATA_TYPES.INTERFACE_ROCK_DISP_X,
            BOLT_DATA_TYPES.INTERFACE_ROCK_DISP_Y,
            BOLT_DATA_TYPES.INTERFACE_ROCK_DISP_Z,
            BOLT_DATA_TYPES.INTERFACE_ROCK_DISPLACEMENT_TOTAL
        };


        #endregion

        /// <summary>
        /// Every bolt and pattern-index pair seen by the last successful storeBolts. It is null
        /// before the first call and after clearMeshEntities or an aborted store, and getNumBolts
        /// then reports 0.
        /// </summary>
        private HashSet<BoltIdentifier> _modelBoltIDs = null;
        /// <summary>
        /// Final, sorted section lists per bolt; a section index in an identifier is a position in
        /// this list. Of the readers, only getBoltNumSections tests this field for null, so
        /// storeBolts must have completed before the others are called.
        /// </summary>
        private Dictionary<BoltIdentifier, List<BoltSection>> _modelBoltSections = null; 

        /// <summary>
        /// Forward lookups built at the end of storeBolts from the sorted sections. The getters
        /// that read them do not test for null.
        /// </summary>
        private BoltSectionElementCollectionByID _elementIDs = null;
        private BoltSectionElementCollectionByInterfaceID _interfaceElementIDs = null;

        /// <summary>
        /// PRESEA engine bolt type order
        /// </summary>
        public static readonly BoltType[] ENGINE_BOLT_TYPE_ORDER =
        {
            // these must be in the same order as the engine (see bolt_data.h in PRESEA_engine)
            BoltType.END_ANCHORED,
            BoltType.FULLY_BONDED,
            BoltType.PLAIN_STRAND_CABLE,
            BoltType.SWELLEX_BOLT,
            BoltType.TIEBACK_BOLT,
        };

        /// <summary>
        /// Cached min, max and readiness per data type value, keyed as ulong. clearMeshEntities
        /// keeps it; only clearModelBoltRanges empties it.
        /// </summary>
        private Dictionary<ulong, Tuple<double, double, RangeReadiness>> _modelBoltRanges;

        /// <summary>
        /// Construct the meta data object - borrowing cache for our lifetime
        /// </summary>
        /// <param name="cache"></param>
        public ResultsBoltsMetaData(ResultsCache cache)
        {
            // The cache reference is kept for the object's lifetime. Every geometry lookup below
            // goes through CachedResults.Project.
            CachedResults = cache;

            _modelBoltRanges = new Dictionary<ulong, Tuple<double, double, RangeReadiness>>();
        }

        /// <summary>
        /// Borrower method for accessing the data of this meta data object
        /// </summary>
        public ResultsCache CachedResults { get; private set; }

        /// <summary>
        /// Clears bolt mesh entities
        /// </summary>
        public void clearMeshEntities()
        {
            // Setting the fields to null, rather than emptying them, makes getNumBolts and
            // getBoltNumSections report 0. The range cache is left as it is.
            _modelBoltIDs = null;
            _modelBoltSections = null;

            _elementIDs = null;
            _interfaceElementIDs = null;
        }

        /// <summary>
        /// Gets the number of bolts in the model
        /// </summary>
        /// <returns></returns>
        public int getNumBolts()
        {
            int numBolts = 0;

            // _modelBoltIDs is null before storeBolts and after an aborted store, so the count is
            // 0 then.
            if (_modelBoltIDs != null)
            {
                numBolts = _modelBoltIDs.Count;
            }

            return numBolts;
        }

        /// <summary>
        /// Gets bolt metadata from the model
        /// </summary>
        /// <param name="boltID"></param>
        /// <returns></returns>
        public RS3BoltData getModelBoltData(BoltIdentifier boltID)
        {
            RS3BoltData boltData = null;

            // get bolt geometry
            IBoltNode boltGeomNode = CachedResults.Project.GeomGraph.getNodeFromID(boltID.Item1) as IBoltNode;
            // Returns null when the graph ID does not resolve to an IBoltNode, or when its
            // BoltProperty is not RS3BoltData. Only Item1, the graph ID, is used, so all pattern
            // indices of one bolt share the same data.
            if (boltGeomNode != null)
            {
                RS3BoltData rs3BoltData = boltGeomNode.BoltProperty as RS3BoltData;
                if (rs3BoltData != null)
                {
                    boltData = rs3BoltData;
                }
            }

            return boltData;
        }

        /// <summary>
        /// Get the model bolt type
        /// </summary>
        /// <param name="boltID"></param>
        /// <returns></returns>
        public BoltType getModelBoltType(BoltIdentifier boltID)
        {
            // END_ANCHORED is the fallback when the node or its RS3BoltData cannot be found, so an
            // unresolved bolt is reported as end-anchored rather than failing.
            BoltType boltType = BoltType.END_ANCHORED;

            // get bolt geometry
            IBoltNode boltGeomNode = CachedResults.Project.GeomGraph.getNodeFromID(boltID.Item1) as IBoltNode;
            if (boltGeomNode != null)
            {
                RS3BoltData rs3BoltData = boltGeomNode.BoltProperty as RS3BoltData;
                if (rs3BoltData != null)
                {
                    boltType = rs3BoltData.BoltType;
                }
            }
            return boltType;
        }

        /// <summary>
        /// Gets bolt direction of some bolt ID
        /// </summary>
        public Vector3D getModelBoltDirection(BoltIdentifier boltID)
        {
            Vector3D boltDir = null;

            // get bolt geometry
            IBoltNode boltGeomNode = CachedResults.Project.GeomGraph.getNodeFromID(boltID.Item1) as IBoltNode;
            if (boltGeomNode != null)
            {

                // Unlike type and data, direction depends on Item2, the index into the pattern,
                // which is passed to GetDirection. The result stays null when the graph ID does
                // not resolve to an IBoltNode.
                boltDir = boltGeomNode.GetDirection(boltID.Item2);
            }

            return boltDir;
        }

        /// <summary>
        /// Stores the bolts (and bolt sections and bolt elements and elements (by ID)) from bolt geometry objects
        /// </summary>
        public void storeBolts(IReadOnlyDictionary<string, IList<IBoltElement>> boltUIDToBolts)
        {
            // clear
            clearMeshEntities();

            // bolt identifiers per file
            _modelBoltIDs = new HashSet<BoltIdentifier>();

            // bolt identifier to sections (first by duration)
            _modelBoltSections = new Dictionary<BoltIdentifier, List<BoltSection>>();
            // Temporary per-bolt grouping by duration that lives only for this call. It feeds the
            // split into connected pieces below, whose results go into _modelBoltSections.
            Dictionary<BoltIdentifier, BoltSectionCollectionByDuration> modelBoltSectionsByDuration = new Dictionary<BoltIdentifier, BoltSectionCollectionByDuration>();

            // Each entry is one geometry graph ID with all of its bolt and interface elements.
            // Sections and the per-element ID map are built per entry, so elements of different
            // graph IDs never merge.
            foreach (KeyValuePair<string, IList<IBoltElement>> boltGraphIDToBoltElements in boltUIDToBolts)
            {

                // bolt ID
                string boltGraphID = boltGraphIDToBoltElements.Key;

                IBoltNode boltGeomNode = CachedResults.Project.GeomGraph.getNodeFromID(boltGraphID) as IBoltNode;
                // A graph ID that does not resolve to an IBoltNode is skipped silently without
                // aborting the store.
                if (boltGeomNode != null)
                {

                    // map of element ID to section/element (to keep interface elements in same section as bolt)
                    //  we store with "1-based" element ID, needed for determining interface element's affiliation (-1 used for default FlexElement ID)
                    Dictionary<int, Tuple<BoltSection, int>> elementEIDToBoltSectionElementPatternPair = new Dictionary<int, Tuple<BoltSection, int>>();

                    // for each element
                    foreach (IBoltElement boltElement in boltGraphIDToBoltElements.Value)
                    {

                        // if the mesh does not have element IDs it used to crash out when trying
                        // to visualize bolts, return instead for now
                        if (boltElement.eID == -1)
                        {
                            // An element without an ID (-1) aborts the whole store. Everything
                            // built so far, including other bolts, is discarded and the mesh
                            // fields go back to null.
                            clearMeshEntities();
                            return;
                        }

                        // matching identifier
                        BoltIdentifier boltID = new BoltIdentifier(boltGraphID, boltElement.bID);

                        // A pattern index outside 0 to BoltInvalidAndValidCount - 1 also discards
                        // all work done so far. For example, with a count of 4, a bID of 4 aborts
                        // the store.
                        if (!getIsValidBoltID(boltID, boltGeomNode))
                        {
                            clearMeshEntities();
                            return;
                        }

                        // sub-bolt group "proxy" to fall into - many cases will be the sub-bolt group itself if only one stage
                        BoltSectionCollectionByDuration boltSections = null;
                        // HashSet.Add returns true only for a new identifier. That is the signal
                        // to create both this bolt's output list and its duration grouping, which
                        // keeps the two dictionaries in step.
                        if (_modelBoltIDs.Add(boltID))
                        {
                            // first appearance of bolt, allocate new section
                            _modelBoltSections.Add(boltID, new List<BoltSection>());

                            boltSections = new BoltSectionCollectionByDuration();
                            modelBoltSectionsByDuration.Add(boltID, boltSections);
                        }
                        else
                        {
                            boltSections = modelBoltSectionsByDuration[boltID];
                        }


                        // identify current section based on duration
                        Tuple<LORRAVIA.Stage, LORRAVIA.Stage> duration = Tuple.Create(boltElement.install_stage, boltElement.remove_stage);

                        BoltSection boltSection = null;
                        // Elements with equal install and remove stages share one section here
                        // even if they are not connected. The split by shared nodes happens only
                        // after all elements are read.
                        if (boltSections.Contains(duration))
                        {
                            // another element in this sub-bolt section
                            boltSection = boltSections[duration];
                        }
                        else
                        {
                            // first element in this sub-bolt section
                            boltSection = new BoltSection();
                            // Section index -1 is a placeholder; the final index is assigned after
                            // sorting.
                            boltSection.sectionID = new BoltSectionIdentifier(boltID, -1);

                            // identify duration of sub-bolt section
                            boltSection.duration = duration;

                            // prepare to store elements
                            boltSection.elements = new List<BoltSectionElement>();

                            boltSections.Add(boltSection);
                        }

                        // store element
                        BoltSectionElement boltSectionElement = null;
                        if (boltElement is BoltElement)
                        {
                            // Element IDs are shifted to 1-based here, and bolt_element_eID gets
                            // the same shift below. That way a bolt element and the interface
                            // element pointing at it meet under one key: eID 41 and
                            // bolt_element_eID 41 both use key 42.
                            int eid = ((BoltElement)boltElement).eID + 1;

                            Tuple<BoltSection, int> sectionElementPair = null;
                            // A hit means the interface element was read first and left a
                            // placeholder element. That placeholder is completed here instead of
                            // creating a second element for the same ID.
                            if (elementEIDToBoltSectionElementPatternPair.TryGetValue(eid, out sectionElementPair))
                            {
                                // interface element already was visited
                                boltSectionElement = sectionElementPair.Item1.elements[sectionElementPair.Item2];
                            }
                            else
                            {
                                // store pair
                                sectionElementPair = Tuple.Create(boltSection, boltSection.elements.Count);

                                // first interface element for bolt section element
                                boltSectionElement = new BoltSectionElement();
                                boltSection.elements.Add(boltSectionElement);

                                elementEIDToBoltSectionElementPatternPair.Add(eid, sectionElementPair);
                            }
                            // Uses the section's current placeholder ID, so Item3 is -1 until
                            // renumbering. Item4 keeps the 1-based element ID.
                            boltSectionElement.elementID = new BoltSectionElementIdentifier(boltSection.sectionID, eid);

                            // store element nodes
                            // bolt elements will have exactly 2 or 3 nodes (discounting interface elements)
                            int numNodes = boltElement.nodes.Count;

                            Tuple<Point3D, Point3D, Point3D> nodeTuple;
                            Tuple<int, int, int> nodeIDTuple;
                            // Only a count of exactly 2 takes the two-node branch; any other count
                            // reads three nodes. Node IDs get the same +1 shift as element IDs, so
                            // nIDs 9 and 10 become 10, 11 and -1.
                            if (numNodes == 2)
                            {
                                nodeTuple = Tuple.Create(boltElement.nodes[0], boltElement.nodes[1], (Point3D)null);
                                nodeIDTuple = Tuple.Create(boltElement.nIDs[0] + 1, boltElement.nIDs[1] + 1, -1);
                            }
                            else
                            {
                                nodeTuple = Tuple.Create(boltElement.nodes[0], boltElement.nodes[1], boltElement.nodes[2]);
                                nodeIDTuple = Tuple.Create(boltElement.nIDs[0] + 1, boltElement.nIDs[1] + 1, boltElement.nIDs[2] + 1);
                            }

                            boltSectionElement.nodeLocations = nodeTuple;
                            boltSectionElement.nodeIDs = nodeIDTuple;
                        }
                        else if (boltElement is BoltInterfaceElement)
                        {

                            BoltInterfaceElement interfaceElement = (BoltInterfaceElement)boltElement;

                            // The owner's ID is shifted exactly as in the bolt-element branch, so
                            // the lookup key matches the key that branch stores.
                            int bolt_element_eid = interfaceElement.bolt_element_eID + 1;
                            int interface_element_eid = interfaceElement.eID + 1;

                            Tuple<BoltSection, int> sectionElementPair = null;
                            // If the owner has not been read yet, a placeholder with no nodes and
                            // no element ID is added to the current section. It is completed only
                            // when the owner arrives in this same element list. The later steps
                            // read nodeIDs and elementID of every stored element, so each
                            // interface element's owner must be in the list.
                            if (elementEIDToBoltSectionElementPatternPair.TryGetValue(bolt_element_eid, out sectionElementPair))
                            {
                                // bolt owner within same section as bolt and visited
                                boltSectionElement = sectionElementPair.Item1.elements[sectionElementPair.Item2];
                            }
                            else
                            {
                                // store pair
                                sectionElementPair = Tuple.Create(boltSection, boltSection.elements.Count);

                                // first interface element for bolt section element
                                boltSectionElement = new BoltSectionElement();
                                boltSection.elements.Add(boltSectionElement);

                                elementEIDToBoltSectionElementPatternPair.Add(bolt_element_eid, sectionElementPair);

                            }


                            // Only the interface ID is recorded. Nodes, element ID and section
                            // stay those of the bolt element.
                            boltSectionElement.interfaceElementID = interface_element_eid;

                        }
                    }
                }
            }

            // all bolt sections and elements populated, sort them along the bolt
            foreach (KeyValuePair<BoltIdentifier, BoltSectionCollectionByDuration> boltIDToSections in modelBoltSectionsByDuration)
            {
                List<BoltSection> targetSections = null;
                // Each new section of this bolt, for every duration, is appended to this one list.
                // The indices stored below are therefore absolute positions in it.
                if (_modelBoltSections.TryGetValue(boltIDToSections.Key, out targetSections))
                {
                    foreach (BoltSection sourceSection in boltIDToSections.Value)
                    {
                        // Each duration group is split into connected pieces. Elements that share
                        // a node ID, directly or through a chain of other elements, end up in one
                        // cluster.
                        List<HashSet<int>> clusters = new List<HashSet<int>>();

                        // put each node ID of each element into a separate cluster of its own for now
                        foreach (BoltSectionElement boltSectionElement in sourceSection.elements)
                        {
                            HashSet<int> cluster = new HashSet<int>();

                            if (boltSectionElement.nodeIDs.Item1 != -1)
                            {
                                cluster.Add(boltSectionElement.nodeIDs.Item1);
                            }

                            if (boltSectionElement.nodeIDs.Item2 != -1)
                            {
                                cluster.Add(boltSectionElement.nodeIDs.Item2);
                            }

                            // -1 marks an absent midside node. Letting it into a cluster would
                            // connect every two-node element through it.
                            if (boltSectionElement.nodeIDs.Item3 != -1)
                            {
                                cluster.Add(boltSectionElement.nodeIDs.Item3);
                            }

                            clusters.Add(cluster);
                        }

                        // merge clusters which share at least one node ID
                        while (true)
                        {
                            // Each pass merges at most one pair and then restarts the search; the
                            // loop ends on the first pass that finds no overlapping pair. For
                            // example, elements with nodes {1,2}, {2,3} and {7,8} become clusters
                            // {1,2,3} and {7,8}, giving two sections.
                            bool mergeOccurred = false;

                            HashSet<int> intoCluster = null;
                            HashSet<int> fromCluster = null;

                            // first found cluster
                            foreach (HashSet<int> one in clusters)
                            {
                                foreach (HashSet<int> other in clusters)
                                {
                                    // This is a reference comparison, so it only skips pairing a
                                    // cluster with itself. Two distinct clusters with equal
                                    // contents are still different objects and would be merged.
                                    if (one == other)
                                    {
                                        continue;
                                    }

                                    if (one.Intersect(other).Any())
                                    {
                                        // found a match
                                        intoCluster = one;
                                        fromCluster = other;
                                        break;
                                    }
                                }

                                if (intoCluster != null && fromCluster != null)
                                {
                                    break;
                                }
                            }

                            // Both loops have been left by this point, so removing from clusters
                            // does not disturb an active enumeration.
                            if (intoCluster != null && fromCluster != null)
                            {
                                // found clusters to merge
                                clusters.Remove(fromCluster);

                                // copy items from removed cluster into found cluster
                                foreach (int elementID in fromCluster)
                                {
                                    intoCluster.Add(elementID);
                                }

                                mergeOccurred = true;
                            }

                            // no pair found - we are done
                            if (!mergeOccurred)
                            {
                                break;
                            }
                        }

                        // map element IDs to section
                        Dictionary<int, int> elementIDToSectionIndex = new Dictionary<int, int>();

                        // copy bolt section into N parts (N = number of clusters)
                        for (int partNum = 0; partNum < clusters.Count; partNum++)
                        {
                            BoltSection dest = new BoltSection();
                            dest.sectionID = new BoltSectionIdentifier(boltIDToSections.Key, -1);
                            dest.duration = sourceSection.duration;

                            // prepare to store elements
                            dest.elements = new List<BoltSectionElement>();

                            // The index is read before Add, so it is the new section's absolute
                            // position in targetSections. That list may already hold sections from
                            // earlier durations of the same bolt.
                            int destIndex = targetSections.Count;
                            targetSections.Add(dest);

                            // assign element IDs to this part
                            foreach (int elementID in clusters[partNum])
                            {
                                int datum;
                                // The keys here are node IDs from the cluster. Merging leaves no
                                // two clusters sharing a node, so each node maps to exactly one
                                // new section.
                                if (!elementIDToSectionIndex.TryGetValue(elementID, out datum))
                                {
                                    elementIDToSectionIndex.Add(elementID, destIndex);
                                }
                            }
                        }


                        // now insert elements into appropriate section
                        foreach (BoltSectionElement boltSectionElement in sourceSection.elements)
                        {
                            int destIndex;
                            // Each element is placed by its first node ID. That node lies in the
                            // cluster grown from the element itself, so the element goes into the
                            // section made from that cluster.
                            if (boltSectionElement.nodeIDs.Item1 != -1 && elementIDToSectionIndex.TryGetValue(boltSectionElement.nodeIDs.Item1, out destIndex))
                            {
                                targetSections[destIndex].elements.Add(boltSectionElement);
                            }
                        }
                    }

                    // sort the bolt sections based on their x,y,z position and the direction of the bolt

                    Vector3D boltDir = getModelBoltDirection(boltIDToSections.Key);
                    // Absolute components pick the dominant axis. Direction (0.2, -0.9, 0.3) sorts
                    // on Y, and because its Y is negative the order is reversed. Ties go to the
                    // earlier axis: (1, 1, 0) sorts on X and (0, 1, 1) sorts on Y.
                    Vector3D boltDirAbs = new Vector3D(Math.Abs(boltDir.X), Math.Abs(boltDir.Y), Math.Abs(boltDir.Z));

                    Func<BoltSectionElement, double> elementCoordinateGetter = null;
                    Func<BoltSection, double> sectionCoordinateGetter = null;
                    bool reverseCoordinateOrder = false;


                    if (boltDirAbs.X < boltDirAbs.Y)
                    {
                        if (boltDirAbs.Y < boltDirAbs.Z)
                        {
                            // along z-axis
                            elementCoordinateGetter = (bse) => { return bse.nodeLocations.Item1.Z; };

                            sectionCoordinateGetter = (bs) =>
                            {
                                return bs.elements.First().nodeLocations.Item1.Z;
                            };


                            // Reversing makes the list follow the direction vector, so a bolt
                            // pointing toward negative Z is listed from highest to lowest Z.
                            reverseCoordinateOrder = boltDir.Z < 0;

                        }
                        else
                        {

                            // along y-axis
                            elementCoordinateGetter = (bse) => { return bse.nodeLocations.Item1.Y; };

                            sectionCoordinateGetter = (bs) =>
                            {
                                return bs.elements.First().nodeLocations.Item1.Y;
                            };

                            reverseCoordinateOrder = boltDir.Y < 0;

                        }
                    }
                    else
                    {
                        if (boltDirAbs.X < boltDirAbs.Z)
                        {
                            // along z-axis
                            elementCoordinateGetter = (bse) => { return bse.nodeLocations.Item1.Z; };

                            sectionCoordinateGetter = (bs) =>
                            {
                                return bs.elements.First().nodeLocations.Item1.Z;
                            };


                            reverseCoordinateOrder = boltDir.Z < 0;
                        }
                        else
                        {
                            // along x-axis
                            elementCoordinateGetter = (bse) => { return bse.nodeLocations.Item1.X; };

                            sectionCoordinateGetter = (bs) =>
                            {
                                return bs.elements.First().nodeLocations.Item1.X;
                            };


                            reverseCoordinateOrder = boltDir.X < 0;
                        }
                    }


                    // Both comparisons return the sign of the coordinate difference, flipped when
                    // reversed. Equal coordinates compare as 0, and List.Sort is not stable, so
                    // tied items may come out in any order.
                    Comparison<BoltSectionElement> bseAxisComp = (bse0, bse1) =>
                    {
                        double d0 = elementCoordinateGetter(bse0);
                        double d1 = elementCoordinateGetter(bse1);

                        return reverseCoordinateOrder ? Math.Sign(d1 - d0) : Math.Sign(d0 - d1);
                    };

                    // A section's position is the first node of its first element, read after the
                    // elements are sorted, so it is the section's leading end along the bolt
                    // direction.
                    Comparison<BoltSection> bsAxisComp = (bs0, bs1) =>
                    {
                        double d0 = sectionCoordinateGetter(bs0);
                        double d1 = sectionCoordinateGetter(bs1);

                        return reverseCoordinateOrder ? Math.Sign(d1 - d0) : Math.Sign(d0 - d1);
                    };

                    // sort by  in increasing order
                    foreach (BoltSection bs in targetSections)
                    {
                        // Elements must be sorted before sections, because the section comparison
                        // reads First() of each element list.
                        bs.elements.Sort(bseAxisComp);
                    }

                    targetSections.Sort(bsAxisComp);

                    // assign indices to sections
                    for (int i = 0; i < targetSections.Count; i++)
                    {
                        // Sections are numbered 0 to n - 1 in sorted order, replacing the -1
                        // placeholders. Element identifiers are rebuilt with the new index so that
                        // Item3 indexes this bolt's list in the stage filters.
                        BoltSectionIdentifier boltSectionID = new BoltSectionIdentifier(boltIDToSections.Key, i);
                        targetSections[i].sectionID = boltSectionID;

                        foreach (BoltSectionElement boltSectionElementID in targetSections[i].elements)
                        {
                            boltSectionElementID.elementID = new BoltSectionElementIdentifier(boltSectionID, boltSectionElementID.elementID.Item4);
                        }
                    }



                }
            }

            // The forward lookups are rebuilt from scratch after all renumbering, so the
            // identifiers they hold carry the real section indices.
            _elementIDs = new BoltSectionElementCollectionByID();
            _interfaceElementIDs = new BoltSectionElementCollectionByInterfaceID();

            // populate forward mapping structures
            foreach (KeyValuePair<BoltIdentifier, List<BoltSection>> boltIDAndItsSections in _modelBoltSections)
            {
                foreach (BoltSection section in boltIDAndItsSections.Value)
                {
                    foreach (BoltSectionElement sectionElement in section.elements)
                    {
                        // Throws if two stored elements share an element ID.
                        _elementIDs.Add(sectionElement);

                        if (sectionElement.interfaceElementID != -1)
                        {
                            _interfaceElementIDs.Add(sectionElement);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="boltID"></param>
        /// <param name="boltGeomNode"></param>
        /// <returns></returns>
        private bool getIsValidBoltID(BoltIdentifier boltID, IBoltNode boltGeomNode)
        {
            bool toReturn = false;

            if (boltGeomNode != null)
            {
                // Accepts pattern indices 0 through BoltInvalidAndValidCount - 1. A null node is
                // never valid.
                toReturn = (0 <= boltID.Item2) && (boltID.Item2 < boltGeomNode.BoltInvalidAndValidCount);
            }

            return toReturn;
        }

        /// <summary>
        /// Get the bolt element and interface element IDs of a bolt
        /// </summary>
        /// <param name="boltID"></param>
        /// <returns></returns>
        public HashSet<int> getBoltElementAndInterfaceElementIDs(BoltIdentifier boltID)
        {
            // Collects the 1-based element IDs of every element of the bolt, plus any interface
            // IDs. An unknown bolt gives an empty set, but _modelBoltSections must already be
            // built.
            HashSet<int> idsToReturn = new HashSet<int>();

            // update the current bolt's data?
            List<BoltSection> sections = null;
            if (_modelBoltSections.TryGetValue(boltID, out sections))
            {
                foreach (var section in sections)
                {
                    foreach (var element in section.elements)
                    {
                        idsToReturn.Add(element.elementID.Item4);

                        if (element.interfaceElementID != -1)
                        {
                            idsToReturn.Add(element.interfaceElementID);
                        }
                    }
                }
            }

            return idsToReturn;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="boltID"></param>
        /// <returns></returns>
        public int getBoltNumSections(BoltIdentifier boltID)
        {
            int sections = 0;

            // This is the only section reader that accepts a store that never ran or was aborted;
            // it returns 0 then.
            if (_modelBoltSections == null) { return 0; }

            // update the current bolt's data?
            List<BoltSection> boltSections = null;
            if (_modelBoltSections.TryGetValue(boltID, out boltSections))
            {
                sections = boltSections.Count;
            }

            return sections;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="boltID"></param>
        /// <param name="boltSectionIndex"></param>
        /// <returns></returns>
        public BoltSection getBoltSection(BoltIdentifier boltID, int boltSectionIndex)
        {
            BoltSection section = null;

            // update the current bolt's data?
            List<BoltSection> boltSections = null;
            if (_modelBoltSections.TryGetValue(boltID, out boltSections))
            {
                // An unknown bolt returns null, but an index outside the stored sections throws
                // from the list indexer. Valid indices run from 0 to getBoltNumSections - 1.
                section = boltSections[boltSectionIndex];
            }

            return section;
        }

        /// <summary>
        /// Get the duration of the indexed bolt's section
        /// </summary>
        /// <param name="boltID"></param>
        /// <param name="boltSectionIndex"></param>
        /// <returns></returns>
        public Tuple<LORRAVIA.Stage, LORRAVIA.Stage> getBoltSectionDuration(BoltIdentifier boltID, int boltSectionIndex)
        {
            Tuple<LORRAVIA.Stage, LORRAVIA.Stage> duration = null;

            // update the current bolt's data?
            List<BoltSection> boltSections = null;
            if (_modelBoltSections.TryGetValue(boltID, out boltSections))
            {
                // Same index rules as getBoltSection: an unknown bolt gives null and an
                // out-of-range index throws.
                duration = boltSections[boltSectionIndex].duration;
            }

            return duration;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="boltID"></param>
        /// <param name="boltSectionIndex"></param>
        /// <returns></returns>
        public int getBoltSectionNumElements(BoltIdentifier boltID, int boltSectionIndex)
        {
            // End-anchored bolts report one element whatever was stored, and the section index is
            // ignored. This also covers bolts whose node cannot be resolved, because
            // getModelBoltType falls back to END_ANCHORED.
            int elements = 0;

            //End anchored bolt has only one element
            if (getModelBoltType(boltID) == BoltType.END_ANCHORED)
                elements = 1;

            else
            {
                elements = 0;

                // update the current bolt's data?
                List<BoltSection> section = null;
                if (_modelBoltSections.TryGetValue(boltID, out section))
                {
                    // Other bolt types count the stored elements, so the index must be valid for
                    // this bolt.
                    elements = section[boltSectionIndex].elements.Count;
                }
            }
            return elements;
        }

        /// <summary>
        /// Returns whether data type is a support capacity data type
        /// </summary>
        /// <param name="dataType"></param>
        public static bool getIsSupportCapacityDataType(BOLT_DATA_TYPES dataType)
        {
            bool isSupportCapacityDataType = false;

            // TOTAL_BOLT_NODE_TYPES has the value of BOLT_AXIAL_FORCE_X (3). Axial force and axial
            // stress are therefore the two types that have a capacity, and getSupportCapacity
            // handles the same pair.
            if (dataType == BOLT_DATA_TYPES.TOTAL_BOLT_NODE_TYPES || dataType == BOLT_DATA_TYPES.BOLT_AXIAL_STRESS)
            {
                isSupportCapacityDataType = true;
            }
            return isSupportCapacityDataType;
        }

        /// <summary>
        /// Gets capacity
        /// </summary>
        /// <param name="boltID"></param>
        /// <param name="capacity"></param>
        /// <param name="residualCapacity"></param>
        public void getSupportCapacityNames(BoltIdentifier boltID, out string capacity, out string residualCapacity)
        {
            capacity = "";
            residualCapacity = "";


            // get type and data
            BoltType boltType = getModelBoltType(boltID);


            // assign capacity per type
            switch (boltType)
            {
                // Only the plain strand cable uses cable-peak labels; the other four types use
                // tensile labels. A type without a case leaves both strings empty.
                case BoltType.END_ANCHORED:
                    capacity = "Tensile Capacity";
                    residualCapacity = "Residual Tensile Capacity";
                    break;

                case BoltType.FULLY_BONDED:
                    capacity = "Tensile Capacity";
                    residualCapacity = "Residual Tensile Capacity";
                    break;

                case BoltType.PLAIN_STRAND_CABLE:
                    capacity = "Cable Peak";
                    residualCapacity = "Residual Cable Peak";
                    break;

                case BoltType.SWELLEX_BOLT:
                    capacity = "Tensile Capacity";
                    residualCapacity = "Residual Tensile Capacity";
                    break;

                case BoltType.TIEBACK_BOLT:
                    capacity = "Tensile Capacity";
                    residualCapacity = "Residual Tensile Capacity";
                    break;

            }
        }


        /// <summary>
        /// 
        /// </summary>
        /// <param name="boltID"></param>
        /// <param name="dataType"></param>
        /// <param name="capacity"></param>
        /// <param name="residualCapacity"></param>
        public void getSupportCapacity(BoltIdentifier boltID, BOLT_DATA_TYPES dataType, out double capacity, out double residualCapacity)
        {

            // get type and data
            BoltType boltType = getModelBoltType(boltID);
            // The bolt must resolve to RS3BoltData whose BoltTypeProps is the class matching its
            // type. The cases use the cast result without checking it.
            RS3BoltData boltData = getModelBoltData(boltID);

            capacity = 0;
            residualCapacity = 0;
            

            // assign capacity per type
            switch (boltType)
            {
                case BoltType.END_ANCHORED:
                    EndAnchoredBolt femeaBolt = boltData.BoltTypeProps as EndAnchoredBolt;
                    capacity = femeaBolt.TensileCapacity;
                    residualCapacity = femeaBolt.TensileCapacityResidual;
                    break;

                case BoltType.FULLY_BONDED:
                    FullyBondedBolt resinBolt = boltData.BoltTypeProps as FullyBondedBolt;
                    capacity = resinBolt.TensileCapacity;
                    residualCapacity = resinBolt.TensileCapacityResidual;
                    break;

                case BoltType.PLAIN_STRAND_CABLE:
                    PlainStrandCableBolt cableBolt = boltData.BoltTypeProps as PlainStrandCableBolt;
                    capacity = cableBolt.CablePeak;
                    residualCapacity = cableBolt.ResidualCablePeak;
                    break;

                case BoltType.SWELLEX_BOLT:
                    SwellexBolt swellexBolt = boltData.BoltTypeProps as SwellexBolt;
                    capacity = swellexBolt.TensileCapacity;
                    residualCapacity = swellexBolt.ResidualTensileCapacity;
                    break;

                case BoltType.TIEBACK_BOLT:
                    TieBackBolt tiebackBolt = boltData.BoltTypeProps as TieBackBolt;
                    capacity = tiebackBolt.TensileCapacity;
                    residualCapacity = tiebackBolt.TensileCapacityResidual;
                    break;
            }


            // reverse signs
            capacity = -capacity;
            // Both values are negated, so a tensile capacity of 100 is returned as -100, and the
            // residual likewise.
            residualCapacity = -residualCapacity;


            // process data type
            if (dataType == BOLT_DATA_TYPES.TOTAL_BOLT_NODE_TYPES)
            {
                // answer is prepared
            }
            else if (dataType == BOLT_DATA_TYPES.BOLT_AXIAL_STRESS)
            {
                // Axial stress divides the negated force capacity by the cross-sectional area, so
                // -100 over an area of 0.01 gives -10000. A zero area yields an infinity, since
                // double division does not throw.
                double crossSectionalArea = boltData.RS3BoltTypeProps.getCrossSectionalArea();

                capacity /= crossSectionalArea;
                residualCapacity /= crossSectionalArea;                
            }
            else
            {
                // indicate that another variable stores "capacity"
                capacity = double.MaxValue;
                // double.MaxValue is returned for every other data type, marking that no capacity
                // applies to it.
                residualCapacity = double.MaxValue;
            }
        }


        /// <summary>
        /// 
        /// </summary>
        /// <param name="stage"></param>
        public HashSet<int> getNodeIDs(Stage stage = null)
        {
            // Collects 1-based node IDs of the elements present at the stage. A null stage means
            // every stored element.
            HashSet<int> nodeIDsToUpdate = new HashSet<int>();

            foreach (var sectionElement in _elementIDs)
            {
                bool isInStage;

                if (stage == null)
                {
                    isInStage = true;
                }
                else
                {
                    // get section owner
                    BoltIdentifier boltID = sectionElement.elementID.getBoltIdentifier();

                    List<BoltSection> sections;
                    if (_modelBoltSections.TryGetValue(boltID, out sections))
                    {
                        // Item3 is the renumbered section index, so this lookup is right only once
                        // storeBolts has finished sorting.
                        Tuple<Stage, Stage> duration = sections[sectionElement.elementID.Item3].duration;

                        // The element is present from its install stage up to but excluding its
                        // remove stage, by the project's stage ordering. For example, installed at
                        // stage 2 and removed at stage 5, it counts for stages 2, 3 and 4.
                        isInStage = CachedResults.Project.lessThanOrEqual(duration.Item1, stage) && CachedResults.Project.lessThan(stage, duration.Item2);
                    }
                    else
                    {
                        isInStage = false;
                    }
                }

                // The set merges nodes shared by neighbouring elements, so each ID appears once.
                if (isInStage)
                {
                    nodeIDsToUpdate.Add(sectionElement.nodeIDs.Item1);
                    nodeIDsToUpdate.Add(sectionElement.nodeIDs.Item2);

                    // may not be defined, remove garbage number (below)
                    if (sectionElement.nodeIDs.Item3 != -1)
                    {
                        nodeIDsToUpdate.Add(sectionElement.nodeIDs.Item3);
                    }
                }
            }

            return nodeIDsToUpdate;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="stage"></param>
        public HashSet<int> getElementIDs(Stage stage = null)
        {
            HashSet<int> elementIDsToUpdate = new HashSet<int>();

            // Uses the same stage test as getNodeIDs and returns the 1-based element IDs, which
            // are the keys of _elementIDs.
            foreach (var sectionElement in _elementIDs)
            {
                bool isInStage;

                if (stage == null)
                {
                    isInStage = true;
                }
                else
                {
                    // get section owner
                    BoltIdentifier boltID = sectionElement.elementID.getBoltIdentifier();

                    List<BoltSection> sections;
                    if (_modelBoltSections.TryGetValue(boltID, out sections))
                    {
                        Tuple<Stage, Stage> duration = sections[sectionElement.elementID.Item3].duration;

                        isInStage = CachedResults.Project.lessThanOrEqual(duration.Item1, stage) && CachedResults.Project.lessThan(stage, duration.Item2);
                    }
                    else
                    {
                        isInStage = false;
                    }
                }

                if (isInStage)
                {
                    elementIDsToUpdate.Add(sectionElement.elementID.Item4);
                }
            }

            return elementIDsToUpdate;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="stage"></param>
        public HashSet<int> getInterfaceElementIDs(Stage stage = null)
        {
            HashSet<int> interfaceElementIDsToUpdate = new HashSet<int>();

            // Walks every stored element and keeps only those with an interface ID. An interface
            // uses its bolt element's section, so it shares that section's stage window.
            foreach (var sectionElement in _elementIDs)
            {
                if (sectionElement.interfaceElementID != -1)
                {
                    bool isInStage;

                    if (stage == null)
                    {
                        isInStage = true;
                    }
                    else
                    {
                        // get section owner
                        BoltIdentifier boltID = sectionElement.elementID.getBoltIdentifier();

                        List<BoltSection> sections;
                        if (_modelBoltSections.TryGetValue(boltID, out sections))
                        {
                            Tuple<Stage, Stage> duration = sections[sectionElement.elementID.Item3].duration;

                            isInStage = CachedResults.Project.lessThanOrEqual(duration.Item1, stage) && CachedResults.Project.lessThan(stage, duration.Item2);
                        }
                        else
                        {
                            isInStage = false;
                        }

                    }

                    if (isInStage)
                    {
                        interfaceElementIDsToUpdate.Add(sectionElement.interfaceElementID);
                    }
                }
            }

            return interfaceElementIDsToUpdate;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="elementID"></param>
        /// <returns></returns>
        public BoltSectionElement getBoltSectionElementFromElementID(int elementID)
        {
            BoltSectionElement element = null;

            // Checking Contains first avoids the exception the indexer alone throws for a missing
            // key, so an unknown ID gives null.
            if (_elementIDs.Contains(elementID))
            {
                element = _elementIDs[elementID];
            }

            return element;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="interfaceElementID"></param>
        /// <returns></returns>
        public BoltSectionElement getBoltSectionElementFromInterfaceElementID(int interfaceElementID)
        {
            BoltSectionElement element = null;

            // Same pattern over the interface lookup; an ID that is not an interface ID gives
            // null.
            if (_interfaceElementIDs.Contains(interfaceElementID))
            {
                element = _interfaceElementIDs[interfaceElementID];
            }

            return element;
        }


        /// <summary>
        /// 
        /// </summary>
        /// <param name="elementOrInterfaceElementID"></param>
        /// <returns></returns>
        public BoltSectionElement getBoltSectionElementFromElementOrInterfaceElementID(int elementOrInterfaceElementID)
        {
            BoltSectionElement element = null;

            // Element IDs are tried first, so a number present in both lookups resolves as a bolt
            // element ID. A number in neither gives null.
            if (_elementIDs.Contains(elementOrInterfaceElementID))
            {
                element = getBoltSectionElementFromElementID(elementOrInterfaceElementID);
            }
            else if (_interfaceElementIDs.Contains(elementOrInterfaceElementID))
            {
                element = getBoltSectionElementFromInterfaceElementID(elementOrInterfaceElementID);
            }

            return element;
        }

        public bool getIsInterfaceElementID(int elementOrInterfaceElementID)
        {
            // True only for IDs stored as interfaces; the lookup must already be built by
            // storeBolts.
            return _interfaceElementIDs.Contains(elementOrInterfaceElementID);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="elementID"></param>
        /// <returns></returns>
        public Tuple<int, int, int> getBoltSectionElementNodeIDs(int elementID)
        {
            // An ID missing from _elementIDs gives a null element, and reading nodeIDs from it
            // then throws. Interface IDs are not accepted here.
            return getBoltSectionElementFromElementID(elementID).nodeIDs;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="elementOrInterfaceElementID"></param>
        /// <returns></returns>
        public Point3D getBoltSectionElementOrInterfaceElementBegin(int elementOrInterfaceElementID)
        {
            Point3D point = null;

            BoltSectionElement element = getBoltSectionElementFromElementOrInterfaceElementID(elementOrInterfaceElementID);

            if (element != null)
            {
                // Both ID kinds resolve to the bolt element, so an interface ID returns its bolt
                // element's first node.
                point = element.nodeLocations.Item1;
            }

            return point;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="elementOrInterfaceElementID"></param>
        /// <returns></returns>
        public Point3D getBoltSectionElementOrInterfaceElementMid(int elementOrInterfaceElementID)
        {
            Point3D point = null;

            BoltSectionElement element = getBoltSectionElementFromElementOrInterfaceElementID(elementOrInterfaceElementID);

            if (element != null)
            {
                // The mid point is the third node location, which is null for two-node elements.
                point = element.nodeLocations.Item3;
            }

            return point;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="elementOrInterfaceElementID"></param>
        /// <returns></returns>
        public Point3D getBoltSectionElementOrInterfaceElementEnd(int elementOrInterfaceElementID)
        {
            Point3D point = null;

            BoltSectionElement element = getBoltSectionElementFromElementOrInterfaceElementID(elementOrInterfaceElementID);

            if (element != null)
            {
                // The end is the second node location, matching LAST in
                // BoltSectionElementNodeType.
                point = element.nodeLocations.Item2;
            }

            return point;
        }


        #region Model Range Management

        /// <summary>
        /// Clear model ranges
        /// </summary>
        public void clearModelBoltRanges()
        {
            // This is the only way to drop ranges already marked ready; clearMeshEntities leaves
            // them in place.
            _modelBoltRanges.Clear();
        }

        /// <summary>
        /// Add a model range
        /// </summary>
        /// <param name="dataType"></param>
        /// <param name="range"></param>
        public void addModelBoltRange(ulong dataType, Tuple<double, double, RangeReadiness> range)
        {

            // A stored range is replaced only while it is not RANGE_READY. Once ready it stays
            // fixed until clearModelBoltRanges, so later partial ranges cannot overwrite it.
            if (_modelBoltRanges.ContainsKey(dataType))
            {
                // update range if data is not completed
                if (_modelBoltRanges[dataType].Item3 != RangeReadiness.RANGE_READY)
                {
                    _modelBoltRanges[dataType] = range;
                }
            }
            else
            {
                _modelBoltRanges.Add(dataType, range);
            }
        }

        /// <summary>
        /// Get the range of some data type
        /// </summary>
        /// <param name="dataType"></param>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <returns></returns>
        public RangeReadiness getInterstageRange(ulong dataType, out double min, out double max)
        {
            RangeReadiness toRet = RangeReadiness.NOT_YET_COMPUTED;

            // With no cached entry the outputs are an inverted pair: min is double.MaxValue, max
            // is double.MinValue (the most negative double), and the result is NOT_YET_COMPUTED.
            min = Double.MaxValue;
            max = Double.MinValue;

            // fill in the range we have cached
            Tuple<double, double, RangeReadiness> range;
            if (_modelBoltRanges.TryGetValue(dataType, out range))
            {
                min = range.Item1;
                max = range.Item2;
                toRet = range.Item3;
            }

            return toRet;
        }

        #endregion

        /// <summary>
        /// Returns all bolt data types including non-displayed ones
        /// </summary>
        /// <returns></returns>
        public List<ulong> getAllDisplayedAndNondisplayedBoltDataTypes()
        {
            // Yields 0 through 17 in numeric order, one per value, so marker names that alias real
            // types add no extra entries.
            const int count = (int)BOLT_DATA_TYPES.TOTAL_BOLT_AND_INTERFACE_TYPES;

            var datum = new List<ulong>(count);

            // element type data
            for (int ii = 0; ii < count; ii++)
            {
                datum.Add((ulong)ii);
            }

            return datum;
        }

        /// <summary>
        /// Returns all displayed bolt data types
        /// </summary>
        /// <returns></returns>
        public List<ulong> getAllDisplayedBoltDataTypes()
        {
            // Copies BOLT_DISPLAY_ORDER as ulong values, keeping its order.
            var datum = new List<ulong>(BOLT_DISPLAY_ORDER.Length);

            // element type data
            for (int ii = 0, n = BOLT_DISPLAY_ORDER.Length; ii < n; ii++)
            {
                datum.Add((ulong)BOLT_DISPLAY_ORDER[ii]);
            }

            return datum;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="dataType"></param>
        /// <returns></returns>
        public static bool getIsPredefinedBoltDataTypeANodeType(BOLT_DATA_TYPES dataType)
        {
            // True only for values 0, 1 and 2, the X, Y and Z displacements. Total displacement
            // (8) is not a node type.
            return (int)dataType < (int)BOLT_DATA_TYPES.TOTAL_BOLT_NODE_TYPES;
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="dataType"></param>
        /// <returns></returns>
        public static bool getIsPredefinedBoltDataTypeAnInterfaceType(BOLT_DATA_TYPES dataType)
        {
            // True from 10 up: interface forces, confining stress and rock displacements 10 to 17,
            // and also the count value 18.
            return (int)BOLT_DATA_TYPES.TOTAL_BOLT_ONLY_TYPES <= (int)dataType;
        }

        /// <summary>
        ///  Get data type index from its string name
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public ulong nameToBoltDataType(string name)
        {
            // ulong.MaxValue is returned when no name matches. The comparison is exact and
            // case-sensitive against names without units, and all 18 names differ.
            ulong toret = ulong.MaxValue;

            // search all bolt types
            foreach (ulong dataType in getAllDisplayedAndNondisplayedBoltDataTypes())
            {
                if (boltDataTypeToName(dataType) == name)
                {
                    toret = dataType;
                    break;
                }
            }

            return toret;
        }

        /// <summary>
        /// Returns bolt data type names
        /// </summary>
        /// <param name="dataType"></param>
        /// <returns></returns>
        public string boltDataTypeToName(ulong dataType, bool include_units = false, LORRAVIA.Units units = null)
        {
            string toret = null;

            // Values 18 and above have no name and return null.
            if (dataType < (ulong)BOLT_DATA_TYPES.TOTAL_BOLT_AND_INTERFACE_TYPES)
            {
                // predefined bolt data type
                toret = predefinedBoltDataTypeToName((BOLT_DATA_TYPES)dataType, include_units, units);
            }

            return toret;
        }


        /// <summary>
        /// Get the name of a predefined bolt data type
        /// </summary>
        /// <param name="dataType"></param>
        /// <returns></returns>
        public static string predefinedBoltDataTypeToName(BOLT_DATA_TYPES dataType, bool include_units = false, LORRAVIA.Units units = null)
        {
            string answer = null;

            // Case labels use whichever alias names a value: TOTAL_BOLT_NONCOMPUTED_TYPES is total
            // bolt displacement (8), TOTAL_BOLT_NODE_TYPES is axial force (3),
            // TOTAL_BOLT_ONLY_TYPES is interface shear force (10) and
            // INTERFACE_NONCOMPUTED_TYPES_FLAG is total rock displacement (17).
            switch (dataType)
            {

                // BOLT DISPLACEMENT
                case BOLT_DATA_TYPES.BOLT_DISPLACEMENT_X:
                    answer = "Bolt X Displacement";
                    break;
                case BOLT_DATA_TYPES.BOLT_DISPLACEMENT_Y:
                    answer = "Bolt Y Displacement";
                    break;
                case BOLT_DATA_TYPES.BOLT_DISPLACEMENT_Z:
                    answer = "Bolt Z Displacement";
                    break;
                case BOLT_DATA_TYPES.TOTAL_BOLT_NONCOMPUTED_TYPES:
                    answer = "Bolt Total Displacement";
                    break;

                // BOLT FORCE/MOMENT
                case BOLT_DATA_TYPES.TOTAL_BOLT_NODE_TYPES:
                    answer = "Axial Force";
                    break;
                case BOLT_DATA_TYPES.BOLT_AXIAL_STRESS:
                    answer = "Axial Stress";
                    break;
                case BOLT_DATA_TYPES.BOLT_SHEAR_FORCE_Y:
                    answer = "Shear Force (Min Axis)";
                    break;
                case BOLT_DATA_TYPES.BOLT_SHEAR_FORCE_Z:
                    answer = "Shear Force (Max Axis)";
                    break;
                case BOLT_DATA_TYPES.BOLT_MOMENT_Y:
                    answer = "Moment (Min Axis)";
                    break;
                case BOLT_DATA_TYPES.BOLT_MOMENT_Z:
                    answer = "Moment (Max Axis)";
                    break;

                // INTERFACE ROCK DISPLACEMENT
                case BOLT_DATA_TYPES.INTERFACE_ROCK_DISP_X:
                    answer = "X Displacement";
                    break;
                case BOLT_DATA_TYPES.INTERFACE_ROCK_DISP_Y:
                    answer = "Y Displacement";
                    break;
                case BOLT_DATA_TYPES.INTERFACE_ROCK_DISP_Z:
                    answer = "Z Displacement";
                    break;
                case BOLT_DATA_TYPES.INTERFACE_NONCOMPUTED_TYPES_FLAG:
                    answer = "Total Displacement";
                    break;

                // BOLT INTERFACE 
                case BOLT_DATA_TYPES.TOTAL_BOLT_ONLY_TYPES:
                    answer = "Interface Shear Force";
                    break;
                case BOLT_DATA_TYPES.INTERFACE_NORMAL_FORCE_X:
                    answer = "Interface Normal Force (Min Axis)";
                    break;
                case BOLT_DATA_TYPES.INTERFACE_NORMAL_FORCE_Y:
                    answer = "Interface Normal Force (Max Axis)";
                    break;
                case BOLT_DATA_TYPES.INTERFACE_CONFINING_STRESS:
                    answer = "Confining Stress";
                    break;

            }

            // append units
            if (answer != null && include_units && units != null)
            {
                // Units are added only when requested, a Units object is given and the type has a
                // name. For example, axial stress becomes Axial Stress, a space, then the
                // bracketed long stress label.
                answer += " ";
                answer += DataTypeUnits((ulong)dataType, units, true, LORRAVIA.Units.LabelLength.LONG);
            }


            return answer;
        }


        /// <summary>
        /// Gets the Units text given a data type (optionally in brackets)
        /// </summary>
        public static string DataTypeUnits(ulong dataType, LORRAVIA.Units units, bool include_brackets = true, LORRAVIA.Units.LabelLength label_length = LORRAVIA.Units.LabelLength.LONG)
        {
            string answer = "";

            // Groups the types by dimension. Displacements use length; bolt axial and shear forces
            // use force; interface shear and normal forces use force per length; axial and
            // confining stress use stress; moments use moment. Any other value leaves the empty
            // string.
            switch ((BOLT_DATA_TYPES)dataType)
            {

                // BOLT DISPLACEMENT
                case BOLT_DATA_TYPES.BOLT_DISPLACEMENT_X:
                case BOLT_DATA_TYPES.BOLT_DISPLACEMENT_Y:
                case BOLT_DATA_TYPES.BOLT_DISPLACEMENT_Z:
                case BOLT_DATA_TYPES.TOTAL_BOLT_NONCOMPUTED_TYPES:
                case BOLT_DATA_TYPES.INTERFACE_ROCK_DISP_X:
                case BOLT_DATA_TYPES.INTERFACE_ROCK_DISP_Y:
                case BOLT_DATA_TYPES.INTERFACE_ROCK_DISP_Z:
                case BOLT_DATA_TYPES.INTERFACE_NONCOMPUTED_TYPES_FLAG:
                    answer = units.length(label_length);
                    break;

                // BOLT FORCE/MOMENT
                case BOLT_DATA_TYPES.TOTAL_BOLT_NODE_TYPES:
                case BOLT_DATA_TYPES.BOLT_SHEAR_FORCE_Y:
                case BOLT_DATA_TYPES.BOLT_SHEAR_FORCE_Z:
                    answer = units.force(label_length);
                    break;

                // BOLT INTERFACE 
                case BOLT_DATA_TYPES.TOTAL_BOLT_ONLY_TYPES:
                case BOLT_DATA_TYPES.INTERFACE_NORMAL_FORCE_X:
                case BOLT_DATA_TYPES.INTERFACE_NORMAL_FORCE_Y:
                    answer = units.force(label_length) + "/" + units.length(label_length);
                    break;

                case BOLT_DATA_TYPES.BOLT_AXIAL_STRESS:
                case BOLT_DATA_TYPES.INTERFACE_CONFINING_STRESS:
                    answer = units.stress(label_length);
                    break;

                case BOLT_DATA_TYPES.BOLT_MOMENT_Y:
                case BOLT_DATA_TYPES.BOLT_MOMENT_Z:
                    answer = units.moment(label_length);
                    break;
            }
            // Brackets are skipped for an empty label, so an unknown type returns an empty string
            // either way.
            if (include_brackets && answer != "")
            {
                answer = "[" + answer + "]";
            }
            return answer;
        }


        /// <summary>
        /// Get the icon of a predefined data type
        /// </summary>
        /// <param name="dataType"></param>
        /// <returns></returns>
        public static string predefinedDataTypeToIcon(ulong dataType)
        {
            // Icon files are shared between types: all four bolt displacement types use one file,
            // and INTERFACE_NORMAL_FORCE_X uses the same file as BOLT_SHEAR_FORCE_Y. An unknown
            // value drops the folder prefix and returns an empty string.
            string toret = "/RS3/Icons/results/";

            switch ((BOLT_DATA_TYPES)dataType)
            {
                // BOLT DISPLACEMENT
                case BOLT_DATA_TYPES.BOLT_DISPLACEMENT_X:
                    toret += "dt_displacement_bolt.ico";
                    break;

                case BOLT_DATA_TYPES.BOLT_DISPLACEMENT_Y:
                    toret += "dt_displacement_bolt.ico";
                    break;

                case BOLT_DATA_TYPES.BOLT_DISPLACEMENT_Z:
                    toret += "dt_displacement_bolt.ico";
                    break;

                case BOLT_DATA_TYPES.TOTAL_BOLT_NONCOMPUTED_TYPES:
                    toret += "dt_displacement_bolt.ico";
                    break;

                // INTERFACE ROCK DISPLACEMENT
                case BOLT_DATA_TYPES.INTERFACE_ROCK_DISP_X:
                    toret += "dt_displacement_rock.ico";
                    break;

                case BOLT_DATA_TYPES.INTERFACE_ROCK_DISP_Y:
                    toret += "dt_displacement_rock.ico";
                    break;

                case BOLT_DATA_TYPES.INTERFACE_ROCK_DISP_Z:
                    toret += "dt_displacement_rock.ico";
                    break;

                case BOLT_DATA_TYPES.INTERFACE_NONCOMPUTED_TYPES_FLAG:
                    toret += "dt_displacement_rock.ico";
                    break;

                // BOLT FORCE/MOMENT
                case BOLT_DATA_TYPES.TOTAL_BOLT_NODE_TYPES:
                    toret += "dt_force_axial.ico";
                    break;

                case BOLT_DATA_TYPES.BOLT_SHEAR_FORCE_Y:
                    toret += "dt_force_shear_x.ico";
                    break;

                case BOLT_DATA_TYPES.BOLT_SHEAR_FORCE_Z:
                    toret += "dt_force_shear_y.ico";
                    break;

                // BOLT INTERFACE 
                case BOLT_DATA_TYPES.TOTAL_BOLT_ONLY_TYPES:
                    toret += "dt_force_shear.ico";
                    break;

                case BOLT_DATA_TYPES.INTERFACE_NORMAL_FORCE_X:
                    toret += "dt_force_shear_x.ico";
                    break;

                case BOLT_DATA_TYPES.INTERFACE_NORMAL_FORCE_Y:
                    toret += "dt_force_shear_y.ico";
                    break;

                case BOLT_DATA_TYPES.BOLT_AXIAL_STRESS:
                    toret += "dt_stress_axial.ico";
                    break;

                case BOLT_DATA_TYPES.INTERFACE_CONFINING_STRESS:
                    toret += "dt_stress_confining.ico";
                    break;

                case BOLT_DATA_TYPES.BOLT_MOMENT_Y:
                    toret += "dt_moment_x.ico";
                    break;

                case BOLT_DATA_TYPES.BOLT_MOMENT_Z:
                    toret += "dt_moment_y.ico";
                    break;

                default:
                    toret = "";
                    break;
            }

            return toret;
        }


        /// <summary>
        /// Get the analogous solid node data type
        /// </summary>
        /// <param name="boltDataType"></param>
        /// <returns></returns>
        public static ResultsSolidsMetaData.SOLID_DATA_TYPES getSolidNodeDataType(BOLT_DATA_TYPES boltDataType)
        {
            // SOLID_DATA_TYPES.TOTAL_DATA_TYPES is the no-match result for every type other than
            // the three bolt displacement components, including total bolt displacement.
            var toret = ResultsSolidsMetaData.SOLID_DATA_TYPES.TOTAL_DATA_TYPES;

            switch (boltDataType)
            {
                case BOLT_DATA_TYPES.BOLT_DISPLACEMENT_X:
                    toret = ResultsSolidsMetaData.SOLID_DATA_TYPES.X_DISP;
                    break;

                case BOLT_DATA_TYPES.BOLT_DISPLACEMENT_Y:
                    toret = ResultsSolidsMetaData.SOLID_DATA_TYPES.Y_DISP;
                    break;

                case BOLT_DATA_TYPES.BOLT_DISPLACEMENT_Z:
                    toret = ResultsSolidsMetaData.SOLID_DATA_TYPES.Z_DISP;
                    break;
            }

            return toret;
        }

        /// <summary>
        /// Adds required solid data types to query
        /// </summary>
        /// <param name="boltDataType"></param>
        /// <param name="solidDataTypes"></param>
        public static void addRequiredSolidTypes(BOLT_DATA_TYPES boltDataType, HashSet<ulong> solidDataTypes)
        {
            // Adds the solid displacement components a bolt displacement type depends on. Total
            // bolt displacement, labelled by its alias TOTAL_BOLT_NONCOMPUTED_TYPES, needs all
            // three, and the set ignores components already present. Other types add nothing.
            switch (boltDataType)
            {
                case BOLT_DATA_TYPES.BOLT_DISPLACEMENT_X:
                    solidDataTypes.Add(Convert.ToUInt64(ResultsSolidsMetaData.SOLID_DATA_TYPES.X_DISP));
                    break;

                case BOLT_DATA_TYPES.BOLT_DISPLACEMENT_Y:
                    solidDataTypes.Add(Convert.ToUInt64(ResultsSolidsMetaData.SOLID_DATA_TYPES.Y_DISP));
                    break;

                case BOLT_DATA_TYPES.BOLT_DISPLACEMENT_Z:
                    solidDataTypes.Add(Convert.ToUInt64(ResultsSolidsMetaData.SOLID_DATA_TYPES.Z_DISP));
                    break;

                case BOLT_DATA_TYPES.TOTAL_BOLT_NONCOMPUTED_TYPES:
                    solidDataTypes.Add(Convert.ToUInt64(ResultsSolidsMetaData.SOLID_DATA_TYPES.X_DISP));
                    solidDataTypes.Add(Convert.ToUInt64(ResultsSolidsMetaData.SOLID_DATA_TYPES.Y_DISP));
                    solidDataTypes.Add(Convert.ToUInt64(ResultsSolidsMetaData.SOLID_DATA_TYPES.Z_DISP));
                    break;
                  
            }
        }


        /// <summary>
        /// Produce a bolts results filename from a results base name
        /// </summary>
        public static string getResultsBoltsFilename(string baseFilename, Stage stage, SRFValue srf, IStagedProject stageSource, IReadOnlyDictionary<SRFValue, int> srfSource)
        {
            // Builds the results folder name, the BOLTS prefix, a hyphen, the stage and SRF text,
            // and the .rs3results extension.
            return Results.getResultsFolderName(baseFilename) + Results.RESULTS_FILE_PREFIXES[(int)Results.FileTypes.BOLTS] + "-" + Results.getResultsFilenameStageText(stage, srf, stageSource, srfSource) + ".rs3results";
        }

        /// <summary>
        /// Produce a bolt interfaces results filename from a results base name
        /// </summary>
        public static string getResultsBoltInterfacesFilename(string baseFilename, Stage stage, SRFValue srf, IStagedProject stageSource, IReadOnlyDictionary<SRFValue, int> srfSource)
        {
            // Same layout with the BOLTINTERFACES prefix, so the bolt and interface files for one
            // stage share the same stage text.
            return Results.getResultsFolderName(baseFilename) + Results.RESULTS_FILE_PREFIXES[(int)Results.FileTypes.BOLTINTERFACES] + "-" + Results.getResultsFilenameStageText(stage, srf, stageSource, srfSource) + ".rs3results";
        }
    }

}
