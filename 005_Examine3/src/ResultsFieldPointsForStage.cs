/*
 * Loads one stage's field point results from a space-separated text file into per-node result
 * objects, then derives material values, user-defined values and per-data-type value sets from
 * them. readResults drives the path: it parses a labelled header and then the data rows into
 * _fieldPointResults, assigns materials, post-processes each result, computes user data and
 * finally fills DataTypeNumericalDataSets. PostProcessNodalResults is called separately to group
 * results by user object ID, folding duplicate field points into their originals by averaging. The
 * ResultsForStage given to the constructor supplies the cache, stage and project that every step
 * reads. FieldPointNodalResult is the per-node record: it maps file column labels to data types
 * and answers stress and material queries.
 */
using System.Collections.Generic;
using System.Globalization;
using Alphaleonis.Win32.Filesystem;
using System.Linq;
using LORRAVIA;
using System;

namespace Examine3
{
    /// <summary>
    /// Holds the results of one stage; the header column map, the node results and the data sets
    /// persist between calls, so user data and the strength factor can be recomputed without
    /// reading the file again.
    /// </summary>
    public class ResultsFieldPointsForStage
    {
        /// <summary>
        /// Source of the cache, current stage and project used for the file name, materials,
        /// metadata and user data.
        /// </summary>
        public ResultsForStage OtherMaterialResults { get; private set; }
        /// <summary>
        /// Both flags are set together, only by a successful readResults, and nothing here clears
        /// them again.
        /// </summary>
        public bool FileRead { get; private set; }
        public bool FieldPointFileRead { get; private set; }

        /// <summary>
        /// One value set per data type, holding the non-NaN values of every node for that type;
        /// refilled by ComputeMinMaxValue.
        /// </summary>
        public Dictionary<ulong, NumericalDataSet> DataTypeNumericalDataSets;

        /// <summary>
        /// Column kinds in header order, so entry i describes token i of every data row; null until
        /// a Results Order header line is read.
        /// </summary>
        List<FIELD_POINT_FILE_CONTENTS> _contentTypeMap;

        /// <summary>
        /// Each node's zero-based index paired with its result, in file row order.
        /// </summary>
        List<Tuple<int, FieldPointNodalResult>> _fieldPointResults;
        /// <summary>
        /// The inner keys are offsets from the start of the user object's node range, not file
        /// indices; null until PostProcessNodalResults runs.
        /// </summary>
        public Dictionary<string, Dictionary<int, FieldPointNodalResult>> FieldPointResultMap;      // mapping from field point user object ID to node ID (starting from 0) to stress result

        /// <summary>
        /// Both metadata properties go through the cache on every access, so they reflect whatever
        /// the cache holds at that moment.
        /// </summary>
        public ResultsFieldPointsMetaData FieldPointResultsMetaData { get { return OtherMaterialResults.Cache.FieldPointsResultsMetaData; } }
        public ResultsSolidsMetaData SolidsResultsMetaData { get { return OtherMaterialResults.Cache.SolidsResultsMetaData; } }

        /// <summary>
        /// Pre-creates an empty data set for each solid data type the metadata knows, so lookups by
        /// type succeed before any file is read; ComputeMinMaxValue adds any type missing here,
        /// such as user data added later.
        /// </summary>
        public ResultsFieldPointsForStage(ResultsForStage otherMaterialResults)
        {
            OtherMaterialResults = otherMaterialResults;
            FileRead = false;
            FieldPointFileRead = false;

            List<ulong> dataTypes = SolidsResultsMetaData.getAllSolidDataTypes();

            DataTypeNumericalDataSets = new Dictionary<ulong, NumericalDataSet>(dataTypes.Count);
            foreach (ulong dataType in dataTypes)
            {
                DataTypeNumericalDataSets.Add(dataType, new NumericalDataSet());
            }
        }

        #region reading results files

        /// <summary>
        /// Returns false and leaves both flags false when the file is missing or fails to parse. On
        /// success the flags are set before ComputeAllMinMaxValues, because ComputeMinMaxValue
        /// fills a data set only when FieldPointFileRead is true.
        /// </summary>
        public bool readResults(bool automating)
        {
            bool fieldPointResultsRead = readFieldPointResults(automating);
            if (fieldPointResultsRead)
            {
                FileRead = true;
                FieldPointFileRead = true;
                ComputeAllMinMaxValues();
            }
            return FileRead;
        }
        #region nodal results

