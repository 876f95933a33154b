/*
 * Holds one stage's rock bolt results (per-node displacements, per-element values at up to three
 * nodes, and the matching bolt interface element values) and answers queries on them. readResults
 * picks a text or binary reader. The reader fills lazily built dictionaries, then reads the
 * interface file, sets FileRead and calls processResults. processResults computes the derived data
 * types and refreshes the per-type summary statistics that getDataTypeNRMSD uses to compare two
 * stages. double.MaxValue marks a value that was never read or could not be computed. Every lookup
 * and statistic skips that sentinel rather than treating it as a number.
 */
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;
using devDept.Eyeshot;

namespace RS3
{
	/// <summary>
	/// Per-stage bolt results, tied to the solid results of the same stage through
	/// OtherMaterialResults. Bolt nodes whose displacement was not read fall back to the solid
	/// mesh.
	/// </summary>
	public class ResultsBoltsForStage
	{
		/// <summary>
		/// Failure code per bolt element ID, taken from each element's head record. Filled by the
		/// readers, and read back through getBoltFailures.
		/// </summary>
		private Dictionary<int, ResultsBoltsMetaData.BoltGaussPointFailureCombinations> _elementFailures;
		/// <summary>
		/// Failure code per bolt interface element ID. It is kept apart from _elementFailures
		/// because the two ID sets are looked up separately.
		/// </summary>
		private Dictionary<int, ResultsBoltsMetaData.BoltGaussPointFailureCombinations> _interfaceElementFailures;
		/// <summary>
		/// Data types whose statistics were computed by the latest processResults. A new set
		/// replaces it at the start of each read.
		/// </summary>
		private HashSet<ulong> _dataTypesRead;

		/// <summary>
		/// Displacement per bolt node ID. The map is seeded with null for every bolt node of the
		/// current stage, so a null value means "not read" and lookups fall back to the solid nodal
		/// result.
		/// </summary>
		private Dictionary<int, Vector3D> _nodeResults;
		/// <summary>
		/// One dictionary per bolt element data type, indexed by data type minus
		/// TOTAL_BOLT_NODE_TYPES. Each tuple holds the values at the element's first, last and
		/// midside node in Item1, Item2 and Item3, matching nodeIDs.Item1..Item3.
		/// </summary>
		private Dictionary<int, System.Tuple<double, double, double>>[] _elementResults;
		/// <summary>
		/// Same layout as _elementResults for interface data types, indexed by data type minus
		/// TOTAL_BOLT_ONLY_TYPES and keyed by interface element ID.
		/// </summary>
		private Dictionary<int, System.Tuple<double, double, double>>[] _interfaceElementResults;

		/// <summary>
		/// Summary statistics per data type. ComputeMinMaxValue refreshes them, and
		/// getDataTypeNRMSD uses their min and max as the range for normalising.
		/// </summary>
		private Dictionary<ulong, LORRAVIA.SummaryStatistics> _summaryStats;

		/// <summary>
		/// The result containers are left null here and are built on first use by
		/// ensureResultsListsExist. That needs the stage, which is reachable only through
		/// otherMaterialResults.
		/// </summary>
		public ResultsBoltsForStage(ResultsForStage otherMaterialResults)
		{
			OtherMaterialResults = otherMaterialResults;
			FileRead = false;
			_nodeResults = null;
			_elementResults = null;
			_interfaceElementResults = null;

			// Seeds an empty statistics entry for every bolt data type, displayed or not. This
			// lets SummaryStats be indexed by any such type before any file has been read.
			var boltsVisualDataTypes = BoltsResultsMetaData.getAllDisplayedAndNondisplayedBoltDataTypes();
				
			_summaryStats = new Dictionary<ulong, LORRAVIA.SummaryStatistics>(boltsVisualDataTypes.Count);
			_summaryStats.Clear();
			foreach (var summaryStatDataType in boltsVisualDataTypes)
			{
				LORRAVIA.SummaryStatistics stats = LORRAVIA.SummaryStatistics.getEmptyStats();
				_summaryStats.Add(summaryStatDataType, stats);
			}
		}

		// Other Material Results
		public ResultsForStage OtherMaterialResults { get; private set; }
		// Bolts Results Meta Data
		public ResultsBoltsMetaData BoltsResultsMetaData => OtherMaterialResults.Cache.BoltsResultsMetaData;
		/// <summary>
		/// Set to true only by a reader that stored at least one known node or element value.
		/// </summary>
		public bool FileRead { get; private set; }

		/// <summary>
		/// Each requested ID is looked up first among element failures, then among interface
		/// failures. IDs found in neither are left out. Before any read, _elementFailures is null
		/// and the result is empty. An ID present in both maps yields the element failure. An ID
		/// listed twice in the input makes Add throw on the second occurrence.
		/// </summary>
		public IReadOnlyDictionary<int, ResultsBoltsMetaData.BoltGaussPointFailureCombinations> getBoltFailures(IEnumerable<int> elementAndInterfaceElementIDs)
		{
			var elementFailures = new Dictionary<int, ResultsBoltsMetaData.BoltGaussPointFailureCombinations>();
			if (null != _elementFailures)
			{
				foreach (var elementID in elementAndInterfaceElementIDs)
				{
					// _interfaceElementFailures is not null-checked because
					// ensureResultsListsExist creates it in the same call that creates
					// _elementFailures.
					if (_elementFailures.TryGetValue(elementID, out var failureValue))
					{
						elementFailures.Add(elementID, failureValue);
					}
					else if (_interfaceElementFailures.TryGetValue(elementID, out failureValue))
					{
						elementFailures.Add(elementID, failureValue);
					}
				}
			}
			return elementFailures;
		}

		/// <summary>
		/// Read-only view of the live statistics map, so callers see updates made by later reads.
		/// </summary>
		public IReadOnlyDictionary<ulong, LORRAVIA.SummaryStatistics> SummaryStats => _summaryStats;

