/*
 * Loads the joint results of one stage and one SRF value from a text or binary results file, then
 * derives per-node values on joint planar stack section layers from them. readResults picks the
 * reader by the engine file version, and the reader calls ensureResultsListsExist to create
 * containers filled with double.MaxValue, which the code treats as "no value". The reader then
 * fills failure codes, node pairs and per-element values, sets FileRead and calls processResults.
 * processResults averages element values onto layer nodes, derives tangent displacement and
 * traction from node displacements held by OtherMaterialResults, and computes summary statistics.
 * getNodeValue, getJointPlanarStackSectionLayerIDNodeIDValue and getDataTypeNRMSD read this state
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using File = Alphaleonis.Win32.Filesystem.File;
using LORRAVIA;

namespace RS3 {
    /*!
    * \brief Class that holds the results and meta data for a joint results binary for a single srf and stage.
    */
    public class ResultsJointsForStage {
        /*!
         * \brief Constructor that takes in the results for the non-joint materials of this stage.
         * \param otherMaterialResults The ResultsForStage instance refering to results on non-joint materials for this stage.
         */
        public ResultsJointsForStage(ResultsForStage otherMaterialResults) {
            // No file is read here, so FileRead stays false and every results container except the
            // statistics stays null until a reader succeeds.
            OtherMaterialResults = otherMaterialResults;
            FileRead = false;
            _elementResults = null;
            // Each joint data type the metadata lists, displayed or not, gets an empty statistics
            // entry up front. getDataTypeNRMSD indexes SummaryStats by type, and
            // ComputeMinMaxValue fetches and resets these entries rather than creating them, so
            // both rely on an entry existing for every type they handle.
            List<ulong> dataTypes = JointsResultsMetaData.getAllDisplayedAndNondisplayedJointDataTypes();
            _summaryStats = new Dictionary<ulong, SummaryStatistics>(dataTypes.Count);
            _summaryStats.Clear();
            foreach(ulong dataType in dataTypes) {
                SummaryStatistics stats = SummaryStatistics.getEmptyStats();
                _summaryStats.Add(dataType, stats);
            }
        }

        /// <summary>
        /// Per-node accumulator used only while averaging element values onto layer nodes. The four
        /// lists run in parallel: index i holds the ID, subtended angle, layer normal and result
        /// values of the i-th element touching the node. The initial MinValue, null and MaxValue
        /// fields mean "not computed yet" until addLayerNodeDataForAverage and
        /// divideLayerNodeDataForAverage overwrite them.
        /// </summary>
        private class NodeData {
            public List<int> elementIDsOnNode;
            public List<double> elementOnNodeAngles;
            public double angleTotal;
            public List<devDept.Geometry.Vector3D> elementOnNodeNormals;
            public devDept.Geometry.Vector3D averageNormal;
            public List<double[]> elementOnNodeGlobalResults;
            public double[] averageNodeResults;
            /// <summary>
            /// Sizes averageNodeResults. The averaging methods loop up to the numElementDataTypes
            /// they are given, which is 3 from computeGlobalJointPlanarStackSectionLayerNodeValues,
            /// so their indices stay inside this array.
            /// </summary>
            public int NUM_DATA_TYPES = 3;

            public NodeData() {
                elementIDsOnNode = new List<int>();
                elementOnNodeAngles = new List<double>();
                angleTotal = double.MinValue;
                elementOnNodeNormals = new List<devDept.Geometry.Vector3D>();
                averageNormal = null;
                elementOnNodeGlobalResults = new List<double[]>();
                averageNodeResults = new double[NUM_DATA_TYPES];
                for(int i = 0; i < NUM_DATA_TYPES; i++) {
                    averageNodeResults[i] = double.MaxValue;
                }
            }
        }

        /// <summary>
        /// State of the line-based text parser: NONE ignores data lines until the next block
        /// marker, ELEMENT_HEADER expects an element header or one of its node lines, and
        /// ELEMENT_DATA expects one result line per node on one side of the element.
        /// </summary>
        private enum JointFileDataType {
            NONE = 0,
            ELEMENT_HEADER = 1,
            ELEMENT_DATA = 2
        }

        /// <summary>
        /// Source of the current stage, SRF, cache, project, engine file version and the liner and
        /// solid displacements that the derived joint values are built from.
        /// </summary>
        public ResultsForStage OtherMaterialResults {
            get;
            private set;
        }

        /// <summary>
        /// Looked up through the cache on every access, so this instance keeps no metadata of its
        /// own.
        /// </summary>
        public ResultsJointsMetaData JointsResultsMetaData {
            get {
                return OtherMaterialResults.Cache.JointsResultsMetaData;
            }
        }

        /// <summary>
        /// Set only after a reader has taken in at least one element and processResults has run.
        /// getDataTypeNRMSD uses it to decide whether two sets can be compared value by value.
        /// </summary>
        public bool FileRead {
            get;
            private set;
        }



        /// <summary>
        /// Returns the failure combination of each requested ID that a reader stored; IDs never
        /// read are left out. Before any read the failure map is null and an empty dictionary comes
        /// back. An ID that was found and is listed twice makes Dictionary.Add throw, so callers
        /// pass distinct IDs.
        /// </summary>
        public IReadOnlyDictionary<int, ResultsJointsMetaData.JointGaussPointFailureCombinations> getJointFailures(IEnumerable<int> elementIDs) {
            Dictionary<int, ResultsJointsMetaData.JointGaussPointFailureCombinations> jointFailures = new Dictionary<int, ResultsJointsMetaData.JointGaussPointFailureCombinations>();
            if(_elementFailures != null) {
                foreach(int elementID in elementIDs) {
                    ResultsJointsMetaData.JointGaussPointFailureCombinations failure;
                    if(_elementFailures.TryGetValue(elementID, out failure)) {
                        jointFailures.Add(elementID, failure);
                    }
                }
            }
            return jointFailures;
        }

        /// <summary>
        /// Five dictionaries indexed by data type minus 3 (the same offset used in the readers),
        /// each mapping an element's elementID.Item5 to six values in modeler node slot order.
        /// Unread slots keep double.MaxValue.
        /// </summary>
        Dictionary<int, Tuple<double, double, double, double, double, double>>[] _elementResults;
        /// <summary>
        /// Recreated at the start of each read and filled by processResults with the data types
        /// whose statistics were computed.
        /// </summary>
        HashSet<ulong> _dataTypesRead;
        /// <summary>
        /// Pairs of (node ID, jointed node ID) from the element node IDs for the current stage,
        /// collected by both readers. Node data types below 3 are evaluated only for pairs in this
        /// set, and the order inside a pair matters.
        /// </summary>
        HashSet<Tuple<int, int>> _nodePairsThisStage;
        /// <summary>
        /// Failure code per engine element ID, as read from the file. An element that appears again
        /// overwrites its earlier code.
        /// </summary>
        Dictionary<int, ResultsJointsMetaData.JointGaussPointFailureCombinations> _elementFailures;
        /// <summary>
        /// Per layer, maps each mesh node ID to its partner node on the other side of the joint and
        /// an array of five values indexed by data type minus 3. Slots 0 to 2 come from the
        /// angle-weighted averaging; slots 3 and 4 hold the tangent displacement and traction that
        /// computeAllNonReadDataTypes derives.
        /// </summary>
        Dictionary<ResultsJointsMetaData.JointPlanarStackSectionLayerIdentifier, Dictionary<int, Tuple<int, double[]>>> _jointPlanarStackSectionLayerNodeResults;
        /// <summary>
        /// Per layer, maps each node ID to its averaged unit normal. Entries start as null
        /// placeholders in ensureResultsListsExist and are set in divideLayerNodeDataForAverage.
        /// </summary>
        Dictionary<ResultsJointsMetaData.JointPlanarStackSectionLayerIdentifier, Dictionary<int, devDept.Geometry.Vector3D>> _jointPlanarStackSectionLayerNodeNormals;
        /// <summary>
        /// One statistics entry per joint data type, created in the constructor and refreshed by
        /// ComputeMinMaxValue after each read.
        /// </summary>
        Dictionary<ulong, SummaryStatistics> _summaryStats;

        /// <summary>
        /// Null until a reader has called ensureResultsListsExist; afterwards it holds five
        /// read-only views, one per element data type.
        /// </summary>
        public IReadOnlyDictionary<int, Tuple<double, double, double, double, double, double>>[] elementResults {
            get {
                return _elementResults;
            }
        }


        public IReadOnlyDictionary<ulong, SummaryStatistics> SummaryStats {
            get {
                return _summaryStats;
            }
        }

        /// <summary>
        /// Compares this set with another for one data type and returns the root mean square
        /// difference divided by the larger of the two value ranges. For example, local values {1,
        /// 3} against other values {2, 3} give squared differences 1 and 0, so rmsd = sqrt(1/2) ≈
        /// 0.707. With ranges 2 and 1 the result is 0.707 / 2 ≈ 0.354. The return value is false
        /// only when both sets are loaded but their node structure differs; in that case nrmsd is 0
        /// or 1 as a coarse verdict.
        /// </summary>
        public bool getDataTypeNRMSD(ResultsJointsMetaData.JOINT_DATA_TYPES dataType, ResultsJointsForStage otherSet, out double nrmsd) {
            // Only used when both ranges are zero, to decide whether the two constant fields are
            // equal.
            double EPS = 1e-9;
            bool valid = true;
            ulong dtID = (ulong)dataType;
            // Every branch below overwrites this default, so a caller never receives MaxValue.
            nrmsd = double.MaxValue;

            if(FileRead && otherSet.FileRead) {
                bool sameNodeResults = true;
                uint numResults = 0;
                double accumulatedDifference = 0;

                // Node data types are compared pair by pair. The two sets must hold the same
                // number of node pairs, and every local pair must exist in the other set.
                if(ResultsJointsMetaData.isNodeDataType(dataType)) {
                    if(_nodePairsThisStage.Count == otherSet._nodePairsThisStage.Count) {
                        foreach(Tuple<int, int> nodePair in _nodePairsThisStage) {
                            if(!otherSet._nodePairsThisStage.Contains(nodePair)) {
                                sameNodeResults = false;
                                break;
                            }
                            // Both values are recomputed from the current displacements on each
                            // call rather than read from storage.
                            double localResult = getNodeValue(nodePair.Item1, nodePair.Item2, dataType);
                            double otherResult = otherSet.getNodeValue(nodePair.Item1, nodePair.Item2, dataType);
                            // A pair only counts when neither side holds the no-value marker;
                            // Math.Abs also excludes -MaxValue.
                            if(Math.Abs(localResult) != double.MaxValue && Math.Abs(otherResult) != double.MaxValue) {
                                numResults++;
                                accumulatedDifference += (localResult - otherResult) * (localResult - otherResult);
                            }
                        }
                    } else {
                        sameNodeResults = false;
                    }
                } else {
                    // Layer data types are stored in five-slot arrays, so the enum value minus 3
                    // selects the slot; for example a type numbered 4 reads slot 1.
                    int dataTypeID = ((int)dataType) - 3;
                    if(_jointPlanarStackSectionLayerNodeResults.Count == otherSet._jointPlanarStackSectionLayerNodeResults.Count) {
                        foreach(KeyValuePair<ResultsJointsMetaData.JointPlanarStackSectionLayerIdentifier, Dictionary<int, Tuple<int, double[]>>> localJointPsLayerResultsPair in _jointPlanarStackSectionLayerNodeResults) {
                            // The inner break below only leaves the node loop, so this check stops
                            // the layer loop once a mismatch has been found.
                            if(!sameNodeResults) {
                                break;
                            }
                            Dictionary<int, Tuple<int, double[]>> otherJointPsLayerResults;
                            // A layer present here but missing from the other set makes the node
                            // structure differ.
                            if(!otherSet._jointPlanarStackSectionLayerNodeResults.TryGetValue(localJointPsLayerResultsPair.Key, out otherJointPsLayerResults)) {
                                sameNodeResults = false;
                                break;
                            }
                            foreach(KeyValuePair<int, Tuple<int, double[]>> localResultPair in localJointPsLayerResultsPair.Value) {
                                Tuple<int, double[]> otherResult;
                                // Each local node of the layer must also exist in the other set's
                                // layer; missing nodes make the structure differ.
                                if(!otherJointPsLayerResults.TryGetValue(localResultPair.Key, out otherResult)) {
                                    sameNodeResults = false;
                                    break;
                                }
                                double localResult = localResultPair.Value.Item2[dataTypeID];
                                double otherResultValue = otherResult.Item2[dataTypeID];
                                if(Math.Abs(localResult) != double.MaxValue && Math.Abs(otherResultValue) != double.MaxValue) {
                                    numResults++;
                                    accumulatedDifference += (localResult - otherResultValue) * (localResult - otherResultValue);
                                }
                            }
                        }
                    } else {
                        sameNodeResults = false;
                    }
                }

                // RMSD is normalised by the larger of the two ranges taken from SummaryStats,
                // which ComputeMinMaxValue filled during processResults.
                if(sameNodeResults) {
                    if(0 < numResults) {
                        double rmsd = Math.Sqrt(accumulatedDifference / numResults);
                        double thisRange = SummaryStats[dtID].max - SummaryStats[dtID].min;
                        double otherRange = otherSet.SummaryStats[dtID].max - otherSet.SummaryStats[dtID].min;
                        double maxRange = Math.Max(thisRange, otherRange);
                        if(0 < maxRange) {
                            nrmsd = rmsd / maxRange;
                        } else if(Math.Abs(SummaryStats[dtID].max - otherSet.SummaryStats[dtID].max) < EPS) {
                            nrmsd = 0;
                        } else {
                            nrmsd = 1;
                        }
                    } else {
                        // Matching structure but no value that both sides hold counts as no
                        // difference.
                        nrmsd = 0;
                    }
                } else {
                    // Different node structures cannot be compared value by value. Two sets
                    // without any statistics (min still MaxValue) count as equal, and any other
                    // combination counts as fully different.
                    valid = false;
                    bool thisValid = SummaryStats[dtID].min != double.MaxValue;
                    bool otherValid = otherSet.SummaryStats[dtID].min != double.MaxValue;
                    if(!thisValid && !otherValid) {
                        nrmsd = 0;
                    } else {
                        nrmsd = 1;
                    }
                }
            } else if(FileRead == otherSet.FileRead) {
                nrmsd = 0;
            } else {
                nrmsd = 1;
            }

            return valid;
        }

        /// <summary>
        /// Creates each results container only if it is still null, so calling it again, as the
        /// text reader does for every element header, keeps everything already read. Element values
        /// are seeded for every element ID of the stage, and layer node values for every node and
        /// jointed node of the elements active in each layer of the stage. All slots start at
        /// double.MaxValue, so anything the file never supplies stays marked as no value.
        /// </summary>
        private void ensureResultsListsExist() {
            if(_nodePairsThisStage == null) {
                _nodePairsThisStage = new HashSet<Tuple<int, int>>();
            }
            if(_elementFailures == null) {
                _elementFailures = new Dictionary<int, ResultsJointsMetaData.JointGaussPointFailureCombinations>();
            }
            if(_elementResults == null) {
                // The element IDs seeded here decide which elements readers can store values for.
                // The binary reader skips elements missing from this set, and the text reader
                // indexes by element ID directly.
                HashSet<int> thisElementIDs = JointsResultsMetaData.getElementIDsForStage(OtherMaterialResults.CurrentStage);
                // Five slots, one per element data type; file data types map to a slot by
                // subtracting 3.
                int thisMaxElementResults = 5;
                _elementResults = new Dictionary<int, Tuple<double, double, double, double, double, double>>[thisMaxElementResults];
                for(int i = 0; i < thisMaxElementResults; i++) {
                    _elementResults[i] = new Dictionary<int, Tuple<double, double, double, double, double, double>>();
                    foreach(int elementID in thisElementIDs) {
                        // The six values follow the modeler node slots Item1..Item6 of the
                        // element.
                        _elementResults[i].Add(elementID, Tuple.Create(double.MaxValue, double.MaxValue, double.MaxValue, double.MaxValue, double.MaxValue, double.MaxValue));
                    }
                }
            }
            // The normals map is created inside the same null check, so the two layer maps always
            // exist together.
            if(_jointPlanarStackSectionLayerNodeResults == null) {
                int numElementCalculatedDataTypes = 5;
                _jointPlanarStackSectionLayerNodeResults = new Dictionary<ResultsJointsMetaData.JointPlanarStackSectionLayerIdentifier, Dictionary<int, Tuple<int, double[]>>>();
                _jointPlanarStackSectionLayerNodeNormals = new Dictionary<ResultsJointsMetaData.JointPlanarStackSectionLayerIdentifier, Dictionary<int, devDept.Geometry.Vector3D>>();
                foreach(ResultsJointsMetaData.JointPlanarStackSectionLayerIdentifier layerID in JointsResultsMetaData.getLayerIDsForStage(OtherMaterialResults.CurrentStage)) {
                    ResultsJointsMetaData.JointPlanarStackSectionLayer layer = JointsResultsMetaData.getLayerFromLayerID(layerID);
                    Dictionary<int, Tuple<int, double[]>> jpsLayerIDNodeResults = new Dictionary<int, Tuple<int, double[]>>();
                    _jointPlanarStackSectionLayerNodeResults.Add((ResultsJointsMetaData.JointPlanarStackSectionLayerIdentifier)layer.layerID, jpsLayerIDNodeResults);
                    Dictionary<int, devDept.Geometry.Vector3D> jointPlanarStackSectionLayerNodeNormals = new Dictionary<int, devDept.Geometry.Vector3D>();
                    _jointPlanarStackSectionLayerNodeNormals.Add((ResultsJointsMetaData.JointPlanarStackSectionLayerIdentifier)layer.layerID, jointPlanarStackSectionLayerNodeNormals);
                    foreach(ResultsJointsMetaData.JointPlanarStackSectionLayerElement element in layer.elements) {
                        // An element counts only while active: the current stage must not be
                        // before its installation stage, and its removal stage must be after the
                        // current stage. For example, with installation 2 and removal 5, stages 2
                        // to 4 include it and stages 1 and 5 skip it.
                        if(OtherMaterialResults.Cache.Project.lessThan(OtherMaterialResults.CurrentStage, element.installationStage) || OtherMaterialResults.Cache.Project.lessThanOrEqual(element.removalStage, OtherMaterialResults.CurrentStage)) {
                            continue;
                        }
                        // Lets the loop below read the six tuple slots by index, applying the same
                        // slot to the node tuple and the jointed node tuple.
                        Func<Tuple<int, int, int, int, int, int>, int>[] getters = new Func<Tuple<int, int, int, int, int, int>, int>[] {
                            (nodeIDs => nodeIDs.Item1),
                            (nodeIDs => nodeIDs.Item2),
                            (nodeIDs => nodeIDs.Item3),
                            (nodeIDs => nodeIDs.Item4),
                            (nodeIDs => nodeIDs.Item5),
                            (nodeIDs => nodeIDs.Item6)
                        };
                        ResultsJointsMetaData.JointPlanarStackSectionLayerElement.JointNodeIDsForStage nodeIDsForStage = element.getJointNodeIDsForStage(OtherMaterialResults.Cache.Project, OtherMaterialResults.CurrentStage);
                        // No node IDs for this stage means the element adds no nodes to the layer.
                        if(nodeIDsForStage == null) {
                            continue;
                        }
                        for(int i = 0; i < getters.Length; i++) {
                            int meshNodeID = getters[i](nodeIDsForStage.nodeIDs);
                            // -1 marks an empty slot. A node shared by several elements is added
                            // only once, so its partner is taken from the first active element
                            // that lists it.
                            if(meshNodeID != -1 && !jpsLayerIDNodeResults.ContainsKey(meshNodeID)) {
                                double[] dataTypeResults = new double[numElementCalculatedDataTypes];
                                for(int j = 0; j < numElementCalculatedDataTypes; j++) {
                                    dataTypeResults[j] = double.MaxValue;
                                }
                                // The partner is the same slot taken from the other tuple, so each
                                // node and its jointed node point at each other.
                                jpsLayerIDNodeResults.Add(meshNodeID, Tuple.Create(getters[i](nodeIDsForStage.jointedNodeIDs), dataTypeResults));
                                // Placeholder normal, replaced once averaging has run.
                                jointPlanarStackSectionLayerNodeNormals.Add(meshNodeID, null);
                            }
                            // The jointed side is seeded the same way, with its partner taken from
                            // the node tuple.
                            int meshJointedNodeID = getters[i](nodeIDsForStage.jointedNodeIDs);
                            if(meshJointedNodeID != -1 && !jpsLayerIDNodeResults.ContainsKey(meshJointedNodeID)) {
                                double[] dataTypeResults = new double[numElementCalculatedDataTypes];
                                for(int j = 0; j < numElementCalculatedDataTypes; j++) {
                                    dataTypeResults[j] = double.MaxValue;
                                }
                                jpsLayerIDNodeResults.Add(meshJointedNodeID, Tuple.Create(getters[i](nodeIDsForStage.nodeIDs), dataTypeResults));
                                jointPlanarStackSectionLayerNodeNormals.Add(meshJointedNodeID, null);
                            }
                        }
                    }
                }
            }
        }

        /*!
         * \brief Reads in the associated results file for the given srf and stage, if it exists.
         * \return True if the file was properly read in, false otherwise.
         */
        public bool readResults() {
            // Engine files older than the binary joint format are read as text. Both readers set
            // FileRead and run processResults themselves when they succeed.
            bool resultsRead = false;
            if(OtherMaterialResults.EngineFileVersion < Results.RESULTS_FILE_VERSION_WITH_BINARY_JOINT_RESULTS) {
                resultsRead = readResultsText();
            } else {
                resultsRead = readResultsBinary();
            }
            return resultsRead;
        }

        /// <summary>
        /// Reads the text format line by line. A line starting with "ELEMENT_NODE_MATERIAL"
        /// followed by a count opens a block. Each element in the block has a header line (element
        /// ID, a skipped token, node count, failure code), then one line per node with its ID
        /// first, then node count / 2 lines each holding three values. Returns true once any
        /// element header has been read.
        /// </summary>
        public bool readResultsText() {
            bool resultsRead = false;
            char[] delims = new char[] { ' ', '\t' };
            // Without any joint layers nothing is read: the method returns false and leaves
            // FileRead and the containers untouched.
            if(0 < JointsResultsMetaData.getNumJointPlanarStackSectionLayers()) {
                _dataTypesRead = new HashSet<ulong>();

                string filename = ResultsJointsMetaData.getResultsJointsFilename(OtherMaterialResults.Cache.BaseFileName, OtherMaterialResults.CurrentStage, OtherMaterialResults.CurrentSRF, OtherMaterialResults.Cache.Project, OtherMaterialResults.Cache.SRFValueToIndex);
                // A missing file is a normal outcome and also returns false without changing any
                // state.
                if(!File.Exists(filename)) {
                    return resultsRead;
                }

                using(StreamReader file = new StreamReader(File.Open(filename, FileMode.Open, FileAccess.Read))) {
                    // Per-element parser state. elementNumNodes = -1 means the next header-state
                    // line is an element header; elementID counts the elements handled in the
                    // current block, not an element's ID.
                    int elementNumNodes = -1;
                    int numElements = -1;
                    ResultsJointsMetaData.JointPlanarStackSectionLayerElement element = null;
                    int elementID = -1;
                    int elementNodeID = -1;
                    int[] elementNodeOrder = null;
                    JointFileDataType fileDataType = JointFileDataType.NONE;
                    string line;
                    while((line = file.ReadLine()) != null) {
                        // Empty lines, comment lines starting with '#' and lines starting with
                        // "Time" are skipped in every state.
                        if(line.Length == 0 || line[0] == '#' || string.Compare(line, 0, "Time", 0, 4) == 0) {
                            continue;
                        }
                        // A block marker resets the per-element state in any parser state;
                        // tokens[1] gives the number of elements in the block.
                        if(string.Compare(line, 0, "ELEMENT_NODE_MATERIAL", 0, 21) == 0) {
                            fileDataType = JointFileDataType.ELEMENT_HEADER;
                            string[] tokens = line.Split(delims, StringSplitOptions.RemoveEmptyEntries);
                            numElements = Convert.ToInt32(tokens[1]);
                            element = null;
                            elementID = 0;
                            elementNumNodes = -1;
                            elementNodeID = -1;
                            elementNodeOrder = null;
                            continue;
                        }
                        switch(fileDataType) {
                            case JointFileDataType.ELEMENT_HEADER: {
                                    string[] tokens = line.Split(delims, StringSplitOptions.RemoveEmptyEntries);
                                    // Header line of a new element. The containers are created on
                                    // the first header, so a file with no elements leaves them
                                    // null.
                                    if(elementNumNodes == -1) {
                                        ensureResultsListsExist();
                                        int elementEngineID = Convert.ToInt32(tokens[0]);
                                        elementNumNodes = Convert.ToInt32(tokens[2]);
                                        element = JointsResultsMetaData.getElementFromElementID(elementEngineID);
                                        // The failure token is parsed as a 16-bit code before
                                        // being cast to the failure combination type.
                                        ushort failure = Convert.ToUInt16(tokens[3]);
                                        // An element read again overwrites its earlier value.
                                        _elementFailures[elementEngineID] = (ResultsJointsMetaData.JointGaussPointFailureCombinations)failure;
                                        // Any element header makes the read count as successful,
                                        // even if the element has no node IDs for this stage.
                                        resultsRead = true;
                                        elementNodeID = 0;
                                        // Holds the node IDs in file order; the data lines are
                                        // matched to nodes through this array.
                                        elementNodeOrder = new int[elementNumNodes];
                                    } else {
                                        // One node line of the current element; token 0 is the
                                        // node ID.
                                        ResultsJointsMetaData.JointPlanarStackSectionLayerElement.JointNodeIDsForStage nodesForStage = element.getJointNodeIDsForStage(OtherMaterialResults.Cache.Project, OtherMaterialResults.CurrentStage);
                                        int engineNodeID = Convert.ToInt32(tokens[0]);
                                        OtherMaterialResults.Cache.getMeshNodeIDFromNonMeshNodeID(engineNodeID);
                                        elementNodeOrder[elementNodeID] = engineNodeID;
                                        elementNodeID++;
                                        // Once all node lines are in, the parser switches to data
                                        // lines and records the element's node pairs. The first
                                        // three pairs are added in every case, and the last three
                                        // only when slot 4 holds a positive node ID.
                                        if(elementNodeID == elementNumNodes) {
                                            elementNodeID = 0;
                                            fileDataType = JointFileDataType.ELEMENT_DATA;
                                            // Without node IDs for this stage no pairs are
                                            // recorded, but the parser is already in the data
                                            // state, so the element's data lines are still
                                            // consumed.
                                            if(nodesForStage == null) continue;
                                            _nodePairsThisStage.Add(Tuple.Create(nodesForStage.nodeIDs.Item1, nodesForStage.jointedNodeIDs.Item1));
                                            _nodePairsThisStage.Add(Tuple.Create(nodesForStage.nodeIDs.Item2, nodesForStage.jointedNodeIDs.Item2));
                                            _nodePairsThisStage.Add(Tuple.Create(nodesForStage.nodeIDs.Item3, nodesForStage.jointedNodeIDs.Item3));
                                            if(0 < nodesForStage.nodeIDs.Item4) {
                                                _nodePairsThisStage.Add(Tuple.Create(nodesForStage.nodeIDs.Item4, nodesForStage.jointedNodeIDs.Item4));
                                                _nodePairsThisStage.Add(Tuple.Create(nodesForStage.nodeIDs.Item5, nodesForStage.jointedNodeIDs.Item5));
                                                _nodePairsThisStage.Add(Tuple.Create(nodesForStage.nodeIDs.Item6, nodesForStage.jointedNodeIDs.Item6));
                                            }
                                        }
                                        continue;
                                    }
                                }
                                break;
                            case JointFileDataType.ELEMENT_DATA: {
                                    string[] tokens = line.Split(delims, StringSplitOptions.RemoveEmptyEntries);
                                    int meshNodeID;
                                    // Data line k reads its node from the node order: k = 0..2
                                    // uses index k, and larger k uses 3 + k. For a 12-node element
                                    // the six data lines use indices 0, 1, 2, 6, 7 and 8.
                                    if(elementNodeID < 3) {
                                        meshNodeID = elementNodeOrder[elementNodeID];
                                    } else {
                                        meshNodeID = elementNodeOrder[3 + elementNodeID];
                                    }
                                    ResultsJointsMetaData.JointPlanarStackSectionLayerElement.JointNodeIDsForStage nodesForStage = element.getJointNodeIDsForStage(OtherMaterialResults.Cache.Project, OtherMaterialResults.CurrentStage);
                                    if(nodesForStage != null) {
                                        // The first three tokens are the values;
                                        // JOINT_FILE_RESULTS_ORDER gives each one its data type,
                                        // and that type minus 3 selects the element value
                                        // dictionary.
                                        for(int i = 3; i < 6; i++) {
                                            int resultID = i - 3;
                                            double result = double.MaxValue;
                                            result = LORRAVIA.RFCPersistence.TryParse(tokens[resultID], double.MaxValue);
                                            int dataTypeID = (int)ResultsJointsMetaData.JOINT_FILE_RESULTS_ORDER[resultID] - 3;
                                            // Values are stored under the element's
                                            // elementID.Item5, the same key
                                            // ensureResultsListsExist seeded.
                                            Tuple<double, double, double, double, double, double> currentNodeResults = _elementResults[dataTypeID][element.elementID.Item5];
                                            Tuple<double, double, double, double, double, double> newNodeResults = null;
                                            // The node is matched against the six node IDs first
                                            // and then against the six jointed node IDs. Either
                                            // match writes the same slot, so a value given for the
                                            // jointed node lands in the slot of its partner.
                                            if(meshNodeID == nodesForStage.nodeIDs.Item1) {
                                                newNodeResults = Tuple.Create(result, currentNodeResults.Item2, currentNodeResults.Item3, currentNodeResults.Item4, currentNodeResults.Item5, currentNodeResults.Item6);
                                            } else if(meshNodeID == nodesForStage.nodeIDs.Item2) {
                                                newNodeResults = Tuple.Create(currentNodeResults.Item1, result, currentNodeResults.Item3, currentNodeResults.Item4, currentNodeResults.Item5, currentNodeResults.Item6);
                                            } else if(meshNodeID == nodesForStage.nodeIDs.Item3) {
                                                newNodeResults = Tuple.Create(currentNodeResults.Item1, currentNodeResults.Item2, result, currentNodeResults.Item4, currentNodeResults.Item5, currentNodeResults.Item6);
                                            } else if(meshNodeID == nodesForStage.nodeIDs.Item4) {
                                                newNodeResults = Tuple.Create(currentNodeResults.Item1, currentNodeResults.Item2, currentNodeResults.Item3, result, currentNodeResults.Item5, currentNodeResults.Item6);
                                            } else if(meshNodeID == nodesForStage.nodeIDs.Item5) {
                                                newNodeResults = Tuple.Create(currentNodeResults.Item1, currentNodeResults.Item2, currentNodeResults.Item3, currentNodeResults.Item4, result, currentNodeResults.Item6);
                                            } else if(meshNodeID == nodesForStage.nodeIDs.Item6) {
                                                newNodeResults = Tuple.Create(currentNodeResults.Item1, currentNodeResults.Item2, currentNodeResults.Item3, currentNodeResults.Item4, currentNodeResults.Item5, result);
                                            }
                                            else if(meshNodeID == nodesForStage.jointedNodeIDs.Item1) {
                                                newNodeResults = Tuple.Create(result, currentNodeResults.Item2, currentNodeResults.Item3, currentNodeResults.Item4, currentNodeResults.Item5, currentNodeResults.Item6);
                                            } else if(meshNodeID == nodesForStage.jointedNodeIDs.Item2) {
                                                newNodeResults = Tuple.Create(currentNodeResults.Item1, result, currentNodeResults.Item3, currentNodeResults.Item4, currentNodeResults.Item5, currentNodeResults.Item6);
                                            } else if(meshNodeID == nodesForStage.jointedNodeIDs.Item3) {
                                                newNodeResults = Tuple.Create(currentNodeResults.Item1, currentNodeResults.Item2, result, currentNodeResults.Item4, currentNodeResults.Item5, currentNodeResults.Item6);
                                            } else if(meshNodeID == nodesForStage.jointedNodeIDs.Item4) {
                                                newNodeResults = Tuple.Create(currentNodeResults.Item1, currentNodeResults.Item2, currentNodeResults.Item3, result, currentNodeResults.Item5, currentNodeResults.Item6);
                                            } else if(meshNodeID == nodesForStage.jointedNodeIDs.Item5) {
                                                newNodeResults = Tuple.Create(currentNodeResults.Item1, currentNodeResults.Item2, currentNodeResults.Item3, currentNodeResults.Item4, result, currentNodeResults.Item6);
                                            } else if(meshNodeID == nodesForStage.jointedNodeIDs.Item6) {
                                                newNodeResults = Tuple.Create(currentNodeResults.Item1, currentNodeResults.Item2, currentNodeResults.Item3, currentNodeResults.Item4, currentNodeResults.Item5, result);
                                            }
                                            // Tuples are immutable, so each update replaces the
                                            // stored tuple with a copy that has one slot changed.
                                            _elementResults[dataTypeID][element.elementID.Item5] = newNodeResults;
                                        }

                                    }
                                    elementNodeID++;
                                    // An element has node count / 2 data lines; for example a
                                    // 12-node element ends after 6. The parser then expects the
                                    // next element header, and after the block's last element it
                                    // returns to NONE until another block marker.
                                    if(elementNodeID == elementNumNodes / 2) {
                                        elementNodeID = -1;
                                        elementNumNodes = -1;
                                        element = null;
                                        elementNodeOrder = null;
                                        elementID++;
                                        fileDataType = JointFileDataType.ELEMENT_HEADER;
                                        if(elementID == numElements) {
                                            numElements = 0;
                                            fileDataType = JointFileDataType.NONE;
                                        }
                                    }
                                    continue;
                                }

                        }
                    }
                }

                // Post-processing runs only when something was read, and FileRead is set first.
                if(resultsRead) {
                    FileRead = true;
                    processResults();
                }
            }
            return resultsRead;
        }

        /// <summary>
        /// Reads the binary format with TokenFileReader. After the "HEADER" token come a double,
        /// two UInt64 values and a double, all read only to move past them. After
        /// "ELEMENT_NODE_MATERIAL" come an element count and, for each element: ID, type, node
        /// count and failure code as UInt64, then the node IDs, then node count / 2 rows of one
        /// double per data type in JOINT_FILE_RESULTS_ORDER. Every field is read in this order even
        /// when unused, so the stream stays aligned for the next element.
        /// </summary>
        public bool readResultsBinary() {
            // Offset from a file data type to its element value slot, the same 3 used by the text
            // reader.
            int passedEData = 3;
            int numCalculatedDataTypes = ResultsJointsMetaData.JOINT_FILE_RESULTS_ORDER.Length;
            bool resultsRead = false;

            if(0 < JointsResultsMetaData.getNumJointPlanarStackSectionLayers()) {
                _dataTypesRead = new HashSet<ulong>();

                string filename = ResultsJointsMetaData.getResultsJointsFilename(OtherMaterialResults.Cache.BaseFileName, OtherMaterialResults.CurrentStage, OtherMaterialResults.CurrentSRF, OtherMaterialResults.Cache.Project, OtherMaterialResults.Cache.SRFValueToIndex);
                if(!File.Exists(filename)) {
                    return resultsRead;
                }
                // A file that exists but cannot be opened also returns false without changing any
                // state.
                TokenFileReader file = new TokenFileReader();
                if(!file.Open(filename)) {
                    return resultsRead;
                }
                bool readSuccessfully = true;
                // Without the header token the element block is not searched for, and the method
                // returns false.
                if(file.SeekToToken("HEADER")) {
                    double engineVersion = file.Reader.ReadDouble();
                    ulong numStages = file.Reader.ReadUInt64();
                    ulong numComputedResults = file.Reader.ReadUInt64();
                    double EPS = file.Reader.ReadDouble();
                } else {
                    readSuccessfully = false;
                }
                if(readSuccessfully && file.SeekToToken("ELEMENT_NODE_MATERIAL")) {
                    ensureResultsListsExist();
                    ulong numElementTypes = file.Reader.ReadUInt64();
                    for(ulong i = 0; i < numElementTypes; i++) {
                        // Convert.ToInt32 throws OverflowException for IDs above int.MaxValue.
                        int elementEngineID = Convert.ToInt32(file.Reader.ReadUInt64());
                        ResultsJointsMetaData.JointPlanarStackSectionLayerElement element = JointsResultsMetaData.getElementFromElementID(elementEngineID);
                        ulong elementType = file.Reader.ReadUInt64();
                        ulong elementNumNodes = file.Reader.ReadUInt64();
                        int[] elementEngineNodeIDs = new int[elementNumNodes];
                        ulong elementFailure = file.Reader.ReadUInt64();
                        // An element read again overwrites its earlier value.
                        _elementFailures[elementEngineID] = (ResultsJointsMetaData.JointGaussPointFailureCombinations)elementFailure;
                        // Node IDs for the stage are looked up before the element's records are
                        // read; when they are null, the records below are still read but nothing
                        // is stored from them except the failure code.
                        ResultsJointsMetaData.JointPlanarStackSectionLayerElement.JointNodeIDsForStage nodesForStage = element.getJointNodeIDsForStage(OtherMaterialResults.Cache.Project, OtherMaterialResults.CurrentStage);
                        for(ulong j = 0; j < elementNumNodes; j++) {
                            int engineNodeID = Convert.ToInt32(file.Reader.ReadUInt64());
                            elementEngineNodeIDs[j] = engineNodeID;
                        }
                        // Node pairs follow the same rule as the text reader: three pairs in every
                        // case, and three more when slot 4 holds a positive ID.
                        if(nodesForStage != null) {
                            _nodePairsThisStage.Add(Tuple.Create(nodesForStage.nodeIDs.Item1, nodesForStage.jointedNodeIDs.Item1));
                            _nodePairsThisStage.Add(Tuple.Create(nodesForStage.nodeIDs.Item2, nodesForStage.jointedNodeIDs.Item2));
                            _nodePairsThisStage.Add(Tuple.Create(nodesForStage.nodeIDs.Item3, nodesForStage.jointedNodeIDs.Item3));
                            if(0 < nodesForStage.nodeIDs.Item4) {
                                _nodePairsThisStage.Add(Tuple.Create(nodesForStage.nodeIDs.Item4, nodesForStage.jointedNodeIDs.Item4));
                                _nodePairsThisStage.Add(Tuple.Create(nodesForStage.nodeIDs.Item5, nodesForStage.jointedNodeIDs.Item5));
                                _nodePairsThisStage.Add(Tuple.Create(nodesForStage.nodeIDs.Item6, nodesForStage.jointedNodeIDs.Item6));
                            }
                        }

                        // Each row of values belongs to one node on one side, so there are node
                        // count / 2 rows. Slots 4 to 6 are taken from the file only with more than
                        // 3 rows; for example a 6-node element gives 3 rows and keeps the stored
                        // slots 4 to 6, and a 12-node element gives 6 rows and replaces them.
                        ulong numNodes = elementNumNodes / 2;
                        bool useCenterResult = 3 < numNodes;
                        double[,] elementResults = new double[numNodes, numCalculatedDataTypes];
                        
                        // Every row is read, even when the element contributes nothing, so that
                        // the next element starts at the right offset.
                        for(ulong k = 0; k < numNodes; k++) {
                            for(int j = 0; j < numCalculatedDataTypes; j++) {
                                
                                double result = file.Reader.ReadDouble();
                                elementResults[k, j] = result;
                            }
                        }
                        if(nodesForStage != null) {
                            for(int j = 0; j < numCalculatedDataTypes; j++) {
                                int dataTypeID = (int)ResultsJointsMetaData.JOINT_FILE_RESULTS_ORDER[j] - passedEData;
                                Tuple<double, double, double, double, double, double> currentNodeResults;
                                // Elements that ensureResultsListsExist did not seed for this
                                // stage are skipped.
                                if(_elementResults[dataTypeID].TryGetValue(element.elementID.Item5, out currentNodeResults)) {
                                    int[] elementNodeMap = getElementNodeMapping(elementEngineNodeIDs, nodesForStage);
                                    // If any of the file's nodes cannot be matched to the
                                    // element's node or jointed node IDs, this data type keeps its
                                    // earlier values for the element.
                                    if(!elementNodeMap.Any(ni => ni == -1)) {
                                        // Tuple slot s takes the row given by elementNodeMap[s].
                                        Tuple<double, double, double, double, double, double> newNodeResults = Tuple.Create(
                                                elementResults[elementNodeMap[0], j],
                                                elementResults[elementNodeMap[1], j],
                                                elementResults[elementNodeMap[2], j],
                                                useCenterResult ? elementResults[elementNodeMap[3], j] : currentNodeResults.Item4,
                                                useCenterResult ? elementResults[elementNodeMap[4], j] : currentNodeResults.Item5,
                                                useCenterResult ? elementResults[elementNodeMap[5], j] : currentNodeResults.Item6);
                                        _elementResults[dataTypeID][element.elementID.Item5] = newNodeResults;
                                    }
                                }
                            }
                            // Unlike the text reader, success here needs at least one element with
                            // node IDs for the current stage.
                            resultsRead = true;
                        }
                    }
                }
                // The file is closed before post-processing, which works only from memory and the
                // cache.
                file.Close();
                if(resultsRead) {
                    FileRead = true;
                    processResults();
                }
            }
            return resultsRead;
        }

        /* Returns the position of each of the given engine node IDs within the element's results. This handles if a node on the layer's element is the main node or the jointed node. */
        private int[] getElementNodeMapping(int[] engineElementNodeIDs, ResultsJointsMetaData.JointPlanarStackSectionLayerElement.JointNodeIDsForStage modelerElementNodeIDs) {
            // Maps the first half of the node list to modeler slots. Position i < 3 reads index i,
            // and position i >= 3 reads index 3 + i, so for 12 nodes positions 3, 4 and 5 read
            // indices 6, 7 and 8. Each ID is matched against the six node IDs and then the six
            // jointed node IDs; both sides give slot 0 to 5, and an unmatched ID gives -1.
            int[] orderMap = new int[engineElementNodeIDs.Length / 2];
            for(int i = 0; i < orderMap.Length; i++) {
                int preNodeIndex;
                if(i < 3) {
                    preNodeIndex = engineElementNodeIDs[i];
                } else {
                    preNodeIndex = engineElementNodeIDs[3 + i];
                }
                int orderIndex = -1;
                if(preNodeIndex == modelerElementNodeIDs.nodeIDs.Item1) {
                    orderIndex = 0;
                } else if(preNodeIndex == modelerElementNodeIDs.nodeIDs.Item2) {
                    orderIndex = 1;
                } else if(preNodeIndex == modelerElementNodeIDs.nodeIDs.Item3) {
                    orderIndex = 2;
                } else if(preNodeIndex == modelerElementNodeIDs.nodeIDs.Item4) {
                    orderIndex = 3;
                } else if(preNodeIndex == modelerElementNodeIDs.nodeIDs.Item5) {
                    orderIndex = 4;
                } else if(preNodeIndex == modelerElementNodeIDs.nodeIDs.Item6) {
                    orderIndex = 5;
                } else if(preNodeIndex == modelerElementNodeIDs.jointedNodeIDs.Item1) {
                    orderIndex = 0;
                } else if(preNodeIndex == modelerElementNodeIDs.jointedNodeIDs.Item2) {
                    orderIndex = 1;
                } else if(preNodeIndex == modelerElementNodeIDs.jointedNodeIDs.Item3) {
                    orderIndex = 2;
                } else if(preNodeIndex == modelerElementNodeIDs.jointedNodeIDs.Item4) {
                    orderIndex = 3;
                } else if(preNodeIndex == modelerElementNodeIDs.jointedNodeIDs.Item5) {
                    orderIndex = 4;
                } else if(preNodeIndex == modelerElementNodeIDs.jointedNodeIDs.Item6) {
                    orderIndex = 5;
                }
                orderMap[i] = orderIndex;
            }
            return orderMap;
        }

        /// <summary>
        /// The order matters. Averaging fills slots 0 to 2 of the layer node arrays,
        /// computeAllNonReadDataTypes reads slot 0 for the sign of the tangent displacement, and
        /// statistics must come after both. Only types below 8 get statistics, and since
        /// ComputeMinMaxValue returns true on every path, each such listed type is marked as read.
        /// </summary>
        private void processResults() {
            computeGlobalJointPlanarStackSectionLayerNodeValues();
            computeAllNonReadDataTypes();
            List<ulong> jointDataTypes = JointsResultsMetaData.getAllDisplayedAndNondisplayedJointDataTypes();
            for(int i = 0; i < jointDataTypes.Count; i++) {
                if(jointDataTypes[i] < 8 && ComputeMinMaxValue(jointDataTypes[i])) {
                    _dataTypesRead.Add(jointDataTypes[i]);
                }
            }

        }

        /// <summary>
        /// Builds the element-to-layer map, groups layers by their Item4 and interface property,
        /// averages element values onto nodes within each group, and writes the averages into the
        /// layer node arrays. EN = 3 is how many element value slots are averaged.
        /// </summary>
        private void computeGlobalJointPlanarStackSectionLayerNodeValues() {

            const int EN = 3;
            Dictionary<int, ResultsJointsMetaData.JointPlanarStackSectionLayerIdentifier> elementIDToLayerID = getElementToLayerMap();
            int numLayerGroups;
            ResultsJointsMetaData.JointPlanarStackSectionLayerCollection allLayers;
            Dictionary<Tuple<int, LORRAVIA.InterfaceData>, HashSet<ResultsJointsMetaData.JointPlanarStackSectionLayerIdentifier>> layerGroups = getLayerGroups(elementIDToLayerID, out numLayerGroups, out allLayers);
            Dictionary<ResultsJointsMetaData.JointPlanarStackSectionLayerIdentifier, Dictionary<int, NodeData>> globalLayerResults = getLayerNodeAverages(EN, elementIDToLayerID, numLayerGroups, allLayers, layerGroups);
            storeResults(EN, globalLayerResults);
        }

        /// <summary>
        /// Takes the element IDs from the first value dictionary, which ensureResultsListsExist
        /// seeded with every element ID of the stage. The layer of each element is filled in later
        /// by getLayerGroups.
        /// </summary>
        private Dictionary<int, ResultsJointsMetaData.JointPlanarStackSectionLayerIdentifier> getElementToLayerMap() {
            Dictionary<int, ResultsJointsMetaData.JointPlanarStackSectionLayerIdentifier> elementIDToLayerID = new Dictionary<int, ResultsJointsMetaData.JointPlanarStackSectionLayerIdentifier>();
            foreach(KeyValuePair<int, Tuple<double, double, double, double, double, double>> elementMatResultPair in _elementResults[0]) {
                if(!elementIDToLayerID.ContainsKey(elementMatResultPair.Key)) {
                    elementIDToLayerID.Add(elementMatResultPair.Key, null);
                }
            }
            return elementIDToLayerID;
        }

        /// <summary>
        /// The property counts only set the initial capacity of the group dictionary. Each element
        /// then looks up its layer ID, the map receives it, and each layer is added once to
        /// allLayers and to the group keyed by its Item4 and the interface property of the layer.
        /// Tuple keys compare by their components' Equals.
        /// </summary>
        private Dictionary<Tuple<int, LORRAVIA.InterfaceData>, HashSet<ResultsJointsMetaData.JointPlanarStackSectionLayerIdentifier>> getLayerGroups(Dictionary<int, ResultsJointsMetaData.JointPlanarStackSectionLayerIdentifier> elementIDToLayerID, out int numLayerGroups, out ResultsJointsMetaData.JointPlanarStackSectionLayerCollection allLayers) {
            int numLayerGroupsFromInterfacePropertyData = 0;
            int numLayerGroupsFromLiningPropertyData = 0;
            foreach(PropertyData prop in OtherMaterialResults.Cache.Project.PropertyLibrary) {
                if(prop is InterfaceData) {
                    numLayerGroupsFromInterfacePropertyData++;
                } else if(prop is LiningData liningProp) {
                    foreach(CompositeItem comp in liningProp.Composition) {
                        if(comp.Item is InterfaceData) {
                            numLayerGroupsFromLiningPropertyData++;
                        }
                    }
                }
            }
            numLayerGroups = numLayerGroupsFromInterfacePropertyData + numLayerGroupsFromLiningPropertyData;
            Dictionary<Tuple<int, InterfaceData>, HashSet<ResultsJointsMetaData.JointPlanarStackSectionLayerIdentifier>> layerGroups = new Dictionary<Tuple<int, InterfaceData>, HashSet<ResultsJointsMetaData.JointPlanarStackSectionLayerIdentifier>>(numLayerGroups);

            allLayers = new ResultsJointsMetaData.JointPlanarStackSectionLayerCollection();
            // Loops over a copy of the keys, because the loop assigns values into the same
            // dictionary.
            foreach(int elementID in elementIDToLayerID.Keys.ToList()) {
                // The element identifier is cast to its layer-element identifier type to get its
                // layer ID.
                ResultsJointsMetaData.JointPlanarStackSectionLayerIdentifier elementLayerID = ((ResultsJointsMetaData.JointPlanarStackSectionLayerElementIdentifier)JointsResultsMetaData.getElementFromElementID(elementID).elementID).getJointPlanarStackSectionLayerID();
                elementIDToLayerID[elementID] = elementLayerID;
                ResultsJointsMetaData.JointPlanarStackSectionLayer layer = JointsResultsMetaData.getLayerFromLayerID(elementLayerID);
                if(!allLayers.Contains(elementLayerID)) {
                    allLayers.Add(layer);
                    InterfaceData propData = JointsResultsMetaData.getPropertyDataInLayer(elementLayerID);
                    Tuple<int, InterfaceData> propLayerMapID = Tuple.Create(elementLayerID.Item4, propData);
                    HashSet<ResultsJointsMetaData.JointPlanarStackSectionLayerIdentifier> propLayerGroup;
                    if(!layerGroups.TryGetValue(propLayerMapID, out propLayerGroup)) {
                        propLayerGroup = new HashSet<ResultsJointsMetaData.JointPlanarStackSectionLayerIdentifier>();
                        layerGroups.Add(propLayerMapID, propLayerGroup);
                    }
                    propLayerGroup.Add(elementLayerID);
                }
            }
            return layerGroups;
        }

        /*
         * Computes the average result for each node shared by the elements in a layer for a given property.
         * The contribution of each element is weighted by the angle the element subtends at the node.
         */
        private Dictionary<ResultsJointsMetaData.JointPlanarStackSectionLayerIdentifier, Dictionary<int, NodeData>> getLayerNodeAverages(int numElementDataTypes, Dictionary<int, ResultsJointsMetaData.JointPlanarStackSectionLayerIdentifier> elementIDToLayerID, int numLayerGroups, ResultsJointsMetaData.JointPlanarStackSectionLayerCollection allLayers, Dictionary<Tuple<int, InterfaceData>, HashSet<ResultsJointsMetaData.JointPlanarStackSectionLayerIdentifier>> layerGroups) {
            // Threshold below which an averaged normal counts as zero in
            // divideLayerNodeDataForAverage.
            const double EPS = 1.490116119385E-8;
            Dictionary<ResultsJointsMetaData.JointPlanarStackSectionLayerIdentifier, Dictionary<int, NodeData>> globalLayerResults = new Dictionary<ResultsJointsMetaData.JointPlanarStackSectionLayerIdentifier, Dictionary<int, NodeData>>();
            // Three steps in order: collect each element's angle, normal and values per node, sum
            // them weighted by angle, then divide by the total angle.
            associateNodesWithLayerElements(numElementDataTypes, elementIDToLayerID, numLayerGroups, layerGroups, allLayers, globalLayerResults);
            addLayerNodeDataForAverage(numElementDataTypes, EPS, globalLayerResults);
            divideLayerNodeDataForAverage(numElementDataTypes, EPS, globalLayerResults);
            return globalLayerResults;
        }

        /// <summary>
        /// Finds which element slots touch each node within a layer group, then stores each
        /// element's contribution on the node.
        /// </summary>
        private void associateNodesWithLayerElements(int numElementDataTypes, Dictionary<int, ResultsJointsMetaData.JointPlanarStackSectionLayerIdentifier> elementIDToLayerID, int numLayerGroups, Dictionary<Tuple<int, LORRAVIA.InterfaceData>, HashSet<ResultsJointsMetaData.JointPlanarStackSectionLayerIdentifier>> layerGroups, ResultsJointsMetaData.JointPlanarStackSectionLayerCollection allLayers, Dictionary<ResultsJointsMetaData.JointPlanarStackSectionLayerIdentifier, Dictionary<int, NodeData>> globalLayerResults) {
            Dictionary<Tuple<int, LORRAVIA.InterfaceData>, Dictionary<int, HashSet<Tuple<int, int>>>> elementsOnLayerGroupsNodes = findElementsOnNodes(numLayerGroups, allLayers, globalLayerResults);
            storeElementContributionsToNodes(numElementDataTypes, elementIDToLayerID, layerGroups, globalLayerResults, elementsOnLayerGroupsNodes);
        }

        /// <summary>
        /// Creates an empty node map for each layer and, per layer group, a map from node ID to the
        /// set of (elementID.Item5, slot) pairs that touch it. Elements from different layers in
        /// the same group share a set, so a node shared across those layers collects all of them.
        /// Only the main node IDs of active elements are used, read with the liner getters by slot
        /// index.
        /// </summary>
        private Dictionary<Tuple<int, LORRAVIA.InterfaceData>, Dictionary<int, HashSet<Tuple<int, int>>>> findElementsOnNodes(int numLayerGroups, ResultsJointsMetaData.JointPlanarStackSectionLayerCollection allLayers, Dictionary<ResultsJointsMetaData.JointPlanarStackSectionLayerIdentifier, Dictionary<int, NodeData>> globalLayerResults) {
            Dictionary<Tuple<int, LORRAVIA.InterfaceData>, Dictionary<int, HashSet<Tuple<int, int>>>> elementsOnLayerGroupsNodes = new Dictionary<Tuple<int, LORRAVIA.InterfaceData>, Dictionary<int, HashSet<Tuple<int, int>>>>(numLayerGroups);
            foreach(ResultsJointsMetaData.JointPlanarStackSectionLayer layer in allLayers) {
                ResultsJointsMetaData.JointPlanarStackSectionLayerIdentifier layerID = (ResultsJointsMetaData.JointPlanarStackSectionLayerIdentifier)layer.layerID;
                Dictionary<int, NodeData> layerNodesData;
                if(!globalLayerResults.TryGetValue(layerID, out layerNodesData)) {
                    layerNodesData = new Dictionary<int, NodeData>();
                    globalLayerResults.Add(layerID, layerNodesData);
                }
                LORRAVIA.InterfaceData propData = JointsResultsMetaData.getPropertyDataInLayer(layerID);
                Tuple<int, LORRAVIA.InterfaceData> propLayerMapID = Tuple.Create(layer.layerID.Item4, propData);
                Dictionary<int, HashSet<Tuple<int, int>>> layerGroupNodes;
                if(!elementsOnLayerGroupsNodes.TryGetValue(propLayerMapID, out layerGroupNodes)) {
                    layerGroupNodes = new Dictionary<int, HashSet<Tuple<int, int>>>();
                    elementsOnLayerGroupsNodes.Add(propLayerMapID, layerGroupNodes);
                }
                foreach(ResultsJointsMetaData.JointPlanarStackSectionLayerElement element in layer.elements) {
                    if(OtherMaterialResults.Cache.Project.lessThan(OtherMaterialResults.CurrentStage, element.installationStage) || OtherMaterialResults.Cache.Project.lessThanOrEqual(element.removalStage, OtherMaterialResults.CurrentStage)) {
                        continue;
                    }
                    ResultsJointsMetaData.JointPlanarStackSectionLayerElement.JointNodeIDsForStage nodeIDsForStage = element.getJointNodeIDsForStage(OtherMaterialResults.Cache.Project, OtherMaterialResults.CurrentStage);
                    if(nodeIDsForStage != null) {
                        for(int k = 0; k < ResultsLinersMetaData.LinerPlanarStackSectionLayerElement.NodeIDsForStage.nodeIDGetters.Length; k++) {
                            int nodeID = ResultsLinersMetaData.LinerPlanarStackSectionLayerElement.NodeIDsForStage.nodeIDGetters[k](nodeIDsForStage.nodeIDs);
                            if(nodeID != -1) {
                                NodeData layerElementNodeResults;
                                if(!layerNodesData.TryGetValue(nodeID, out layerElementNodeResults)) {
                                    layerElementNodeResults = new NodeData();
                                    layerNodesData.Add(nodeID, layerElementNodeResults);
                                }
                                HashSet<Tuple<int, int>> elementIDs;
                                if(!layerGroupNodes.TryGetValue(nodeID, out elementIDs)) {
                                    elementIDs = new HashSet<Tuple<int, int>>();
                                    layerGroupNodes.Add(nodeID, elementIDs);
                                }
                                elementIDs.Add(Tuple.Create(element.elementID.Item5, k));
                            }
                        }
                    }
                }
            }

            return elementsOnLayerGroupsNodes;
        }

        /// <summary>
        /// For each group, each layer in it and each node of that layer that appears in the group's
        /// node sets, every touching element adds its ID, its layer normal (zero when the layer has
        /// none), the angle it subtends at the node and its values for that node's slot. All four
        /// lists grow together for each contribution, which keeps them parallel for the weighting
        /// step.
        /// </summary>
        private void storeElementContributionsToNodes(int numElementDataTypes, Dictionary<int, ResultsJointsMetaData.JointPlanarStackSectionLayerIdentifier> elementIDToLayerID, Dictionary<Tuple<int, LORRAVIA.InterfaceData>, HashSet<ResultsJointsMetaData.JointPlanarStackSectionLayerIdentifier>> layerGroups, Dictionary<ResultsJointsMetaData.JointPlanarStackSectionLayerIdentifier, Dictionary<int, NodeData>> globalLayerResults, Dictionary<Tuple<int, LORRAVIA.InterfaceData>, Dictionary<int, HashSet<Tuple<int, int>>>> elementsOnLayerGroupsNodes) {

            // Picks the element value that belongs to a node slot, indexed by the slot stored with
            // the element ID.
            Func<Tuple<double, double, double, double, double, double>, double>[] getElementDataCorrespondingToMeshNode = new Func<Tuple<double, double, double, double, double, double>, double>[]{
                    nodeIDs => (nodeIDs.Item1),
                    nodeIDs => (nodeIDs.Item2),
                    nodeIDs => (nodeIDs.Item3),
                    nodeIDs => (nodeIDs.Item4),
                    nodeIDs => (nodeIDs.Item5),
                    nodeIDs => (nodeIDs.Item6)
            };
            Dictionary<int, ResultsJointsMetaData.JointPlanarStackSectionLayerElement.JointNodeIDsForStage> elementIDToNodeIDsCache = new Dictionary<int, ResultsJointsMetaData.JointPlanarStackSectionLayerElement.JointNodeIDsForStage>();
            Dictionary<ResultsJointsMetaData.JointPlanarStackSectionLayerIdentifier, devDept.Geometry.Vector3D> layerNormalsCache = new Dictionary<ResultsJointsMetaData.JointPlanarStackSectionLayerIdentifier, devDept.Geometry.Vector3D>();
            foreach(KeyValuePair<Tuple<int, LORRAVIA.InterfaceData>, HashSet<ResultsJointsMetaData.JointPlanarStackSectionLayerIdentifier>> layerIDGroup in layerGroups) {
                Dictionary<int, HashSet<Tuple<int, int>>> layerGroupNodes;
                if(!elementsOnLayerGroupsNodes.TryGetValue(layerIDGroup.Key, out layerGroupNodes)) {
                    continue;
                }
                foreach(ResultsJointsMetaData.JointPlanarStackSectionLayerIdentifier layerID in layerIDGroup.Value) {
                    Dictionary<int, NodeData> layerNodesData;
                    if(!globalLayerResults.TryGetValue(layerID, out layerNodesData)) {
                        continue;
                    }

                    foreach(KeyValuePair<int, NodeData> nodeResults in layerNodesData) {
                        HashSet<Tuple<int, int>> elementIDs;
                        if(!layerGroupNodes.TryGetValue(nodeResults.Key, out elementIDs)) {
                            continue;
                        }
                        foreach(Tuple<int, int> elementID in elementIDs) {
                            ResultsJointsMetaData.JointPlanarStackSectionLayerIdentifier elementLayerID;
                            // Elements missing from the element-to-layer map are skipped.
                            if(!elementIDToLayerID.TryGetValue(elementID.Item1, out elementLayerID)) {
                                continue;
                            }
                            ResultsJointsMetaData.JointPlanarStackSectionLayerElement element = JointsResultsMetaData.getElementFromElementID(elementID.Item1);
                            ResultsJointsMetaData.JointPlanarStackSectionLayerElement.JointNodeIDsForStage nodeIDsForStage = getNodeIDsForElementStage(elementIDToNodeIDsCache, element);
                            if(nodeIDsForStage == null) {
                                continue;
                            }
                            nodeResults.Value.elementIDsOnNode.Add(elementID.Item1);
                            devDept.Geometry.Vector3D elementNormal = getNormalForLayer(layerNormalsCache, elementLayerID);
                            if(elementNormal == null) {
                                elementNormal = new devDept.Geometry.Vector3D(0, 0, 0);
                            }
                            nodeResults.Value.elementOnNodeNormals.Add(elementNormal);

                            double angle;
                            // At a corner slot the weight is the angle between the edges to the
                            // other two corners: slot 0 uses corners 1 and 2, slot 1 uses 2 and 0,
                            // and slot 2 uses 0 and 1. A right-angled corner gives π/2 and an
                            // equilateral corner π/3. Slots 3 to 5 get π.
                            if(elementID.Item2 < 3) {
                                int nextNodeID = 0;
                                int prevNodeID = 0;
                                switch(elementID.Item2) {
                                    case 0: {
                                            nextNodeID = nodeIDsForStage.nodeIDs.Item2;
                                            prevNodeID = nodeIDsForStage.nodeIDs.Item3;
                                            break;
                                        }

                                    case 1: {
                                            nextNodeID = nodeIDsForStage.nodeIDs.Item3;
                                            prevNodeID = nodeIDsForStage.nodeIDs.Item1;
                                            break;
                                        }

                                    case 2: {
                                            nextNodeID = nodeIDsForStage.nodeIDs.Item1;
                                            prevNodeID = nodeIDsForStage.nodeIDs.Item2;
                                            break;
                                        }
                                }
                                // getMeshPoint takes a zero-based index, so each node ID is
                                // lowered by 1; for example node 10 reads point 9.
                                devDept.Geometry.Point3D currentNode = OtherMaterialResults.Cache.getMeshPoint(Convert.ToUInt64(nodeResults.Key - 1));
                                devDept.Geometry.Point3D nextNode = OtherMaterialResults.Cache.getMeshPoint(Convert.ToUInt64(nextNodeID - 1));
                                devDept.Geometry.Point3D prevNode = OtherMaterialResults.Cache.getMeshPoint(Convert.ToUInt64(prevNodeID - 1));
                                devDept.Geometry.Vector3D nextJoint = new devDept.Geometry.Vector3D(currentNode, nextNode);
                                nextJoint.Normalize();
                                devDept.Geometry.Vector3D prevJoint = new devDept.Geometry.Vector3D(currentNode, prevNode);
                                prevJoint.Normalize();
                                angle = devDept.Geometry.Vector3D.AngleBetween(nextJoint, prevJoint);
                            } else {
                                angle = Math.PI;
                            }
                            nodeResults.Value.elementOnNodeAngles.Add(angle);


                            double[] elementOnNodeGlobalResults = new double[numElementDataTypes];
                            for(int j = 0; j < numElementDataTypes; j++) {
                                // Reads the first numElementDataTypes value slots for the node's
                                // slot of this element.
                                elementOnNodeGlobalResults[j] = (getElementDataCorrespondingToMeshNode[elementID.Item2](_elementResults[j][elementID.Item1]));
                            }
                            nodeResults.Value.elementOnNodeGlobalResults.Add(elementOnNodeGlobalResults);

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Caches node IDs per elementID.Item5, null results included, so each element is queried
        /// once per averaging pass.
        /// </summary>
        private ResultsJointsMetaData.JointPlanarStackSectionLayerElement.JointNodeIDsForStage getNodeIDsForElementStage(Dictionary<int, ResultsJointsMetaData.JointPlanarStackSectionLayerElement.JointNodeIDsForStage> elementIDToNodeIDsCache, ResultsJointsMetaData.JointPlanarStackSectionLayerElement element) {
            ResultsJointsMetaData.JointPlanarStackSectionLayerElement.JointNodeIDsForStage nodeIDsForStage;
            if(!elementIDToNodeIDsCache.TryGetValue(element.elementID.Item5, out nodeIDsForStage)) {
                nodeIDsForStage = element.getJointNodeIDsForStage(OtherMaterialResults.Cache.Project, OtherMaterialResults.CurrentStage);
                elementIDToNodeIDsCache.Add(element.elementID.Item5, nodeIDsForStage);
            }
            return nodeIDsForStage;
        }

        /// <summary>
        /// Caches the layer normal per layer ID, null included, so each layer normal is computed
        /// once per averaging pass.
        /// </summary>
        private devDept.Geometry.Vector3D getNormalForLayer(Dictionary<ResultsJointsMetaData.JointPlanarStackSectionLayerIdentifier, devDept.Geometry.Vector3D> layerIDToNormalCache, ResultsJointsMetaData.JointPlanarStackSectionLayerIdentifier layerID) {
            devDept.Geometry.Vector3D elementNormal;
            if(!layerIDToNormalCache.TryGetValue(layerID, out elementNormal)) {
                elementNormal = layerID.getJointLayerNormal(OtherMaterialResults.Cache.Project.GeomGraph);
                layerIDToNormalCache.Add(layerID, elementNormal);
            }
            return elementNormal;
        }

        /// <summary>
        /// Sums angle weights, angle-weighted normals and angle-weighted values for each node. For
        /// example, two elements with angles π/2 and π and values 2 and 4 give a total of 1.5π and
        /// a value sum of 5π, which the divide step turns into 10/3 ≈ 3.33.
        /// </summary>
        private void addLayerNodeDataForAverage(int numElementDataTypes, double EPS, Dictionary<ResultsJointsMetaData.JointPlanarStackSectionLayerIdentifier, Dictionary<int, NodeData>> globalLayerResults) {
            foreach(KeyValuePair<ResultsJointsMetaData.JointPlanarStackSectionLayerIdentifier, Dictionary<int, NodeData>> layerDataGroup in globalLayerResults) {
                foreach(KeyValuePair<int, NodeData> jointResults in layerDataGroup.Value) {
                    // Replaces the MinValue start so the sum begins at zero.
                    jointResults.Value.angleTotal = 0;
                    for(int i = 0; i < jointResults.Value.elementIDsOnNode.Count; i++) {
                        jointResults.Value.angleTotal += jointResults.Value.elementOnNodeAngles[i];
                    }
                    jointResults.Value.averageNormal = new devDept.Geometry.Vector3D(0, 0, 0);
                    for(int i = 0; i < jointResults.Value.elementIDsOnNode.Count; i++) {
                        devDept.Geometry.Vector3D weightedNodeNormal = jointResults.Value.elementOnNodeAngles[i] * jointResults.Value.elementOnNodeNormals[i];
                        jointResults.Value.averageNormal += weightedNodeNormal;
                    }
                    for(int i = 0; i < numElementDataTypes; i++) {
                        jointResults.Value.averageNodeResults[i] = 0;
                        for(int j = 0; j < jointResults.Value.elementIDsOnNode.Count; j++) {
                            jointResults.Value.averageNodeResults[i] += jointResults.Value.elementOnNodeAngles[j] * jointResults.Value.elementOnNodeGlobalResults[j][i];

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Divides the normal and value sums by the total angle. When the averaged normal is
        /// shorter than EPS, for example equal angles with opposite normals (0,0,1) and (0,0,-1),
        /// the normal becomes zero and the node's values are marked as no value. Otherwise the
        /// normal is made unit length and the values become angle-weighted means. Each result
        /// normal is also written to the layer's node normal map when that layer exists there.
        /// </summary>
        private void divideLayerNodeDataForAverage(int numElementDataTypes, double EPS, Dictionary<ResultsJointsMetaData.JointPlanarStackSectionLayerIdentifier, Dictionary<int, NodeData>> globalLayerResults) {
            foreach(KeyValuePair<ResultsJointsMetaData.JointPlanarStackSectionLayerIdentifier, Dictionary<int, NodeData>> layerDataGroup in globalLayerResults) {
                foreach(KeyValuePair<int, NodeData> jointResults in layerDataGroup.Value) {
                    jointResults.Value.averageNormal = (1.0 / jointResults.Value.angleTotal) * jointResults.Value.averageNormal;
                    if(jointResults.Value.averageNormal.Length < EPS) {
                        jointResults.Value.averageNormal = new devDept.Geometry.Vector3D(0, 0, 0);
                        for(int i = 0; i < numElementDataTypes; i++) {
                            jointResults.Value.averageNodeResults[i] = double.MaxValue;
                        }
                    } else {
                        jointResults.Value.averageNormal.Normalize();
                        for(int i = 0; i < numElementDataTypes; i++) {
                            jointResults.Value.averageNodeResults[i] /= jointResults.Value.angleTotal;
                        }
                    }
                    Dictionary<int, devDept.Geometry.Vector3D> layerIDAverageNormals;
                    if(_jointPlanarStackSectionLayerNodeNormals.TryGetValue(layerDataGroup.Key, out layerIDAverageNormals)) {
                        layerIDAverageNormals[jointResults.Key] = jointResults.Value.averageNormal;
                    }
                }
            }
        }

        /// <summary>
        /// Copies averaged values into slots 0 to numElementDataTypes-1 of the layer node arrays,
        /// but only for nodes with a non-zero averaged normal; the other nodes keep their MaxValue
        /// seeds. The indexers need every averaged layer and node to have been seeded by
        /// ensureResultsListsExist.
        /// </summary>
        private void storeResults(int numElementDataTypes, Dictionary<ResultsJointsMetaData.JointPlanarStackSectionLayerIdentifier, Dictionary<int, NodeData>> globalLayerResults) {
            foreach(KeyValuePair<ResultsJointsMetaData.JointPlanarStackSectionLayerIdentifier, Dictionary<int, NodeData>> layerDataGroup in globalLayerResults) {
                foreach(KeyValuePair<int, NodeData> jointResults in layerDataGroup.Value) {
                    devDept.Geometry.Vector3D averageNormal = jointResults.Value.averageNormal;
                    if(0 < averageNormal.Length) {
                        for(int i = 0; i < numElementDataTypes; i++) {
                            _jointPlanarStackSectionLayerNodeResults[layerDataGroup.Key][jointResults.Key].Item2[i] = jointResults.Value.averageNodeResults[i];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// First pass: builds one normal per node by adding each active element's layer normal,
        /// weighted by the corner angle / 2π for slots 0 to 2 and by 0.5 for the other slots. The
        /// weight is applied to both the node and its jointed node, using the main-side corner
        /// positions. Second pass: for every layer node, derives the signed tangent displacement
        /// (slot 3) and traction (slot 4) from the relative displacement of the node and its
        /// partner.
        /// </summary>
        private void computeAllNonReadDataTypes() {
            Dictionary<int, devDept.Geometry.Vector3D> nodeAverageNormals = new Dictionary<int, devDept.Geometry.Vector3D>();
            IEnumerable<ResultsJointsMetaData.JointPlanarStackSectionLayerIdentifier> layerIDs = JointsResultsMetaData.getLayerIDsForStage(OtherMaterialResults.CurrentStage);
            foreach(ResultsJointsMetaData.JointPlanarStackSectionLayerIdentifier layerID in layerIDs) {
                ResultsJointsMetaData.JointPlanarStackSectionLayer layer = JointsResultsMetaData.getLayerFromLayerID(layerID);
                // A layer without a normal adds nothing to its nodes' normals.
                devDept.Geometry.Vector3D layerNormal = layerID.getJointLayerNormal(OtherMaterialResults.Cache.Project.GeomGraph);
                if(layerNormal == null) {
                    layerNormal = new devDept.Geometry.Vector3D(0.0, 0.0, 0.0);
                }
                foreach(ResultsJointsMetaData.JointPlanarStackSectionLayerElement element in layer.elements) {
                    if(OtherMaterialResults.Cache.Project.lessThan(OtherMaterialResults.CurrentStage, element.installationStage) || OtherMaterialResults.Cache.Project.lessThanOrEqual(element.removalStage, OtherMaterialResults.CurrentStage)) {
                        continue;
                    }
                    ResultsJointsMetaData.JointPlanarStackSectionLayerElement.JointNodeIDsForStage nodeIDsForStage = element.getJointNodeIDsForStage(OtherMaterialResults.Cache.Project, OtherMaterialResults.CurrentStage);
                    if(nodeIDsForStage == null) {
                        continue;
                    }
                    // Corner positions of the main side; getMeshPoint takes a zero-based index, so
                    // each node ID is lowered by 1.
                    devDept.Geometry.Point3D[] nodePositions = new devDept.Geometry.Point3D[3];
                    nodePositions[0] = OtherMaterialResults.Cache.getMeshPoint((ulong)nodeIDsForStage.nodeIDs.Item1 - 1);
                    nodePositions[1] = OtherMaterialResults.Cache.getMeshPoint((ulong)nodeIDsForStage.nodeIDs.Item2 - 1);
                    nodePositions[2] = OtherMaterialResults.Cache.getMeshPoint((ulong)nodeIDsForStage.nodeIDs.Item3 - 1);
                    for(int i = 0; i < ResultsLinersMetaData.LinerPlanarStackSectionLayerElement.NodeIDsForStage.nodeIDGetters.Length; i++) {
                        int nodeID = ResultsLinersMetaData.LinerPlanarStackSectionLayerElement.NodeIDsForStage.nodeIDGetters[i](nodeIDsForStage.nodeIDs);
                        if(nodeID != -1) {
                            devDept.Geometry.Vector3D averageNormal;
                            // The vector stored in the map is updated in place below, so
                            // contributions from all layers meeting at a node add up in one
                            // vector.
                            if(!nodeAverageNormals.TryGetValue(nodeID, out averageNormal)) {
                                averageNormal = new devDept.Geometry.Vector3D(0.0, 0.0, 0.0);
                                nodeAverageNormals.Add(nodeID, averageNormal);
                            }
                            double nodeWeight = 0.0;
                            if(i < 3) {
                                // Slot i measures the angle between the edges to corners (i + 2) %
                                // 3 and (i + 1) % 3; a right angle gives a weight of 0.25.
                                devDept.Geometry.Vector3D nextJoint = new devDept.Geometry.Vector3D(nodePositions[i], nodePositions[(i + 2) % 3]);
                                nextJoint.Normalize();
                                devDept.Geometry.Vector3D prevJoint = new devDept.Geometry.Vector3D(nodePositions[i], nodePositions[(i + 1) % 3]);
                                prevJoint.Normalize();
                                nodeWeight = devDept.Geometry.Vector3D.AngleBetween(nextJoint, prevJoint) / (2 * Math.PI);
                            } else {
                                nodeWeight = 0.5;
                            }
                            averageNormal.X += nodeWeight * layerNormal.X;
                            averageNormal.Y += nodeWeight * layerNormal.Y;
                            averageNormal.Z += nodeWeight * layerNormal.Z;
                        }
                        int jointedNodeID = ResultsLinersMetaData.LinerPlanarStackSectionLayerElement.NodeIDsForStage.nodeIDGetters[i](nodeIDsForStage.jointedNodeIDs);
                        if(jointedNodeID != -1) {
                            devDept.Geometry.Vector3D averageNormal;
                            if(!nodeAverageNormals.TryGetValue(jointedNodeID, out averageNormal)) {
                                averageNormal = new devDept.Geometry.Vector3D(0.0, 0.0, 0.0);
                                nodeAverageNormals.Add(jointedNodeID, averageNormal);
                            }
                            double nodeWeight = 0.0;
                            if(i < 3) {
                                devDept.Geometry.Vector3D nextJoint = new devDept.Geometry.Vector3D(nodePositions[i], nodePositions[(i + 2) % 3]);
                                nextJoint.Normalize();
                                devDept.Geometry.Vector3D prevJoint = new devDept.Geometry.Vector3D(nodePositions[i], nodePositions[(i + 1) % 3]);
                                prevJoint.Normalize();
                                nodeWeight = devDept.Geometry.Vector3D.AngleBetween(nextJoint, prevJoint) / (2 * Math.PI);
                            } else {
                                nodeWeight = 0.5;
                            }
                            averageNormal.X += nodeWeight * layerNormal.X;
                            averageNormal.Y += nodeWeight * layerNormal.Y;
                            averageNormal.Z += nodeWeight * layerNormal.Z;
                        }
                    }
                }
            }
            foreach(KeyValuePair<int, devDept.Geometry.Vector3D> nodeNormalPair in nodeAverageNormals) {
                // Only normals whose squared length is above this threshold are made unit length;
                // shorter ones are kept as summed.
                if(2.220446049250313E-16 < nodeNormalPair.Value.LengthSquared) {
                    nodeNormalPair.Value.Normalize();
                }
            }
            foreach(KeyValuePair<ResultsJointsMetaData.JointPlanarStackSectionLayerIdentifier, Dictionary<int, Tuple<int, double[]>>> jointPsLayerIDResultPair in _jointPlanarStackSectionLayerNodeResults) {
                ResultsJointsMetaData.JointPlanarStackSectionLayer layer = JointsResultsMetaData.getLayerFromLayerID(jointPsLayerIDResultPair.Key);
                foreach(KeyValuePair<int, Tuple<int, double[]>> nodeResultPair in jointPsLayerIDResultPair.Value) {
                    devDept.Geometry.Vector3D nodeDisp = getNodeIDDisplacement(nodeResultPair.Key);
                    devDept.Geometry.Vector3D jointedNodeDisp = getNodeIDDisplacement(nodeResultPair.Value.Item1);
                    // The indexer needs each layer node to have been reached in the first pass.
                    devDept.Geometry.Vector3D normal = nodeAverageNormals[nodeResultPair.Key];
                    const int normal_disp_index = 0, tangent_disp_index = 3, traction_index = 4;
                    // Proceeds only when both displacements and the normal are finite, so no
                    // MaxValue component enters the dot products.
                    if(Math.Abs(nodeDisp.X) < double.MaxValue && Math.Abs(nodeDisp.Y) < double.MaxValue && Math.Abs(nodeDisp.Z) < double.MaxValue && Math.Abs(jointedNodeDisp.X) < double.MaxValue && Math.Abs(jointedNodeDisp.Y) < double.MaxValue && Math.Abs(jointedNodeDisp.Z) < double.MaxValue && Math.Abs(normal.X) < double.MaxValue && Math.Abs(normal.Y) < double.MaxValue && Math.Abs(normal.Z) < double.MaxValue) {
                        double nodeDistOnNormal = devDept.Geometry.Vector3D.Dot(nodeDisp, normal);
                        double jointedNodeDistOnNormal = devDept.Geometry.Vector3D.Dot(jointedNodeDisp, normal);
                        // The magnitude is the difference between the two displacements along the
                        // normal. When slot 0 holds a value, its sign is applied, with 0 counted
                        // as negative. The traction is the part of the relative displacement
                        // across the normal. For example, relative displacement (3,0,4), normal
                        // (0,0,1) and slot 0 = 2 give 4; then 25 - 16 = 9, so the traction is 3.
                        nodeResultPair.Value.Item2[tangent_disp_index] = Math.Abs(jointedNodeDistOnNormal - nodeDistOnNormal);
                        if(double.MinValue < nodeResultPair.Value.Item2[normal_disp_index] && nodeResultPair.Value.Item2[normal_disp_index] < double.MaxValue) {
                            double normalSign = Math.Sign(nodeResultPair.Value.Item2[normal_disp_index]);
                            if(normalSign == 0) {
                                normalSign = -1;
                            }
                            nodeResultPair.Value.Item2[tangent_disp_index] = normalSign * nodeResultPair.Value.Item2[tangent_disp_index];
                            double sqTraction = (jointedNodeDisp - nodeDisp).LengthSquared - (nodeResultPair.Value.Item2[tangent_disp_index] * nodeResultPair.Value.Item2[tangent_disp_index]);
                            // Rounding can make the difference slightly negative, so it is clamped
                            // to 0 instead of taking the square root of a negative number.
                            if(0 < sqTraction) {
                                nodeResultPair.Value.Item2[traction_index] = Math.Sqrt(sqTraction);
                            } else {
                                nodeResultPair.Value.Item2[traction_index] = 0;
                            }
                        } else {
                            // Without a usable slot 0 value both derived values are marked as no
                            // value.
                            nodeResultPair.Value.Item2[tangent_disp_index] = double.MaxValue;
                            nodeResultPair.Value.Item2[traction_index] = double.MaxValue;
                        }
                    } else {
                        nodeResultPair.Value.Item2[tangent_disp_index] = double.MaxValue;
                        nodeResultPair.Value.Item2[traction_index] = double.MaxValue;
                    }

                }
            }

        }

        private void computeNonReadDataType(ResultsJointsMetaData.JOINT_DATA_TYPES dataType) {
            int resultsID = ((int)dataType) - 3;
            foreach(KeyValuePair<ResultsJointsMetaData.JointPlanarStackSectionLayerIdentifier, Dictionary<int, Tuple<int, double[]>>> jointPsLayerIDResultPair in _jointPlanarStackSectionLayerNodeResults) {
                ResultsJointsMetaData.JointPlanarStackSectionLayer layer = JointsResultsMetaData.getLayerFromLayerID(jointPsLayerIDResultPair.Key);
                foreach(KeyValuePair<int, Tuple<int, double[]>> nodeResultPair in jointPsLayerIDResultPair.Value) {
                    double nodeResult = getComputedDataTypeValue(dataType, jointPsLayerIDResultPair.Key, nodeResultPair.Key);
                    nodeResultPair.Value.Item2[resultsID] = nodeResult;
                }
            }
        }

        private double getComputedDataTypeValue(ResultsJointsMetaData.JOINT_DATA_TYPES dataType, ResultsJointsMetaData.JointPlanarStackSectionLayerIdentifier layerID, int nodeID) {
            double nodeResult = double.MaxValue;
            return nodeResult;
        }

        /// <summary>
        /// Resets the entry for this type and gathers every value that is not the no-value marker.
        /// Types below 3 take their values from the node pairs, and types 3 to 7 from the matching
        /// slot of every layer node. When any value was collected, the entry takes the mean,
        /// standard deviation, min, max, count and data. Otherwise it keeps its reset state, with
        /// max set to MinValue. It returns true on every path.
        /// </summary>
        private bool ComputeMinMaxValue(ulong dataType) {
            SummaryStatistics stats;
            _summaryStats.TryGetValue(dataType, out stats);
            stats.Reset();
            stats.max = double.MinValue;
            NumericalDataSet data = new NumericalDataSet();
            if(dataType < 3) {
                // The capacity is the number of node pairs, although pairs holding the no-value
                // marker are not added.
                data.initialize_data(_nodePairsThisStage.Count);
                foreach(Tuple<int, int> nodePair in _nodePairsThisStage) {
                    double nodeResult = getNodeValue(nodePair.Item1, nodePair.Item2, (ResultsJointsMetaData.JOINT_DATA_TYPES)dataType);
                    if(Math.Abs(nodeResult) != double.MaxValue) {
                        data.data_point += nodeResult;
                    }
                }
            } else if(dataType < 8) {
                ulong calculatedDataTypeIndex = dataType - 3;
                int numLayerNodes = 0;
                foreach(KeyValuePair<ResultsJointsMetaData.JointPlanarStackSectionLayerIdentifier, Dictionary<int, Tuple<int, double[]>>> jointPsLayerIDResultPair in _jointPlanarStackSectionLayerNodeResults) {
                    ResultsJointsMetaData.JointPlanarStackSectionLayer layer = JointsResultsMetaData.getLayerFromLayerID(jointPsLayerIDResultPair.Key);
                    numLayerNodes += jointPsLayerIDResultPair.Value.Count;
                }
                // The capacity is the total number of nodes over all layers.
                data.initialize_data(numLayerNodes);
                foreach(KeyValuePair<ResultsJointsMetaData.JointPlanarStackSectionLayerIdentifier, Dictionary<int, Tuple<int, double[]>>> jointPsLayerIDResultPair in _jointPlanarStackSectionLayerNodeResults) {
                    foreach(KeyValuePair<int, Tuple<int, double[]>> nodeResultPair in jointPsLayerIDResultPair.Value) {
                        double nodeResult = nodeResultPair.Value.Item2[calculatedDataTypeIndex];
                        if(Math.Abs(nodeResult) != double.MaxValue) {
                            data.data_point += nodeResult;
                        }
                    }
                }
            }

            // assign statistics to the datatype info
            if(0 < data.num_data) {
                stats.mean = data.mean;
                stats.stdv = data.std_dev;
                stats.min = data.min;
                stats.max = data.max;
                stats.num_data = data.num_data;
                data.copy_data_to(ref stats.data);
            }

            return true;
        }

        /// <summary>
        /// Returns null for -1. Otherwise it uses the liner displacement of the node when there is
        /// one, and builds the vector from the solid nodal components 0, 1 and 2 otherwise, using
        /// the zero-based index nodeID - 1. Components can hold MaxValue, which callers test before
        /// use.
        /// </summary>
        public devDept.Geometry.Vector3D getNodeIDDisplacement(int nodeID) {
            devDept.Geometry.Vector3D vec = null;
            if(nodeID != -1) {
                vec = OtherMaterialResults.Liners.getNodeIDDisplacement(null, nodeID, true);
                if(vec == null) {
                    vec = new devDept.Geometry.Vector3D();
                    vec.X = OtherMaterialResults.Solids.getNodalValue((ulong)nodeID - 1, 0, null, null);
                    vec.Y = OtherMaterialResults.Solids.getNodalValue((ulong)nodeID - 1, 1, null, null);
                    vec.Z = OtherMaterialResults.Solids.getNodalValue((ulong)nodeID - 1, 2, null, null);
                }
            }
            return vec;
        }

        /// <summary>
        /// Returns the relative displacement (jointed node minus node) along X, Y or Z for a pair
        /// recorded in the current stage. It returns MaxValue before any read, for an unknown pair
        /// (order matters: (a, b) is not (b, a)), when either component is not finite, or for any
        /// other data type. For example, X displacements of 0.010 and 0.013 give 0.003.
        /// </summary>
        public double getNodeValue(int primaryNodeID, int secondaryNodeID, ResultsJointsMetaData.JOINT_DATA_TYPES dataType) {
            double result = double.MaxValue;
            if(_nodePairsThisStage == null) {
                return result;
            }
            Tuple<int, int> nodePair = Tuple.Create(primaryNodeID, secondaryNodeID);
            if(!_nodePairsThisStage.Contains(nodePair)) {
                return result;
            }
            devDept.Geometry.Vector3D nodeDisp = getNodeIDDisplacement(primaryNodeID);
            devDept.Geometry.Vector3D jointedNodeDisp = getNodeIDDisplacement(secondaryNodeID);
            switch(dataType) {
                case ResultsJointsMetaData.JOINT_DATA_TYPES.DISPLACEMENT_X: {
                        if(Math.Abs(nodeDisp.X) < double.MaxValue && Math.Abs(jointedNodeDisp.X) < double.MaxValue) {
                            result = jointedNodeDisp.X - nodeDisp.X;
                        }
                    }
                    break;
                case ResultsJointsMetaData.JOINT_DATA_TYPES.DISPLACEMENT_Y: {
                        if(Math.Abs(nodeDisp.Y) < double.MaxValue && Math.Abs(jointedNodeDisp.Y) < double.MaxValue) {
                            result = jointedNodeDisp.Y - nodeDisp.Y;
                        }
                    }
                    break;
                case ResultsJointsMetaData.JOINT_DATA_TYPES.DISPLACEMENT_Z: {
                        if(Math.Abs(nodeDisp.Z) < double.MaxValue && Math.Abs(jointedNodeDisp.Z) < double.MaxValue) {
                            result = jointedNodeDisp.Z - nodeDisp.Z;
                        }
                    }
                    break;
            }
            return result;
        }

        /// <summary>
        /// Returns MaxValue unless the layer is active: installation stage at or before the current
        /// stage and removal stage after it. Types below 3 use the node pair, types 3 to 7 read the
        /// layer node slot of the primary node, and any other type returns MaxValue.
        /// </summary>
        public double getJointPlanarStackSectionLayerIDNodeIDValue(ulong dataType, ResultsJointsMetaData.JointPlanarStackSectionLayerIdentifier layerID, int primaryNodeID, int secondaryNodeID) {
            double result = double.MaxValue;
            ResultsJointsMetaData.JointPlanarStackSectionLayer layer = JointsResultsMetaData.getLayerFromLayerID(layerID);
            if(!OtherMaterialResults.Cache.Project.lessThanOrEqual(layer.installationStage, OtherMaterialResults.CurrentStage) || !OtherMaterialResults.Cache.Project.lessThan(OtherMaterialResults.CurrentStage, layer.removalStage)) {
                return result;
            }
            if(dataType < 3) {
                result = getNodeValue(primaryNodeID, secondaryNodeID, (ResultsJointsMetaData.JOINT_DATA_TYPES)dataType);
            } else if(dataType < 8) {
                if(_jointPlanarStackSectionLayerNodeResults == null) {
                    return result;
                }
                ulong calculatedDataTypeIndex = dataType - 3;
                Dictionary<int, Tuple<int, double[]>> layerResults = null;
                // A layer or node that was never seeded for this stage leaves the result at
                // MaxValue.
                if(_jointPlanarStackSectionLayerNodeResults.TryGetValue(layerID, out layerResults)) {
                    Tuple<int, double[]> layerNodeResult = null;
                    if(layerResults.TryGetValue(primaryNodeID, out layerNodeResult)) {
                        result = layerNodeResult.Item2[calculatedDataTypeIndex];
                    }
                }
            }
            return result;
        }
    }
}