        /// <summary>
        /// Reads the stage's field point file in two phases: header lines of label/value pairs
        /// until the Field Point Results marker, then one data row per node until a row whose token
        /// count doesn't fit. Returns false for a missing or empty file, a header that runs off the
        /// end, a version that won't parse, no column map, no ID column, or a row whose ID isn't an
        /// integer; rows parsed before such a row stay in _fieldPointResults.
        /// </summary>
        private bool readFieldPointResults(bool automating)
        {
            // The file name is derived from the cache's base file name, the current stage and the
            // project.
            string fullFileResult = ResultsFieldPointsMetaData.getResultsFieldPointsFilename(OtherMaterialResults.Cache.BaseFileName, OtherMaterialResults.CurrentStage, OtherMaterialResults.Cache.Project);
            double version = 0.0;
            bool looking = true;
            int lineCounter = -1;
            if (!File.Exists(fullFileResult))
            {
                return false;
            }
            // The whole file is loaded at once; a file with no lines fails immediately.
            string[] allLines = File.ReadAllLines(fullFileResult);
            if (allLines.Length < 1)
                return false;
            // Blank, space, tab and line-break labels are skipped; an unrecognised label ends the
            // header scan just as the Field Point Results marker does, and data parsing begins on
            // the line after whichever line ended it.
            while (looking)
            {
                lineCounter++;
                if (lineCounter >= allLines.Count())
                    return false;
                string label;
                string value;
                Results.ParseHeaderLabelValueFromLine(allLines[lineCounter], out label, out value);
                switch (label)
                {
                    case "Examine3 Results Version":
                        // The version accepts a decimal point and thousands separators independent
                        // of the machine's culture.
                        if (!double.TryParse(value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out version))
                            return false;
                        break;
                    case "Results Order":
                        // Builds _contentTypeMap, the column order, by passing each label of this
                        // header value through GetFileContentTypeFromFileLabel.
                        Results.InitializeResultMapFromHeaderLine(value, out _contentTypeMap, FieldPointNodalResult.GetFileContentTypeFromFileLabel);
                        break;
                    case "Field Point Results":
                        looking = false;
                        break;
                    case "":
                        break;
                    case Results.newLine:
                        break;
                    case Results.returnCarraige:
                        break;
                    case Results.tab:
                        break;
                    case " ":
                        break;
                    default:
                        //unable to process header results
                        looking = false;
                        break;
                }

            }
            //read field point results
            lineCounter++;
            _fieldPointResults = new List<Tuple<int, FieldPointNodalResult>>();
            bool parsing = true;
            if (_contentTypeMap == null)
                return false;
            // The ID column's position is needed to key each row to a node, so reading fails when
            // the header lists no ID column.
            int nodeIDIndex = _contentTypeMap.IndexOf(FIELD_POINT_FILE_CONTENTS.NODE_ID);
            if (nodeIDIndex < 0)
                return false;
            while (parsing)
            {
                if (lineCounter >= allLines.Count())
                    break;
                // Rows are split on single spaces, so two adjacent spaces produce an empty token
                // and change the count.
                string[] line = allLines[lineCounter++].Split(' ');
                // A row is accepted when it has exactly one token more than there are columns, as
                // a trailing space gives: with columns ID X Y, the row "3 1.0 2.0 " splits into
                // four tokens. The first row that doesn't fit ends the data section.
                if (line.Length - 1 == _contentTypeMap.Count)
                {
                    //decipher results
                    int nodeID;
                    if (!int.TryParse(line[nodeIDIndex], out nodeID))
                        return false;
                    nodeID--;                       // node ID is one based, array is zero based
                    // Each result is created with the project's result settings; every column, ID
                    // included, goes to SetResultValueFromFileLabel, which ignores the columns
                    // that carry no value.
                    FieldPointNodalResult result = new FieldPointNodalResult(OtherMaterialResults.Cache.Project.ResultsToUse);
                    for (int i = 0; i < _contentTypeMap.Count; i++)
                        result.SetResultValueFromFileLabel(_contentTypeMap[i], line[i]);
                    _fieldPointResults.Add(new Tuple<int, FieldPointNodalResult>(nodeID, result));
                }
                else
                {
                    parsing = false;
                }
            }

            // Materials are attached before PostProcessResults runs on each node, and user data is
            // computed after both, so user expressions read values after materials and
            // post-processing are applied.
            AssignMaterialDataToResults();
            foreach (Tuple<int, FieldPointNodalResult> resultTuplet in _fieldPointResults)
            {
                resultTuplet.Item2.PostProcessResults();
            }

            // Every user data type registered in Results.userDataDetails is evaluated for all
            // nodes here, while the data sets are filled afterwards by readResults.
            foreach (var dataTypeNameKVP in Results.userDataDetails.UserDataIDToName)
                ComputeFieldPointUserData(dataTypeNameKVP.Key, dataTypeNameKVP.Value);

            return true;
        }

        /// <summary>
        /// take the read in results and assign the proper material for each node
        /// </summary>
        public void AssignMaterialDataToResults()
        {
            // Does nothing unless the cache exists, reports field point material data for the
            // current stage, and results have been read. Material data is indexed by the
            // zero-based node index stored in each tuple, so that collection has to cover every
            // index that appears in the file.
            if (OtherMaterialResults?.Cache != null && OtherMaterialResults.Cache.GetFieldPointMaterialData(OtherMaterialResults.CurrentStage) && _fieldPointResults != null)
            {
                foreach (Tuple<int, FieldPointNodalResult> resultTuplet in _fieldPointResults)
                {
                    var materialData = OtherMaterialResults.Cache.FieldPointsToMaterialData[resultTuplet.Item1];
                    resultTuplet.Item2.SetNewMaterial(materialData);
                }
            }
        }