		/// <summary>
		/// Compares one data type between this stage and otherSet as a root-mean-square difference
		/// divided by the larger of the two value ranges. Only pairs where both values are real are
		/// counted. It returns false when the two sets do not hold the same IDs; nrmsd is then 0 if
		/// neither side has data, else 1. Example: two node differences of 1 and 3 give sqrDiff 10
		/// and rmsd √5 ≈ 2.236. With ranges 10 and 5 the divisor is 10, so nrmsd ≈ 0.224.
		/// </summary>
		public bool getDataTypeNRMSD(ResultsBoltsMetaData.BOLT_DATA_TYPES dataType, ResultsBoltsForStage otherSet, out double nrmsd)
		{
			const double epsilon = 1e-9;
			bool res = true;
			ulong dataTypeUL = (ulong)dataType;
			// MaxValue is only the starting value. Every branch below assigns nrmsd before
			// returning.
			nrmsd = System.Double.MaxValue;
			// Both sides must hold read data to compare values. When neither has read a file they
			// count as equal (0); when only one has, as fully different (1).
			if (FileRead && otherSet.FileRead)
			{
				bool haveAllDataPoints = true;
				uint numDataPoints = 0;
				double sqrDiff = 0.0;

				// Element and interface tuples contribute all three nodal slots as separate data
				// points, so one element can add up to three points.
				System.Func<System.Tuple<double, double, double>, double>[] convertTupleValueToDouble =
				{
					(System.Tuple<double, double, double> nd) => nd.Item1,
					(System.Tuple<double, double, double> nd) => nd.Item2,
					(System.Tuple<double, double, double> nd) => nd.Item3
				};

				// Data types form three consecutive bands: node types, then element types up to
				// TOTAL_BOLT_ONLY_TYPES, then interface types. A type in none of the bands takes
				// no branch, so it ends with no points and nrmsd 0.
				if (dataType < ResultsBoltsMetaData.BOLT_DATA_TYPES.TOTAL_BOLT_NODE_TYPES)
				{
					// Different node counts mean the two stages hold different bolt node sets, so
					// the comparison is abandoned as incomplete.
					if (_nodeResults.Count == otherSet._nodeResults.Count)
					{
						System.Func<Vector3D, double> convertDisplacementVectorToDouble = null;
						switch (dataType)
						{
							case ResultsBoltsMetaData.BOLT_DATA_TYPES.BOLT_DISPLACEMENT_X:
								convertDisplacementVectorToDouble = (Vector3D disp) => disp.X;
								break;
							case ResultsBoltsMetaData.BOLT_DATA_TYPES.BOLT_DISPLACEMENT_Y:
								convertDisplacementVectorToDouble = (Vector3D disp) => disp.Y;
								break;
							case ResultsBoltsMetaData.BOLT_DATA_TYPES.BOLT_DISPLACEMENT_Z:
								convertDisplacementVectorToDouble = (Vector3D disp) => disp.Z;
								break;
						}

						// Solid data type used for nodes whose bolt displacement is null. The same
						// fallback appears in ComputeMinMaxValue and getBoltValue, so all three
						// agree on a node's value.
						var soildNodeDataType = ResultsBoltsMetaData.getSolidNodeDataType(dataType);
						foreach (var nodeIDandDisplacement in _nodeResults)
						{
							if (otherSet._nodeResults.TryGetValue(nodeIDandDisplacement.Key, out var otherNodeDisplacement))
							{
								double thisDisplacement;
								// A null displacement means the node was seeded but not read. The
								// solids lookup takes the node ID less one, so node 5 is asked for
								// at index 4.
								if (nodeIDandDisplacement.Value == (Vector3D)null)
								{
									thisDisplacement = OtherMaterialResults.Solids.getNodalValue((ulong)nodeIDandDisplacement.Key - 1, (ulong)soildNodeDataType, null, null);
								}
								else
								{
									thisDisplacement = convertDisplacementVectorToDouble(nodeIDandDisplacement.Value);
								}
								double otherSetDisplacement;
								if (otherNodeDisplacement == (Vector3D)null)
								{
									otherSetDisplacement = otherSet.OtherMaterialResults.Solids.getNodalValue((ulong)nodeIDandDisplacement.Key - 1, (ulong)soildNodeDataType, null, null);
								}
								else
								{
									otherSetDisplacement = convertDisplacementVectorToDouble(otherNodeDisplacement);
								}
								// Absolute value is tested so a sentinel of either sign on either
								// side excludes the pair from the count and the sum.
								if (System.Math.Abs(thisDisplacement) != double.MaxValue && System.Math.Abs(otherSetDisplacement) != double.MaxValue)
								{
									numDataPoints++;
									sqrDiff += (thisDisplacement - otherSetDisplacement) * (thisDisplacement - otherSetDisplacement);
								}
							}
							else
							{
								// A node missing from the other set makes the sets incomparable.
								// The loop stops at the first such node.
								haveAllDataPoints = false;
								break;
							}
						}
					}
					else
					{
						haveAllDataPoints = false;
					}
				}
				else if ((ulong)dataType < (ulong)(ResultsBoltsMetaData.BOLT_DATA_TYPES.TOTAL_BOLT_NODE_TYPES + _elementResults.Length))
				{
					// Index into _elementResults. The type right after the last node type maps to
					// index 0.
					int dataTypeIndex = (int)dataType - (int)ResultsBoltsMetaData.BOLT_DATA_TYPES.TOTAL_BOLT_NODE_TYPES;
					// Equal counts plus the per-key lookup below confirm both stages hold the same
					// element IDs.
					if (_elementResults[dataTypeIndex].Count == otherSet._elementResults[dataTypeIndex].Count)
					{
						foreach (var idAndValues in _elementResults[dataTypeIndex])
						{
							if (otherSet._elementResults[dataTypeIndex].TryGetValue(idAndValues.Key, out var otherSetValues))
							{
								for (int i = 0; i < convertTupleValueToDouble.Length; i++)
								{
									double thisValue = convertTupleValueToDouble[i](idAndValues.Value);
									double otherSetValue = convertTupleValueToDouble[i](otherSetValues);
									if (System.Math.Abs(thisValue) != double.MaxValue && System.Math.Abs(otherSetValue) != double.MaxValue)
									{
										numDataPoints++;
										sqrDiff += (thisValue - otherSetValue) * (thisValue - otherSetValue);
									}
								}
							}
							else
							{
								haveAllDataPoints = false;
								break;
							}
						}
					}
					else
					{
						haveAllDataPoints = false;
					}
				}
				else if ((ulong)dataType < (ulong)(ResultsBoltsMetaData.BOLT_DATA_TYPES.TOTAL_BOLT_ONLY_TYPES + _interfaceElementResults.Length))
				{
					// Interface types are offset from TOTAL_BOLT_ONLY_TYPES, the first type after
					// the element band.
					int dataTypeIndex = (int)dataType - (int)ResultsBoltsMetaData.BOLT_DATA_TYPES.TOTAL_BOLT_ONLY_TYPES;
					if (_interfaceElementResults[dataTypeIndex].Count == otherSet._interfaceElementResults[dataTypeIndex].Count)
					{
						foreach (var idAndValues in _interfaceElementResults[dataTypeIndex])
						{
							if (otherSet._interfaceElementResults[dataTypeIndex].TryGetValue(idAndValues.Key, out var otherSetValues))
							{
								// Null pairs are skipped rather than counted.
								if (null != otherSetValues && null != idAndValues.Value)
								{
									for (int i = 0; i < convertTupleValueToDouble.Length; i++)
									{
										double thisValue = convertTupleValueToDouble[i](idAndValues.Value);
										double otherSetValue = convertTupleValueToDouble[i](otherSetValues);
										if (System.Math.Abs(thisValue) != double.MaxValue && System.Math.Abs(otherSetValue) != double.MaxValue)
										{
											numDataPoints++;
											sqrDiff += (thisValue - otherSetValue) * (thisValue - otherSetValue);
										}
									}
								}
							}
							else
							{
								haveAllDataPoints = false;
								break;
							}
						}
					}
					else
					{
						haveAllDataPoints = false;
					}
				}

				// With no points at all, for instance when every value is the sentinel, the sets
				// are treated as identical.
				if (haveAllDataPoints)
				{
					if (0 < numDataPoints)
					{
						double rmsd = System.Math.Sqrt(sqrDiff / numDataPoints);
						// The ranges come from the stored statistics, so they reflect the last
						// processResults of each stage, not the pairs counted here.
						double thisRange = SummaryStats[dataTypeUL].max - SummaryStats[dataTypeUL].min;
						double otherSetRange = otherSet.SummaryStats[dataTypeUL].max - otherSet.SummaryStats[dataTypeUL].min;
						double maxRange = System.Math.Max(thisRange, otherSetRange);
						// When both ranges are zero, each side is constant. Equal maxima within
						// 1e-9 count as a match (0), otherwise as fully different (1).
						if (0.0 < maxRange)
						{
							nrmsd = rmsd / maxRange;
						}
						else if (System.Math.Abs(SummaryStats[dataTypeUL].max - otherSet.SummaryStats[dataTypeUL].max) < epsilon)
						{
							nrmsd = 0.0;
						}
						else
						{
							nrmsd = 1.0;
						}
					}
					else
					{
						nrmsd = 0.0;
					}
				}
				else
				{
					res = false;

					// A minimum still at MaxValue is taken to mean that side has no statistics for
					// this type.
					bool thisHasData = SummaryStats[dataTypeUL].min != double.MaxValue;
					bool otherHasData = otherSet.SummaryStats[dataTypeUL].min != double.MaxValue;

					if (!thisHasData && !otherHasData)
					{
						nrmsd = 0.0;
					}
					else
					{
						nrmsd = 1.0;
					}
				}
			}
			else if (FileRead == otherSet.FileRead)
			{
				// Reached only when both flags are equal, so both are false here.
				nrmsd = 0.0;
			}
			else
			{
				nrmsd = 1.0;
			}
			return res;
		}

