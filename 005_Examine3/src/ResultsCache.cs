using System;
using System.Collections.Generic;
using devDept.Geometry;
using System.ComponentModel;
using System.Linq;
using LORRAVIA;
using Xceed.Wpf.Toolkit;
using Alphaleonis.Win32.Filesystem;
using static Examine3.PrepComputeFile;
using devDept.Eyeshot.Translators;

using static Examine3.Results;

namespace Examine3
{
	/// <summary>
	/// Cache of per-stage analysis results for one project, plus the mesh helper data (compute
	/// nodes, triangles, zone maps, joints, field point ranges) that every stage read depends on.
	/// Interstage ranges and user-defined ranges are kept in SolidsResultsMetaData.
	/// </summary>
	public class ResultsCache : PropertyChangedRaiser
	{
		public Examine3Project Project { get; private set; }

		public ResultsCache(Examine3Project proj)
		{
			Project = proj;

			_solidsResultsMetaData = new ResultsSolidsMetaData(this);
			_fieldPointsResultsMetaData = new ResultsFieldPointsMetaData(this);

			// Results Read Flags
			ResultsMetaDataRead = false;
			// Zero together with ResultsMetaDataRead being false is the "nothing loaded" state
			// that clearResults checks to return early.
			ResultsCRC = 0;

			// -1 means no stage was reported as failing; readResultsMetaData overwrites both
			// values.
			NonConvergenceStage = -1;
			EngineFailureStage = -1;

			// The helper file is read lazily on the first results read and reset by clearResults,
			// so a recompute forces it to be reread.
			_compHelperRead = false;
		}

		public bool ShowingDeformationContours
		{
			get { return _showingDeformationContours; }
			set
			{
				if (_showingDeformationContours != value)
				{
					_showingDeformationContours = value;
					RaisePropertyChanged("ShowingDeformationContours");
				}
			}
		}

		public bool ShowingDisplacementVectors
		{
			get { return _showingDisplacementVectors; }
			set
			{
				if (_showingDisplacementVectors != value)
				{
					_showingDisplacementVectors = value;
					RaisePropertyChanged("ShowingDisplacementVectors");
				}
			}
		}

		public bool ShowingYieldedJoints
		{
			get { return _showingYieldedJoints; }
			set
			{
				if (_showingYieldedJoints != value)
				{
					_showingYieldedJoints = value;
					RaisePropertyChanged("ShowingYieldedJoints");
				}
			}
		}
		private bool _showingDeformationContours;
		private bool _showingDisplacementVectors;
		private bool _showingYieldedJoints;

		public double DeformationScaleFactor
		{
			get { return _deformationScaleFactor; }
			set
			{
				if (_deformationScaleFactor != value)
				{
					_deformationScaleFactor = value;
					RaisePropertyChanged("DeformationScaleFactor");
				}
			}
		}

		public bool SuppressResultsUpdates { get; set; }

		/// <summary>
		/// Starts at 1 so deformed contours are drawn at true scale until the user changes it.
		/// </summary>
		private double _deformationScaleFactor = 1;

		private Dictionary<Stage, ResultsForStage> _stagedResults = new Dictionary<Stage, ResultsForStage>();

		public RFCGenericEventHandler UserDataUpdated;
		public RFCGenericEventHandler StrengthFactorUpdated;

		private List<Point3D> _computeNodes;
		private List<IndexTriangle> _computeTriangles;
		private Dictionary<Stage, List<int>> _visualizationZoneForTriangle;
		private Dictionary<int, List<int>> _originalZoneMap;
		private Dictionary<int, List<int>> _mergedZoneMap;
		private List<string> _originalZoneIndexToUID;
		private List<List<int>> _mergedZoneIndexToOriginalIndexList;
		private bool _compHelperRead;
		private Dictionary<Stage, List<List<int>>> _pointToOriginalZoneMap;
		/// <summary>
		/// Unlike _pointToOriginalZoneMap, each node here lists the raw original zone of every
		/// triangle that touches it, without the host rock / excavated remapping; material lookups
		/// by node use this map.
		/// </summary>
		private Dictionary<Stage, List<List<int>>> _pointToOriginalZoneMapNoRemap; // Unlike the normal pointToOriginalZoneMap, no filtering or finding the right zone/triangle becomes evident...
		private Dictionary<Stage, Dictionary<string, List<IndexTriangle>>> _stagedUIDTriangleMap; // The key of the outer dictionary is the stage, key of inner dictionary is UID of node, the list is all compute triangles within.
		/// <summary>
		/// Index of the last solid compute node. Joint nodes follow it, so joint node indices run
		/// from _lastSolidNodeIndex + 1 to _lastJointNodeIndex.
		/// </summary>
		private int _lastSolidNodeIndex;
		private int _lastJointNodeIndex;

		private List<JointCollection> _jointObjects;
		private List<Point3D> _jointNodes;
		private Dictionary<int, int> _jointDuplicateToOriginalMap;
		private List<IndexTriangle> _jointElements;

		/// <summary>
		/// Largest field point end index read from the helper file, passed on when field point
		/// results are post-processed.
		/// </summary>
		private int _lastRealFieldPoint;
		private Dictionary<string, Tuple<int, int>> _fieldPointUIDToNodeStartEnd;
		private Dictionary<int, int> _duplicateFieldPointToOriginalIndex;

		public Dictionary<string, Dictionary<int, FieldPointNodalResult>> _fieldPointResultMap;
		private int[] _zoneIndicesForFieldPoints;

		public List<MaterialData> FieldPointsToMaterialData;

		private UserDataSet _userData { get { return Results.userDataDetails.UserData; } }

		public IReadOnlyObservableKeyedCollection<string, UserDataEntry> UserData { get { return Results.userDataDetails.UserData; } }
		private Dictionary<ulong, string> _userDataIDToName { get { return Results.userDataDetails.UserDataIDToName; } }
		public IReadOnlyDictionary<ulong, string> UserDataIDToName { get { return Results.userDataDetails.UserDataIDToName; } }


		/// <summary>
		/// Maps a joint data type to the solid data type that stores the same quantity. Any value
		/// outside the six cases falls back to NORMAL_DISPLACEMENT.
		/// </summary>
		public static SOLID_DATA_TYPES GetSolidTypeEquivalentFromJointType(JointDataTypes dataType)
		{
			switch (dataType)
			{
				case JointDataTypes.NORMAL_DISPLACEMENT: return SOLID_DATA_TYPES.NORMAL_DISPLACEMENT;
				case JointDataTypes.TANGENTIAL_DISPLACEMENT: return SOLID_DATA_TYPES.TANGENTIAL_DISPLACEMENT;
				case JointDataTypes.NORMAL_STRESS: return SOLID_DATA_TYPES.NORMAL_STRESS;
				case JointDataTypes.SHEAR_STRESS: return SOLID_DATA_TYPES.SHEAR_STRESS;
				case JointDataTypes.SLIP: return SOLID_DATA_TYPES.SLIP_TENDENCY;
				case JointDataTypes.DILATION: return SOLID_DATA_TYPES.DILATION_TENDENCY;
			}
			return SOLID_DATA_TYPES.NORMAL_DISPLACEMENT; // Should never hit this line
		}

		/// <summary>
		/// Returns false for the built-in joint types 33 to 38 and for any user-defined expression
		/// that uses a joint variable of the current stage; everything else counts as a non-joint
		/// result.
		/// </summary>
		public bool NonJointResult(ulong dataType)
		{
			if (dataType == 33 || dataType == 34 || dataType == 35 ||
				dataType == 36 || dataType == 37 || dataType == 38)
			{
				return false;
			}
			foreach (var result in Project.CachedResults.UserData)
			{
				if (result.ID == dataType)
				{
					// Only the THIS-stage label of each joint variable is checked, so an
					// expression that refers to joint variables only through another stage type is
					// still treated as non-joint.
					foreach (UserDataSolidVars i in getAllUserDataVarTypesForCategory(UserDataSolidVarCategories.JOINTS))
					{
						var label = userDataVarTypeToLabel(i, DataStageType.THIS);
						if (result.parser.getVarNames().Contains(label))
						{
							return false;
						}
					}
				}
			}
			return true;
		}
		