        /// <summary>
        /// goes through the node results look up object IDs to nodes and associates the nodal results to the object ID nodes
        /// </summary>
        public void PostProcessNodalResults(Dictionary<string, Tuple<int, int>> fieldPointUIDToNodeStartEnd, Dictionary<int, int> duplicateFieldPointToOriginal, int lastRealFieldPoint)
        {
            // Rebuilds FieldPointResultMap from scratch on each call. fieldPointUIDToNodeStartEnd
            // gives each user object an inclusive range of zero-based node indices; indices up to
            // lastRealFieldPoint are real nodes and higher ones are duplicates that
            // duplicateFieldPointToOriginal maps back to a real index. Duplicate indices missing
            // from that map are dropped.
            FieldPointResultMap = new Dictionary<string, Dictionary<int, FieldPointNodalResult>>();

            if (_fieldPointResults != null)
            {
                // Groups duplicate results by the original index they stand for, so all duplicates
                // of one node are merged in a single pass below.
                Dictionary<int, List<FieldPointNodalResult>> fieldPointDuplicateToOriginalMapTemp = new Dictionary<int, List<FieldPointNodalResult>>();
                foreach (Tuple<int, FieldPointNodalResult> resultTuplet in _fieldPointResults)
                {
                    //relevant nodes first
                    if (resultTuplet.Item1 <= lastRealFieldPoint)
                    {
                        //assign node id and associated user object
                        foreach (var uidStartEndKVP in fieldPointUIDToNodeStartEnd)
                        {
                            // A node is stored under every object whose inclusive range holds it,
                            // keyed by its offset from the range start: range (10, 14) and node 12
                            // give key 2.
                            if (resultTuplet.Item1 >= uidStartEndKVP.Value.Item1 && resultTuplet.Item1 <= uidStartEndKVP.Value.Item2)
                            {
                                //found result, store in dictionary
                                if (!FieldPointResultMap.ContainsKey(uidStartEndKVP.Key))
                                    FieldPointResultMap[uidStartEndKVP.Key] = new Dictionary<int, FieldPointNodalResult>();
                                FieldPointResultMap[uidStartEndKVP.Key][resultTuplet.Item1 - uidStartEndKVP.Value.Item1] = resultTuplet.Item2;
                            }
                        }
                    }
                    else if (duplicateFieldPointToOriginal.ContainsKey(resultTuplet.Item1))
                    {
                        //there is a corresponding original node for this duplicate node
                        int originalNodeIndex = duplicateFieldPointToOriginal[resultTuplet.Item1];
                        if (!fieldPointDuplicateToOriginalMapTemp.ContainsKey(originalNodeIndex))
                            fieldPointDuplicateToOriginalMapTemp[originalNodeIndex] = new List<FieldPointNodalResult>();
                        fieldPointDuplicateToOriginalMapTemp[originalNodeIndex].Add(resultTuplet.Item2);
                    }
                }

                //now go through duplicates and add missing entries for those duplicated
                foreach (var keyValue in fieldPointDuplicateToOriginalMapTemp)
                {
                    if (keyValue.Value.Count != 0)      //skip empty lists
                    {
                        //assign node id and associated user object
                        foreach (var uidStartEndKVP in fieldPointUIDToNodeStartEnd)
                        {
                            // The original's offset is found the same way as for real nodes, so a
                            // duplicate lands under the same key as the node it copies.
                            if (keyValue.Key >= uidStartEndKVP.Value.Item1 && keyValue.Key <= uidStartEndKVP.Value.Item2)
                            {
                                //found result, store in dictionary
                                if (!FieldPointResultMap.ContainsKey(uidStartEndKVP.Key))
                                    FieldPointResultMap[uidStartEndKVP.Key] = new Dictionary<int, FieldPointNodalResult>();
                                int fieldPointID = keyValue.Key - uidStartEndKVP.Value.Item1;
                                // If the original node had no result of its own, the first
                                // duplicate takes its place and is removed from the list so it
                                // isn't counted twice. The list is changed in place, so any later
                                // range holding the same original sees only what remains.
                                if (!FieldPointResultMap[uidStartEndKVP.Key].ContainsKey(fieldPointID))
                                {
                                    //copy first result into the array
                                    FieldPointResultMap[uidStartEndKVP.Key][fieldPointID] = keyValue.Value[0];
                                    keyValue.Value.RemoveAt(0);
                                }
                                //combine duplicate results, delete the rest 
                                if (keyValue.Value.Count != 0)
                                {
                                    // The remaining duplicates are averaged into the stored
                                    // result: a stored 10 with duplicates 20 and 30 becomes 20.
                                    FieldPointResultMap[uidStartEndKVP.Key][fieldPointID].CombineDuplicateResults(keyValue.Value);
                                }
                            }
                        }
                    }
                }

            }

        }
        #endregion nodal results
        #region max min values

        /// <summary>
        /// assumes readResults has already been called to get the data, data doesn't get set any other times
        /// this gets done so that you can change the material of a solid and still have the minmax update properly
        /// </summary>
        void ComputeAllMinMaxValues()
        {
            // Walks the same type list the constructor used, so every pre-created set is
            // refreshed.
            List<ulong> dataTypes = SolidsResultsMetaData.getAllSolidDataTypes();
            foreach (ulong dataType in dataTypes)
            {
                ComputeMinMaxValue(dataType);
            }
        }
        /// <summary>
        /// Refills the data set for one type and returns true only when the field point file has
        /// been read; otherwise the set is left empty. A set is created and stored first if the
        /// type has none yet.
        /// </summary>
        bool ComputeMinMaxValue(ulong dataType)
        {
            bool readValue = false;
            NumericalDataSet ds;
            if (!DataTypeNumericalDataSets.TryGetValue(dataType, out ds))
            {
                ds = new NumericalDataSet();
                DataTypeNumericalDataSets.Add(dataType, ds);
            }
            // Clearing first means an unread file leaves an empty set rather than values from an
            // earlier fill.
            ds.clear_data();
            if (FieldPointFileRead)
            {
                // Values below the enum's member count are treated as standard types; anything at
                // or above it is a user data ID.
                if ((int)dataType < EnumUtil<SOLID_DATA_TYPES>.Count)          //datatype is a standard one defined by enum
                {
                    // Standard types are gathered only when the metadata marks them as node data,
                    // so other standard types keep an empty set.
                    if (ResultsFieldPointsMetaData.IsFieldPointTypeANodeDataType(dataType) && _fieldPointResults != null)
                    {
                        List<double> dataPoints = new List<double>(_fieldPointResults.Count);
                        foreach (Tuple<int, FieldPointNodalResult> resultTuplet in _fieldPointResults)
                        {
                            dataPoints.Add((double)resultTuplet.Item2.GetResult((SOLID_DATA_TYPES)dataType));
                        }

                        // initialize_data receives the full node count, including nodes whose
                        // value is NaN and is skipped below.
                        ds.initialize_data(dataPoints.Count);

                        foreach (double value in dataPoints)
                        {
                            // Only non-NaN values reach the set, so nodes lacking a value, such as
                            // a material property their material model doesn't have, don't affect
                            // it.
                            if (!value.IsNaN())
                                ds.data_point += value;
                        }
                    }
                }
                else        //datatype is a user defined datatype
                {
                    // User data values come from each node's stored user values through
                    // GetResult(ulong), so ComputeFieldPointUserData has to run first.
                    foreach (Tuple<int, FieldPointNodalResult> resultTuplet in _fieldPointResults)
                    {
                        double value = resultTuplet.Item2.GetResult(dataType);                         //need to assign to a double not a float (to match tecplot results)
                        if (!value.IsNaN())
                            ds.data_point += value;
                    }

                    DataTypeNumericalDataSets.Remove(dataType);
                    DataTypeNumericalDataSets.Add(dataType, ds);
                }
                readValue = true;
            }


            return readValue;
        }