		/// <summary>
		/// Builds each missing container once and leaves existing ones untouched, so calling it
		/// again between rows of the same read keeps earlier values. Node and element maps are
		/// seeded with every bolt ID of the current stage. This matters because the readers use
		/// ContainsKey on them to decide which file IDs belong to the model, and getDataTypeNRMSD
		/// relies on both stages having full key sets.
		/// </summary>
		private void ensureResultsListsExist()
		{
			if (_nodeResults == null)
			{
				_nodeResults = new Dictionary<int, Vector3D>();
				var boltNodes = BoltsResultsMetaData.getNodeIDs(OtherMaterialResults.CurrentStage);
				foreach (var boltNodeID in boltNodes)
				{
					_nodeResults.Add(boltNodeID, null);
				}
			}
			if (_elementFailures == null)
			{
				_elementFailures = new Dictionary<int, ResultsBoltsMetaData.BoltGaussPointFailureCombinations>();
			}
			if (_elementResults == null)
			{
				// Seven element data types get a dictionary each, with every element starting at
				// the all-sentinel tuple until the file fills its nodes.
				var boldElementIDs = BoltsResultsMetaData.getElementIDs(OtherMaterialResults.CurrentStage);
				int numDataTypes = 7;
				_elementResults = new Dictionary<int, System.Tuple<double, double, double>>[numDataTypes];
				for (int dataTypeIndex = 0; dataTypeIndex < numDataTypes; dataTypeIndex++)
				{
					_elementResults[dataTypeIndex] = new Dictionary<int, System.Tuple<double, double, double>>();
					foreach (var elementID in boldElementIDs)
					{
						_elementResults[dataTypeIndex].Add(elementID, System.Tuple.Create(System.Double.MaxValue, System.Double.MaxValue, System.Double.MaxValue));
					}
				}
			}
			if (_interfaceElementFailures == null)
			{
				_interfaceElementFailures = new Dictionary<int, ResultsBoltsMetaData.BoltGaussPointFailureCombinations>();
			}
			// Interface results get eight dictionaries on the same all-sentinel seeding, one per
			// interface data type.
			if (_interfaceElementResults == null)
			{
				var boltInterfaceElementIDs = BoltsResultsMetaData.getInterfaceElementIDs(OtherMaterialResults.CurrentStage);
				int numDataTypes = 8;
				_interfaceElementResults = new Dictionary<int, System.Tuple<double, double, double>>[numDataTypes];
				for (int dataTypeIndex = 0; dataTypeIndex < numDataTypes; dataTypeIndex++)
				{
					_interfaceElementResults[dataTypeIndex] = new Dictionary<int, System.Tuple<double, double, double>>();
					foreach (var elementID in boltInterfaceElementIDs)
					{
						_interfaceElementResults[dataTypeIndex].Add(elementID, System.Tuple.Create(System.Double.MaxValue, System.Double.MaxValue, System.Double.MaxValue));
					}
				}
			}
		}

		/// <summary>
		/// Files older than RESULTS_FILE_VERSION_WITH_BINARY_BOLT_RESULTS are parsed as text; newer
		/// ones use the token-based binary reader.
		/// </summary>
		public bool readResults()
		{
			bool res = false;
			// Returns true only if a known bolt value was stored, which also means statistics were
			// recomputed.
			if (OtherMaterialResults.EngineFileVersion < Results.RESULTS_FILE_VERSION_WITH_BINARY_BOLT_RESULTS)
			{
				res = readResultsText();
			}
			else
			{
				res = readResultsBinary();
			}
			return res;
		}

		/// <summary>
		/// Parses the bolt text file line by line with a small state machine. A section header line
		/// names the section and its record count. The following lines are records of that section
		/// until the count is used up, and the state then returns to NONE. Comment lines starting
		/// with '#', lines starting with "Time" and empty lines are skipped. Rows for IDs not
		/// seeded for this stage are consumed but not stored.
		/// </summary>
		public bool readResultsText()
		{
			bool res = false;
			char[] whitespaceChars = {' ', '\t'};
			// With no bolts in the model, nothing is opened, and the method returns false with
			// FileRead unchanged.
			int numBolts = BoltsResultsMetaData.getNumBolts();
			if (0 < numBolts)
			{
				_dataTypesRead = new HashSet<ulong>();
				// File name depends on the stage and the current SRF value, so each stage and SRF
				// pairing has its own file.
				string filename = ResultsBoltsMetaData.getResultsBoltsFilename(OtherMaterialResults.Cache.BaseFileName, OtherMaterialResults.CurrentStage, OtherMaterialResults.CurrentSRF, OtherMaterialResults.Cache.Project, OtherMaterialResults.Cache.SRFValueToIndex);
				if (false == Alphaleonis.Win32.Filesystem.File.Exists(filename))
				{
					return res;
				}
				using (var file = new System.IO.StreamReader(Alphaleonis.Win32.Filesystem.File.Open(filename, System.IO.FileMode.Open, System.IO.FileAccess.Read)))
				{
					// currentNodeDataDataPoint is reused: in node sections it holds the row count,
					// and in element sections it holds the row count of the current element, with
					// -1 meaning the next row is an element head row.
					int currentNodeDataDataPoint = -1;
					int currentElementDataElement = -1, currentElementDataDataPoints = -1;
					ResultsBoltsMetaData.BoltSectionElement currentElementDataBoltSectionElement = null;
					int currentInterfaceElementDataDataPoints = -1;
					BoltFileDataType fileDataType = BoltFileDataType.NONE;
					for (string line = file.ReadLine(); null != line; line = file.ReadLine())
					{
						// ignore blank lines
						if (0 < line.Length && '#' != line[0] && 0 != string.Compare(line, 0, "Time", 0, 4))
						{
							// The header's second token is the number of node rows that follow;
							// currentInterfaceElementDataDataPoints counts them. Prefix compares
							// are used, so "NODE_DATA" cannot match "EMBEDDED_BEAM_NODE_DATA".
							if ((0 == string.Compare(line, 0, "NODE_DATA", 0, 9)))
							{
								fileDataType = BoltFileDataType.NODE;
								currentNodeDataDataPoint = System.Convert.ToInt32(line.Split(whitespaceChars, System.StringSplitOptions.RemoveEmptyEntries)[1]);
								currentInterfaceElementDataDataPoints = 0;
							}
							else if ((0 == string.Compare(line, 0, "EMBEDDED_BEAM_NODE_DATA", 0, 23)))
							{
								fileDataType = BoltFileDataType.BOLT_NODE;
								currentNodeDataDataPoint = System.Convert.ToInt32(line.Split(whitespaceChars, System.StringSplitOptions.RemoveEmptyEntries)[1]);
								currentInterfaceElementDataDataPoints = 0;
							}
							else if ((0 == string.Compare(line, 0, "ELEMENT_NODE_MATERIAL", 0, 21)))
							{
								// The header's second token is the number of element blocks. Each
								// block is one head row followed by its node rows, so the node and
								// row counters are reset to expect a head row.
								fileDataType = BoltFileDataType.BOLT_ELEMENT;
								currentElementDataElement = System.Convert.ToInt32(line.Split(whitespaceChars, System.StringSplitOptions.RemoveEmptyEntries)[1]);
								currentElementDataDataPoints = 0;
								currentElementDataBoltSectionElement = null;
								currentInterfaceElementDataDataPoints = -1;
								currentNodeDataDataPoint = -1;
							}
							else
							{
								switch (fileDataType)
								{
									case BoltFileDataType.NODE:
									case BoltFileDataType.BOLT_NODE:
										// Built only once a data row arrives, so a file holding
										// only headers allocates nothing and reads as empty.
										ensureResultsListsExist();
										string[] nodalKeywords = line.Split(whitespaceChars, System.StringSplitOptions.RemoveEmptyEntries);
										int nodeID = System.Convert.ToInt32(nodalKeywords[0]);
										if (_nodeResults.ContainsKey(nodeID))
										{
											// Columns are node ID then X, Y, Z displacement. A
											// column that does not parse is stored as the MaxValue
											// sentinel.
											double dispX = LORRAVIA.RFCPersistence.TryParse(nodalKeywords[1], double.MaxValue);
											double dispY = LORRAVIA.RFCPersistence.TryParse(nodalKeywords[2], double.MaxValue);
											double dispZ = LORRAVIA.RFCPersistence.TryParse(nodalKeywords[3], double.MaxValue);
											var vect = new Vector3D(dispX, dispY, dispZ);
											_nodeResults[nodeID] = vect;
											res = true;
										}
										// Every row is counted, known or not, so the section ends
										// after exactly the announced number of rows.
										currentInterfaceElementDataDataPoints++;
										if (currentInterfaceElementDataDataPoints == currentNodeDataDataPoint)
										{
											currentNodeDataDataPoint = -1;
											fileDataType = BoltFileDataType.NONE;
										}
										break;
									case BoltFileDataType.BOLT_ELEMENT:
										string[] datum = line.Split(whitespaceChars, System.StringSplitOptions.RemoveEmptyEntries);
										// -1 marks the element head row: element ID, a column not
										// used here, the number of node rows, then the failure
										// code.
										if (-1 == currentNodeDataDataPoint)
										{
											ensureResultsListsExist();
											// we are starting the element's data for the next point
											int bElementID = System.Convert.ToInt32(datum[0]);
											currentNodeDataDataPoint = System.Convert.ToInt32(datum[2]);
											// Known elements keep their section element for the
											// node rows. Unknown ones set it to null, so their
											// node rows are counted but skipped.
											if (_elementResults[0].ContainsKey(bElementID))
											{
												currentElementDataBoltSectionElement = BoltsResultsMetaData.getBoltSectionElementFromElementID(bElementID);
												var boltIdentifier = currentElementDataBoltSectionElement.elementID.getBoltIdentifier();
												var boltType = BoltsResultsMetaData.getModelBoltType(boltIdentifier);
												ushort failureValue = System.Convert.ToUInt16(datum[3]);
												// An element read again overwrites its earlier
												// value, because _elementFailures is not cleared
												// between reads.
												_elementFailures[bElementID] = (ResultsBoltsMetaData.BoltGaussPointFailureCombinations)failureValue;
												res = true;
											}
											else
											{
												currentElementDataBoltSectionElement = null;
											}
											// set the number of data points processed to 0
											currentInterfaceElementDataDataPoints = 0;
										}
										else
										{
											if (null != currentElementDataBoltSectionElement)
											{
												int currentNodeID = System.Convert.ToInt32(datum[0]);
												// Values follow the bolt file's column order. Column
												// 1 holds the entry at TOTAL_BOLT_NODE_TYPES of
												// BOLT_FILE_RESULTS_ORDER, column 2 the next, and so
												// on. Each is routed to the data type that the order
												// table names.
												for (int boltOutputIndex = 0 + (int)ResultsBoltsMetaData.BOLT_DATA_TYPES.TOTAL_BOLT_NODE_TYPES; boltOutputIndex < ResultsBoltsMetaData.BOLT_FILE_RESULTS_ORDER.Length; boltOutputIndex++)
												{
													int datunIndex = 1 + boltOutputIndex - (int)ResultsBoltsMetaData.BOLT_DATA_TYPES.TOTAL_BOLT_NODE_TYPES;
													double nodeResult = LORRAVIA.RFCPersistence.TryParse(datum[datunIndex], double.MaxValue);
													int dataTypeIndex = (int)ResultsBoltsMetaData.BOLT_FILE_RESULTS_ORDER[boltOutputIndex] - (int)ResultsBoltsMetaData.BOLT_DATA_TYPES.TOTAL_BOLT_NODE_TYPES;
													var currentTuple = _elementResults[dataTypeIndex][currentElementDataBoltSectionElement.elementID.Item4];
													System.Tuple<double, double, double> nodalTuple = currentTuple;
													// The row's node ID picks which tuple slot receives
													// the value. Example: for element nodes (10, 11,
													// 12), a row for node 11 replaces Item2 and keeps
													// Item1 and Item3. A node ID matching none of the
													// three leaves the tuple unchanged.
													if (currentNodeID == currentElementDataBoltSectionElement.nodeIDs.Item1)
													{
														nodalTuple = System.Tuple.Create(nodeResult, currentTuple.Item2, currentTuple.Item3);
													}
													else if (currentNodeID == currentElementDataBoltSectionElement.nodeIDs.Item2)
													{
														nodalTuple = System.Tuple.Create(currentTuple.Item1, nodeResult, currentTuple.Item3);
													}
													else if (currentNodeID == currentElementDataBoltSectionElement.nodeIDs.Item3)
													{
														nodalTuple = System.Tuple.Create(currentTuple.Item1, currentTuple.Item2, nodeResult);
													}
													_elementResults[dataTypeIndex][currentElementDataBoltSectionElement.elementID.Item4] = nodalTuple;
												}
											}
											currentInterfaceElementDataDataPoints++;
											if (currentInterfaceElementDataDataPoints == currentNodeDataDataPoint)
											{
												// After an element's last node row, the state goes
												// back to expecting a head row, and the block
												// counter advances toward the header's element
												// count.
												currentInterfaceElementDataDataPoints = -1;
												currentNodeDataDataPoint = -1;
												currentElementDataBoltSectionElement = null;
												++currentElementDataDataPoints;
												if (currentElementDataDataPoints == currentElementDataElement)
												{
													currentElementDataDataPoints = -1;
													currentElementDataElement = -1;
													fileDataType = BoltFileDataType.NONE;
												}
											}
										}

										break;
									case BoltFileDataType.NONE:
									default:
										break;
								}
							}
						}
					}
				}
					
				// if all data structures are empty, then there is no file (or no data), so do not set flag apparently no new file was read
				if (res)
				{
					// The interface file is read only after bolt data was stored. The interface
					// reader depends on _interfaceElementResults, which ensureResultsListsExist
					// creates only once a data row has been processed.
					readInterfaceResultsText();
					FileRead = true;
					// Statistics are refreshed last, after both files, because derived data types
					// and interface values feed into them.
					processResults();
				}
			}
			return res;
		}