		/// <summary>
		/// Returns node index -&gt; value for one volume or field point UID at currentStage. When a
		/// reference stage is given, its value at the same node index is subtracted. For example,
		/// 12.0 at the current stage and 10.5 at the reference stage give 1.5. Returns null if the
		/// current stage is not cached, the UID has no results, or resultType is neither solid nor
		/// field point.
		/// </summary>
		public static Dictionary<int, double> GetAllNodalResults(ResultsCache results, Stage currentStage, Stage referenceStage, ResultType resultType, string nodeUID, ulong dataType)
		{
			Dictionary<int, double> resultDictionary = null;
			ResultsForStage cStage = null;
			ResultsForStage rStage = null;
			if (!results.StagedResults.TryGetValue(currentStage, out cStage))
			{
				return null;
			}
			// We don't care whether the reference stage is read or not.
			if (referenceStage != null)
			{
				results.StagedResults.TryGetValue(referenceStage, out rStage);
			}
			if (resultType == ResultType.SOLID_RESULT)
			{
				Dictionary<int, SolidNodalResult> nodeResults;
				if (!cStage.Solids.VolumeResultMap.TryGetValue(nodeUID, out nodeResults) || nodeResults == null || !nodeResults.Any())
				{
					return null;
				}
				Dictionary<int, SolidNodalResult> nodeResultsReference = null;
				if (rStage != null)
				{
					rStage.Solids.VolumeResultMap.TryGetValue(nodeUID, out nodeResultsReference);
				}
				resultDictionary = new Dictionary<int, double>(nodeResults.Count);
				foreach (var nodalResult in nodeResults)
				{
					var result = nodalResult.Value.GetResult(dataType);
					// A node with no counterpart in the reference stage keeps its absolute value
					// rather than being dropped.
					if ((nodeResultsReference != null) && (nodeResultsReference.ContainsKey(nodalResult.Key)))
					{
						result -= nodeResultsReference[nodalResult.Key].GetResult(dataType);
					}
					resultDictionary.Add(nodalResult.Key, result);
				}
				return resultDictionary;
			}
			else if (resultType == ResultType.FIELD_POINT_RESULT)
			{
				Dictionary<int, FieldPointNodalResult> nodeResults;
				if (!cStage.FieldPoints.FieldPointResultMap.TryGetValue(nodeUID, out nodeResults) || nodeResults == null || !nodeResults.Any())
				{
					return null;
				}
				Dictionary<int, FieldPointNodalResult> nodeResultsReference = null;
				if (rStage != null)
				{
					rStage.FieldPoints.FieldPointResultMap.TryGetValue(nodeUID, out nodeResultsReference);
				}
				resultDictionary = new Dictionary<int, double>(nodeResults.Count);
				foreach (var nodalResult in nodeResults)
				{
					var result = nodalResult.Value.GetResult(dataType);
					if ((nodeResultsReference != null) && (nodeResultsReference.ContainsKey(nodalResult.Key)))
					{
						result -= nodeResultsReference[nodalResult.Key].GetResult(dataType);
					}
					resultDictionary.Add(nodalResult.Key, result);
				}
				return resultDictionary;
			}
			return null;
		}

		/// <summary>
		/// Recomputes user-defined values in every cached stage, then their ranges, then notifies
		/// listeners. The ranges must follow the recompute because they are built from the
		/// per-stage summary stats.
		/// </summary>
		public void RefreshUserData()
		{

			foreach (var stageResult in StagedResults.Values)
			{
				stageResult.Solids.ComputeUserData();
				stageResult.FieldPoints.ComputeUserData();
			}
			foreach (var i in _userData)
			{
				updateUserDataRange(i);
			}
			UserDataUpdated?.Invoke();
		}



		/// <summary>
		/// Union of the built-in solid types that all user-defined expressions depend on, so they
		/// can be read before the expressions are evaluated.
		/// </summary>
		public static HashSet<SOLID_DATA_TYPES> GetDataTypeDepenciesForUserDataSet()
		{
			HashSet<SOLID_DATA_TYPES> dependencySolidTypes = new HashSet<SOLID_DATA_TYPES>();
			foreach (var userData in Results.userDataDetails.UserData)
			{
				dependencySolidTypes.AddRange(GetDataTypeDependencyForUserData(userData));
			}
			return dependencySolidTypes;
		}


		/// <summary>
		/// Only the stress, joint and material-data variables of the current stage (THIS) are
		/// checked. Variables in other categories, or with no solid type equivalent, add nothing.
		/// </summary>
		public static HashSet<SOLID_DATA_TYPES> GetDataTypeDependencyForUserData(UserDataEntry entry)
		{
			HashSet<SOLID_DATA_TYPES> dependencySolidTypes = new HashSet<SOLID_DATA_TYPES>();
			var varsInUserData = entry.parser.getVarNames();
			// Stresses
			foreach (UserDataSolidVars v in getAllUserDataVarTypesForCategory(UserDataSolidVarCategories.STRESS))
			{
				var name = userDataVarTypeToLabel(v, DataStageType.THIS);
				SOLID_DATA_TYPES t;
				if (varsInUserData.Contains(name))
				{
					if (GetDataTypeFromUserDataVar(v, out t))
					{
						dependencySolidTypes.Add(t);
					}
				}
			}
			foreach (UserDataSolidVars v in getAllUserDataVarTypesForCategory(UserDataSolidVarCategories.JOINTS))
			{
				var name = userDataVarTypeToLabel(v, DataStageType.THIS);
				SOLID_DATA_TYPES t;
				if (varsInUserData.Contains(name))
				{
					if (GetDataTypeFromUserDataVar(v, out t))
					{
						dependencySolidTypes.Add(t);
					}
				}
			}
			foreach (UserDataSolidVars v in getAllUserDataVarTypesForCategory(UserDataSolidVarCategories.MATERIAL_DATA))
			{
				var name = userDataVarTypeToLabel(v, DataStageType.THIS);
				SOLID_DATA_TYPES t;
				if (varsInUserData.Contains(name))
				{
					if (GetDataTypeFromUserDataVar(v, out t))
					{
						dependencySolidTypes.Add(t);
					}
				}
			}

			return dependencySolidTypes;
		}

		/// <summary>
		/// Returns false, with dt set to a placeholder, for user variables that have no stored
		/// solid data type.
		/// </summary>
		private static bool GetDataTypeFromUserDataVar(UserDataSolidVars type, out SOLID_DATA_TYPES dt)
		{
			switch (type)
			{
				case UserDataSolidVars.SIGMA_1: dt = SOLID_DATA_TYPES.SIGMA_1; return true;
				case UserDataSolidVars.SIGMA_2: dt = SOLID_DATA_TYPES.SIGMA_2; return true;
				case UserDataSolidVars.SIGMA_3: dt = SOLID_DATA_TYPES.SIGMA_3; return true;
				case UserDataSolidVars.STRESS_MEAN: dt = SOLID_DATA_TYPES.MEAN_STRESS; return true;
				case UserDataSolidVars.DIFFERENTIAL_STRESS: dt = SOLID_DATA_TYPES.DIFFERENTIAL_STRESS; return true;
				case UserDataSolidVars.VON_MISES_STRESS: dt = SOLID_DATA_TYPES.VON_MISES_STRESS; return true;
				case UserDataSolidVars.ANGELIER_STRESS_RATIO: dt = SOLID_DATA_TYPES.ANGELIER_STRESS_RATIO; return true;
				case UserDataSolidVars.SPALLING: dt = SOLID_DATA_TYPES.SPALLING; return true;
				case UserDataSolidVars.SIGMA_XX: dt = SOLID_DATA_TYPES.SIGMA_XX; return true;
				case UserDataSolidVars.SIGMA_YY: dt = SOLID_DATA_TYPES.SIGMA_YY; return true;
				case UserDataSolidVars.SIGMA_ZZ: dt = SOLID_DATA_TYPES.SIGMA_ZZ; return true;
				case UserDataSolidVars.SIGMA_XY: dt = SOLID_DATA_TYPES.SIGMA_XY; return true;
				case UserDataSolidVars.SIGMA_YZ: dt = SOLID_DATA_TYPES.SIGMA_YZ; return true;
				case UserDataSolidVars.SIGMA_XZ: dt = SOLID_DATA_TYPES.SIGMA_XZ; return true;
				case UserDataSolidVars.DISP_X: dt = SOLID_DATA_TYPES.DISPLACEMENT_X; return true;
				case UserDataSolidVars.DISP_Y: dt = SOLID_DATA_TYPES.DISPLACEMENT_Y; return true;
				case UserDataSolidVars.DISP_Z: dt = SOLID_DATA_TYPES.DISPLACEMENT_Z; return true;
				case UserDataSolidVars.DISP_TOTAL: dt = SOLID_DATA_TYPES.TOTAL_DISPLACEMENT; return true;
				case UserDataSolidVars.STRENGTH_FACTOR: dt = SOLID_DATA_TYPES.STRENGTH_FACTOR; return true;
				case UserDataSolidVars.POISSON_RATIO: dt = SOLID_DATA_TYPES.POISSON_RATIO; return true;
				case UserDataSolidVars.YOUNGS_MODULUS: dt = SOLID_DATA_TYPES.YOUNGS_MODULUS; return true;
				case UserDataSolidVars.COMPRESSIVE_STRENGTH: dt = SOLID_DATA_TYPES.COMPRESSIVE_STRENGTH; return true;
				case UserDataSolidVars.MB_PARAM: dt = SOLID_DATA_TYPES.MB_PARAM; return true;
				case UserDataSolidVars.S_PARAM: dt = SOLID_DATA_TYPES.S_PARAM; return true;
				case UserDataSolidVars.A_PARAM: dt = SOLID_DATA_TYPES.A_PARAM; return true;
				case UserDataSolidVars.PEAK_COHESION: dt = SOLID_DATA_TYPES.PEAK_COHESION; return true;
				case UserDataSolidVars.PEAK_FRICTION_ANGLE: dt = SOLID_DATA_TYPES.PEAK_FRICTION_ANGLE; return true;
				case UserDataSolidVars.PEAK_TENSILE_STRENGTH: dt = SOLID_DATA_TYPES.PEAK_TENSILE_STRENGTH; return true;
				case UserDataSolidVars.NORMAL_DISPLACEMENT: dt = SOLID_DATA_TYPES.NORMAL_DISPLACEMENT; return true;
				case UserDataSolidVars.TANGENTIAL_DISPLACEMENT: dt = SOLID_DATA_TYPES.TANGENTIAL_DISPLACEMENT; return true;
				case UserDataSolidVars.NORMAL_STRESS: dt = SOLID_DATA_TYPES.NORMAL_STRESS; return true;
				case UserDataSolidVars.SHEAR_STRESS: dt = SOLID_DATA_TYPES.SHEAR_STRESS; return true;
				case UserDataSolidVars.SLIP_TENDENCY: dt = SOLID_DATA_TYPES.SLIP_TENDENCY; return true;
				case UserDataSolidVars.DILATION_TENDENCY: dt = SOLID_DATA_TYPES.DILATION_TENDENCY; return true;
			}
			dt = SOLID_DATA_TYPES.TOTAL_DISPLACEMENT;
			return false;
		}