        /// <summary>
        /// Builds fresh data sets of this stage's values minus a reference stage's values, matched
        /// by zero-based field point index, for every solid data type; DataTypeNumericalDataSets is
        /// left untouched. Returns an empty dictionary when this stage's file hasn't been read.
        /// </summary>
        public Dictionary<ulong, NumericalDataSet> getAllMinMaxValuesUsingReferenceStage(ResultsFieldPointsForStage referenceResultsFieldPoints)
        {
            Dictionary<ulong, NumericalDataSet> dsbyDataType = new Dictionary<ulong, NumericalDataSet>();
            List<ulong> dataTypes = SolidsResultsMetaData.getAllSolidDataTypes();
            foreach (ulong dataType in dataTypes)
            {
                if (FieldPointFileRead)
                {
                    NumericalDataSet ds = new NumericalDataSet();
                    // If either stage has no results, an empty set is still added for the type.
                    if (_fieldPointResults != null && referenceResultsFieldPoints._fieldPointResults != null)
                    {
                        // Keying by index lines the two stages up even if their result lists are
                        // in different orders; a repeated index keeps its last value.
                        Dictionary<int, double> dataByFieldPoint = new Dictionary<int, double>();
                        Dictionary<int, double> referenceDataByFieldPoint = new Dictionary<int, double>();
                        foreach (Tuple<int, FieldPointNodalResult> resultTuplet in _fieldPointResults)
                        {
                            dataByFieldPoint[resultTuplet.Item1] = resultTuplet.Item2.GetResult(dataType);                         //need to assign to a double not a float (to match tecplot results)
                        }
                        //likewise with reference
                        foreach (var referenceResultTuplet in referenceResultsFieldPoints._fieldPointResults)
                        {
                            referenceDataByFieldPoint[referenceResultTuplet.Item1] = referenceResultTuplet.Item2.GetResult(dataType);
                        }

                        ds.initialize_data(dataByFieldPoint.Keys.Count);
                        //subtract out if it is readily available
                        foreach (var fieldPointIDKVP in dataByFieldPoint)
                        {
                            double value = fieldPointIDKVP.Value;
                            if (!value.IsNaN())
                            {
                                // A missing or NaN reference counts as 0, so value 5 with
                                // reference 3 gives 2 and value 5 with no reference gives 5; a NaN
                                // value on this stage is skipped.
                                double referenceValue = 0.0;
                                double tempValue;
                                if (referenceDataByFieldPoint.TryGetValue(fieldPointIDKVP.Key, out tempValue) && !tempValue.IsNaN())
                                    referenceValue = tempValue;
                                ds.data_point += value - referenceValue;
                            }
                        }
                    }
                    dsbyDataType.Add(dataType, ds);
                }
            }
            return dsbyDataType;
        }


        #endregion max min values
        #region user data

        /// <summary>
        /// Recomputes every registered user data type for all nodes and then its data set; the
        /// values come first because ComputeMinMaxValue reads the stored user values.
        /// </summary>
        public void ComputeUserData()
        {
            foreach (var userdatakeyValue in Results.userDataDetails.UserDataIDToName)
            {
                ComputeFieldPointUserData(userdatakeyValue.Key, userdatakeyValue.Value);
                ComputeMinMaxValue(userdatakeyValue.Key);
            }
        }

        /// <summary>
        /// Same two steps as ComputeUserData, but only for the entries given.
        /// </summary>
        public void addUserData(IEnumerable<UserDataEntry> userDataEntries)
        {
            foreach (UserDataEntry userDataEntry in userDataEntries)
            {
                ComputeFieldPointUserData(userDataEntry.ID, userDataEntry.Name);
                ComputeMinMaxValue(userDataEntry.ID);
            }
        }