		/// <summary>
		/// Reads the same content as readResultsText from a token file. Sections are located with
		/// SeekToToken, and each record is read field by field, so every record must be consumed in
		/// full even when its ID is unknown, or the following reads would be misaligned.
		/// </summary>
		public bool readResultsBinary()
		{
			bool res = false;
			int numBolts = BoltsResultsMetaData.getNumBolts();
			if (0 < numBolts)
			{
				// Containers are built up front here, unlike the text path, because binary records
				// are checked against them as soon as they are read.
				ensureResultsListsExist();
				_dataTypesRead = new HashSet<ulong>();
				string filename = ResultsBoltsMetaData.getResultsBoltsFilename(OtherMaterialResults.Cache.BaseFileName, OtherMaterialResults.CurrentStage, OtherMaterialResults.CurrentSRF, OtherMaterialResults.Cache.Project, OtherMaterialResults.Cache.SRFValueToIndex);
				if (false == Alphaleonis.Win32.Filesystem.File.Exists(filename))
				{
					return res;
				}

				var tokenReader = new LORRAVIA.TokenFileReader();
				if (!tokenReader.Open(filename))
				{
					return res;
				}

				// ignore the header
				if (tokenReader.SeekToToken("HEADER"))
				{
					// The header fields are read and discarded.
					tokenReader.Reader.ReadDouble();
					tokenReader.Reader.ReadUInt64();
					tokenReader.Reader.ReadUInt64();
					tokenReader.Reader.ReadDouble();
				}

				if (tokenReader.SeekToToken("EMBEDDED_BEAM_NODE_DATA"))
				{
					// Node section layout: a count, then per node an ID and three displacement
					// doubles.
					var numNodalPoints = tokenReader.Reader.ReadUInt64();

					for (ulong nodalPointIndex = 0; nodalPointIndex < numNodalPoints; nodalPointIndex++)
					{
						int nodeID = System.Convert.ToInt32(tokenReader.Reader.ReadUInt64());
						double dispX = tokenReader.Reader.ReadDouble();
						double dispY = tokenReader.Reader.ReadDouble();
						double dispZ = tokenReader.Reader.ReadDouble();
						// Nodes not seeded for this stage are read past but not stored.
						if (_nodeResults.ContainsKey(nodeID))
						{
							_nodeResults[nodeID] = new Vector3D(dispX, dispY, dispZ);
							res = true;
						}
					}
				}

				if (tokenReader.SeekToToken("ELEMENT_NODE_MATERIAL"))
				{
					// Element section layout: a count, then per element its ID, an unused
					// integration point field, the node count, a 16-bit failure code and that many
					// (node ID, value) pairs.
					int numElements = System.Convert.ToInt32(tokenReader.Reader.ReadUInt64());

					for (int elementid = 0; elementid < numElements; elementid++)
					{
						int boltElementID = System.Convert.ToInt32(tokenReader.Reader.ReadUInt64());
						// ignore the beam element integration point
						tokenReader.Reader.ReadUInt64();
						int numNodalPoints = System.Convert.ToInt32(tokenReader.Reader.ReadUInt64());
						ushort failureValue = tokenReader.Reader.ReadUInt16();

						(int, double)[] nodeData = new (int, double)[numNodalPoints];
						for (int nodalPointIndex = 0; nodalPointIndex < numNodalPoints; nodalPointIndex++)
						{
							nodeData[nodalPointIndex].Item1 = System.Convert.ToInt32(tokenReader.Reader.ReadUInt64());
							nodeData[nodalPointIndex].Item2 = tokenReader.Reader.ReadDouble();
						}

						// Only the first element data type is filled from the binary file.
						// Existing slots whose node is absent from the record keep their previous
						// value through getReadingElementNodeData.
						if (_elementResults[0].TryGetValue(boltElementID, out var tuple))
						{
							_elementFailures[boltElementID] = (ResultsBoltsMetaData.BoltGaussPointFailureCombinations)failureValue;
							var thisBoltElement = BoltsResultsMetaData.getBoltSectionElementFromElementID(boltElementID);
							// Without section element metadata the failure code is still stored,
							// but the element's values stay as they were.
							if (null != thisBoltElement)
							{
								_elementResults[0][boltElementID] = System.Tuple.Create
								(getReadingElementNodeData(0, nodeData, thisBoltElement, tuple), 
								 getReadingElementNodeData(1, nodeData, thisBoltElement, tuple), 
								 getReadingElementNodeData(2, nodeData, thisBoltElement, tuple)
								 );
							}
							res = true;
						}
					}
				}

				// The reader is closed on this path only; the early returns above leave the reader
				// open or unopened.
				tokenReader.Close();

				// if all data structures are empty, then there is no file (or no data), so do not set flag apparently no new file was read
				if (res)
				{
					readInterfaceResultsBinary();
					FileRead = true;
					processResults();
				}
			}
			return res;
		}