		#region Methods for modifying user data currently in the cache.
		/// <summary>
		/// Adding an entry whose name already exists replaces it, and its ID-to-name entry is
		/// replaced as well, so re-adding an edited expression does not throw on a duplicate key.
		/// </summary>
		public void addUserData(IEnumerable<UserDataEntry> userDataIDsAndEntries)
		{
			foreach (var uDataIDAndEntry in userDataIDsAndEntries)
			{
				// First check if we already have this user-defined value, in which case it is being recaptured and we need to remove it first
				if (_userData.ReadOnlyContainsKey(uDataIDAndEntry.Name))
				{
					_userData.Remove(uDataIDAndEntry.Name);
				}
				// Now actually add it
				_userData.Add(uDataIDAndEntry);
				if (_userDataIDToName.ContainsKey(uDataIDAndEntry.ID))
				{
					_userDataIDToName.Remove(uDataIDAndEntry.ID);
				}
				_userDataIDToName.Add(uDataIDAndEntry.ID, uDataIDAndEntry.Name);
			}

			// Update results currently in the cache
			foreach (var resultsStage in StagedResults.Values)
			{
				resultsStage.Solids.addUserData(userDataIDsAndEntries);
				resultsStage.FieldPoints.addUserData(userDataIDsAndEntries);
			}

			// Update ranges for new user data sets
			foreach (var uDataEntry in userDataIDsAndEntries)
			{
				updateUserDataRange(uDataEntry);
			}

			UserDataUpdated?.Invoke();
		}



		/// <summary>
		/// Sets the interstage range of one user-defined value to the union of its min and max over
		/// all stages already read. If no stage is read, the stored range is (double.MaxValue,
		/// double.MinValue) and is still marked RANGE_READY.
		/// </summary>
		protected void updateUserDataRange(UserDataEntry userData)
		{
			// Update the range with gotten from combining the globally stored range for the indicated solid type with the newly computed user values
			// The range for a zone should be the range for all nodes in that zone, so there can be no internal boundaries
			double newUserMin = double.MaxValue;
			double newUserMax = double.MinValue;
			foreach (var stageResults in StagedResults)
			{
				if (stageResults.Value.StageRead)
				{
					// Make sure the results have been computed so summary stats are tracked.
					if (!stageResults.Value.Solids.SummaryStats.TryGetValue(userData.ID, out _))
					{
						stageResults.Value.CreateSolidStatsFromAllResults();
					}
					// Union existing min/max with read values for this user-defined data set
					var stageMin = stageResults.Value.Solids.SummaryStats[userData.ID].min;
					var stageMax = stageResults.Value.Solids.SummaryStats[userData.ID].max;
					newUserMin = Math.Min(newUserMin, stageMin);
					newUserMax = Math.Max(newUserMax, stageMax);
				}
			}
			SolidsResultsMetaData.addModelSolidRange(userData.ID, Tuple.Create(newUserMin, newUserMax, RangeReadiness.RANGE_READY));
		}

		/// <summary>
		/// Removes user data from cached solids results, global ranges and the name maps. Field
		/// point results are not touched here.
		/// </summary>
		public void discardUserData(IEnumerable<ulong> userDataIDs)
		{
			foreach (var stageResults in StagedResults.Values)
			{
				stageResults.Solids.discardUserData(userDataIDs);
			}
			foreach (var userDataID in userDataIDs)
			{
				SolidsResultsMetaData.discardModelSolidRange(userDataID);

				if (_userDataIDToName.ContainsKey(userDataID))
				{
					string name = _userDataIDToName[userDataID];
					_userDataIDToName.Remove(userDataID);
					_userData.Remove(name);
				}

			}
		}
		#endregion

		/// <summary>
		/// Project path without its extension, e.g. "C:\p\model.ex3" gives "C:\p\model". All
		/// result, helper and CRC file names are built from it.
		/// </summary>
		public string BaseFileName
		{
			get
			{
				return Alphaleonis.Win32.Filesystem.Path.GetDirectoryName(Project.Location) + Alphaleonis.Win32.Filesystem.Path.DirectorySeparatorChar + Alphaleonis.Win32.Filesystem.Path.GetFileNameWithoutExtension(Project.Location);
			}
		}

		#region Results Read Flags

		/// <summary>
		/// Gets whether metadata (like convergence data) has been read for results.
		/// </summary>
		public bool ResultsMetaDataRead
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the results CRC if results have been read.
		/// </summary>
		public ulong ResultsCRC
		{
			get;
			private set;
		}
		#endregion Results Read Flags

		public IReadOnlyDictionary<Stage, ResultsForStage> StagedResults
		{
			get { return _stagedResults; }

		}

		public int NonConvergenceStage { get; private set; }

		public int EngineFailureStage { get; private set; }

		/// <summary>
		/// Drops all cached stages and ranges and forces the helper file to be reread. A preview
		/// change is raised before and a change after, with the same "ClearResults" context, so
		/// listeners can tell this origin apart.
		/// </summary>
		public void clearResults()
		{
			if (ResultsCRC == 0 && ResultsMetaDataRead == false) { return; } // No Results to Clear

			Dictionary<string, object> propertyChangeContext = new Dictionary<string, object> { { "Origin", "ClearResults" } };
			PreviewPropertyChange("ResultsReadForAllStages", NoDataObject.Instance, false, propertyChangeContext);

			// Results Read Flags
			ResultsCRC = 0;
			ResultsMetaDataRead = false;

			// Clear the global cache of possible results for rending.
			SolidsResultsMetaData.clearModelSolidRanges();

			NonConvergenceStage = -1;
			EngineFailureStage = -1;

			_stagedResults.Clear();

			_compHelperRead = false;

			RaisePropertyChanged("ResultsReadForAllStages", NoDataObject.Instance, false, propertyChangeContext);
		}

		/// <summary>
		/// Counts the stages marked StageRead. Every requested type gets that same count, since
		/// reading is not tracked per type here.
		/// </summary>
		public void getTotalNumStagesRead(IEnumerable<ulong> solidTypes, out int totalNumStagesRead, out Dictionary<ulong, int> solidTypesTotalNumStagesRead)
		{
			totalNumStagesRead = 0;
			solidTypesTotalNumStagesRead = new Dictionary<ulong, int>();
			foreach (var stageResults in StagedResults)
			{
				if (stageResults.Value.StageRead)
				{
					totalNumStagesRead++;
					foreach (var solidType in solidTypes)
					{
						if (solidTypesTotalNumStagesRead.ContainsKey(solidType))
						{
							solidTypesTotalNumStagesRead[solidType]++;
						}
						else
						{
							solidTypesTotalNumStagesRead.Add(solidType, 1);
						}
					}
				}
			}
		}




