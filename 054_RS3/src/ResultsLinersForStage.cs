/*
 * Holds the liner results of one stage and strength-reduction value. It reads node displacements
 * and per-element, per-node force and moment results from a text or binary file, chosen by engine
 * file version. After a successful read, processResults rotates each element's results into the
 * global frame and averages them onto the nodes of every liner layer, weighting by the corner
 * angle each element makes at the node. It then turns the averages into each node's coordinate
 * frame, derives the displacement-based types and refreshes the summary statistics that
 * getDataTypeNRMSD uses to compare two such sets. Throughout, double.MaxValue marks "no value" and
 * every consumer skips it.
 */
using Alphaleonis.Win32.Filesystem;
using devDept.Geometry;
using LORRAVIA;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace RS3
{
    /// <summary>
    /// One instance covers one results set. OtherMaterialResults supplies the stage,
    /// strength-reduction value, base file name, project, mesh points and solid nodal displacements
    /// that the reads and computations use.
    /// </summary>
    public class ResultsLinersForStage
    {
        /// <summary>
        /// Only the summary statistics are allocated here. The result containers stay null until
        /// ensureResultsListsExist runs during a read, and FileRead stays false, so processResults
        /// does nothing until a file has been read.
        /// </summary>
        public ResultsLinersForStage(ResultsForStage otherMaterialResults)
        {
            this.OtherMaterialResults = otherMaterialResults;

            this.FileRead = false;
            this._nodeResults = null;
            this._elementResults = null;

            // Every displayed and non-displayed liner data type gets an empty statistics entry up
            // front. SummaryStats[dataType] in getDataTypeNRMSD and the TryGetValue in
            // ComputeMinMaxValue therefore find an entry for any of these IDs, even for a set
            // whose file was never found.
            List<ulong> allDataTypes = LinersResultsMetaData.getAllDisplayedAndNondisplayedLinerDataTypes();
            this._summaryStats = new Dictionary<ulong, SummaryStatistics>(allDataTypes.Count);
            this._summaryStats.Clear();
            foreach (ulong dataType in allDataTypes)
            {
                SummaryStatistics stats = SummaryStatistics.getEmptyStats();
                this._summaryStats.Add(dataType, stats);
            }
        }

        public ResultsForStage OtherMaterialResults { get; private set; }

        /// <summary>
        /// Metadata comes through the shared cache, so two sets built on the same cache see the
        /// same layers, elements and coordinate frame source.
        /// </summary>
        public ResultsLinersMetaData LinersResultsMetaData { get { return this.OtherMaterialResults.Cache.LinersResultsMetaData; } }

        /// <summary>
        /// Set to true only by a read that stored at least one node or element record. It gates
        /// processResults and picks the branch taken in getDataTypeNRMSD.
        /// </summary>
        public bool FileRead { get; private set; }

        /// <summary>
        /// Returns the failure flags of the requested elements that have a recorded entry and skips
        /// the others. The result is empty when nothing has been read yet. elementIDs must not
        /// repeat an ID that has an entry, because Dictionary.Add throws on a duplicate key.
        /// </summary>
        public IReadOnlyDictionary<int, ResultsLinersMetaData.LinerGaussPointFailureCombinations> getLinerFailures(IEnumerable<int> elementIDs)
        {
            Dictionary<int, ResultsLinersMetaData.LinerGaussPointFailureCombinations> failures = new Dictionary<int, ResultsLinersMetaData.LinerGaussPointFailureCombinations>();
            if (this._elementFailures != null)
            {
                foreach (int elementID in elementIDs)
                {
                    ResultsLinersMetaData.LinerGaussPointFailureCombinations failure;
                    if (this._elementFailures.TryGetValue(elementID, out failure))
                    {
                        failures.Add(elementID, failure);
                    }
                }
            }
            return failures;
        }

        /// <summary>
        /// Exposes the twelve dictionaries built by getGlobalElementResults: element ID to six
        /// per-position values in the global frame. The value is null until processResults has run
        /// after a read.
        /// </summary>
        public IReadOnlyDictionary<int, Tuple<double, double, double, double, double, double>>[] globalElementResults
        {
            get
            {
                return this._globalElementResults;
            }
        }

        public IReadOnlyDictionary<ulong, SummaryStatistics> SummaryStats { get { return this._summaryStats; } }

        /// <summary>
        /// Node ID to global displacement for the stage's nodes. A null value means no displacement
        /// was read for that node, and getNodeIDDisplacement then falls back to the solid nodal
        /// values.
        /// </summary>
        private Dictionary<int, Vector3D> _nodeResults;
        /// <summary>
        /// Fourteen slots, indexed by liner data type minus 3. Each slot maps element ID to six
        /// values, one per node position in the element, exactly as they were read from file.
        /// Unread positions hold double.MaxValue.
        /// </summary>
        private Dictionary<int, Tuple<double, double, double, double, double, double>>[] _elementResults;

        /// <summary>
        /// Global-frame copy of the twelve force and moment slots. It is replaced on every
        /// processResults call.
        /// </summary>
        private Dictionary<int, Tuple<double, double, double, double, double, double>>[] _globalElementResults;

        /// <summary>
        /// Layer to node ID to a 14-value array in the same slot order as _elementResults.
        /// storeInObjectCoordinates and computeAllNonReadDataTypes fill it, and the statistics,
        /// NRMSD and value getter read it.
        /// </summary>
        private Dictionary<ResultsLinersMetaData.LinerPlanarStackSectionLayerIdentifier, Dictionary<int, double[]>> _linerPlanarStackSectionLayerNodeResults;
        /// <summary>
        /// Angle-weighted average normal of each layer node. divideLayeryNodeDataForAverage writes
        /// it. Placeholders start as null, and a zero vector means the normals at that node
        /// cancelled or were missing.
        /// </summary>
        private Dictionary<ResultsLinersMetaData.LinerPlanarStackSectionLayerIdentifier, Dictionary<int, Vector3D>> _linerPlanarStackSectionLayerNodeNormals;

        /// <summary>
        /// One cache of projected node displacements per coordinate frame source, so switching back
        /// to an earlier frame source reuses its values instead of projecting again.
        /// </summary>
        private Dictionary<ICoordinateFrameSource, Dictionary<int, Vector3D>> _localCoordNodeResults = new Dictionary<ICoordinateFrameSource, Dictionary<int, Vector3D>>();

        /// <summary>
        /// Data type ID to the statistics that ComputeMinMaxValue refreshes on each processResults
        /// call.
        /// </summary>
        private Dictionary<ulong, SummaryStatistics> _summaryStats;

        /// <summary>
        /// Measures how far this set differs from otherSet for one data type as a normalised
        /// root-mean-square difference. It returns false when the two sets do not share the same
        /// nodes or layers and no point-by-point comparison was made. Both sets need processResults
        /// to have run, since the normalisation uses their summary statistics.
        /// </summary>
        public bool getDataTypeNRMSD(ResultsLinersMetaData.LINER_DATA_TYPES dataType, ResultsLinersForStage otherSet, out double nrmsd)
        {
            /// First detect if the two sets are different enough that they need their summary statistics comptued, or if they're identical
            /// then check their values

            const double TINY = 1e-9;
            // This stays true unless the structure check fails. A false result still comes with a
            // coarse nrmsd of 0 or 1.
            bool detected = true;
            ulong dataTypeID = (ulong)dataType;
            // Every branch below overwrites this placeholder, so callers never receive
            // double.MaxValue.
            nrmsd = double.MaxValue;

            if (this.FileRead && otherSet.FileRead)
            {
                bool valid = true;
                uint numDataPoints = 0;
                double sumSquaredDifferences = 0.0;

                // Node types are compared through displacements at the shared mesh nodes. Every
                // other type is compared through the averaged layer node arrays.
                if (ResultsLinersMetaData.getIsPredefinedLinerDataTypeANodeType(dataType))
                {
                    // Both node sets are taken at this set's stage, so the comparison assumes the
                    // two sets describe the same stage.
                    HashSet<int> setsNodeIDs = this.LinersResultsMetaData.getNodeIDsForStage(this.OtherMaterialResults.CurrentStage);
                    HashSet<int> othersNodeIDs = otherSet.LinersResultsMetaData.getNodeIDsForStage(this.OtherMaterialResults.CurrentStage);

                    // Equal counts combined with the membership test in the loop mean the two node
                    // sets are identical. One missing node makes the whole comparison invalid.
                    if (setsNodeIDs.Count == othersNodeIDs.Count)
                    {
                        foreach (int nodeID in setsNodeIDs)
                        {
                            if (othersNodeIDs.Contains(nodeID) == false)
                            {
                                valid = false;
                                break;
                            }

                            // Forcing the global frame keeps the comparison independent of the
                            // active coordinate frame source.
                            Vector3D selfDisp = this.getNodeIDDisplacement(null, nodeID, true);
                            Vector3D otherDisp = otherSet.getNodeIDDisplacement(null, nodeID, true);

                            double selfValue = double.MaxValue;
                            double otherValue = double.MaxValue;

                            // Only the three displacement components are handled. Any other node
                            // type leaves both values at double.MaxValue and adds no data point.
                            switch (dataType)
                            {
                                case ResultsLinersMetaData.LINER_DATA_TYPES.DISPLACEMENT_X:
                                    selfValue = selfDisp.X;
                                    otherValue = otherDisp.X;
                                    break;
                                case ResultsLinersMetaData.LINER_DATA_TYPES.DISPLACEMENT_Y:
                                    selfValue = selfDisp.Y;
                                    otherValue = otherDisp.Y;
                                    break;
                                case ResultsLinersMetaData.LINER_DATA_TYPES.DISPLACEMENT_Z:
                                    selfValue = selfDisp.Z;
                                    otherValue = otherDisp.Z;
                                    break;
                            }

                            // A point counts only when both sides hold a real value. A node with
                            // no value on either side is left out, not treated as a difference.
                            if (Math.Abs(selfValue) != double.MaxValue && Math.Abs(otherValue) != double.MaxValue)
                            {
                                numDataPoints++;
                                sumSquaredDifferences += (selfValue - otherValue) * (selfValue - otherValue);
                            }
                        }
                    }
                    else
                    {
                        valid = false;
                    }
                }
                else
                {
                    // Non-displacement types 3 to 16 map to array slots 0 to 13. For example, data
                    // type 5 reads slot 2.
                    int dataTypeIndex = (int)dataType - 3;

                    // Both sets must hold the same layers, and each layer must hold the same node
                    // IDs. Any mismatch sets valid to false and leaves the loops.
                    if (this._linerPlanarStackSectionLayerNodeResults.Count == otherSet._linerPlanarStackSectionLayerNodeResults.Count)
                    {
                        foreach (KeyValuePair<ResultsLinersMetaData.LinerPlanarStackSectionLayerIdentifier, Dictionary<int, double[]>> setLayerNodeResults in this._linerPlanarStackSectionLayerNodeResults)
                        {
                            if (valid == false)
                            {
                                break;
                            }

                            Dictionary<int, double[]> otherLayerNodeResults;

                            if (otherSet._linerPlanarStackSectionLayerNodeResults.TryGetValue(setLayerNodeResults.Key, out otherLayerNodeResults) == false)
                            {
                                valid = false;
                                break;
                            }

                            if (setLayerNodeResults.Value.Count != otherLayerNodeResults.Count) // since the two sets have computed the same number of nodes, then their nodeIDs must be parallel
                            {
                                valid = false;
                                break;
                            }

                            foreach (KeyValuePair<int, double[]> setNodeResult in setLayerNodeResults.Value)
                            {
                                double[] otherNodeValues;

                                if (otherLayerNodeResults.TryGetValue(setNodeResult.Key, out otherNodeValues) == false)
                                {
                                    valid = false;
                                    break;
                                }

                                // Arrays are indexed by the same slot in both sets. The key lookup
                                // above guarantees that the two arrays belong to the same node.
                                double selfValue = setNodeResult.Value[dataTypeIndex];
                                double otherValue = otherNodeValues[dataTypeIndex];

                                if (Math.Abs(selfValue) != double.MaxValue && Math.Abs(otherValue) != double.MaxValue)
                                {
                                    numDataPoints++;

                                    sumSquaredDifferences += (selfValue - otherValue) * (selfValue - otherValue);
                                }
                            }
                        }
                    }
                    else
                    {
                        valid = false;
                    }
                }

                if (valid)
                {
                    // The RMSD is normalised by the larger of the two value ranges. For example,
                    // differences of 0.1 and -0.1 over 2 points give an RMSD of 0.1. With ranges
                    // of 2 and 4, the result is 0.1 / 4 = 0.025.
                    if (0 < numDataPoints)
                    {
                        double rmsd = Math.Sqrt(sumSquaredDifferences / numDataPoints);
                        double diffMax = this.SummaryStats[dataTypeID].max - this.SummaryStats[dataTypeID].min;
                        double otherMax = otherSet.SummaryStats[dataTypeID].max - otherSet.SummaryStats[dataTypeID].min;
                        double maxMax = Math.Max(diffMax, otherMax);
                        if (0 < maxMax)
                        {
                            nrmsd = rmsd / maxMax;
                        }
                        else if (Math.Abs(this.SummaryStats[dataTypeID].max - otherSet.SummaryStats[dataTypeID].max) < TINY)
                        {
                            nrmsd = 0;
                        }
                        else
                        {
                            nrmsd = 1.0;
                        }
                    }
                    else
                    {
                        // No point had values on both sides, so there is nothing to tell the sets
                        // apart.
                        nrmsd = 0;
                    }
                }
                else
                {
                    // The structures differ, so the result falls back to the statistics. Two sets
                    // that both hold no data (min still double.MaxValue) count as equal; otherwise
                    // as fully different.
                    detected = false;

                    bool selfIsMaxDouble = (this.SummaryStats[dataTypeID].min == double.MaxValue);
                    bool otherIsMaxDouble = (otherSet.SummaryStats[dataTypeID].min == double.MaxValue);

                    if (selfIsMaxDouble && otherIsMaxDouble)
                    {
                        nrmsd = 0.0;
                    }
                    else
                    {
                        nrmsd = 1.0;
                    }
                }
            }
            else if (this.FileRead == otherSet.FileRead)
            {
                nrmsd = 0.0;
            }
            else
            {
                nrmsd = 1.0;
            }

            return detected;
        }

        /// <summary>
        /// Element ID to failure flags. A later record for the same element replaces the earlier
        /// one.
        /// </summary>
        private Dictionary<int, ResultsLinersMetaData.LinerGaussPointFailureCombinations> _elementFailures;

        private System.Collections.Generic.HashSet<ulong> _dataTypesRead; // data types not read are to be computed - all liner results are written into the files

        /// <summary>
        /// Builds each result container once, only while it is still null, from the metadata of the
        /// current stage. Later calls keep what was already read. Both readers call it before
        /// storing anything, so the file data lands in pre-sized maps whose keys define which nodes
        /// and elements exist.
        /// </summary>
        private void ensureResultsListsExist()
        {
            // Maps node positions 0 to 5 to the six items of a staged node ID tuple. An item of -1
            // marks an absent position.
            Func<Tuple<int, int, int, int, int, int>, int>[] nodeIDGetters = new Func<Tuple<int, int, int, int, int, int>, int>[] {
                nodeIDs => nodeIDs.Item1,
                nodeIDs => nodeIDs.Item2,
                nodeIDs => nodeIDs.Item3,
                nodeIDs => nodeIDs.Item4,
                nodeIDs => nodeIDs.Item5,
                nodeIDs => nodeIDs.Item6
            };

            // Every stage node starts with a null displacement, meaning "not read". The binary
            // reader stores values only for keys present here.
            if (this._nodeResults == null)
            {
                this._nodeResults = new Dictionary<int, Vector3D>();
                foreach (int nodeID in this.LinersResultsMetaData.getNodeIDsForStage(this.OtherMaterialResults.CurrentStage))
                {
                    this._nodeResults.Add(nodeID, null);
                }
            }

            if (this._elementFailures == null)
            {
                this._elementFailures = new Dictionary<int, ResultsLinersMetaData.LinerGaussPointFailureCombinations>();
            }

            if (this._elementResults == null)
            {
                // Element results are keyed by the stage's element IDs, but readers and
                // getGlobalElementResults look them up by an element's elementID.Item5. These must
                // be the same numbers.
                HashSet<int> setElementIDs = this.LinersResultsMetaData.getElementIDsForStage(this.OtherMaterialResults.CurrentStage);

                // The 14 slots cover the twelve force and moment types plus two derived types.
                int NUM_ELEMENT_DATA_TYPES = 12 + 2;
                this._elementResults = new System.Collections.Generic.Dictionary<int, Tuple<double, double, double, double, double, double>>[NUM_ELEMENT_DATA_TYPES];
                for (int i = 0; i < NUM_ELEMENT_DATA_TYPES; i++)
                {
                    this._elementResults[i] = new Dictionary<int, Tuple<double, double, double, double, double, double>>();
                    foreach (int elementID in setElementIDs)
                    {
                        this._elementResults[i].Add(elementID, Tuple.Create<double, double, double, double, double, double>(double.MaxValue, double.MaxValue, double.MaxValue, double.MaxValue, double.MaxValue, double.MaxValue));
                    }
                }
            }

            // The layer node arrays and normal maps are built together, so one non-null check
            // covers both.
            if (this._linerPlanarStackSectionLayerNodeResults == null)
            {
                int NUM_ELEMENT_DATA_TYPES = 12 + 2;

                this._linerPlanarStackSectionLayerNodeResults = new Dictionary<ResultsLinersMetaData.LinerPlanarStackSectionLayerIdentifier, Dictionary<int, double[]>>();
                this._linerPlanarStackSectionLayerNodeNormals = new Dictionary<ResultsLinersMetaData.LinerPlanarStackSectionLayerIdentifier, Dictionary<int, Vector3D>>();

                foreach (ResultsLinersMetaData.LinerPlanarStackSectionLayerIdentifier layerID in this.LinersResultsMetaData.getLayerIDsForStage(this.OtherMaterialResults.CurrentStage))
                {
                    ResultsLinersMetaData.LinerPlanarStackSectionLayer layer = this.LinersResultsMetaData.getLayerFromLayerID(layerID);

                    Dictionary<int, double[]> layerNodeResults = new Dictionary<int, double[]>();
                    this._linerPlanarStackSectionLayerNodeResults.Add(layer.layerID, layerNodeResults);
                    Dictionary<int, Vector3D> layerNodeNormals = new Dictionary<int, Vector3D>();
                    this._linerPlanarStackSectionLayerNodeNormals.Add(layer.layerID, layerNodeNormals);

                    foreach (ResultsLinersMetaData.LinerPlanarStackSectionLayerElement element in layer.elements)
                    {
                        // An element takes part only while it is installed: its installation stage
                        // is at or before the current stage, and the current stage is before its
                        // removal stage. For example, installed at 2 and removed at 5 means active
                        // at 2, 3 and 4.
                        if (this.OtherMaterialResults.Cache.Project.lessThanOrEqual(element.installationStage, this.OtherMaterialResults.CurrentStage) && this.OtherMaterialResults.Cache.Project.lessThan(this.OtherMaterialResults.CurrentStage, element.removalStage))
                        {
                            ResultsLinersMetaData.LinerPlanarStackSectionLayerElement.NodeIDsForStage nodeIDS = element.nodeStaging.getNodeIDsForStage(this.OtherMaterialResults.Cache.Project, this.OtherMaterialResults.CurrentStage);
                            if (nodeIDS != null)
                            {
                                for (int n = 0; n < nodeIDGetters.Length; n++)
                                {
                                    int nodeID = nodeIDGetters[n](nodeIDS.nodeIDs);
                                    // Absent positions (-1) are skipped. A node shared by several
                                    // elements of one layer gets a single array and a single
                                    // normal slot.
                                    if (nodeID != -1 && layerNodeResults.ContainsKey(nodeID) == false)
                                    {
                                        double[] nodeResults = new double[NUM_ELEMENT_DATA_TYPES];
                                        for (int i = 0; i < NUM_ELEMENT_DATA_TYPES; i++)
                                        {
                                            nodeResults[i] = double.MaxValue;
                                        }
                                        layerNodeResults.Add(nodeID, nodeResults);
                                        layerNodeNormals.Add(nodeID, null);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Section state of the text reader. NONE ignores every data line until the next section
        /// keyword.
        /// </summary>
        private enum LinerFileDataType { NONE, NODE, ELEMENT }

        /// <summary>
        /// Picks the reader by engine file version: files older than the binary liner version are
        /// parsed as text. Both readers return whether any record was stored, and on success both
        /// set FileRead and run processResults.
        /// </summary>
        public bool readResults()
        {
            bool filesFound = false;

            if (this.OtherMaterialResults.EngineFileVersion < Results.RESULTS_FILE_VERSION_WITH_BINARY_LINER_RESULTS)
            {
                filesFound = this.readResultsText();
            }
            else
            {
                filesFound = this.readResultsBinary();
            }

            return filesFound;
        }

        /// <summary>
        /// Parses the text liner file for the current stage as a small state machine driven by
        /// section keywords and record counts. It returns false, leaving FileRead unchanged, when
        /// no layers exist, when the file is missing or when no record was stored.
        /// </summary>
        public bool readResultsText()
        {
            bool filesFound = false;
            char[] sep = { ' ', '\t' };

            // A model without liner layers never opens a file.
            if (0 < this.LinersResultsMetaData.getNumLinerPlanarStackSectionLayers())
            {
                this._dataTypesRead = new System.Collections.Generic.HashSet<ulong>();
                // This new text format is same as the old format except it's new sections are known by their section style keyword instead of having a predetermined order:
                //
                // data section style (NODE_DATA or ELEMENT_NODE_MATERIAL)
                // numDataPoints numDataComponentsExcludingFailure

                string resultsFilename = ResultsLinersMetaData.getResultsLinersFilename(this.OtherMaterialResults.Cache.BaseFileName,
                                                                                       this.OtherMaterialResults.CurrentStage,
                                                                                       this.OtherMaterialResults.CurrentSRF,
                                                                                       this.OtherMaterialResults.Cache.Project,
                                                                                       this.OtherMaterialResults.Cache.SRFValueToIndex);

                // A missing file is not an error: the set simply stays unread.
                if (Alphaleonis.Win32.Filesystem.File.Exists(resultsFilename) == false)
                {
                    return filesFound;
                }

                using (System.IO.StreamReader file = new System.IO.StreamReader(Alphaleonis.Win32.Filesystem.File.Open(resultsFilename, FileMode.Open, FileAccess.Read)))
                {
                    int numNodes = -1;
                    int numElements = -1;
                    ResultsLinersMetaData.LinerPlanarStackSectionLayerElement checkLayerElement = null;
                    int numReadElements = -1;
                    int numReadInSection = -1;

                    LinerFileDataType sectionType = LinerFileDataType.NONE;
                    for (string line = file.ReadLine(); line != null; line = file.ReadLine())
                    {
                        if (line.Length == 0) { continue; }
                        if (line[0] == '#') { continue; }
                        // Blank lines, comment lines starting with '#' and lines starting with
                        // "Time" are skipped in every section.
                        if (string.Compare(line, 0, "Time", 0, 4) == 0) { continue; }

                        // Header: the second token is the number of node lines that follow. Each
                        // node line is the node ID followed by x, y and z.
                        if (string.Compare(line, 0, "NODE_DATA", 0, 9) == 0)
                        {
                            sectionType = LinerFileDataType.NODE;
                            string[] data = line.Split(sep, StringSplitOptions.RemoveEmptyEntries);
                            numNodes = Convert.ToInt32(data[1]);
                            numReadInSection = 0;
                        }
                        else if (string.Compare(line, 0, "ELEMENT_NODE_MATERIAL", 0, 21) == 0)
                        {
                            sectionType = LinerFileDataType.ELEMENT;
                            string[] data = line.Split(sep, StringSplitOptions.RemoveEmptyEntries);
                            numElements = Convert.ToInt32(data[1]);
                            numReadElements = 0;
                            checkLayerElement = null;
                            numReadInSection = -1;
                            numNodes = -1;
                        }
                        else
                        {
                            switch (sectionType)
                            {
                                case LinerFileDataType.NODE:
                                    {
                                        // Runs on every node line but builds the containers only
                                        // once.
                                        this.ensureResultsListsExist();

                                        string[] data = line.Split(sep, StringSplitOptions.RemoveEmptyEntries);

                                        int nodeID = Convert.ToInt32(data[0]);
                                        // Values go through RFCPersistence.TryParse with
                                        // double.MaxValue as the fallback argument, so a value
                                        // handled that way reads as "no value".
                                        double x = RFCPersistence.TryParse(data[1], double.MaxValue);
                                        double y = RFCPersistence.TryParse(data[2], double.MaxValue);
                                        double z = RFCPersistence.TryParse(data[3], double.MaxValue);

                                        Vector3D node = new Vector3D(x, y, z);

                                        // The indexer also adds a node ID that was not in the
                                        // stage's node set.
                                        this._nodeResults[nodeID] = node;

                                        filesFound = true;

                                        // After the announced number of node lines, the section
                                        // closes. Stray lines before the next keyword are then
                                        // ignored.
                                        numReadInSection++;
                                        if (numReadInSection == numNodes)
                                        {
                                            numNodes = -1;
                                            sectionType = LinerFileDataType.NONE;
                                        }
                                        break;
                                    }
                                case LinerFileDataType.ELEMENT:
                                    {
                                        string[] data = line.Split(sep, StringSplitOptions.RemoveEmptyEntries);
                                        // Element header line: token 0 is the element ID, token 2
                                        // the number of node lines that follow and token 3 the
                                        // failure flags.
                                        if (numNodes == -1)
                                        {
                                            this.ensureResultsListsExist();

                                            int elementID = Convert.ToInt32(data[0]);
                                            numNodes = Convert.ToInt32(data[2]);
                                            checkLayerElement = this.LinersResultsMetaData.getElementFromElementID(elementID);
                                            ushort failures = Convert.ToUInt16(data[3]);
                                            // An element read again (the pair of liners and joints
                                            // is read again while joints are unread) overwrites
                                            // its earlier value.
                                            this._elementFailures[elementID] = (ResultsLinersMetaData.LinerGaussPointFailureCombinations)failures;

                                            filesFound = true;
                                            numReadInSection = 0;
                                        }
                                        else
                                        {
                                            // Node line of the current element: token 0 is the
                                            // node ID, followed by one value per component of
                                            // LINER_FILE_RESULTS_ORDER from index 3 on.
                                            int nodeID = Convert.ToInt32(data[0]);
                                            ResultsLinersMetaData.LinerPlanarStackSectionLayerElement.NodeIDsForStage elementToNodeIDs = checkLayerElement.nodeStaging.getNodeIDsForStage(this.OtherMaterialResults.Cache.Project, this.OtherMaterialResults.CurrentStage);
                                            if (elementToNodeIDs != null)
                                            {
                                                // Order index 3 reads token 1, index 4 reads token
                                                // 2, and so on.
                                                for (int dataComponentsIndex = 3; dataComponentsIndex < ResultsLinersMetaData.LINER_FILE_RESULTS_ORDER.Length; dataComponentsIndex++)
                                                {
                                                    int indexInLine = 1 + (dataComponentsIndex - 3);
                                                    double value = RFCPersistence.TryParse(data[indexInLine], double.MaxValue);

                                                    // The order entry names the data type, and
                                                    // subtracting 3 gives its slot in _elementResults.
                                                    int resultsIndex = ((int)ResultsLinersMetaData.LINER_FILE_RESULTS_ORDER[dataComponentsIndex]) - 3;
                                                    Tuple<double, double, double, double, double, double> resultsTuple = this._elementResults[resultsIndex][checkLayerElement.elementID.Item5];
                                                    Tuple<double, double, double, double, double, double> updatedResultsTuple = null;
                                                    // The node's position in the element's staged node
                                                    // tuple decides which of the six tuple items
                                                    // receives the value. The other five items are
                                                    // carried over unchanged.
                                                    if (nodeID == elementToNodeIDs.nodeIDs.Item1)
                                                    {
                                                        updatedResultsTuple = Tuple.Create<double, double, double, double, double, double>(value, resultsTuple.Item2, resultsTuple.Item3, resultsTuple.Item4, resultsTuple.Item5, resultsTuple.Item6);
                                                    }
                                                    else if (nodeID == elementToNodeIDs.nodeIDs.Item2)
                                                    {
                                                        updatedResultsTuple = Tuple.Create<double, double, double, double, double, double>(resultsTuple.Item1, value, resultsTuple.Item3, resultsTuple.Item4, resultsTuple.Item5, resultsTuple.Item6);
                                                    }
                                                    else if (nodeID == elementToNodeIDs.nodeIDs.Item3)
                                                    {
                                                        updatedResultsTuple = Tuple.Create<double, double, double, double, double, double>(resultsTuple.Item1, resultsTuple.Item2, value, resultsTuple.Item4, resultsTuple.Item5, resultsTuple.Item6);
                                                    }
                                                    else if (nodeID == elementToNodeIDs.nodeIDs.Item4)
                                                    {
                                                        updatedResultsTuple = Tuple.Create<double, double, double, double, double, double>(resultsTuple.Item1, resultsTuple.Item2, resultsTuple.Item3, value, resultsTuple.Item5, resultsTuple.Item6);
                                                    }
                                                    else if (nodeID == elementToNodeIDs.nodeIDs.Item5)
                                                    {
                                                        updatedResultsTuple = Tuple.Create<double, double, double, double, double, double>(resultsTuple.Item1, resultsTuple.Item2, resultsTuple.Item3, resultsTuple.Item4, value, resultsTuple.Item6);
                                                    }
                                                    else if (nodeID == elementToNodeIDs.nodeIDs.Item6)
                                                    {
                                                        updatedResultsTuple = Tuple.Create<double, double, double, double, double, double>(resultsTuple.Item1, resultsTuple.Item2, resultsTuple.Item3, resultsTuple.Item4, resultsTuple.Item5, value);
                                                    }

                                                    this._elementResults[resultsIndex][checkLayerElement.elementID.Item5] = updatedResultsTuple;
                                                }
                                            }

                                            // Once all node lines of the element are read, the
                                            // reader expects the next element header. After the
                                            // announced number of elements, the section closes.
                                            numReadInSection++;
                                            if (numReadInSection == numNodes)
                                            {
                                                numReadInSection = -1;
                                                numNodes = -1;
                                                checkLayerElement = null;

                                                numReadElements++;
                                                if (numReadElements == numElements)
                                                {
                                                    numReadElements = -1;
                                                    numElements = -1;

                                                    sectionType = LinerFileDataType.NONE;
                                                }
                                            }
                                        }
                                    }
                                    break;
                            }
                        }
                    }
                }

                // FileRead must be set before processResults, which does nothing otherwise.
                // Passing true records the data types whose statistics were computed.
                if (filesFound)
                {
                    this.FileRead = true;

                    this.processResults(true);
                }
            }

            return filesFound;
        }

        /// <summary>
        /// Reads the binary liner file through token lookups: an optional node section of IDs and
        /// displacements, then element blocks of header values and per-node components. Any element
        /// or node that does not match the metadata aborts the read with false.
        /// </summary>
        public bool readResultsBinary()
        {
            // The first three entries of LINER_FILE_RESULTS_ORDER are not stored per node. Each
            // node record therefore carries the order length minus 3 values.
            int NUM_EXTRA_DATA_COMPONENTS_TO_CACLULATION = 3;
            int numDataComponentsExcludingFailure = ResultsLinersMetaData.LINER_FILE_RESULTS_ORDER.Length - NUM_EXTRA_DATA_COMPONENTS_TO_CACLULATION;

            bool filesFound = false;

            if (0 < this.LinersResultsMetaData.getNumLinerPlanarStackSectionLayers())
            {
                // Unlike the text reader, the containers are built before parsing, so the node
                // loop can use _nodeResults keys to filter unknown IDs.
                this.ensureResultsListsExist();

                this._dataTypesRead = new System.Collections.Generic.HashSet<ulong>();

                string resultsFilename = ResultsLinersMetaData.getResultsLinersFilename(this.OtherMaterialResults.Cache.BaseFileName,
                                                                                        this.OtherMaterialResults.CurrentStage,
                                                                                        this.OtherMaterialResults.CurrentSRF,
                                                                                        this.OtherMaterialResults.Cache.Project,
                                                                                        this.OtherMaterialResults.Cache.SRFValueToIndex);

                if (Alphaleonis.Win32.Filesystem.File.Exists(resultsFilename) == false)
                {
                    return filesFound;
                }

                TokenFileReader forStageReader = new TokenFileReader();

                if (forStageReader.Open(resultsFilename) == false)
                {
                    return filesFound;
                }

                // The four header values are read only to advance the stream. None of them is
                // used.
                if (forStageReader.SeekToToken("HEADER"))
                {
                    double tmp_VERSION = forStageReader.Reader.ReadDouble();
                    ulong tmp_numDataPoints_liners = forStageReader.Reader.ReadUInt64();
                    ulong tmp_numElements = forStageReader.Reader.ReadUInt64();
                    double tmp_multFactor = forStageReader.Reader.ReadDouble();
                }

                // The node section is optional. Without it, every displacement later falls back to
                // the solid nodal values.
                if (forStageReader.TokenExists("NODE_DATA"))
                {
                    forStageReader.SeekToToken("NODE_DATA");

                    ulong numNodes = forStageReader.Reader.ReadUInt64();

                    // The three doubles of a node are always read, so an unknown node is skipped
                    // and later reads stay in step; only a known ID stores them.
                    for (ulong n = 0; n < numNodes; n++)
                    {
                        int nodeID = Convert.ToInt32(forStageReader.Reader.ReadUInt64());
                        double x = forStageReader.Reader.ReadDouble();
                        double y = forStageReader.Reader.ReadDouble();
                        double z = forStageReader.Reader.ReadDouble();
                        if (this._nodeResults.ContainsKey(nodeID))
                        {
                            Vector3D node = new Vector3D(x, y, z);

                            this._nodeResults[nodeID] = node;

                            filesFound = true;
                        }
                    }
                }

                // Each element block holds its ID, a material ID, the number of stored nodes and
                // the failure flags, then one record per stored node: node ID followed by its
                // components.
                if (forStageReader.SeekToToken("ELEMENT_NODE_MATERIAL"))
                {
                    ulong numElements = forStageReader.Reader.ReadUInt64();

                    for (ulong e = 0; e < numElements; e++)
                    {
                        int elementID = Convert.ToInt32(forStageReader.Reader.ReadUInt64());
                        ResultsLinersMetaData.LinerPlanarStackSectionLayerElement checkLayerElement = this.LinersResultsMetaData.getElementFromElementID(elementID);
                        // An unknown element ends the read with false even if nodes were already
                        // stored. FileRead is then not set and no processing runs, though the
                        // stored node values remain.
                        if (checkLayerElement == null)
                        {
                            forStageReader.Close();
                            return false;
                        }

                        ResultsLinersMetaData.LinerPlanarStackSectionLayerElement.NodeIDsForStage elementToNodeIDs = checkLayerElement.nodeStaging.getNodeIDsForStage(this.OtherMaterialResults.Cache.Project, this.OtherMaterialResults.CurrentStage);
                        if (elementToNodeIDs == null)
                        {
                            forStageReader.Close();
                            return false;
                        }

                        // The material ID is read only to keep the stream position in step.
                        ulong materialID = forStageReader.Reader.ReadUInt64();
                        ulong numStoredNodes = forStageReader.Reader.ReadUInt64();
                        // More than three stored nodes means the mid-side positions 3 to 5 are
                        // present as well.
                        bool hasMidNodes = 3 < numStoredNodes;
                        ulong linerFailures = forStageReader.Reader.ReadUInt64();

                        // An element read again overwrites its earlier value.
                        this._elementFailures[elementID] = (ResultsLinersMetaData.LinerGaussPointFailureCombinations)linerFailures;

                        // Rows are node positions, not record order. The reader therefore needs
                        // every stored node's position to be below numStoredNodes; for example,
                        // with three stored nodes they must be corners 0 to 2.
                        double[,] tmpResults = new double[numStoredNodes, numDataComponentsExcludingFailure];

                        for (ulong nn = 0; nn < numStoredNodes; nn++)
                        {
                            int nodeID = Convert.ToInt32(forStageReader.Reader.ReadUInt64());
                            // A node that is not part of the element's staged nodes aborts the
                            // read.
                            int nodeIndex = this.getNodeIDIndexInElement(nodeID, elementToNodeIDs);
                            if (nodeIndex == -1)
                            {
                                forStageReader.Close();
                                return false;
                            }

                            for (int c = 0; c < numDataComponentsExcludingFailure; c++)
                            {
                                double value = forStageReader.Reader.ReadDouble();
                                tmpResults[nodeIndex, c] = value;
                            }
                        }

                        // store into 6 nodes array
                        for (int c = NUM_EXTRA_DATA_COMPONENTS_TO_CACLULATION; c < ResultsLinersMetaData.LINER_FILE_RESULTS_ORDER.Length; c++)
                        {
                            // Column c - 3 of tmpResults holds order entry c, stored in slot
                            // order[c] - 3.
                            int resultsIndex = (int)ResultsLinersMetaData.LINER_FILE_RESULTS_ORDER[c] - NUM_EXTRA_DATA_COMPONENTS_TO_CACLULATION;

                            Tuple<double, double, double, double, double, double> resultsTuple = this._elementResults[resultsIndex][checkLayerElement.elementID.Item5];

                            // Without mid nodes, positions 3 to 5 keep their earlier values, which
                            // are still double.MaxValue from ensureResultsListsExist unless set
                            // before.
                            Tuple<double, double, double, double, double, double> updatedResultsTuple = Tuple.Create<double, double, double, double, double, double>(
                                                                                                                tmpResults[0, c - NUM_EXTRA_DATA_COMPONENTS_TO_CACLULATION],
                                                                                                                tmpResults[1, c - NUM_EXTRA_DATA_COMPONENTS_TO_CACLULATION],
                                                                                                                tmpResults[2, c - NUM_EXTRA_DATA_COMPONENTS_TO_CACLULATION],
                                                                                                                (hasMidNodes ? tmpResults[3, c - NUM_EXTRA_DATA_COMPONENTS_TO_CACLULATION] : resultsTuple.Item4),
                                                                                                                (hasMidNodes ? tmpResults[4, c - NUM_EXTRA_DATA_COMPONENTS_TO_CACLULATION] : resultsTuple.Item5),
                                                                                                                (hasMidNodes ? tmpResults[5, c - NUM_EXTRA_DATA_COMPONENTS_TO_CACLULATION] : resultsTuple.Item6)
                                                                                                                );

                            this._elementResults[resultsIndex][checkLayerElement.elementID.Item5] = updatedResultsTuple;
                        }

                        filesFound = true;
                    }
                }

                // The reader is closed before processResults, which only works on the in-memory
                // results.
                forStageReader.Close();

                if (filesFound)
                {
                    this.FileRead = true;

                    this.processResults(true);
                }
            }

            return filesFound;
        }

        /// <summary>
        /// Returns the element position (0 to 5) of nodeID in the staged node tuple, or -1 when it
        /// matches none. The first matching position wins.
        /// </summary>
        private int getNodeIDIndexInElement(int nodeID, ResultsLinersMetaData.LinerPlanarStackSectionLayerElement.NodeIDsForStage forStage)
        {
            int index = -1;

            if (nodeID == forStage.nodeIDs.Item1)
            {
                index = 0;
            }
            else if (nodeID == forStage.nodeIDs.Item2)
            {
                index = 1;
            }
            else if (nodeID == forStage.nodeIDs.Item3)
            {
                index = 2;
            }
            else if (nodeID == forStage.nodeIDs.Item4)
            {
                index = 3;
            }
            else if (nodeID == forStage.nodeIDs.Item5)
            {
                index = 4;
            }
            else if (nodeID == forStage.nodeIDs.Item6)
            {
                index = 5;
            }

            return index;
        }

        /// <summary>
        /// Recomputes the derived values and statistics from what was read, for example after the
        /// coordinate frame source changed, without touching the record of read data types.
        /// </summary>
        public void processResults()
        {
            this.processResults(false);
        }

        /// <summary>
        /// The order matters: the averaged layer node values and normals must exist before the
        /// derived types are computed from them, and both must exist before the statistics
        /// summarise the arrays.
        /// </summary>
        private void processResults(bool storeDataTypesRead)
        {
            if (this.FileRead)
            {
                this.computeGlobalLinerPlanarStackSectionLayerNodeValues();
                this.computeAllNonReadDataTypes();

                List<ulong> allDataTypes = LinersResultsMetaData.getAllDisplayedAndNondisplayedLinerDataTypes();
                for (int i = 0; i < allDataTypes.Count; i++)
                {
                    // Only types below 17, meaning the displacements and the 14 array slots, get
                    // statistics. Because ComputeMinMaxValue returns true on every path, every
                    // such listed type is recorded when storeDataTypesRead is set.
                    if (allDataTypes[i] < 17)
                    {
                        if (this.ComputeMinMaxValue(allDataTypes[i]) && storeDataTypesRead)
                        {
                            this._dataTypesRead.Add(allDataTypes[i]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Three steps: rotate element results into the global frame, average them onto layer
        /// nodes, then rotate the averages into each node's frame and store them in the layer node
        /// arrays.
        /// </summary>
        private void computeGlobalLinerPlanarStackSectionLayerNodeValues()
        {
            // The square root of double machine epsilon, about 1.49e-8, is the threshold below
            // which an averaged normal counts as zero.
            double EPS = Math.Sqrt(2.220446049250313E-16);

            // Only the twelve force and moment slots are averaged. The remaining slots of the
            // 14-value arrays are left to computeAllNonReadDataTypes.
            int numElementDataTypes = 12;

            // getGlobalElementResults fills this collection with the layer of every element it
            // visits. The averaging step then walks only those layers, so the two calls must run
            // in this order.
            ResultsLinersMetaData.LinerPlanarStackSectionLayerCollection allLayers = new ResultsLinersMetaData.LinerPlanarStackSectionLayerCollection();

            this._globalElementResults = this.getGlobalElementResults(EPS, numElementDataTypes, ResultsLinersMetaData.LinerPlanarStackSectionLayerElement.NodeIDsForStage.nodeIDGetters, ResultsLinersMetaData.LinerPlanarStackSectionLayerElement.NodeIDsForStage.nodeDataGetters, allLayers);
            Dictionary<ResultsLinersMetaData.LinerPlanarStackSectionLayerIdentifier, Dictionary<int, NodeData>> layerNodeAverages = this.getLayerNodeAverages(EPS, numElementDataTypes, ResultsLinersMetaData.LinerPlanarStackSectionLayerElement.NodeIDsForStage.nodeIDGetters, ResultsLinersMetaData.LinerPlanarStackSectionLayerElement.NodeIDsForStage.nodeDataGetters, allLayers, this._globalElementResults);

            this.storeInObjectCoordinates(numElementDataTypes, layerNodeAverages);
        }

        /// <summary>
        /// Returns twelve new dictionaries, element ID to six global-frame values per node
        /// position, and adds each element's layer to allLayers. _elementResults is only read,
        /// never changed.
        /// </summary>
        private Dictionary<int, Tuple<double, double, double, double, double, double>>[] getGlobalElementResults(double EPS, int numElementDataTypes, Func<Tuple<int, int, int, int, int, int>, int>[] nodeIDGetters, Func<Tuple<double, double, double, double, double, double>, double>[] nodeDataGetters, ResultsLinersMetaData.LinerPlanarStackSectionLayerCollection allLayers)
        {
            ResultsLinersMetaData.LINER_DATA_TYPES[] resultsDataTypesOrder = new ResultsLinersMetaData.LINER_DATA_TYPES[]
            {
                ResultsLinersMetaData.LINER_DATA_TYPES.TOTAL_NODE_TYPES,

                ResultsLinersMetaData.LINER_DATA_TYPES.AXIAL_FORCE_YY,
                ResultsLinersMetaData.LINER_DATA_TYPES.SHEAR_FORCE_YZ,
                ResultsLinersMetaData.LINER_DATA_TYPES.SHEAR_FORCE_XZ,
                ResultsLinersMetaData.LINER_DATA_TYPES.SHEAR_FORCE_XY,

                ResultsLinersMetaData.LINER_DATA_TYPES.MOMENT_XX,
                ResultsLinersMetaData.LINER_DATA_TYPES.MOMENT_YY,
                ResultsLinersMetaData.LINER_DATA_TYPES.MOMENT_XY
            };

            ResultsLinersMetaData.LINER_DATA_TYPES[] computeDataTypesOrder = new ResultsLinersMetaData.LINER_DATA_TYPES[]
            {
                ResultsLinersMetaData.LINER_DATA_TYPES.AXIAL_FORCE_ZZ,

                ResultsLinersMetaData.LINER_DATA_TYPES.MOMENT_ZZ,
                ResultsLinersMetaData.LINER_DATA_TYPES.MOMENT_YZ,
                ResultsLinersMetaData.LINER_DATA_TYPES.MOMENT_XZ
            };

            // Slots are indexed by data type minus 3. The stress built per node reads slots 0 to
            // 11, so the two lists below must between them cover every one of those slots.
            Dictionary<int, Tuple<double, double, double, double, double, double>>[] elementNodeValueDictionary = new Dictionary<int, Tuple<double, double, double, double, double, double>>[numElementDataTypes];

            HashSet<int> elementIDs = new HashSet<int>();
            // Read types are copied from the file results, and the element IDs met here are the
            // ones processed below.
            for (int dataTypeIndex = 0; dataTypeIndex < resultsDataTypesOrder.Length; dataTypeIndex++)
            {
                int resultsIndex = (int)resultsDataTypesOrder[dataTypeIndex] - 3;

                Dictionary<int, Tuple<double, double, double, double, double, double>> elementDictionary = new Dictionary<int, Tuple<double, double, double, double, double, double>>();
                elementNodeValueDictionary[resultsIndex] = elementDictionary;
                foreach (KeyValuePair<int, Tuple<double, double, double, double, double, double>> dataPair in this._elementResults[resultsIndex])
                {
                    if (elementIDs.Contains(dataPair.Key) == false)
                    {
                        elementIDs.Add(dataPair.Key);
                    }
                    elementDictionary.Add(dataPair.Key, Tuple.Create<double, double, double, double, double, double>(dataPair.Value.Item1, dataPair.Value.Item2, dataPair.Value.Item3, dataPair.Value.Item4, dataPair.Value.Item5, dataPair.Value.Item6));
                }
            }
            // Types that are computed rather than read start as zero, so they enter the stress
            // tensor as zeros before the rotation.
            for (int dataTypeIndex = 0; dataTypeIndex < computeDataTypesOrder.Length; dataTypeIndex++)
            {
                int resultsIndex = (int)computeDataTypesOrder[dataTypeIndex] - 3;

                Dictionary<int, Tuple<double, double, double, double, double, double>> elementDictionary = new Dictionary<int, Tuple<double, double, double, double, double, double>>();
                elementNodeValueDictionary[resultsIndex] = elementDictionary;
                foreach (KeyValuePair<int, Tuple<double, double, double, double, double, double>> dataPair in this._elementResults[resultsIndex])
                {
                    elementDictionary.Add(dataPair.Key, Tuple.Create<double, double, double, double, double, double>(0, 0, 0, 0, 0, 0));
                }
            }

            foreach (int elementID in elementIDs)
            {
                ResultsLinersMetaData.LinerPlanarStackSectionLayerElement element = this.LinersResultsMetaData.getElementFromElementID(elementID);
                ResultsLinersMetaData.LinerPlanarStackSectionLayerIdentifier layerID = element.elementID.getLinerPlanarStackSectionLayerID();
                ResultsLinersMetaData.LinerPlanarStackSectionLayer layer = this.LinersResultsMetaData.getLayerFromLayerID(layerID);
                if (allLayers.Contains(layer) == false)
                {
                    allLayers.Add(layer);
                }

                // Each element has its own local frame. Node values are rotated from it into the
                // global frame, so values from differently oriented elements can be averaged.
                DefinedCoordinates localToGlobalCoorinates = element.getElementLocalCoordinateSystem(this.LinersResultsMetaData.CachedResults); //local frame to global
                StructuralStress3D[] stressPerNode = new StructuralStress3D[6];

                ResultsLinersMetaData.LinerPlanarStackSectionLayerElement.NodeIDsForStage elementToNodeIDs = element.nodeStaging.getNodeIDsForStage(this.OtherMaterialResults.Cache.Project, this.OtherMaterialResults.CurrentStage);
                for (int n = 0; n < stressPerNode.Length; n++)
                {
                    // An absent position, or an element without staged nodes at this stage, gets
                    // an all-MaxValue stress and is not rotated.
                    if (elementToNodeIDs == null || nodeIDGetters[n](elementToNodeIDs.nodeIDs) == -1)
                    {
                        stressPerNode[n] = new StructuralStress3D(double.MaxValue, double.MaxValue, double.MaxValue, double.MaxValue, double.MaxValue, double.MaxValue, double.MaxValue, double.MaxValue, double.MaxValue, double.MaxValue, double.MaxValue, double.MaxValue);
                    }
                    else
                    {
                        stressPerNode[n] = new StructuralStress3D(nodeDataGetters[n](elementNodeValueDictionary[0][elementID]), nodeDataGetters[n](elementNodeValueDictionary[1][elementID]), nodeDataGetters[n](elementNodeValueDictionary[2][elementID]), nodeDataGetters[n](elementNodeValueDictionary[3][elementID]), nodeDataGetters[n](elementNodeValueDictionary[4][elementID]), nodeDataGetters[n](elementNodeValueDictionary[5][elementID]), nodeDataGetters[n](elementNodeValueDictionary[6][elementID]), nodeDataGetters[n](elementNodeValueDictionary[7][elementID]), nodeDataGetters[n](elementNodeValueDictionary[8][elementID]), nodeDataGetters[n](elementNodeValueDictionary[9][elementID]), nodeDataGetters[n](elementNodeValueDictionary[10][elementID]), nodeDataGetters[n](elementNodeValueDictionary[11][elementID]));
                        // Both the stress in Voigt form and the second tensor are rotated, so
                        // forces and moments both end up in the global frame.
                        stressPerNode[n].SetStress(localToGlobalCoorinates.Get2ndOrderTensorInGlobalFrame(stressPerNode[n].GetStressVoigt(3)));
                        stressPerNode[n].SetTensor2(localToGlobalCoorinates.Get2ndOrderTensorInGlobalFrame(stressPerNode[n].GetTensor2()));
                    }
                }

                // Slots 0 to 5 take Voigt components 0 to 5 of the rotated stress, one value per
                // node position.
                for (int n = 0; n < 6; n++) // store axial forces and shear force
                {
                    int forc = n;
                    elementNodeValueDictionary[n][elementID] = Tuple.Create<double, double, double, double, double, double>(stressPerNode[0].voigtComponent(forc), stressPerNode[1].voigtComponent(forc), stressPerNode[2].voigtComponent(forc), stressPerNode[3].voigtComponent(forc), stressPerNode[4].voigtComponent(forc), stressPerNode[5].voigtComponent(forc));
                }

                // Slots 6 to 11 take moment components 0 to 5. For example, slot 8 reads
                // voigtMomentComponent(2).
                for (int n = 6; n < numElementDataTypes; n++) // store moments
                {
                    int moment = n - 6;
                    elementNodeValueDictionary[n][elementID] = Tuple.Create<double, double, double, double, double, double>(stressPerNode[0].voigtMomentComponent(moment), stressPerNode[1].voigtMomentComponent(moment), stressPerNode[2].voigtMomentComponent(moment), stressPerNode[3].voigtMomentComponent(moment), stressPerNode[4].voigtMomentComponent(moment), stressPerNode[5].voigtMomentComponent(moment));
                }
            }

            return elementNodeValueDictionary;
        }

        /// <summary>
        /// Builds, for each layer, the angle-weighted average normal and global results at each
        /// active node. It runs in three steps: collect contributions, sum them, then divide.
        /// </summary>
        private Dictionary<ResultsLinersMetaData.LinerPlanarStackSectionLayerIdentifier, Dictionary<int, NodeData>> getLayerNodeAverages(double EPS, int numElementDataTypes, Func<Tuple<int, int, int, int, int, int>, int>[] nodeIDGetters, Func<Tuple<double, double, double, double, double, double>, double>[] nodeDataGetters, ResultsLinersMetaData.LinerPlanarStackSectionLayerCollection allLayers, Dictionary<int, Tuple<double, double, double, double, double, double>>[] globalElementResults)
        {
            Dictionary<ResultsLinersMetaData.LinerPlanarStackSectionLayerIdentifier, Dictionary<int, NodeData>> globalLayerResults = new Dictionary<ResultsLinersMetaData.LinerPlanarStackSectionLayerIdentifier, Dictionary<int, NodeData>>();

            this.associateNodesWithLayerElements(numElementDataTypes, nodeIDGetters, nodeDataGetters, allLayers, globalLayerResults, globalElementResults);

            this.addLayerNodeDataForAverage(EPS, numElementDataTypes, globalLayerResults);
            this.divideLayeryNodeDataForAverage(EPS, numElementDataTypes, globalLayerResults);

            return globalLayerResults;
        }

        /// <summary>
        /// The first pass records every active element node of each layer and which (element,
        /// position) pairs touch each node. The second pass gives every node contributions from all
        /// compatible layers that touch the same node, including its own layer.
        /// </summary>
        private void associateNodesWithLayerElements(int numElementDataTypes, Func<Tuple<int, int, int, int, int, int>, int>[] nodeIDGetters, Func<Tuple<double, double, double, double, double, double>, double>[] nodeDataGetters, ResultsLinersMetaData.LinerPlanarStackSectionLayerCollection allLayers, Dictionary<ResultsLinersMetaData.LinerPlanarStackSectionLayerIdentifier, Dictionary<int, NodeData>> globalLayerResults, Dictionary<int, Tuple<double, double, double, double, double, double>>[] globalElementResults)
        {
            Dictionary<ResultsLinersMetaData.LinerPlanarStackSectionLayerIdentifier, Dictionary<int, HashSet<Tuple<int, int>>>> layerNodesToElements = new Dictionary<ResultsLinersMetaData.LinerPlanarStackSectionLayerIdentifier, Dictionary<int, HashSet<Tuple<int, int>>>>();

            foreach (ResultsLinersMetaData.LinerPlanarStackSectionLayer layer in allLayers)
            {
                foreach (ResultsLinersMetaData.LinerPlanarStackSectionLayerElement element in layer.elements)
                {
                    // Same installation test as in ensureResultsListsExist, so the nodes here
                    // match the keys of the layer node arrays.
                    if (this.OtherMaterialResults.Cache.Project.lessThanOrEqual(element.installationStage, this.OtherMaterialResults.CurrentStage) && this.OtherMaterialResults.Cache.Project.lessThan(this.OtherMaterialResults.CurrentStage, element.removalStage))
                    {
                        Dictionary<int, NodeData> layerResults;
                        if (globalLayerResults.TryGetValue(layer.layerID, out layerResults) == false)
                        {
                            layerResults = new Dictionary<int, NodeData>();
                            globalLayerResults.Add(layer.layerID, layerResults);
                        }

                        Dictionary<int, HashSet<Tuple<int, int>>> nodesToElements;
                        if (layerNodesToElements.TryGetValue(layer.layerID, out nodesToElements) == false)
                        {
                            nodesToElements = new Dictionary<int, HashSet<Tuple<int, int>>>();
                            layerNodesToElements.Add(layer.layerID, nodesToElements);
                        }

                        ResultsLinersMetaData.LinerPlanarStackSectionLayerElement.NodeIDsForStage nodeIDs = element.nodeStaging.getNodeIDsForStage(this.OtherMaterialResults.Cache.Project, this.OtherMaterialResults.CurrentStage);

                        for (int n = 0; n < nodeIDGetters.Length; n++)
                        {
                            int nodeID = nodeIDs == null ? -1 : nodeIDGetters[n](nodeIDs.nodeIDs);
                            if (nodeID != -1)
                            {
                                NodeData nodeData;
                                if (layerResults.TryGetValue(nodeID, out nodeData) == false)
                                {
                                    nodeData = new NodeData();
                                    layerResults.Add(nodeID, nodeData);
                                }
                                HashSet<Tuple<int, int>> nodeSet;
                                if (nodesToElements.TryGetValue(nodeID, out nodeSet) == false)
                                {
                                    nodeSet = new HashSet<Tuple<int, int>>();
                                    nodesToElements.Add(nodeID, nodeSet);
                                }
                                // The pair stores the element ID and the node's position in that
                                // element. The position later selects both the corner angle and
                                // the per-position result.
                                nodeSet.Add(Tuple.Create<int, int>(element.elementID.Item5, n));
                            }
                        }
                    }
                }
            }

            // A node may receive contributions from other layers, so averages are continuous
            // across layers that touch.
            foreach (KeyValuePair<ResultsLinersMetaData.LinerPlanarStackSectionLayerIdentifier, Dictionary<int, NodeData>> layerPair in globalLayerResults)
            {
                ResultsLinersMetaData.LinerPlanarStackSectionLayerIdentifier currentLayerID = layerPair.Key;
                Dictionary<int, NodeData> nodeDatas = layerPair.Value;

                LORRAVIA.LinerLayerData currentLinerData = this.LinersResultsMetaData.getPropertyDataInLayer(currentLayerID);
                foreach (KeyValuePair<ResultsLinersMetaData.LinerPlanarStackSectionLayerIdentifier, Dictionary<int, HashSet<Tuple<int, int>>>> otherLayerPair in layerNodesToElements)
                {
                    ResultsLinersMetaData.LinerPlanarStackSectionLayerIdentifier otherLayerID = otherLayerPair.Key;

                    //Check for Liners and CRL identifier flags have the same geometry node back face id && compare physical properties of the layer with the other layers.
                    bool doElementsOnNodesHaveCommonNormals = false;
                    LORRAVIA.LinerLayerData otherLinerData = this.LinersResultsMetaData.getPropertyDataInLayer(otherLayerID);
                    // Layers are merged only when their identifiers agree in Item4 and they refer
                    // to the very same property data object.
                    if ((currentLayerID.Item4 == otherLayerID.Item4) && (ReferenceEquals(currentLinerData, otherLinerData)))
                    {
                        doElementsOnNodesHaveCommonNormals = true;
                    }

                    if (doElementsOnNodesHaveCommonNormals)
                    {
                        Vector3D otherLayerNormal = null;
                        // The other layer's normal is computed at most once per layer pair, and
                        // only if that layer actually shares a node.
                        Vector3D lazyGetOtherLayerNormal()
                        {
                            if (otherLayerNormal == null)
                            {
                                otherLayerNormal = this.getLayerNormal(otherLayerID);
                            }
                            return otherLayerNormal;
                        }

                        foreach (KeyValuePair<int, NodeData> nodeResults in nodeDatas)
                        {
                            int nodeID = nodeResults.Key;
                            if (otherLayerPair.Value.ContainsKey(nodeID))
                            {
                                NodeData nodeData = nodeResults.Value;
                                foreach (Tuple<int, int> elementPair in otherLayerPair.Value[nodeID])
                                {
                                    // Elements with no staged nodes at this stage add nothing, so
                                    // all four parallel lists in NodeData stay the same length.
                                    ResultsLinersMetaData.LinerPlanarStackSectionLayerElement.NodeIDsForStage elementToNodeIDs = this.LinersResultsMetaData.getElementFromElementID(elementPair.Item1).nodeStaging.getNodeIDsForStage(this.OtherMaterialResults.Cache.Project, this.OtherMaterialResults.CurrentStage);
                                    if (elementToNodeIDs != null)
                                    {
                                        nodeData.elementIDsOnNode.Add(elementPair.Item1);
                                        nodeData.elementOnNodeNormals.Add(lazyGetOtherLayerNormal());

                                        double angle;
                                        // For a corner position, the weight is the angle between
                                        // the two edges leaving the node toward the element's
                                        // other two corners. For example, position 0 uses corners
                                        // 1 and 2 (Item2 and Item3).
                                        if (elementPair.Item2 < 3)
                                        {
                                            int nodeIDa = 0;
                                            int nodeIDb = 0;

                                            switch (elementPair.Item2)
                                            {
                                                case 0:
                                                    nodeIDa = elementToNodeIDs.nodeIDs.Item2;
                                                    nodeIDb = elementToNodeIDs.nodeIDs.Item3;
                                                    break;
                                                case 1:
                                                    nodeIDa = elementToNodeIDs.nodeIDs.Item3;
                                                    nodeIDb = elementToNodeIDs.nodeIDs.Item1;
                                                    break;
                                                case 2:
                                                    nodeIDa = elementToNodeIDs.nodeIDs.Item1;
                                                    nodeIDb = elementToNodeIDs.nodeIDs.Item2;
                                                    break;
                                            }

                                            // Mesh points are zero-based while node IDs start at
                                            // 1, so node 10 reads point 9.
                                            Point3D nodeO = this.OtherMaterialResults.Cache.getMeshPoint((ulong)nodeID - 1);
                                            Point3D nodeA = this.OtherMaterialResults.Cache.getMeshPoint((ulong)nodeIDa - 1);
                                            Point3D nodeB = this.OtherMaterialResults.Cache.getMeshPoint((ulong)nodeIDb - 1);

                                            Vector3D vectorA = new Vector3D(nodeO, nodeA);
                                            vectorA.Normalize();
                                            Vector3D vectorB = new Vector3D(nodeO, nodeB);
                                            vectorB.Normalize();
                                            angle = Vector3D.AngleBetween(vectorA, vectorB);
                                        }
                                        else
                                        {
                                            // A mid-side node lies on a straight edge, so its
                                            // element spans a half turn there and gets weight π.
                                            angle = Math.PI;
                                        }
                                        nodeData.elementOnNodeAngles.Add(angle);

                                        double[] results = new double[numElementDataTypes];
                                        for (int r = 0; r < numElementDataTypes; r++)
                                        {
                                            // Each global result slot contributes the value at
                                            // this node's position in the contributing element.
                                            results[r] = nodeDataGetters[elementPair.Item2](globalElementResults[r][elementPair.Item1]);
                                        }
                                        nodeData.elementOnNodeGlobalResults.Add(results);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the orientation of the geometry face named by the layer ID: Item1 selects the
        /// geometry node and Item2 the boundary subentity. A missing face or orientation gives a
        /// zero vector, which adds nothing to the weighted average.
        /// </summary>
        private Vector3D getLayerNormal(ResultsLinersMetaData.LinerPlanarStackSectionLayerIdentifier layerID)
        {
            Vector3D normal = null;
            LORRAVIA.LinerGeometryNode node = (LORRAVIA.LinerGeometryNode)this.OtherMaterialResults.Cache.Project.GeomGraph.getNodeFromID(layerID.Item1);
            LORRAVIA.EntityPiece subentity = this.OtherMaterialResults.Cache.Project.GeomGraph.GetSubentityOnBoundary(node, layerID.Item2);
            if (subentity != null)
            {
                normal = node.getOrientation(subentity);
            }
            if (normal == null)
            {
                normal = new Vector3D(0, 0, 0);
            }
            return normal;
        }

        // accumulates angle-weighted normals and results on nodes in layers
        private void addLayerNodeDataForAverage(double EPS, int numElementDataTypes, Dictionary<ResultsLinersMetaData.LinerPlanarStackSectionLayerIdentifier, Dictionary<int, NodeData>> globalLayerResults)
        {
            // Sums per node: the total angle, the angle-weighted normals and the angle-weighted
            // results. These are the numerators and denominator of the averages formed in
            // divideLayeryNodeDataForAverage.
            foreach (KeyValuePair<ResultsLinersMetaData.LinerPlanarStackSectionLayerIdentifier, Dictionary<int, NodeData>> layerPair in globalLayerResults)
            {
                foreach (KeyValuePair<int, NodeData> nodeData in layerPair.Value)
                {
                    // The double.MinValue from the constructor is replaced by a real sum before
                    // use.
                    nodeData.Value.angleTotal = 0;
                    for (int c = 0; c < nodeData.Value.elementIDsOnNode.Count; c++)
                    {
                        nodeData.Value.angleTotal += nodeData.Value.elementOnNodeAngles[c];
                    }

                    nodeData.Value.averageNormal = new Vector3D(0.0, 0.0, 0.0);
                    for (int n = 0; n < nodeData.Value.elementIDsOnNode.Count; n++)
                    {
                        // For example, weights π/2 and π with normals (0,0,1) each sum to
                        // (0,0,3π/2), which divides back to (0,0,1).
                        Vector3D addNormal = nodeData.Value.elementOnNodeAngles[n] * nodeData.Value.elementOnNodeNormals[n];
                        nodeData.Value.averageNormal = nodeData.Value.averageNormal + addNormal;
                    }

                    for (int c = 0; c < numElementDataTypes; c++)
                    {
                        nodeData.Value.averageNodeGlobalResults[c] = 0.0;
                        for (int r = 0; r < nodeData.Value.elementIDsOnNode.Count; r++)
                        {
                            // For example, weights π/2 and π with values 10 and 40 sum to 45π.
                            // Divided by the total of 3π/2, this gives 30.
                            nodeData.Value.averageNodeGlobalResults[c] += nodeData.Value.elementOnNodeAngles[r] * nodeData.Value.elementOnNodeGlobalResults[r][c];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Turns each node's sums into averages and publishes the normal into
        /// _linerPlanarStackSectionLayerNodeNormals.
        /// </summary>
        private void divideLayeryNodeDataForAverage(double EPS, int numElementDataTypes, Dictionary<ResultsLinersMetaData.LinerPlanarStackSectionLayerIdentifier, Dictionary<int, NodeData>> globalLayerResults)
        {
            foreach (KeyValuePair<ResultsLinersMetaData.LinerPlanarStackSectionLayerIdentifier, Dictionary<int, NodeData>> layerPair in globalLayerResults)
            {
                foreach (KeyValuePair<int, NodeData> nodePair in layerPair.Value)
                {
                    /// Divide results and normals by angles to compute averages
                    nodePair.Value.averageNormal = ((1.0) / nodePair.Value.angleTotal) * nodePair.Value.averageNormal;
                    // A near-zero mean normal, for example two equal-weighted opposite normals,
                    // marks the node as having no value. All its results become double.MaxValue.
                    if (nodePair.Value.averageNormal.Length < EPS)
                    {
                        nodePair.Value.averageNormal = new Vector3D(0.0, 0.0, 0.0);

                        for (int c = 0; c < numElementDataTypes; c++)
                        {
                            nodePair.Value.averageNodeGlobalResults[c] = double.MaxValue;
                        }
                    }
                    else
                    {
                        // Dividing by the total angle does not change the direction, so the normal
                        // is rescaled to unit length here.
                        nodePair.Value.averageNormal.Normalize();
                        for (int c = 0; c < numElementDataTypes; c++)
                        {
                            nodePair.Value.averageNodeGlobalResults[c] /= nodePair.Value.angleTotal;
                        }
                    }

                    // The indexer adds the node when it is missing but needs the layer entry that
                    // ensureResultsListsExist created.
                    this._linerPlanarStackSectionLayerNodeNormals[layerPair.Key][nodePair.Key] = nodePair.Value.averageNormal;
                }
            }
        }

        // converting to object/liner sketch coordinates here
        private void storeInObjectCoordinates(int numElementDataTypes, Dictionary<ResultsLinersMetaData.LinerPlanarStackSectionLayerIdentifier, Dictionary<int, NodeData>> globalLayerResults)
        {
            // Turns each node's averaged global force and moment values into the frame chosen for
            // that node and writes them into slots 0 to 11 of its layer node array.
            foreach (KeyValuePair<ResultsLinersMetaData.LinerPlanarStackSectionLayerIdentifier, Dictionary<int, NodeData>> globalLayerResult in globalLayerResults)
            {
                foreach (KeyValuePair<int, NodeData> nodeDataPair in globalLayerResult.Value)
                {
                    // Nodes whose averaged normal came out zero are skipped, and their arrays keep
                    // the values they already had.
                    if (0 < nodeDataPair.Value.averageNormal.Length)
                    {
                        /// Convert structural 3D stress back into local coordinates
                        LORRAVIA.StructuralStress3D stress = new LORRAVIA.StructuralStress3D(nodeDataPair.Value.averageNodeGlobalResults[0],
                                                                                   nodeDataPair.Value.averageNodeGlobalResults[1],
                                                                                   nodeDataPair.Value.averageNodeGlobalResults[2],
                                                                                   nodeDataPair.Value.averageNodeGlobalResults[3],
                                                                                   nodeDataPair.Value.averageNodeGlobalResults[4],
                                                                                   nodeDataPair.Value.averageNodeGlobalResults[5],
                                                                                   nodeDataPair.Value.averageNodeGlobalResults[6],
                                                                                   nodeDataPair.Value.averageNodeGlobalResults[7],
                                                                                   nodeDataPair.Value.averageNodeGlobalResults[8],
                                                                                   nodeDataPair.Value.averageNodeGlobalResults[9],
                                                                                   nodeDataPair.Value.averageNodeGlobalResults[10],
                                                                                   nodeDataPair.Value.averageNodeGlobalResults[11]);

                        // Under the global frame source no frame is returned, and the averages are
                        // stored unrotated.
                        DefinedCoordinates frame = this.getFrameForNodeID(globalLayerResult.Key, nodeDataPair.Key);
                        if (frame != null)
                        {
                            stress.SetStress(frame.Get2ndOrderTensorInThisFrame(stress.GetStressVoigt(3)));
                            stress.SetTensor2(frame.Get2ndOrderTensorInThisFrame(stress.GetTensor2()));
                        }

                        // Forces come back out of the rotated stress in the same slot order they
                        // went in: slots 0 to 5.
                        for (int i = 0; i < 6; i++)
                        {
                            int forc = i;
                            nodeDataPair.Value.averageNodeObjectResults[i] = stress.voigtComponent(forc);
                        }

                        // Moments follow in slots 6 to 11.
                        for (int n = 6; n < numElementDataTypes; n++)
                        {
                            int moment = n - 6;
                            nodeDataPair.Value.averageNodeObjectResults[n] = stress.voigtMomentComponent(moment);
                        }

                        for (int i = 0; i < numElementDataTypes; i++)
                        {
                            // The node must already have an array in the layer, which the matching
                            // installation test in ensureResultsListsExist provides.
                            this._linerPlanarStackSectionLayerNodeResults[globalLayerResult.Key][nodeDataPair.Key][i] = nodeDataPair.Value.averageNodeObjectResults[i];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Per-node accumulator for one layer. The element ID, angle, normal and result lists are
        /// parallel: entry k of each describes the same contributing element.
        /// </summary>
        private class NodeData
        {
            public NodeData()
            {
                // initial, element and node stuff
                this.elementIDsOnNode = new List<int>();
                this.elementOnNodeAngles = new List<double>();
                // Placeholder until addLayerNodeDataForAverage sets the real sum.
                this.angleTotal = double.MinValue;

                this.elementOnNodeNormals = new List<Vector3D>();
                this.averageNormal = null;

                this.elementOnNodeGlobalResults = new List<double[]>();
                // Each average starts as double.MaxValue (no value) until the sums replace it.
                this.averageNodeGlobalResults = new double[this.NUM_DATA_TYPES];
                for (int i = 0; i < this.NUM_DATA_TYPES; i++)
                {
                    this.averageNodeGlobalResults[i] = double.MaxValue;
                }

                this.averageNodeObjectResults = new double[this.NUM_DATA_TYPES];
                for (int i = 0; i < this.NUM_DATA_TYPES; i++)
                {
                    this.averageNodeObjectResults[i] = double.MaxValue;
                }
            }

            /// <summary>
            /// The twelve force and moment slots averaged per node.
            /// </summary>
            public int NUM_DATA_TYPES = 12;

            public List<int> elementIDsOnNode;
            public List<double> elementOnNodeAngles;
            public double angleTotal;

            public List<Vector3D> elementOnNodeNormals;
            public Vector3D averageNormal;

            public List<double[]> elementOnNodeGlobalResults;
            public double[] averageNodeGlobalResults;
            public double[] averageNodeObjectResults;
        }

        /// <summary>
        /// Fills the derived slots of the layer node arrays after averaging. It needs the averaged
        /// normals, so it must run after computeGlobalLinerPlanarStackSectionLayerNodeValues.
        /// </summary>
        private void computeAllNonReadDataTypes()
        {
            foreach (KeyValuePair<ResultsLinersMetaData.LinerPlanarStackSectionLayerIdentifier, Dictionary<int, double[]>> layerPair in this._linerPlanarStackSectionLayerNodeResults)
            {
                RS3.ResultsLinersMetaData.LinerPlanarStackSectionLayer layer = this.LinersResultsMetaData.getLayerFromLayerID(layerPair.Key);
                foreach (KeyValuePair<int, double[]> nodePair in layerPair.Value)
                {
                    // The global displacement is used because the averaged normal is also global,
                    // so the dot product does not depend on the frame source. A node with no
                    // displacement or no normal keeps its earlier slot value.
                    Vector3D disp = this.getNodeIDDisplacement(layerPair.Key, nodePair.Key, true);
                    Dictionary<int, Vector3D> layerNormals;
                    Vector3D normal;
                    if (disp != null && this._linerPlanarStackSectionLayerNodeNormals.TryGetValue(layerPair.Key, out layerNormals) && layerNormals.TryGetValue(nodePair.Key, out normal) && normal != null)
                    {
                        nodePair.Value[13] = Vector3D.Dot(disp, normal); // displacement dotted with normal - this is the "displacement normal"
                    }
                }
            }

            // Fills the displacement magnitude slot for every layer node.
            this.computeNonReadDataType(ResultsLinersMetaData.LINER_DATA_TYPES.TOTAL_NONCOMPUTED_TYPES);
        }

        /// <summary>
        /// Writes the computed value of dataType into slot dataType minus 3 of every layer node
        /// array.
        /// </summary>
        private void computeNonReadDataType(ResultsLinersMetaData.LINER_DATA_TYPES dataType)
        {
            int dataTypeIndex = (int)dataType - 3;
            foreach (KeyValuePair<ResultsLinersMetaData.LinerPlanarStackSectionLayerIdentifier, Dictionary<int, double[]>> layerPair in this._linerPlanarStackSectionLayerNodeResults)
            {
                ResultsLinersMetaData.LinerPlanarStackSectionLayer layer = this.LinersResultsMetaData.getLayerFromLayerID(layerPair.Key);
                foreach (KeyValuePair<int, double[]> nodePair in layerPair.Value)
                {
                    nodePair.Value[dataTypeIndex] = this.getComputedDataTypeValue(dataType, layerPair.Key, nodePair.Key);
                }
            }

        }

        /// <summary>
        /// Computes a derived value for one layer node. It returns double.MaxValue when an input is
        /// missing or the type is not computed here.
        /// </summary>
        private double getComputedDataTypeValue(ResultsLinersMetaData.LINER_DATA_TYPES dataType, ResultsLinersMetaData.LinerPlanarStackSectionLayerIdentifier layerID, int nodeID)
        {
            double value = double.MaxValue;

            switch (dataType)
            {
                case ResultsLinersMetaData.LINER_DATA_TYPES.TOTAL_NONCOMPUTED_TYPES:
                    // Uses the frame-dependent component getter. The length is the same in any
                    // frame, so for example (3, 4, 0) always gives 5.
                    Vector3D disp = new Vector3D(this.getLinerPlanarStackSectionLayerIDNodeIDValue((ulong)ResultsLinersMetaData.LINER_DATA_TYPES.DISPLACEMENT_X, layerID, nodeID), this.getLinerPlanarStackSectionLayerIDNodeIDValue((ulong)ResultsLinersMetaData.LINER_DATA_TYPES.DISPLACEMENT_Y, layerID, nodeID), this.getLinerPlanarStackSectionLayerIDNodeIDValue((ulong)ResultsLinersMetaData.LINER_DATA_TYPES.DISPLACEMENT_Z, layerID, nodeID));
                    if (disp.X != double.MaxValue && disp.Y != double.MaxValue && disp.Z != double.MaxValue)
                    {
                        value = disp.Length;
                    }
                    break;
                // DISPLACEMENT_NORMAL yields double.MaxValue here. computeAllNonReadDataTypes
                // computes that value directly from the displacement and the normal.
                case ResultsLinersMetaData.LINER_DATA_TYPES.DISPLACEMENT_NORMAL:
                    break;
            }

            return value;
        }

        /// <summary>
        /// Refreshes the stored statistics of one data type from every layer node. A node present
        /// in two layers contributes once per layer.
        /// </summary>
        private bool ComputeMinMaxValue(ulong dataType)
        {
            /// Keeps track of summary statistics for specific data type.
            SummaryStatistics rs2SummaryStats;
            this._summaryStats.TryGetValue(dataType, out rs2SummaryStats);
            rs2SummaryStats.Reset();

            // The maximum starts at double.MinValue, so a type with no data keeps a max below any
            // real value while its min stays at the reset state.
            rs2SummaryStats.max = double.MinValue;

            NumericalDataSet rs2NumericalDataSet = new NumericalDataSet();

            /// Initialize data variable that contains all of the data points within one data type.
            int totalNumPoints = 0;
            // The data set is sized for every layer node, before the sentinels are filtered out.
            foreach (KeyValuePair<ResultsLinersMetaData.LinerPlanarStackSectionLayerIdentifier, Dictionary<int, double[]>> layerPair in this._linerPlanarStackSectionLayerNodeResults)
            {
                RS3.ResultsLinersMetaData.LinerPlanarStackSectionLayer layer = this.LinersResultsMetaData.getLayerFromLayerID(layerPair.Key);
                totalNumPoints += layerPair.Value.Count;
            }
            rs2NumericalDataSet.initialize_data(totalNumPoints);

            // Displacement statistics use the frame-projected displacement, not the forced global
            // one, so they follow the active coordinate frame source.
            if (dataType < 3)
            {
                Func<Vector3D, double> dispGetter = null;
                switch ((RS3.ResultsLinersMetaData.LINER_DATA_TYPES)dataType)
                {
                    case ResultsLinersMetaData.LINER_DATA_TYPES.DISPLACEMENT_X:
                        dispGetter = disp => disp.X;
                        break;
                    case ResultsLinersMetaData.LINER_DATA_TYPES.DISPLACEMENT_Y:
                        dispGetter = disp => disp.Y;
                        break;
                    case ResultsLinersMetaData.LINER_DATA_TYPES.DISPLACEMENT_Z:
                        dispGetter = disp => disp.Z;
                        break;
                }
                foreach (KeyValuePair<ResultsLinersMetaData.LinerPlanarStackSectionLayerIdentifier, Dictionary<int, double[]>> layerPair in this._linerPlanarStackSectionLayerNodeResults)
                {
                    foreach (KeyValuePair<int, double[]> nodePair in layerPair.Value)
                    {
                        Vector3D value = this.getNodeIDDisplacement(layerPair.Key, nodePair.Key);
                        double valueComponent = dispGetter(value);

                        // Only real values are added to the data set. With data_point, each value
                        // is appended as one point.
                        if (Math.Abs(valueComponent) != double.MaxValue)
                        {
                            rs2NumericalDataSet.data_point += valueComponent;
                        }
                    }
                }
            }
            else if (dataType < 17)
            {
                // Types 3 to 16 read array slots 0 to 13 directly.
                ulong dataTypeIndex = dataType - 3;
                foreach (KeyValuePair<ResultsLinersMetaData.LinerPlanarStackSectionLayerIdentifier, Dictionary<int, double[]>> layerPair in this._linerPlanarStackSectionLayerNodeResults)
                {
                    foreach (KeyValuePair<int, double[]> nodePair in layerPair.Value)
                    {
                        double value = nodePair.Value[dataTypeIndex];

                        if (Math.Abs(value) != double.MaxValue)
                        {
                            rs2NumericalDataSet.data_point += value;
                        }
                    }
                }
            }

            // With no real values, the stored statistics keep their reset state, apart from the
            // maximum set above.
            if (0 < rs2NumericalDataSet.num_data)
            {
                rs2SummaryStats.mean = rs2NumericalDataSet.mean;
                rs2SummaryStats.stdv = rs2NumericalDataSet.std_dev;
                rs2SummaryStats.min = rs2NumericalDataSet.min;
                rs2SummaryStats.max = rs2NumericalDataSet.max;
                rs2SummaryStats.num_data = rs2NumericalDataSet.num_data;

                rs2NumericalDataSet.copy_data_to(ref rs2SummaryStats.data);
            }
            return true;
        }

        /// <summary>
        /// Returns a node's displacement in the global frame, or in the frame from the active
        /// coordinate frame source, unless useglobalbyforce is set. It returns null for a node that
        /// is not in _nodeResults or when nothing has been read yet.
        /// </summary>
        public Vector3D getNodeIDDisplacement(ResultsLinersMetaData.LinerPlanarStackSectionLayerIdentifier layerID, int nodeID, bool useglobalbyforce = false)
        {
            Vector3D displacementInGlobal = null;
            // A node known to _nodeResults but never read falls back to the solid displacement.
            // The fallback value is returned without being written back.
            if (this._nodeResults != null && nodeID != -1 && this._nodeResults.TryGetValue(nodeID, out displacementInGlobal) && displacementInGlobal == null)
            {
                displacementInGlobal = new Vector3D();
                // Solid nodal values are zero-based, so node 1 reads index 0. Components 0 to 2
                // are x, y and z.
                displacementInGlobal.X = this.OtherMaterialResults.Solids.getNodalValue((ulong)(nodeID - 1), 0, null, null);
                displacementInGlobal.Y = this.OtherMaterialResults.Solids.getNodalValue((ulong)(nodeID - 1), 1, null, null);
                displacementInGlobal.Z = this.OtherMaterialResults.Solids.getNodalValue((ulong)(nodeID - 1), 2, null, null);
            }

            if (useglobalbyforce || this.LinersResultsMetaData.CoordinateFrameSource == ResultsLinersMetaData.GLOBAL_COORDINATE_FRAME_SOURCE)
            {
                return displacementInGlobal;
            }

            // Under a null frame source, this returns _nodeResults itself, and the reference check
            // below then returns the global value.
            Dictionary<int, Vector3D> nodeResultsDictionary = this.getNodeResultsDictionary();
            if (ReferenceEquals(nodeResultsDictionary, this._nodeResults)) // if the coordinate frame source was the global frame, the node results dictionary will not have changed
            {
                return displacementInGlobal;
            }

            Vector3D displacementInFrame;
            // The cache for a frame source is keyed by node ID alone. A node's projected value is
            // therefore computed once, with the frame of whichever layer asked first.
            if (nodeResultsDictionary.TryGetValue(nodeID, out displacementInFrame) == false)
            {
                DefinedCoordinates valuesFrame = this.getFrameForNodeID(layerID, nodeID);
                displacementInFrame = this.getDisplacementInFrame(displacementInGlobal, valuesFrame);
                nodeResultsDictionary.Add(nodeID, displacementInFrame);
            }

            return displacementInFrame;
        }

        /// <summary>
        /// Returns _nodeResults for a null or global frame source. Otherwise it returns the cache
        /// for the current frame source, creating an empty one sized to the node count when none
        /// exists yet.
        /// </summary>
        private Dictionary<int, Vector3D> getNodeResultsDictionary()
        {
            Dictionary<int, Vector3D> nodeResultsDictionary = this._nodeResults;

            if (this.LinersResultsMetaData.CoordinateFrameSource != null && this.LinersResultsMetaData.CoordinateFrameSource != ResultsLinersMetaData.GLOBAL_COORDINATE_FRAME_SOURCE) // if there's a custom projection, have each layer build its values
            {
                if (this._localCoordNodeResults.TryGetValue(this.LinersResultsMetaData.CoordinateFrameSource, out nodeResultsDictionary) == false)
                {
                    int initCount = 0;
                    if (this._nodeResults != null)
                    {
                        initCount = this._nodeResults.Count;
                    }
                    nodeResultsDictionary = new Dictionary<int, Vector3D>(initCount);
                    this._localCoordNodeResults.Add(this.LinersResultsMetaData.CoordinateFrameSource, nodeResultsDictionary);
                }
            }

            return nodeResultsDictionary;
        }

        /// <summary>
        /// Returns the node's frame from the active coordinate frame source, built around the
        /// node's averaged layer normal. It returns null for a null or global source. The node must
        /// have a normal entry in that layer.
        /// </summary>
        private DefinedCoordinates getFrameForNodeID(ResultsLinersMetaData.LinerPlanarStackSectionLayerIdentifier layerID, int nodeID)
        {
            DefinedCoordinates valuesFrame = null;

            if (this.LinersResultsMetaData.CoordinateFrameSource != null && this.LinersResultsMetaData.CoordinateFrameSource != ResultsLinersMetaData.GLOBAL_COORDINATE_FRAME_SOURCE)
            {
                Vector3D normal = this._linerPlanarStackSectionLayerNodeNormals[layerID][nodeID];
                int meshNodeID = this.OtherMaterialResults.Cache.getMeshNodeIDFromNonMeshNodeID(nodeID);
                // The null-conditional chain passes null as the face map when any link in the
                // project chain is missing.
                valuesFrame = this.LinersResultsMetaData.CoordinateFrameSource.getFrameForNodeID(meshNodeID, this.OtherMaterialResults?.Cache?.Project?.RS3ModelGraph?.FEMeshNode?.Msh.FaceID_To_FaceNodeIDs, normal);
            }

            return valuesFrame;
        }

        /// <summary>
        /// Rotates only the direction and keeps the magnitude. For example, (3, 0, 4) has length 5:
        /// its unit direction (0.6, 0, 0.8) is expressed in the frame, renormalised, then scaled
        /// back to length 5.
        /// </summary>
        private Vector3D getDisplacementInFrame(Vector3D displacementInGlobal, DefinedCoordinates frame)
        {
            Vector3D displacementInFrame = new Vector3D(displacementInGlobal.X, displacementInGlobal.Y, displacementInGlobal.Z);
            double cachedLength = displacementInFrame.Length;
            displacementInFrame.Normalize();
            displacementInFrame = new Vector3D(frame.GetVectorCoordinatesInThisFrame(displacementInFrame.ToArray()));
            displacementInFrame.Normalize();
            displacementInFrame *= cachedLength;
            return displacementInFrame;
        }

        /// <summary>
        /// Returns one data type's value at a layer node for the current stage, or double.MaxValue
        /// when the layer is not installed, the node is unknown or the value is missing.
        /// </summary>
        public double getLinerPlanarStackSectionLayerIDNodeIDValue(ulong dataType, ResultsLinersMetaData.LinerPlanarStackSectionLayerIdentifier layerID, int nodeID, bool useglobalbyforce = false)
        {
            double value = double.MaxValue;

            ResultsLinersMetaData.LinerPlanarStackSectionLayer layer = this.LinersResultsMetaData.getLayerFromLayerID(layerID);
            // The installation test here uses the layer's stages, not those of individual
            // elements.
            if (this.OtherMaterialResults.Cache.Project.lessThanOrEqual(layer.installationStage, this.OtherMaterialResults.CurrentStage) && this.OtherMaterialResults.Cache.Project.lessThan(this.OtherMaterialResults.CurrentStage, layer.removalStage))
            {
                // Types below 3 are displacement components taken from getNodeIDDisplacement. They
                // therefore follow the frame source unless useglobalbyforce is set.
                if (dataType < 3)
                {
                    Vector3D result = this.getNodeIDDisplacement(layerID, nodeID, useglobalbyforce);

                    if (result != null)
                    {
                        switch ((ResultsLinersMetaData.LINER_DATA_TYPES)dataType)
                        {
                            case ResultsLinersMetaData.LINER_DATA_TYPES.DISPLACEMENT_X:
                                value = result.X;
                                break;
                            case ResultsLinersMetaData.LINER_DATA_TYPES.DISPLACEMENT_Y:
                                value = result.Y;
                                break;
                            case ResultsLinersMetaData.LINER_DATA_TYPES.DISPLACEMENT_Z:
                                value = result.Z;
                                break;
                        }
                    }
                }
                else if (dataType < 17) // dataType is in between displacement type and force type
                {
                    // Before any read, the layer arrays do not exist and the value stays
                    // double.MaxValue.
                    if (this._linerPlanarStackSectionLayerNodeResults != null)
                    {
                        ulong dataTypeIndex = dataType - 3;
                        Dictionary<int, double[]> layerResults = null;
                        if (this._linerPlanarStackSectionLayerNodeResults.TryGetValue(layerID, out layerResults))
                        {
                            double[] nodeReslts = null;
                            if (layerResults.TryGetValue(nodeID, out nodeReslts))
                            {
                                value = nodeReslts[dataTypeIndex];
                            }
                        }
                    }
                }
            }

            return value;
        }
    }
}