        /// <summary>
        /// Writes one value per node into UserDataValue under data_type, overwriting any earlier
        /// one. The expression is evaluated only for IDs at or above the enum count that
        /// getDataTypeRead reports as not read from the file; every other node value is stored as
        /// NaN.
        /// </summary>
        public void ComputeFieldPointUserData(ulong data_type, string name)       //recompute a user data for the stage
        {
            if (_fieldPointResults != null)
            {
                foreach (Tuple<int, FieldPointNodalResult> resultTuplet in _fieldPointResults)
                {
                    int nodeID = resultTuplet.Item1;
                    FieldPointNodalResult nodalResult = resultTuplet.Item2;
                    double userDataValue = double.NaN;
                    bool value_read = getDataTypeRead(data_type);
                    if (!value_read && data_type >= (ulong)EnumUtil<SOLID_DATA_TYPES>.Count)              //value not read in, and is a user data type
                    {
                        userDataValue = calculatedUserDataValue(nodeID, data_type, name, nodalResult);
                    }
                    nodalResult.UserDataValue[data_type] = userDataValue;
                }
            }
        }

        /// <summary>
        /// Looks up the ID's name in the cache, then the entry by that name, loads each valid
        /// variable its expression uses with this node's value through getExistingVarValue, and
        /// returns the parser's result. The entry's one parser is reused for every node, so its
        /// variables are set again before each eval.
        /// </summary>
        public double calculatedUserDataValue(int nodeID, ulong data_type, string name, FieldPointNodalResult nodalResult)
        {
            string varName;
            OtherMaterialResults.Cache.UserDataIDToName.TryGetValue(data_type, out varName);
            UserDataEntry udEntry;
            OtherMaterialResults.Cache.UserData.ReadOnlyTryGetValue(varName, out udEntry);
            foreach (string argName in udEntry.parser.getVarNames())
            {
                // Only labels accepted by Results.getIsValidUserDataVarLabel are set; any other
                // variable keeps whatever value the parser already holds.
                if (Results.getIsValidUserDataVarLabel(argName))
                {
                    double varValue = getExistingVarValue(argName, nodalResult);
                    udEntry.parser.setVarValue(argName, varValue);
                }
            }
            return udEntry.parser.eval();

        }

        /// <summary>
        /// Maps a variable label used in user expressions to this node's value for the matching
        /// data type. Labels match exactly and case-sensitively; un, ut, tn, tt, dil, slip and any
        /// unlisted label give NaN, as do material labels when the node's material lacks that
        /// property.
        /// </summary>
        public double getExistingVarValue(String varName, FieldPointNodalResult nodalResult)
        {
            double value = double.NaN;
            switch (varName)
            {
                case "s1":
                    value = nodalResult.GetResult(SOLID_DATA_TYPES.SIGMA_1);
                    break;
                case "s2":
                    value = nodalResult.GetResult(SOLID_DATA_TYPES.SIGMA_2);
                    break;
                case "s3":
                    value = nodalResult.GetResult(SOLID_DATA_TYPES.SIGMA_3);
                    break;
                case "mean":
                    value = nodalResult.GetResult(SOLID_DATA_TYPES.MEAN_STRESS);
                    break;
                case "ds":
                    value = nodalResult.GetResult(SOLID_DATA_TYPES.DIFFERENTIAL_STRESS);
                    break;
                case "vms":
                    value = nodalResult.GetResult(SOLID_DATA_TYPES.VON_MISES_STRESS);
                    break;
                case "asr":
                    value = nodalResult.GetResult(SOLID_DATA_TYPES.ANGELIER_STRESS_RATIO);
                    break;
                case "sxx":
                    value = nodalResult.GetResult(SOLID_DATA_TYPES.SIGMA_XX);
                    break;
                case "syy":
                    value = nodalResult.GetResult(SOLID_DATA_TYPES.SIGMA_YY);
                    break;
                case "szz":
                    value = nodalResult.GetResult(SOLID_DATA_TYPES.SIGMA_ZZ);
                    break;
                case "sxy":
                    value = nodalResult.GetResult(SOLID_DATA_TYPES.SIGMA_XY);
                    break;
                case "syz":
                    value = nodalResult.GetResult(SOLID_DATA_TYPES.SIGMA_YZ);
                    break;
                case "sxz":
                    value = nodalResult.GetResult(SOLID_DATA_TYPES.SIGMA_XZ);
                    break;
                case "dx":
                    value = nodalResult.GetResult(SOLID_DATA_TYPES.DISPLACEMENT_X);
                    break;
                case "dy":
                    value = nodalResult.GetResult(SOLID_DATA_TYPES.DISPLACEMENT_Y);
                    break;
                case "dz":
                    value = nodalResult.GetResult(SOLID_DATA_TYPES.DISPLACEMENT_Z);
                    break;
                case "dt":
                    value = nodalResult.GetResult(SOLID_DATA_TYPES.TOTAL_DISPLACEMENT);
                    break;
                case "sf":
                    value = nodalResult.GetResult(SOLID_DATA_TYPES.STRENGTH_FACTOR);
                    break;
                case "x":
                    value = nodalResult.GetResult(SOLID_DATA_TYPES.LOC_X);
                    break;
                case "y":
                    value = nodalResult.GetResult(SOLID_DATA_TYPES.LOC_Y);
                    break;
                case "z":
                    value = nodalResult.GetResult(SOLID_DATA_TYPES.LOC_Z);
                    break;
                case "pr":
                    value = nodalResult.GetResult(SOLID_DATA_TYPES.POISSON_RATIO);
                    break;
                case "ym":
                    value = nodalResult.GetResult(SOLID_DATA_TYPES.YOUNGS_MODULUS);
                    break;
                case "cmp":
                    value = nodalResult.GetResult(SOLID_DATA_TYPES.COMPRESSIVE_STRENGTH);
                    break;
                case "mb":
                    value = nodalResult.GetResult(SOLID_DATA_TYPES.MB_PARAM);
                    break;
                case "s":
                    value = nodalResult.GetResult(SOLID_DATA_TYPES.S_PARAM);
                    break;
                case "a":
                    value = nodalResult.GetResult(SOLID_DATA_TYPES.A_PARAM);
                    break;
                case "pc":
                    value = nodalResult.GetResult(SOLID_DATA_TYPES.PEAK_COHESION);
                    break;
                case "pfa":
                    value = nodalResult.GetResult(SOLID_DATA_TYPES.PEAK_FRICTION_ANGLE);
                    break;
                case "pts":
                    value = nodalResult.GetResult(SOLID_DATA_TYPES.PEAK_TENSILE_STRENGTH);
                    break;
                case "sp":
                    value = nodalResult.GetResult(SOLID_DATA_TYPES.SPALLING);
                    break;
                case "un":
                case "ut":
                case "tn":
                case "tt":
                case "dil":
                case "slip":
                    break;
            }
            return value;
        }