		/// <summary>
		/// Returns the value for one slot (0 first, 1 last, 2 midside) of an element. It starts
		/// from the current tuple and takes the value of the first record whose node ID equals that
		/// slot's node. Example: slot 1 with node 11 and records [(10, 2.0), (11, 5.0)] yields 5.0;
		/// with no record for node 11 the old Item2 is kept.
		/// </summary>
		double getReadingElementNodeData(int nodeIndex, (int, double)[] newNodeData, ResultsBoltsMetaData.BoltSectionElement currentBoltSectionElement, System.Tuple<double, double, double> currentNodeData)
		{
			var result = double.MaxValue;
			int nodeID = -1;
			// A nodeIndex other than 0..2 leaves nodeID at -1, so the current-value fallback is
			// only MaxValue if no record has node ID -1.
			switch (nodeIndex)
			{
				case 0:
					nodeID = currentBoltSectionElement.nodeIDs.Item1;
					result = currentNodeData.Item1;
					break;
				case 1:
					nodeID = currentBoltSectionElement.nodeIDs.Item2;
					result = currentNodeData.Item2;
					break;
				case 2:
					nodeID = currentBoltSectionElement.nodeIDs.Item3;
					result = currentNodeData.Item3;
					break;
			}
			for (int i = 0; i < newNodeData.Length; i++)
			{
				if (newNodeData[i].Item1 == nodeID)
				{
					result = newNodeData[i].Item2;
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// Text reader for the interface file, with the same state-machine scheme as
		/// readResultsText. An INTERFACE_DATA header gives the number of interface element blocks.
		/// Each block is a head row (interface element ID, node row count, failure code) followed
		/// by its node rows. It runs only after bolt data was read, because it relies on
		/// _interfaceElementResults.
		/// </summary>
		private bool readInterfaceResultsText()
		{
			bool res = false;
			char[] whitespaceChars = {' ', '\t'};
			if (null != _interfaceElementResults && 0 < _interfaceElementResults.Count())
			{
				string filename = ResultsBoltsMetaData.getResultsBoltInterfacesFilename(OtherMaterialResults.Cache.BaseFileName, OtherMaterialResults.CurrentStage, OtherMaterialResults.CurrentSRF, OtherMaterialResults.Cache.Project, OtherMaterialResults.Cache.SRFValueToIndex);
				if (false == Alphaleonis.Win32.Filesystem.File.Exists(filename))
				{
					return res;
				}
				using (var file = new System.IO.StreamReader(Alphaleonis.Win32.Filesystem.File.Open(filename, System.IO.FileMode.Open, System.IO.FileAccess.Read)))
				{
					int currentElementDataBoltInterfaceElement = -1, currentElementDataDataPoints = -1;
					int currentInterfaceElementDataElement = -1, currentInterfaceElementDataDataPoints = -1;
					ResultsBoltsMetaData.BoltSectionElement currentElementDataBoltSectionElement = null;
					InterfaceFileDataType fileDataType = InterfaceFileDataType.NONE;
					for (string line = file.ReadLine(); null != line; line = file.ReadLine())
					{
						// ignore blank lines
						if (0 < line.Length && '#' != line[0] && 0 != string.Compare(line, 0, "Time", 0, 4))
						{
							// A new header resets all per-block state, so a block left unfinished
							// by the previous section does not carry into this one.
							if ((0 == string.Compare(line, 0, "INTERFACE_DATA", 0, 14)))
							{
								fileDataType = InterfaceFileDataType.INTERFACE;
								currentInterfaceElementDataElement = System.Convert.ToInt32(line.Split(whitespaceChars, System.StringSplitOptions.RemoveEmptyEntries)[1]);
								currentInterfaceElementDataDataPoints = 0;
								currentElementDataBoltSectionElement = null;
								currentElementDataDataPoints = -1;
								currentElementDataBoltInterfaceElement = -1;
							}
							else
							{
								switch (fileDataType)
								{
									case InterfaceFileDataType.INTERFACE:
										string[] boltInterfaceKeywords = line.Split(whitespaceChars, System.StringSplitOptions.RemoveEmptyEntries);
										// -1 marks that the next row is a head row. After reading
										// it, currentElementDataBoltInterfaceElement holds that
										// block's node row count.
										if (-1 == currentElementDataBoltInterfaceElement)
										{
											int boltInterfaceElementID = System.Convert.ToInt32(boltInterfaceKeywords[0]);
											currentElementDataBoltInterfaceElement = System.Convert.ToInt32(boltInterfaceKeywords[1]);
											if (_interfaceElementResults[0].ContainsKey(boltInterfaceElementID))
											{
												currentElementDataBoltSectionElement = BoltsResultsMetaData.getBoltSectionElementFromInterfaceElementID(boltInterfaceElementID);
												ushort failureValue = System.Convert.ToUInt16(boltInterfaceKeywords[2]);
												_interfaceElementFailures[boltInterfaceElementID] = (ResultsBoltsMetaData.BoltGaussPointFailureCombinations)failureValue;
												res = true;
											}
											else
											{
												currentElementDataBoltSectionElement = null;
											}
											currentElementDataDataPoints = 0;
										}
										else
										{
											// Rows of an interface element not seeded for this
											// stage are counted toward the block but not stored.
											if (null != currentElementDataBoltSectionElement)
											{
												int currentNodeID = System.Convert.ToInt32(boltInterfaceKeywords[0]);
												// Node row columns after the node ID follow
												// BOLT_INTERFACE_FILE_RESULTS_ORDER. Column 1 maps
												// to its first entry, and each entry is turned into
												// an index by subtracting TOTAL_BOLT_ONLY_TYPES.
												for (int boltOutputIndex = 0 + (int)ResultsBoltsMetaData.BOLT_DATA_TYPES.TOTAL_BOLT_ONLY_TYPES; boltOutputIndex < 17; boltOutputIndex++)
												{
													int datumIndex = 1 + boltOutputIndex - (int)ResultsBoltsMetaData.BOLT_DATA_TYPES.TOTAL_BOLT_ONLY_TYPES;
													double nodeResult = LORRAVIA.RFCPersistence.TryParse(boltInterfaceKeywords[datumIndex], double.MaxValue);
													int dataTypeIndex = (int)ResultsBoltsMetaData.BOLT_INTERFACE_FILE_RESULTS_ORDER[boltOutputIndex - (int)ResultsBoltsMetaData.BOLT_DATA_TYPES.TOTAL_BOLT_ONLY_TYPES] - (int)ResultsBoltsMetaData.BOLT_DATA_TYPES.TOTAL_BOLT_ONLY_TYPES;
													var currentTuple = _interfaceElementResults[dataTypeIndex][currentElementDataBoltSectionElement.interfaceElementID];
													System.Tuple<double, double, double> nodalTuple = currentTuple;
													// A node ID that matches none of the element's nodes
													// leaves the element's entry as it was.
													if (null != currentTuple)
													{
														if (currentNodeID == currentElementDataBoltSectionElement.nodeIDs.Item1)
														{
															nodalTuple = System.Tuple.Create(nodeResult, currentTuple.Item2, currentTuple.Item3);
														}
														else if (currentNodeID == currentElementDataBoltSectionElement.nodeIDs.Item2)
														{
															nodalTuple = System.Tuple.Create(currentTuple.Item1, nodeResult, currentTuple.Item3);
														}
														else if (currentNodeID == currentElementDataBoltSectionElement.nodeIDs.Item3)
														{
															nodalTuple = System.Tuple.Create(currentTuple.Item1, currentTuple.Item2, nodeResult);
														}
													}
													_interfaceElementResults[dataTypeIndex][currentElementDataBoltSectionElement.interfaceElementID] = nodalTuple;
												}
											}
											// When the block's node rows are used up, the next row
											// is expected to be a head row. After the header's
											// count of blocks, the section ends.
											currentElementDataDataPoints++;
											if (currentElementDataDataPoints == currentElementDataBoltInterfaceElement)
											{
												currentElementDataBoltInterfaceElement = -1;
												currentElementDataDataPoints = -1;
												++currentInterfaceElementDataDataPoints;
												if (currentInterfaceElementDataDataPoints == currentInterfaceElementDataElement)
												{
													currentInterfaceElementDataDataPoints = -1;
													currentInterfaceElementDataElement = -1;
													fileDataType = InterfaceFileDataType.NONE;
												}
											}
										}
										break;
									case InterfaceFileDataType.NONE:
									default:
										break;
								}
							}
						}
					}
				}
			}
			return res;
		}

		/// <summary>
		/// Binary counterpart of readInterfaceResultsText. Each interface element record carries
		/// its ID, node count and failure code. It then holds, per node, a node ID and one double
		/// per interface column, read in file order into an array indexed by data type.
		/// </summary>
		private bool readInterfaceResultsBinary()
		{
			int numDataTypes = 7;
			bool res = false;
			// The guard relies on _interfaceElementResults having been created by
			// ensureResultsListsExist earlier in the same read.
			if (null != _interfaceElementResults && _interfaceElementResults.Any())
			{
				string filename = ResultsBoltsMetaData.getResultsBoltInterfacesFilename(OtherMaterialResults.Cache.BaseFileName, OtherMaterialResults.CurrentStage, OtherMaterialResults.CurrentSRF, OtherMaterialResults.Cache.Project, OtherMaterialResults.Cache.SRFValueToIndex);
				if (false == Alphaleonis.Win32.Filesystem.File.Exists(filename))
				{
					return res;
				}

				var tokenReader = new LORRAVIA.TokenFileReader();
				if (!tokenReader.Open(filename))
				{
					return res;
				}

				// ignore the header
				if (tokenReader.SeekToToken("HEADER"))
				{
					tokenReader.Reader.ReadDouble();
					tokenReader.Reader.ReadUInt64();
					tokenReader.Reader.ReadUInt64();
					tokenReader.Reader.ReadDouble();
				}

				// TokenExists is checked first so a file without an interface section is skipped
				// without a failed seek.
				if (tokenReader.TokenExists("INTERFACE_DATA"))
				{
					tokenReader.SeekToToken("INTERFACE_DATA");
					int numInterfaceElements = System.Convert.ToInt32(tokenReader.Reader.ReadUInt64());

					for (int elementIndex = 0; elementIndex < numInterfaceElements; elementIndex++)
					{
						int boltInterfaceElementID = System.Convert.ToInt32(tokenReader.Reader.ReadUInt64());
						int numNodalPoints = System.Convert.ToInt32(tokenReader.Reader.ReadUInt64());
						ushort failureValue = tokenReader.Reader.ReadUInt16();

						(int, double[])[] nodeData = new (int, double[])[numNodalPoints];
						for (int nodalPointIndex = 0; nodalPointIndex < numNodalPoints; nodalPointIndex++)
						{
							int nodeID = System.Convert.ToInt32(tokenReader.Reader.ReadUInt64());
								
							double[] data = new double[numDataTypes];
							for (int boltOutputIndex = 0 + (int)ResultsBoltsMetaData.BOLT_DATA_TYPES.TOTAL_BOLT_ONLY_TYPES; boltOutputIndex < 17; boltOutputIndex++)
							{
								// Each file column is placed at its data type index, so data ends
								// up indexed by type regardless of the file's column order.
								int dataTypeIndex = (int)ResultsBoltsMetaData.BOLT_INTERFACE_FILE_RESULTS_ORDER[boltOutputIndex - (int)ResultsBoltsMetaData.BOLT_DATA_TYPES.TOTAL_BOLT_ONLY_TYPES] - (int)ResultsBoltsMetaData.BOLT_DATA_TYPES.TOTAL_BOLT_ONLY_TYPES;
								data[dataTypeIndex] = tokenReader.Reader.ReadDouble();
							}
							nodeData[nodalPointIndex] = (nodeID, data);
						}
							
						// The whole record is always read before this check, keeping the stream
						// aligned even when the element is not known.
						var boltElement = BoltsResultsMetaData.getBoltSectionElementFromInterfaceElementID(boltInterfaceElementID);
						if (null != boltElement)
						{
							// Every data type present for this element gets all three slots
							// refreshed. Slots whose node is absent from the record keep their old
							// value.
							for (int dataTypeIndex = 0; dataTypeIndex < numDataTypes; dataTypeIndex++)
							{
								if (_interfaceElementResults[dataTypeIndex].TryGetValue(boltInterfaceElementID, out var tuple))
								{
									// The failure code is stored once per element, keyed on the
									// first data type, so it is not stored again for each type.
									if (0 == dataTypeIndex)
									{
										_interfaceElementFailures[boltInterfaceElementID] = (ResultsBoltsMetaData.BoltGaussPointFailureCombinations)failureValue;
									}
									var asdf = getReadingInterfaceElementNodeData(0, dataTypeIndex, nodeData, boltElement, tuple);
									var qwer = getReadingInterfaceElementNodeData(1, dataTypeIndex, nodeData, boltElement, tuple);
									var zxcv = getReadingInterfaceElementNodeData(2, dataTypeIndex, nodeData, boltElement, tuple);
									var nodalValues = System.Tuple.Create ( asdf, qwer, zxcv);
									_interfaceElementResults[dataTypeIndex][boltInterfaceElementID] = nodalValues;
									res = true;
								}
							}

						}

					}
				}
				tokenReader.Close();
			}
			return res;
		}

		/// <summary>
		/// Same slot selection as getReadingElementNodeData. The node record holds one value per
		/// data type, so dataTypeIndex picks the column from the matching record.
		/// </summary>
		double getReadingInterfaceElementNodeData(int nodeIndex, int dataTypeIndex, (int, double[])[] nodeData, ResultsBoltsMetaData.BoltSectionElement currentBoltSectionElement, System.Tuple<double, double, double> currentNodeData)
		{
			var result = double.MaxValue;
			int nodeID = -1;
			switch (nodeIndex)
			{
				case 0:
					nodeID = currentBoltSectionElement.nodeIDs.Item1;
					result = currentNodeData.Item1;
					break;
				case 1:
					nodeID = currentBoltSectionElement.nodeIDs.Item2;
					result = currentNodeData.Item2;
					break;
				case 2:
					nodeID = currentBoltSectionElement.nodeIDs.Item3;
					result = currentNodeData.Item3;
					break;
			}
			for (int i = 0; i < nodeData.Length; i++)
			{
				if (nodeData[i].Item1 == nodeID)
				{
					result = nodeData[i].Item2[dataTypeIndex];
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// Which section of the bolt text file the parser is in. NODE and BOLT_NODE rows are
		/// handled the same way.
		/// </summary>
		private enum BoltFileDataType
		{
			NONE,
			NODE,
			BOLT_NODE,
			BOLT_ELEMENT,
		}

		private enum InterfaceFileDataType
		{
			NONE,
			INTERFACE,
		}

		/// <summary>
		/// The order matters here. Derived types are computed from stored values first, so their
		/// statistics below see the new results. Then statistics are rebuilt for each listed type
		/// inside the bolt and interface bands.
		/// </summary>
		private void processResults()
		{
			computeAllNonReadDataTypes();

			var boltsVisualDataTypes = BoltsResultsMetaData.getAllDisplayedAndNondisplayedBoltDataTypes();

			for (int i = 0; i < boltsVisualDataTypes.Count; i++)
			{
				if (boltsVisualDataTypes[i] < (ulong)ResultsBoltsMetaData.BOLT_DATA_TYPES.TOTAL_BOLT_AND_INTERFACE_TYPES)
				{
					// Types are recorded in _dataTypesRead only when ComputeMinMaxValue reports
					// success.
					if (ComputeMinMaxValue(boltsVisualDataTypes[i]))
					{
						_dataTypesRead.Add(boltsVisualDataTypes[i]);
					}
				}
			}
		}

		/// <summary>
		/// Recomputes derived element data types, then derived interface data types. The loop
		/// bounds are fixed indices into BOLT_DATA_TYPES.
		/// </summary>
		private void computeAllNonReadDataTypes()
		{
			for (ulong dataType = 8; dataType < (ulong)ResultsBoltsMetaData.BOLT_DATA_TYPES.TOTAL_BOLT_ONLY_TYPES; dataType++)
			{
				computeNonReadDataType((ResultsBoltsMetaData.BOLT_DATA_TYPES)dataType);
			}
			for (ulong dataType = 17; dataType < (ulong)ResultsBoltsMetaData.BOLT_DATA_TYPES.TOTAL_BOLT_AND_INTERFACE_TYPES; dataType++)
			{
				computeNonReadDataType((ResultsBoltsMetaData.BOLT_DATA_TYPES)dataType);
			}
		}

		/// <summary>
		/// Overwrites every element's tuple for one derived data type with values built from stored
		/// results through getComputedDataTypeValue. Data types at or above TOTAL_BOLT_ONLY_TYPES
		/// are treated as interface types and the rest as bolt element types.
		/// </summary>
		private void computeNonReadDataType(ResultsBoltsMetaData.BOLT_DATA_TYPES dataType)
		{
			if (ResultsBoltsMetaData.BOLT_DATA_TYPES.TOTAL_BOLT_ONLY_TYPES <= dataType)
			{
				int dataTypeIndex = (int)dataType - (int)ResultsBoltsMetaData.BOLT_DATA_TYPES.TOTAL_BOLT_ONLY_TYPES;
				// The keys are copied into a set before the loop, so the loop does not enumerate
				// the dictionary it assigns to.
				var interfaceElementIDs = new HashSet<int>(_interfaceElementResults[dataTypeIndex].Keys);
				foreach (int interfaceElementID in interfaceElementIDs)
				{
					double valueFirst = double.MaxValue;
					double valueMidside = double.MaxValue;
					// Each interface element's section element supplies the node IDs and the bolt
					// element used to look up the inputs.
					var boltElement = BoltsResultsMetaData.getBoltSectionElementFromInterfaceElementID(interfaceElementID);
					var valueNode1 = getComputedDataTypeValue(dataType, boltElement, ResultsBoltsMetaData.BoltSectionElementNodeType.FIRST, boltElement.nodeIDs.Item1);
					
					valueFirst = getComputedDataTypeValue(dataType, boltElement, ResultsBoltsMetaData.BoltSectionElementNodeType.LAST, boltElement.nodeIDs.Item2);
					// A node ID of -1 in Item3 marks an element without a midside node. Its third
					// slot stays at the MaxValue sentinel.
					if (-1 != boltElement.nodeIDs.Item3)
					{
						valueMidside = getComputedDataTypeValue(dataType, boltElement, ResultsBoltsMetaData.BoltSectionElementNodeType.MIDSIDE, boltElement.nodeIDs.Item3);
					}
					// Slots follow the reading convention: Item1 first node, Item2 last node,
					// Item3 midside.
					var nodalTuple = System.Tuple.Create(valueNode1, valueFirst, valueMidside);
					_interfaceElementResults[dataTypeIndex][interfaceElementID] = nodalTuple;
				}
			}
			else
			{
				int dataTypeIndex = (int)dataType - (int)ResultsBoltsMetaData.BOLT_DATA_TYPES.TOTAL_BOLT_NODE_TYPES;
				var boltElementIDs = new HashSet<int>(_elementResults[dataTypeIndex].Keys);
				foreach (int elementID in boltElementIDs)
				{
					double valueFirst = double.MaxValue;
					double valueMidside = double.MaxValue;
					var boltElement = BoltsResultsMetaData.getBoltSectionElementFromElementID(elementID);
					var valueNode1 = getComputedDataTypeValue(dataType, boltElement, ResultsBoltsMetaData.BoltSectionElementNodeType.FIRST, boltElement.nodeIDs.Item1);
					valueFirst = getComputedDataTypeValue(dataType, boltElement, ResultsBoltsMetaData.BoltSectionElementNodeType.LAST, boltElement.nodeIDs.Item2);
					if (-1 != boltElement.nodeIDs.Item3)
					{
						valueMidside = getComputedDataTypeValue(dataType, boltElement, ResultsBoltsMetaData.BoltSectionElementNodeType.MIDSIDE, boltElement.nodeIDs.Item3);
					}
					var nodalTuple = System.Tuple.Create(valueNode1, valueFirst, valueMidside);
					_elementResults[dataTypeIndex][elementID] = nodalTuple;
				}
			}
		}

		/// <summary>
		/// Derives one value at one node of an element from already stored results through
		/// getBoltValue. Any missing input leaves the sentinel. Data types without a case here also
		/// return the MaxValue sentinel.
		/// </summary>
		private double getComputedDataTypeValue(ResultsBoltsMetaData.BOLT_DATA_TYPES dataType, ResultsBoltsMetaData.BoltSectionElement boltElement, ResultsBoltsMetaData.BoltSectionElementNodeType nodeType, int nodeID)
		{
			double result = double.MaxValue;
			switch (dataType)
			{
				// Magnitude of the three displacement components at the node, for example (3, 4,
				// 0) gives 5. It is computed only when all three components are real.
				case ResultsBoltsMetaData.BOLT_DATA_TYPES.TOTAL_BOLT_NONCOMPUTED_TYPES:
					var boltVector = new Vector3D(getBoltValue((ulong)ResultsBoltsMetaData.BOLT_DATA_TYPES.BOLT_DISPLACEMENT_X, boltElement, nodeType), 
												  getBoltValue((ulong)ResultsBoltsMetaData.BOLT_DATA_TYPES.BOLT_DISPLACEMENT_Y, boltElement, nodeType), 
												  getBoltValue((ulong)ResultsBoltsMetaData.BOLT_DATA_TYPES.BOLT_DISPLACEMENT_Z, boltElement, nodeType));
					if (boltVector.X != double.MaxValue && boltVector.Y != double.MaxValue && boltVector.Z != double.MaxValue)
					{
						result = boltVector.Length;
					}
					break;
					
				// Magnitude of the vector formed by data types 14, 15 and 16 at the node, on the
				// same all-components-present rule.
				case ResultsBoltsMetaData.BOLT_DATA_TYPES.INTERFACE_NONCOMPUTED_TYPES_FLAG:
					var faceVector = new Vector3D(getBoltValue(14, boltElement, nodeType), 
												  getBoltValue(15, boltElement, nodeType), 
												  getBoltValue(16, boltElement, nodeType));
					if (faceVector.X != double.MaxValue && faceVector.Y != double.MaxValue && faceVector.Z != double.MaxValue)
					{
						result = faceVector.Length;
					}
					break;
				// Data type 3 at the node divided by the bolt type's cross-sectional area, for
				// example 200 over 0.5 gives 400. A zero area or a missing value leaves the
				// sentinel.
				case ResultsBoltsMetaData.BOLT_DATA_TYPES.BOLT_AXIAL_STRESS:
					var boltIdentifier = boltElement.elementID.getBoltIdentifier();
					double boltCrossSec = BoltsResultsMetaData.getModelBoltData(boltIdentifier).RS3BoltTypeProps.getCrossSectionalArea();
					double boltForce = getBoltValue(3, boltElement, nodeType);
					if (boltCrossSec != 0.0 && boltForce != double.MaxValue)
					{
						result = boltForce / boltCrossSec;
					}
					break;
			}
			return result;
		}

		/// <summary>
		/// Rebuilds the statistics of one data type from every stored value in its band, skipping
		/// sentinels. Node values use the solid fallback for unread nodes. Element and interface
		/// types contribute up to three values per element.
		/// </summary>
		private bool ComputeMinMaxValue(ulong dataType)
		{
			LORRAVIA.SummaryStatistics stats;
			_summaryStats.TryGetValue(dataType, out stats);
			stats.Reset();
			// max starts at MinValue, so an empty type keeps that max unless the data set below
			// has points.
			stats.max = double.MinValue;
			LORRAVIA.NumericalDataSet numericalData = new LORRAVIA.NumericalDataSet();
			// Node types are sized for one point per bolt node.
			if (dataType < (ulong)ResultsBoltsMetaData.BOLT_DATA_TYPES.TOTAL_BOLT_NODE_TYPES)
			{
				System.Func<Vector3D, double> convertDisplacementVectorToDouble = null;
				ResultsBoltsMetaData.BOLT_DATA_TYPES realDataType = (ResultsBoltsMetaData.BOLT_DATA_TYPES)dataType;
				switch (realDataType)
				{
					case ResultsBoltsMetaData.BOLT_DATA_TYPES.BOLT_DISPLACEMENT_X:
						convertDisplacementVectorToDouble = (Vector3D disp) => disp.X;
						break;
					case ResultsBoltsMetaData.BOLT_DATA_TYPES.BOLT_DISPLACEMENT_Y:
						convertDisplacementVectorToDouble = (Vector3D disp) => disp.Y;
						break;
					case ResultsBoltsMetaData.BOLT_DATA_TYPES.BOLT_DISPLACEMENT_Z:
						convertDisplacementVectorToDouble = (Vector3D disp) => disp.Z;
						break;
				}
				var solidNodeDataType = ResultsBoltsMetaData.getSolidNodeDataType(realDataType);
				// initialize data
				numericalData.initialize_data(_nodeResults.Count);
				foreach (var nodeIDandDisplacement in _nodeResults)
				{
					double displacement = double.MaxValue;
					// Null means the node was seeded but not read, so the solid result at index
					// node ID minus one is used instead.
					if (nodeIDandDisplacement.Value == (Vector3D)null)
					{
						displacement = OtherMaterialResults.Solids.getNodalValue((ulong)nodeIDandDisplacement.Key - 1, (ulong)solidNodeDataType, null, null);
					}
					else
					{
						displacement = convertDisplacementVectorToDouble(nodeIDandDisplacement.Value);
					}
					// Sentinel values of either sign are left out, so unread results do not become
					// the maximum.
					if (System.Math.Abs(displacement) != System.Double.MaxValue)
						numericalData.data_point += displacement;
				}
			}
			else if (dataType < (ulong)ResultsBoltsMetaData.BOLT_DATA_TYPES.TOTAL_BOLT_ONLY_TYPES)
			{
				ulong dataTypeIndex = dataType - (ulong)ResultsBoltsMetaData.BOLT_DATA_TYPES.TOTAL_BOLT_NODE_TYPES;
				// Capacity is three points per element, one per tuple slot. Sentinels are skipped,
				// so the final count can be smaller.
				numericalData.initialize_data(3 * _elementResults[dataTypeIndex].Count);
					
				foreach (var idAndValues in _elementResults[dataTypeIndex])
				{
					double dataPoint = idAndValues.Value.Item1;
					if (System.Math.Abs(dataPoint) != System.Double.MaxValue)
						numericalData.data_point += dataPoint;
					dataPoint = idAndValues.Value.Item2;
					if (System.Math.Abs(dataPoint) != System.Double.MaxValue)
						numericalData.data_point += dataPoint;
					dataPoint = idAndValues.Value.Item3;
					if (System.Math.Abs(dataPoint) != System.Double.MaxValue)
						numericalData.data_point += dataPoint;
				}
			}
			else if (dataType < (ulong)ResultsBoltsMetaData.BOLT_DATA_TYPES.TOTAL_BOLT_AND_INTERFACE_TYPES)
			{
				ulong dataTypeIndex = dataType - (ulong)ResultsBoltsMetaData.BOLT_DATA_TYPES.TOTAL_BOLT_ONLY_TYPES;				
				numericalData.initialize_data(3 * _interfaceElementResults[dataTypeIndex].Count);
					
				foreach (var idAndValues in _interfaceElementResults[dataTypeIndex])
				{
					// Interface tuples can be null, and null entries add no points.
					if (null != idAndValues.Value)
					{
						double dataPoint = idAndValues.Value.Item1;
						if (System.Math.Abs(dataPoint) != System.Double.MaxValue)
							numericalData.data_point += dataPoint;
						dataPoint = idAndValues.Value.Item2;
						if (System.Math.Abs(dataPoint) != System.Double.MaxValue)
							numericalData.data_point += dataPoint;
						dataPoint = idAndValues.Value.Item3;
						if (System.Math.Abs(dataPoint) != System.Double.MaxValue)
							numericalData.data_point += dataPoint;
					}
				}
			}
			// compute statistics
			if (0 < numericalData.num_data)
			{
				// Statistics are copied only when at least one real value was added. Otherwise the
				// reset entry with max at MinValue is left in place.
				stats.mean = numericalData.mean;
				stats.stdv = numericalData.std_dev;
				stats.min = numericalData.min;
				stats.max = numericalData.max;
				stats.num_data = numericalData.num_data;
				// copy data
				numericalData.copy_data_to(ref stats.data);
			}
			return true;
		}

		/// <summary>
		/// Looks up one stored value for a data type at the first, last or midside node of a bolt
		/// section element. The band of the data type picks node, element or interface storage. Any
		/// missing container, unknown ID or absent node returns the MaxValue sentinel.
		/// </summary>
		public double getBoltValue(ulong dataType, ResultsBoltsMetaData.BoltSectionElement boltElement, ResultsBoltsMetaData.BoltSectionElementNodeType nodeType)
		{
			double res = double.MaxValue;
			if (dataType < (ulong)ResultsBoltsMetaData.BOLT_DATA_TYPES.TOTAL_BOLT_NODE_TYPES)
			{
				// Before the first read the containers are null, and every band returns the
				// sentinel.
				if (null != _nodeResults)
				{
					int nodeID = -1;
					switch (nodeType)
					{
						case ResultsBoltsMetaData.BoltSectionElementNodeType.FIRST:
							nodeID = boltElement.nodeIDs.Item1;
							break;
						case ResultsBoltsMetaData.BoltSectionElementNodeType.LAST:
							nodeID = boltElement.nodeIDs.Item2;
							break;
						case ResultsBoltsMetaData.BoltSectionElementNodeType.MIDSIDE:
							nodeID = boltElement.nodeIDs.Item3;
							break;
					}
					Vector3D displacement = null;
					// A MIDSIDE request on an element without a midside node has node ID -1 and
					// returns the sentinel.
					if (-1 != nodeID && _nodeResults.TryGetValue(nodeID, out displacement))
					{
						ResultsBoltsMetaData.BOLT_DATA_TYPES realDataType = (ResultsBoltsMetaData.BOLT_DATA_TYPES)dataType;
						// Null displacement means the bolt node was not read, so the solid result
						// at index node ID minus one is used.
						if (null == displacement)
						{
							var soildNodeDataType = ResultsBoltsMetaData.getSolidNodeDataType(realDataType);
							res = OtherMaterialResults.Solids.getNodalValue((ulong)nodeID - 1, (ulong)soildNodeDataType, null, null);
						}
						else
						{
							switch (realDataType)
							{
								case ResultsBoltsMetaData.BOLT_DATA_TYPES.BOLT_DISPLACEMENT_X:
									res = displacement.X;
									break;
								case ResultsBoltsMetaData.BOLT_DATA_TYPES.BOLT_DISPLACEMENT_Y:
									res = displacement.Y;
									break;
								case ResultsBoltsMetaData.BOLT_DATA_TYPES.BOLT_DISPLACEMENT_Z:
									res = displacement.Z;
									break;
							}
						}
					}
				}
			}
			else if (dataType < (ulong)ResultsBoltsMetaData.BOLT_DATA_TYPES.TOTAL_BOLT_ONLY_TYPES)
			{
				if (null != _elementResults)
				{
					ulong dataTypeIndex = dataType - (ulong)ResultsBoltsMetaData.BOLT_DATA_TYPES.TOTAL_BOLT_NODE_TYPES;
					// Element values are keyed by elementID.Item4, the same key the text reader
					// writes to.
					if (_elementResults[dataTypeIndex].ContainsKey(boltElement.elementID.Item4))
					{
						switch (nodeType)
						{
							case ResultsBoltsMetaData.BoltSectionElementNodeType.FIRST:
								res = _elementResults[dataTypeIndex][boltElement.elementID.Item4].Item1;
								break;
							case ResultsBoltsMetaData.BoltSectionElementNodeType.LAST:
								res = _elementResults[dataTypeIndex][boltElement.elementID.Item4].Item2;
								break;
							case ResultsBoltsMetaData.BoltSectionElementNodeType.MIDSIDE:
								res = _elementResults[dataTypeIndex][boltElement.elementID.Item4].Item3;
								break;
						}
					}
				}
			}
			else if (dataType < (ulong)ResultsBoltsMetaData.BOLT_DATA_TYPES.TOTAL_BOLT_AND_INTERFACE_TYPES)
			{
				// An interfaceElementID of -1 marks a bolt element with no interface element, so
				// interface types return the sentinel for it.
				if (null != _interfaceElementResults && -1 != boltElement.interfaceElementID)
				{
					ulong dataTypeIndex = dataType - (ulong)ResultsBoltsMetaData.BOLT_DATA_TYPES.TOTAL_BOLT_ONLY_TYPES;
					System.Tuple<double, double, double> nodalTuple;
					// A null tuple stored for the interface element is treated like a missing one.
					if (_interfaceElementResults[dataTypeIndex].ContainsKey(boltElement.interfaceElementID) && _interfaceElementResults[dataTypeIndex].TryGetValue(boltElement.interfaceElementID, out nodalTuple) && null != nodalTuple)
					{
						switch (nodeType)
						{
							case ResultsBoltsMetaData.BoltSectionElementNodeType.FIRST:
								res = nodalTuple.Item1;
								break;
							case ResultsBoltsMetaData.BoltSectionElementNodeType.LAST:
								res = nodalTuple.Item2;
								break;
							case ResultsBoltsMetaData.BoltSectionElementNodeType.MIDSIDE:
								res = nodalTuple.Item3;
								break;
						}
					}
				}
			}
			return res;
		}

	}
}
