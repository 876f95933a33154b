/*
 * Loads and serves the results of one analysis stage and SRF value for a solid finite-element
 * mesh, reading token-based binary results files and a text interfaces file. A cold read through
 * readResults sizes flat storage from the node-material list in the miscellaneous file. It then
 * reads element failure points from the solids file, discharge sections from the groundwater file
 * and spring forces, and pulls in only the file sections that each requested data type needs
 * through ensureSolidResultsAvailableForStage. Derived values (totals, heads, yields, strength
 * factor, user formulas) are computed from stored values, and statistics are rebuilt per type.
 * Accessors use double.MaxValue as the missing-value marker and can subtract a reference stage's
 * value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using LORRAVIA;
using devDept.Geometry;
using static RS3.Results;

namespace RS3
{
    /// <summary>
    /// Holds the solid results for the stage and SRF of its owning ResultsForStage. File names, the
    /// mesh, the project and the results cache are all reached through that owner.
    /// </summary>
    public class ResultsSolidsForStage
    {
        /// <summary>
        /// Adds the displacement component data types.
        /// </summary>
        internal static void AddDisplacementComponentSolidDataTypes(HashSet<ResultsSolidsMetaData.SOLID_DATA_TYPES> dest)
        {
            // A null destination is ignored instead of throwing, so callers can pass an optional
            // set.
            if (dest == null)
            {
                return;
            }

            // Only the three displacement components are added here. Unlike
            // AddDisplacementPrerequisiteSolidTypes, the total displacement is not included, and
            // the enum form is used instead of ulong.
            dest.Add(ResultsSolidsMetaData.SOLID_DATA_TYPES.X_DISP);
            dest.Add(ResultsSolidsMetaData.SOLID_DATA_TYPES.Y_DISP);
            dest.Add(ResultsSolidsMetaData.SOLID_DATA_TYPES.Z_DISP);
        }

        /// <summary>
        /// Adds the displacement components and the total displacement, which are always read together with the requested types.
        /// </summary>
        public static void AddDisplacementPrerequisiteSolidTypes(HashSet<ulong> dest)
        {
            if (dest == null)
            {
                return;
            }

            // Types are stored as their ulong enum values because _dataTypesRead, the statistics
            // map and the user data map share one ulong key space with user data IDs.
            dest.Add((ulong)ResultsSolidsMetaData.SOLID_DATA_TYPES.X_DISP);
            dest.Add((ulong)ResultsSolidsMetaData.SOLID_DATA_TYPES.Y_DISP);
            dest.Add((ulong)ResultsSolidsMetaData.SOLID_DATA_TYPES.Z_DISP);
            // DISPLACEMENT_TOTAL has no file section of its own and is computed from the X, Y and
            // Z displacements. Adding it next to the components lets one cold read load the
            // displacement section and then derive the magnitude.
            dest.Add((ulong)ResultsSolidsMetaData.SOLID_DATA_TYPES.DISPLACEMENT_TOTAL);
        }

        /// <summary>
        /// Returns a new set that unions <paramref name="callerTypes"/> with the displacement prerequisites.
        /// </summary>
        public static HashSet<ulong> UnionSolidTypesWithDisplacementPrerequisites(IEnumerable<ulong> callerTypes)
        {
            // A new set is built, so the caller's collection is not modified. Null input gives
            // just the four displacement prerequisites. Example: {SIGMA_XX} becomes {SIGMA_XX,
            // X_DISP, Y_DISP, Z_DISP, DISPLACEMENT_TOTAL}, and a duplicate such as X_DISP already
            // in the input is kept once.
            HashSet<ulong> u = callerTypes == null ? new HashSet<ulong>() : new HashSet<ulong>(callerTypes);
            AddDisplacementPrerequisiteSolidTypes(u);
            return u;
        }

        /// <summary>
        /// True only after InitializeSolidResultsStorageForColdRead has allocated every store,
        /// because that is where _dataTypesRead is assigned. ensureSolidResultsAvailableForStage
        /// returns false while this is false, and EnsureOrReadSolidDataTypes uses it to choose
        /// between a cold read and an incremental load.
        /// </summary>
        public bool HasInitializedSolidStorage => _dataTypesRead != null && _nodeResults != null && _nodeMaterialResults != null;

        /// <summary>
        /// Allocates the result storage using the node materials listed in the miscellaneous results file.
        /// </summary>
        private bool InitializeSolidResultsStorageForColdRead()
        {
            // The mesh supplies the element count and the mid-side-node flag that size the element
            // and user-data stores. Without a mesh the method fails before any field is changed.
            MeshGeometryNode femeshNode = OtherMaterialResults.Cache.Project.RS3ModelGraph.FEMeshNode;
            if (femeshNode == null)
            {
                return false;
            }

            // Maps the material indices written in the misc file to material entries. Each entry's
            // explicit data ID and extra-elastic flag become part of the node-material key.
            Dictionary<int, ComputeFileWriter.SolidMaterialEntry> materialIndexToName = OtherMaterialResults.Cache.getSolidMaterials();
            if (materialIndexToName == null)
            {
                return false;
            }

            // setup 
            String resultsMiscFilename = getResultsMiscFilename(OtherMaterialResults.Cache.BaseFileName, OtherMaterialResults.CurrentStage, OtherMaterialResults.CurrentSRF, OtherMaterialResults.Cache.Project, OtherMaterialResults.Cache.SRFValueToIndex);
            TokenFileReader miscFileReader = new TokenFileReader();
            // If the misc file cannot be opened, the method returns before touching any field.
            // HasInitializedSolidStorage then stays false and a later call can try again.
            if (!miscFileReader.Open(resultsMiscFilename))
            {
                return false;
            }

            // The two collections are built in step: _nodeMaterials[i] is the key whose value in
            // _nodeMaterialIndices is i. This gives each node-material pair a dense index that
            // addresses one block of _nodeMaterialResults and lets code map an index back to its
            // node and material.
            this._nodeMaterialIndices = new Dictionary<NodeMaterialKey, int>();
            this._nodeMaterials = new List<NodeMaterialKey>();

            // get the nodes that have materials
            SortedSet<ulong> nodesWithMaterial = new SortedSet<ulong>();
            bool foundMaterialError = false;
            // The NODE_MATERIALS section holds, for each mesh node in order, a count followed by
            // that many material indices, all as 64-bit unsigned integers. Every node must be
            // present, since the loop reads exactly TotalNumNodes counts.
            miscFileReader.SeekToToken("NODE_MATERIALS");
            for (ulong nodeIndex = 0; nodeIndex < this.OtherMaterialResults.TotalNumNodes; ++nodeIndex)
            {
                // Example: a node whose count is 2, followed by indices 3 and 5, gets the keys
                // (node, ID of material 3, flag) and (node, ID of material 5, flag) with two
                // consecutive dense indices. A count of 0 adds no keys and leaves the node out of
                // _nodeIDs.
                ulong numMaterialsInNode = miscFileReader.Reader.ReadUInt64();
                // Only nodes that carry at least one material are recorded. Node statistics and
                // node comparisons walk this set instead of every mesh node.
                if (0 < numMaterialsInNode)
                {
                    nodesWithMaterial.Add(nodeIndex);
                }

                for (ulong materialInNode = 0; materialInNode < numMaterialsInNode; ++materialInNode)
                {
                    // Convert.ToInt32 throws OverflowException for an index above int.MaxValue, so
                    // such a value ends the read with an exception instead of a false result.
                    int materialIndex = Convert.ToInt32(miscFileReader.Reader.ReadUInt64());
                    if (materialIndexToName.TryGetValue(materialIndex, out ComputeFileWriter.SolidMaterialEntry materialEntry))
                    {
                        NodeMaterialKey nodeMaterialKey = new NodeMaterialKey(nodeIndex, materialEntry.ExplicitData.ID, materialEntry.IsExtraElasticMaterial);
                        // Dictionary.Add throws if the same node lists two materials with the same
                        // ID and extra-elastic flag. The dense index is the count before the add,
                        // so indices run 0, 1, 2 in file order.
                        this._nodeMaterialIndices.Add(nodeMaterialKey, this._nodeMaterialIndices.Count);
                        this._nodeMaterials.Add(nodeMaterialKey);
                    }
                    else
                    {
                        // An index with no material entry aborts the whole read. The inner break
                        // leaves the material loop, and the flag then ends the node loop.
                        foundMaterialError = true;
                        break;
                    }
                }

                if (foundMaterialError)
                {
                    //break out of outer for loop
                    break;
                }
            }
            // The reader is closed on both the success and the error path before any state is
            // cleared.
            miscFileReader.Close();

            if (foundMaterialError)
            {
                // The partial mappings are dropped, so later code does not see a half-built index.
                // No result arrays are allocated on this path, so the storage stays uninitialised.
                this._nodeMaterialIndices = null;
                this._nodeMaterials = null;
                return false;
            }

            //allocate the storage
            this._nodeResults = new double[this.OtherMaterialResults.TotalNumNodes * ResultsForStage.NUM_POINT_RESULTS];
            // _nodeIDs is filled from the SortedSet, so it lists material-bearing nodes in
            // ascending order. _nodeIDToIndex gives each node's position in that list.
            // getDataTypeNRMSD compares two stages node by node using this order.
            this._nodeIDs = new List<ulong>(nodesWithMaterial.Count);
            this._nodeIDToIndex = new Dictionary<ulong, int>(nodesWithMaterial.Count);
            int index = 0;
            foreach (ulong nodeIndex in nodesWithMaterial)
            {
                this._nodeIDs.Add(nodeIndex);
                this._nodeIDToIndex.Add(nodeIndex, index);
                ++index;
            }

            // Element results are indexed by zero-based mesh position. Callers holding a one-based
            // element ID subtract one before indexing.
            int numElements = femeshNode.Msh.Elements.Count;
            this._elementResults = new List<List<double>>(numElements);

            // Every element gets one slot per predefined element data type, and each slot starts
            // at double.MaxValue. A slot stays missing until ComputeNonReadDataType writes a
            // computed value into it.
            int NUM_ELEMENT_RESULTS = ResultsSolidsMetaData.GetNumPredefinedElementDataTypes();
            for (int nEle = 0; nEle < numElements; nEle++)
            {
                List<double> eleRes = new List<double>(NUM_ELEMENT_RESULTS);
                this._elementResults.Add(eleRes);
                for (int n = 0; n < NUM_ELEMENT_RESULTS; n++)
                {
                    this._elementResults[nEle].Add(double.MaxValue);
                }
            }



            // Node-material storage holds NUM_ELEMENT_NODE_RESULTS doubles per dense index. A
            // non-point type t is stored at index * NUM_ELEMENT_NODE_RESULTS + (t -
            // NUM_POINT_RESULTS), so node-material type IDs start right after the point types.
            this._nodeMaterialResults = new double[this._nodeMaterialIndices.Count * ResultsForStage.NUM_ELEMENT_NODE_RESULTS];

            // for user data
            this._elementNodeUserResults = new Dictionary<ulong, double[][]>();
            // Ten slots are reserved per element when the mesh has mid-side nodes, and four
            // otherwise. Elements with fewer nodes leave their trailing slots at MaxValue, and the
            // statistics code skips those slots.
            int numElementNodes = femeshNode.Msh.HasMidSideNodes ? 10 : 4;
            foreach (UserDataEntry userData in OtherMaterialResults.Cache.UserData)
            {
                double[][] eleNodeUserData = new double[numElements][];
                for (int nEle = 0; nEle < numElements; nEle++)
                {
                    // we aren't sure that all elements have the same number of nodes so we'll preallocate the max - 4ea for tet 4 node or 10ea for tet 10
                    eleNodeUserData[nEle] = new double[numElementNodes];
                    for (int nNode = 0; nNode < numElementNodes; nNode++)
                    {
                        eleNodeUserData[nEle][nNode] = double.MaxValue;
                    }
                }
                // Dictionary.Add throws if two user data entries in the cache share an ID.
                this._elementNodeUserResults.Add(userData.ID, eleNodeUserData);
            }

            //allocate a set to hold the types being read
            this._dataTypesRead = new HashSet<ulong>();

            return true;
        }

        /// <summary>
        /// Public entry point that runs the private overload and discards the set of newly read
        /// types.
        /// </summary>
        public bool EnsureOrReadSolidDataTypes(HashSet<ulong> solidTypes, bool automating)
        {
            HashSet<ResultsSolidsMetaData.SOLID_DATA_TYPES> newlyReadTypes = new HashSet<ResultsSolidsMetaData.SOLID_DATA_TYPES>();
            return EnsureOrReadSolidDataTypes(solidTypes, newlyReadTypes, automating);
        }

        /// <summary>
        /// Works in two modes. Before storage exists, it runs a full cold read with the
        /// displacement prerequisites added. Afterwards it only asks
        /// ensureSolidResultsAvailableForStage for each requested type and merges the types that
        /// call reports into newlyReadTypes.
        /// </summary>
        private bool EnsureOrReadSolidDataTypes(HashSet<ulong> solidTypes, HashSet<ResultsSolidsMetaData.SOLID_DATA_TYPES> newlyReadTypes, bool automating)
        {
            bool allEnsured;
            if (!HasInitializedSolidStorage)
            {
                // The union is used only for the cold read. The automating loop below still walks
                // the caller's original set, so displacement prerequisites are loaded by the cold
                // read but are not ensured a second time.
                HashSet<ulong> solidTypesUnion = UnionSolidTypesWithDisplacementPrerequisites(solidTypes);
                bool coldOk = this.readResults(solidTypesUnion, newlyReadTypes, automating);
                // When automating, readResults skips the per-type ensure calls inside the solid
                // and groundwater reads. They are made here for the caller's types, after every
                // file has been loaded and both read flags are set.
                if (automating)
                {
                    foreach (ulong d in solidTypes)
                    {
                        ensureSolidResultsAvailableForStage(d, out _);
                    }
                }

                // Returns the cold-read result, not whether each requested type became available.
                // The out sets of the automating ensure calls are discarded.
                return coldOk;
            }


            allEnsured = true;
            // Ensure each type is available for the stage
            foreach (ulong d in solidTypes)
            {
                bool ensured = ensureSolidResultsAvailableForStage(d, out var newTypes);
                // One failed type makes the result false, but the loop goes on so the remaining
                // types are still loaded.
                allEnsured &= ensured;
                if (newlyReadTypes != null)
                {
                    foreach (ResultsSolidsMetaData.SOLID_DATA_TYPES nt in newTypes)
                    {
                        newlyReadTypes.Add(nt);
                    }
                }
            }
            return allEnsured;
        }

        /// <summary>
        /// Failure points keyed by the element number read from the solids file. ELEMENT_YIELDS and
        /// ComputeNodeMaterialFailures look them up with one-based element IDs, so the file
        /// numbering and that lookup must agree.
        /// </summary>
        private Dictionary<UInt64, List<SolidResultInfo>> _elementFailures = new Dictionary<UInt64, List<SolidResultInfo>>();
        /// <summary>
        /// Four statistics slots filled by ComputeSpringMinMaxValues: the X, Y and Z force
        /// components in slots 0 to 2 and the force magnitude in slot 3.
        /// </summary>
        private readonly LORRAVIA.SummaryStatistics[] _springSummaryStats = new LORRAVIA.SummaryStatistics[4];


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="otherMaterialResults"></param>
        public ResultsSolidsForStage(ResultsForStage otherMaterialResults)
        {
            // File names, the mesh, the project settings and the cache are all reached through
            // this owner, so it must be fully set up before any read.
            this.OtherMaterialResults = otherMaterialResults;

            // The read flags start false. ComputeMinMaxValue and getDataTypeNRMSD use
            // SolidFileRead and GWFileRead to decide which types may get statistics.
            this.FileRead = false;
            this.SolidFileRead = false;
            this.GWFileRead = false;
            // Storage stays unallocated here. The first readResults call allocates it through
            // InitializeSolidResultsStorageForColdRead.
            this._nodeResults = null;

            //create the summary stats and initialize them to empty stats
            List<ulong> solidDataTypes = this.SolidsResultsMetaData.getAllSolidDataTypes(true);
            this._summaryStats = new Dictionary<ulong, SummaryStatistics>(solidDataTypes.Count);
            this._summaryStats.Clear();
            foreach (ulong dataType in solidDataTypes)
            {
                this._summaryStats.Add(dataType, SummaryStatistics.getEmptyStats());
            }
            // Discharge statistics start empty and are refilled after each groundwater read.
            this._dischargeSectionSummaryStats = SummaryStatistics.getEmptyStats();
        }



        /// <summary>
        /// The owning stage results. This object shares its cache, current stage, current SRF and
        /// node count.
        /// </summary>
        public ResultsForStage OtherMaterialResults { get; private set; }

        /// <summary>
        /// Results Solid MetaData
        /// </summary>
        public ResultsSolidsMetaData SolidsResultsMetaData { get { return this.OtherMaterialResults.Cache.SolidsResultsMetaData; } }

        /// <summary>
        /// Whether any results were loaded.
        /// </summary>
        public bool FileRead { get; private set; }
        /// <summary>
        /// Whether any solid results were loaded.
        /// </summary>
        public bool SolidFileRead { get; private set; }

        /// <summary>
        /// Whether any groundwater results were loaded.
        /// </summary>
        public bool GWFileRead { get; private set; }

        /// <summary>
        /// <see cref="HashSet{ulong}.Contains(ulong)"/> If data types haven't been read this returns false.
        /// </summary>
        /// <param name="dataType"></param>
        /// <returns></returns>
        public bool getDataTypeRead(ulong dataType)
        {
            // Returns false before storage is initialised instead of throwing, so callers can
            // query at any time.
            bool retVal = false;
            if (this._dataTypesRead != null)
            {
                retVal = this._dataTypesRead.Contains(dataType);
            }
            return retVal;
        }


        /// <summary>
        /// Null until the cold read has built the node-material keys. It is set to null again if a
        /// material index in the misc file could not be resolved.
        /// </summary>
        public IReadOnlyDictionary<NodeMaterialKey, int> NodeMaterialIndices
        {
            get { return this._nodeMaterialIndices; }
        }

        public IReadOnlyList<NodeMaterialKey> NodeMaterials
        {
            get { return this._nodeMaterials; }
        }

        /// <summary>
        /// returns the ids of elements in the mesh with strength failures.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<ulong> getFailedElementIDs()
        {
            // Returns the live key collection of the failure map. Its contents change when the
            // solids file is read again.
            return this._elementFailures.Keys;
        }

        /// <summary>
        /// Gets a the failure info, per integration point, of a specified StrengthFailureElement
        /// </summary>
        /// <param name="elementID"></param>
        /// <returns></returns>
        public IReadOnlyList<SolidResultInfo> getElementFailures(ulong elementID)
        {
            // Returns null when the element has no recorded failure, because TryGetValue leaves
            // the out value at its default on a miss.
            List<SolidResultInfo> retVal = null;
            this._elementFailures.TryGetValue(elementID, out retVal);
            return retVal;
        }


        /// <summary>
        /// Get the results from a discharge section, by the section ID. Returns an entry with a section ID of -1 if the section isn't found.
        /// </summary>
        /// <param name="sectionID"></param>
        /// <returns></returns>
        public ResultsSolidsMetaData.DischargeSectionResults getDischargeSectionResultsForSectionID(int sectionID)
        {
            // The struct is first filled with section ID -1 and MaxValue quantities. That is what
            // the caller gets when the section ID is absent, so callers can test the ID instead of
            // catching an exception.
            ResultsSolidsMetaData.DischargeSectionResults dischargeSectionData;
            dischargeSectionData.sectionID = -1;
            dischargeSectionData.seepage = double.MaxValue;
            dischargeSectionData.storageN = double.MaxValue;
            dischargeSectionData.storageN1 = double.MaxValue;
            // Looks up by section ID in the collection built by readGroundwaterResults. That
            // method is the only place this field is assigned, so the groundwater file must have
            // been read before this is called.
            if (this._dischargeSectionResults.Contains(sectionID))
            {
                dischargeSectionData = this._dischargeSectionResults[sectionID];
            }

            return dischargeSectionData;
        }

        /// <summary>
        /// Adds new user data types to storage that is already initialised and computes them
        /// immediately. The first item of each tuple is the data type ID used as the key in every
        /// store. _elementNodeUserResults and _dataTypesRead must exist, so a cold read has to come
        /// first.
        /// </summary>
        public void addUserData(IEnumerable<Tuple<ulong, UserDataEntry>> userDataIDsAndEntries)
        {
            MeshGeometryNode femeshNode = this.OtherMaterialResults.Cache.Project.RS3ModelGraph.FEMeshNode;
            int numElements = femeshNode.Msh.Elements.Count;
            int numElementNodes = femeshNode.Msh.HasMidSideNodes ? 10 : 4;
            // The first pass allocates an element-by-node matrix filled with MaxValue and an empty
            // statistics entry for each new type. Dictionary.Add throws if the ID is already
            // present in either map.
            foreach ((ulong  dataType, UserDataEntry userData) in userDataIDsAndEntries)
            {
                double[][] eleNodeUserData = new double[numElements][];
                for (int nEle = 0; nEle < numElements; nEle++)
                {
                    // we aren't sure that all elements have the same number of nodes so we'll preallocate the max - 4ea for tet 4 node or 10ea for tet 10
                    eleNodeUserData[nEle] = new double[numElementNodes];
                    for (int nNode = 0; nNode < numElementNodes; nNode++)
                    {
                        eleNodeUserData[nEle][nNode] = double.MaxValue;
                    }
                }
                this._elementNodeUserResults.Add(dataType, eleNodeUserData);
                this._summaryStats.Add(dataType, SummaryStatistics.getEmptyStats());
            }

            // Values are computed in a second pass, so every new matrix and statistics entry
            // exists first. A null failure map is passed, which is enough here because only the
            // STRENGTH_FACTOR case of GetComputedDataTypeValue reads that map, and user IDs go to
            // the default case.
            foreach ((ulong dataType, UserDataEntry userData) in userDataIDsAndEntries)
            {
                this.ComputeNonReadDataType(null, dataType);
                // The type is marked read only when statistics could be computed, which requires
                // the read flag of the file that the type depends on.
                if (this.ComputeMinMaxValue(dataType))
                {
                    this._dataTypesRead.Add(dataType);
                }
            }
        }



        /// <summary>
        /// Removes the stored values, the read flag and the statistics entry of each user data ID.
        /// The Remove calls return false for IDs that are absent, so unknown IDs are ignored.
        /// </summary>
        public void discardUserData(IEnumerable<ulong> userDataIDs)
        {
            foreach (ulong dataType in userDataIDs)
            {
                this._elementNodeUserResults.Remove(dataType);
                this._dataTypesRead.Remove(dataType);
                this._summaryStats.Remove(dataType);
            }
        }


        /// <summary>
        /// Gets the summary statistics of each data type.
        /// </summary>
        public IReadOnlyDictionary<ulong, SummaryStatistics> SummaryStats => this._summaryStats;

        /// <summary>
        /// Returns the internal array itself, not a copy, so callers see later updates from
        /// readSpringResults.
        /// </summary>
        public SummaryStatistics[] SpringSummary()
        {
            return this._springSummaryStats;
        }

        /// <summary>
        /// Reads in the results. If automating, the requested types are ensured to be available afterwards.
        /// </summary>
        public bool readResults(HashSet<ulong> solidTypes, bool automating)
        {
            // Public wrapper. After the full read it ensures each requested type when automating,
            // because the inner read leaves that step out in automating mode.
            HashSet<ResultsSolidsMetaData.SOLID_DATA_TYPES> newlyReadTypes = new HashSet<ResultsSolidsMetaData.SOLID_DATA_TYPES>();
            bool retVal = readResults(solidTypes, newlyReadTypes, automating);
            if (automating)
            {
                foreach (ulong d in solidTypes)
                {
                    ensureSolidResultsAvailableForStage(d, out _);
                }
            }
            return retVal;
        }
        /// <summary>
        /// Reads in the solid, groundwater, interface and spring results.
        /// If not automating, the requested types are ensured to be available while reading the solid and groundwater files.
        /// </summary>
        public bool readResults(HashSet<ulong> solidTypes, HashSet<ResultsSolidsMetaData.SOLID_DATA_TYPES> newlyReadTypes, bool automating)
        {
            // Each call rebuilds all storage. The initialiser replaces _dataTypesRead and every
            // result array, so previously loaded types must be loaded again.
            if (!this.InitializeSolidResultsStorageForColdRead())
            {
                return false;
            }

            // The solids file is read first. Its failure points must be in place before any
            // strength or yield values are derived, and it sets SolidFileRead before its own
            // ensure calls.
            bool retVal = this.readSolidResults(solidTypes, newlyReadTypes, automating);
            // The groundwater read runs even when the solids read failed, because the OR puts the
            // call first. Success of either read sets FileRead.
            retVal = this.readGroundwaterResults(solidTypes, newlyReadTypes, automating) || retVal;
            // Interface and spring results are read only for their effect on the spring fields.
            // Their outcome does not affect the return value.
            this.readInterfaceResults();
            this.readSpringResults();

            if (retVal)
            {
                this.FileRead = true;
            }

            // Nothing in this class resets FileRead to false after it has been set, so a failed
            // retry after an earlier success still returns true.
            return this.FileRead;//returns whether the file was read last time we tried, or was just read, or wasnt able to be read
        }

        /// <summary>
        /// Reads in the results, excluding the discharge results.
        /// Note that the material data bitmap file must be read in before this function is called!!
        /// </summary>
        private bool readSolidResults(HashSet<ulong> solidTypes, HashSet<ResultsSolidsMetaData.SOLID_DATA_TYPES> newlyReadTypes, bool automating)
        {
            // Returns false only when the solids file cannot be opened. Missing sections later on
            // are handled with MaxValue fills, not a false result.
            bool retVal = true;
            String solidsFilename = ResultsSolidsMetaData.getResultsSolidsFilename(this.OtherMaterialResults.Cache.BaseFileName, this.OtherMaterialResults.CurrentStage, this.OtherMaterialResults.CurrentSRF, OtherMaterialResults.Cache.Project, OtherMaterialResults.Cache.SRFValueToIndex);

            //open the file and seek to the main miscellaneous results
            TokenFileReader fileReader = new TokenFileReader();
            if (!fileReader.Open(solidsFilename))
            {
                return false;
            }

            //read in the header information
            fileReader.SeekToToken("HEADER");
            // The header fields are read in order only to move the stream forward. The version
            // decides whether an engine version double follows the two counts.
            double version = fileReader.Reader.ReadDouble();
            fileReader.Reader.ReadUInt64();//num_nodes
            fileReader.Reader.ReadUInt64();//num_gauss_points
            if (RESULTS_FILE_VERSION_WITH_ENGINE_VERSION <= version)
            {
                fileReader.Reader.ReadDouble();//engine_version
            }

            //read in the gauss point data (for older versions this contains the failure points)
            fileReader.SeekToToken("GAUSS_POINT_DATA");
            // Failures from any earlier read are cleared, so the solids file of this stage is
            // their only source.
            this._elementFailures.Clear();
            // Each record holds an element number, a failure point as three doubles and a 64-bit
            // failure bit field, read in that order until the section ends.
            while (!fileReader.IsEndOfSection())
            {
                UInt64 elementNumber = fileReader.Reader.ReadUInt64();
                Point3D failurePoint = new Point3D();
                failurePoint.X = fileReader.Reader.ReadDouble();
                failurePoint.Y = fileReader.Reader.ReadDouble();
                failurePoint.Z = fileReader.Reader.ReadDouble();
                UInt64 failureBitField = fileReader.Reader.ReadUInt64();

                // Positions 1 to 3 and 5 to 7, as tested by IsFailureElement, become anisotropic
                // entries. The index argument is i - 1 or i - 5, giving 0 to 2; the first group is
                // passed model type 1 and the second 2. Example: only position 6 matching adds one
                // entry built from (1, 0, Vector3D.AxisZ, 2).
                List<AnisotropicInfo> anisotropicFailures = new List<AnisotropicInfo>();
                for (int i = 1; i <= 3; ++i)
                {
                    if (ResultsSolidsMetaData.IsFailureElement(failureBitField, i))
                    {
                        AnisotropicInfo aniInfo = new AnisotropicInfo((UInt64)i - 1, 0, Vector3D.AxisZ, 1);
                        anisotropicFailures.Add(aniInfo);
                    }
                }
                for (int i = 5; i <= 7; ++i)
                {
                    if (ResultsSolidsMetaData.IsFailureElement(failureBitField, i))
                    {
                        AnisotropicInfo aniInfo = new AnisotropicInfo((UInt64)i - 5, 0, Vector3D.AxisZ, 2);
                        anisotropicFailures.Add(aniInfo);
                    }
                }
                // The raw bit field is stored with the point, so ComputeNodeMaterialFailures
                // counts the record as a failure if the field is non-zero, even when no tested
                // position matched.
                this.UpdateElementFailures(elementNumber, failurePoint, failureBitField, anisotropicFailures);
            }
            //if there are directional failures in the results, read them in now
            fileReader.SeekToToken("GAUSS_POINT_DATA_Anisotropic_Failure_Condensed");
            while (!fileReader.IsEndOfSection())
            {
                UInt64 elementNumber = fileReader.Reader.ReadUInt64();
                UInt64 numIntPoints = fileReader.Reader.ReadUInt64();
                Point3D failurePoint = new Point3D();
                failurePoint.X = fileReader.Reader.ReadDouble();
                failurePoint.Y = fileReader.Reader.ReadDouble();
                failurePoint.Z = fileReader.Reader.ReadDouble();

                List<AnisotropicInfo> anisotropicFailures = new List<AnisotropicInfo>();

                // The inner loop consumes exactly numIntPoints records. A count that does not
                // match the file would shift every later read in this section.
                for (UInt64 i = 0; i < numIntPoints; ++i)
                {
                    UInt64 pointIndex = fileReader.Reader.ReadUInt64();
                    UInt64 FailureTypes = fileReader.Reader.ReadUInt64();

                    Vector3D dipDirection = new Vector3D();
                    dipDirection.X = fileReader.Reader.ReadDouble();
                    dipDirection.Y = fileReader.Reader.ReadDouble();
                    dipDirection.Z = fileReader.Reader.ReadDouble();

                    // The model type is a 32-bit integer, unlike the 64-bit fields around it, so
                    // the read width must match the writer.
                    int modelType = fileReader.Reader.ReadInt32();
                    anisotropicFailures.Add(new AnisotropicInfo(pointIndex, FailureTypes, dipDirection, modelType));
                }
                // Passing 0 as the bit field means these records count as failures only when they
                // carry at least one anisotropic entry. A record at the same point as an earlier
                // entry replaces that entry's anisotropic list but keeps its bit field.
                this.UpdateElementFailures(elementNumber, failurePoint, 0, anisotropicFailures);
            }
            // The solids file is closed before any section data is loaded.
            // ensureSolidResultsAvailableForStage opens it again for each call.
            fileReader.Close();

            // Set before the ensure loop, because ComputeMinMaxValue gives no statistics to solids
            // types until this flag is true.
            this.SolidFileRead = true;

            //make sure the specified result types are available for the Results
            if (!automating)
            {
                foreach (ulong d in solidTypes)
                {
                    // Groundwater-dependent types are skipped here. readGroundwaterResults handles
                    // them once GWFileRead is set, so their statistics are not attempted too
                    // early.
                    if (!this.SolidsResultsMetaData.getSolidTypeRequiresGroundwaterData(d))
                    {
                        // The newly read types reported by each call are merged into the caller's
                        // set when one is supplied.
                        this.ensureSolidResultsAvailableForStage(d, out var newTypes);
                        if (newlyReadTypes != null)
                        {
                            foreach (ResultsSolidsMetaData.SOLID_DATA_TYPES nt in newTypes)
                            {
                                newlyReadTypes.Add(nt);
                            }
                        }
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Stores the failure point for an element and its failure info.
        /// If the element already has an entry at the same failure point its anisotropic info is replaced,
        /// otherwise a new entry is appended.
        /// </summary>
        private void UpdateElementFailures(UInt64 failElement, Point3D failPoint, UInt64 oldFileFailureFlag, List<AnisotropicInfo> anisotropicInfos)
        {
            // An existing entry is matched with the Point3D == operator. On a match only its
            // anisotropic list is replaced and the method returns; otherwise a new entry is added
            // with the given bit field.
            List<SolidResultInfo> gpsInEle;
            if (!this._elementFailures.TryGetValue(failElement, out gpsInEle))
            {
                gpsInEle = new List<SolidResultInfo>();
                this._elementFailures.Add(failElement, gpsInEle);
            }
            else
            {
                for (int fE = 0; fE < gpsInEle.Count; ++fE)
                {
                    // Null slots in the list are skipped during matching.
                    if ((gpsInEle[fE] != null) && (gpsInEle[fE].FailurePoint == failPoint))
                    {
                        gpsInEle[fE].AnisotropicInfos = anisotropicInfos;
                        return;
                    }
                }
            }
            //if we failed to find anything append
            gpsInEle.Add(new SolidResultInfo(failPoint, oldFileFailureFlag, anisotropicInfos));

        }

        /// <summary>
        /// Loads any file sections a data type still needs, then recomputes dependent derived and
        /// user types and their statistics. The out set lists the enum types that were missing or
        /// read. Returns false only when storage is not initialised or the misc file cannot be
        /// opened; missing sections are filled with MaxValue instead of failing.
        /// </summary>
        public bool ensureSolidResultsAvailableForStage(ulong dataType, out HashSet<ResultsSolidsMetaData.SOLID_DATA_TYPES> newlyReadTypes)
        {
            // The out set is assigned first, so callers get an empty set even on an early return.
            newlyReadTypes = new HashSet<ResultsSolidsMetaData.SOLID_DATA_TYPES>();
            if (!this.HasInitializedSolidStorage)
            {
                return false;
            }

            // All three names come from the same base name, stage and SRF, so the misc, solids and
            // groundwater files of one stage are used together.
            String miscFilename = getResultsMiscFilename(this.OtherMaterialResults.Cache.BaseFileName, this.OtherMaterialResults.CurrentStage, this.OtherMaterialResults.CurrentSRF, OtherMaterialResults.Cache.Project, OtherMaterialResults.Cache.SRFValueToIndex);
            String solidsFilename = ResultsSolidsMetaData.getResultsSolidsFilename(this.OtherMaterialResults.Cache.BaseFileName, this.OtherMaterialResults.CurrentStage, this.OtherMaterialResults.CurrentSRF, OtherMaterialResults.Cache.Project, OtherMaterialResults.Cache.SRFValueToIndex);
            String gwFilename = ResultsSolidsMetaData.getResultsGroundwaterFilename(this.OtherMaterialResults.Cache.BaseFileName, this.OtherMaterialResults.CurrentStage, this.OtherMaterialResults.CurrentSRF, OtherMaterialResults.Cache.Project, OtherMaterialResults.Cache.SRFValueToIndex);


            //open the misc file and seek to the main miscellaneous results
            TokenFileReader miscFileReader = new TokenFileReader();
            if (!miscFileReader.Open(miscFilename))
            {
                return false;
            }
            // The misc file is used as a gate: if it cannot be opened, nothing is loaded. Only its
            // leading version double is read before it is closed.
            miscFileReader.SeekToToken("HEADER");
            double miscFileVersion = miscFileReader.Reader.ReadDouble();
            miscFileReader.Close();

            //we must determine which data types are necessary to get this datatype
            HashSet<ResultsSolidsMetaData.SOLID_DATA_TYPES> requiredDataTypes = this.SolidsResultsMetaData.getSolidTypeRequiredDataTypes(dataType, true);
            //now determine which data types have not been read
            HashSet<ResultsSolidsMetaData.SOLID_DATA_TYPES> requiredDataTypesNotRead = new HashSet<ResultsSolidsMetaData.SOLID_DATA_TYPES>();
            // The ulong form of each enum is checked, because _dataTypesRead also holds user data
            // IDs.
            foreach (ResultsSolidsMetaData.SOLID_DATA_TYPES type in requiredDataTypes)
            {
                if (!this._dataTypesRead.Contains((UInt64)type))
                {
                    requiredDataTypesNotRead.Add(type);
                }
            }

            //determine which sections need to be read in order to get all of the data types not read
            HashSet<ResultsSolidsForStage.SolidFileSections> sectionsNeedToBeRead = getSolidTypesRequiredResultsFileSections(requiredDataTypesNotRead);

            //we need to make sure that we update the number of data types read, so add them to the caller's newly read set.
            foreach (ResultsSolidsMetaData.SOLID_DATA_TYPES type in requiredDataTypesNotRead)
            {
                // Missing types are reported even if their section later fails to load, so the
                // caller sees every type that was attempted.
                newlyReadTypes.Add(type);
            }


            //create some variables that we only want to create once
            bool hadTotalStressSection = false;
            // Width of one node-material block. The section cases below add a fixed slot offset
            // inside each block.
            int solidWideNumberResultsPerStressSection = ResultsForStage.NUM_ELEMENT_NODE_RESULTS;
            double[] sectionReferenceData_Displacement = null;
            int numNodesData_Displacement = 0;
            // Filled only when the pore pressure section is loaded. It holds the reference stage's
            // pore pressure per node for the excess computation; its count can be smaller than the
            // current mesh node count.
            double[] sectionReferenceData_PWP = null;
            int numNodesData_PWP = 0;

            bool retVal = true;

            //if total stresses are requested but not in the file, read the stress and pore pressure so they can be computed
            if (ResultsSolidsMetaData.isATotalStressType(dataType) && !this.doesStressResultsFileContainTotalStress(solidsFilename))
            {
                // When a total stress is requested and the solids file has no TOTAL_STRESS
                // section, effective stress and pore pressure are loaded so ComputeTotalStresses
                // can add them.
                sectionsNeedToBeRead.Add(SolidFileSections.STRESS);
                sectionsNeedToBeRead.Add(SolidFileSections.PORE_WATER_PRESSURE);
            }

            //the excess pore pressure is taken relative to the reference stage
            if (sectionsNeedToBeRead.Contains(SolidFileSections.PORE_WATER_PRESSURE))
            {
                // The reference is the nearest stage at or before the current one that is not
                // transient groundwater, and not dynamic when dynamics are on.
                LORRAVIA.Stage refStage = this.getPWPExcessReferenceStage();
                // With no qualifying stage before the first, no reference data is loaded and
                // excess pore pressure equals total pore pressure.
                if (refStage != RS3Stage.BEFORE_FIRST)
                {
                    sectionReferenceData_PWP = this.getPWPExcessReferenceValues(refStage, out numNodesData_PWP);
                }
            }

            //set up a token reader for reading section data
            TokenFileReader solidsFileReader = new TokenFileReader();
            // Both files are opened once for all sections. Each section picks the reader for its
            // file, and an open failure is handled per section by the MaxValue fallback.
            bool solidsOpenSuccess = solidsFileReader.Open(solidsFilename);
            var groundwaterFileReader = new TokenFileReader();
            bool groundwaterOpenSuccess = groundwaterFileReader.Open(gwFilename);

            //seek to each section and read the data types we want from it
            //NOTE THAT THIS READ ASSUMES THAT THE DATA TYPES ARE WRITTEN OUT IN ORDER!!!
            foreach (ResultsSolidsForStage.SolidFileSections section in sectionsNeedToBeRead)
            {
                TokenFileReader sectionFileReader;
                bool sectionFileOpenSuccess;
                // Pore pressure, discharge velocity, degree of saturation and hydraulic gradient
                // are in the groundwater file. Every other section is in the solids file.
                if (getIsGroundwaterResultsFileSection(section))
                {
                    sectionFileReader = groundwaterFileReader;
                    sectionFileOpenSuccess = groundwaterOpenSuccess;
                }
                else
                {
                    sectionFileReader = solidsFileReader;
                    sectionFileOpenSuccess = solidsOpenSuccess;
                }

                bool seekToSectionSuccess = false;
                if (sectionFileOpenSuccess)
                {
                    // The token name is taken from SOLID_FILE_SECTION_NAMES by the enum value, so
                    // that array must keep the SolidFileSections order.
                    seekToSectionSuccess = sectionFileReader.SeekToToken(SOLID_FILE_SECTION_NAMES[(int)section]);
                }

                // Each case reads its values in file order into fixed slots. If the file did not
                // open or the token was not found, it writes MaxValue into the same slots, so
                // values from an earlier stage or read are not left behind.
                switch (section)
                {
                    case ResultsSolidsForStage.SolidFileSections.DISPLACEMENT:
                        if (sectionFileOpenSuccess && seekToSectionSuccess)
                        {
                            // Displacement holds three doubles for every mesh node, stored in
                            // slots 0, 1 and 2 of that node's block. Example: node 4's X goes to 4
                            // * NUM_POINT_RESULTS, its Z to 4 * NUM_POINT_RESULTS + 2.
                            for (ulong nodeIndex = 0; nodeIndex < this.OtherMaterialResults.TotalNumNodes; ++nodeIndex)
                            {
                                //read in the nodal results
                                ulong offsetX = nodeIndex * ResultsForStage.NUM_POINT_RESULTS + 0;
                                ulong offsetY = nodeIndex * ResultsForStage.NUM_POINT_RESULTS + 1;
                                ulong offsetZ = nodeIndex * ResultsForStage.NUM_POINT_RESULTS + 2;
                                double dX = sectionFileReader.Reader.ReadDouble();
                                double dY = sectionFileReader.Reader.ReadDouble();
                                double dZ = sectionFileReader.Reader.ReadDouble();
                                // Values are stored as read; any reference displacement is
                                // subtracted right after.
                                this._nodeResults[offsetX] = dX;
                                this._nodeResults[offsetY] = dY;
                                this._nodeResults[offsetZ] = dZ;

                                //copy section_reference_data into node results to get displacement from base
                                if (sectionReferenceData_Displacement != null && nodeIndex < (ulong)numNodesData_Displacement)
                                {
                                    this._nodeResults[offsetX] = this._nodeResults[offsetX] - sectionReferenceData_Displacement[nodeIndex * 3];
                                    this._nodeResults[offsetY] = this._nodeResults[offsetY] - sectionReferenceData_Displacement[nodeIndex * 3 + 1];
                                    this._nodeResults[offsetZ] = this._nodeResults[offsetZ] - sectionReferenceData_Displacement[nodeIndex * 3 + 2];
                                }
                            }

                            // Only the three components are reported. DISPLACEMENT_TOTAL is
                            // derived later in the second pass if it was among the required types.
                            newlyReadTypes.Add(ResultsSolidsMetaData.SOLID_DATA_TYPES.X_DISP);
                            newlyReadTypes.Add(ResultsSolidsMetaData.SOLID_DATA_TYPES.Y_DISP);
                            newlyReadTypes.Add(ResultsSolidsMetaData.SOLID_DATA_TYPES.Z_DISP);
                        }
                        else
                        {
                            //if the file read failed or the Section wasn't present at read time we default to setting the data to max.
                            for (ulong nodeIndex = 0; nodeIndex < this.OtherMaterialResults.TotalNumNodes; ++nodeIndex)
                            {
                                // Every mesh node gets MaxValue in its three displacement slots,
                                // so any magnitude derived from them also becomes MaxValue.
                                ulong offsetX = nodeIndex * ResultsForStage.NUM_POINT_RESULTS + 0;
                                ulong offsetY = nodeIndex * ResultsForStage.NUM_POINT_RESULTS + 1;
                                ulong offsetZ = nodeIndex * ResultsForStage.NUM_POINT_RESULTS + 2;
                                this._nodeResults[offsetX] = double.MaxValue;
                                this._nodeResults[offsetY] = double.MaxValue;
                                this._nodeResults[offsetZ] = double.MaxValue;
                            }
                        }
                        break;
                    case ResultsSolidsForStage.SolidFileSections.PORE_WATER_PRESSURE:
                        if (sectionFileOpenSuccess && seekToSectionSuccess)
                        {
                            // Each node has one double. Slot 4 keeps the value as read (total pore
                            // pressure) and slot 3 keeps that value minus the reference stage's
                            // value (excess). Example: 120 read with a reference of 80 stores 40
                            // and 120. Nodes beyond the reference count keep excess equal to
                            // total.
                            for (ulong nodeIndex = 0; nodeIndex < this.OtherMaterialResults.TotalNumNodes; ++nodeIndex)
                            {
                                //read in the nodal results
                                double dPWP = sectionFileReader.Reader.ReadDouble();
                                double dTotPWP = dPWP;
                                if (sectionReferenceData_PWP != null && nodeIndex < (ulong)numNodesData_PWP)
                                {
                                    dPWP = dPWP - sectionReferenceData_PWP[nodeIndex];
                                }
                                this._nodeResults[nodeIndex * ResultsForStage.NUM_POINT_RESULTS + 3] = dPWP;
                                this._nodeResults[nodeIndex * ResultsForStage.NUM_POINT_RESULTS + 4] = dTotPWP;
                            }

                            // Both pore pressure types are reported, so PWP_EXCESS becomes
                            // available whenever the pore pressure section is loaded for
                            // PWP_TOTAL.
                            newlyReadTypes.Add(ResultsSolidsMetaData.SOLID_DATA_TYPES.PWP_EXCESS);
                            newlyReadTypes.Add(ResultsSolidsMetaData.SOLID_DATA_TYPES.PWP_TOTAL);
                        }
                        else
                        {
                            //if the file read failed or the Section wasn't present at read time we default to setting the data to max.
                            for (ulong nodeIndex = 0; nodeIndex < this.OtherMaterialResults.TotalNumNodes; ++nodeIndex)
                            {
                                // On failure both pore pressure slots of every node are set to
                                // MaxValue.
                                this._nodeResults[nodeIndex * ResultsForStage.NUM_POINT_RESULTS + 3] = double.MaxValue;
                                this._nodeResults[nodeIndex * ResultsForStage.NUM_POINT_RESULTS + 4] = double.MaxValue;
                            }
                        }
                        break;
                    case ResultsSolidsForStage.SolidFileSections.DISCHARGE_VELOCITY:
                        if (sectionFileOpenSuccess && seekToSectionSuccess)
                        {
                            // Node-material sections supply values for the pairs in the
                            // enumeration order of _nodeMaterialIndices. That order must match the
                            // order in which the file lists the pairs.
                            foreach (KeyValuePair<NodeMaterialKey, int> p in this._nodeMaterialIndices)
                            {
                                // Discharge velocity fills slots 0 to 2 of each node-material
                                // block with three doubles per pair.
                                int offsetX = p.Value * solidWideNumberResultsPerStressSection + 0;
                                int offsetY = p.Value * solidWideNumberResultsPerStressSection + 1;
                                int offsetZ = p.Value * solidWideNumberResultsPerStressSection + 2;
                                this._nodeMaterialResults[offsetX] = sectionFileReader.Reader.ReadDouble();
                                this._nodeMaterialResults[offsetY] = sectionFileReader.Reader.ReadDouble();
                                this._nodeMaterialResults[offsetZ] = sectionFileReader.Reader.ReadDouble();
                            }

                            // These three types are reported as read, and FLUX_TOTAL later reads
                            // the same three types to build its magnitude.
                            newlyReadTypes.Add(ResultsSolidsMetaData.SOLID_DATA_TYPES.TOTAL_NODE_TYPES);
                            newlyReadTypes.Add(ResultsSolidsMetaData.SOLID_DATA_TYPES.Y_FLUX);
                            newlyReadTypes.Add(ResultsSolidsMetaData.SOLID_DATA_TYPES.Z_FLUX);
                        }
                        else
                        {
                            //if the file read failed or the Section wasn't present at read time we default to setting the data to max.
                            foreach (KeyValuePair<NodeMaterialKey, int> p in this._nodeMaterialIndices)
                            {
                                int offsetX = p.Value * solidWideNumberResultsPerStressSection + 0;
                                int offsetY = p.Value * solidWideNumberResultsPerStressSection + 1;
                                int offsetZ = p.Value * solidWideNumberResultsPerStressSection + 2;
                                // On failure the three discharge slots of every pair are set to
                                // MaxValue, and FLUX_TOTAL then also becomes MaxValue.
                                this._nodeMaterialResults[offsetX] = double.MaxValue;
                                this._nodeMaterialResults[offsetY] = double.MaxValue;
                                this._nodeMaterialResults[offsetZ] = double.MaxValue;
                            }
                        }
                        break;
                    case ResultsSolidsForStage.SolidFileSections.HYDRAULIC_GRADIENT:
                        if (sectionFileOpenSuccess && seekToSectionSuccess)
                        {
                            foreach (KeyValuePair<NodeMaterialKey, int> p in this._nodeMaterialIndices)
                            {
                                // Hydraulic gradient fills slots 3 to 5 of each block with three
                                // doubles per pair.
                                int offsetX = p.Value * solidWideNumberResultsPerStressSection + 3;
                                int offsetY = p.Value * solidWideNumberResultsPerStressSection + 4;
                                int offsetZ = p.Value * solidWideNumberResultsPerStressSection + 5;
                                this._nodeMaterialResults[offsetX] = sectionFileReader.Reader.ReadDouble();
                                this._nodeMaterialResults[offsetY] = sectionFileReader.Reader.ReadDouble();
                                this._nodeMaterialResults[offsetZ] = sectionFileReader.Reader.ReadDouble();
                            }

                            // GRAD_TOTAL reads these three types to build its magnitude.
                            newlyReadTypes.Add(ResultsSolidsMetaData.SOLID_DATA_TYPES.X_GRAD);
                            newlyReadTypes.Add(ResultsSolidsMetaData.SOLID_DATA_TYPES.Y_GRAD);
                            newlyReadTypes.Add(ResultsSolidsMetaData.SOLID_DATA_TYPES.Z_GRAD);
                        }
                        else
                        {
                            //if the file read failed or the Section wasn't present at read time we default to setting the data to max.
                            foreach (KeyValuePair<NodeMaterialKey, int> p in this._nodeMaterialIndices)
                            {
                                int offsetX = p.Value * solidWideNumberResultsPerStressSection + 3;
                                int offsetY = p.Value * solidWideNumberResultsPerStressSection + 4;
                                int offsetZ = p.Value * solidWideNumberResultsPerStressSection + 5;
                                this._nodeMaterialResults[offsetX] = double.MaxValue;
                                this._nodeMaterialResults[offsetY] = double.MaxValue;
                                this._nodeMaterialResults[offsetZ] = double.MaxValue;
                            }
                        }
                        break;
                    case ResultsSolidsForStage.SolidFileSections.DEGREE_OF_SATURATION:
                        if (sectionFileOpenSuccess && seekToSectionSuccess)
                        {
                            foreach (KeyValuePair<NodeMaterialKey, int> p in this._nodeMaterialIndices)
                            {
                                // Degree of saturation is one double per pair, stored in slot 6.
                                int offset = p.Value * solidWideNumberResultsPerStressSection + 6;
                                this._nodeMaterialResults[offset] = sectionFileReader.Reader.ReadDouble();
                            }

                            newlyReadTypes.Add(ResultsSolidsMetaData.SOLID_DATA_TYPES.SATURATION_DEGREE);
                        }
                        else
                        {
                            //if the file read failed or the Section wasn't present at read time we default to setting the data to max.
                            foreach (KeyValuePair<NodeMaterialKey, int> p in this._nodeMaterialIndices)
                            {
                                int offset = p.Value * solidWideNumberResultsPerStressSection + 6;
                                this._nodeMaterialResults[offset] = double.MaxValue;
                            }
                        }
                        break;
                    case ResultsSolidsForStage.SolidFileSections.STRESS:
                        if (sectionFileOpenSuccess && seekToSectionSuccess)
                        {
                            // Eleven stress values per pair are spread over the block: the first
                            // three go to slots 24 to 26, the next six to slots 7 to 12 in the
                            // order 7, 10, 12, 11, 9, 8, and the last two to 27 and 28. This write
                            // order must match the order of values in the section.
                            foreach (KeyValuePair<NodeMaterialKey, int> p in this._nodeMaterialIndices)
                            {
                                this._nodeMaterialResults[p.Value * solidWideNumberResultsPerStressSection + 24] = sectionFileReader.Reader.ReadDouble();
                                this._nodeMaterialResults[p.Value * solidWideNumberResultsPerStressSection + 25] = sectionFileReader.Reader.ReadDouble();
                                this._nodeMaterialResults[p.Value * solidWideNumberResultsPerStressSection + 26] = sectionFileReader.Reader.ReadDouble();
                                this._nodeMaterialResults[p.Value * solidWideNumberResultsPerStressSection + 7] = sectionFileReader.Reader.ReadDouble();
                                this._nodeMaterialResults[p.Value * solidWideNumberResultsPerStressSection + 10] = sectionFileReader.Reader.ReadDouble();
                                this._nodeMaterialResults[p.Value * solidWideNumberResultsPerStressSection + 12] = sectionFileReader.Reader.ReadDouble();
                                this._nodeMaterialResults[p.Value * solidWideNumberResultsPerStressSection + 11] = sectionFileReader.Reader.ReadDouble();
                                this._nodeMaterialResults[p.Value * solidWideNumberResultsPerStressSection + 9] = sectionFileReader.Reader.ReadDouble();
                                this._nodeMaterialResults[p.Value * solidWideNumberResultsPerStressSection + 8] = sectionFileReader.Reader.ReadDouble();
                                this._nodeMaterialResults[p.Value * solidWideNumberResultsPerStressSection + 27] = sectionFileReader.Reader.ReadDouble();
                                this._nodeMaterialResults[p.Value * solidWideNumberResultsPerStressSection + 28] = sectionFileReader.Reader.ReadDouble();
                            }

                            // All eleven effective stress types are reported together.
                            // ComputeTotalStresses checks only STRESS_P_MAJOR before it reads the
                            // whole group.
                            newlyReadTypes.Add(ResultsSolidsMetaData.SOLID_DATA_TYPES.STRESS_P_MAJOR);
                            newlyReadTypes.Add(ResultsSolidsMetaData.SOLID_DATA_TYPES.STRESS_P_MEAN);
                            newlyReadTypes.Add(ResultsSolidsMetaData.SOLID_DATA_TYPES.STRESS_P_MINOR);
                            newlyReadTypes.Add(ResultsSolidsMetaData.SOLID_DATA_TYPES.SIGMA_XX);
                            newlyReadTypes.Add(ResultsSolidsMetaData.SOLID_DATA_TYPES.SIGMA_YY);
                            newlyReadTypes.Add(ResultsSolidsMetaData.SOLID_DATA_TYPES.SIGMA_ZZ);
                            newlyReadTypes.Add(ResultsSolidsMetaData.SOLID_DATA_TYPES.SIGMA_YZ);
                            newlyReadTypes.Add(ResultsSolidsMetaData.SOLID_DATA_TYPES.SIGMA_XZ);
                            newlyReadTypes.Add(ResultsSolidsMetaData.SOLID_DATA_TYPES.SIGMA_XY);
                            newlyReadTypes.Add(ResultsSolidsMetaData.SOLID_DATA_TYPES.STRESS_MEAN);
                            newlyReadTypes.Add(ResultsSolidsMetaData.SOLID_DATA_TYPES.STRESS_DEVIATORIC);
                        }
                        else
                        {
                            //if the file read failed or the Section wasn't present at read time we default to setting the data to max.
                            foreach (KeyValuePair<NodeMaterialKey, int> p in this._nodeMaterialIndices)
                            {
                                // On failure the same eleven slots are set to MaxValue, so any
                                // total stress derived from them is also missing.
                                this._nodeMaterialResults[p.Value * solidWideNumberResultsPerStressSection + 24] = double.MaxValue;
                                this._nodeMaterialResults[p.Value * solidWideNumberResultsPerStressSection + 25] = double.MaxValue;
                                this._nodeMaterialResults[p.Value * solidWideNumberResultsPerStressSection + 26] = double.MaxValue;
                                this._nodeMaterialResults[p.Value * solidWideNumberResultsPerStressSection + 7] = double.MaxValue;
                                this._nodeMaterialResults[p.Value * solidWideNumberResultsPerStressSection + 10] = double.MaxValue;
                                this._nodeMaterialResults[p.Value * solidWideNumberResultsPerStressSection + 12] = double.MaxValue;
                                this._nodeMaterialResults[p.Value * solidWideNumberResultsPerStressSection + 11] = double.MaxValue;
                                this._nodeMaterialResults[p.Value * solidWideNumberResultsPerStressSection + 9] = double.MaxValue;
                                this._nodeMaterialResults[p.Value * solidWideNumberResultsPerStressSection + 8] = double.MaxValue;
                                this._nodeMaterialResults[p.Value * solidWideNumberResultsPerStressSection + 27] = double.MaxValue;
                                this._nodeMaterialResults[p.Value * solidWideNumberResultsPerStressSection + 28] = double.MaxValue;
                            }
                        }
                        break;
                    case ResultsSolidsForStage.SolidFileSections.TOTAL_STRESS:
                        if (sectionFileOpenSuccess && seekToSectionSuccess)
                        {
                            // Engine total stresses fill slots 29 to 39 in file order, one
                            // contiguous run of eleven doubles per pair.
                            foreach (KeyValuePair<NodeMaterialKey, int> p in this._nodeMaterialIndices)
                            {
                                this._nodeMaterialResults[p.Value * solidWideNumberResultsPerStressSection + 29] = sectionFileReader.Reader.ReadDouble();
                                this._nodeMaterialResults[p.Value * solidWideNumberResultsPerStressSection + 30] = sectionFileReader.Reader.ReadDouble();
                                this._nodeMaterialResults[p.Value * solidWideNumberResultsPerStressSection + 31] = sectionFileReader.Reader.ReadDouble();
                                this._nodeMaterialResults[p.Value * solidWideNumberResultsPerStressSection + 32] = sectionFileReader.Reader.ReadDouble();
                                this._nodeMaterialResults[p.Value * solidWideNumberResultsPerStressSection + 33] = sectionFileReader.Reader.ReadDouble();
                                this._nodeMaterialResults[p.Value * solidWideNumberResultsPerStressSection + 34] = sectionFileReader.Reader.ReadDouble();
                                this._nodeMaterialResults[p.Value * solidWideNumberResultsPerStressSection + 35] = sectionFileReader.Reader.ReadDouble();
                                this._nodeMaterialResults[p.Value * solidWideNumberResultsPerStressSection + 36] = sectionFileReader.Reader.ReadDouble();
                                this._nodeMaterialResults[p.Value * solidWideNumberResultsPerStressSection + 37] = sectionFileReader.Reader.ReadDouble();
                                this._nodeMaterialResults[p.Value * solidWideNumberResultsPerStressSection + 38] = sectionFileReader.Reader.ReadDouble();
                                this._nodeMaterialResults[p.Value * solidWideNumberResultsPerStressSection + 39] = sectionFileReader.Reader.ReadDouble();
                            }

                            newlyReadTypes.Add(ResultsSolidsMetaData.SOLID_DATA_TYPES.STRESS_P_MAJOR_TOTAL_FROM_ENGINE);
                            newlyReadTypes.Add(ResultsSolidsMetaData.SOLID_DATA_TYPES.STRESS_P_MEAN_TOTAL_FROM_ENGINE);
                            newlyReadTypes.Add(ResultsSolidsMetaData.SOLID_DATA_TYPES.STRESS_P_MINOR_TOTAL_FROM_ENGINE);
                            newlyReadTypes.Add(ResultsSolidsMetaData.SOLID_DATA_TYPES.SIGMA_XX_TOTAL_FROM_ENGINE);
                            newlyReadTypes.Add(ResultsSolidsMetaData.SOLID_DATA_TYPES.SIGMA_YY_TOTAL_FROM_ENGINE);
                            newlyReadTypes.Add(ResultsSolidsMetaData.SOLID_DATA_TYPES.SIGMA_ZZ_TOTAL_FROM_ENGINE);
                            newlyReadTypes.Add(ResultsSolidsMetaData.SOLID_DATA_TYPES.SIGMA_YZ_TOTAL_FROM_ENGINE);
                            newlyReadTypes.Add(ResultsSolidsMetaData.SOLID_DATA_TYPES.SIGMA_XZ_TOTAL_FROM_ENGINE);
                            newlyReadTypes.Add(ResultsSolidsMetaData.SOLID_DATA_TYPES.SIGMA_XY_TOTAL_FROM_ENGINE);
                            newlyReadTypes.Add(ResultsSolidsMetaData.SOLID_DATA_TYPES.STRESS_MEAN_TOTAL_FROM_ENGINE);
                            newlyReadTypes.Add(ResultsSolidsMetaData.SOLID_DATA_TYPES.STRESS_DEVIATORIC_TOTAL_FROM_ENGINE);
                        }
                        else
                        {
                            //the total stresses are computed later from the effective stresses and the pore pressure
                            hadTotalStressSection = true;
                        }
                        break;
                    case ResultsSolidsForStage.SolidFileSections.STRAIN:
                        if (sectionFileOpenSuccess && seekToSectionSuccess)
                        {
                            // Strain values go to slots 21 to 23 and then 13 to 20, in an order
                            // that mirrors the stress case. The write order must match the order
                            // of values in the section.
                            foreach (KeyValuePair<NodeMaterialKey, int> p in this._nodeMaterialIndices)
                            {
                                this._nodeMaterialResults[p.Value * solidWideNumberResultsPerStressSection + 21] = sectionFileReader.Reader.ReadDouble();
                                this._nodeMaterialResults[p.Value * solidWideNumberResultsPerStressSection + 22] = sectionFileReader.Reader.ReadDouble();
                                this._nodeMaterialResults[p.Value * solidWideNumberResultsPerStressSection + 23] = sectionFileReader.Reader.ReadDouble();
                                this._nodeMaterialResults[p.Value * solidWideNumberResultsPerStressSection + 13] = sectionFileReader.Reader.ReadDouble();
                                this._nodeMaterialResults[p.Value * solidWideNumberResultsPerStressSection + 16] = sectionFileReader.Reader.ReadDouble();
                                this._nodeMaterialResults[p.Value * solidWideNumberResultsPerStressSection + 18] = sectionFileReader.Reader.ReadDouble();
                                this._nodeMaterialResults[p.Value * solidWideNumberResultsPerStressSection + 17] = sectionFileReader.Reader.ReadDouble();
                                this._nodeMaterialResults[p.Value * solidWideNumberResultsPerStressSection + 15] = sectionFileReader.Reader.ReadDouble();
                                this._nodeMaterialResults[p.Value * solidWideNumberResultsPerStressSection + 14] = sectionFileReader.Reader.ReadDouble();
                                this._nodeMaterialResults[p.Value * solidWideNumberResultsPerStressSection + 19] = sectionFileReader.Reader.ReadDouble();
                                this._nodeMaterialResults[p.Value * solidWideNumberResultsPerStressSection + 20] = sectionFileReader.Reader.ReadDouble();
                            }

                            newlyReadTypes.Add(ResultsSolidsMetaData.SOLID_DATA_TYPES.STRAIN_P_MAJOR);
                            newlyReadTypes.Add(ResultsSolidsMetaData.SOLID_DATA_TYPES.STRAIN_P_MEAN);
                            newlyReadTypes.Add(ResultsSolidsMetaData.SOLID_DATA_TYPES.STRAIN_P_MINOR);
                            newlyReadTypes.Add(ResultsSolidsMetaData.SOLID_DATA_TYPES.STRAIN_XX);
                            newlyReadTypes.Add(ResultsSolidsMetaData.SOLID_DATA_TYPES.STRAIN_YY);
                            newlyReadTypes.Add(ResultsSolidsMetaData.SOLID_DATA_TYPES.STRAIN_ZZ);
                            newlyReadTypes.Add(ResultsSolidsMetaData.SOLID_DATA_TYPES.STRAIN_YZ);
                            newlyReadTypes.Add(ResultsSolidsMetaData.SOLID_DATA_TYPES.STRAIN_XZ);
                            newlyReadTypes.Add(ResultsSolidsMetaData.SOLID_DATA_TYPES.STRAIN_XY);
                            newlyReadTypes.Add(ResultsSolidsMetaData.SOLID_DATA_TYPES.STRAIN_VOLUMETRIC);
                            newlyReadTypes.Add(ResultsSolidsMetaData.SOLID_DATA_TYPES.STRAIN_SHEAR_MAX);
                        }
                        else
                        {
                            //if the file read failed or the Section wasn't present at read time we default to setting the data to max.
                            foreach (KeyValuePair<NodeMaterialKey, int> p in this._nodeMaterialIndices)
                            {
                                // On failure the eleven strain slots of every pair are set to
                                // MaxValue.
                                this._nodeMaterialResults[p.Value * solidWideNumberResultsPerStressSection + 21] = double.MaxValue;
                                this._nodeMaterialResults[p.Value * solidWideNumberResultsPerStressSection + 22] = double.MaxValue;
                                this._nodeMaterialResults[p.Value * solidWideNumberResultsPerStressSection + 23] = double.MaxValue;
                                this._nodeMaterialResults[p.Value * solidWideNumberResultsPerStressSection + 13] = double.MaxValue;
                                this._nodeMaterialResults[p.Value * solidWideNumberResultsPerStressSection + 16] = double.MaxValue;
                                this._nodeMaterialResults[p.Value * solidWideNumberResultsPerStressSection + 18] = double.MaxValue;
                                this._nodeMaterialResults[p.Value * solidWideNumberResultsPerStressSection + 17] = double.MaxValue;
                                this._nodeMaterialResults[p.Value * solidWideNumberResultsPerStressSection + 15] = double.MaxValue;
                                this._nodeMaterialResults[p.Value * solidWideNumberResultsPerStressSection + 14] = double.MaxValue;
                                this._nodeMaterialResults[p.Value * solidWideNumberResultsPerStressSection + 19] = double.MaxValue;
                                this._nodeMaterialResults[p.Value * solidWideNumberResultsPerStressSection + 20] = double.MaxValue;
                            }
                        }
                        break;
                    default:
                        break;
                }
            }

            //close the files that were open
            if (solidsOpenSuccess)
            {
                // Only readers that were opened are closed.
                solidsFileReader.Close();
            }

            if (groundwaterOpenSuccess)
            {
                groundwaterFileReader.Close();
            }

            //now go through and update the min and max values of the results
            foreach (ResultsSolidsMetaData.SOLID_DATA_TYPES r in newlyReadTypes)
            {
                // First pass: types stored directly from a file, those below
                // TOTAL_NONCOMPUTED_TYPES, get statistics. Derived types wait for the second pass
                // because they are computed from these values.
                if ((int)r < (int)ResultsSolidsMetaData.SOLID_DATA_TYPES.TOTAL_NONCOMPUTED_TYPES)
                {
                    ulong type = (UInt64)r;
                    // If the TOTAL_STRESS section could not be read, total stress types are
                    // skipped here. ComputeTotalStresses fills and registers them afterwards.
                    if (!ResultsSolidsMetaData.isATotalStressType(type) || !hadTotalStressSection)
                    {
                        // A type enters _dataTypesRead when its file flag allows statistics. A
                        // type whose slots were set to MaxValue still counts as read once its file
                        // flag is set.
                        if (this.ComputeMinMaxValue(type))
                        {
                            this._dataTypesRead.Add(type);
                        }
                    }
                }
            }

            // Failure fractions per dense node-material index. The map is filled only when
            // STRENGTH_FACTOR is among the new types, since only that case of
            // GetComputedDataTypeValue reads it.
            Dictionary<int, double> nodeMaterialFailures = new Dictionary<int, double>();
            if (newlyReadTypes.Contains(ResultsSolidsMetaData.SOLID_DATA_TYPES.STRENGTH_FACTOR))
            {
                this.ComputeNodeMaterialFailures(nodeMaterialFailures);
            }
            // Second pass: types at or above TOTAL_NONCOMPUTED_TYPES are computed from values
            // already in storage and then get statistics. Running this after the first pass means
            // their inputs are already registered as read.
            foreach (ResultsSolidsMetaData.SOLID_DATA_TYPES type in newlyReadTypes)
            {
                //don't compute element results
                if ((int)type >= (int)ResultsSolidsMetaData.SOLID_DATA_TYPES.TOTAL_NONCOMPUTED_TYPES)
                {
                    this.ComputeNonReadDataType(nodeMaterialFailures, (UInt64)type);
                    if (this.ComputeMinMaxValue((UInt64)type))
                    {
                        this._dataTypesRead.Add((UInt64)type);
                    }
                }
            }
            // Total stresses are derived only after both passes. ComputeTotalStresses reads the
            // effective stresses and PWP_TOTAL through accessors that return MaxValue for
            // unregistered types.
            if (hadTotalStressSection)
            {
                //the total stresses must be computed after the pore pressure components are computed.
                this.ComputeTotalStresses();
            }

            //now determine which user data sets can now be computed, we have to ensure that this is done after the primary
            //data sets are computed beacuse this function depends on this.
            HashSet<UInt64> userDataTypesRead = this.getNewlyReadUserDataTypes(newlyReadTypes);
            // User data types have IDs at or above TOTAL_DATA_TYPES. A user data
            // type that is requested directly is always recomputed, even when none of the types it
            // depends on were newly read.
            if ((UInt64)ResultsSolidsMetaData.SOLID_DATA_TYPES.TOTAL_DATA_TYPES <= dataType)
            {
                userDataTypesRead.Add(dataType);
            }
            // Each user formula chosen above is evaluated again over every element and node, and
            // its statistics are rebuilt.
            foreach (UInt64 type in userDataTypesRead)
            {
                this.ComputeNonReadDataType(nodeMaterialFailures, type);
                if (this.ComputeMinMaxValue(type))
                {
                    this._dataTypesRead.Add(type);
                }
            }
            // The result is the initial true on this path; a failed section changes the stored
            // values but not the return value.
            return retVal;
        }

        /// <summary>
        /// Walks back from the current stage past every transient-groundwater stage, and also past
        /// dynamic stages when the dynamic setting is on, and returns the first stage that is
        /// neither, or BEFORE_FIRST. Example: stage 1 steady, stages 2 and 3 transient, current
        /// stage 3 gives stage 1.
        /// </summary>
        private LORRAVIA.Stage getPWPExcessReferenceStage()
        {
            LORRAVIA.Stage refStage = this.OtherMaterialResults.CurrentStage;
            Func<LORRAVIA.Stage, bool> funcDynamicStage;
            if (this.OtherMaterialResults.Cache.Project.DynamicSetting.is_dynamic_on)
            {
                funcDynamicStage = (s) => (RS3Stage.GetGWMethod(s) == GWMethod.GW_TRANSIENT)
                                         || RS3Stage.IsStageDynamic(s);
            }
            else
            {
                funcDynamicStage = (s) => RS3Stage.GetGWMethod(s) == GWMethod.GW_TRANSIENT;
            }
            // The loop ends when a stage fails the test or when previous() yields BEFORE_FIRST.
            while (refStage != RS3Stage.BEFORE_FIRST && funcDynamicStage(refStage))
            {
                refStage = this.OtherMaterialResults.Cache.Project.previous(refStage);
            }
            return refStage;
        }

        /// <summary>
        /// Reads the reference stage's pore pressure per node, with no SRF, from that stage's
        /// groundwater file. numNodes is the fourth header value of the reference misc file, the
        /// one after the node and Gauss point counts.
        /// </summary>
        private double[] getPWPExcessReferenceValues(Stage refStage, out int numNodes)
        {
            double[] refData = null;
            numNodes = 0;

            // The reference files use SRFValue.SRFNONE, so the reference is taken from that
            // stage's files without an SRF value, whatever the current SRF is.
            var miscFilename = Results.getResultsMiscFilename(this.OtherMaterialResults.Cache.BaseFileName, refStage, SRFValue.SRFNONE, OtherMaterialResults.Cache.Project, OtherMaterialResults.Cache.SRFValueToIndex);
            var gwFilename = ResultsSolidsMetaData.getResultsGroundwaterFilename(this.OtherMaterialResults.Cache.BaseFileName, refStage, SRFValue.SRFNONE, OtherMaterialResults.Cache.Project, OtherMaterialResults.Cache.SRFValueToIndex);

            var miscFileReader = new TokenFileReader();
            miscFileReader.Open(miscFilename);
            miscFileReader.SeekToToken("HEADER");
            double version = miscFileReader.Reader.ReadDouble();
            miscFileReader.Reader.ReadUInt64();//num_nodes
            miscFileReader.Reader.ReadUInt64();//num_gauss_points
            UInt64 numNodesNF = miscFileReader.Reader.ReadUInt64();
            numNodes = (int)numNodesNF;
            miscFileReader.Close();
            // Files with a version below 1.06 give no reference array, so excess pore pressure
            // equals total pore pressure. numNodes is still set from the header.
            if (version < 1.06)
            {
                return refData;
            }

            var fileReader = new TokenFileReader();
            // If the groundwater file cannot be opened, refData stays null and the pore pressure
            // is used without a reference.
            if (fileReader.Open(gwFilename))
            {
                fileReader.SeekToToken(SOLID_FILE_SECTION_NAMES[(int)SolidFileSections.PORE_WATER_PRESSURE]); 
                refData = new double[numNodes];
                for (int i = 0; i < numNodes; i++)
                {
                    // For a version below 1.07, each node has an extra leading double that is
                    // skipped, so the second value of each pair is kept. Example: values 3.0 and
                    // 7.5 for a node store 7.5.
                    if (version < 1.07)
                    {
                        fileReader.Reader.ReadDouble();
                    }
                    refData[i] = fileReader.Reader.ReadDouble();
                }
                fileReader.Close();
            }
            return refData;
        }

        /// <summary>
        /// Recomputes statistics for every predefined type listed by the metadata and ignores each
        /// return value.
        /// </summary>
        private void ComputeAllMinMaxValues()
        {
            List<UInt64> solidDataTypes = this.SolidsResultsMetaData.getAllSolidDataTypes(true);
            foreach (UInt64 t in solidDataTypes)
            {
                this.ComputeMinMaxValue(t);
            }
        }

        /// <summary>
        /// Rebuilds the statistics of one data type from storage. Returns true when the file that
        /// the type depends on has been read, even if no value is valid. Values of plus or minus
        /// MaxValue are skipped, so num_data counts only real values.
        /// </summary>
        private bool ComputeMinMaxValue(UInt64 dataType)
        {
            bool retVal = false;  //return whether dataType was read

            //get the summary stats structure to store the statistics
            SummaryStatistics summStats;
            this._summaryStats.TryGetValue(dataType, out summStats);
            summStats.Reset();
            // With no valid values, max is left at double.MinValue after the reset.
            summStats.max = double.MinValue;

            bool typeHasGWData = ResultsSolidsMetaData.IsSolidTypeAGroundwaterDataType(dataType);
            // Groundwater types need GWFileRead and all others need SolidFileRead. Otherwise the
            // method returns false and the type is not marked as read.
            if ((SolidFileRead && !typeHasGWData) || (GWFileRead && typeHasGWData))
            {
                NumericalDataSet DataSet = new NumericalDataSet();
                // IDs below TOTAL_DATA_TYPES are predefined and are split by store: node, element
                // or node-material. Higher IDs are user data.
                if (dataType < (UInt64)ResultsSolidsMetaData.SOLID_DATA_TYPES.TOTAL_DATA_TYPES)
                {
                    //go through the nodal values
                    if (ResultsSolidsMetaData.IsSolidTypeANodeDataType(dataType))
                    {
                        // Only nodes that carry a material contribute, so nodes outside every
                        // material do not add zeros to the statistics.
                        DataSet.initialize_data(this._nodeIDs.Count);
                        for (int n = 0; n < this._nodeIDs.Count; ++n)
                        {
                            // Example: for node 7 and type 2 the value is at 7 * NUM_POINT_RESULTS
                            // + 2.
                            double result = this._nodeResults[this._nodeIDs[n] * ResultsForStage.NUM_POINT_RESULTS + dataType];
                            if (Math.Abs(result) != double.MaxValue)
                            {
                                DataSet.data_point = DataSet.data_point + result;
                            }
                        }
                    }
                    else if (SolidsResultsMetaData.IsSolidTypeAnElementDataType(dataType))
                    {
                        int numElements = this.OtherMaterialResults.Cache.Project.RS3ModelGraph.FEMeshNode.Msh.Elements.Count;
                        DataSet.initialize_data(numElements);
                        for (int n = 0; n < numElements; ++n)
                        {
                            // GetElementDataTypeIndexForSolidType maps the data type to its slot
                            // in each element's list.
                            double result = this._elementResults[n][ResultsSolidsMetaData.GetElementDataTypeIndexForSolidType(dataType)];
                            if (Math.Abs(result) != double.MaxValue)
                            {
                                DataSet.data_point = DataSet.data_point + result;
                            }
                        }
                    }
                    else
                    {
                        // Node-material values are gathered for every dense index.
                        DataSet.initialize_data(this._nodeMaterialIndices.Values.Count);
                        foreach (int index in this._nodeMaterialIndices.Values)
                        {
                            // The slot is the block index times the block width plus the type's
                            // offset past the point types. Example: index 2 and type
                            // NUM_POINT_RESULTS + 6 read slot 2 * NUM_ELEMENT_NODE_RESULTS + 6.
                            double result = this._nodeMaterialResults[(ulong)index * ResultsForStage.NUM_ELEMENT_NODE_RESULTS + (dataType - ResultsForStage.NUM_POINT_RESULTS)];
                            if (Math.Abs(result) != double.MaxValue)
                            {
                                DataSet.data_point = DataSet.data_point + result;
                            }
                        }
                    }

                }
                else //should be user data.
                {
                    // User data is looked up by ID. Every slot of every element is visited, and
                    // trailing unused slots still hold MaxValue and are skipped.
                    double[][] eleNodeData;
                    this._elementNodeUserResults.TryGetValue(dataType, out eleNodeData);
                    for (int nEle = 0; nEle < eleNodeData.Length; nEle++)
                    {
                        for (int nNode = 0; nNode < eleNodeData[nEle].Length; nNode++)
                        {
                            double result = eleNodeData[nEle][nNode];
                            if (Math.Abs(result) != double.MaxValue)
                            {
                                DataSet.data_point = DataSet.data_point + result;
                            }
                        }
                    }
                }

                // Mean, deviation, range, count and the raw data are copied in only when at least
                // one value was valid.
                if (0 < DataSet.num_data)
                {
                    //since we have data general stats for that results.
                    summStats.mean = DataSet.mean;
                    summStats.stdv = DataSet.std_dev;
                    summStats.min = DataSet.min;
                    summStats.max = DataSet.max;
                    summStats.num_data = DataSet.num_data;
                    DataSet.copy_data_to(ref summStats.data);
                }

                // True here means the type's source file was read, not that any value was valid.
                retVal = true;
            }

            return retVal;
        }



        /// <summary>
        /// This function computes the min/max values of the data types but with respect to a
        /// given second stage
        /// </summary>
        /// <param name="referenceResultsSolids"></param>
        /// <returns></returns>
        public Dictionary<UInt64, SummaryStatistics> getAllMinMaxValuesUsingReferenceStage(ResultsSolidsForStage referenceResultsSolids)
        {
            // Starts from an empty map, so every read type with at least one valid value gets
            // statistics relative to the reference stage.
            Dictionary<UInt64, SummaryStatistics> summaryStats = new Dictionary<UInt64, SummaryStatistics>();
            this.updateMissingMinMaxValuesUsingReferenceStage(summaryStats, referenceResultsSolids);
            return summaryStats;
        }

        /// <summary>
        /// Fills the statistics of this stage minus a reference stage for each read type that has
        /// no entry yet. Existing entries are left alone, so repeated calls only add types read
        /// since the last call. A missing or MaxValue reference value counts as zero.
        /// </summary>
        public void updateMissingMinMaxValuesUsingReferenceStage(Dictionary<UInt64, SummaryStatistics> referenceStageSolidSummaryStats, ResultsSolidsForStage referenceResultsSolids)
        {
            foreach (UInt64 type in this._dataTypesRead)
            {
                if (!referenceStageSolidSummaryStats.ContainsKey(type))
                {
                    // Each type starts from empty statistics, and the map gets an entry only if a
                    // valid value is found.
                    SummaryStatistics summStats = SummaryStatistics.getEmptyStats();
                    bool typeHasGWData = ResultsSolidsMetaData.IsSolidTypeAGroundwaterDataType(type);
                    if ((this.SolidFileRead && !typeHasGWData) || (this.GWFileRead && typeHasGWData))
                    {
                        NumericalDataSet dataSet = new NumericalDataSet();
                        if (type < (UInt64)ResultsSolidsMetaData.SOLID_DATA_TYPES.TOTAL_DATA_TYPES)
                        {
                            // go through the nodal values
                            if (ResultsSolidsMetaData.IsSolidTypeANodeDataType(type))
                            {
                                // Node types walk this stage's material-bearing nodes.
                                dataSet.initialize_data(this._nodeIDs.Count);
                                for (int n = 0; n < this._nodeIDs.Count; ++n)
                                {
                                    ulong nodeIndex = this._nodeIDs[n];
                                    double result = this._nodeResults[nodeIndex * ResultsForStage.NUM_POINT_RESULTS + type];
                                    if (Math.Abs(result) != double.MaxValue)
                                    {
                                        double refVal = double.MaxValue;
                                        // Nodes are matched by mesh node index through the
                                        // reference's _nodeIDToIndex. A node with no material in
                                        // the reference stage compares against zero. Example:
                                        // 0.015 here and no reference value gives 0.015.
                                        if (referenceResultsSolids._nodeIDToIndex.ContainsKey(nodeIndex))
                                        {
                                            refVal = referenceResultsSolids._nodeResults[nodeIndex * ResultsForStage.NUM_POINT_RESULTS + type];
                                        }
                                        if (Math.Abs(refVal) == double.MaxValue)
                                        {
                                            refVal = 0;
                                        }
                                        // Example: 0.015 here and 0.010 in the reference adds
                                        // 0.005 to the data set.
                                        dataSet.data_point = dataSet.data_point + (result - refVal);
                                    }
                                }
                            }
                            else if (SolidsResultsMetaData.IsSolidTypeAnElementDataType(type))
                            {
                                var numElements = this.OtherMaterialResults.Cache.Project.RS3ModelGraph.FEMeshNode.Msh.Elements.Count;
                                dataSet.initialize_data(numElements);
                                for (int n = 0; n < numElements; ++n)
                                {
                                    // Elements are matched by position in both element lists.
                                    double result = this._elementResults[n][ResultsSolidsMetaData.GetElementDataTypeIndexForSolidType(type)];
                                    if (Math.Abs(result) != double.MaxValue)
                                    {
                                        double refVal = referenceResultsSolids._elementResults[n][ResultsSolidsMetaData.GetElementDataTypeIndexForSolidType(type)];
                                        if (Math.Abs(refVal) == double.MaxValue)
                                        {
                                            refVal = 0;
                                        }
                                        dataSet.data_point = dataSet.data_point + (result - refVal);
                                    }
                                }
                            }
                            else
                            {
                                //go through the node material values
                                dataSet.initialize_data(this._nodeMaterialIndices.Count);
                                foreach (KeyValuePair<NodeMaterialKey, int> p in this._nodeMaterialIndices)
                                {
                                    double result = this._nodeMaterialResults[(ulong)p.Value * ResultsForStage.NUM_ELEMENT_NODE_RESULTS + (type - ResultsForStage.NUM_POINT_RESULTS)];
                                    if (Math.Abs(result) != double.MaxValue)
                                    {
                                        double refVal = double.MaxValue;
                                        int refIndex;
                                        // Pairs are matched by key instead of dense index, because
                                        // the same node and material can have different indices in
                                        // the two stages.
                                        if (referenceResultsSolids._nodeMaterialIndices.TryGetValue(p.Key, out refIndex))
                                        {
                                            refVal = referenceResultsSolids._nodeMaterialResults[(ulong)refIndex * ResultsForStage.NUM_ELEMENT_NODE_RESULTS + (type - ResultsForStage.NUM_POINT_RESULTS)];
                                        }
                                        if (Math.Abs(refVal) == double.MaxValue)
                                        {
                                            refVal = 0;
                                        }
                                        dataSet.data_point = dataSet.data_point + (result - refVal);
                                    }
                                }
                            }
                        }
                        else //should be user data.
                        {
                            double[][] eleNodeData;
                            this._elementNodeUserResults.TryGetValue(type, out eleNodeData);
                            // The capacity is the full slot count of all elements, counting unused
                            // slots; user data values are added as they are, with no reference
                            // subtraction.
                            int numDataInEles = (this.OtherMaterialResults.Cache.Project.RS3ModelGraph.FEMeshNode.Msh.HasMidSideNodes ? 10 : 4) * eleNodeData.Length;
                            dataSet.initialize_data(numDataInEles);
                            for (int nEle = 0; nEle < eleNodeData.Length; nEle++)
                            {
                                for (int nNode = 0; nNode < eleNodeData[nEle].Length; nNode++)
                                {
                                    double result = eleNodeData[nEle][nNode];
                                    if (Math.Abs(result) != double.MaxValue)
                                    {
                                        dataSet.data_point = dataSet.data_point + result;
                                    }
                                }
                            }
                        }

                        if (0 < dataSet.num_data)
                        {
                            //since we have data general stats for that results.
                            summStats.mean = dataSet.mean;
                            summStats.stdv = dataSet.std_dev;
                            summStats.min = dataSet.min;
                            summStats.max = dataSet.max;
                            summStats.num_data = dataSet.num_data;
                            dataSet.copy_data_to(ref summStats.data);
                        }
                    }
                    // Types with no valid value get no entry, so a later call tries them again.
                    if (0 < summStats.num_data)
                    {
                        referenceStageSolidSummaryStats.Add(type, summStats);
                    }
                }
            }
        }

        /// <summary>
        /// Builds statistics over the seepage of each discharge section, skipping values of plus or
        /// minus MaxValue.
        /// </summary>
        private void ComputeDischargeSectionMinMaxValues()
        {
            this._dischargeSectionSummaryStats.Reset();
            this._dischargeSectionSummaryStats.max = double.MinValue;

            NumericalDataSet dataSet = new NumericalDataSet();
            dataSet.initialize_data(this._dischargeSectionResults.Count);

            foreach (ResultsSolidsMetaData.DischargeSectionResults d in this._dischargeSectionResults)
            {
                double result = d.seepage;
                if (Math.Abs(result) != double.MaxValue)
                {
                    dataSet.data_point = dataSet.data_point + result;
                }
            }
            // The results are copied even when no section had a valid seepage.
            this._dischargeSectionSummaryStats.mean = dataSet.mean;
            this._dischargeSectionSummaryStats.stdv = dataSet.std_dev;
            this._dischargeSectionSummaryStats.min = dataSet.min;
            this._dischargeSectionSummaryStats.max = dataSet.max;
            this._dischargeSectionSummaryStats.num_data = dataSet.num_data;

        }


        /// <summary>
        /// there are certain types of data we can compute if they weren't present in the output file (Derived Types)
        /// </summary>
        /// <param name="data_type"></param>
        public void ComputeNonReadDataType(IReadOnlyDictionary<int, double> nodeMaterialFailures, UInt64 data_type)
        {
            // Writes computed values for a derived or user type into its store: the element list,
            // the node-material array or the user data matrix. Each entry is computed by
            // GetComputedDataTypeValue. Statistics are not updated here; callers do that with
            // ComputeMinMaxValue.
            if (data_type < (UInt64)ResultsSolidsMetaData.SOLID_DATA_TYPES.TOTAL_DATA_TYPES)
            {
                if (SolidsResultsMetaData.IsSolidTypeAnElementDataType(data_type))
                {
                    // The element slot for this type is looked up once and used for every element.
                    int elementDataTypeIndex = ResultsSolidsMetaData.GetElementDataTypeIndexForSolidType(data_type);
                    int numEle = this.OtherMaterialResults.Cache.Project.RS3ModelGraph.FEMeshNode.Msh.Elements.Count;
                    for (int e = 0; e < numEle; ++e)
                    {
                        // Element IDs are one-based. No node or node-material index applies to
                        // element types, so UInt64.MaxValue and -1 are passed.
                        ulong elementID = (UInt64)e + 1;
                        ulong nodeIndex = UInt64.MaxValue;
                        int materialIndex = -1;
                        this._elementResults[e][elementDataTypeIndex] = this.GetComputedDataTypeValue(nodeMaterialFailures, data_type, elementID, nodeIndex, materialIndex);
                    }
                }
                else
                {
                    // Each pair's value is computed at its node, using the pair's dense index for
                    // node-material lookups. No element ID applies, so UInt64.MaxValue is passed.
                    int nodeMaterialDataTypeIndex = (int)(data_type - ResultsForStage.NUM_POINT_RESULTS);
                    foreach (KeyValuePair<NodeMaterialKey, int> p in this._nodeMaterialIndices)
                    {
                        ulong elementID = UInt64.MaxValue;
                        this._nodeMaterialResults[p.Value * ResultsForStage.NUM_ELEMENT_NODE_RESULTS + nodeMaterialDataTypeIndex] = this.GetComputedDataTypeValue(nodeMaterialFailures, data_type,
                                elementID, p.Key.nodeIndex, p.Value);
                    }
                }
            }
            else //must be user entered data, if it wasn't read we compute it here.
            {
                //get the node data 
                double[][] eleNodeData;
                this._elementNodeUserResults.TryGetValue(data_type, out eleNodeData);
                // loop thru the nodes
                for (int nEle = 0; nEle < eleNodeData.Length; nEle++)
                {
                    // The element's node list at the current stage gives the mesh node behind each
                    // slot, and the slot order follows that list.
                    IReadOnlyList<int> nodeIndexList = this.OtherMaterialResults.Cache.Project.RS3ModelGraph.FEMeshNode.Msh.GetElementAtStage(nEle, this.OtherMaterialResults.CurrentStage);
                    PropertyData elementMaterial;
                    // Material lookups take one-based element IDs, hence nEle + 1.
                    this.OtherMaterialResults.Cache.getElementMaterialAtStage(this.OtherMaterialResults.CurrentStage, nEle + 1, out elementMaterial);
                    // is there no material active at this stage
                    if (elementMaterial == null)
                    {
                        // Elements with no active material at this stage have every used slot set
                        // to MaxValue.
                        for (int nNodeInEle = 0; nNodeInEle < nodeIndexList.Count; nNodeInEle++)
                        {
                            eleNodeData[nEle][nNodeInEle] = double.MaxValue;
                        }
                        continue;
                    }

                    //find the indexing entry for this node and material pair.
                    bool isExtraElasticMaterial = this.OtherMaterialResults.Cache.getIsExtraElasticMaterial(this.OtherMaterialResults.CurrentStage, nEle + 1);
                    for (int nNodeInEle = 0; nNodeInEle < nodeIndexList.Count; nNodeInEle++)
                    {
                        NodeMaterialKey nmKey = new NodeMaterialKey((ulong)nodeIndexList[nNodeInEle], elementMaterial.ID, isExtraElasticMaterial);
                        int retIndex;
                        // The key needs the node, the element's material ID and its extra-elastic
                        // flag. A node-material pair missing from the misc file list leaves the
                        // slot at MaxValue.
                        if (this._nodeMaterialIndices.TryGetValue(nmKey, out retIndex))
                        {
                            // The element ID passed on is one-based and the node index is the mesh
                            // node; both are given to user formula variables.
                            eleNodeData[nEle][nNodeInEle] = this.GetComputedDataTypeValue(nodeMaterialFailures, data_type, (UInt64)nEle + 1, (UInt64)nodeIndexList[nNodeInEle], retIndex);
                        }
                        else
                        {
                            eleNodeData[nEle][nNodeInEle] = double.MaxValue;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Computes one derived value from stored results through the accessors, which return
        /// MaxValue for missing inputs. The final check turns MaxValue, MinValue, infinity and NaN
        /// into MaxValue, so callers test for a single marker.
        /// </summary>
        private double GetComputedDataTypeValue(IReadOnlyDictionary<int, double> nodeMaterialFailures, UInt64 data_type, ulong elementID, ulong nodeIndex, int nodeMaterialIndex)
        {
            double result = double.MaxValue;
            switch (data_type)
            {
                // Pressure head is total pore pressure divided by the pore fluid unit weight.
                // Example: 98.1 with a weight of 9.81 gives 10.
                case (UInt64)ResultsSolidsMetaData.SOLID_DATA_TYPES.PRESSURE_HEAD:
                    {
                        double pwp = this.getNodalValue(nodeIndex, (UInt64)ResultsSolidsMetaData.SOLID_DATA_TYPES.PWP_TOTAL, null, null);
                        if (Math.Abs(pwp) != double.MaxValue)
                        {
                            result = pwp / this.OtherMaterialResults.Cache.Project.GWSetting.PoreFluidWeight;
                        }
                        break;
                    }
                // Total head adds the node's Z coordinate, taken as the dot product with the unit
                // Z vector, to the pressure head. Example: z = 5, pore pressure 19.62 and weight
                // 9.81 give 7.
                case (UInt64)ResultsSolidsMetaData.SOLID_DATA_TYPES.TOTAL_HEAD:
                    {
                        double pwp = this.getNodalValue(nodeIndex, (UInt64)ResultsSolidsMetaData.SOLID_DATA_TYPES.PWP_TOTAL, null, null);//Get PWP
                        if (Math.Abs(pwp) != double.MaxValue)
                        {
                            Vector3D unitZ = new Vector3D(0, 0, 1);
                            Point3D meshPoint = this.OtherMaterialResults.Cache.getMeshPoint(nodeIndex);
                            result = Vector3D.Dot(unitZ, meshPoint) + (pwp / this.OtherMaterialResults.Cache.Project.GWSetting.PoreFluidWeight);
                        }
                        break;
                    }
                // Magnitude of the displacement vector, computed only when all three components
                // are valid. Example: (3, 4, 0) gives 5.
                case (UInt64)ResultsSolidsMetaData.SOLID_DATA_TYPES.DISPLACEMENT_TOTAL:
                    {
                        Vector3D disVec = new Vector3D();
                        disVec.X = this.getNodalValue(nodeIndex, (UInt64)ResultsSolidsMetaData.SOLID_DATA_TYPES.X_DISP, null, null);
                        disVec.Y = this.getNodalValue(nodeIndex, (UInt64)ResultsSolidsMetaData.SOLID_DATA_TYPES.Y_DISP, null, null);
                        disVec.Z = this.getNodalValue(nodeIndex, (UInt64)ResultsSolidsMetaData.SOLID_DATA_TYPES.Z_DISP, null, null);
                        if ((Math.Abs(disVec.X) != double.MaxValue) && (Math.Abs(disVec.Y) != double.MaxValue) && (Math.Abs(disVec.Z) != double.MaxValue))
                        {
                            result = disVec.Length;
                        }
                        break;
                    }
                // Flux magnitude from the three discharge velocity types stored in the pair's
                // block. Any missing component leaves the result at MaxValue.
                case (UInt64)ResultsSolidsMetaData.SOLID_DATA_TYPES.FLUX_TOTAL:
                    {
                        Vector3D flux = new Vector3D();
                        flux.X = this.getNodeMaterialValue(nodeMaterialIndex, (UInt64)ResultsSolidsMetaData.SOLID_DATA_TYPES.TOTAL_NODE_TYPES, null, null);
                        flux.Y = this.getNodeMaterialValue(nodeMaterialIndex, (UInt64)ResultsSolidsMetaData.SOLID_DATA_TYPES.Y_FLUX, null, null);
                        flux.Z = this.getNodeMaterialValue(nodeMaterialIndex, (UInt64)ResultsSolidsMetaData.SOLID_DATA_TYPES.Z_FLUX, null, null);
                        if ((Math.Abs(flux.X) != double.MaxValue) && (Math.Abs(flux.Y) != double.MaxValue) && (Math.Abs(flux.Z) != double.MaxValue))
                        {
                            result = flux.Length;
                        }
                        break;
                    }
                // Gradient magnitude from the three hydraulic gradient components. Example: (0.6,
                // 0, 0.8) gives 1.
                case (UInt64)ResultsSolidsMetaData.SOLID_DATA_TYPES.GRAD_TOTAL:
                    {
                        Vector3D grad = new Vector3D();
                        grad.X = this.getNodeMaterialValue(nodeMaterialIndex, (UInt64)ResultsSolidsMetaData.SOLID_DATA_TYPES.X_GRAD, null, null);
                        grad.Y = this.getNodeMaterialValue(nodeMaterialIndex, (UInt64)ResultsSolidsMetaData.SOLID_DATA_TYPES.Y_GRAD, null, null);
                        grad.Z = this.getNodeMaterialValue(nodeMaterialIndex, (UInt64)ResultsSolidsMetaData.SOLID_DATA_TYPES.Z_GRAD, null, null);
                        if ((Math.Abs(grad.X) != double.MaxValue) && (Math.Abs(grad.Y) != double.MaxValue) && (Math.Abs(grad.Z) != double.MaxValue))
                        {
                            result = grad.Length;
                        }
                        break;
                    }
                // Yield percentage of an element: the number of failure entries divided by the
                // potential count, which is 1 for a 4-node tetrahedron and 4 with mid-side nodes.
                // Example: 3 entries in a 10-node element give 75, and an element with no entry
                // gives 0.
                case (UInt64)ResultsSolidsMetaData.SOLID_DATA_TYPES.ELEMENT_YIELDS:
                    {
                        int yieldEdgesPerTet = 1;
                        if (this.OtherMaterialResults.Cache.Project.RS3ModelGraph.FEMeshNode.Msh.HasMidSideNodes)
                        {
                            yieldEdgesPerTet = 4;
                        }
                        int numYieldsInTet = 0;
                        List<SolidResultInfo> solidResultInfos;
                        if (this._elementFailures.TryGetValue(elementID, out solidResultInfos))
                        {
                            numYieldsInTet = solidResultInfos.Count;
                        }
                        result = 100 * ((double)numYieldsInTet / (double)yieldEdgesPerTet);
                        break;
                    }
                case (UInt64)ResultsSolidsMetaData.SOLID_DATA_TYPES.STRENGTH_FACTOR:
                    {
                        // The pair's material ID is looked up in the project's property library.
                        // If it is absent or not MaterialData, material stays null and is passed
                        // on as null.
                        string materialName = this._nodeMaterials[nodeMaterialIndex].materialID;
                        LORRAVIA.PropertyData explicitPropertyDataEntry = null;
                        MaterialData material = null;
                        if (this.OtherMaterialResults.Cache.Project.KeyedPropertyLibrary.ReadOnlyTryGetValue(materialName, out explicitPropertyDataEntry))
                        {
                            material = explicitPropertyDataEntry as MaterialData;
                        }

                        //use the average tensor class to compute trial yields.
                        AverageTensor avTen = new AverageTensor();
                        avTen.reset();
                        avTen.reset_reference();

                        Point3D location = this.OtherMaterialResults.Cache.getMeshPoint(nodeIndex);
                        avTen.set_location(location);
                        Int64 n = 1;

                        double xx = this.getNodeMaterialValue(nodeMaterialIndex, (UInt64)ResultsSolidsMetaData.SOLID_DATA_TYPES.SIGMA_XX, null, null);
                        double yy = this.getNodeMaterialValue(nodeMaterialIndex, (UInt64)ResultsSolidsMetaData.SOLID_DATA_TYPES.SIGMA_YY, null, null);
                        double zz = this.getNodeMaterialValue(nodeMaterialIndex, (UInt64)ResultsSolidsMetaData.SOLID_DATA_TYPES.SIGMA_ZZ, null, null);
                        double yz = this.getNodeMaterialValue(nodeMaterialIndex, (UInt64)ResultsSolidsMetaData.SOLID_DATA_TYPES.SIGMA_YZ, null, null);
                        double xz = this.getNodeMaterialValue(nodeMaterialIndex, (UInt64)ResultsSolidsMetaData.SOLID_DATA_TYPES.SIGMA_XZ, null, null);
                        double xy = this.getNodeMaterialValue(nodeMaterialIndex, (UInt64)ResultsSolidsMetaData.SOLID_DATA_TYPES.SIGMA_XY, null, null);
                        // The node's failure fraction from ComputeNodeMaterialFailures is passed
                        // in, or 0 when the pair had no entry. This map must not be null for this
                        // case, since TryGetValue is called on it.
                        if (!nodeMaterialFailures.TryGetValue(nodeMaterialIndex, out double juIndex))
                        {
                            juIndex = 0;
                        }

                        avTen.add_stresses(xx, yy, zz, yz, xz, xy, material, juIndex, n);

                        double xxStrain = this.getNodeMaterialValue(nodeMaterialIndex, (UInt64)ResultsSolidsMetaData.SOLID_DATA_TYPES.STRAIN_XX, null, null);
                        double yyStrain = this.getNodeMaterialValue(nodeMaterialIndex, (UInt64)ResultsSolidsMetaData.SOLID_DATA_TYPES.STRAIN_YY, null, null);
                        double zzStrain = this.getNodeMaterialValue(nodeMaterialIndex, (UInt64)ResultsSolidsMetaData.SOLID_DATA_TYPES.STRAIN_ZZ, null, null);
                        double yzStrain = this.getNodeMaterialValue(nodeMaterialIndex, (UInt64)ResultsSolidsMetaData.SOLID_DATA_TYPES.STRAIN_YZ, null, null);
                        double xzStrain = this.getNodeMaterialValue(nodeMaterialIndex, (UInt64)ResultsSolidsMetaData.SOLID_DATA_TYPES.STRAIN_XZ, null, null);
                        double xyStrain = this.getNodeMaterialValue(nodeMaterialIndex, (UInt64)ResultsSolidsMetaData.SOLID_DATA_TYPES.STRAIN_XY, null, null);

                        // Strains are added after the stresses, using the same node-material index
                        // and material.
                        avTen.add_strains(xxStrain, yyStrain, zzStrain, yzStrain, xzStrain, xyStrain, material);
                        double PWP = this.getNodalValue(nodeIndex, (UInt64)ResultsSolidsMetaData.SOLID_DATA_TYPES.PWP_TOTAL, null, null);
                        // Missing or non-finite pore pressure is treated as zero.
                        if (!((double.MinValue < PWP) && (PWP < double.MaxValue)))
                        {
                            PWP = 0.0;
                        }

                        avTen.set_pore_pressure(PWP);
                        avTen.average();

                        //this is the per node strength factor, not the per element one

                        MaterialData dummy_fracture_violation_material = null;
                        AverageTensor dummy_fracture_violation_tensor = null;

                        // The lookup asks for effective stresses at stage level. The
                        // fracture-related material and tensor are passed as null.
                        AverageTensorLookupData lookup = new AverageTensorLookupData(eAverageTensorStressType.TENSOR_EFFECTIVE, eAverageTensorStageType.TENSOR_STAGE, material, dummy_fracture_violation_material, dummy_fracture_violation_tensor);
                        Stage time = null;
                        result = avTen.get_strength_factor(lookup, this.OtherMaterialResults.Cache.Project, this.OtherMaterialResults.CurrentStage, time);
                        // Strength factors above 100 are clamped to 100.
                        if (100 < result)
                        {
                            result = 100;
                        }
                        break;
                    }
                default://USER DATA
                    {
                        // Data type IDs from 5000 to 5005 inclusive produce no computed value and
                        // stay at MaxValue.
                        if (data_type >= 5000 && data_type <= 5005)
                        {
                            break;
                        }

                        UserDataEntry userDataEntry;
                        // A user ID that is not in the cache, or whose entry is gone, leaves the result at
                        // MaxValue.
                        if (!this.OtherMaterialResults.Cache.UserDataIDToName.TryGetValue(data_type, out string userDataName) ||
                            !this.OtherMaterialResults.Cache.UserData.ReadOnlyTryGetValue(userDataName, out userDataEntry))
                        {
                            break;
                        }
                        // Each variable accepted by getIsValidUserDataVarLabel is set to its value
                        // at this element, node and material before evaluation. Other variable
                        // names are not set by this method.
                        foreach (string varName in userDataEntry.parser.getVarNames())
                        {
                            if (Results.getIsValidUserDataVarLabel(varName))
                            {
                                MaterialData material = null;
                                string materialName = this._nodeMaterials[nodeMaterialIndex].materialID;
                                this.OtherMaterialResults.Cache.Project.KeyedPropertyLibrary.ReadOnlyTryGetValue(materialName, out PropertyData explicitPropertyDataEntry);
                                material = explicitPropertyDataEntry as MaterialData;
                                // The element ID is cast to int for the variable lookup, and the
                                // material is looked up again for every variable.
                                double vValue = this.OtherMaterialResults.getUserDataVarValue((int)elementID, nodeIndex, material, varName);
                                userDataEntry.parser.setVarValue(varName, vValue);
                            }
                        }

                        // The parser's result still goes through the final finiteness check below.
                        result = userDataEntry.parser.eval();
                        break;
                    }
            }

            if (!((double.MinValue < result) && (result < double.MaxValue)))
            {
                result = double.MaxValue;
            }
            return result;
        }

        #region Handle TotalStresses, Write and Read them.

        /// <summary>
        /// Returns whether the solids results file contains a total stress section.
        /// </summary>
        private bool doesStressResultsFileContainTotalStress(string solidsFilename)
        {
            // Returns false both when the file has no TOTAL_STRESS token and when it cannot be
            // opened. Either way the caller falls back to computing total stresses.
            bool retVal = false;
            //open the file and look for the total stress section
            TokenFileReader fileReader = new TokenFileReader();
            if (fileReader.Open(solidsFilename))
            {
                retVal = fileReader.TokenExists(SOLID_FILE_SECTION_NAMES[(int)SolidFileSections.TOTAL_STRESS]);
                fileReader.Close();
            }
            return retVal;
        }

        /// <summary>
        /// computes the total stresses by adding the pore water pressure to the effective stresses
        /// </summary>
        /// <returns></returns>
        private bool ComputeTotalStresses()
        {
            //return whether the total stress was computed
            bool computeEngineValue = false;
            int numNodeMatResults = ResultsForStage.NUM_ELEMENT_NODE_RESULTS;
            UInt64 totalStressDataTypeBegin = (UInt64)ResultsSolidsMetaData.SOLID_DATA_TYPES.STRESS_P_MAJOR_TOTAL_FROM_ENGINE;
            UInt64 totalStressDataTypeEnd = (UInt64)ResultsSolidsMetaData.SOLID_DATA_TYPES.STRESS_DEVIATORIC_TOTAL_FROM_ENGINE;
            UInt64 effStressComponentBegin = (UInt64)ResultsSolidsMetaData.SOLID_DATA_TYPES.STRESS_P_MAJOR;
            UInt64 indexPWPTotalData = (UInt64)ResultsSolidsMetaData.SOLID_DATA_TYPES.PWP_TOTAL;
            UInt64 nodeMaterialTypeOffset = ResultsForStage.NUM_POINT_RESULTS;
            // Checking STRESS_P_MAJOR is enough for the effective stresses because the stress
            // section registers all eleven types in the same call. PWP_TOTAL must also be
            // registered.
            if (this.getDataTypeRead(effStressComponentBegin) && this.getDataTypeRead(indexPWPTotalData))
            {
                //if the stress and pore pressure have been read - then we can compute the total stress
                foreach (KeyValuePair<NodeMaterialKey, int> p in this._nodeMaterialIndices)
                {
                    //get the PWP from the node
                    double per_excess_pwp = this.getNodalValue(p.Key.nodeIndex, indexPWPTotalData, null, null);
                    // Pore pressure that is missing, or at or below minus the cutoff, is replaced
                    // by zero. Example: with cutoff 50, a pressure of -60 adds 0 while -40 adds
                    // -40.
                    double cutoff = this.OtherMaterialResults.Cache.Project.GWSetting.NegativePorePressureCutoff;
                    if (!((double.MinValue < per_excess_pwp) && (per_excess_pwp < double.MaxValue) && (per_excess_pwp > (-cutoff))))
                    {
                        per_excess_pwp = 0;
                    }

                    //add the PWP to sigmaxx sigmayy sigmayz ... etc
                    for (UInt64 t = totalStressDataTypeBegin; t <= totalStressDataTypeEnd; ++t)
                    {
                        // Each total type from STRESS_P_MAJOR_TOTAL_FROM_ENGINE to
                        // STRESS_DEVIATORIC_TOTAL_FROM_ENGINE is its matching effective value plus
                        // the pore pressure, written into the engine total slots. The loop depends
                        // on those enum values being contiguous.
                        double eff = this.getNodeMaterialValue(p.Value, ResultsSolidsMetaData.getEffectiveStressDataTypeForTotalStressDataType(t), null, null);
                        this._nodeMaterialResults[p.Value * numNodeMatResults + Convert.ToInt32(t - nodeMaterialTypeOffset)] = eff + per_excess_pwp;
                    }
                }
                computeEngineValue = true;
            }
            else
            {
                //if we couldn't read the pwp and stress from the results files (eg earlier version) return max.
                foreach (KeyValuePair<NodeMaterialKey, int> p in this._nodeMaterialIndices)
                {
                    for (UInt64 t = totalStressDataTypeBegin; t <= totalStressDataTypeEnd; ++t)
                    {
                        // Without the inputs, every total slot of every pair becomes MaxValue and
                        // no total type is registered.
                        this._nodeMaterialResults[p.Value * numNodeMatResults + Convert.ToInt32(t - nodeMaterialTypeOffset)] = double.MaxValue;
                    }
                }

            }

            if (computeEngineValue)
            {
                for (UInt64 t = totalStressDataTypeBegin; t <= totalStressDataTypeEnd; ++t)
                {
                    //update the min and max values
                    if (this.ComputeMinMaxValue(t))
                    {
                        // Each total type is registered only if ComputeMinMaxValue accepts it.
                        this._dataTypesRead.Add(t);
                    }
                }
            }
            return computeEngineValue;
        }
        #endregion


        /// <summary>
        /// Computes failures of materials at nodes
        /// </summary>
        /// <param name="nodeMaterialFailures">dictionary of node material failures to fill using element failures</param>
        public void ComputeNodeMaterialFailures(Dictionary<int, double> nodeMaterialFailures)
        {
            // The map is cleared first, so it reflects only the current stage's failures.
            nodeMaterialFailures.Clear();
            Dictionary<int, Tuple<int,int>> materialFailures = new Dictionary<int, Tuple<int,int>>();
            int numEles = this.OtherMaterialResults.Cache.Project.RS3ModelGraph.FEMeshNode.Msh.Elements.Count;
            // Element IDs are one-based here. The mesh node list call below takes nEle - 1.
            for (int nEle = 1; nEle <= numEles; ++nEle)
            {
                PropertyData elementMaterial;
                this.OtherMaterialResults.Cache.getElementMaterialAtStage(this.OtherMaterialResults.CurrentStage, nEle, out elementMaterial);
                if (elementMaterial != null)
                {
                    int numFailures = 0;
                    // An element has one potential failure point with 4 nodes and four with
                    // mid-side nodes, the same counts used by ELEMENT_YIELDS.
                    int numPotentialFailures = this.OtherMaterialResults.Cache.Project.RS3ModelGraph.FEMeshNode.Msh.HasMidSideNodes ? 4 : 1;
                    if (this._elementFailures.TryGetValue((UInt64)nEle, out List<SolidResultInfo> info))
                    {
                        for (int f = 0; f < info.Count; f++)
                        {
                            //make sure the aniso failure data isn't zero to be safe
                            if ((0 != info[f].FailureBitField) || info[f].AnisotropicInfos.Any())
                            {
                                // An entry counts as a failure if its bit field is non-zero or it
                                // has at least one anisotropic record.
                                numFailures++;
                            }
                        }
                    }
                    IReadOnlyList<int> nodeIndexList = this.OtherMaterialResults.Cache.Project.RS3ModelGraph.FEMeshNode.Msh.GetElementAtStage((nEle - 1), this.OtherMaterialResults.CurrentStage);
                    bool isExtraElasticMaterial = this.OtherMaterialResults.Cache.getIsExtraElasticMaterial(this.OtherMaterialResults.CurrentStage, nEle);
                    for (int nodeInElement = 0; nodeInElement < nodeIndexList.Count; ++nodeInElement)
                    {
                        NodeMaterialKey nmKey = new NodeMaterialKey((ulong)nodeIndexList[nodeInElement], elementMaterial.ID, isExtraElasticMaterial);
                        int retIndex;
                        if (this._nodeMaterialIndices.TryGetValue(nmKey, out retIndex))
                        {
                            // Counts add up over every element that shares the node-material pair.
                            // Example: elements with 2 of 4 and 1 of 4 failures at the same pair
                            // give 3 / 8 = 0.375.
                            if (materialFailures.TryGetValue(retIndex, out Tuple<int,int> nodeEleFails))
                            {
                                nodeEleFails = Tuple.Create<int,int>(nodeEleFails.Item1 + numFailures, nodeEleFails.Item2 + numPotentialFailures);
                            }
                            else
                            {
                                nodeEleFails = Tuple.Create<int,int>(numFailures, numPotentialFailures);
                            }
                            materialFailures[retIndex] = nodeEleFails;
                        }
                    }
                }
            }

            foreach (KeyValuePair<int,Tuple<int,int>> nodeMat in materialFailures)
            {
                // Pairs with no potential failures are skipped, so there is no division by zero.
                if (0 < nodeMat.Value.Item2)
                {
                    double failurePercent = (double)nodeMat.Value.Item1 / (double)nodeMat.Value.Item2;
                    nodeMaterialFailures.Add(nodeMat.Key, failurePercent);
                }
            }
        }

        /// <summary>
        /// Gets a Data Value by element for element types, by nodeIndex for nodal types, otherwise by nodeIndex and material.
        /// </summary>
        public double getDataValue(int elementID, UInt64 pointIndex, UInt64 dataType, MaterialData material, bool isExtraElasticMaterial, Stage referenceStage, SRFValue referenceSRF)
        {
            // Routes by type: node types by mesh node index, element types by one-based element
            // ID, other predefined types by node, material and extra-elastic flag, and user types
            // by element and node. A type not in _dataTypesRead returns MaxValue.
            double retVal = double.MaxValue;
            if (this._dataTypesRead.Contains(dataType))
            {
                if (dataType < (UInt64)ResultsSolidsMetaData.SOLID_DATA_TYPES.TOTAL_DATA_TYPES)
                {
                    if (ResultsSolidsMetaData.IsSolidTypeANodeDataType(dataType))
                    {
                        // Nodes without any material return MaxValue.
                        if (this._nodeIDToIndex.ContainsKey(pointIndex))
                        {
                            retVal = this._nodeResults[pointIndex * ResultsForStage.NUM_POINT_RESULTS + dataType];
                        }
                    }
                    else if (SolidsResultsMetaData.IsSolidTypeAnElementDataType(dataType))
                    {
                        // Element IDs are one-based, so ID 1 reads list 0.
                        retVal = this._elementResults[elementID - 1][ResultsSolidsMetaData.GetElementDataTypeIndexForSolidType(dataType)];
                    }
                    else
                    {
                        // Node-material types need a material to build the key, so a null material
                        // gives MaxValue.
                        if (material == null)
                        {
                            retVal = double.MaxValue;
                        }
                        else
                        {
                            if (this._nodeMaterialIndices.TryGetValue(new NodeMaterialKey(pointIndex, material.ID, isExtraElasticMaterial), out int retIndex))
                            {
                                retVal = this._nodeMaterialResults[retIndex * ResultsForStage.NUM_ELEMENT_NODE_RESULTS + ((int)dataType - ResultsForStage.NUM_POINT_RESULTS)];
                            }
                            else
                            {
                                retVal = double.MaxValue;
                            }
                        }
                    }
                    //if the value is bad - return max
                    if (!((double.MinValue < retVal) && (retVal < double.MaxValue)))
                    {
                        retVal = double.MaxValue;
                    }
                    // With a reference stage, the reference value is fetched through the cache,
                    // which may read that stage's files, and subtracted. A missing reference
                    // counts as zero. Example: 12 here and 9 there gives 3; 12 here and no value
                    // there gives 12.
                    if ((referenceStage != null) && (retVal != double.MaxValue))
                    {
                        //we need to get the data from the reference stage and return the difference
                        Dictionary<string, object> dummy = new Dictionary<string, object>();
                        ResultsForStage referenceResults = this.OtherMaterialResults.Cache.getResultsForStageAndSRF(true, new HashSet<UInt64>() { dataType }, referenceStage, referenceSRF, dummy);
                        double referenceValue = double.MaxValue;
                        if (referenceResults != null)
                        {
                            // The nested call passes no reference stage, so the subtraction goes
                            // only one stage deep.
                            referenceValue = referenceResults.Solids.getDataValue(elementID, pointIndex, dataType, material, isExtraElasticMaterial, null, null);
                        }
                        if (referenceValue == double.MaxValue)
                        {
                            referenceValue = 0;
                        }
                        retVal = retVal - referenceValue;
                    }
                }
                else //user data
                {
                    if (material == null)
                    {
                        retVal = double.MaxValue;
                    }
                    else
                    {
                        int eleNodeIndex = int.MaxValue;
                        // A point index of UInt64.MaxValue selects the element's first slot.
                        // Otherwise the slot is the node's position in the element's node list at
                        // the current stage.
                        if (pointIndex == UInt64.MaxValue)
                        {
                            eleNodeIndex = 0;
                        }
                        else
                        {
                            IReadOnlyList<int> elementNodeList = this.OtherMaterialResults.Cache.Project.RS3ModelGraph.FEMeshNode.Msh.GetElementAtStage(elementID - 1, this.OtherMaterialResults.CurrentStage);
                            for (int n = 0; n < elementNodeList.Count; ++n)
                            {
                                UInt64 i = (UInt64)elementNodeList[n];
                                if (pointIndex == i)
                                {
                                    eleNodeIndex = n;
                                    break;
                                }
                            }
                        }

                        // A node that is not in the element leaves the result at MaxValue.
                        if (eleNodeIndex != int.MaxValue)
                        {
                            double[][] eleNodeData;
                            this._elementNodeUserResults.TryGetValue(dataType, out eleNodeData);
                            retVal = eleNodeData[elementID - 1][eleNodeIndex];
                            //if the value is bad - return max
                            if (!((double.MinValue < retVal) && (retVal < double.MaxValue)))
                            {
                                retVal = double.MaxValue;
                            }
                        }
                    }
                }
            }

            return retVal;
        }

        public double getNodalValue(UInt64 pointIndex, UInt64 dataType, Stage referenceStage, SRFValue referenceSRF)
        {
            double retVal = double.MaxValue;
            // All four conditions must hold: the type is read, it is a node type, it is
            // predefined, and the node index is inside the mesh. Otherwise MaxValue is returned
            // and no reference is subtracted.
            if (this._dataTypesRead.Contains(dataType) && ResultsSolidsMetaData.IsSolidTypeANodeDataType(dataType) && dataType < (UInt64)ResultsSolidsMetaData.SOLID_DATA_TYPES.TOTAL_DATA_TYPES && pointIndex < this.OtherMaterialResults.TotalNumNodes)
            {
                retVal = this._nodeResults[pointIndex * ResultsForStage.NUM_POINT_RESULTS + dataType];

                //if the value is bad - return max
                if (!((double.MinValue < retVal) && (retVal < double.MaxValue)))
                {
                    retVal = double.MaxValue;
                }
            }

            //return the delta of the request result from the input additional Stage
            if ((referenceStage != null) && (retVal != double.MaxValue))
            {
                //we need to get the data from the reference stage and return the difference
                Dictionary<string, object> dummy = new Dictionary<string, object>();
                ResultsForStage referenceResults = this.OtherMaterialResults.Cache.getResultsForStageAndSRF(true, new HashSet<UInt64>() { dataType }, referenceStage, referenceSRF, dummy);
                double referenceValue = double.MaxValue;
                if (referenceResults != null)
                {
                    // The nested lookup passes no reference stage, so it returns a plain value.
                    referenceValue = referenceResults.Solids.getNodalValue(pointIndex, dataType, null, null);
                }
                if (referenceValue == double.MaxValue)
                {
                    referenceValue = 0;
                }
                retVal = retVal - referenceValue;
            }

            return retVal;
        }

        public double getNodeMaterialValue(int nodeMaterialIndex, UInt64 dataType, Stage referenceStage, SRFValue referenceSRF)
        {
            double retVal = double.MaxValue;
            // Accepts only predefined types that are neither node nor element types. Anything else
            // returns MaxValue at once, before any reference lookup.
            if (this._dataTypesRead.Contains(dataType) && ((!ResultsSolidsMetaData.IsSolidTypeANodeDataType(dataType)) && !SolidsResultsMetaData.IsSolidTypeAnElementDataType(dataType)) && (dataType < (UInt64)ResultsSolidsMetaData.SOLID_DATA_TYPES.TOTAL_DATA_TYPES))
            {
                // The caller supplies the dense index, so it must come from this stage's
                // _nodeMaterialIndices.
                retVal = this._nodeMaterialResults[(ulong)nodeMaterialIndex * ResultsForStage.NUM_ELEMENT_NODE_RESULTS + (dataType - ResultsForStage.NUM_POINT_RESULTS)];

                //if the value is bad - return max
                if (!((double.MinValue < retVal) && (retVal < double.MaxValue)))
                {
                    retVal = double.MaxValue;
                }
            }
            else
            {
                return retVal;
            }

            //return the delta of the request result from the input additional Stage
            if ((referenceStage != null) && (retVal != double.MaxValue))
            {
                //we need to get the data from the reference stage and return the difference
                Dictionary<string, object> dummy = new Dictionary<string, object>();
                ResultsForStage referenceResults = this.OtherMaterialResults.Cache.getResultsForStageAndSRF(true, new HashSet<UInt64>() { dataType }, referenceStage, referenceSRF, dummy);
                double referenceValue = double.MaxValue;
                if (referenceResults != null)
                {
                    referenceValue = referenceResults.Solids.getNodeMaterialValue(nodeMaterialIndex, dataType, null, null);
                }
                if (referenceValue == double.MaxValue)
                {
                    referenceValue = 0;
                }
                retVal = retVal - referenceValue;
            }

            return retVal;
        }







        public HashSet<UInt64> getNewlyReadUserDataTypes(HashSet<ResultsSolidsMetaData.SOLID_DATA_TYPES> newlyReadTypes)
        {
            // Returns the user data IDs whose inputs include at least one newly read type and are
            // now all in _dataTypesRead. A user type with no newly read input is left out.
            // Example: a formula on SIGMA_XX and PWP_TOTAL qualifies after a stress read only if
            // PWP_TOTAL was already read.
            HashSet<UInt64> userDataTypesRead = new HashSet<ulong>();
            foreach (KeyValuePair<UInt64, double[][]> typeData in this._elementNodeUserResults)
            {
                //get the required data types
                HashSet<ResultsSolidsMetaData.SOLID_DATA_TYPES> requiredTypes = this.SolidsResultsMetaData.getUserDataRequiredDataTypes(typeData.Key);
                //if any of then intersect with the newly read types we might have to compute the user data
                if (requiredTypes.Intersect(newlyReadTypes).Any())
                {
                    //we need to check all the required types to see if they have been read
                    bool allRequiredTypesRead = true;
                    foreach (ResultsSolidsMetaData.SOLID_DATA_TYPES t in requiredTypes)
                    {
                        UInt64 resultType = (UInt64)t;
                        if (!this._dataTypesRead.Contains(resultType))
                        {
                            allRequiredTypesRead = false;
                            break;
                        }
                    }

                    if (allRequiredTypesRead)
                    {
                        userDataTypesRead.Add(typeData.Key);
                    }
                }
            }

            return userDataTypesRead;
        }

        private bool getIsGroundwaterResultsFileSection(SolidFileSections section)
        {
            // The answer decides which reader each section uses in
            // ensureSolidResultsAvailableForStage and must agree with where the engine writes each
            // section.
            bool retVal = false;
            switch (section)
            {
                case SolidFileSections.PORE_WATER_PRESSURE:
                case SolidFileSections.DISCHARGE_VELOCITY:
                case SolidFileSections.DEGREE_OF_SATURATION:
                case SolidFileSections.HYDRAULIC_GRADIENT:
                    retVal = true;
                    break;
                case SolidFileSections.DISPLACEMENT:
                case SolidFileSections.STRESS:
                case SolidFileSections.TOTAL_STRESS:
                case SolidFileSections.STRAIN:
                default:
                    break;
            }
            return retVal;
        }

        private HashSet<SolidFileSections> getSolidTypesRequiredResultsFileSections(ICollection<ResultsSolidsMetaData.SOLID_DATA_TYPES> dataTypes)
        {
            // Maps each enum type to the file section that holds it. Derived types map to no
            // section because they are computed from other types.
            HashSet<SolidFileSections> sectionsRequiredToBeRead = new HashSet<SolidFileSections>();

            foreach (ResultsSolidsMetaData.SOLID_DATA_TYPES type in dataTypes)
            {
                switch (type)
                {
                    case ResultsSolidsMetaData.SOLID_DATA_TYPES.X_DISP:
                    case ResultsSolidsMetaData.SOLID_DATA_TYPES.Y_DISP:
                    case ResultsSolidsMetaData.SOLID_DATA_TYPES.Z_DISP:
                        sectionsRequiredToBeRead.Add(SolidFileSections.DISPLACEMENT);
                        break;
                    // Only PWP_TOTAL pulls in the pore pressure section; PWP_EXCESS arrives with
                    // it.
                    case ResultsSolidsMetaData.SOLID_DATA_TYPES.PWP_TOTAL:
                        sectionsRequiredToBeRead.Add(SolidFileSections.PORE_WATER_PRESSURE);
                        break;
                    case ResultsSolidsMetaData.SOLID_DATA_TYPES.TOTAL_NODE_TYPES:
                    case ResultsSolidsMetaData.SOLID_DATA_TYPES.Y_FLUX:
                    case ResultsSolidsMetaData.SOLID_DATA_TYPES.Z_FLUX:
                        sectionsRequiredToBeRead.Add(SolidFileSections.DISCHARGE_VELOCITY);
                        break;
                    case ResultsSolidsMetaData.SOLID_DATA_TYPES.X_GRAD:
                    case ResultsSolidsMetaData.SOLID_DATA_TYPES.Y_GRAD:
                    case ResultsSolidsMetaData.SOLID_DATA_TYPES.Z_GRAD:
                        sectionsRequiredToBeRead.Add(SolidFileSections.HYDRAULIC_GRADIENT);
                        break;
                    case ResultsSolidsMetaData.SOLID_DATA_TYPES.SATURATION_DEGREE:
                        sectionsRequiredToBeRead.Add(SolidFileSections.DEGREE_OF_SATURATION);
                        break;
                    case ResultsSolidsMetaData.SOLID_DATA_TYPES.SIGMA_XX:
                    case ResultsSolidsMetaData.SOLID_DATA_TYPES.SIGMA_XY:
                    case ResultsSolidsMetaData.SOLID_DATA_TYPES.SIGMA_XZ:
                    case ResultsSolidsMetaData.SOLID_DATA_TYPES.SIGMA_YY:
                    case ResultsSolidsMetaData.SOLID_DATA_TYPES.SIGMA_YZ:
                    case ResultsSolidsMetaData.SOLID_DATA_TYPES.SIGMA_ZZ:
                    case ResultsSolidsMetaData.SOLID_DATA_TYPES.STRESS_P_MAJOR:
                    case ResultsSolidsMetaData.SOLID_DATA_TYPES.STRESS_P_MEAN:
                    case ResultsSolidsMetaData.SOLID_DATA_TYPES.STRESS_P_MINOR:
                    case ResultsSolidsMetaData.SOLID_DATA_TYPES.STRESS_MEAN:
                    case ResultsSolidsMetaData.SOLID_DATA_TYPES.STRESS_DEVIATORIC:
                        sectionsRequiredToBeRead.Add(SolidFileSections.STRESS);
                        break;
                    case ResultsSolidsMetaData.SOLID_DATA_TYPES.STRESS_P_MAJOR_TOTAL_FROM_ENGINE:
                    case ResultsSolidsMetaData.SOLID_DATA_TYPES.STRESS_P_MEAN_TOTAL_FROM_ENGINE:
                    case ResultsSolidsMetaData.SOLID_DATA_TYPES.STRESS_P_MINOR_TOTAL_FROM_ENGINE:
                    case ResultsSolidsMetaData.SOLID_DATA_TYPES.SIGMA_XX_TOTAL_FROM_ENGINE:
                    case ResultsSolidsMetaData.SOLID_DATA_TYPES.SIGMA_YY_TOTAL_FROM_ENGINE:
                    case ResultsSolidsMetaData.SOLID_DATA_TYPES.SIGMA_ZZ_TOTAL_FROM_ENGINE:
                    case ResultsSolidsMetaData.SOLID_DATA_TYPES.SIGMA_YZ_TOTAL_FROM_ENGINE:
                    case ResultsSolidsMetaData.SOLID_DATA_TYPES.SIGMA_XZ_TOTAL_FROM_ENGINE:
                    case ResultsSolidsMetaData.SOLID_DATA_TYPES.SIGMA_XY_TOTAL_FROM_ENGINE:
                    case ResultsSolidsMetaData.SOLID_DATA_TYPES.STRESS_MEAN_TOTAL_FROM_ENGINE:
                    case ResultsSolidsMetaData.SOLID_DATA_TYPES.STRESS_DEVIATORIC_TOTAL_FROM_ENGINE:
                        sectionsRequiredToBeRead.Add(SolidFileSections.TOTAL_STRESS);
                        break;
                    case ResultsSolidsMetaData.SOLID_DATA_TYPES.STRAIN_XX:
                    case ResultsSolidsMetaData.SOLID_DATA_TYPES.STRAIN_XY:
                    case ResultsSolidsMetaData.SOLID_DATA_TYPES.STRAIN_XZ:
                    case ResultsSolidsMetaData.SOLID_DATA_TYPES.STRAIN_YY:
                    case ResultsSolidsMetaData.SOLID_DATA_TYPES.STRAIN_YZ:
                    case ResultsSolidsMetaData.SOLID_DATA_TYPES.STRAIN_ZZ:
                    case ResultsSolidsMetaData.SOLID_DATA_TYPES.STRAIN_VOLUMETRIC:
                    case ResultsSolidsMetaData.SOLID_DATA_TYPES.STRAIN_SHEAR_MAX:
                    case ResultsSolidsMetaData.SOLID_DATA_TYPES.STRAIN_P_MAJOR:
                    case ResultsSolidsMetaData.SOLID_DATA_TYPES.STRAIN_P_MEAN:
                    case ResultsSolidsMetaData.SOLID_DATA_TYPES.STRAIN_P_MINOR:
                        sectionsRequiredToBeRead.Add(SolidFileSections.STRAIN);
                        break;
                    case ResultsSolidsMetaData.SOLID_DATA_TYPES.PWP_EXCESS:      //read together with the pore water pressure section when the total pore pressure is required
                    case ResultsSolidsMetaData.SOLID_DATA_TYPES.TOTAL_NONCOMPUTED_TYPES:
                    case ResultsSolidsMetaData.SOLID_DATA_TYPES.TOTAL_HEAD:            //the totalHead can be computed z + PWP/unit weight
                    case ResultsSolidsMetaData.SOLID_DATA_TYPES.DISPLACEMENT_TOTAL:            //the total displacement can be computed sqrt(x^2 + y^2 + z^2)
                    case ResultsSolidsMetaData.SOLID_DATA_TYPES.FLUX_TOTAL:            //the Total Flux can be computed e.g. sqrt(x^2 + y^2 + z^2)            
                    case ResultsSolidsMetaData.SOLID_DATA_TYPES.GRAD_TOTAL:            //the total gradient can be computed sqrt(x^2 + y^2 + z^2)
                    case ResultsSolidsMetaData.SOLID_DATA_TYPES.ELEMENT_YIELDS:            //the element yields can be computed from the element failures
                    case ResultsSolidsMetaData.SOLID_DATA_TYPES.STRENGTH_FACTOR:            //the StrengthFactor At Nodes can be computed using the average tensor
                    default:
                        //no section needs to be read for these types
                        break;
                }
            }
            return sectionsRequiredToBeRead;
        }

        private bool readGroundwaterResults(HashSet<ulong> solidTypes, HashSet<ResultsSolidsMetaData.SOLID_DATA_TYPES> newlyReadTypes, bool automating)
        {
            // Returns false only if the groundwater file cannot be opened, in which case
            // GWFileRead and the discharge sections are left unchanged.
            bool retVal = true;

            String gwFilename = ResultsSolidsMetaData.getResultsGroundwaterFilename(this.OtherMaterialResults.Cache.BaseFileName, this.OtherMaterialResults.CurrentStage, this.OtherMaterialResults.CurrentSRF, OtherMaterialResults.Cache.Project, OtherMaterialResults.Cache.SRFValueToIndex);

            //open the file and seek to the main groundwater results
            TokenFileReader fileReader = new TokenFileReader();
            if (!fileReader.Open(gwFilename))
            {
                return false;
            }

            //read in the header information
            fileReader.SeekToToken("HEADER");
            double version = fileReader.Reader.ReadDouble();
            fileReader.Reader.ReadUInt64();//num_nodes
            fileReader.Reader.ReadUInt64();//num_gauss_points
            // The groundwater header holds a discharge section count after the node and Gauss
            // point counts and before the optional engine version.
            UInt64 numDischargePoints = fileReader.Reader.ReadUInt64();
            if (RESULTS_FILE_VERSION_WITH_ENGINE_VERSION <= version)
            {
                fileReader.Reader.ReadDouble();//engine_version
            }

            // The collection is replaced on each read, so sections from an earlier read do not
            // remain.
            this._dischargeSectionResults = new ResultsSolidsMetaData.DischargeSectionResultsCollectionBySectionID();

            fileReader.SeekToToken("DISCHARGE_SECTION_DATA");
            for (int i = 0; i < (int)numDischargePoints; ++i)
            {
                // Each record is a 64-bit section ID followed by the seepage and two storage
                // values, read for exactly the count from the header.
                ResultsSolidsMetaData.DischargeSectionResults results = default(ResultsSolidsMetaData.DischargeSectionResults);
                results.sectionID = (int)fileReader.Reader.ReadUInt64();
                results.seepage = fileReader.Reader.ReadDouble();
                results.storageN = fileReader.Reader.ReadDouble();
                results.storageN1 = fileReader.Reader.ReadDouble();
                this._dischargeSectionResults.Add(results);
            }
            fileReader.Close();

            // Set before the ensure loop, so groundwater types pass the file check in
            // ComputeMinMaxValue.
            this.GWFileRead = true;

            //make sure the specified result types are available for the Results
            if (!automating)
            {
                foreach (ulong type in solidTypes)
                {
                    // Besides groundwater types, total stress types not yet read are ensured here,
                    // because deriving them may need pore pressure that only became available with
                    // this file.
                    if (this.SolidsResultsMetaData.getSolidTypeRequiresGroundwaterData(type) || (ResultsSolidsMetaData.isATotalStressType(type) && !this.getDataTypeRead(type)))
                    {
                        //total stresses that haven't been read yet might still require groundwater data
                        this.ensureSolidResultsAvailableForStage(type, out var newTypes);
                        if (newlyReadTypes != null)
                        {
                            foreach (ResultsSolidsMetaData.SOLID_DATA_TYPES nt in newTypes)
                            {
                                newlyReadTypes.Add(nt);
                            }
                        }
                    }
                }
            }

            //compute summary statistics 
            this.ComputeDischargeSectionMinMaxValues();

            return retVal;
        }

        private bool readInterfaceResults()
        {
            bool retVal = true;

            //initialize the spring stats
            this._springIDs = new Dictionary<ulong, (ulong, Vector3D)>();

            if (0 < _springIDs.Count)
            {

                using (StreamReader f = new StreamReader(Alphaleonis.Win32.Filesystem.File.Open(ResultsSolidsMetaData.getResultsInterfacesFilename(this.OtherMaterialResults.Cache.BaseFileName, this.OtherMaterialResults.CurrentStage, this.OtherMaterialResults.CurrentSRF, this.OtherMaterialResults.Cache.Project, this.OtherMaterialResults.Cache.SRFValueToIndex), FileMode.Open, FileAccess.Read)))
                {
                    ulong springIndex = 0;
                    ulong numSprings = 0;
                    InterfaceFileDataType currentType = InterfaceFileDataType.NONE;
                    string line = f.ReadLine();
                    while (line != null)
                    {
                        if (!(line == "" || string.Compare(line, 0, "#", 0, 1) == 0 || string.Compare(line, 0, "Time", 0, 4) == 0 || string.Compare(line, 0, "ELEMENT_NODE_MATERIAL", 0, 21) == 0))//header or data lines
                        {
                            //determine a) if this is the start of some new section
                            if (string.Compare(line, 0, "SPRING_REACTION_FORCE", 0, 21) == 0)
                            {
                                currentType = InterfaceFileDataType.SPRING;
                                numSprings = Convert.ToUInt64(line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[1]);
                                springIndex = 0;
                            }

                            else if (currentType == InterfaceFileDataType.LINE_INTERFACE)
                            {

                            }
                            else if (currentType == InterfaceFileDataType.SPRING)
                            {
                                string[] tokens = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                                ulong lineOrSprngIdx = Convert.ToUInt64(tokens[0]);
                                ulong springNumber = Convert.ToUInt64(tokens[1]);


                                //only springs that are already known are used
                                if (this._springIDs.TryGetValue(lineOrSprngIdx, out var loadIDs))
                                {
                                    Vector3D force = new Vector3D(double.MaxValue, double.MaxValue, double.MaxValue);
                                    force.X = RFCPersistence.TryParse(tokens[2], double.MaxValue);
                                    force.Y = RFCPersistence.TryParse(tokens[3], double.MaxValue);
                                    force.Z = RFCPersistence.TryParse(tokens[4], double.MaxValue);
                                    this._largestSpringForce = Math.Max(this._largestSpringForce, force.Length);

                                    ++springIndex;
                                    if (springIndex == numSprings)
                                    {
                                        numSprings = 0;
                                        currentType = InterfaceFileDataType.NONE;
                                    }

                                }
                                else
                                {
                                    numSprings = 0;
                                    currentType = InterfaceFileDataType.NONE;
                                }
                            }

                        }
                        line = f.ReadLine();
                    }
                }

                //Compute SpringStats
                if (retVal)
                {
                    this.ComputeSpringMinMaxValues();
                }
                else
                {
                    this.clearSpringResults();
                }


            }
            else
            {
                retVal = false;
            }


            return retVal;
        }

        public bool readSpringResults()
        {
            // Parses this stage's text interfaces file for spring reaction forces and rebuilds
            // _springIDs and the four spring statistics. Returns true only if a
            // SPRING_REACTION_FORCE header with a positive count was found.
            bool retVal = false;

            //initialize the spring stats
            this._springIDs = new Dictionary<ulong, (ulong, Vector3D)>();

            int i = 0;
            // All four statistics slots are set to empty before parsing, so a stage without
            // springs reports empty statistics.
            for (i = 0; i < 4; i++)
            {
                this._springSummaryStats[i] = SummaryStatistics.getEmptyStats();
            }

            String interfacesFileName = ResultsSolidsMetaData.getResultsInterfacesFilename(this.OtherMaterialResults.Cache.BaseFileName, this.OtherMaterialResults.CurrentStage, this.OtherMaterialResults.CurrentSRF, OtherMaterialResults.Cache.Project, OtherMaterialResults.Cache.SRFValueToIndex);

            // If the file does not exist, the map stays empty and the false result clears spring
            // state.
            if (Alphaleonis.Win32.Filesystem.File.Exists(interfacesFileName))
            {

                using (StreamReader f = new StreamReader(Alphaleonis.Win32.Filesystem.File.Open(interfacesFileName, FileMode.Open, FileAccess.Read)))
                {
                    ulong springIndex = 0;
                    ulong numSprings = 0;
                    InterfaceFileDataType currentType = InterfaceFileDataType.NONE;
                    string line = f.ReadLine();
                    while (line != null)
                    {
                        // Blank lines and lines starting with '#', 'Time' or
                        // 'ELEMENT_NODE_MATERIAL' are skipped. string.Compare with a length
                        // compares only that many leading characters, so these are prefix tests.
                        if (!(line == "" || string.Compare(line, 0, "#", 0, 1) == 0 || string.Compare(line, 0, "Time", 0, 4) == 0 || string.Compare(line, 0, "ELEMENT_NODE_MATERIAL", 0, 21) == 0))//header or data lines
                        {
                            //determine a) if this is the start of some new section
                            if (string.Compare(line, 0, "SPRING_REACTION_FORCE", 0, 21) == 0)
                            {
                                // A header line gives, as its second token, the number of spring
                                // records that follow. Example: 'SPRING_REACTION_FORCE 3' expects
                                // three records.
                                currentType = InterfaceFileDataType.SPRING;
                                numSprings = Convert.ToUInt64(line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[1]);
                                springIndex = 0;
                                if (numSprings > 0)
                                {
                                    retVal = true;
                                }
                            }
                            else if (currentType == InterfaceFileDataType.LINE_INTERFACE)
                            {

                            }
                            else if (currentType == InterfaceFileDataType.SPRING)
                            {
                                // A spring record has six space-separated tokens: an index used as
                                // the key, a boundary or element index, the spring number, and the
                                // X, Y and Z forces. Force tokens are parsed with MaxValue as the
                                // fallback value.
                                string[] tokens = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                                ulong lineOrSprngIdx = Convert.ToUInt64(tokens[0]);
                                ulong boundOrElementIdx = Convert.ToUInt64(tokens[1]);
                                ulong springNumber = Convert.ToUInt64(tokens[2]);

                                Vector3D force = new Vector3D(double.MaxValue, double.MaxValue, double.MaxValue);
                                force.X = RFCPersistence.TryParse(tokens[3], double.MaxValue);
                                force.Y = RFCPersistence.TryParse(tokens[4], double.MaxValue);
                                force.Z = RFCPersistence.TryParse(tokens[5], double.MaxValue);

                                // A repeated index overwrites the earlier record.
                                this._springIDs[lineOrSprngIdx] = (springNumber, force);
                                this._largestSpringForce = Math.Max(this._largestSpringForce, force.Length);

                                ++springIndex;
                                // After the announced number of records, parsing returns to the
                                // no-section state until the next header.
                                if (springIndex == numSprings)
                                {
                                    numSprings = 0;
                                    currentType = InterfaceFileDataType.NONE;
                                }
                            }
                        }
                        line = f.ReadLine();
                    }
                }
            }

            //Compute SpringStats
            if (retVal)
            {
                this.ComputeSpringMinMaxValues();
            }
            else
            {
                this.clearSpringResults();
            }

            return retVal;
        }

        /// <summary>
        /// Compute the spring min max values (x, y, z and total force) and store them in the spring summary statistics; uses NumericalDataSet class to compute stats
        /// </summary>
        public void ComputeSpringMinMaxValues()
        {
            // Each slot is reset and its max set to double.MinValue before it is refilled.
            this._springSummaryStats[0].Reset();
            this._springSummaryStats[0].max = double.MinValue;
            this._springSummaryStats[1].Reset();
            this._springSummaryStats[1].max = double.MinValue;
            this._springSummaryStats[2].Reset();
            this._springSummaryStats[2].max = double.MinValue;
            this._springSummaryStats[3].Reset();
            this._springSummaryStats[3].max = double.MinValue;

            //each of the 4 data sets is stored in a differnt data set
            NumericalDataSet xForcesDataSet = new NumericalDataSet();
            xForcesDataSet.initialize_data(this._springIDs.Count);
            NumericalDataSet yForcesDataSet = new NumericalDataSet();
            yForcesDataSet.initialize_data(this._springIDs.Count);
            NumericalDataSet zForcesDataSet = new NumericalDataSet();
            zForcesDataSet.initialize_data(this._springIDs.Count);
            NumericalDataSet totalForcesDataSet = new NumericalDataSet();
            // totalForcesDataSet is sized like the other three data sets.
            totalForcesDataSet.initialize_data(this._springIDs.Count);

            foreach (KeyValuePair<ulong, (ulong, Vector3D)> p in this._springIDs)
            {
                //the current x, y, z for this spring on this stage
                double resultDX = p.Value.Item2.X;
                double resultDY = p.Value.Item2.Y;
                double resultDZ = p.Value.Item2.Z;

                // A spring contributes to all four sets only when all three components are valid,
                // so the four counts stay equal. Example: a force of (3, 0, 4) adds 3, 0 and 4 to
                // the component sets and 5 to the total set.
                if ((Math.Abs(resultDX) != double.MaxValue) && (Math.Abs(resultDY) != double.MaxValue) && (Math.Abs(resultDZ) != double.MaxValue))
                {
                    double totalF = Math.Sqrt((resultDX * resultDX) + (resultDY * resultDY) + (resultDZ * resultDZ));
                    //okay the value is good for both stats, now calculate.
                    xForcesDataSet.data_point = xForcesDataSet.data_point + resultDX;
                    yForcesDataSet.data_point = yForcesDataSet.data_point + resultDY;
                    zForcesDataSet.data_point = zForcesDataSet.data_point + resultDZ;
                    totalForcesDataSet.data_point = totalForcesDataSet.data_point + totalF;
                }
            }
            // The results are copied even when no spring qualified.
            this._springSummaryStats[0].mean = xForcesDataSet.mean;
            this._springSummaryStats[0].stdv = xForcesDataSet.std_dev;
            this._springSummaryStats[0].min = xForcesDataSet.min;
            this._springSummaryStats[0].max = xForcesDataSet.max;
            this._springSummaryStats[0].num_data = xForcesDataSet.num_data;

            this._springSummaryStats[1].mean = yForcesDataSet.mean;
            this._springSummaryStats[1].stdv = yForcesDataSet.std_dev;
            this._springSummaryStats[1].min = yForcesDataSet.min;
            this._springSummaryStats[1].max = yForcesDataSet.max;
            this._springSummaryStats[1].num_data = yForcesDataSet.num_data;


            this._springSummaryStats[2].mean = zForcesDataSet.mean;
            this._springSummaryStats[2].stdv = zForcesDataSet.std_dev;
            this._springSummaryStats[2].min = zForcesDataSet.min;
            this._springSummaryStats[2].max = zForcesDataSet.max;
            this._springSummaryStats[2].num_data = zForcesDataSet.num_data;

            this._springSummaryStats[3].mean = totalForcesDataSet.mean;
            this._springSummaryStats[3].stdv = totalForcesDataSet.std_dev;
            this._springSummaryStats[3].min = totalForcesDataSet.min;
            this._springSummaryStats[3].max = totalForcesDataSet.max;
            this._springSummaryStats[3].num_data = totalForcesDataSet.num_data;

        }

        private void clearSpringResults()
        {
            // Keeps every key and the first tuple item, but sets each force to MaxValue and resets
            // the largest force to double.MinValue.
            foreach (ulong i in this._springIDs.Keys)
            {
                ulong lineOrSprngIdx = this._springIDs[i].Item1;
                Vector3D force = new Vector3D(double.MaxValue, double.MaxValue, double.MaxValue);

                this._springIDs[i] = (lineOrSprngIdx, force);
            }
            this._largestSpringForce = double.MinValue;
        }

        /// <summary>
        /// Returns the live map, keyed by spring index, with the spring number and force vector as
        /// values.
        /// </summary>
        public Dictionary<ulong, (ulong, Vector3D)> SpringIDs() { return this._springIDs; }


        /// <summary>
        /// This enum stores all of the required section names for reading in the results.solids results and results.gw results.
        /// </summary>
        private enum SolidFileSections
        {
            /// <summary>
            /// Each value indexes SOLID_FILE_SECTION_NAMES, so a new member needs a name at the
            /// same position. NUM_SECTIONS has no name.
            /// </summary>
            DISPLACEMENT,
            PORE_WATER_PRESSURE,
            DISCHARGE_VELOCITY,
            DEGREE_OF_SATURATION,
            HYDRAULIC_GRADIENT,
            STRESS,
            TOTAL_STRESS,
            STRAIN,
            NUM_SECTIONS,
        }

        /// <summary>
        /// Identifies one material at one mesh node. The same node appears once for each distinct
        /// material ID and extra-elastic flag. Equality compares all three fields, so the key works
        /// as a dictionary key across stages.
        /// </summary>
        public struct NodeMaterialKey : IEquatable<NodeMaterialKey>
        {
            public NodeMaterialKey(UInt64 n, String m, bool i)
            {
                this.nodeIndex = n;
                this.materialID = m;
                this.isExtraElasticMaterial = i;
            }
            public UInt64 nodeIndex;       
            public string materialID;
            public bool isExtraElasticMaterial;
            public bool Equals(NodeMaterialKey other)
            {
                return this.nodeIndex == other.nodeIndex && this.materialID == other.materialID && this.isExtraElasticMaterial == other.isExtraElasticMaterial;
            }
            public override bool Equals(object obj)
            {
                // Only a boxed value of the same runtime type can be equal; null and other types
                // give false.
                if (obj == null || !this.GetType().Equals(obj.GetType()))
                {
                    return false;
                }
                else
                {
                    NodeMaterialKey castObj = (NodeMaterialKey)obj;
                    return this.Equals(castObj);
                }
            }
            public static bool operator ==(NodeMaterialKey k1, NodeMaterialKey k2)
            {
                return k1.Equals(k2);
            }
            public static bool operator !=(NodeMaterialKey k1, NodeMaterialKey k2)
            {
                return !k1.Equals(k2);
            }
            public override int GetHashCode()
            {
                // The hash combines the three field hashes with small odd multipliers, so keys
                // that are equal under Equals get the same hash.
                return (17 * this.nodeIndex.GetHashCode())
                     + (23 * this.materialID.GetHashCode())
                     + (13 * this.isExtraElasticMaterial.GetHashCode());
            }
        }
        /// <summary>
        /// One failure point of an element, with its raw bit field and anisotropic records.
        /// UpdateElementFailures can replace the anisotropic list of an existing entry.
        /// </summary>
        public class SolidResultInfo
        {
            public SolidResultInfo(Point3D failurePoint, ulong failureBitField, List<AnisotropicInfo> anisotropicInfos)
            {
                this.FailurePoint = failurePoint;
                this.FailureBitField = failureBitField;
                this.AnisotropicInfos = anisotropicInfos;
            }

            public List<AnisotropicInfo> AnisotropicInfos { get; set; }
            public ulong FailureBitField { get; set; }
            public Point3D FailurePoint { get; set; }
        }

        /// <summary>
        /// Parser state for the interfaces file. Only SPRING records are stored by
        /// readSpringResults.
        /// </summary>
        private enum InterfaceFileDataType
        {
            NONE,
            LINE_INTERFACE,
            SPRING,
        }

        #region data members

        /// <summary>
        /// Token names searched for in the solids and groundwater files, in SolidFileSections
        /// order.
        /// </summary>
        private static readonly String[] SOLID_FILE_SECTION_NAMES =
        {
            "DISPLACEMENT",
            "PORE_WATER_PRESSURE",
            "DISCHARGE_VELOCITY",
            "DEGREE_OF_SATURATION",
            "HYDRAULIC_GRADIENT",
            "STRESS",
            "TOTAL_STRESS",
            "STRAIN"
        };
        /// <summary>
        /// Data type IDs whose values are stored and accepted by ComputeMinMaxValue. The accessors
        /// return MaxValue for any type not in this set.
        /// </summary>
        private HashSet<UInt64> _dataTypesRead;
        /// <summary>
        /// Mesh node indices that carry at least one material, in ascending order.
        /// </summary>
        private List<UInt64> _nodeIDs;
        /// <summary>
        /// Maps a mesh node index to its position in _nodeIDs. It is used to test whether a node
        /// carries a material.
        /// </summary>
        private Dictionary<UInt64, int> _nodeIDToIndex;
        /// <summary>
        /// Flat per-node point results, NUM_POINT_RESULTS doubles for every mesh node.
        /// </summary>
        private double[] _nodeResults;
        /// <summary>
        /// Dense index of each node-material pair, assigned in the order read from the misc file.
        /// </summary>
        private Dictionary<NodeMaterialKey, int> _nodeMaterialIndices;
        private List<NodeMaterialKey> _nodeMaterials;
        /// <summary>
        /// Flat node-material results, NUM_ELEMENT_NODE_RESULTS doubles per pair.
        /// </summary>
        private double[] _nodeMaterialResults;
        /// <summary>
        /// Per-element predefined results, one list per element in mesh order, with MaxValue where
        /// nothing was computed.
        /// </summary>
        private List<List<double>> _elementResults;
        /// <summary>
        /// Discharge section results from the groundwater file, looked up by section ID.
        /// </summary>
        private ResultsSolidsMetaData.DischargeSectionResultsCollectionBySectionID _dischargeSectionResults;
        /// <summary>
        /// Statistics per data type ID, for predefined and user types.
        /// </summary>
        private Dictionary<UInt64, SummaryStatistics> _summaryStats;
        private SummaryStatistics _dischargeSectionSummaryStats;
        /// <summary>
        /// User data values per ID, an element-by-node matrix with MaxValue in unused slots.
        /// </summary>
        private Dictionary<UInt64, double[][]> _elementNodeUserResults;
        private Dictionary<UInt64, (UInt64, Vector3D)> _springIDs;  //map of spring index to a pair of spring number and force vector
        /// <summary>
        /// Largest spring force magnitude seen by the spring parsers. clearSpringResults resets it
        /// to double.MinValue.
        /// </summary>
        private double _largestSpringForce;

        #endregion

        /// <summary>
        /// Compares one data type between this stage and another as a normalised root-mean-square
        /// deviation. It takes the RMS of the differences over entries valid on both sides and
        /// divides by the larger of the two statistic ranges. Returns false when the storage
        /// layouts differ; NRMSD is then 0 if neither side has a valid minimum and 1 otherwise.
        /// </summary>
        public bool getDataTypeNRMSD(ResultsSolidsMetaData.SOLID_DATA_TYPES dataType, ResultsSolidsForStage otherSet, out double NRMSD)
        {
            double EPS = 0.000000001;
            bool vecNRMSDisFinite = true;
            UInt64 dType = (UInt64)dataType;
            NRMSD = double.MaxValue;


            // Each side qualifies when the file its type depends on was read. The two flags choose
            // between the full comparison and the fallbacks at the end.
            bool thisHasGWData = (this.SolidFileRead && !ResultsSolidsMetaData.IsSolidTypeAGroundwaterDataType(dType)) || (this.GWFileRead && ResultsSolidsMetaData.IsSolidTypeAGroundwaterDataType(dType));
            bool otherHasGWData = (otherSet.SolidFileRead && !ResultsSolidsMetaData.IsSolidTypeAGroundwaterDataType(dType)) || (otherSet.GWFileRead && ResultsSolidsMetaData.IsSolidTypeAGroundwaterDataType(dType));
            if (thisHasGWData && otherHasGWData)
            {
                bool setsMatch = true;
                UInt64 c = 0;
                double NRFD = 0;
                if (ResultsSolidsMetaData.IsSolidTypeANodeDataType(dType))
                {
                    // Node comparisons need identical ascending node lists. A mismatch at any
                    // position marks the sets as different and ends the loop.
                    if (this._nodeIDs.Count == otherSet._nodeIDs.Count)
                    {
                        for (int n = 0; n < this._nodeIDs.Count; ++n)
                        {
                            if (this._nodeIDs[n] != otherSet._nodeIDs[n])
                            {
                                setsMatch = false;
                                break;
                            }
                            double thisRslt = this._nodeResults[this._nodeIDs[n] * ResultsForStage.NUM_POINT_RESULTS + dType];
                            double otherRslt = otherSet._nodeResults[otherSet._nodeIDs[n] * ResultsForStage.NUM_POINT_RESULTS + dType];
                            if (Math.Abs(thisRslt) != double.MaxValue && Math.Abs(otherRslt) != double.MaxValue)
                            {
                                c++;
                                NRFD += (thisRslt - otherRslt) * (thisRslt - otherRslt);
                            }
                        }
                    }
                    else
                    {
                        setsMatch = false;
                    }
                }
                else if (SolidsResultsMetaData.IsSolidTypeAnElementDataType(dType))
                {
                    int numEles = this.OtherMaterialResults.Cache.Project.RS3ModelGraph.FEMeshNode.Msh.Elements.Count;
                    int otherNumEles = otherSet.OtherMaterialResults.Cache.Project.RS3ModelGraph.FEMeshNode.Msh.Elements.Count;
                    if (numEles == otherNumEles)
                    {
                        int typeIndex = ResultsSolidsMetaData.GetElementDataTypeIndexForSolidType(dType);
                        for (int n = 0; n < numEles; ++n)
                        {
                            double thisRslt = this._elementResults[n][typeIndex];
                            double otherRslt = otherSet._elementResults[n][typeIndex];
                            if (Math.Abs(thisRslt) != double.MaxValue && Math.Abs(otherRslt) != double.MaxValue)
                            {
                                c++;
                                NRFD += (thisRslt - otherRslt) * (thisRslt - otherRslt);
                            }
                        }
                    }
                    else
                    {
                        setsMatch = false;
                    }
                }
                else
                {
                    // Node-material arrays are compared block by block, using only the slot of
                    // dType within each block.
                    if (this._nodeMaterialResults.Length == otherSet._nodeMaterialResults.Length)
                    {
                        // Starts at the type's slot and steps by the block width, so each pair's
                        // slot is compared at the same array position on both sides. This requires
                        // both sides to have the same pair order.
                        for (int f = (int)dType - ResultsForStage.NUM_POINT_RESULTS; f < this._nodeMaterialResults.Length; f += ResultsForStage.NUM_ELEMENT_NODE_RESULTS)
                        {
                            double thisRslt = this._nodeMaterialResults[f];
                            double otherRslt = otherSet._nodeMaterialResults[f];
                            if (Math.Abs(thisRslt) != double.MaxValue && Math.Abs(otherRslt) != double.MaxValue)
                            {
                                c++;
                                NRFD += (thisRslt - otherRslt) * (thisRslt - otherRslt);
                            }
                        }
                    }
                    else
                    {
                        setsMatch = false;
                    }
                }


                if (setsMatch)
                {
                    if (0 < c)
                    {
                        // Example: differences of 0.3 and 0.4 over c = 2 give RMSD = sqrt(0.25 /
                        // 2), about 0.354. With ranges of 5 and 7, NRMSD is about 0.0505.
                        double RMSD = Math.Sqrt(NRFD / c);
                        double thisRange = this.SummaryStats[dType].max - this.SummaryStats[dType].min;
                        double otherRange = otherSet.SummaryStats[dType].max - otherSet.SummaryStats[dType].min;
                        double mRange = Math.Max(thisRange, otherRange);
                        // If both ranges are zero, maxima equal within EPS give 0 and different
                        // constants give 1.
                        if (0 < mRange)
                        {
                            NRMSD = RMSD / mRange;
                        }
                        else if (Math.Abs(this.SummaryStats[dType].max - otherSet.SummaryStats[dType].max) < EPS)
                        {
                            NRMSD = 0;
                        }
                        else
                        {
                            NRMSD = 1;
                        }
                    }
                    else
                    {
                        // If no entry is valid on both sides, the result is a perfect match of 0.
                        NRMSD = 0;
                    }
                }
                else
                {
                    vecNRMSDisFinite = false;
                    bool valid1 = !(this.SummaryStats[dType].min == double.MaxValue);
                    bool valid2 = !(otherSet.SummaryStats[dType].min == double.MaxValue);
                    if (!valid1 && !valid2)
                    {
                        NRMSD = 0;
                    }
                    else
                    {
                        NRMSD = 1;
                    }
                }
            }
            else if (thisHasGWData == otherHasGWData)
            {
                // If neither side read the needed file, the result is 0; if exactly one side has
                // data, it is 1.
                NRMSD = 0;
            }
            else
            {
                NRMSD = 1;
            }
            return vecNRMSDisFinite;
        }
    }




}
