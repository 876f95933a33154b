/*
 * Reads one stage's solid nodal results file into per-zone dictionaries of SolidNodalResult, and
 * derives per-node user values and per-data-type value sets from them. readResults runs the steps
 * in a fixed order. readSolidResults parses the header and zone blocks and routes each node into
 * VolumeResultMap or the raw joint store. PostProcessJointResults then moves joint nodes into
 * per-joint zones, ComputeUserData evaluates user expressions, and ComputeAllMinMaxValues fills
 * DataTypeNumericalDataSets. The column order parsed from the Results Order header is kept in
 * _contentTypeMap and reused by getDataTypeRead. getAllMinMaxValuesUsingReferenceStage builds
 * difference sets against another stage's instance.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using static Examine3.PrepComputeFile;
using LORRAVIA;

namespace Examine3
{
    /// <summary>
    /// One instance per stage. FileRead and SolidFileRead start false and are only ever set to
    /// true, so once a read succeeds they stay true for this instance.
    /// </summary>
    public class ResultsSolidsForStage
    {
        private Dictionary<ulong, double[][]> _elementNodeUserResults;

        /// <summary>
        /// Statistics per data type. The constructor seeds one empty entry per solid data type,
        /// SetSummaryStats swaps in the caller's dictionary, and discardUserData removes entries.
        /// </summary>
        private Dictionary<ulong, SummaryStatistics> _summaryStats;
        /// <summary>
        /// One value set per data type, seeded empty in the constructor. ComputeMinMaxValue clears
        /// and refills a type's entry, and adds an entry for an ID not yet present, such as new
        /// user data.
        /// </summary>
        public Dictionary<ulong, NumericalDataSet> DataTypeNumericalDataSets;

        public ResultsSolidsForStage(ResultsForStage otherMaterialResults)
        {
            // Assigned first because SolidsResultsMetaData, used just below, reads through
            // OtherMaterialResults.Cache and would throw NullReferenceException on a null
            // reference.
            OtherMaterialResults = otherMaterialResults;
            FileRead = false;
            SolidFileRead = false;

            // The same list from getAllSolidDataTypes(true) keys both dictionaries, so they start
            // with identical key sets.
            var dataTypes = SolidsResultsMetaData.getAllSolidDataTypes(true);
            _summaryStats = new Dictionary<ulong, SummaryStatistics>(dataTypes.Count);
            foreach (var dataType in dataTypes)
                _summaryStats.Add(dataType, SummaryStatistics.getEmptyStats());

            DataTypeNumericalDataSets = new Dictionary<ulong, NumericalDataSet>(dataTypes.Count);
            foreach (var dataType in dataTypes)
                DataTypeNumericalDataSets.Add(dataType, new NumericalDataSet());
        }
        public ResultsForStage OtherMaterialResults { get; private set; }
        public ResultsSolidsMetaData SolidsResultsMetaData { get { return OtherMaterialResults.Cache.SolidsResultsMetaData; } }
        public bool FileRead { get; private set; }

        public bool SolidFileRead { get; private set; }

        /// <summary>
        /// For each entry the per-node values are written before the value set for that ID is
        /// rebuilt. The rebuild only fills the set when SolidFileRead is true; otherwise it leaves
        /// an empty set for the ID.
        /// </summary>
        public void addUserData(IEnumerable<UserDataEntry> userDataEntries)
        {

            foreach (var userDataEntry in userDataEntries)
            {
                ComputeUserDataForNodes(userDataEntry.ID, userDataEntry.Name);
                ComputeMinMaxValue(userDataEntry.ID);
            }
        }
        /// <summary>
        /// Union of the latest userdata and ones read at the old IDs of {params deleted, unused, new}.
        /// Only relevant to actually reading results. <seealso cref="Results.UserDataIDToName"/> contains
        /// only the latest userIDs
        /// </summary>
        public static List<ulong> UserDataIncludingOldIDs { get; set; } = new List<ulong>();

        /// <summary>
        /// Only summary statistics entries are removed; the matching DataTypeNumericalDataSets
        /// entries and the per-node UserDataValue entries stay. IDs that are not present are
        /// ignored, because Dictionary.Remove just returns false.
        /// </summary>
        public void discardUserData(IEnumerable<ulong> userDataIDs)
        {
            foreach (ulong ID in userDataIDs)
                _summaryStats.Remove(ID);
        }

        public IReadOnlyDictionary<ulong, SummaryStatistics> SummaryStats { get { return _summaryStats; } }

        /// <summary>
        /// Replaces the reference, not the contents. Later changes the caller makes to newStats
        /// show through SummaryStats, and the entries seeded by the constructor are dropped.
        /// </summary>
        public void SetSummaryStats(Dictionary<ulong, SummaryStatistics> newStats)
        {
            _summaryStats = newStats;
        }

        public void AddSummaryStats(ulong dataType, SummaryStatistics newStat)
        {
            // The indexer adds a missing key or overwrites an existing one, so a repeated dataType
            // never throws.
            _summaryStats[dataType] = newStat;
        }

        /// <summary>
        /// Returns FileRead, which is only ever set to true, so the result reflects any successful
        /// read on this instance.
        /// </summary>
        public bool readResults(List<List<int>> pointToOZoneIndexMap, List<string> originalZoneIndexToUID, int lastSolidNodeIndex, int lastJointNodeIndex, string groundSurfaceUID,
            List<JointCollection> jointObjects, Dictionary<int, int> jointDuplicateToOriginalMap)
        {
            _elementNodeUserResults = new Dictionary<ulong, double[][]>();
            // Order matters. Joint zones are added to VolumeResultMap before user values are
            // computed over it. The flags are set before ComputeAllMinMaxValues, because
            // ComputeMinMaxValue does no gathering while SolidFileRead is false. On a first read,
            // the min/max calls inside ComputeUserData therefore only clear their sets.
            if (readSolidResults(pointToOZoneIndexMap, originalZoneIndexToUID, lastSolidNodeIndex, lastJointNodeIndex, groundSurfaceUID))
            {
                PostProcessJointResults(jointObjects, jointDuplicateToOriginalMap);

                ComputeUserData();

                FileRead = true;
                SolidFileRead = true;

                ComputeAllMinMaxValues();
            }
            return FileRead;
        }
        /// <summary>
        /// Expected layout: header label lines (version, Results Order, blank labels), then blocks
        /// that each start with a Results For Merged Zone line followed by data lines. Returns
        /// false for a missing or empty file, an unparsable version or zone number, a missing
        /// NODE_ID column or a bad node ID.
        /// </summary>
        private bool readSolidResults(List<List<int>> pointToOZoneIndexMap, List<string> originalZoneIndexToUID, int lastSolidNodeIndex, int lastJointNodeIndex, string groundSurfaceUID)
        {
            string filename = ResultsSolidsMetaData.getResultsSolidsFilename(OtherMaterialResults.Cache.BaseFileName, OtherMaterialResults.CurrentStage, OtherMaterialResults.Cache.Project);

            // Rebuilt before the file checks, so a failed read still leaves one empty map per zone
            // UID. Add throws ArgumentException if originalZoneIndexToUID holds the same UID
            // twice, or if the ground surface UID equals one of them.
            VolumeResultMap = new Dictionary<string, Dictionary<int, SolidNodalResult>>();
            foreach (var UID in originalZoneIndexToUID)
            {
                VolumeResultMap.Add(UID, new Dictionary<int, SolidNodalResult>());
            }

            if (groundSurfaceUID != null)
                VolumeResultMap.Add(groundSurfaceUID, new Dictionary<int, SolidNodalResult>());

            double fileVersion = 0.0;

            bool isOverallHeader = true;
            int currentLine = -1;

            if (!Alphaleonis.Win32.Filesystem.File.Exists(filename))
                return false;

            string[] lines = Alphaleonis.Win32.Filesystem.File.ReadAllLines(filename);
            if (lines.Length < 1)
                return false;

            while (isOverallHeader)
            {
                // Running out of lines before reaching a zone header means the file has no result
                // blocks.
                if (++currentLine >= lines.Count())
                    return false;

                string theName, theValue;
                Results.ParseHeaderLabelValueFromLine(lines[currentLine], out theName, out theValue);

                switch (theName)
                {
                    case "Examine3 Results Version":
                        {
                            // Uses invariant culture with AllowThousands, so "1.5" and "1,000.5"
                            // both parse and a comma is never taken as the decimal separator.
                            if (!Double.TryParse(theValue, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out fileVersion))
                                return false;
                            else
                                break;
                        }
                    case "Results Order":
                        {
                            // Builds _contentTypeMap, the column order of every data line: token i
                            // of a data line is stored under _contentTypeMap[i].
                            Results.InitializeResultMapFromHeaderLine<SOLID_FILE_CONTENTS>(theValue, out _contentTypeMap, SolidNodalResult.GetFileContentTypeFromFileLabel);
                        }
                        break;
                    // Leaves currentLine on this line, so the block loop below parses it again as
                    // its first zone header.
                    case "Results For Merged Zone":
                        isOverallHeader = false;
                        break;
                    // Empty and whitespace-only labels are skipped, so blank lines may separate
                    // header entries.
                    case "": break;
                    case "\n": break;
                    case "\r": break;
                    case "\t": break;
                    case " ": break;
                    // Any unrecognized label also ends the header. The block loop then requires a
                    // zone header at currentLine, so such a file is rejected.
                    default:
                        isOverallHeader = false;
                        break;
                }
            }
            // Without a Results Order line no data line can be read.
            if (_contentTypeMap == null)
                return false;
            // Joint nodes are kept here rather than placed straight into VolumeResultMap, because
            // PostProcessJointResults decides which joint they belong to.
            _rawJointAndGroundSurfaceData = new Dictionary<int, SolidNodalResult>();
            // Offsets that turn zero-based node IDs into keys. With lastSolidNodeIndex 99 and
            // lastJointNodeIndex 149, node 100 is stored under joint key 0 and node 150 under
            // ground surface key 0.
            int groundSurfaceIndexStart = lastSolidNodeIndex + 1;
            int groundSurfaceBasedJointResultsIndexStart = lastJointNodeIndex + 1;
            //This should never throw out of bounds error, as lines.Count() - 1 means we are accessing the last line in the array,
            //and this indexer happens in the body of the while loop.
            while (currentLine < lines.Count())
            {
                // Each pass handles one block, and currentLine must sit on a Results For Merged
                // Zone line here or the read fails.
                string theName, theValue;
                Results.ParseHeaderLabelValueFromLine(lines[currentLine], out theName, out theValue);

                if (theName != "Results For Merged Zone")
                    return false;

                currentLine++;

                int mergedZoneIndex;
                if (!Int32.TryParse(theValue, out mergedZoneIndex))
                    return false;
                // The zone number is 1-based in the file and made 0-based here.
                mergedZoneIndex--;
                Dictionary<int, SolidNodalResult> tabResults = new Dictionary<int, SolidNodalResult>();
                bool isDataContentLine = true;

                // NODE_ID must be a listed column; its position tells which token of each line
                // holds the node number.
                var indexOfNodeID = _contentTypeMap.IndexOf(SOLID_FILE_CONTENTS.NODE_ID);

                if (indexOfNodeID < 0) return false;

                // The line that ends a block is consumed by the post-increment, so the next zone
                // header must come directly after it. The file must also end with such a closing
                // line after its last block.
                while (isDataContentLine)
                {
                    string[] splitDataContentLine = lines[currentLine++].Split(' ');
                    // A data line splits on single spaces into one more token than there are
                    // columns; for example, three columns and the text "1 0.5 0.2 " give four
                    // tokens, the last one empty. Any other count, such as a blank line giving one
                    // token, ends the block.
                    if (splitDataContentLine.Length - 1 == _contentTypeMap.Count)
                    {

                        int nodeID;
                        if (!Int32.TryParse(splitDataContentLine[indexOfNodeID], out nodeID))
                            return false;
                        // Node numbers are 1-based in the file. From here on they are zero-based
                        // and compared with lastSolidNodeIndex and lastJointNodeIndex.
                        nodeID--;

                        SolidNodalResult theSolidResult = new SolidNodalResult(OtherMaterialResults.Cache.Project.ResultsToUse);

                        for (int i = 0; i < _contentTypeMap.Count; i++)
                        {
                            // Each token is passed with its column's label; turning the text into
                            // a value is left to SetResultValueFromFileLabel.
                            theSolidResult.SetResultValueFromFileLabel(_contentTypeMap[i], splitDataContentLine[i]);
                        }
                        // The material is looked up by the zero-based node ID for this stage and
                        // attached before PostProcessResults, so post-processing sees it.
                        if (OtherMaterialResults.Cache.MaterialDataIncluded)
                        {
                            var mat = OtherMaterialResults.Cache.GetMaterialDataFromSolidNodeIndex(nodeID, OtherMaterialResults.CurrentStage);

                            theSolidResult.SetNewMaterial(mat);
                        }

                        //in support of computing strength factor per stage, rather than using max strength factor across all stages
                        theSolidResult.PostProcessResults();

                        // Routing by zero-based ID. A solid node goes into every original zone
                        // listed for it in pointToOZoneIndexMap, and all of them share one
                        // SolidNodalResult object. IDs up to lastJointNodeIndex become raw joint
                        // data. The rest go to the ground surface zone, or are dropped when
                        // groundSurfaceUID is null. A repeated solid ID within one block makes
                        // tabResults.Add throw, while repeated joint and ground entries overwrite.
                        if (nodeID <= lastSolidNodeIndex)
                        {
                            tabResults.Add(nodeID, theSolidResult);
                            foreach (int o_zone in pointToOZoneIndexMap[nodeID])
                                VolumeResultMap[originalZoneIndexToUID[o_zone]][nodeID] = theSolidResult;

                        }
                        else if (nodeID <= lastJointNodeIndex)
                            _rawJointAndGroundSurfaceData[nodeID - groundSurfaceIndexStart] = theSolidResult;
                        else if (groundSurfaceUID != null)//ground surface results
                            VolumeResultMap[groundSurfaceUID][nodeID - groundSurfaceBasedJointResultsIndexStart] = theSolidResult;

                    }
                    else
                    {
                        isDataContentLine = false;
                    }
                }
            }
            // NewJointTypesRead is only set here, and only to true, when the Results Order header
            // lists at least one joint column.
            if (_contentTypeMap.Intersect(JointDataTypes).Any())
                OtherMaterialResults.Cache.NewJointTypesRead = true;

            return true;
        }

        /// <summary>
        /// Walks every user data ID in Results.userDataDetails, writing node values before
        /// rebuilding that ID's value set.
        /// </summary>
        public void ComputeUserData()
        {
            foreach (var entry in Results.userDataDetails.UserDataIDToName)
            {
                var userDataID = entry.Key;
                var userDataName = entry.Value;
                ComputeUserDataForNodes(userDataID, userDataName);
                ComputeMinMaxValue(userDataID);
            }
        }
        /// <summary>
        /// Moves raw joint results into one VolumeResultMap zone per joint UID. A duplicate node
        /// finds its joint through the original's index in duplicateJointNodeToOriginal, but is
        /// stored under its own key, so both copies land in the same joint zone. Keys are the
        /// offsets from lastSolidNodeIndex + 1 used in readSolidResults, and FirstNodeIndex and
        /// LastNodeIndex are compared against them.
        /// </summary>
        public void PostProcessJointResults(List<JointCollection> jointObjects, Dictionary<int, int> duplicateJointNodeToOriginal)
        {
            // With no joint data, joint zones are not created at all. Otherwise each joint UID
            // gets a fresh map through the indexer, replacing any map it already had.
            if (_rawJointAndGroundSurfaceData == null || _rawJointAndGroundSurfaceData.Count == 0) return;

            //initialize dictionaries for each joint
            foreach (var jointObject in jointObjects)

                VolumeResultMap[jointObject.UIDOfJoint] = new Dictionary<int, SolidNodalResult>(jointObject.LastNodeIndex - jointObject.FirstNodeIndex);

            //put the results for the duplicates in the appropriate dictionary under their name.
            foreach (var s in _rawJointAndGroundSurfaceData)
            {
                var nodeNo = duplicateJointNodeToOriginal.ContainsKey(s.Key) ? duplicateJointNodeToOriginal[s.Key] : s.Key;
                string uid = null;

                // The first joint whose inclusive range holds the node wins: with ranges 0-9 and
                // 10-19, key 12 goes to the second. A node inside no range is dropped.
                foreach (var jointObject in jointObjects)
                {
                    if (nodeNo >= jointObject.FirstNodeIndex && nodeNo <= jointObject.LastNodeIndex)
                    {
                        uid = jointObject.UIDOfJoint;
                        break;
                    }
                }

                if (uid != null)
                    VolumeResultMap[uid][s.Key] = s.Value;
            }
        }

        /// <summary>
        /// Stays null until a Results Order header is parsed, and is not reset when a new read
        /// starts.
        /// </summary>
        private List<SOLID_FILE_CONTENTS> _contentTypeMap;
        /// <summary>
        /// Maps a zone UID to its results keyed by node. Original zones use zero-based node IDs;
        /// joint and ground surface zones use the offsets set in readSolidResults. The same integer
        /// key can therefore appear in several zones for different nodes.
        /// </summary>
        public Dictionary<string, Dictionary<int, SolidNodalResult>> VolumeResultMap;
        /// <summary>
        /// Holds nodes whose zero-based ID lies above lastSolidNodeIndex and at most
        /// lastJointNodeIndex, keyed from 0. Ground surface nodes are not stored here.
        /// </summary>
        private Dictionary<int, SolidNodalResult> _rawJointAndGroundSurfaceData;
        /// <summary>
        /// Expression-bodied, so each access builds a new list. It is used to test whether any
        /// joint column appears in the file.
        /// </summary>
        List<SOLID_FILE_CONTENTS> JointDataTypes => new List<SOLID_FILE_CONTENTS>
        {
            SOLID_FILE_CONTENTS.NORMAL_DISPLACEMENT,
            SOLID_FILE_CONTENTS.TANGENTIAL_DISPLACEMENT,
            SOLID_FILE_CONTENTS.NORMAL_STRESS,
            SOLID_FILE_CONTENTS.SHEAR_STRESS,
            SOLID_FILE_CONTENTS.SLIP_TENDENCY,
            SOLID_FILE_CONTENTS.DILATION_TENDENCY
        };

        /// <summary>
        /// Rebuilds the set for every type from getAllSolidDataTypes(true); this only gathers
        /// values once SolidFileRead is true.
        /// </summary>
        private void ComputeAllMinMaxValues()
        {
            foreach (ulong dataType in SolidsResultsMetaData.getAllSolidDataTypes(true))
                ComputeMinMaxValue(dataType);
        }
        /// <summary>
        /// Always clears the set first, so a call while SolidFileRead is false leaves the set empty
        /// and returns false. After a read it returns true even when a type was skipped for not
        /// being a node data type. IDs below the SOLID_DATA_TYPES count are built-in results;
        /// larger IDs take the element branch, which reads through the ulong GetResult overload.
        /// </summary>
        private bool ComputeMinMaxValue(ulong dataType)
        {
            bool retVal = false;
            NumericalDataSet dataSet = null;
            if (!DataTypeNumericalDataSets.TryGetValue(dataType, out dataSet))
            {
                dataSet = new NumericalDataSet();
                DataTypeNumericalDataSets.Add(dataType, dataSet);
            }
            dataSet.clear_data();

            if (SolidFileRead)
            {
                if (dataType < (ulong)EnumUtil<SOLID_DATA_TYPES>.Count) // solid result
                {
                    if (ResultsSolidsMetaData.IsSolidTypeANodeDataType(dataType) && VolumeResultMap != null)
                    {
                        // alreadyRead keeps the first value per node key across zones. A solid
                        // node listed in several original zones is counted once, and later zones
                        // holding the same key add nothing.
                        HashSet<int> alreadyRead = new HashSet<int>();
                        List<double> minMaxCalculationList = new List<double>();
                        foreach (var zone in VolumeResultMap)
                        {
                            foreach (var nodeResultPair in zone.Value)
                            {
                                if (alreadyRead.Add(nodeResultPair.Key))
                                    minMaxCalculationList.Add(nodeResultPair.Value.GetResult((SOLID_DATA_TYPES)dataType));
                            }
                        }

                        if (_rawJointAndGroundSurfaceData != null && _rawJointAndGroundSurfaceData.Count > 0)
                        {
                            var jointAndGroundSurfaceResultsList= new List<double>(_rawJointAndGroundSurfaceData.Count);
                            foreach (var rawResultPair in _rawJointAndGroundSurfaceData)
                            {
                                jointAndGroundSurfaceResultsList.Add(rawResultPair.Value.GetResult((SOLID_DATA_TYPES)dataType));
                            }
                            minMaxCalculationList.AddRange(jointAndGroundSurfaceResultsList);

                        }

                        // initialize_data receives the count including NaN entries; NaN values are
                        // then skipped when points are fed.
                        dataSet.initialize_data(minMaxCalculationList.Count);
                        foreach (var dataValue in minMaxCalculationList)
                    {
                      if (!dataValue.IsNaN())
                        dataSet.data_point = dataValue;
                    }
                }

                }
                else//element result
                {
                    // Every zone entry is fed here without a per-node check, and initialize_data
                    // is not called.
                    foreach (var zone in VolumeResultMap)
                    {
                        foreach (var nodeResultPair in zone.Value)
                        {
                            var double_value = nodeResultPair.Value.GetResult(dataType);

                            if (!double.IsNaN(double_value))
                                dataSet.data_point = double_value;
                        }
                    }

                    // Removes and re-adds the same dataSet object that is already stored under
                    // this key.
                    DataTypeNumericalDataSets.Remove(dataType);
                    DataTypeNumericalDataSets.Add(dataType, dataSet);
                }

                retVal = true;

            }

            return retVal;
        }

        /// <summary>
        /// Builds one value set per data type from the node-by-node difference between this stage
        /// and referenceResultsSolids. For each key the last zone visited wins, unlike
        /// ComputeMinMaxValue, which keeps the first. A reference value that is missing or NaN
        /// counts as 0: current 5.0 with reference 2.0 gives 3.0, and with no reference value it
        /// gives 5.0. A NaN current value adds nothing. Returns an empty dictionary while
        /// SolidFileRead is false.
        /// </summary>
        public Dictionary<ulong, NumericalDataSet> getAllMinMaxValuesUsingReferenceStage(ResultsSolidsForStage referenceResultsSolids)
        {
            Dictionary<ulong, NumericalDataSet> retVal = new Dictionary<ulong, NumericalDataSet>();


            foreach (ulong dataType in SolidsResultsMetaData.getAllSolidDataTypes(true))
            {
                if (SolidFileRead)
                {
                    NumericalDataSet resultSet = new NumericalDataSet();
                    // If either map is null, the type still gets a set, but an empty one.
                    if (VolumeResultMap != null && referenceResultsSolids.VolumeResultMap != null)
                    {
                        Dictionary<int, double> currentAllResultsPerNode = new Dictionary<int, double>();
                        Dictionary<int, double> referenceAllResultsPerNode = new Dictionary<int, double>();
                        foreach (var zone in VolumeResultMap)
                        {
                            foreach (var nodeResultPair in zone.Value)
                            {
                                    currentAllResultsPerNode[nodeResultPair.Key] = nodeResultPair.Value.GetResult((SOLID_DATA_TYPES)dataType);
                            }
                        }
                        foreach (var zone in referenceResultsSolids.VolumeResultMap)
                        {
                            foreach (var nodeResultPair in zone.Value)
                            {
                                    referenceAllResultsPerNode[nodeResultPair.Key] = nodeResultPair.Value.GetResult((SOLID_DATA_TYPES)dataType);
                            }
                        }

                        // Reference joint values are merged only when this stage itself has joint
                        // data.
                        if (_rawJointAndGroundSurfaceData != null && _rawJointAndGroundSurfaceData.Count > 0)
                        {
                            foreach (var rawResultPair in _rawJointAndGroundSurfaceData)
                            {
                                currentAllResultsPerNode[rawResultPair.Key] = rawResultPair.Value.GetResult((SOLID_DATA_TYPES)dataType);
                            }
                            // The reference stage's raw joint data is null when its read failed;
                            // its values then count as missing.
                            if (referenceResultsSolids._rawJointAndGroundSurfaceData != null)
                            foreach (var rawResultPair in referenceResultsSolids._rawJointAndGroundSurfaceData)
                            {
                                referenceAllResultsPerNode[rawResultPair.Key] = rawResultPair.Value.GetResult((SOLID_DATA_TYPES)dataType);
                            }
                        }

                        resultSet.initialize_data(currentAllResultsPerNode.Count);
                        foreach (var currentResultNodePair in currentAllResultsPerNode)
                        {
                            
                            double currentDoubleValue = currentResultNodePair.Value;
                            if (!currentDoubleValue.IsNaN())
                            {
                                double referenceStageDoubleValue = 0;
                                double dataValue;
                                if (referenceAllResultsPerNode.TryGetValue(currentResultNodePair.Key, out dataValue) && !dataValue.IsNaN())
                                    referenceStageDoubleValue = dataValue;

                                resultSet.data_point = currentDoubleValue - referenceStageDoubleValue;//difference
                            }
                        }

                    }

                    retVal.Add(dataType, resultSet);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Updates the <see cref="UserDataValue"/> array
        /// </summary>
        /// <param name="data_type"></param>
        /// <param name="name"></param>
        public void ComputeUserDataForNodes(ulong data_type, string name)
        {
            // Writes a value for data_type into UserDataValue of every node result in every zone.
            // The expression is evaluated only for IDs at or above the SOLID_DATA_TYPES count that
            // getDataTypeRead does not report as file columns; every other case stores NaN. A
            // result object shared by several zones is evaluated once per zone it appears in.
            foreach (var zone in VolumeResultMap)
            {
                foreach (var nodeResultPair in zone.Value)
                {
                    var nodeID = nodeResultPair.Key;
                    var nodeResult = nodeResultPair.Value;

                    double uservalue = double.NaN;

                    // The check does not depend on the node. It casts data_type to
                    // SOLID_DATA_TYPES, so a user ID that matches no listed case reads as not
                    // present in the file.
                    var dataTypeRead = getDataTypeRead(data_type);
                    if (!dataTypeRead &&
                          data_type >= (ulong)EnumUtil<SOLID_DATA_TYPES>.Count)//if user data
                    {
                        uservalue = calculatedUserDataValue(nodeID, data_type, name, nodeResult);
                    }
                    nodeResult.UserDataValue[data_type] = uservalue;

                }
            }
        }


        /// <summary>
        /// Finds the expression by ID through the cache's name map and user data store, sets each
        /// variable label accepted by getIsValidUserDataVarLabel from this node's results, then
        /// evaluates. The parser belongs to the entry and is shared by all nodes, so setting and
        /// evaluating must happen together for each node, and calls for different nodes must not
        /// interleave.
        /// </summary>
        public double calculatedUserDataValue(int nodeID, ulong data_type, string name, SolidNodalResult nodalResult)
        {
            string varName;

            OtherMaterialResults.Cache.UserDataIDToName.TryGetValue(data_type, out varName);

            UserDataEntry entry;
            OtherMaterialResults.Cache.UserData.ReadOnlyTryGetValue(varName, out entry);

            var varNames = entry.parser.getVarNames();
            foreach (String name2 in varNames)
            {
                if (Results.getIsValidUserDataVarLabel(name2))
                {
                    // A label unknown to getExistingVarValue comes back as NaN and is passed to
                    // the parser as NaN.
                    double value = getExistingVarValue(name2, nodalResult);
                    entry.parser.setVarValue(name2, value);
                }
            }

            return entry.parser.eval();

        }
        /// <summary>
        /// Maps a user expression variable label to the node result it names. Labels match exactly
        /// and case-sensitively, and any label not listed yields NaN. For example, "dt" reads
        /// TOTAL_DISPLACEMENT and "x" reads LOC_X.
        /// </summary>
        public double getExistingVarValue(string varName,
            SolidNodalResult nodalResult)
        {
            double returnValue = double.NaN;

            switch (varName)
            {
                case "s1":
                    returnValue = nodalResult.GetResult(SOLID_DATA_TYPES.SIGMA_1);
                    break;
                case "s2":
                    returnValue = nodalResult.GetResult(SOLID_DATA_TYPES.SIGMA_2);
                    break;
                case "s3":
                    returnValue = nodalResult.GetResult(SOLID_DATA_TYPES.SIGMA_3);
                    break;
                case "mean":
                    returnValue = nodalResult.GetResult(SOLID_DATA_TYPES.MEAN_STRESS);
                    break;
                case "ds":
                    returnValue = nodalResult.GetResult(SOLID_DATA_TYPES.DIFFERENTIAL_STRESS);
                    break;
                case "vms":
                    returnValue = nodalResult.GetResult(SOLID_DATA_TYPES.VON_MISES_STRESS);
                    break;
                case "asr":
                    returnValue = nodalResult.GetResult(SOLID_DATA_TYPES.ANGELIER_STRESS_RATIO);
                    break;
                case "sxx":
                    returnValue = nodalResult.GetResult(SOLID_DATA_TYPES.SIGMA_XX);
                    break;
                case "syy":
                    returnValue = nodalResult.GetResult(SOLID_DATA_TYPES.SIGMA_YY);
                    break;
                case "szz":
                    returnValue = nodalResult.GetResult(SOLID_DATA_TYPES.SIGMA_ZZ);
                    break;
                case "sxy":
                    returnValue = nodalResult.GetResult(SOLID_DATA_TYPES.SIGMA_XY);
                    break;
                case "syz":
                    returnValue = nodalResult.GetResult(SOLID_DATA_TYPES.SIGMA_YZ);
                    break;
                case "sxz":
                    returnValue = nodalResult.GetResult(SOLID_DATA_TYPES.SIGMA_XZ);
                    break;
                case "dx":
                    returnValue = nodalResult.GetResult(SOLID_DATA_TYPES.DISPLACEMENT_X);
                    break;
                case "dy":
                    returnValue = nodalResult.GetResult(SOLID_DATA_TYPES.DISPLACEMENT_Y);
                    break;
                case "dz":
                    returnValue = nodalResult.GetResult(SOLID_DATA_TYPES.DISPLACEMENT_Z);
                    break;
                case "dt":
                    returnValue = nodalResult.GetResult(SOLID_DATA_TYPES.TOTAL_DISPLACEMENT);
                    break;
                case "sf":
                    returnValue = nodalResult.GetResult(SOLID_DATA_TYPES.STRENGTH_FACTOR);
                    break;
                case "x":
                    returnValue = nodalResult.GetResult(SOLID_DATA_TYPES.LOC_X);
                    break;
                case "y":
                    returnValue = nodalResult.GetResult(SOLID_DATA_TYPES.LOC_Y);
                    break;
                case "z":
                    returnValue = nodalResult.GetResult(SOLID_DATA_TYPES.LOC_Z);
                    break;
                case "pr":
                    returnValue = nodalResult.GetResult(SOLID_DATA_TYPES.POISSON_RATIO);
                    break;
                case "ym":
                    returnValue = nodalResult.GetResult(SOLID_DATA_TYPES.YOUNGS_MODULUS);
                    break;
                case "cmp":
                    returnValue = nodalResult.GetResult(SOLID_DATA_TYPES.COMPRESSIVE_STRENGTH);
                    break;
                case "mb":
                    returnValue = nodalResult.GetResult(SOLID_DATA_TYPES.MB_PARAM);
                    break;
                case "s":
                    returnValue = nodalResult.GetResult(SOLID_DATA_TYPES.S_PARAM);
                    break;
                case "a":
                    returnValue = nodalResult.GetResult(SOLID_DATA_TYPES.A_PARAM);
                    break;
                case "pc":
                    returnValue = nodalResult.GetResult(SOLID_DATA_TYPES.PEAK_COHESION);
                    break;
                case "pfa":
                    returnValue = nodalResult.GetResult(SOLID_DATA_TYPES.PEAK_FRICTION_ANGLE);
                    break;
                case "pts":
                    returnValue = nodalResult.GetResult(SOLID_DATA_TYPES.PEAK_TENSILE_STRENGTH);
                    break;
                case "sp":
                    returnValue = nodalResult.GetResult(SOLID_DATA_TYPES.SPALLING);
                    break;


                // These labels read the joint result types listed in JointDataTypes.
                case "un":
                    returnValue = nodalResult.GetResult(SOLID_DATA_TYPES.NORMAL_DISPLACEMENT);
                    break;
                case "ut":
                    returnValue = nodalResult.GetResult(SOLID_DATA_TYPES.TANGENTIAL_DISPLACEMENT);
                    break;
                case "tn":
                    returnValue = nodalResult.GetResult(SOLID_DATA_TYPES.NORMAL_STRESS);
                    break;
                case "tt":
                    returnValue = nodalResult.GetResult(SOLID_DATA_TYPES.SHEAR_STRESS);
                    break;
                case "slip":
                    returnValue = nodalResult.GetResult(SOLID_DATA_TYPES.SLIP_TENDENCY);
                    break;
                case "dil":
                    returnValue = nodalResult.GetResult(SOLID_DATA_TYPES.DILATION_TENDENCY);
                    break;
            }

            return returnValue;
        }

        /// <summary>
        /// Refreshes everything tied to the strength factor for this stage: the local value set,
        /// field points, stage stats, the cached model range (which is discarded) and the cache's
        /// interstage data. The local set is rebuilt first and stays empty if no solid file has
        /// been read.
        /// </summary>
        public void RecomputeStrengthFactorMinMaxValues()
        {
            var strengthFactorDatatype = (ulong)SOLID_DATA_TYPES.STRENGTH_FACTOR;
            ComputeMinMaxValue(strengthFactorDatatype);
            OtherMaterialResults.FieldPoints.RecomputeStrengthFactorMinMaxValues();
            OtherMaterialResults.CreateSolidStatsForResult(strengthFactorDatatype);
            SolidsResultsMetaData.discardModelSolidRange(strengthFactorDatatype);
            OtherMaterialResults.Cache.updateStrengthFactorInterstage();
        }

        /// <summary>
        /// Casts any ID, including user data IDs, to SOLID_DATA_TYPES; values matching no case in
        /// the overload below report false.
        /// </summary>
        public bool getDataTypeRead(ulong dataType)
        {
            return getDataTypeRead((SOLID_DATA_TYPES)dataType);
        }

        /// <summary>
        /// Reports whether the file's Results Order header listed the column behind a result type.
        /// Types with no case here, such as MEAN_STRESS or STRENGTH_FACTOR, return false. It needs
        /// _contentTypeMap, which exists only after a read has got past the Results Order header.
        /// </summary>
        public bool getDataTypeRead(SOLID_DATA_TYPES dataType)
        {
            // Initial value only; each case overwrites it, and the default case returns before it
            // is used.
            SOLID_FILE_CONTENTS typeToFind = SOLID_FILE_CONTENTS.DISPLACEMENT_X;
            switch (dataType)
            {
                case SOLID_DATA_TYPES.DISPLACEMENT_X:
                    typeToFind = SOLID_FILE_CONTENTS.DISPLACEMENT_X;
                    break;
                case SOLID_DATA_TYPES.DISPLACEMENT_Y:
                    typeToFind = SOLID_FILE_CONTENTS.DISPLACEMENT_Y;
                    break;
                case SOLID_DATA_TYPES.DISPLACEMENT_Z:
                    typeToFind = SOLID_FILE_CONTENTS.DISPLACEMENT_Z;
                    break;
                case SOLID_DATA_TYPES.SIGMA_XX:
                    typeToFind = SOLID_FILE_CONTENTS.SIGMA_XX;
                    break;
                case SOLID_DATA_TYPES.SIGMA_YY:
                    typeToFind = SOLID_FILE_CONTENTS.SIGMA_YY;
                    break;
                case SOLID_DATA_TYPES.SIGMA_ZZ:
                    typeToFind = SOLID_FILE_CONTENTS.SIGMA_ZZ;
                    break;
                case SOLID_DATA_TYPES.SIGMA_XY:
                    typeToFind = SOLID_FILE_CONTENTS.SIGMA_XY;
                    break;
                case SOLID_DATA_TYPES.SIGMA_XZ:
                    typeToFind = SOLID_FILE_CONTENTS.SIGMA_XZ;
                    break;
                case SOLID_DATA_TYPES.SIGMA_YZ:
                    typeToFind = SOLID_FILE_CONTENTS.SIGMA_YZ;
                    break;
                case SOLID_DATA_TYPES.SIGMA_1:
                    typeToFind = SOLID_FILE_CONTENTS.SIGMA_1;
                    break;
                case SOLID_DATA_TYPES.SIGMA_2:
                    typeToFind = SOLID_FILE_CONTENTS.SIGMA_2;
                    break;
                case SOLID_DATA_TYPES.SIGMA_3:
                    typeToFind = SOLID_FILE_CONTENTS.SIGMA_3;
                    break;
                // The location types map to NODE_ columns, the only cases where the two enum names
                // differ.
                case SOLID_DATA_TYPES.LOC_X:
                    typeToFind = SOLID_FILE_CONTENTS.NODE_X;
                    break;
                case SOLID_DATA_TYPES.LOC_Y:
                    typeToFind = SOLID_FILE_CONTENTS.NODE_Y;
                    break;
                case SOLID_DATA_TYPES.LOC_Z:
                    typeToFind = SOLID_FILE_CONTENTS.NODE_Z;
                    break;
                case SOLID_DATA_TYPES.JOINT_YIELDED:
                    typeToFind = SOLID_FILE_CONTENTS.JOINT_YIELDED;
                    break;
                case SOLID_DATA_TYPES.NORMAL_DISPLACEMENT:
                    typeToFind = SOLID_FILE_CONTENTS.NORMAL_DISPLACEMENT;
                    break;
                case SOLID_DATA_TYPES.TANGENTIAL_DISPLACEMENT:
                    typeToFind = SOLID_FILE_CONTENTS.TANGENTIAL_DISPLACEMENT;
                    break;
                case SOLID_DATA_TYPES.NORMAL_STRESS:
                    typeToFind = SOLID_FILE_CONTENTS.NORMAL_STRESS;
                    break;
                case SOLID_DATA_TYPES.SHEAR_STRESS:
                    typeToFind = SOLID_FILE_CONTENTS.SHEAR_STRESS;
                    break;
                case SOLID_DATA_TYPES.SLIP_TENDENCY:
                    typeToFind = SOLID_FILE_CONTENTS.SLIP_TENDENCY;
                    break;
                case SOLID_DATA_TYPES.DILATION_TENDENCY:
                    typeToFind = SOLID_FILE_CONTENTS.DILATION_TENDENCY;
                    break;
                default:
                    return false;
            }
            return _contentTypeMap.Contains(typeToFind);
        }
    }
}