        #endregion user data
        /// <summary>
        /// Refreshes only the strength factor data set, leaving every other type's set as it was.
        /// </summary>
        public void RecomputeStrengthFactorMinMaxValues()
        {
            ulong dataType = (ulong)SOLID_DATA_TYPES.STRENGTH_FACTOR;
            ComputeMinMaxValue(dataType);
        }
        #endregion reading results files

        /// <summary>
        /// Casts the ID to the enum; any value that doesn't match a listed case below reports
        /// false.
        /// </summary>
        public bool getDataTypeRead(ulong dataType)
        {
            return getDataTypeRead((SOLID_DATA_TYPES)dataType);
        }

        /// <summary>
        /// Reports whether the file header listed the column for a type; only displacements,
        /// stresses and node coordinates can come from the file, so every other type reports false.
        /// Depends on _contentTypeMap, which is set only when a Results Order header line has been
        /// read.
        /// </summary>
        public bool getDataTypeRead(SOLID_DATA_TYPES dataType)
        {
            FIELD_POINT_FILE_CONTENTS fieldPointContents = FIELD_POINT_FILE_CONTENTS.DISPLACEMENT_X;
            switch (dataType)
            {
                case SOLID_DATA_TYPES.DISPLACEMENT_X:
                    fieldPointContents = FIELD_POINT_FILE_CONTENTS.DISPLACEMENT_X;
                    break;
                case SOLID_DATA_TYPES.DISPLACEMENT_Y:
                    fieldPointContents = FIELD_POINT_FILE_CONTENTS.DISPLACEMENT_Y;
                    break;
                case SOLID_DATA_TYPES.DISPLACEMENT_Z:
                    fieldPointContents = FIELD_POINT_FILE_CONTENTS.DISPLACEMENT_Z;
                    break;
                case SOLID_DATA_TYPES.SIGMA_XX:
                    fieldPointContents = FIELD_POINT_FILE_CONTENTS.SIGMA_XX;
                    break;
                case SOLID_DATA_TYPES.SIGMA_YY:
                    fieldPointContents = FIELD_POINT_FILE_CONTENTS.SIGMA_YY;
                    break;
                case SOLID_DATA_TYPES.SIGMA_ZZ:
                    fieldPointContents = FIELD_POINT_FILE_CONTENTS.SIGMA_ZZ;
                    break;
                case SOLID_DATA_TYPES.SIGMA_XY:
                    fieldPointContents = FIELD_POINT_FILE_CONTENTS.SIGMA_XY;
                    break;
                case SOLID_DATA_TYPES.SIGMA_XZ:
                    fieldPointContents = FIELD_POINT_FILE_CONTENTS.SIGMA_XZ;
                    break;
                case SOLID_DATA_TYPES.SIGMA_YZ:
                    fieldPointContents = FIELD_POINT_FILE_CONTENTS.SIGMA_YZ;
                    break;
                case SOLID_DATA_TYPES.SIGMA_1:
                    fieldPointContents = FIELD_POINT_FILE_CONTENTS.SIGMA_1;
                    break;
                case SOLID_DATA_TYPES.SIGMA_2:
                    fieldPointContents = FIELD_POINT_FILE_CONTENTS.SIGMA_2;
                    break;
                case SOLID_DATA_TYPES.SIGMA_3:
                    fieldPointContents = FIELD_POINT_FILE_CONTENTS.SIGMA_3;
                    break;
                case SOLID_DATA_TYPES.LOC_X:
                    fieldPointContents = FIELD_POINT_FILE_CONTENTS.NODE_X;
                    break;
                case SOLID_DATA_TYPES.LOC_Y:
                    fieldPointContents = FIELD_POINT_FILE_CONTENTS.NODE_Y;
                    break;
                case SOLID_DATA_TYPES.LOC_Z:
                    fieldPointContents = FIELD_POINT_FILE_CONTENTS.NODE_Z;
                    break;
                default:
                    return false;
            }
            return _contentTypeMap.Contains(fieldPointContents);
        }


    }

    /// <summary>
    /// One field point's values as read from a file row; material properties come from the assigned
    /// material rather than from the file.
    /// </summary>
    public class FieldPointNodalResult : PointResult
    {
        #region initialization
        public FieldPointNodalResult(ResultsDataTypesSettings resultsToUse) : base(resultsToUse)
        {
        }

        #endregion initialization