		// Handles multiple concerns regarding loading all of the results files
		// or preparing for the loading of all of the results files.
		// This should be executed if solid data is used or if the mesh is outdated.
		public void readAllResults(bool clearExistingResults, Tuple<SortedStageSet, HashSet<ulong>> stagesAndSolidDataToRead,
			Dictionary<string, object> propertyChangeContext, bool automating)
		{
			// While this flag is set, nothing is read and no existing results are cleared.
			if (SuppressResultsUpdates)
			{
				return;
			}

			if (clearExistingResults)
			{
				clearResults();
			}

			Project.UsedProperties.Refresh();
			Project.NotifyUserOfOutdatedResultsIfNecessary();

			var allSolidTypes = SolidsResultsMetaData.getAllSolidDataTypes(true);
			// Must run before the stage reads, because readResultsForStage does nothing unless
			// ResultsMetaDataRead is true.
			readResultsMetaData();

			ReadResultsArgs args = new ReadResultsArgs(stagesAndSolidDataToRead, propertyChangeContext);
			DoWorkEventArgs doWorkEventArgs = new DoWorkEventArgs(args);
			this.ReadResultsWithProgress(null, doWorkEventArgs, automating);

			// If all of the results are read, set ranges.
			int totalNumStagesRead;
			Dictionary<ulong, int> solidTypesTotalNumStagesRead;
			getTotalNumStagesRead(allSolidTypes, out totalNumStagesRead, out solidTypesTotalNumStagesRead);
			int totalNumStages = Project.Stages.Count;
			if (totalNumStagesRead == totalNumStages)
			{
				foreach (var solidType in allSolidTypes)
				{
					// Uses >= here, whereas readResultsForStage requires an exact match. Both hold
					// once every stage is read.
					if (solidTypesTotalNumStagesRead.ContainsKey(solidType) && (solidTypesTotalNumStagesRead[solidType] >= totalNumStages))
					{
						updateSolidInterstageRangeForType(solidType);
					}
				}
			}

			if (args.any_read)
			{
				RaisePropertyChanged("ResultsReadForAllStages", NoDataObject.Instance, true, propertyChangeContext);
			}
		}

		// Hack! Just explicitly do the range for strength factor.
		public void updateStrengthFactorInterstage()
		{
			// 21 is the solid data type passed here for strength factor.
			ulong solidType = 21;
			updateSolidInterstageRangeForType(solidType);
		}

		// For the given solid type, update its entry in the global interstage range entry, and set state of that range
		private void updateSolidInterstageRangeForType(ulong solidType)
		{
			// If all of the results are read, set ranges, but only if the range isn't already set.
			Results.RangeReadiness readiness = SolidsResultsMetaData.getInterstageRange(solidType, out double min, out double max);
			if (readiness != RangeReadiness.RANGE_READY)
			{
				// First, initialize with first solid for first stage
				min = double.MaxValue;
				max = double.MinValue;
				// Union all solids for all stages from the stage results.
				foreach (var stageResults in StagedResults)
				{
					if (stageResults.Value.StageRead)
					{
						// Indexes SummaryStats directly, so every read stage must already hold
						// stats for this type or a KeyNotFoundException is thrown.
						var localMin = stageResults.Value.Solids.SummaryStats[solidType].min;
						var localMax = stageResults.Value.Solids.SummaryStats[solidType].max;
						if ((Math.Abs(localMin) < double.MaxValue) && (Math.Abs(localMax) < double.MaxValue))
						{
							min = Math.Min(min, localMin);
							max = Math.Max(max, localMax);
						}
					}
				}
				// Now store the range and mark it as ready
				readiness = RangeReadiness.NOT_APPLICABLE;
				if ((Math.Abs(min) < double.MaxValue) && (Math.Abs(max) < double.MaxValue))
				{
					readiness = RangeReadiness.RANGE_READY;
				}
				SolidsResultsMetaData.addModelSolidRange(solidType, Tuple.Create(min, max, readiness));
			}
		}

		private class ReadResultsArgs
		{
			public ReadResultsArgs(Tuple<SortedStageSet, HashSet<ulong>> stagesAndSolidDataToRead, Dictionary<string, object> propertyChangeContext)
			{
				any_read = false;
				this.StagesAndSolidDataToRead = stagesAndSolidDataToRead;
				this.PropertyChangeContext = propertyChangeContext;
			}
			public Tuple<SortedStageSet, HashSet<ulong>> StagesAndSolidDataToRead { get; private set; }
			public Dictionary<string, object> PropertyChangeContext { get; private set; }

			public bool any_read;
		}



		/// <summary>
		/// Signature matches a DoWork handler so it can also run on a background worker. With a
		/// null sender no progress is reported and no cancel is checked.
		/// </summary>
		private void ReadResultsWithProgress(object sender, DoWorkEventArgs args, bool automating)
		{
			RFCBackgroundWorker bw = sender as RFCBackgroundWorker;
			var readArgs = args.Argument as ReadResultsArgs;

			SortedStageSet stages = readArgs.StagesAndSolidDataToRead.Item1;
			_ = readArgs.StagesAndSolidDataToRead.Item2;
			Dictionary<string, object> propertyChangeContext = readArgs.PropertyChangeContext;

			// Read files that are necessary for basically any results filtering or rendering.
			if (!this._compHelperRead)
			{
				// If the helper file is missing or unreadable, no stage is read and any_read stays
				// false.
				this._compHelperRead = ReadModelInformationFromBinaryComputeHelper();
			}
			if (!this._compHelperRead)
			{
				readArgs.any_read = false;
				return;
			}

			// Make sure we have a results-per-stage entry for all stages we want to read
			bool any_read = false; 
			int i = 0;

			foreach (Stage stage in stages)
			{
				var didReadFlags = readResultsForStage(i, stages.Count, false, stage, propertyChangeContext, bw, automating);
				i++;
				if (bw != null && bw.CancellationPending)
				{
					// Check if cancellation is pending. If it is, exit the loop. 
					break;
				}
				// A read error stops the rest of the stages, because in that case the results have
				// already been cleared and the files deleted.
				if (didReadFlags.ReadError)
				{
					break;
				}
				// A non-null result counts as a read even when the stage was already cached,
				// because readResultsForStage returns the cached entry.
				any_read = any_read || didReadFlags != null;
			}

			// This forces a refresh of the progress bar as a status report on the first stage read
			if (bw != null)
			{
				string cleanup_string = "Done!";
				bw.ReportProgress(100, cleanup_string);
			}
			
			readArgs.any_read = any_read;
			if (bw != null)
			{
				bw.Result = readArgs;
			}
			else
			{
				args.Result = readArgs;
			}
		}

		// This function reads data safety and generally low-memory usage metadata.  However, it's somewhat
		// overly descriptively named in the case of the actual "meta data" (convergence yes/no)
		public void readResultsMetaData()
		{
			// Check if the results for this file were actually computed, or if the run just did nothing at all (and isn't a model preview).
			int computeErrorStage = -1;
			getDidNotCompute(BaseFileName, this.Project, out computeErrorStage);
			EngineFailureStage = computeErrorStage;

			// Check if that stage succeeded in converging, or if it gave partial results computed without "failing".
			int convergedErrorStage = -1;
			getDidNotConverge(BaseFileName, this.Project, out convergedErrorStage);
			NonConvergenceStage = convergedErrorStage;

			ResultsMetaDataRead = true;
			ResultsCRC = GetResultsCRC();
		}


		/// <summary>
		/// Groups compute triangles by the UID of their per-stage visualization zone. This relies
		/// on _visualizationZoneForTriangle[stage] running parallel to _computeTriangles, one entry
		/// per triangle.
		/// </summary>
		private void ConstructTriangleUIDMap()
		{
			// Construct a mapping from  a UID for a volume region that is in the model to all of the triangle that make up that volume from the compute mesh.
			// The key of the outer dictionary is the stage, key of inner dictionary is UID of node, the list is all compute triangles within.
			if (_visualizationZoneForTriangle != null && _computeTriangles != null && _originalZoneIndexToUID != null)
			{
				_stagedUIDTriangleMap = new Dictionary<Stage, Dictionary<string, List<IndexTriangle>>>(Project.Stages.Count);
				foreach (var stage in Project.Stages)
				{
					_stagedUIDTriangleMap[stage] = new Dictionary<string, List<IndexTriangle>>();
					for (int i = 0; i < _visualizationZoneForTriangle[stage].Count; i++)
					{
						var zoneForTriangle = _visualizationZoneForTriangle[stage][i];
						var nameForIndex = _originalZoneIndexToUID[zoneForTriangle];
						if (!_stagedUIDTriangleMap[stage].ContainsKey(nameForIndex))
						{
							_stagedUIDTriangleMap[stage].Add(nameForIndex, new List<IndexTriangle> { _computeTriangles[i] });
						}
						else
						{
							_stagedUIDTriangleMap[stage][nameForIndex].Add(_computeTriangles[i]);
						}
					}
				}
			}
		}

