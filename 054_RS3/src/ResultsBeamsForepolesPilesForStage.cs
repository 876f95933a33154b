/*
 * Loads one stage's results for beams, forepoles and piles (BFPs) from the engine's result files
 * and answers queries on them. The stored results are nodal displacements, per-element values at
 * the first, last and midside nodes, interface values and failure codes. readResults picks a text
 * or binary reader by engine file version. Each reader fills dictionaries pre-seeded from the
 * metadata's node and element IDs for the current stage, then reads the matching interface file.
 * After a successful read, FileRead is set and processResults derives the computed magnitude types
 * and the per-type summary statistics. Queries and stage comparisons treat double.MaxValue as a
 * missing value and fall back to the solid results in OtherMaterialResults for nodes that have no
 * displacement of their own.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LORRAVIA;
using devDept.Geometry;
using System.Runtime.CompilerServices;
using System.Linq.Expressions;
using EntityOperators;
using BlockModel;
using File = Alphaleonis.Win32.Filesystem.File;

namespace RS3
{
    /// <summary>
    /// Each instance belongs to one ResultsForStage and reads the files for that object's
    /// CurrentStage and CurrentSRF. Until a read creates the result containers, value queries
    /// return double.MaxValue, displacement queries return null and failure queries return an empty
    /// dictionary.
    /// </summary>
    public class ResultsBeamsForepolesPilesForStage
    {
        // This enumeration defines the type of data for BFPs read in the BFPs results file, for each line.
        enum BeamFileDataType
        {
            /// <summary>
            /// Text-reader states. NONE skips data lines until the next section header. NODE and
            /// BEAM_NODE both read lines of a node ID followed by three displacement values.
            /// BEAM_ELEMENT reads element header lines, each followed by its node lines.
            /// </summary>
            NONE,
            NODE,
            BEAM_NODE,
            BEAM_ELEMENT
        }

        // This enumeration defines the type of data for BFPs read in the interface results file, for each line.
        enum InterfaceFileDataType
        {
            /// <summary>
            /// The interface text reader enters INTERFACE on an INTERFACE_DATA header and returns
            /// to NONE after the announced number of interface elements.
            /// </summary>
            NONE,
            INTERFACE
        }

        public ResultsBeamsForepolesPilesForStage(ResultsForStage otherMaterialResults)
        {
            // This must be assigned first, because the metadata property used a few lines below
            // reaches through OtherMaterialResults.Cache.
            this.OtherMaterialResults = otherMaterialResults;
            this.FileRead = false;
            // Result containers stay null until ensureResultsListsExist builds them during a read,
            // and the query methods test for that null.
            _nodeResults = null;
            _elementResults = null;
            _interfaceElementResults = null;
            _endSpringResults = null;
            // Every listed data type, displayed or not, gets an empty statistics entry.
            // SummaryStats lookups by key therefore succeed even before any file has been read.
            List<ulong> allBFPDataTypes = BeamsForepolesPilesResultsMetaData.getAllDisplayedAndNondisplayedBFPDataTypes();
            _summaryStats = new Dictionary<ulong, SummaryStatistics>(allBFPDataTypes.Count);
            _summaryStats.Clear();
            foreach (ulong val in allBFPDataTypes)
            {
                SummaryStatistics dataTypeStats = SummaryStatistics.getEmptyStats();
                _summaryStats.Add(val, dataTypeStats);
            }
        }
        /// <summary>
        /// Maps each beam element ID to the failure code from its header in the results file.
        /// ensureResultsListsExist creates this map in the same call as the interface map, so the
        /// two are either both null or both non-null.
        /// </summary>
        System.Collections.Generic.Dictionary<Int32, ResultsBeamsForepolesPilesMetaData.BFPGaussPointFailureCombinations> _elementFailures;
        /// <summary>
        /// Maps each interface element ID to the failure code from its header in the interface
        /// results file.
        /// </summary>
        System.Collections.Generic.Dictionary<Int32, ResultsBeamsForepolesPilesMetaData.BFPGaussPointFailureCombinations> _interfaceElementFailures;
        /// <summary>
        /// Holds the data types whose statistics processResults has computed. Each read starts it
        /// over as a new empty set.
        /// </summary>
        System.Collections.Generic.HashSet<ulong> _dataTypesRead;
        /// <summary>
        /// Maps each of the current stage's BFP node IDs to its displacement. A null value means
        /// the file gave no displacement for that node, and lookups then take the value from the
        /// solid results at zero-based index nodeID - 1.
        /// </summary>
        System.Collections.Generic.Dictionary<int, Vector3D> _nodeResults;
        /// <summary>
        /// Holds one dictionary per element data type, at index data type minus
        /// TOTAL_BEAM_NODE_TYPES. Each maps an element ID to its values at the first, last and
        /// midside nodes (Item1, Item2, Item3), and an unset value is double.MaxValue.
        /// </summary>
        System.Collections.Generic.Dictionary<Int32, System.Tuple<double, double, double>>[] _elementResults;
        /// <summary>
        /// Same layout as _elementResults, but for interface elements and indexed by data type
        /// minus TOTAL_BEAM_ONLY_TYPES.
        /// </summary>
        System.Collections.Generic.Dictionary<Int32, System.Tuple<double, double, double>>[] _interfaceElementResults;
        /// <summary>
        /// Per end-spring element ID, seeded in ensureResultsListsExist with all three components
        /// at double.MaxValue.
        /// </summary>
        System.Collections.Generic.Dictionary<Int32, Vector3D> _endSpringResults;
        private System.Collections.Generic.Dictionary<ulong, SummaryStatistics> _summaryStats;
        public ResultsForStage OtherMaterialResults { get; private set; }
        /// <summary>
        /// Read through OtherMaterialResults.Cache on every access, so it always reflects the
        /// metadata the cache currently holds.
        /// </summary>
        public ResultsBeamsForepolesPilesMetaData BeamsForepolesPilesResultsMetaData { get { return OtherMaterialResults.Cache.BeamsForepolesPilesResultsMetaData; } }
        /// <summary>
        /// Becomes true only after a read that stored at least one value. getDataTypeNRMSD uses it
        /// to decide whether the two stages can be compared value by value.
        /// </summary>
        public bool FileRead { get; private set; }

        /// <summary>
        /// Returns a dictionary mapping element IDs, for the provided collection, to failure combination state.
        /// </summary>
        /// <param name="anyElementIDs">Collection of element IDs to retrieve failed BFP states for</param>
        /// <returns>A dictionary mapping element IDs, for the provided collection, to failure combination state</returns>
        public System.Collections.Generic.IReadOnlyDictionary<int, ResultsBeamsForepolesPilesMetaData.BFPGaussPointFailureCombinations> getBFPFailures(System.Collections.Generic.IEnumerable<int> anyElementIDs)
        {
            System.Collections.Generic.Dictionary<int, ResultsBeamsForepolesPilesMetaData.BFPGaussPointFailureCombinations> elementFailures = new System.Collections.Generic.Dictionary<int, ResultsBeamsForepolesPilesMetaData.BFPGaussPointFailureCombinations>();
            ResultsBeamsForepolesPilesMetaData.BFPGaussPointFailureCombinations failure;
            // Before any read the failure maps are null, so the result is empty. The beam map is
            // searched first, and the interface map only for IDs missing from it. NONE entries are
            // dropped, so only failed elements appear. An ID repeated in anyElementIDs with a
            // failure makes Dictionary.Add throw.
            if (this._elementFailures != null)
            {
                foreach (int elemID in anyElementIDs)
                {
                    if (this._elementFailures.TryGetValue(elemID, out failure))
                    {
                        if (failure != ResultsBeamsForepolesPilesMetaData.BFPGaussPointFailureCombinations.NONE)
                            elementFailures.Add(elemID, failure);
                    }
                    else
                    {
                        // _interfaceElementFailures cannot be null here, because
                        // ensureResultsListsExist creates it in the same call that created
                        // _elementFailures.
                        if (this._interfaceElementFailures.TryGetValue(elemID, out failure) && failure != ResultsBeamsForepolesPilesMetaData.BFPGaussPointFailureCombinations.NONE)
                            elementFailures.Add(elemID, failure);
                    }
                }
            }
            return elementFailures;
        }

        /// <summary>
        /// Returns a dictionary mapping summary statistics, for the current stage, for BFP data types read from the results file.
        /// </summary>
        public System.Collections.Generic.IReadOnlyDictionary<ulong, SummaryStatistics> SummaryStats { get { return this._summaryStats; } }

        /// <summary>
        /// Get the dimensioned normalized RMSD for the specified data type between this stage and the specified other BFP stage.
        /// </summary>
        /// <param name="dataType">BFP data type to get dimensioned normalized RMSD for</param>
        /// <param name="otherSet">BFP stage to get dimensioned normalized RMSD with</param>
        /// <param name="nrmsd">Dimensioned normalized RMSD if computed, double.MaxValue otherwise</param>
        /// <returns>Returns whether the NRMSD was computed</returns>
        public bool getDataTypeNRMSD(ResultsBeamsForepolesPilesMetaData.BFP_DATA_TYPES dataType, ResultsBeamsForepolesPilesForStage otherSet, out double nrmsd)
        {
            // epsilon is the tolerance for deciding that two zero-range stages hold the same
            // constant value. computed becomes false only when the two stages' ID sets differ in
            // size or content. When one or both stages are unread, the method still returns true,
            // with nrmsd set to 1 or 0.
            double epsilon = 1.0E-9;
            bool computed = true;

            ulong dataTypeKey = (ulong)dataType;
            nrmsd = double.MaxValue;

            if (this.FileRead && otherSet.FileRead)
            {
                bool allValid = true;
                uint numValid = 0;
                double unnormedRMSD = 0.0;
                // These selectors pick the first, last and midside item of an element tuple, so
                // each element contributes up to three samples to the sum of squares.
                Func<System.Tuple<double, double, double>, double>[] featureFuncs = new Func<Tuple<double, double, double>, double>[] { new Func<Tuple<double, double, double>, double>((System.Tuple<double, double, double> nd) => { return nd.Item1; }),
                                                                                                                                      new Func<Tuple<double, double, double>, double>((System.Tuple<double, double, double> nd) => { return nd.Item2; }),
                                                                                                                                      new Func<Tuple<double, double, double>, double>((System.Tuple<double, double, double> nd) => { return nd.Item3; })};

                // The numeric range of the data type picks the store. Values below
                // TOTAL_BEAM_NODE_TYPES are nodal displacements, values up to
                // TOTAL_BEAM_ONLY_TYPES are element types, and values up to
                // TOTAL_BEAM_AND_INTERFACE_TYPES are interface types. A type at or above that last
                // bound matches no branch, which leaves numValid at 0 and so gives nrmsd 0.
                if (dataType < ResultsBeamsForepolesPilesMetaData.BFP_DATA_TYPES.TOTAL_BEAM_NODE_TYPES)
                {
                    Func<Vector3D, double> displacementFunc = null;
                    switch (dataType)
                    {
                        case ResultsBeamsForepolesPilesMetaData.BFP_DATA_TYPES.BEAM_DISPLACEMENT_X:
                            displacementFunc = new Func<Vector3D, double>((Vector3D disp) => { return disp.X; });
                            break;
                        case ResultsBeamsForepolesPilesMetaData.BFP_DATA_TYPES.BEAM_DISPLACEMENT_Y:
                            displacementFunc = new Func<Vector3D, double>((Vector3D disp) => { return disp.Y; });
                            break;
                        case ResultsBeamsForepolesPilesMetaData.BFP_DATA_TYPES.BEAM_DISPLACEMENT_Z:
                            displacementFunc = new Func<Vector3D, double>((Vector3D disp) => { return disp.Z; });
                            break;
                    }

                    // The stages are compared only if both have the same number of nodes and every
                    // node of this stage also exists in the other. Otherwise allValid becomes
                    // false and the fallback below sets nrmsd.
                    if (this._nodeResults.Count == otherSet._nodeResults.Count)
                    {
                        foreach (KeyValuePair<int, Vector3D> nodePair in this._nodeResults)
                        {
                            Vector3D otherDisp;
                            if (!otherSet._nodeResults.TryGetValue(nodePair.Key, out otherDisp))
                            {
                                allValid = false;
                                break;
                            }
                            double thisValue;
                            // A null displacement means the BFP file gave none for this node. The
                            // solid results are then queried at zero-based index nodeID - 1, with
                            // the BFP data type value passed as the solid data type key.
                            if (nodePair.Value == null)
                            {
                                thisValue = this.OtherMaterialResults.Solids.getNodalValue((ulong)nodePair.Key - 1, (ulong)dataType, null, null);
                            }
                            else
                            {
                                thisValue = displacementFunc(nodePair.Value);
                            }
                            double otherValue;
                            if (otherDisp == null)
                            {
                                otherValue = otherSet.OtherMaterialResults.Solids.getNodalValue((ulong)nodePair.Key - 1, (ulong)dataType, null, null);
                            }
                            else
                            {
                                otherValue = displacementFunc(otherDisp);
                            }
                            // A pair counts only if neither side is plus or minus double.MaxValue.
                            // Missing values are thus left out rather than adding huge squared
                            // differences.
                            if (Math.Abs(thisValue) != double.MaxValue && Math.Abs(otherValue) != double.MaxValue)
                            {
                                numValid++;
                                unnormedRMSD += (thisValue - otherValue) * (thisValue - otherValue);
                            }
                        }
                    }
                    else
                        allValid = false;
                }
                else if (dataType < ResultsBeamsForepolesPilesMetaData.BFP_DATA_TYPES.TOTAL_BEAM_ONLY_TYPES)
                {
                    // Element data type X lives in slot X - TOTAL_BEAM_NODE_TYPES of
                    // _elementResults, the same layout that ensureResultsListsExist builds.
                    int elemIndex = (int)dataType - (int)ResultsBeamsForepolesPilesMetaData.BFP_DATA_TYPES.TOTAL_BEAM_NODE_TYPES;
                    if (this._elementResults[elemIndex].Count == otherSet._elementResults[elemIndex].Count)
                    {
                        foreach (KeyValuePair<int, Tuple<double, double, double>> elemPair in this._elementResults[elemIndex])
                        {
                            Tuple<double, double, double> otherData;
                            if (!otherSet._elementResults[elemIndex].TryGetValue(elemPair.Key, out otherData))
                            {
                                allValid = false;
                                break;
                            }
                            // The first, last and midside values are compared separately. An item
                            // still at double.MaxValue on either side, such as a midside slot the
                            // element does not use, is skipped.
                            for (int i = 0; i < featureFuncs.Length; ++i)
                            {
                                double thisValue = featureFuncs[i](elemPair.Value);
                                double otherValue = featureFuncs[i](otherData);
                                if (Math.Abs(thisValue) != double.MaxValue && Math.Abs(otherValue) != double.MaxValue)
                                {
                                    numValid++;
                                    unnormedRMSD += (thisValue - otherValue) * (thisValue - otherValue);
                                }
                            }
                        }
                    }
                    else
                        allValid = false;
                }
                else if (dataType < ResultsBeamsForepolesPilesMetaData.BFP_DATA_TYPES.TOTAL_BEAM_AND_INTERFACE_TYPES)
                {
                    // Interface data type X lives in slot X - TOTAL_BEAM_ONLY_TYPES, the same
                    // layout that ensureResultsListsExist builds.
                    int intElemIndex = (int)dataType - (int)ResultsBeamsForepolesPilesMetaData.BFP_DATA_TYPES.TOTAL_BEAM_ONLY_TYPES;
                    if (this._interfaceElementResults[intElemIndex].Count == otherSet._interfaceElementResults[intElemIndex].Count)
                    {
                        foreach (KeyValuePair<int, Tuple<double, double, double>> intElemPair in this._interfaceElementResults[intElemIndex])
                        {
                            Tuple<double, double, double> otherData;
                            if (!otherSet._interfaceElementResults[intElemIndex].TryGetValue(intElemPair.Key, out otherData))
                            {
                                allValid = false;
                                break;
                            }
                            for (int i = 0; i < featureFuncs.Length; ++i)
                            {
                                double thisValue = featureFuncs[i](intElemPair.Value);
                                double otherValue = featureFuncs[i](otherData);
                                if (Math.Abs(thisValue) != double.MaxValue && Math.Abs(otherValue) != double.MaxValue)
                                {
                                    numValid++;
                                    unnormedRMSD += (thisValue - otherValue) * (thisValue - otherValue);
                                }
                            }
                        }
                    }
                    else
                        allValid = false;
                }

                // Worked example: two valid pairs with differences 0.3 and 0.4 give a sum of 0.25,
                // so RMSD = sqrt(0.25 / 2) ≈ 0.354. With ranges of 1.0 and 2.0 the larger range,
                // 2.0, is the divisor, giving nrmsd ≈ 0.177.
                if (allValid)
                {
                    // If every pair was skipped as missing, the two stages are treated as
                    // identical.
                    if (0 < numValid)
                    {
                        double RMSD = Math.Sqrt(unnormedRMSD / numValid);
                        double diffRangeThis = this.SummaryStats[dataTypeKey].max - this.SummaryStats[dataTypeKey].min;
                        double diffRangeOther = otherSet.SummaryStats[dataTypeKey].max - otherSet.SummaryStats[dataTypeKey].min;
                        // The larger of the two ranges is the divisor, so the result does not
                        // depend on which stage is this one and which is the other.
                        double diffRange = Math.Max(diffRangeThis, diffRangeOther);
                        // If neither range is positive (values are constant, or max is still
                        // double.MinValue because there was no data), there is no scale to divide
                        // by. Maxima equal within epsilon count as identical (0), and anything
                        // else counts as fully different (1).
                        if (0 < diffRange)
                            nrmsd = RMSD / diffRange;
                        else if (Math.Abs(this.SummaryStats[dataTypeKey].max - otherSet.SummaryStats[dataTypeKey].max) < epsilon)
                            nrmsd = 0;
                        else
                            nrmsd = 1;
                    }
                    else
                        nrmsd = 0.0;
                }
                else
                {
                    // if one has all invalid results and the other doesn't then there is significant difference
                    computed = false;
                    // A stage whose min is still double.MaxValue is taken as having no values of
                    // this type. Two such stages give 0, and any other mismatch gives 1.
                    bool thisHasData = (this.SummaryStats[dataTypeKey].min != double.MaxValue);
                    bool otherHasData = (otherSet.SummaryStats[dataTypeKey].min != double.MaxValue);
                    if (!thisHasData && !otherHasData)
                        nrmsd = 0;
                    else
                        nrmsd = 1;
                }
            }
            else if (this.FileRead == otherSet.FileRead)
            {
                // if neither have loaded results that is as close as they can get
                nrmsd = 0;
            }
            else
            {
                // if one has results loaded but not the other that is as far as they can get
                nrmsd = 1;
            }
            return computed;
        }

        /// <summary>
        /// Builds each container only while it is still null, so repeated calls keep the values
        /// already stored. Keys come from the metadata for OtherMaterialResults.CurrentStage. The
        /// readers check for a key before they write, so only IDs seeded here ever receive values.
        /// </summary>
        private void ensureResultsListsExist()
        {
            if (this._nodeResults == null)
            {
                this._nodeResults = new System.Collections.Generic.Dictionary<int, Vector3D>();
                foreach (int nodeID in this.BeamsForepolesPilesResultsMetaData.getNodeIDs(this.OtherMaterialResults.CurrentStage))
                {
                    // A null entry means no BFP displacement has been read for the node yet, so
                    // lookups fall back to the solid results.
                    this._nodeResults.Add(nodeID, null);
                }
            }

            if (this._elementFailures == null)
            {
                this._elementFailures = new System.Collections.Generic.Dictionary<int, ResultsBeamsForepolesPilesMetaData.BFPGaussPointFailureCombinations>();
            }
            if (this._elementResults == null)
            {
                System.Collections.Generic.HashSet<int> elementIDs = this.BeamsForepolesPilesResultsMetaData.getElementIDs(this.OtherMaterialResults.CurrentStage);
                // There is one slot per element data type from TOTAL_BEAM_NODE_TYPES through
                // TOTAL_BEAM_NONCOMPUTED_TYPES inclusive, and the last slot holds the derived
                // magnitude. For instance, bounds of 3 and 10 would give 10 - 3 + 1 = 8 slots,
                // indexed 0 to 7.
                int numDataTypes = ResultsBeamsForepolesPilesMetaData.BFP_DATA_TYPES.TOTAL_BEAM_NONCOMPUTED_TYPES - ResultsBeamsForepolesPilesMetaData.BFP_DATA_TYPES.TOTAL_BEAM_NODE_TYPES + 1;
                this._elementResults = new System.Collections.Generic.Dictionary<int, System.Tuple<double, double, double>>[numDataTypes];
                for (int i = 0; i < numDataTypes; ++i)
                {
                    this._elementResults[i] = new System.Collections.Generic.Dictionary<int, System.Tuple<double, double, double>>();
                    foreach (int elemID in elementIDs)
                    {
                        // Every element starts with all three node values at double.MaxValue, so
                        // any value the file omits reads as missing.
                        this._elementResults[i].Add(elemID, Tuple.Create(double.MaxValue, double.MaxValue, double.MaxValue));
                    }
                }
            }

            if (this._interfaceElementFailures == null)
            {
                this._interfaceElementFailures = new System.Collections.Generic.Dictionary<int, ResultsBeamsForepolesPilesMetaData.BFPGaussPointFailureCombinations>();
            }
            if (this._interfaceElementResults == null)
            {
                System.Collections.Generic.HashSet<int> elementIDs = this.BeamsForepolesPilesResultsMetaData.getInterfaceElementIDs(this.OtherMaterialResults.CurrentStage);
                // Slots run from TOTAL_BEAM_ONLY_TYPES through INTERFACE_NONCOMPUTED_TYPES_FLAG
                // inclusive. The last slot receives the computed magnitude that
                // computeNonReadDataType writes.
                int numDataTypes = ResultsBeamsForepolesPilesMetaData.BFP_DATA_TYPES.INTERFACE_NONCOMPUTED_TYPES_FLAG - ResultsBeamsForepolesPilesMetaData.BFP_DATA_TYPES.TOTAL_BEAM_ONLY_TYPES + 1;
                this._interfaceElementResults = new System.Collections.Generic.Dictionary<int, System.Tuple<double, double, double>>[numDataTypes];
                for (int i = 0; i < numDataTypes; ++i)
                {
                    this._interfaceElementResults[i] = new System.Collections.Generic.Dictionary<int, System.Tuple<double, double, double>>();
                    foreach (int elemID in elementIDs)
                    {
                        this._interfaceElementResults[i].Add(elemID, Tuple.Create(double.MaxValue, double.MaxValue, double.MaxValue));
                    }
                }
            }

            if (this._endSpringResults == null)
            {
                System.Collections.Generic.HashSet<int> elementIDs = this.BeamsForepolesPilesResultsMetaData.getEndSpringElementIDs(this.OtherMaterialResults.CurrentStage);
                this._endSpringResults = new System.Collections.Generic.Dictionary<int, Vector3D>();
                foreach (int elemID in elementIDs)
                {
                    this._endSpringResults.Add(elemID, new Vector3D(double.MaxValue, double.MaxValue, double.MaxValue));
                }
            }
        }

        /// <summary>
        /// Read the results file for this BeamForePilePile current stage
        /// </summary>
        /// <returns>True if successful</returns>
        public bool readResults()
        {
            bool successfulRead = false;
            // Engine files older than RESULTS_FILE_VERSION_WITH_BINARY_BFP_RESULTS are read as
            // text, and all others as binary. Both paths fill the same containers and end with the
            // same interface read and post-processing.
            if (this.OtherMaterialResults.EngineFileVersion < Results.RESULTS_FILE_VERSION_WITH_BINARY_BFP_RESULTS)
                successfulRead = this.readResultsText();
            else
                successfulRead = this.readResultsBinary();
            return successfulRead;
        }

        /// <summary>
        /// Read the results file for this BeamForePilePile current stage, assuming results file is in Text format
        /// </summary>
        /// <returns>True if successful</returns>
        public bool readResultsText()
        {
            // Returns true only if at least one node displacement or element header matched the
            // current stage. If the metadata has no BFPs, nothing is read. A missing file returns
            // false before any result is stored.
            bool successfulRead = false;
            char[] delimiters = new char[] { ' ', '\t' };
            if (0 < this.BeamsForepolesPilesResultsMetaData.getNumBFPs())
            {
                this._dataTypesRead = new HashSet<ulong>();
                // Determine the .beamsbfps file name from the project and current stage
                string resultFileName = ResultsBeamsForepolesPilesMetaData.getResultsBeamsFilename(this.OtherMaterialResults.Cache.BaseFileName,
                                                                                                           this.OtherMaterialResults.CurrentStage,
                                                                                                           this.OtherMaterialResults.CurrentSRF,
                                                                                                           this.OtherMaterialResults.Cache.Project,
                                                                                                           this.OtherMaterialResults.Cache.SRFValueToIndex);
                // we may have deleted the file already - don't want to throw exception yet
                if (!File.Exists(resultFileName))
                    return successfulRead;
                // Parsing is a line-driven state machine. A section header sets dataType and the
                // expected count, each data line is interpreted according to the current state,
                // and counters move the state back to NONE once the announced number of entries
                // has been read.
                using (var fileStream = new StreamReader(File.Open(resultFileName, FileMode.Open, FileAccess.Read)))
                {
                    int numNodes = -1;
                    int numElements = -1;
                    ResultsBeamsForepolesPilesMetaData.BFPSectionElement currentBFPSectionElement = null;
                    int nodeIndex = -1;
                    int elementIndex = -1;
                    BeamFileDataType dataType = BeamFileDataType.NONE;
                    for (string currLine = fileStream.ReadLine(); currLine != null; currLine = fileStream.ReadLine())
                    {
                        // Ignore empty lines and comment lines and the time line
                        if (currLine.Length == 0)
                            continue;
                        if (currLine[0] == '#')
                            continue;
                        // These are prefix comparisons: a line only has to start with the keyword,
                        // and a line shorter than the keyword compares unequal.
                        if (string.Compare(currLine, 0, "Time", 0, 4) == 0)
                            continue;

                        // NODE_DATA and EMBEDDED_BEAM_NODE_DATA sections share one line format.
                        // The count is the second token on the header line.
                        if (string.Compare(currLine, 0, "NODE_DATA", 0, 9) == 0)
                        {
                            dataType = BeamFileDataType.NODE;
                            string[] splitLine = currLine.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
                            numNodes = Convert.ToInt32(splitLine[1]);
                            nodeIndex = 0;
                        }
                        else if (string.Compare(currLine, 0, "EMBEDDED_BEAM_NODE_DATA", 0, 23) == 0)
                        {
                            dataType = BeamFileDataType.BEAM_NODE;
                            string[] splitLine = currLine.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
                            numNodes = Convert.ToInt32(splitLine[1]);
                            nodeIndex = 0;
                        }
                        else if (string.Compare(currLine, 0, "ELEMENT_NODE_MATERIAL", 0, 21) == 0)
                        {
                            // Opening an element section sets numNodes back to -1, so the next
                            // data line is taken as an element header rather than a node line.
                            dataType = BeamFileDataType.BEAM_ELEMENT;
                            string[] splitLine = currLine.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
                            numElements = Convert.ToInt32(splitLine[1]);
                            elementIndex = 0;
                            currentBFPSectionElement = null;
                            nodeIndex = -1;
                            numNodes = -1;
                        }
                        else
                        {
                            if (dataType == BeamFileDataType.NODE || dataType == BeamFileDataType.BEAM_NODE)
                            {
                                // Containers are created lazily, on the first data line of a
                                // section, rather than before the file is opened.
                                this.ensureResultsListsExist();
                                string[] splitLine = currLine.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
                                // A node line is the node ID followed by x, y and z. IDs not
                                // seeded for this stage are counted but not stored.
                                int nodeID = Convert.ToInt32(splitLine[0]);
                                if (this._nodeResults.ContainsKey(nodeID))
                                {
                                    double xVal = RFCPersistence.TryParse(splitLine[1], double.MaxValue);
                                    double yVal = RFCPersistence.TryParse(splitLine[2], double.MaxValue);
                                    double zVal = RFCPersistence.TryParse(splitLine[3], double.MaxValue);
                                    Vector3D disp = new Vector3D(xVal, yVal, zVal);

                                    this._nodeResults[nodeID] = disp;

                                    successfulRead = true;
                                }

                                // Every node line counts toward the section total, even for IDs
                                // that are not stored, so the section ends after exactly numNodes
                                // lines.
                                ++nodeIndex;
                                if (nodeIndex == numNodes)
                                {
                                    numNodes = -1;
                                    dataType = BeamFileDataType.NONE;
                                }
                            }
                            else if (dataType == BeamFileDataType.BEAM_ELEMENT)
                            {
                                string[] splitLine = currLine.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);

                                // numNodes == -1 means no element is open, so this line is an
                                // element header. Its columns are the element ID, a second column
                                // that is not read, the node count and the failure code.
                                if(numNodes == -1)
                                {
                                    this.ensureResultsListsExist();
                                    int elementID = Convert.ToInt32(splitLine[0]);
                                    numNodes = Convert.ToInt32(splitLine[2]);
                                    // An element missing from this stage's seeded IDs still has
                                    // its node lines consumed. Because currentBFPSectionElement is
                                    // null, those lines store nothing.
                                    if(this._elementResults[0].ContainsKey(elementID))
                                    {
                                        currentBFPSectionElement = this.BeamsForepolesPilesResultsMetaData.getBFPSectionElementFromElementID(elementID);

                                        ResultsBeamsForepolesPilesMetaData.BFPIdentifier bfpIdentifier = currentBFPSectionElement.elementID.getBFPIdentifier();
                                        ResultsBeamsForepolesPilesMetaData.BFP_TYPE bfpType = this.BeamsForepolesPilesResultsMetaData.getModelBFPType(bfpIdentifier);

                                        UInt16 failure = Convert.ToUInt16(splitLine[3]);
                                        this._elementFailures.Add(elementID, (ResultsBeamsForepolesPilesMetaData.BFPGaussPointFailureCombinations)failure);
                                        successfulRead = true;
                                    }
                                    else
                                    {
                                        currentBFPSectionElement = null;
                                    }
                                    // Setting nodeIndex to 0 starts counting the element's node
                                    // lines, which follow immediately.
                                    nodeIndex = 0;
                                }
                                else
                                {
                                    if (currentBFPSectionElement != null)
                                    {
                                        int nodeID = Convert.ToInt32(splitLine[0]);
                                        // The columns after the node ID follow
                                        // BEAM_FILE_RESULTS_ORDER from index TOTAL_BEAM_NODE_TYPES
                                        // onward. Column 1 + i - TOTAL_BEAM_NODE_TYPES holds the
                                        // data type BEAM_FILE_RESULTS_ORDER[i], which is stored at
                                        // that type minus TOTAL_BEAM_NODE_TYPES. For example, i
                                        // equal to TOTAL_BEAM_NODE_TYPES reads column 1, the first
                                        // after the ID. A short line leaves the remaining types at
                                        // double.MaxValue.
                                        for (int i = (int)ResultsBeamsForepolesPilesMetaData.BFP_DATA_TYPES.TOTAL_BEAM_NODE_TYPES; i < ResultsBeamsForepolesPilesMetaData.BEAM_FILE_RESULTS_ORDER.Length; ++i)
                                        {
                                            int lineIndex = 1 + i - (int)ResultsBeamsForepolesPilesMetaData.BFP_DATA_TYPES.TOTAL_BEAM_NODE_TYPES;
                                            double value = double.MaxValue;
                                            if (lineIndex < splitLine.Length)
                                                value = RFCPersistence.TryParse(splitLine[lineIndex], double.MaxValue);
                                            int resultsIndex = (int)ResultsBeamsForepolesPilesMetaData.BEAM_FILE_RESULTS_ORDER[i] - (int)ResultsBeamsForepolesPilesMetaData.BFP_DATA_TYPES.TOTAL_BEAM_NODE_TYPES;
                                            
                                            // Results are keyed by Item4 of the section element's
                                            // elementID, the same key that getBFPValue uses for
                                            // lookups.
                                            Tuple<double, double, double> elemData = this._elementResults[resultsIndex][currentBFPSectionElement.elementID.Item4];

                                            ResultsBeamsForepolesPilesMetaData.BFPSectionElement.NodeIDsForStage nodeIDsForStage = currentBFPSectionElement.nodeStaging.getNodeIDsForStage(this.OtherMaterialResults.Cache.Project, this.OtherMaterialResults.CurrentStage);
                                            System.Tuple<double, double, double> resultsTuple = null;
                                            // The node ID is matched against this stage's first,
                                            // last and midside node IDs to choose which tuple item
                                            // to replace. Because Tuple is immutable, a new tuple
                                            // is built with the other two items carried over.
                                            if (nodeID == nodeIDsForStage.nodeIDs.Item1)
                                                resultsTuple = System.Tuple.Create(value, elemData.Item2, elemData.Item3);
                                            else if (nodeID == nodeIDsForStage.nodeIDs.Item2)
                                                resultsTuple = System.Tuple.Create(elemData.Item1, value, elemData.Item3);
                                            else if (nodeID == nodeIDsForStage.nodeIDs.Item3)
                                                resultsTuple = System.Tuple.Create(elemData.Item1, elemData.Item2, value);
                                            this._elementResults[resultsIndex][currentBFPSectionElement.elementID.Item4] = resultsTuple;
                                        }
                                    }

                                    // After numNodes node lines the element is closed and the next
                                    // line is read as a header. After numElements elements the
                                    // section ends and the state returns to NONE.
                                    ++nodeIndex;
                                    if(nodeIndex == numNodes)
                                    {
                                        nodeIndex = -1;
                                        numNodes = -1;
                                        currentBFPSectionElement = null;
                                        ++elementIndex;
                                        if (elementIndex == numElements)
                                        {
                                            elementIndex = -1;
                                            numElements = -1;
                                            dataType = BeamFileDataType.NONE;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // The interface file is read only after a successful beam read, because that read
                // created the interface containers. FileRead is set before processResults, which
                // then derives the computed types and statistics from both files.
                if (successfulRead)
                {
                    this.readInterfaceResultsText();
                    this.FileRead = true;
                    this.processResults();
                }
            }
            return successfulRead;
        }

        /// <summary>
        /// Gets the property that applies to the indicated BFP (BFPs)
        /// </summary>
        /// <param name="bfpID">BFP ID of BFP whose property applies</param>
        /// <returns>Property of BFP</returns>
        private BeamData getBeamPropertyData(ResultsBeamsForepolesPilesMetaData.BFPIdentifier bfpID)
        {
            // Looks up the geometry node by the identifier's Item1. A beam node yields its
            // operation's applied BeamData, and a PFP node yields the BeamMaterial of its applied
            // PFPData. Any other node type returns null.
            BeamData beamProperty = null;
            CAD3DNode node = this.OtherMaterialResults.Cache.Project.GeomGraph.getNodeFromID(bfpID.Item1);
            if (node is BeamGeometryNode)
            {
                beamProperty = (BeamData)((BeamOperationNode)((BeamGeometryNode)node).ParentOperation).AppliedProperty;
            }
            else if (node is PFPGeometryNode)
            {
                beamProperty = ((PFPData)((PFPOperationNode)((PFPGeometryNode)node).ParentOperation).AppliedProperty).BeamMaterial;
            }
            return beamProperty;
        }

        /// <summary>
        /// Read the results file for this BeamForePilePile current stage, assuming results file is in binary format
        /// </summary>
        /// <returns>True if successful</returns>
        public bool readResultsBinary()
        {
            // This is the number of values in each node record of the element section: the
            // BEAM_FILE_RESULTS_ORDER entries from TOTAL_BEAM_NODE_TYPES onward. It also sets how
            // many element result slots are filled from the file.
            int numBFPPerNodeElementResults = ResultsBeamsForepolesPilesMetaData.BEAM_FILE_RESULTS_ORDER.Length - (int)ResultsBeamsForepolesPilesMetaData.BFP_DATA_TYPES.TOTAL_BEAM_NODE_TYPES;
            bool successfulRead = false;
            if (0 < this.BeamsForepolesPilesResultsMetaData.getNumBFPs())
            {
                // Unlike the text reader, this reader creates the containers before reading, so
                // every section below can store values directly.
                this.ensureResultsListsExist();
                this._dataTypesRead = new HashSet<ulong>();
                // Determine the .beamsbfps file name from the project and current stage
                string resultFileName = ResultsBeamsForepolesPilesMetaData.getResultsBeamsFilename(this.OtherMaterialResults.Cache.BaseFileName,
                                                                                                           this.OtherMaterialResults.CurrentStage,
                                                                                                           this.OtherMaterialResults.CurrentSRF,
                                                                                                           this.OtherMaterialResults.Cache.Project,
                                                                                                           this.OtherMaterialResults.Cache.SRFValueToIndex);
                // we may have deleted the file already - don't want to throw exception if doesn't exist
                if (!File.Exists(resultFileName))
                    return successfulRead;
                TokenFileReader reader = new TokenFileReader();
                if (!reader.Open(resultFileName))
                    return successfulRead;

                // The header's four values are read only to move past them, and none of them is
                // used.
                if (reader.SeekToToken("HEADER"))
                {
                    reader.Reader.ReadDouble();
                    reader.Reader.ReadUInt64();
                    reader.Reader.ReadUInt64();
                    reader.Reader.ReadDouble();
                }

                // Both node sections share one layout, so one helper reads either. successfulRead
                // accumulates, so any section that stored a value makes the whole read succeed.
                if (reader.TokenExists("NODE_DATA"))
                {
                    reader.SeekToToken("NODE_DATA");
                    bool readDisplacementsNode = this.readNodeDisplacements(reader);
                    successfulRead = readDisplacementsNode || successfulRead;

                }
                if (reader.TokenExists("EMBEDDED_BEAM_NODE_DATA"))
                {
                    reader.SeekToToken("EMBEDDED_BEAM_NODE_DATA");
                    bool readDisplacementsEmbedded = this.readNodeDisplacements(reader);
                    successfulRead = readDisplacementsEmbedded || successfulRead;
                }

                // Element section layout: a UInt64 element count, then for each element a UInt64
                // ID, a UInt64 that is read and dropped, a UInt64 node count and a UInt16 failure
                // code. These are followed by numNodes records, each a UInt64 node ID plus the
                // element values.
                if (reader.SeekToToken("ELEMENT_NODE_MATERIAL"))
                {
                    // loop through all bfp section elements
                    int numBFPSectionElementsInFile = Convert.ToInt32(reader.Reader.ReadUInt64());
                    for (int bfpResultsIndex = 0; bfpResultsIndex < numBFPSectionElementsInFile; ++bfpResultsIndex)
                    {
                        int elementID = Convert.ToInt32(reader.Reader.ReadUInt64());
                        Convert.ToInt32(reader.Reader.ReadUInt64());
                        int numNodes = Convert.ToInt32(reader.Reader.ReadUInt64());
                        UInt16 failure = reader.Reader.ReadUInt16();

                        // for each node, loop through the data and store it
                        (int, double[])[] nodeData = new (int, double[])[numNodes];
                        for (int nodeIndex = 0; nodeIndex < numNodes; ++nodeIndex)
                        {
                            int nodeID = Convert.ToInt32(reader.Reader.ReadUInt64());

                            double[] nodeValues = new double[numBFPPerNodeElementResults];
                            // Values arrive in BEAM_FILE_RESULTS_ORDER and are placed at their
                            // data type's slot, so nodeValues is indexed the same way as
                            // _elementResults.
                            for (int i = (int)ResultsBeamsForepolesPilesMetaData.BFP_DATA_TYPES.TOTAL_BEAM_NODE_TYPES; i < ResultsBeamsForepolesPilesMetaData.BEAM_FILE_RESULTS_ORDER.Length; ++i)
                            {
                                int resultsIndex = (int)ResultsBeamsForepolesPilesMetaData.BEAM_FILE_RESULTS_ORDER[i] - (int)ResultsBeamsForepolesPilesMetaData.BFP_DATA_TYPES.TOTAL_BEAM_NODE_TYPES;
                                nodeValues[resultsIndex] = reader.Reader.ReadDouble();
                            }

                            nodeData[nodeIndex] = (nodeID, nodeValues);
                        }

                        // data is read in terms of values per node but must be converted to the actual nodes
                        ResultsBeamsForepolesPilesMetaData.BFPSectionElement currentBFPSectionElement = this.BeamsForepolesPilesResultsMetaData.getBFPSectionElementFromElementID(elementID);
                        // An element unknown to the metadata gives null here and is skipped after
                        // its bytes have been consumed.
                        if (currentBFPSectionElement != null)
                        {
                            // set values not present in the file to max_value for cable type beams
                            ResultsBeamsForepolesPilesMetaData.BFPIdentifier bfpIdentifier = currentBFPSectionElement.elementID.getBFPIdentifier();
                            BeamData beamProperty = this.getBeamPropertyData(bfpIdentifier);
                            // For truss beams, slots 1 to 4 of every node record are overwritten
                            // with double.MaxValue, so those data types read as missing for such
                            // beams in queries and statistics.
                            if (beamProperty.BeamType == BeamType.TRUSS)
                            {
                                for (int nodeIndex = 0; nodeIndex < nodeData.Length; ++nodeIndex)
                                {
                                    nodeData[nodeIndex].Item2[1] = double.MaxValue;
                                    nodeData[nodeIndex].Item2[2] = double.MaxValue;
                                    nodeData[nodeIndex].Item2[3] = double.MaxValue;
                                    nodeData[nodeIndex].Item2[4] = double.MaxValue;
                                }
                            }

                            for (int i = 0; i < numBFPPerNodeElementResults; ++i)
                            {
                                System.Tuple<double, double, double> nodeElementData;
                                // Only element IDs seeded for the current stage are stored. The
                                // failure code is added once per element, on slot 0, and an
                                // element ID that appears twice in the file makes Dictionary.Add
                                // throw.
                                if (this._elementResults[i].TryGetValue(elementID, out nodeElementData))
                                {
                                    // only the first failure tuple is read cause it should be set to same thing in interface results
                                    if (i == 0)
                                        this._elementFailures.Add(elementID, (ResultsBeamsForepolesPilesMetaData.BFPGaussPointFailureCombinations)failure);

                                    // convert from per node values across elements to discrete values at each node
                                    System.Tuple<double, double, double> nodeData_i = Tuple.Create(this.getReadingElementNodeData(0, i, nodeData, currentBFPSectionElement, nodeElementData), this.getReadingElementNodeData(1, i, nodeData, currentBFPSectionElement, nodeElementData), this.getReadingElementNodeData(2, i, nodeData, currentBFPSectionElement, nodeElementData));
                                        
                                    this._elementResults[i][elementID] = nodeData_i;

                                    successfulRead = true;
                                }
                            }
                        }
                    }
                }

                reader.Close();

                if (successfulRead)
                {
                    this.readInterfaceResultsBinary();
                    this.FileRead = true;
                    this.processResults();
                }
            }

            return successfulRead;
        }

        /// <summary>
        /// Reads a UInt64 count and then, for each node, a UInt64 ID and three doubles. The doubles
        /// are read for every node, even ones not stored, to keep the stream positioned at the next
        /// record. Returns whether any displacement was stored. Convert.ToInt32 throws if a UInt64
        /// exceeds int.MaxValue.
        /// </summary>
        private bool readNodeDisplacements(TokenFileReader reader)
        {
            bool successfulRead = false;
            for (int numBFPNodes = Convert.ToInt32(reader.Reader.ReadUInt64()), nodeIndex = 0; nodeIndex < numBFPNodes; ++nodeIndex)
            {
                int nodeID = Convert.ToInt32(reader.Reader.ReadUInt64());
                double xVal = reader.Reader.ReadDouble();
                double yVal = reader.Reader.ReadDouble();
                double zVal = reader.Reader.ReadDouble();
                if (this._nodeResults.ContainsKey(nodeID))
                {
                    Vector3D disp = new Vector3D(xVal, yVal, zVal);
                    this._nodeResults[nodeID] = disp;
                    successfulRead = true;
                }
            }

            return successfulRead;
        }

        /// <summary>
        /// nodeIndex 0, 1 and 2 select this stage's first, last and midside node ID and, as the
        /// fallback, the matching item of currentNodeData. The first record in nodeData with that
        /// node ID supplies the value at dataTypeIndex. Example: stage nodes (12, 15, -1) with
        /// records for 15 and 12 give (value of 12, value of 15, previous Item3). File IDs pass
        /// through Convert.ToInt32 on a UInt64, so they are never -1, and a -1 slot always keeps
        /// its fallback.
        /// </summary>
        private double getReadingElementNodeData(int nodeIndex, int dataTypeIndex, (int, double[])[] nodeData, ResultsBeamsForepolesPilesMetaData.BFPSectionElement currentBFPSectionElement, Tuple<double, double, double> currentNodeData)
        {
            double nodeData_i = double.MaxValue;

            ResultsBeamsForepolesPilesMetaData.BFPSectionElement.NodeIDsForStage nodeIDsForStage = currentBFPSectionElement.nodeStaging.getNodeIDsForStage(this.OtherMaterialResults.Cache.Project, this.OtherMaterialResults.CurrentStage);
            int thisNodeID = -1;
            switch (nodeIndex)
            {
                case 0:
                    thisNodeID = nodeIDsForStage.nodeIDs.Item1;
                    nodeData_i = currentNodeData.Item1;
                    break;
                case 1:
                    thisNodeID = nodeIDsForStage.nodeIDs.Item2;
                    nodeData_i = currentNodeData.Item2;
                    break;
                case 2:
                    thisNodeID = nodeIDsForStage.nodeIDs.Item3;
                    nodeData_i = currentNodeData.Item3;
                    break;
            }

            for (int index = 0; index < nodeData.Length; ++index)
            {
                if (nodeData[index].Item1 == thisNodeID)
                {
                    nodeData_i = nodeData[index].Item2[dataTypeIndex];
                    break;
                }
            }

            return nodeData_i;
        }

        /// <summary>
        /// Read the interface results file for this Beams current stage in Text format
        /// </summary>
        /// <returns>True if successful</returns>
        bool readInterfaceResultsText()
        {
            // Returns whether at least one interface element header matched this stage. The caller
            // does not use the result, so a missing or empty interface file leaves the interface
            // values at double.MaxValue.
            bool successfulRead = false;
            char[] delimiters = new char[] { ' ', '\t' };
            // Count() here is the number of per-type dictionaries in the array, not the number of
            // interface elements.
            if (this._interfaceElementResults != null && 0 < this._interfaceElementResults.Count())
            {
                // Determine the .beambfpsinterfaces file name from the project and current stage
                string resultFileName = ResultsBeamsForepolesPilesMetaData.getResultsBeamInterfacesFilename(this.OtherMaterialResults.Cache.BaseFileName,
                                                                                                                      this.OtherMaterialResults.CurrentStage,
                                                                                                                      this.OtherMaterialResults.CurrentSRF,
                                                                                                                      this.OtherMaterialResults.Cache.Project,
                                                                                                                      this.OtherMaterialResults.Cache.SRFValueToIndex);
                // we may have deleted the file already - don't want to throw exception yet
                if (!File.Exists(resultFileName))
                    return successfulRead;
                using (var fileStream = new StreamReader(File.Open(resultFileName, FileMode.Open, FileAccess.Read)))
                {
                    int numNodes = -1;
                    int numInterfaceElements = -1;
                    int interfaceElementIndex = -1;
                    ResultsBeamsForepolesPilesMetaData.BFPSectionElement currentBFPInterfaceElement = null;
                    int nodeIndex = -1;
                    InterfaceFileDataType dataType = InterfaceFileDataType.NONE;
                    // Uses the same state-machine approach as the beam text reader. Because this
                    // is a while loop, the next line has to be fetched explicitly before each
                    // continue and again at the end of the loop.
                    string currLine = fileStream.ReadLine();
                    while (currLine != null)
                    {
                        // Ignore empty lines and comment lines and the time line
                        if (currLine.Length == 0)
                        {
                            currLine = fileStream.ReadLine();
                            continue;
                        }
                        if (currLine[0] == '#')
                        {
                            currLine = fileStream.ReadLine();
                            continue;
                        }
                        if (string.Compare(currLine, 0, "Time", 0, 4) == 0)
                        {
                            currLine = fileStream.ReadLine();
                            continue;
                        }

                        // A new INTERFACE_DATA header resets the element and node counters, so the
                        // first line after it is read as an element header.
                        if (string.Compare(currLine, 0, "INTERFACE_DATA", 0, 14) == 0)
                        {
                            dataType = InterfaceFileDataType.INTERFACE;
                            string[] splitLine = currLine.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
                            numInterfaceElements = Convert.ToInt32(splitLine[1]);
                            interfaceElementIndex = 0;
                            currentBFPInterfaceElement = null;
                            nodeIndex = -1;
                            numNodes = -1;
                        }
                        else if (dataType == InterfaceFileDataType.INTERFACE)
                        {
                            string[] splitLine = currLine.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);

                            // An element header's columns are the interface element ID, the node
                            // count and the failure code. Elements not seeded for this stage still
                            // have their node lines counted, but those lines store nothing.
                            if (numNodes == -1)
                            {
                                int elementID = Convert.ToInt32(splitLine[0]);
                                numNodes = Convert.ToInt32(splitLine[1]);
                                if (this._interfaceElementResults[0].ContainsKey(elementID))
                                {
                                    currentBFPInterfaceElement = this.BeamsForepolesPilesResultsMetaData.getAnyElementFromAnyElementID(elementID);

                                    UInt16 failure = Convert.ToUInt16(splitLine[2]);
                                    this._interfaceElementFailures.Add(elementID, (ResultsBeamsForepolesPilesMetaData.BFPGaussPointFailureCombinations)failure);
                                    successfulRead = true;
                                }
                                else
                                {
                                    currentBFPInterfaceElement = null;
                                }
                                nodeIndex = 0;
                            }
                            else
                            {
                                if (currentBFPInterfaceElement != null)
                                {
                                    int nodeID = Convert.ToInt32(splitLine[0]);
                                    // Each node line has one column per interface type from
                                    // TOTAL_BEAM_ONLY_TYPES up to, but not including,
                                    // INTERFACE_NONCOMPUTED_TYPES_FLAG. Column 1 + (i -
                                    // TOTAL_BEAM_ONLY_TYPES) maps through
                                    // BEAM_INTERFACE_FILE_RESULTS_ORDER to its storage slot. Every
                                    // column is indexed directly, so each one must be present.
                                    for (int i = (int)ResultsBeamsForepolesPilesMetaData.BFP_DATA_TYPES.TOTAL_BEAM_ONLY_TYPES; i < (int)ResultsBeamsForepolesPilesMetaData.BFP_DATA_TYPES.INTERFACE_NONCOMPUTED_TYPES_FLAG; ++i)
                                    {
                                        int lineIndex = 1 + i - (int)ResultsBeamsForepolesPilesMetaData.BFP_DATA_TYPES.TOTAL_BEAM_ONLY_TYPES;
                                        double value = RFCPersistence.TryParse(splitLine[lineIndex], double.MaxValue);
                                        int resultsIndex = (int)ResultsBeamsForepolesPilesMetaData.BEAM_INTERFACE_FILE_RESULTS_ORDER[i - (int)ResultsBeamsForepolesPilesMetaData.BFP_DATA_TYPES.TOTAL_BEAM_ONLY_TYPES] - (int)ResultsBeamsForepolesPilesMetaData.BFP_DATA_TYPES.TOTAL_BEAM_ONLY_TYPES;
                                        System.Tuple<double, double, double> elemData = this._interfaceElementResults[resultsIndex][currentBFPInterfaceElement.elementID.Item4];

                                        ResultsBeamsForepolesPilesMetaData.BFPSectionElement.NodeIDsForStage nodeIDsForStage = currentBFPInterfaceElement.nodeStaging.getNodeIDsForStage(this.OtherMaterialResults.Cache.Project, this.OtherMaterialResults.CurrentStage);
                                        System.Tuple<double, double, double> resultsTuple = null;
                                        // As with beam elements, the node ID chooses the tuple
                                        // item, and a new tuple carries the other two items over.
                                        if (nodeID == nodeIDsForStage.nodeIDs.Item1)
                                            resultsTuple = System.Tuple.Create(value, elemData.Item2, elemData.Item3);
                                        else if (nodeID == nodeIDsForStage.nodeIDs.Item2)
                                            resultsTuple = System.Tuple.Create(elemData.Item1, value, elemData.Item3);
                                        else if (nodeID == nodeIDsForStage.nodeIDs.Item3)
                                            resultsTuple = System.Tuple.Create(elemData.Item1, elemData.Item2, value);
                                        this._interfaceElementResults[resultsIndex][currentBFPInterfaceElement.elementID.Item4] = resultsTuple;
                                    }
                                }

                                // Node lines count toward the element even when nothing is stored.
                                // After numInterfaceElements elements the state returns to NONE.
                                ++nodeIndex;
                                if (nodeIndex == numNodes)
                                {
                                    nodeIndex = -1;
                                    numNodes = -1;
                                    ++interfaceElementIndex;
                                    if (interfaceElementIndex == numInterfaceElements)
                                    {
                                        interfaceElementIndex = -1;
                                        numInterfaceElements = -1;
                                        dataType = InterfaceFileDataType.NONE;
                                    }
                                }
                            }
                        }

                        currLine = fileStream.ReadLine();
                    }
                }
            }

            return successfulRead;
        }

        /// <summary>
        /// Read the interface results file for this BeamForePilePile current stage, assuming results file is in binary format
        /// </summary>
        /// <returns>True if successful</returns>
        bool readInterfaceResultsBinary()
        {
            // Sets both the size of each node's value array and how many interface slots are
            // filled from this file.
            int numDataInterfaceElements = 7;
            bool successfulRead = false;
            if (this._interfaceElementResults != null && 0 < this._interfaceElementResults.Count())
            {
                // Determine the .beambfpsinterfaces file name from the project and current stage
                string resultFileName = ResultsBeamsForepolesPilesMetaData.getResultsBeamInterfacesFilename(this.OtherMaterialResults.Cache.BaseFileName,
                                                                                                                  this.OtherMaterialResults.CurrentStage,
                                                                                                                  this.OtherMaterialResults.CurrentSRF,
                                                                                                                  this.OtherMaterialResults.Cache.Project,
                                                                                                                  this.OtherMaterialResults.Cache.SRFValueToIndex);
                // we may have deleted the file already - don't want to throw exception yet
                if (!File.Exists(resultFileName))
                    return successfulRead;
                TokenFileReader reader = new TokenFileReader();
                if (!reader.Open(resultFileName))
                    return successfulRead;
                
                if (reader.SeekToToken("HEADER"))
                {
                    reader.Reader.ReadDouble();
                    reader.Reader.ReadUInt64();
                    reader.Reader.ReadUInt64();
                    reader.Reader.ReadDouble();
                }

                // Layout: a UInt64 element count, then for each element a UInt64 ID, a UInt64 node
                // count and a UInt16 failure code. These are followed by per-node records, each a
                // UInt64 node ID plus the interface values in BEAM_INTERFACE_FILE_RESULTS_ORDER.
                if (reader.TokenExists("INTERFACE_DATA"))
                {
                    reader.SeekToToken("INTERFACE_DATA");

                    // loop through all bfp section interface elements
                    int numBFPSectionElements = Convert.ToInt32(reader.Reader.ReadUInt64());
                    for (int currentBFPSectionElementIndex = 0; currentBFPSectionElementIndex < numBFPSectionElements; ++currentBFPSectionElementIndex)
                    {
                        int interfaceElementID = Convert.ToInt32(reader.Reader.ReadUInt64());
                        int numNodesThisInterfaceElement = Convert.ToInt32(reader.Reader.ReadUInt64());
                        UInt16 failure = reader.Reader.ReadUInt16();

                        // for each node, loop through the data and store it
                        (int, double[])[] nodeData = new (int, double[])[numNodesThisInterfaceElement];
                        // As in the beam reader, every node record is consumed before the element
                        // is looked up, which keeps the stream aligned for the next element.
                        for (int nodeIndex = 0; nodeIndex < numNodesThisInterfaceElement; ++nodeIndex)
                        {
                            int nodeID = Convert.ToInt32(reader.Reader.ReadUInt64());

                            double[] nodeValues = new double[numDataInterfaceElements];
                            for(int i = (int)ResultsBeamsForepolesPilesMetaData.BFP_DATA_TYPES.TOTAL_BEAM_ONLY_TYPES; i < (int)ResultsBeamsForepolesPilesMetaData.BFP_DATA_TYPES.INTERFACE_NONCOMPUTED_TYPES_FLAG; ++i)
                            {
                                int resultsIndex = (int)ResultsBeamsForepolesPilesMetaData.BEAM_INTERFACE_FILE_RESULTS_ORDER[i - (int)ResultsBeamsForepolesPilesMetaData.BFP_DATA_TYPES.TOTAL_BEAM_ONLY_TYPES] - (int)ResultsBeamsForepolesPilesMetaData.BFP_DATA_TYPES.TOTAL_BEAM_ONLY_TYPES;
                                nodeValues[resultsIndex] = reader.Reader.ReadDouble();
                            }

                            nodeData[nodeIndex] = (nodeID, nodeValues);
                        }

                        // convert from per node values across elements to discrete values at each node
                        ResultsBeamsForepolesPilesMetaData.BFPSectionElement currentBFPSectionElement = this.BeamsForepolesPilesResultsMetaData.getAnyElementFromAnyElementID(interfaceElementID);
                        // Interface elements unknown to the metadata, or not seeded for this
                        // stage, are consumed and skipped.
                        if (currentBFPSectionElement != null)
                        {
                            for (int i = 0; i < numDataInterfaceElements; ++i)
                            {
                                System.Tuple<double, double, double> nodeElementData;
                                if (this._interfaceElementResults[i].TryGetValue(interfaceElementID, out nodeElementData))
                                {
                                    // only the first failure tuple is read cause it should be set to same thing in interface results
                                    if (i == 0)
                                        this._interfaceElementFailures.Add(interfaceElementID, (ResultsBeamsForepolesPilesMetaData.BFPGaussPointFailureCombinations)failure);

                                    // convert from per node values across elements to discrete values at each node
                                    System.Tuple<double, double, double> nodeData_i = Tuple.Create(this.getReadingElementNodeData(0, i, nodeData, currentBFPSectionElement, nodeElementData), this.getReadingElementNodeData(1, i, nodeData, currentBFPSectionElement, nodeElementData), this.getReadingElementNodeData(2, i, nodeData, currentBFPSectionElement, nodeElementData));

                                    this._interfaceElementResults[i][interfaceElementID] = nodeData_i;

                                    successfulRead = true;
                                }
                            }
                        }
                    }
                }

                reader.Close();
            }

            return successfulRead;
        }

        /// <summary>
        /// The order of steps matters: computed magnitude types are derived first so that their
        /// values enter the statistics. ComputeMinMaxValue returns true in every case, so every
        /// remaining listed type is added to _dataTypesRead.
        /// </summary>
        private void processResults()
        {
            this.computeAllNonReadDataTypes();

            // Get minimum and maximum value of each data type (if values exist/set)
            List<ulong> dataTypes = this.BeamsForepolesPilesResultsMetaData.getAllDisplayedAndNondisplayedBFPDataTypes();
            for (int i = 0; i < dataTypes.Count; ++i)
            {
                // skip flag data types since summary stats are not needed for them
                if (dataTypes[i] >= (ulong)ResultsBeamsForepolesPilesMetaData.BFP_DATA_TYPES.TOTAL_BEAM_AND_INTERFACE_TYPES)
                    continue;
                if (this.ComputeMinMaxValue(dataTypes[i]))
                    this._dataTypesRead.Add(dataTypes[i]);
            }
        }

        /// <summary>
        /// Each loop covers exactly one value (from X up to X + 1, exclusive). Beam elements get
        /// TOTAL_BEAM_NONCOMPUTED_TYPES first, then interface elements get
        /// INTERFACE_NONCOMPUTED_TYPES_FLAG.
        /// </summary>
        private void computeAllNonReadDataTypes()
        {
            for (ulong val = (ulong)ResultsBeamsForepolesPilesMetaData.BFP_DATA_TYPES.TOTAL_BEAM_NONCOMPUTED_TYPES; val < (ulong)ResultsBeamsForepolesPilesMetaData.BFP_DATA_TYPES.TOTAL_BEAM_NONCOMPUTED_TYPES + 1; ++val)
                this.computeNonReadDataType((ResultsBeamsForepolesPilesMetaData.BFP_DATA_TYPES)val);
            for (ulong val = (ulong)ResultsBeamsForepolesPilesMetaData.BFP_DATA_TYPES.INTERFACE_NONCOMPUTED_TYPES_FLAG; val < (ulong)ResultsBeamsForepolesPilesMetaData.BFP_DATA_TYPES.INTERFACE_NONCOMPUTED_TYPES_FLAG + 1; ++val)
                this.computeNonReadDataType((ResultsBeamsForepolesPilesMetaData.BFP_DATA_TYPES)val);
        }

        /// <summary>
        /// Types at or above TOTAL_BEAM_ONLY_TYPES are handled as interface types and all others as
        /// beam element types. Each seeded element gets a new tuple holding the derived value at
        /// its first node, its last node and, when present, its midside node.
        /// </summary>
        private void computeNonReadDataType(ResultsBeamsForepolesPilesMetaData.BFP_DATA_TYPES dataType)
        {
            if (dataType >= ResultsBeamsForepolesPilesMetaData.BFP_DATA_TYPES.TOTAL_BEAM_ONLY_TYPES)
            {
                int index = (int)dataType - (int)ResultsBeamsForepolesPilesMetaData.BFP_DATA_TYPES.TOTAL_BEAM_ONLY_TYPES;
                // The keys are copied first, so the loop can overwrite entries without enumerating
                // the dictionary it is changing.
                HashSet<int> resultKeys = new HashSet<int>(this._interfaceElementResults[index].Keys);
                foreach (int key in resultKeys)
                {
                    double result1 = double.MaxValue;
                    double result2 = double.MaxValue;
                    ResultsBeamsForepolesPilesMetaData.BFPSectionElement curBFPSectionElement = this.BeamsForepolesPilesResultsMetaData.getBFPSectionInterfaceElementFromInterfaceElementID(key);
                    ResultsBeamsForepolesPilesMetaData.BFPSectionElement.NodeIDsForStage nodeIDsForStage = curBFPSectionElement.nodeStaging.getNodeIDsForStage(this.OtherMaterialResults.Cache.Project, this.OtherMaterialResults.CurrentStage);
                    double result0 = this.getComputedDataTypeValue(dataType, curBFPSectionElement, ResultsBeamsForepolesPilesMetaData.BFPSectionElementNodeType.FIRST, nodeIDsForStage.nodeIDs.Item1);
                    // A node ID of -1 marks an absent node, whose item stays double.MaxValue. For
                    // interface elements this check also covers the last node, while beam elements
                    // always compute the last node.
                    if (nodeIDsForStage.nodeIDs.Item2 != -1)
                        result1 = this.getComputedDataTypeValue(dataType, curBFPSectionElement, ResultsBeamsForepolesPilesMetaData.BFPSectionElementNodeType.LAST, nodeIDsForStage.nodeIDs.Item2);
                    if (nodeIDsForStage.nodeIDs.Item3 != -1)
                        result2 = this.getComputedDataTypeValue(dataType, curBFPSectionElement, ResultsBeamsForepolesPilesMetaData.BFPSectionElementNodeType.MIDSIDE, nodeIDsForStage.nodeIDs.Item3);

                    Tuple<double, double, double> resultsTuple = Tuple.Create(result0, result1, result2);
                    this._interfaceElementResults[index][key] = resultsTuple;
                }
            }
            else
            {
                int index = (int)dataType - (int)ResultsBeamsForepolesPilesMetaData.BFP_DATA_TYPES.TOTAL_BEAM_NODE_TYPES;
                HashSet<int> resultKeys = new HashSet<int>(this._elementResults[index].Keys);
                foreach (int key in resultKeys)
                {
                    double result1 = double.MaxValue;
                    double result2 = double.MaxValue;
                    ResultsBeamsForepolesPilesMetaData.BFPSectionElement curBFPSectionElement = this.BeamsForepolesPilesResultsMetaData.getBFPSectionElementFromElementID(key);
                    ResultsBeamsForepolesPilesMetaData.BFPSectionElement.NodeIDsForStage nodeIDsForStage = curBFPSectionElement.nodeStaging.getNodeIDsForStage(this.OtherMaterialResults.Cache.Project, this.OtherMaterialResults.CurrentStage);
                    double result0 = this.getComputedDataTypeValue(dataType, curBFPSectionElement, ResultsBeamsForepolesPilesMetaData.BFPSectionElementNodeType.FIRST, nodeIDsForStage.nodeIDs.Item1);
                    result1 = this.getComputedDataTypeValue(dataType, curBFPSectionElement, ResultsBeamsForepolesPilesMetaData.BFPSectionElementNodeType.LAST, nodeIDsForStage.nodeIDs.Item2);
                    if (nodeIDsForStage.nodeIDs.Item3 != -1)
                        result2 = this.getComputedDataTypeValue(dataType, curBFPSectionElement, ResultsBeamsForepolesPilesMetaData.BFPSectionElementNodeType.MIDSIDE, nodeIDsForStage.nodeIDs.Item3);

                    Tuple<double, double, double> resultsTuple = Tuple.Create(result0, result1, result2);
                    this._elementResults[index][key] = resultsTuple;
                }
            }
        }

        /// <summary>
        /// For TOTAL_BEAM_NONCOMPUTED_TYPES, returns the length of the node's
        /// BEAM_DISPLACEMENT_X/Y/Z vector obtained through getBFPValue. A node without its own
        /// displacement therefore uses the solid results. Every other type not handled by a case
        /// returns double.MaxValue. The nodeID argument is not read.
        /// </summary>
        private double getComputedDataTypeValue(ResultsBeamsForepolesPilesMetaData.BFP_DATA_TYPES dataType, ResultsBeamsForepolesPilesMetaData.BFPSectionElement bfpElement, ResultsBeamsForepolesPilesMetaData.BFPSectionElementNodeType nodeType, int nodeID)
        {
            double value = double.MaxValue;
            switch (dataType)
            {
                case ResultsBeamsForepolesPilesMetaData.BFP_DATA_TYPES.TOTAL_BEAM_NONCOMPUTED_TYPES:
                    Vector3D forces = new Vector3D(this.getBFPValue((ulong)ResultsBeamsForepolesPilesMetaData.BFP_DATA_TYPES.BEAM_DISPLACEMENT_X, bfpElement, nodeType),
                        this.getBFPValue((ulong)ResultsBeamsForepolesPilesMetaData.BFP_DATA_TYPES.BEAM_DISPLACEMENT_Y, bfpElement, nodeType),
                        this.getBFPValue((ulong)ResultsBeamsForepolesPilesMetaData.BFP_DATA_TYPES.BEAM_DISPLACEMENT_Z, bfpElement, nodeType));
                    // If any component is missing the result stays missing. Otherwise it is
                    // sqrt(x² + y² + z²): for example, components (3, 4, 0) give 5.
                    if (forces.X != double.MaxValue && forces.Y != double.MaxValue && forces.Z != double.MaxValue)
                        value = forces.Length;
                    break;
                case ResultsBeamsForepolesPilesMetaData.BFP_DATA_TYPES.INTERFACE_NONCOMPUTED_TYPES_FLAG:
                    // The magnitude of the rock displacements X, Y and Z at the interface. It uses
                    // the same sentinel rule as above.
                    Vector3D pores = new Vector3D(this.getBFPValue((ulong)ResultsBeamsForepolesPilesMetaData.BFP_DATA_TYPES.INTERFACE_ROCK_DISP_X, bfpElement, nodeType),
                        this.getBFPValue((ulong)ResultsBeamsForepolesPilesMetaData.BFP_DATA_TYPES.INTERFACE_ROCK_DISP_Y, bfpElement, nodeType),
                        this.getBFPValue((ulong)ResultsBeamsForepolesPilesMetaData.BFP_DATA_TYPES.INTERFACE_ROCK_DISP_Z, bfpElement, nodeType));
                    if (pores.X != double.MaxValue && pores.Y != double.MaxValue && pores.Z != double.MaxValue)
                        value = pores.Length;
                    break;
            }
            return value;
        }

        /// <summary>
        /// Recomputes the statistics entry for one type. It resets the entry, sets max to
        /// double.MinValue, then gathers every value not at plus or minus double.MaxValue. The
        /// entry must already exist in _summaryStats, which the constructor ensures for each listed
        /// type.
        /// </summary>
        bool ComputeMinMaxValue(ulong dataType)
        {
            SummaryStatistics dataTypeStats;
            _summaryStats.TryGetValue(dataType, out dataTypeStats);
            dataTypeStats.Reset();
            dataTypeStats.max = double.MinValue;

            // Get range for each data type
            LORRAVIA.NumericalDataSet dataSet = new LORRAVIA.NumericalDataSet();

            if (dataType < (ulong)ResultsBeamsForepolesPilesMetaData.BFP_DATA_TYPES.TOTAL_BEAM_NODE_TYPES)
            {
                Func<Vector3D, double> displacementFunc = null;
                ResultsBeamsForepolesPilesMetaData.BFP_DATA_TYPES bfpType = (ResultsBeamsForepolesPilesMetaData.BFP_DATA_TYPES)dataType;
                switch (bfpType)
                {
                    case ResultsBeamsForepolesPilesMetaData.BFP_DATA_TYPES.BEAM_DISPLACEMENT_X:
                        displacementFunc = new Func<Vector3D, double>((Vector3D disp) => { return disp.X; });
                        break;
                    case ResultsBeamsForepolesPilesMetaData.BFP_DATA_TYPES.BEAM_DISPLACEMENT_Y:
                        displacementFunc = new Func<Vector3D, double>((Vector3D disp) => { return disp.Y; });
                        break;
                    case ResultsBeamsForepolesPilesMetaData.BFP_DATA_TYPES.BEAM_DISPLACEMENT_Z:
                        displacementFunc = new Func<Vector3D, double>((Vector3D disp) => { return disp.Z; });
                        break;
                }

                // The BFP type is mapped to the solid data type used for nodes whose displacement
                // is null.
                ResultsSolidsMetaData.SOLID_DATA_TYPES solidNodeDataType = ResultsBeamsForepolesPilesMetaData.getSolidNodeDataType(bfpType);

                // The data set is sized for one value per BFP node. Missing values are simply not
                // added, so num_data can be smaller.
                dataSet.initialize_data(this._nodeResults.Count);
                foreach (KeyValuePair<int, Vector3D> nodePair in this._nodeResults)
                {
                    double value = double.MaxValue;
                    if (nodePair.Value == null)
                    {
                        value = this.OtherMaterialResults.Solids.getNodalValue((ulong)nodePair.Key - 1, (ulong)solidNodeDataType, null, null);
                    }
                    else
                    {
                        value = displacementFunc(nodePair.Value);
                    }
                    if (Math.Abs(value) != double.MaxValue)
                        dataSet.data_point = value;
                }
                
            }
            else if (dataType < (ulong)ResultsBeamsForepolesPilesMetaData.BFP_DATA_TYPES.TOTAL_BEAM_ONLY_TYPES)
            {
                // there are 3 data values at each node
                ulong elemDataType = dataType - (ulong)ResultsBeamsForepolesPilesMetaData.BFP_DATA_TYPES.TOTAL_BEAM_NODE_TYPES;
                // The data set is sized for three values per element, one per node slot. Values at
                // plus or minus double.MaxValue, including unused midside slots, are left out.
                dataSet.initialize_data(3 * this._elementResults[elemDataType].Count);
                foreach (KeyValuePair<int, System.Tuple<double, double, double>> elemPair in this._elementResults[elemDataType])
                {
                    double thisValue1 = elemPair.Value.Item1;
                    if (Math.Abs(thisValue1) != double.MaxValue)
                        dataSet.data_point = thisValue1;
                    double thisValue2 = elemPair.Value.Item2;
                    if (Math.Abs(thisValue2) != double.MaxValue)
                        dataSet.data_point = thisValue2;
                    double thisValue3 = elemPair.Value.Item3;
                    if (Math.Abs(thisValue3) != double.MaxValue)
                        dataSet.data_point = thisValue3;
                }
            }
            else if (dataType < (ulong)ResultsBeamsForepolesPilesMetaData.BFP_DATA_TYPES.TOTAL_BEAM_AND_INTERFACE_TYPES)
            {
                // there are 3 data values at each node
                ulong intElemDataType = dataType - (ulong)ResultsBeamsForepolesPilesMetaData.BFP_DATA_TYPES.TOTAL_BEAM_ONLY_TYPES;
                // Interface values are gathered the same way as element values, three slots per
                // interface element.
                dataSet.initialize_data(3 * this._interfaceElementResults[intElemDataType].Count);
                foreach (KeyValuePair<int, System.Tuple<double, double, double>> elemPair in this._interfaceElementResults[intElemDataType])
                {
                    double thisValue1 = elemPair.Value.Item1;
                    if (Math.Abs(thisValue1) != double.MaxValue)
                        dataSet.data_point = thisValue1;
                    double thisValue2 = elemPair.Value.Item2;
                    if (Math.Abs(thisValue2) != double.MaxValue)
                        dataSet.data_point = thisValue2;
                    double thisValue3 = elemPair.Value.Item3;
                    if (Math.Abs(thisValue3) != double.MaxValue)
                        dataSet.data_point = thisValue3;
                }
            }

            // Get stats
            if (0 < dataSet.num_data)
            {
                // Statistics are copied only when at least one value was gathered. With no data
                // the entry keeps its reset state, with max at double.MinValue, which
                // getDataTypeNRMSD handles through its zero-range and no-data branches.
                dataTypeStats.mean = dataSet.mean;
                dataTypeStats.stdv = dataSet.std_dev;
                dataTypeStats.min = dataSet.min;
                dataTypeStats.max = dataSet.max;
                dataTypeStats.num_data = dataSet.num_data;
                dataSet.copy_data_to(ref dataTypeStats.data);
            }
            return true;
        }

        /// <summary>
        /// Resolves the node at the requested position for the current stage and returns its
        /// displacement. A stored vector is returned as the same instance, so changing it changes
        /// the stored result. A null entry is replaced by a new vector built from the solid
        /// results, which is not stored. Returns null with nodeID -1 when the stage has no node
        /// list or the position is unmatched. Returns null with nodeID set when the node is not
        /// among the stored BFP nodes.
        /// </summary>
        public Vector3D getBFPDisplacement(ResultsBeamsForepolesPilesMetaData.BFPSectionElement bfpElement, ResultsBeamsForepolesPilesMetaData.BFPSectionElementNodeType nodeType, out int nodeID)
        {
            Vector3D disp = null;
            nodeID = -1;
            ResultsBeamsForepolesPilesMetaData.BFPSectionElement.NodeIDsForStage nodeIDsForStage = bfpElement.nodeStaging.getNodeIDsForStage(this.OtherMaterialResults.Cache.Project, this.OtherMaterialResults.CurrentStage);
            if (nodeIDsForStage != null)
            {
                switch (nodeType)
                {
                    case ResultsBeamsForepolesPilesMetaData.BFPSectionElementNodeType.FIRST:
                        nodeID = nodeIDsForStage.nodeIDs.Item1;
                        break;
                    case ResultsBeamsForepolesPilesMetaData.BFPSectionElementNodeType.LAST:
                        nodeID = nodeIDsForStage.nodeIDs.Item2;
                        break;
                    case ResultsBeamsForepolesPilesMetaData.BFPSectionElementNodeType.MIDSIDE:
                        nodeID = nodeIDsForStage.nodeIDs.Item3;
                        break;
                    default:
                        break;
                }
            }
            if (nodeID != -1)
            {
                // The solid results are indexed from zero, hence nodeID - 1. Each component's BFP
                // type is mapped to its solid data type before the query.
                if (this._nodeResults != null && this._nodeResults.TryGetValue(nodeID, out disp) && disp == null)
                {
                    disp = new Vector3D();
                    ResultsSolidsMetaData.SOLID_DATA_TYPES xNodeDataType = ResultsBeamsForepolesPilesMetaData.getSolidNodeDataType(ResultsBeamsForepolesPilesMetaData.BFP_DATA_TYPES.BEAM_DISPLACEMENT_X);
                    disp.X = this.OtherMaterialResults.Solids.getNodalValue((ulong)nodeID - 1, (ulong)xNodeDataType, null, null);
                    ResultsSolidsMetaData.SOLID_DATA_TYPES yNodeDataType = ResultsBeamsForepolesPilesMetaData.getSolidNodeDataType(ResultsBeamsForepolesPilesMetaData.BFP_DATA_TYPES.BEAM_DISPLACEMENT_Y);
                    disp.Y = this.OtherMaterialResults.Solids.getNodalValue((ulong)nodeID - 1, (ulong)yNodeDataType, null, null);
                    ResultsSolidsMetaData.SOLID_DATA_TYPES zNodeDataType = ResultsBeamsForepolesPilesMetaData.getSolidNodeDataType(ResultsBeamsForepolesPilesMetaData.BFP_DATA_TYPES.BEAM_DISPLACEMENT_Z);
                    disp.Z = this.OtherMaterialResults.Solids.getNodalValue((ulong)nodeID - 1, (ulong)zNodeDataType, null, null);
                }
            }
            return disp;
        }

        /// <summary>
        /// Returns one data type's value at the first, last or midside position of bfpElement. The
        /// result is double.MaxValue if the type's store is not yet built, the element or node is
        /// unknown, or the type lies beyond the interface range. Node types go through
        /// getBFPDisplacement, while element and interface types index the tuple by
        /// elementID.Item4. A supplied displacement vector is filled with the node's displacement,
        /// or with double.MaxValue in all three components.
        /// </summary>
        public double getBFPValue(ulong dataType, ResultsBeamsForepolesPilesMetaData.BFPSectionElement bfpElement, ResultsBeamsForepolesPilesMetaData.BFPSectionElementNodeType nodeType, Vector3D displacement = null)
        {
            double value = double.MaxValue;
            Vector3D disp = null;
            if (dataType < (ulong)ResultsBeamsForepolesPilesMetaData.BFP_DATA_TYPES.TOTAL_BEAM_NODE_TYPES)
            {
                if (this._nodeResults != null)
                {
                    int nodeID = -1;
                    disp = this.getBFPDisplacement(bfpElement, nodeType, out nodeID);
                    if (nodeID != -1 && disp != null)
                    {
                        switch ((ResultsBeamsForepolesPilesMetaData.BFP_DATA_TYPES)dataType)
                        {
                            case ResultsBeamsForepolesPilesMetaData.BFP_DATA_TYPES.BEAM_DISPLACEMENT_X:
                                value = disp.X;
                                break;
                            case ResultsBeamsForepolesPilesMetaData.BFP_DATA_TYPES.BEAM_DISPLACEMENT_Y:
                                value = disp.Y;
                                break;
                            case ResultsBeamsForepolesPilesMetaData.BFP_DATA_TYPES.BEAM_DISPLACEMENT_Z:
                                value = disp.Z;
                                break;
                        }
                    }
                }
            }
            else if (dataType < (ulong)ResultsBeamsForepolesPilesMetaData.BFP_DATA_TYPES.TOTAL_BEAM_ONLY_TYPES)
            {
                if (this._elementResults != null)
                {
                    ulong index = dataType - (ulong)ResultsBeamsForepolesPilesMetaData.BFP_DATA_TYPES.TOTAL_BEAM_NODE_TYPES;
                    if (this._elementResults[index].ContainsKey(bfpElement.elementID.Item4))
                    {
                        switch (nodeType)
                        {
                            case ResultsBeamsForepolesPilesMetaData.BFPSectionElementNodeType.FIRST:
                                value = this._elementResults[index][bfpElement.elementID.Item4].Item1;
                                break;
                            case ResultsBeamsForepolesPilesMetaData.BFPSectionElementNodeType.LAST:
                                value = this._elementResults[index][bfpElement.elementID.Item4].Item2;
                                break;
                            case ResultsBeamsForepolesPilesMetaData.BFPSectionElementNodeType.MIDSIDE:
                                value = this._elementResults[index][bfpElement.elementID.Item4].Item3;
                                break;
                        }
                    }
                }
            }
            else if(dataType < (ulong)ResultsBeamsForepolesPilesMetaData.BFP_DATA_TYPES.TOTAL_BEAM_AND_INTERFACE_TYPES)
            {
                // An elementID.Item4 of -1 skips the interface lookup and leaves the value at
                // double.MaxValue.
                if (this._interfaceElementResults != null && bfpElement.elementID.Item4 != -1)
                {
                    ulong index = dataType - (ulong)ResultsBeamsForepolesPilesMetaData.BFP_DATA_TYPES.TOTAL_BEAM_ONLY_TYPES;
                    if (this._interfaceElementResults[index].ContainsKey(bfpElement.elementID.Item4))
                    {
                        switch (nodeType)
                        {
                            case ResultsBeamsForepolesPilesMetaData.BFPSectionElementNodeType.FIRST:
                                value = this._interfaceElementResults[index][bfpElement.elementID.Item4].Item1;
                                break;
                            case ResultsBeamsForepolesPilesMetaData.BFPSectionElementNodeType.LAST:
                                value = this._interfaceElementResults[index][bfpElement.elementID.Item4].Item2;
                                break;
                            case ResultsBeamsForepolesPilesMetaData.BFPSectionElementNodeType.MIDSIDE:
                                value = this._interfaceElementResults[index][bfpElement.elementID.Item4].Item3;
                                break;
                        }
                    }
                }
            }
            
            // Get the displacement as well
            if (displacement != null)
            {
                // A displacement already fetched for a node data type is reused instead of
                // resolving the node a second time.
                if (disp == null)
                {
                    int nodeID = -1;
                    disp = this.getBFPDisplacement(bfpElement, nodeType, out nodeID);
                }
                if (disp == null)
                {
                    displacement.X = double.MaxValue;
                    displacement.Y = double.MaxValue;
                    displacement.Z = double.MaxValue;
                }
                else
                {
                    // The components are copied into the caller's vector, so later changes to that
                    // vector do not touch the stored displacement.
                    displacement.X = disp.X;
                    displacement.Y = disp.Y;
                    displacement.Z = disp.Z;
                }
            }
            return value;
        }
    }
}