        /// <summary>
        /// The ID, Yielded, DD and unrecognised columns are consumed without storing a value. Every
        /// other column is stored under its solid data type.
        /// </summary>
        public bool SetResultValueFromFileLabel(FIELD_POINT_FILE_CONTENTS fileContent, string valueLabel)
        {
            switch (fileContent)
            {
                case FIELD_POINT_FILE_CONTENTS.NODE_YIELDED:
                case FIELD_POINT_FILE_CONTENTS.NODE_ID:
                case FIELD_POINT_FILE_CONTENTS.UNKNOWN_X:
                case FIELD_POINT_FILE_CONTENTS.UNKNOWN_Y:
                case FIELD_POINT_FILE_CONTENTS.UNKNOWN_Z:
                case FIELD_POINT_FILE_CONTENTS.UNDEFINED:
                    return true;
            }
            //else it is a results value                                //if you add new results add it to idComponentsTripletResults for sorting/writing to file map
            SOLID_DATA_TYPES dataType = GetDataTypeFromFileContentType(fileContent);
            return setResultValue(dataType, valueLabel);
            
        }


        /// <summary>
        /// Material properties are read from the assigned material and give NaN when there is none
        /// or when its stiffness or strength model is a different kind. NORMAL_DISPLACEMENT through
        /// DILATION_TENDENCY are always NaN here, and every other type comes from the stored values
        /// in PointResult.
        /// </summary>
        public override double GetResult(SOLID_DATA_TYPES dataType)
        {
            switch (dataType)
            {
                case SOLID_DATA_TYPES.POISSON_RATIO:
                    {
                        if (_pointMaterial?.Stiffness is IsotropicStiffness stiffness)
                            return stiffness.PoissonsRatio;
                        return double.NaN;
                    }
                case SOLID_DATA_TYPES.YOUNGS_MODULUS:
                    {
                        if (_pointMaterial?.Stiffness is IsotropicStiffness stiffness)
                            return stiffness.YoungsModulus;
                        return double.NaN;
                    }
                case SOLID_DATA_TYPES.COMPRESSIVE_STRENGTH:
                    {
                        if (_pointMaterial?.Strength is HoekBrownStrength strength)
                            return strength.IntactCompressiveStrength;
                        return double.NaN;
                    }
                case SOLID_DATA_TYPES.MB_PARAM:
                    {
                        if (_pointMaterial?.Strength is HoekBrownStrength strength)
                            return strength.MbParameter;
                        return double.NaN;
                    }
                case SOLID_DATA_TYPES.S_PARAM:
                    {
                        if (_pointMaterial?.Strength is HoekBrownStrength strength)
                            return strength.SParameter;
                        return double.NaN;
                    }
                case SOLID_DATA_TYPES.A_PARAM:
                    {
                        if (_pointMaterial?.Strength is GeneralizedHoekBrownStrength strength)
                            return strength.AParameter;
                        return double.NaN;
                    }
                case SOLID_DATA_TYPES.PEAK_COHESION:
                    {
                        if (_pointMaterial?.Strength is MohrCoulombStrength strength)
                            return strength.Cohesion;
                        return double.NaN;
                    }
                case SOLID_DATA_TYPES.PEAK_FRICTION_ANGLE:
                    {
                        if (_pointMaterial?.Strength is MohrCoulombStrength strength)
                            return strength.FrictionAngle;
                        return double.NaN;
                    }
                case SOLID_DATA_TYPES.PEAK_TENSILE_STRENGTH:
                    {
                        if (_pointMaterial?.Strength is MohrCoulombStrength strength)
                            return strength.TensileStrength;
                        return double.NaN;
                    }
                case SOLID_DATA_TYPES.NORMAL_DISPLACEMENT:
                case SOLID_DATA_TYPES.TANGENTIAL_DISPLACEMENT:
                case SOLID_DATA_TYPES.NORMAL_STRESS:
                case SOLID_DATA_TYPES.SHEAR_STRESS:
                case SOLID_DATA_TYPES.SLIP_TENDENCY:
                case SOLID_DATA_TYPES.DILATION_TENDENCY:
                    return double.NaN;
                default:
                    {
                        return base.GetResult(dataType);
                    }
            }
        }

        /// <summary>
        /// Translates a file column kind into the data type its value is stored under; kinds
        /// without a case fall back to SIGMA_1.
        /// </summary>
        public static SOLID_DATA_TYPES GetDataTypeFromFileContentType(FIELD_POINT_FILE_CONTENTS fileContentType)
        {
            switch (fileContentType)
            {
                case FIELD_POINT_FILE_CONTENTS.NODE_X:
                    return SOLID_DATA_TYPES.LOC_X;
                case FIELD_POINT_FILE_CONTENTS.NODE_Y:
                    return SOLID_DATA_TYPES.LOC_Y;
                case FIELD_POINT_FILE_CONTENTS.NODE_Z:
                    return SOLID_DATA_TYPES.LOC_Z;
                case FIELD_POINT_FILE_CONTENTS.DISPLACEMENT_X:
                    return SOLID_DATA_TYPES.DISPLACEMENT_X;
                case FIELD_POINT_FILE_CONTENTS.DISPLACEMENT_Y:
                    return SOLID_DATA_TYPES.DISPLACEMENT_Y;
                case FIELD_POINT_FILE_CONTENTS.DISPLACEMENT_Z:
                    return SOLID_DATA_TYPES.DISPLACEMENT_Z;
                case FIELD_POINT_FILE_CONTENTS.SIGMA_XX:
                    return SOLID_DATA_TYPES.SIGMA_XX;
                case FIELD_POINT_FILE_CONTENTS.SIGMA_YY:
                    return SOLID_DATA_TYPES.SIGMA_YY;
                case FIELD_POINT_FILE_CONTENTS.SIGMA_ZZ:
                    return SOLID_DATA_TYPES.SIGMA_ZZ;
                case FIELD_POINT_FILE_CONTENTS.SIGMA_XY:
                    return SOLID_DATA_TYPES.SIGMA_XY;
                case FIELD_POINT_FILE_CONTENTS.SIGMA_YZ:
                    return SOLID_DATA_TYPES.SIGMA_YZ;
                case FIELD_POINT_FILE_CONTENTS.SIGMA_XZ:
                    return SOLID_DATA_TYPES.SIGMA_XZ;
                case FIELD_POINT_FILE_CONTENTS.SIGMA_1:
                    return SOLID_DATA_TYPES.SIGMA_1;
                case FIELD_POINT_FILE_CONTENTS.SIGMA_2:
                    return SOLID_DATA_TYPES.SIGMA_2;
                case FIELD_POINT_FILE_CONTENTS.SIGMA_3:
                    return SOLID_DATA_TYPES.SIGMA_3;
                default:
                    return SOLID_DATA_TYPES.SIGMA_1;
            }
        }