		/// <summary>
		/// Gets a list of index triangles from compute mesh that make up the volume of whose unique identifier is indicated.
		/// </summary>
		/// <param name="UIDForVolume">The unique identifier for a given volume in the model</param>
		/// <returns>A list of all of the triangles that describe the volume region in the compute mesh</returns>
		public List< IndexTriangle> GetTrianglesForVolume(string UIDForVolume, Stage currentStage)
		{
			if (_stagedUIDTriangleMap != null)
			{
				Dictionary<string, List<IndexTriangle>> theMapForStage;
				if (_stagedUIDTriangleMap.TryGetValue(currentStage, out theMapForStage))
				{
					if (theMapForStage.TryGetValue(UIDForVolume, out var theList))
					{
						return theList;
					}
				}
			}
			return null;
		}

		public bool MaterialDataIncluded { get; private set; }
		public bool NewJointTypesRead { get; set; }



		public enum JointDataTypes
		{
			[Description("Normal Displacement")] NORMAL_DISPLACEMENT,
			[Description("Tangential Displacement")] TANGENTIAL_DISPLACEMENT,
			[Description("Normal Stress")] NORMAL_STRESS,
			[Description("Shear Stress")] SHEAR_STRESS,
			[Description("Slip Tendency")] SLIP,
			[Description("Dilation Tendency")] DILATION
		}

		public static string GetIconForJointDataTypes(JointDataTypes i)
		{
			switch (i)
			{
				case JointDataTypes.NORMAL_DISPLACEMENT: return ResultsSolidsMetaData.predefinedDataTypeToIcon(33);
				case JointDataTypes.TANGENTIAL_DISPLACEMENT: return ResultsSolidsMetaData.predefinedDataTypeToIcon(34);
				case JointDataTypes.NORMAL_STRESS: return ResultsSolidsMetaData.predefinedDataTypeToIcon(35);
				case JointDataTypes.SHEAR_STRESS: return ResultsSolidsMetaData.predefinedDataTypeToIcon(36);
				case JointDataTypes.SLIP: return ResultsSolidsMetaData.predefinedDataTypeToIcon(37);
				case JointDataTypes.DILATION: return ResultsSolidsMetaData.predefinedDataTypeToIcon(38);
				default: return "";
			}
		}

		/// <summary>
		/// Returns the material of the last zone touching the node, or the host rock material as
		/// soon as an "external" zone is met. Returns null for a node index beyond the map. Throws
		/// if the stage is not in the map or if a UID is not a GeometryNode.
		/// </summary>
		public MaterialData GetMaterialDataFromSolidNodeIndex(int nodeIndex, Stage stage)
		{
			MaterialData mData = null;
			var dict = _pointToOriginalZoneMapNoRemap[stage];
			if(nodeIndex < dict.Count)
			{
				var zoneList = dict[nodeIndex];
				foreach(var zone in zoneList)
				{
					string UID = _originalZoneIndexToUID[zone];
					// What if the material is null? External?
					if(UID == "external")
					{
						mData = Project.HostRockMaterialObject();
						break;
					}
					mData = (Project.Examine3ModelGraph.getNodeFromID(UID) as GeometryNode).AppliedProperties[stage] as MaterialData;
				}
			}
			return mData;
		}

		public List<int> GetZonesForFieldPoints()
		{
			return _zoneIndicesForFieldPoints != null ? _zoneIndicesForFieldPoints.ToList() : new List<int>();
		}

		/// <summary>
		/// Uses only the first original zone of the merged zone. Returns null if the merged zone
		/// lists none.
		/// </summary>
		public MaterialData GetMaterialDataForFieldPoint(int zoneID, Stage stage)
		{

			foreach (var originalZone in _mergedZoneIndexToOriginalIndexList[zoneID])
			{
				string UID = _originalZoneIndexToUID[originalZone];
				// What if the material is null? External?
				if (UID == "external")
				{
					return Project.HostRockMaterialObject(); // This also shouldn't be possible..
				}
				return (Project.Examine3ModelGraph.getNodeFromID(UID) as GeometryNode).AppliedProperties[stage] as MaterialData;
			}
			return null;
		}

		/// <summary>
		/// Gets a list of IndexTriangles that describe the three-dimensional region contained within the specified model volume.
		/// Derived from the mapping set of compute nodes to output nodes.  Uses the original zone (as opposed to the merged 
		/// zone as in GetTrianglesForVolume()).  This function shouldn't necessarily be used if a single node is shared between
		/// two zones, but this function won't be burned since this information is not included in the plain compute triangles.
		/// </summary>
		/// <param name="UIDForVolume">The unique ID of a three-dimensional region of a model volume.</param>
		/// <returns>All of the triangles that make up the given volume.</returns>
		public List<IndexTriangle> GetTrianglesFromOriginalZoneMap(string UIDForVolume)
		{
			if (_computeTriangles != null)
			{
				List<IndexTriangle> output = new List<IndexTriangle>();
				int index = _originalZoneIndexToUID.IndexOf(UIDForVolume);
				if (index != -1)
				{
					if (!_originalZoneMap.TryGetValue(index, out List<int> trianglesForZone))
					{
						return null;
					}
					for (int i = 0; i < trianglesForZone.Count; i++)
					{
						output.Add(_computeTriangles[trianglesForZone[i]]);
					}
				}
				return output;
			}
			return null;
		}

		/// <summary>
		/// Builds one material per entry of the field point zone list. An entry of -1 gives null.
		/// The outer loop over field point nodes does not change the result, since each pass writes
		/// the same values.
		/// </summary>
		public bool GetFieldPointMaterialData(Stage stage)
		{
			var ozonetoUID = OZoneToMaterial(stage);
			var allFieldPointNodes = Project.Examine3ModelGraph.Nodes.OfType<FieldPointNode>().ToList();
			var allZonesForFieldPoints = GetZonesForFieldPoints();
			if (allZonesForFieldPoints.Count != 0)
			{
				MaterialData[] allMaterialsForFieldPoints = new MaterialData[allZonesForFieldPoints.Count];
				for (int i = 0; i < allFieldPointNodes.Count; i++)
				{
					var fieldPointNode = allFieldPointNodes[i];
					for (int j=0; j<allZonesForFieldPoints.Count; j++)
					{
						int indexOfVolume = allZonesForFieldPoints[j];
						if(indexOfVolume == -1)
						{
							allMaterialsForFieldPoints[j] = null;
							continue;
						}
						string actualUID = _originalZoneIndexToUID[indexOfVolume];
						MaterialData mData = ozonetoUID[actualUID];
						allMaterialsForFieldPoints[j] = mData;
					}
				}
				FieldPointsToMaterialData = allMaterialsForFieldPoints.ToList();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Keyed by original zone UID. "external" maps to the host rock material. Throws if two
		/// zones share a UID or if a UID is not a GeometryNode.
		/// </summary>
		public Dictionary<string, MaterialData> OZoneToMaterial(Stage stage)
		{
			Dictionary<string, MaterialData> dict = new Dictionary<string, MaterialData>();
			for (int i = 0; i < _originalZoneIndexToUID.Count; i++)
			{
				string UID = _originalZoneIndexToUID[i];
				if (UID == "external")
				{
					dict.Add(UID, Project.HostRockMaterialObject());
				}
				else
				{
					var realNode = Project.Examine3ModelGraph.getNodeFromID(UID) as GeometryNode;
					dict.Add(UID, realNode.AppliedProperties[stage] as MaterialData);
				}
			}
			return dict;
		}

		/// <summary>
		/// Returns the first merged zone that contains the original zone, or -1. An unknown UID
		/// searches for -1 and so also normally gives -1.
		/// </summary>
		public int GetMergedZoneIndexFromOriginalUID(string zone)
		{
			int originalIndex = _originalZoneIndexToUID.IndexOf(zone);
			for (int i = 0; i < _mergedZoneIndexToOriginalIndexList.Count; i++)
			{
				if (_mergedZoneIndexToOriginalIndexList[i].Contains(originalIndex))
				{
					return i;
				}
			}
			return -1;
		}

		// If needed in binary search form, should sort during file reading.
		public List<Point3D> GetComputeNodes()
		{
			return _computeNodes;
		}

		public List<Point3D> GetJointNodes()
		{
			return _jointNodes;
		}

		/// <summary>
		/// Returns elements from FirstElementIndex up to, but not including, LastElementIndex.
		/// </summary>
		public List<IndexTriangle> GetJointElements(string uid)
		{
			if (_jointObjects != null)
			{
				foreach (var o in _jointObjects)
				{
					if (o.UIDOfJoint == uid)
					{
						return _jointElements.GetRange(o.FirstElementIndex, (o.LastElementIndex - o.FirstElementIndex));
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Reads compute nodes, map between compute nodes and the output nodes from results, mesh geometry, and other
		/// meta data from a binary file that needs to have been previously generated.
		/// </summary>
		/// <returns>If the file exists and was read correctly.</returns>
		public bool ReadModelInformationFromBinaryComputeHelper()
		{
			// Set up
			_originalZoneMap = new Dictionary<int, List<int>>();
			_mergedZoneMap = new Dictionary<int, List<int>>();

			_pointToOriginalZoneMap = new Dictionary<Stage, List<List<int>>>(Project.NumStages);
			_pointToOriginalZoneMapNoRemap = new Dictionary<Stage, List<List<int>>>(Project.NumStages);

			var filename = Results.GetComputeHelperFilename(BaseFileName);
			if (File.Exists(filename))
			{
				SerialHierarchicalDocumentWithMetadata doc = new SerialHierarchicalDocumentWithMetadata();
				var element = doc.beginLoad(filename, "Node_Helper", out _, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
				if (element == null)
				{
					// Something went wrong reading the data.
					return false;
				}

				// Version gates used below: field point duplicates when the version is above 1.0,
				// joints from 1.007, field point zones from 1.025.
				double fileVersion = Convert.ToDouble(doc.getVersionMetadata("EXAMINE3_FILE_VERSION"));

				// Read compute nodes
				int numComputeNodes = element.ReadInt32();
				_computeNodes = new List<Point3D>(numComputeNodes);
				// Initialize the map from points/compute nodes in compute to points/nodes for graphics
				foreach (var stage in Project.Stages)
				{
					_pointToOriginalZoneMap[stage] = new List<List<int>>(numComputeNodes);
					_pointToOriginalZoneMapNoRemap[stage] = new List<List<int>>(numComputeNodes);
					for (int i = 0; i < numComputeNodes; i++)
					{
						_pointToOriginalZoneMap[stage].Add(new List<int>());
						_pointToOriginalZoneMapNoRemap[stage].Add(new List<int>());
					}
				}

				// Finally the actual reading
				for (int i = 0; i < numComputeNodes; i++)
				{
					double x = element.ReadDouble();
					double y = element.ReadDouble();
					double z = element.ReadDouble();
					_computeNodes.Add(new Point3D(x, y, z));
				}

				// Read zone indices to zone names
				int numZones = element.ReadInt32();
				_originalZoneIndexToUID = new List<string>(numZones);
				for (int i = 0; i < numZones; i++)
				{
					string zone = element.ReadString();
					_originalZoneIndexToUID.Add(zone);
				}

				// Read compute triangles
				int numComputeTriangles = element.ReadInt32();
				_computeTriangles = new List<IndexTriangle>(numComputeTriangles);
				_visualizationZoneForTriangle = new Dictionary<Stage, List<int>>();

				// Used for the logic to decide if the original zone is better or the merged zone is the better choice
				var isExternal = new Dictionary<Stage, Dictionary<string, bool>>(_originalZoneIndexToUID.Count);
				var isHostRock = new Dictionary<Stage, Dictionary<string, bool>>(_originalZoneIndexToUID.Count);
				foreach (var stage in Project.Stages)
				{
					isExternal.Add(stage, new Dictionary<string, bool>());
					// "external" is preset as host rock and not excavated. The Add calls below
					// would throw if a real node also had the UID "external".
					isExternal[stage]["external"] = false; // Already using plain "external" as a key for adding string nodes.  If this still exists in files, they should be replaced (they are wrong).
					isHostRock.Add(stage, new Dictionary<string, bool>());
					isHostRock[stage]["external"] = true;
					_visualizationZoneForTriangle.Add(stage, new List<int>(numComputeTriangles));
					foreach (var zone in _originalZoneIndexToUID)
					{
						foreach (var node in Project.Examine3ModelGraph.Nodes.OfType<GeometryNode>())
						{
							if (node.UID == zone)
							{
								// These are reference comparisons: a zone counts only if its
								// applied property is the very same material object.
								isExternal[stage].Add(zone, node.AppliedProperties[stage] == Project.ExcavatedMaterialOb());
								isHostRock[stage].Add(zone, node.AppliedProperties[stage] == Project.HostRockMaterialObject());
							}
						}
					}
				}

				// Read actual compute triangles
				for (int i = 0; i < numComputeTriangles; i++)
				{
					IndexTriangle newTriangle = new IndexTriangle();
					newTriangle.V1 = element.ReadInt32();
					newTriangle.V2 = element.ReadInt32();
					newTriangle.V3 = element.ReadInt32();
					_computeTriangles.Add(newTriangle);
					
					bool isFirst = element.ReadBoolean();

					int originalZoneIndex = element.ReadInt32();
					int mergedZoneIndex = element.ReadInt32();

					foreach (var stage in Project.Stages)
					{
						_pointToOriginalZoneMapNoRemap[stage][newTriangle.V1].Add(originalZoneIndex);
						_pointToOriginalZoneMapNoRemap[stage][newTriangle.V2].Add(originalZoneIndex);
						_pointToOriginalZoneMapNoRemap[stage][newTriangle.V3].Add(originalZoneIndex);

						// Picks the zone used to colour the triangle. The merged zone is used when
						// the triangle is a first face, its merged zone is excavated, and its
						// original zone is host rock. It is also used when the triangle is not a
						// first face and its original zone is host rock. Otherwise the original
						// zone is kept.
						int visualizationZoneIndex = -1;
						if ((isExternal[stage][_originalZoneIndexToUID[mergedZoneIndex]] && isHostRock[stage][_originalZoneIndexToUID[originalZoneIndex]]) && isFirst)
						{
							visualizationZoneIndex = mergedZoneIndex;
						}
						else if (isFirst)
						{
							visualizationZoneIndex = originalZoneIndex;
						}
						else if (isHostRock[stage][_originalZoneIndexToUID[originalZoneIndex]])
						{
							// Only mark the node as belonging to the host rock if it was hitting the host rock as its first non-host rock material.
							visualizationZoneIndex = mergedZoneIndex;
						}
						else
						{
							visualizationZoneIndex = originalZoneIndex;
						}

						_visualizationZoneForTriangle[stage].Add(visualizationZoneIndex);

						_pointToOriginalZoneMap[stage][newTriangle.V1].Add(visualizationZoneIndex);
						_pointToOriginalZoneMap[stage][newTriangle.V2].Add(visualizationZoneIndex);
						_pointToOriginalZoneMap[stage][newTriangle.V3].Add(visualizationZoneIndex);
					}

					// Zone Maps
					if (!_originalZoneMap.ContainsKey(originalZoneIndex))
					{
						_originalZoneMap[originalZoneIndex] = new List<int>();
					}
					_originalZoneMap[originalZoneIndex].Add(i);

					// The merged zone index is read again after the per-stage loop; the value read
					// earlier is the one used for visualization.
					int mergedZoneMapIndex = element.ReadInt32();
					if (!_mergedZoneMap.ContainsKey(mergedZoneMapIndex))
					{
						_mergedZoneMap[mergedZoneMapIndex] = new List<int>();
					}
					_mergedZoneMap[mergedZoneMapIndex].Add(i);
				}

				int numMergedZones = element.ReadInt32();
				_mergedZoneIndexToOriginalIndexList = new List<List<int>>(numMergedZones);
				for (int i = 0; i < numMergedZones; i++)
				{
					int numOriginalZones = element.ReadInt32();
					List<int> originalZones = new List<int>(numOriginalZones);
					for (int j = 0; j < numOriginalZones; j++)
					{
						originalZones.Add(element.ReadInt32());
					}
					_mergedZoneIndexToOriginalIndexList.Add(originalZones);
				}

				// Read starting elements for field point nodes
				int numNodesWithStartEnds = element.ReadInt32();
				_fieldPointUIDToNodeStartEnd = new Dictionary<string, Tuple<int, int>>(numNodesWithStartEnds);
				_lastRealFieldPoint = 0;
				for (int i = 0; i < numNodesWithStartEnds; i++)
				{
					string uid = element.ReadString();
					int start = element.ReadInt32();
					int end = element.ReadInt32();
					_lastRealFieldPoint = Math.Max(_lastRealFieldPoint, end);
					_fieldPointUIDToNodeStartEnd.Add(uid, new Tuple<int, int>(start, end));
				}

				// Optional, included in files of version 3.32 and above
				if (fileVersion > 1.0)
				{
					int numMappings = element.ReadInt32();
					_duplicateFieldPointToOriginalIndex = new Dictionary<int, int>(numMappings);
					for (int i = 0; i < numMappings; i++)
					{
						int pointIndex = element.ReadInt32();
						int numDups = element.ReadInt32();
						for (int j = 0; j < numDups; j++)
						{
							int dupIndex = element.ReadInt32();
							_duplicateFieldPointToOriginalIndex[dupIndex] = pointIndex;
						}
					}
				}

				// Now perform a couple of pre-calculations to help in future indexing.
				_lastSolidNodeIndex = _computeNodes.Count - 1;

				// Optional version of the file, included in files of version 1.007 and above
				if (fileVersion >= 1.007)
				{
					int numJoints = element.ReadInt32();
					_jointObjects = new List<JointCollection>(numJoints);
					for (int i = 0; i < numJoints; i++)
					{
						string uidOfJoint = element.ReadString();
						int numSolidsAttachedTo = element.ReadInt32();
						int numFieldPointsAttachedTo = element.ReadInt32();
						int firstElementIndex = element.ReadInt32();
						int lastElementIndex = element.ReadInt32();

						_jointObjects.Add(new JointCollection(
							uidOfJoint,
							numSolidsAttachedTo,
							numFieldPointsAttachedTo,
							firstElementIndex,
							lastElementIndex
						));
					}

					int numJointNodes = element.ReadInt32();
					_jointNodes = new List<Point3D>(numJointNodes);
					for (int i = 0; i < numJointNodes; i++)
					{
						double x = element.ReadDouble();
						double y = element.ReadDouble();
						double z = element.ReadDouble();
						_jointNodes.Add(new Point3D(x, y, z));
					}
					// For example, 100 solid nodes (last index 99) and 20 joint nodes give 119,
					// the last index of the joint nodes.
					_lastJointNodeIndex = _lastSolidNodeIndex + _jointNodes.Count; // Quick little shortcut to avoid subtractions/lookups in the future.

					int numJointDuplicatesMappedToOriginals = element.ReadInt32();
					_jointDuplicateToOriginalMap = new Dictionary<int, int>(numJointDuplicatesMappedToOriginals);
					for (int i = 0; i < numJointDuplicatesMappedToOriginals; i++)
					{
						int dupeNode = element.ReadInt32();
						int originalNode = element.ReadInt32();
						_jointDuplicateToOriginalMap[dupeNode] = originalNode;
					}

					int numJointElements = element.ReadInt32();
					_jointElements = new List<IndexTriangle>(numJointElements);
					for (int i = 0; i < numJointElements; i++)
					{
						int v1 = element.ReadInt32();
						int v2 = element.ReadInt32();
						int v3 = element.ReadInt32();
						_jointElements.Add(new IndexTriangle(v1, v2, v3));
					}
				}

				if (fileVersion >= 1.0250)
				{
					MaterialDataIncluded = true;
					int numZonesForFieldPointNodes = element.ReadInt32();
					_zoneIndicesForFieldPoints = new int[numZonesForFieldPointNodes];
					for (int i = 0; i < numZonesForFieldPointNodes; i++)
					{
						_zoneIndicesForFieldPoints[i] = element.ReadInt32();
					}
				}

				// Construt some triangle map!
				ConstructTriangleUIDMap();

				return true;
			}
			return false;
		}

		public Tuple<int, int> getStartEndOfFieldPointNodeWithUID(string UID)
		{
			if (_fieldPointUIDToNodeStartEnd.TryGetValue(UID, out Tuple<int, int> startEnd))
			{
				return startEnd;
			}
			return null;
		}

		/// <summary>
		/// Creates and reads a stage only if it is not cached yet, and does nothing until metadata
		/// is read. Returns null if metadata is not read; otherwise returns the new or cached
		/// entry. If field point results are missing for a stress grid box, it clears all results,
		/// deletes the result files and returns an entry with ReadError set.
		/// </summary>
		public ResultsForStage readResultsForStage(int numStagesRead, int numStagesToRead, bool updateSolidInterstageRanges,
												   Stage stage, Dictionary<string, object> propertyChangeContext, RFCBackgroundWorker bw, bool automating)
		{
			ResultsForStage resultsForStage = null;

			if (ResultsMetaDataRead)
			{
				if (bw != null)
				{
					// Report progress.
					int progress = 0;
					if (numStagesRead > 0)
					{
						// For example, 1 of 4 stages done gives 25. Zero stages done reports 0,
						// which also avoids dividing by zero.
						progress = Convert.ToInt32((100d * Convert.ToDouble(numStagesRead)) / Convert.ToDouble(numStagesToRead));
					}
					int stageNumber = Project.getIndex(stage);
					string progressMessage = String.Format("Reading results for stage {0} of {1}", stageNumber + 1, Project.Stages.Count);
					// This doesn't have the progress meter, do it by hand.
					bw.ReportProgress(progress, progressMessage);
				}

					// Make sure we have a results-per-stage entry for this stage we want to read
					if (!_stagedResults.TryGetValue(stage, out resultsForStage))
					{
						resultsForStage = new ResultsForStage(this, stage);
						_stagedResults.Add(stage, resultsForStage);

						// Since we just constructed it, these types may or may not already have been read.
						bool solidsReadSomething = resultsForStage.Solids.readResults(_pointToOriginalZoneMap[stage],
											 _originalZoneIndexToUID,
											 _lastSolidNodeIndex,
											 _lastJointNodeIndex,
											 Project.Examine3ModelGraph.GroundSurfaceNode?.UID,
											 _jointObjects,
											 _jointDuplicateToOriginalMap);

						// Same thing with the field point nodes... we need the stress data even though we're reading in the scalar junks now.
						bool fieldPointReadSomething = resultsForStage.FieldPoints.readResults(automating);
						resultsForStage.FieldPoints.PostProcessNodalResults(_fieldPointUIDToNodeStartEnd, _duplicateFieldPointToOriginalIndex, _lastRealFieldPoint);

						// If we've specified that we can, check the Point3D collection to see if we have all the field point nodes
						// that are actually present in the model.  If not, fire user alert.
						foreach (var fpNode in Project.Examine3ModelGraph.Nodes.OfType<StressGridBoxFieldPointNode>().ToList())
						{
							// A stage with no field point results at all skips this check.
							if (resultsForStage.FieldPoints.FieldPointResultMap.Any() && !resultsForStage.FieldPoints.FieldPointResultMap.ContainsKey(fpNode.UID))
							{
								System.Windows.MessageBox.Show("The results for the field points do not exist. Please try saving your project to a new location and re-computing.");
								clearResults();
								invalidate_results_files();
								resultsForStage.ReadError = true;
								return resultsForStage;
							}
						}

						// Must come before FinishRead and before any range update, since those
						// index SummaryStats.
						resultsForStage.CreateSolidStatsFromAllResults();

						if (solidsReadSomething || fieldPointReadSomething)
						{
							resultsForStage.FinishRead();
						}
					}
				// Now, if one stage is read that needs interstage data, we set it here.
				// But update only if these values are different as they are used to delineate which types of solids are actually...
				// ...read in.
				if (resultsForStage != null && updateSolidInterstageRanges)
				{
					var solidTypesList = getAllDataTypesForMaterial(Material.SOLIDS);
					if (solidTypesList != null)
					{
						getTotalNumStagesRead(solidTypesList, out int totalNumStagesRead, out Dictionary<ulong, int> solidTypesTotalNumStagesRead);
						int totalNumStages = Project.Stages.Count;
						if (totalNumStagesRead == totalNumStages)
						{
							foreach (var solidType in solidTypesList)
							{
								if (solidTypesTotalNumStagesRead.ContainsKey(solidType) && (solidTypesTotalNumStagesRead[solidType] == totalNumStages))
								{
									updateSolidInterstageRangeForType(solidType);
								}
							}
						}
					}
				}
			}

				if (resultsForStage != null)
				{
				// The notification is sent on the GUI thread because this method may run on a
				// worker.
				this.Project.LongActionHandler.ExecOnGUI(new Action(() =>
				{
					RaisePropertyChanged("ResultsReadForStage", NoDataObject.Instance, stage, propertyChangeContext);
				}));
				}

			return resultsForStage;
		}

		public bool getAnyResultsLoaded()
		{
			return StagedResults.Any(sr => sr.Value.StageRead);
		}

		public bool GetSolidResultLoadedForStage(Stage stage)
		{
			return StagedResults.ContainsKey(stage) && StagedResults[stage].Solids.FileRead;
		}

		public bool GetFieldPointResultLoadedForStage(Stage stage)
		{
			return StagedResults.ContainsKey(stage) && StagedResults[stage].FieldPoints.FileRead;
		}

		/// <summary>
		/// Gets the results for stage from cache on demand... hopefully.
		/// </summary>
		/// <param name="loadIfNotAlreadyLoaded"></param>
		/// <param name="requiredSolidTypes"></param>
		/// <param name="stage"></param>
		/// <param name="propertyChangeContext"></param>
		/// <returns></returns>
		public ResultsForStage getResultsForStage(bool loadIfNotAlreadyLoaded, HashSet<ulong> requiredSolidTypes, Stage stage,
			Dictionary<string, object> propertyChangeContext)
		{
			ResultsForStage resultsForStage = null;
			bool containsKeyForStage = false;
			bool resultsReadForStage = false;
			// A stage stored in the cache always has a non-null entry, since only constructed
			// objects are added.
			containsKeyForStage = StagedResults.TryGetValue(stage, out resultsForStage);// This may set resultsForStage to null but the TryGet* should still return true;
			if (containsKeyForStage)
			{
				resultsReadForStage = true;
				if (requiredSolidTypes != null)
				{
					foreach (var dt in requiredSolidTypes)
					{
						if (!resultsForStage.Solids.getDataTypeRead((SOLID_DATA_TYPES)dt))
						{
							resultsReadForStage = false;
							break;
						}
					}
				}

			}

			if (loadIfNotAlreadyLoaded && (!containsKeyForStage))
			{
				var stagesSet = new SortedStageSet(Project);
				stagesSet.Add(stage);
				var toReadArgs = new Tuple<SortedStageSet, HashSet<ulong>>(stagesSet, requiredSolidTypes);
				readAllResults(false, toReadArgs, propertyChangeContext, false);
				StagedResults.TryGetValue(stage, out resultsForStage);
				resultsReadForStage = true;
			}

			// Now, if one stage is read that needs interstage data, we set it here.
			// But update only if these values are different as they are used to delineate which types of solids are actually...
			// ...read in.
			if (loadIfNotAlreadyLoaded && (!resultsReadForStage))
			{
					var solidTypesList = getAllDataTypesForMaterial(Material.SOLIDS);
					if (solidTypesList != null)
					{
						getTotalNumStagesRead(solidTypesList, out int totalNumStagesRead, out Dictionary<ulong, int> solidTypesTotalNumStagesRead);
						int totalNumStages = Project.Stages.Count;
						if (totalNumStagesRead == totalNumStages)
						{
							foreach (var solidType in solidTypesList)
							{
								if (solidTypesTotalNumStagesRead.ContainsKey(solidType) && (solidTypesTotalNumStagesRead[solidType] == totalNumStages))
								{
									updateSolidInterstageRangeForType(solidType);
								}
							}
						}
					}
				

				this.Project.LongActionHandler.ExecOnGUI(new Action(() =>
				{
					RaisePropertyChanged("ResultsReadForStage", NoDataObject.Instance, stage, propertyChangeContext);
				}));
			}
			return resultsForStage;
		}

		/// <summary>
		/// returns the solids crc of a project
		/// </summary>
		/// <returns></returns>
		public uint GetResultsCRC()
		{
			// Reads the engine CRC file as decimal text. Any failure, whether a missing file or
			// unparsable text, gives uint.MaxValue, which callers treat as not available.
			string crcFilename = Results.getEngineCRCFilename(BaseFileName);
			uint results = 0;
			try
			{
				using (System.IO.StreamReader reader = new System.IO.StreamReader(File.Open(crcFilename, System.IO.FileMode.Open)))
				{
					results = Convert.ToUInt32(reader.ReadToEnd());
				}
			}
			catch (Exception)
			{
				return uint.MaxValue;
			}
			return results;
		}

		/// <summary>
		/// True only when the compute CRC and the engine CRC both exist, are neither 0 nor
		/// uint.MaxValue, and are equal. For a temp-compute save, the temp CRC must also match.
		/// Otherwise no surface mesh post-processing or construction may be in progress.
		/// </summary>
		public bool check_results_available()
		{
			string crcFilename = Path.ChangeExtension(Project.Location, "ex3compute") + ".crc";
			uint results = 0;
			uint results_from_current = GetResultsCRC();
			try
			{
				using (System.IO.StreamReader reader = new System.IO.StreamReader(File.Open(crcFilename, System.IO.FileMode.Open)))
				{
					results = Convert.ToUInt32(reader.ReadToEnd());
				}
			}
			catch (Exception) { return false; }
			if (Project.IsTempComputeSaved)
			{
				uint results_from_InPlace = Persister.GetTempCRC(Project);
				return results_from_current != 0 && results_from_current != uint.MaxValue && results_from_InPlace != 0 && results_from_InPlace != uint.MaxValue &&
					results_from_InPlace == results_from_current && results == results_from_current;
			}
			else
			{
				return (results != 0 && results != uint.MaxValue && results_from_current != 0 && results_from_current != uint.MaxValue &&
					(results == results_from_current) && !Project.Examine3ModelGraph.SurfaceMesh.IsPostProcessingMesh() &&
					!Project.Examine3ModelGraph.SurfaceMesh.IsConstructingMesh());
			}
		}

		/// <summary>
		/// Deletes the CRC, error and log files and every .ex3results file, then the results folder
		/// if it is left empty. Each delete is best effort, so one failure does not stop the rest.
		/// </summary>
		public void invalidate_results_files()
		{
			// All the files are in a folder that is in a parent folder, so just load all the files within and delete any for good measure
			string results_folder_name = getResultsFolderName(BaseFileName);

			// if we can't access these objects, they exist in system32 and therefore we won' be deleting them
			if (Directory.Exists(results_folder_name))
			{
				bool access_posssible = false;
				try
				{
					// A folder whose access control cannot be read is left alone, and nothing in
					// it is deleted.
					Alphaleonis.Win32.Filesystem.Directory.GetAccessControl(results_folder_name);
					access_posssible = true;
				}
				catch (UnauthorizedAccessException)
				{
					access_posssible = false;
				}

				if (access_posssible)
				{
					// Specific deletes should delete the...
					string crcFilename = getEngineCRCFilename(BaseFileName);
					try
					{
						if (File.Exists(crcFilename))
						{
							File.Delete(crcFilename);
						}
					}
					catch (Exception) { }
					string errorFilename = getEngineErrorFilename(BaseFileName);
					try
					{
						if (File.Exists(errorFilename))
						{
							File.Delete(errorFilename);
						}
					}
					catch (Exception) { }
					string logFilename = getEngineLogFilename(BaseFileName);
					try
					{
						if (File.Exists(logFilename))
						{
							File.Delete(logFilename);
						}
					}
					catch (Exception) { }
					// Results files
					IEnumerable<string> resultFileNames = null;
					try
					{
						resultFileNames = Directory.EnumerateFiles(results_folder_name, "*.ex3results", Alphaleonis.Win32.Filesystem.DirectoryEnumerationOptions.Folders);

					}
					catch (Exception) { resultFileNames = null; }
					if (resultFileNames != null)
					{
						foreach (var toDelete in resultFileNames)
						{
							try
							{
								if (File.Exists(toDelete))
								{
									File.Delete(toDelete);
								}
							}
							catch (Exception) { }
						}
					}
					// Delete the folder too if it's empty
					try
					{
						if (!(Directory.EnumerateFiles(results_folder_name,
								Alphaleonis.Win32.Filesystem.DirectoryEnumerationOptions.FilesAndFolders)).Any())
						{
							// these need to zero in order to remove the folder.
							Directory.Delete(results_folder_name);
						}
						return;
					}
					catch (Exception) { }
				}

			}
		}



		#region IResourceManager Methods

		/// <summary>
		/// Gets the range of the given data type.
		/// Assume that the caller has ensured that this resourcemanager object has
		/// actually read solids.  In particular, this function has no bounds checking
		/// on the dataset array to read from.
		/// </summary>
		/// <param name="dataType">The valid data type from ResultsCache</param>
		/// <param name="min">A value tha</param>
		/// <param name="max"></param>
		/// <returns></returns>
		public Results.RangeReadiness getInterstageRange(Material mat, ulong dataType, out double min, out double max)
		{
			Results.RangeReadiness rangeReadiness = Results.RangeReadiness.NOT_YET_COMPUTED;
			min = double.MaxValue;
			max = double.MinValue;
			if (mat == Material.SOLIDS)
			{
				rangeReadiness = SolidsResultsMetaData.getInterstageRange(dataType, out min, out max);
			}
			return rangeReadiness;
		}

		public List<ulong> getAllDataTypesForMaterial(Material material)
		{
			List<ulong> dataTypes = null;
			if (material == Material.SOLIDS)
			{
				dataTypes = SolidsResultsMetaData.getAllSolidDataTypes(true);
			}
			return dataTypes;
		}

		public string DataTypeToName(Material mat, ulong dataType, bool include_units = false, Units units = null)
		{
			string name = null;
			if (mat == Material.SOLIDS)
			{
				name = SolidsResultsMetaData.solidDataTypeToName(dataType, include_units, units);
			}
			return name;
		}

		/// <summary>
		/// Returns ulong.MaxValue for a non-solid material.
		/// </summary>
		public ulong NameToDataType(Material mat, string name)
		{
			ulong dataType = ulong.MaxValue;
			if (mat == Material.SOLIDS)
			{
				dataType = SolidsResultsMetaData.nameToSolidDataType(name);
			}
			return dataType;
		}

		public ResultsSolidsMetaData SolidsResultsMetaData { get { return _solidsResultsMetaData; } }

		ResultsSolidsMetaData _solidsResultsMetaData;

		public ResultsFieldPointsMetaData FieldPointsResultsMetaData { get { return _fieldPointsResultsMetaData; } }

		ResultsFieldPointsMetaData _fieldPointsResultsMetaData;
	}

	#endregion
}