        /// <summary>
        /// Exact, case-sensitive match of one header column label; any other label becomes
        /// UNDEFINED, which SetResultValueFromFileLabel accepts without storing, so unknown columns
        /// are read past rather than failing the row.
        /// </summary>
        public static FIELD_POINT_FILE_CONTENTS GetFileContentTypeFromFileLabel(string fileLabel)
        {
            switch (fileLabel)
            {
                case "ID":
                    return FIELD_POINT_FILE_CONTENTS.NODE_ID;
                case "X":
                    return FIELD_POINT_FILE_CONTENTS.NODE_X;
                case "Y":
                    return FIELD_POINT_FILE_CONTENTS.NODE_Y;
                case "Z":
                    return FIELD_POINT_FILE_CONTENTS.NODE_Z;
                case "Ux":
                    return FIELD_POINT_FILE_CONTENTS.DISPLACEMENT_X;
                case "Uy":
                    return FIELD_POINT_FILE_CONTENTS.DISPLACEMENT_Y;
                case "Uz":
                    return FIELD_POINT_FILE_CONTENTS.DISPLACEMENT_Z;
                case "DDx":
                    return FIELD_POINT_FILE_CONTENTS.UNKNOWN_X;
                case "DDy":
                    return FIELD_POINT_FILE_CONTENTS.UNKNOWN_Y;
                case "DDz":
                    return FIELD_POINT_FILE_CONTENTS.UNKNOWN_Z;
                case "Sx":
                    return FIELD_POINT_FILE_CONTENTS.SIGMA_XX;
                case "Sy":
                    return FIELD_POINT_FILE_CONTENTS.SIGMA_YY;
                case "Sz":
                    return FIELD_POINT_FILE_CONTENTS.SIGMA_ZZ;
                case "Sxy":
                    return FIELD_POINT_FILE_CONTENTS.SIGMA_XY;
                case "Syz":
                    return FIELD_POINT_FILE_CONTENTS.SIGMA_YZ;
                case "Sxz":
                    return FIELD_POINT_FILE_CONTENTS.SIGMA_XZ;
                case "S1":
                    return FIELD_POINT_FILE_CONTENTS.SIGMA_1;
                case "S2":
                    return FIELD_POINT_FILE_CONTENTS.SIGMA_2;
                case "S3":
                    return FIELD_POINT_FILE_CONTENTS.SIGMA_3;
                case "Yielded":
                    return FIELD_POINT_FILE_CONTENTS.NODE_YIELDED;
                default:
                    return FIELD_POINT_FILE_CONTENTS.UNDEFINED;
            }
        }

        /// <summary>
        /// Averages this result with the duplicates, per data type, in the Results map inherited
        /// from PointResult. Counting starts at 2 when a type already exists here (this value plus
        /// the first duplicate) and at 1 when a duplicate introduces it, then rises by one per
        /// further duplicate; each sum is divided once at the end. Example: 10 here with duplicates
        /// 20 and 30 sums to 60 over a count of 3, giving 20. Types present only here are left
        /// unchanged.
        /// </summary>
        public void CombineDuplicateResults(List<FieldPointNodalResult> duplicateResults)
        {
            Dictionary<SOLID_DATA_TYPES, int> resultCount = new Dictionary<SOLID_DATA_TYPES, int>();
            foreach (FieldPointNodalResult duplicateResult in duplicateResults)
            {
                foreach (KeyValuePair<SOLID_DATA_TYPES, double> dataTypeValueKVP in duplicateResult.Results)
                {
                    if (Results.ContainsKey(dataTypeValueKVP.Key))
                    {
                        if (!resultCount.ContainsKey(dataTypeValueKVP.Key))
                            resultCount[dataTypeValueKVP.Key] = 2;
                        else
                            resultCount[dataTypeValueKVP.Key]++;
                        Results[dataTypeValueKVP.Key] += dataTypeValueKVP.Value;
                    }
                    else
                    {
                        resultCount[dataTypeValueKVP.Key] = 1;
                        Results[dataTypeValueKVP.Key] = dataTypeValueKVP.Value;
                    }
                }
                // The first duplicate that has a material supplies one when this result has none.
                if (_pointMaterial == null && duplicateResult._pointMaterial != null)
                    _pointMaterial = duplicateResult._pointMaterial;
            }
            foreach (KeyValuePair<SOLID_DATA_TYPES, int> numDuplicatesKVP in resultCount)
            {
                Results[numDuplicatesKVP.Key] /= numDuplicatesKVP.Value;
            }
        }
    }

}
