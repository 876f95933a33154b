using System;
using System.Collections;
using System.IO;
using System.Collections.Generic;
using System.Linq;

using File = Alphaleonis.Win32.Filesystem.File;

using devDept.Eyeshot.Entities;
using devDept.Geometry;

using LORRAVIA;

using JointBlock_Model;
using JointBlock_Model.Model;
using JointBlock_Model.Model.Results;

using KinematicEngine;
using BlockGenerator;
using BlockGenerator.IO;
using BlockKinematicEngine.Statistics;

namespace GarveNix {
	/// <summary>
	/// Base store for one analysis run's results. Block lookups by block ID and by modeler ID are
	/// kept in parallel maps, filled together by SetupBlockDictionaries and emptied together by
	/// ClearResults. Adding to one map without the others leaves lookups out of step.
	/// </summary>
	public abstract class ComputedResultsBase {
		protected GarveNixProject proj_;

		public const int MIN_ITERATION = 1;

		/// <summary>
		/// Maintains list of all computed blocks
		/// </summary>
		public List<ComputedBlock> ComputedBlocks = new List<ComputedBlock>();

		/// <summary>
		/// This dictionary maps Block ID (string) values to modeler ID (int) values
		/// It has no unusual properties or function... can be populated and used directly after Computed Results are computed or read from a file.
		/// </summary>
		public Dictionary<string, int> BlockIDToModelerID = new Dictionary<string, int>();

		/// <summary>
		/// This dictionary maps Modeler ID (int) values to Block ID (string) values
		/// It has no unusual properties or function... can be populated and used directly after Computed Results are computed or read from a file.
		/// </summary>
		public Dictionary<int, string> ModelerIDToBlockID = new Dictionary<int, string>();

		/// <summary>
		/// This dictionary maps Modeler ID (int) values to block definitions.
		/// It has no unusual properties or function... can be populated and used directly after Computed Results are computed or read from a file.
		/// </summary>
		public Dictionary<int, BlockGenerator.BlockDefinition> BlockModelerIDToBlockDefinition = new Dictionary<int, BlockGenerator.BlockDefinition>();

		/// <summary>
		/// This dictionary maps Block ID (string) values to computed block objects.
		/// Populated after Computed Results are Setup
		/// Each Computed Block contains Block Definition and also Engine Results where applicable.
		/// </summary>
		public Dictionary<string, ComputedBlock> BlockIDToComputedBlock = new Dictionary<string, ComputedBlock>();

		/// <summary>
		/// This dictionary maps Block ID (string) values to computed block objects.
		/// Populated after Computed Results are Setup
		/// Each Computed Block contains Block Definition and also Engine Results where applicable.
		/// </summary>
		public Dictionary<string, ComputedBlock> hashByBlockID = new Dictionary<string, ComputedBlock>();

		/// <summary>
		/// This dictionary maps Modeler ID (int) values to computed block objects.
		/// Populated after Computed Results are Setup
		/// Each Computed Block contains Block Definition and also Engine Results where applicable.
		/// </summary>
		public Dictionary<int, ComputedBlock> hashByModelerID = new Dictionary<int, ComputedBlock>();

		public virtual bool KinematicEngineResultsAvailable { get; set; }

		public virtual bool BlockEngineResultsAvailable { get; set; }

		public BlockEngineErrorLog BlockEngineErrorLog { get; set; }

		public KinematicEngineErrorLog KinematicEngineErrorLog { get; set; }

		public IList<MaterialMesh> SlopeSocketedMatMeshes = new List<MaterialMesh>();

		public IList<MaterialMesh> ExcavationSocketedMatMeshes = new List<MaterialMesh>();

		// Tracks the Bolt results from Kinematic engine
		public virtual BoltResultsV2 BoltResults { get; set; }

		// Tracks the water pressure results from Kinematic engine
		public virtual WaterPressureResults WaterPressureResults { get; set; }

		public virtual IList<JointGenerator.JointInfo> JointInfos { get; set; }

		/// <summary>
		/// Keep track of block definitions with computed block values.
		/// </summary>
		public virtual IList<BlockDefinition> BlockDefs { get; set; }

		/// <summary>
		/// For backwards compatibility, we need to know which iteration was used to produce at the latest result
		/// File version 1.007 and before had this information set globally.... file version 1.008 has it in a computed block object.  
		/// Here we provide a mechanism for setting a global result just like the previous versions did.
		/// </summary>
		public virtual StatisticalResults StatisticalBlockResults { get; set; }

		public virtual Dictionary<string, MeasuredJointData.IndividualMeasuredJoint> engineJointIDToIndividualMeasuredJointData { get; set; }

		public virtual Dictionary<string, SyntheticJointData> engineJointIDToSyntheticJointData { get; set; }

		public virtual Dictionary<string, JointBlock_Model.JointData> engineJointIDToJointData { get; set; }

		public virtual IList<MaterialMesh> GetSocketedSlopeMeshes() {
			return SlopeSocketedMatMeshes;
		}

		public virtual IList<MaterialMesh> GetSocketedExcavationMeshes() {
			return ExcavationSocketedMatMeshes;
		}

		public int GetNumComputedBlocks() {
			return ComputedBlocks.Count;
		}

		public virtual IList<BlockDefinition> GetValidDaylightBlocks() {
			if(BlockDefs == null) return null;
			return BlockDefs.Where(b => BlockGenerator.BlockHelper.IsDaylightingBlock(b)).ToList();
		}

		public virtual IList<BlockDefinition> GetAllValidBlocks() {
			if(BlockDefs == null) return null;
			return BlockDefs;
		}

		public virtual void ClearKinematicResults() {
			KinematicEngineResultsAvailable = false;
			StatisticalBlockResults = null;
			BoltResults = null;
			WaterPressureResults = null;
			KinematicEngineErrorLog = null;
			if(ComputedBlocks != null) {
				foreach(var c in ComputedBlocks) {
					c.ClearKinematicResults();
				}
			}
		}

		public virtual void ClearResults() {
			BlockEngineResultsAvailable = false;
			KinematicEngineResultsAvailable = false;
			BlockModelerIDToBlockDefinition.Clear();
			BlockIDToModelerID.Clear();
			ModelerIDToBlockID.Clear();
			ComputedBlocks.Clear();
			BlockIDToComputedBlock.Clear();
			hashByBlockID.Clear();
			hashByModelerID.Clear();
			engineJointIDToIndividualMeasuredJointData.Clear();
			engineJointIDToSyntheticJointData.Clear();
			engineJointIDToJointData.Clear();
		}

		/// <summary>
		/// Modeler IDs are handed out in list order, starting at blockCount, which defaults to 1.
		/// So with three definitions the IDs are 1, 2 and 3. All maps are rebuilt from scratch, so
		/// earlier entries are dropped. A duplicate BlockID throws from Dictionary.Add partway
		/// through the loop, leaving the maps partly filled. The capacity arguments read
		/// blockDefinitions.Count before the null check, so a null list throws here rather than
		/// being skipped.
		/// </summary>
		protected void SetupBlockDictionaries(IList<BlockDefinition> blockDefinitions, int blockCount = 1) {
			BlockIDToModelerID = new Dictionary<string, int>(blockDefinitions.Count);
			ModelerIDToBlockID = new Dictionary<int, string>(blockDefinitions.Count);
			BlockModelerIDToBlockDefinition = new Dictionary<int, BlockGenerator.BlockDefinition>(blockDefinitions.Count);
			ComputedBlocks = new List<ComputedBlock>(blockDefinitions.Count);
			BlockIDToComputedBlock = new Dictionary<string, ComputedBlock>(blockDefinitions.Count);
			hashByBlockID = new Dictionary<string, ComputedBlock>(blockDefinitions.Count);
			hashByModelerID = new Dictionary<int, ComputedBlock>(blockDefinitions.Count);

			if(blockDefinitions != null) {
				foreach(BlockDefinition b in blockDefinitions) {
					BlockIDToModelerID.Add(b.BlockID, blockCount);
					ModelerIDToBlockID.Add(blockCount, b.BlockID);
					BlockModelerIDToBlockDefinition.Add(blockCount, b);
					ComputedBlock cb = new ComputedBlock(b.BlockID, blockCount);
					cb.UpdateBlockDef(b);
					BlockIDToComputedBlock.Add(b.BlockID, cb);
					ComputedBlocks.Add(cb);
					hashByBlockID.Add(cb.BlockID, cb);
					hashByModelerID.Add(cb.ModelerBlockID, cb);
					blockCount++;
				}
			}
		}

		/// <summary>
		/// Convert the given joint ID to a IJointStrength object.
		/// </summary>
		/// <param name="engine_joint_id"></param>
		/// <returns></returns>
		public JointBlock_Model.IJointStrength JointIDToIJointStrength(string engine_joint_id) {

			// The lookup order is: measured joints first, then synthetic joint properties, then
			// standard joint data. The first map holding the ID decides the answer. An ID found in
			// none of them returns null.
			MeasuredJointData.IndividualMeasuredJoint measuredJoint;
			if(engineJointIDToIndividualMeasuredJointData.TryGetValue(engine_joint_id, out measuredJoint)) {
				MeasuredJointData imjParent = getMeasuredJointDataParent(measuredJoint);
				if(imjParent != null) { //there's at least one possibility
					// Under the friction angle option the individual measured joint is itself the
					// strength. Otherwise its JointPropID is resolved against the project property
					// library. That lookup yields null if nothing matches or the match is not
					// JointData.
					if(imjParent.shearModelOption == MeasuredJointData.ShearModelOption.FRICTION_ANGLE) { //friction angle option
						return measuredJoint;
					} else {
						return proj_.PropertyLibrary.Where(x => x.ID == measuredJoint.JointPropID).FirstOrDefault() as JointData;
					}
				}
			} else {
				SyntheticJointData synthProp;

				if(engineJointIDToSyntheticJointData.TryGetValue(engine_joint_id, out synthProp)) {
					// A synthetic entry can be present with a null value when
					// SetupHelperDictionaries found no matching property. That case also returns
					// null.
					return synthProp?.JointProperty;
				} else {

					JointData standardStrengthJoint;

					if(engineJointIDToJointData.TryGetValue(engine_joint_id, out standardStrengthJoint)) {
						return standardStrengthJoint;
					} else {
						var jinfos = JointInfos.Where(ji => ji.JointID == engine_joint_id).FirstOrDefault();
					}

				}
			}
			// Reached when the measured joint has no parent data, or when no map knows the ID.
			return null;
		}

		/// <summary>
		/// Standard dictionary functions using Modeler ID (int) as key
		/// </summary>
		/// <param name="key">int to lookup</param>
		/// <returns></returns>
		public bool ContainsKey(int key) {
			return hashByModelerID.ContainsKey(key);
		}

		/// <summary>
		/// Standard dictionary functions using Block ID (string) as key
		/// </summary>
		/// <param name="key">string to lookup</param>
		/// <returns></returns>
		public bool ContainsKey(string key) {
			return hashByBlockID.ContainsKey(key);
		}

		/// <summary>
		/// Standard dictionary functions using Modeler ID (int) as key
		/// </summary>
		/// <param name="key">key to lookup</param>
		/// <param name="value">result</param>
		/// <returns></returns>
		public bool TryGetValue(int key, out ComputedBlock value) {
			return hashByModelerID.TryGetValue(key, out value);
		}

		/// <summary>
		/// Standard dictionary functions using Block ID (string) as key
		/// </summary>
		/// <param name="key">key to lookup</param>
		/// <param name="value">result</param>
		/// <returns></returns>
		public bool TryGetValue(string key, out ComputedBlock value) {
			return hashByBlockID.TryGetValue(key, out value);
		}

		/// <summary>
		/// int index operator to return ComputedBlock
		/// </summary>
		/// <param name="key">integer key...looks up a block by its modeler block id</param>
		/// <returns></returns>
		public ComputedBlock this[int key] {
			// Throws KeyNotFoundException for an unknown modeler ID; TryGetValue(int) does not
			// throw.
			get {
				return hashByModelerID[key];
			}
		}

		/// <summary>
		/// string index operator to return ComputedBlock
		/// </summary>
		/// <param name="key">key...looks up a block by its ID</param>
		/// <returns></returns>
		public ComputedBlock this[string key] {
			get {
				// Throws KeyNotFoundException for an unknown ID; TryGetValue(string) does not
				// throw.
				return hashByBlockID[key];
			}
		}

		/// <summary>
		/// Apply an implementation of the IResultType interface to the given ComputedBlock
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="block">ComputedBlock instance to run IResultType functions on.</param>
		/// <param name="type">Result Type implementing Results.IResultType</param>
		/// <returns></returns>
		public static bool GetResultType<T>(ComputedBlock block, Results.IResultType<T> type, out T result) {
			// Always returns true, so callers cannot use the return value to detect a missing
			// result.
			result = type.ComputeDataOnResult(block);
			return true;
		}

		// Derived versions of GetResultType for StatsResultType types
		public static bool GetResultType<T>(ComputedBlock block, StatisticalResults statisticalResults, Results.IStatsResultType<T> type, out T result) {
			result = type.ComputeDataOnResult(block, statisticalResults);
			return true;
		}

		public List<ulong> getAllDataTypesForResultGroup(Results.ResultGroup material) {
			return null;
		}

		private MeasuredJointData getMeasuredJointDataParent(MeasuredJointData.IndividualMeasuredJoint imj) {
			// Returns the first MeasuredJointData in the library, whatever the argument is.
			return proj_.PropertyLibrary.Where(x => x is MeasuredJointData).FirstOrDefault() as MeasuredJointData;
		}

		public static void doVisibilityChanges(bool show, CAD3DGraph graph) {
			JointsVisibilityUtility.SetExternalVisibility(show, graph);
			JointsVisibilityUtility.SetJointVisibility(show, graph);
		}

		/// <summary>
		/// Find results node if it exists in the project, and delete it if it's there. 
		/// </summary>
		/// <returns></returns>
		protected bool DeleteResultsNodeIfPresent() {
			var toDlt = proj_.GarveNixModelGraph.Nodes.OfType<ResultsNode>().FirstOrDefault();
			if(toDlt != null) {
				// Deletion runs through a graph action, and only the first results node found is
				// removed.
				proj_.GarveNixModelGraph.DeleteMultipleNodesAction(new List<ResultsNode> { toDlt }).Do();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Set up helper dictionaries for later reference.  This should probably get done at project load time.
		/// </summary>
		/// <param name="jointEngineIDToModelerIndividualMeasuredJointDataID_"></param>
		/// <param name="jointEngineIDToSyntheticDataID_"></param>
		/// <param name="jointEngineIDToJointDataID_"></param>
		public virtual void SetupHelperDictionaries(Dictionary<string, string> jointEngineIDToModelerIndividualMeasuredJointDataID_, Dictionary<string, string> jointEngineIDToSyntheticDataID_, Dictionary<string, string> jointEngineIDToJointDataID_) {
			// Only the first MeasuredJointData in the property library is used to resolve measured
			// joint IDs.
			JointBlock_Model.MeasuredJointData imjd = proj_.PropertyLibrary.Where(x => x is JointBlock_Model.MeasuredJointData).FirstOrDefault() as JointBlock_Model.MeasuredJointData;
			//setup imjd dictionary
			if(imjd != null && jointEngineIDToModelerIndividualMeasuredJointDataID_?.Keys.Count > 0) {
				var allIMJ = new Dictionary<string, JointBlock_Model.MeasuredJointData.IndividualMeasuredJoint>();
				foreach(JointBlock_Model.MeasuredJointData.IndividualMeasuredJoint individualJoint in imjd.individualMeasuredJoints) {
					// Add throws if two individual joints share an ID.
					allIMJ.Add(individualJoint.ID, individualJoint);
				}

				foreach(string engineJointID in jointEngineIDToModelerIndividualMeasuredJointDataID_.Keys) {
					string IMJdataID = jointEngineIDToModelerIndividualMeasuredJointDataID_[engineJointID];
					JointBlock_Model.MeasuredJointData.IndividualMeasuredJoint ij;
					// Engine IDs whose target measured joint is not found are skipped, so they
					// leave no entry behind.
					if(allIMJ.TryGetValue(IMJdataID, out ij)) {
						engineJointIDToIndividualMeasuredJointData[engineJointID] = ij;
					}
				}
			}

			//setup synthetic joint strength dictionary
			if(jointEngineIDToSyntheticDataID_?.Count > 0) {
				foreach(string engineJointID in jointEngineIDToSyntheticDataID_.Keys) {
					string syntheticDataID = jointEngineIDToSyntheticDataID_[engineJointID];

					// Unlike the measured case, a missing synthetic property still stores an entry
					// with a null value. Entries are overwritten, not added, so repeated setup
					// calls do not throw.
					engineJointIDToSyntheticJointData[engineJointID] = (proj_.PropertyLibrary.Where(x => x is SyntheticJointData && x.ID == syntheticDataID).FirstOrDefault() as SyntheticJointData);
				}
			}

			//setup standard joint strength dictionary
			if(jointEngineIDToJointDataID_?.Count > 0) {
				foreach(string engineJointID in jointEngineIDToJointDataID_.Keys) {
					string standardJointDataID = jointEngineIDToJointDataID_[engineJointID];

					engineJointIDToJointData[engineJointID] = (proj_.PropertyLibrary.Where(x => x is JointData && x.ID == standardJointDataID).FirstOrDefault() as JointData);
				}
			}
		}

		protected void initBlockResultsFileIOIfNecessary() {
			if(blockResultsFileIO == null) {
				blockResultsFileIO = new BlockGenerator.IO.BlockGeneratorFileIO();
			}
		}

		protected const string RESULTS_FILE_ROOT_LABEL = "GARVENIX_RESULTS_ROOT",
				RESULTS_FILE_BLOCKS_LABEL = "GARVENIX_RESULTS_BLOCKS",
				RESULTS_FILE_STATS_LABEL = "GARVENIX_RESULTS_STATS",
				RESULTS_FILE_BLOCKS_BLOCK_LABEL = "blockinfo";

		protected SerialHierarchicalDocumentWithMetadata _shDoc;
		protected SerialHierarchicalObjectElement _shRootObject;
		protected SerialHierarchicalObjectElement _shCurrentNodeObject;

		protected virtual void WriteResultsHeader(Stream stream) {

			_shDoc = new SerialHierarchicalDocumentWithMetadata();
			// Writes the same version label and value as the bolt and water files. Readers rely on
			// RESULTS_FILE_ROOT_LABEL matching between save and load.
			_shDoc.addVersionMetadata("GARVENIX_RESULT_VERSION", 1.007, "F3");

			string fileLabel;
			_shRootObject = _shDoc.beginSave(stream, RESULTS_FILE_ROOT_LABEL, out fileLabel);
		}

		protected virtual void ReadResultsHeader(Stream stream) {
			_shDoc = new SerialHierarchicalDocumentWithMetadata();

			string fileLabel;
			_shRootObject = _shDoc.beginLoad(stream, RESULTS_FILE_ROOT_LABEL, out fileLabel);
		}

		protected BlockGenerator.IO.BlockGeneratorFileIO blockResultsFileIO;
		protected virtual void WriteBlocks() {

			_shCurrentNodeObject = _shRootObject.beginWriteNewObject(RESULTS_FILE_BLOCKS_LABEL);
			// The block count is written before the blocks. ReadBlocks reads it first to know how
			// many indexed "blockinfo" children to expect, for example blockinfo0 to blockinfo2
			// for three blocks.
			_shCurrentNodeObject.Write(ComputedBlocks.Count);

			for(int i = 0; i < ComputedBlocks.Count; i++) {
				var seho = _shCurrentNodeObject.beginWriteNewObject(
					$"{RESULTS_FILE_BLOCKS_BLOCK_LABEL}{i}");

				ComputedBlockFileIO.WriteComputedBlock(ComputedBlocks[i], seho);

				_shCurrentNodeObject.endWriteNewObject();
			}

			_shRootObject.endWriteNewObject();
		}

		protected virtual void ReadBlocks() {
			bool detectedKinematicResults = false;
			_shCurrentNodeObject = _shRootObject.ReadObjectElement(RESULTS_FILE_BLOCKS_LABEL);
			if(_shCurrentNodeObject != null) {
				int numBlocks = _shCurrentNodeObject.ReadInt32();
				for(int i = 0; i < numBlocks; i++) {
					var seho = _shCurrentNodeObject.ReadObjectElement(
						$"{RESULTS_FILE_BLOCKS_BLOCK_LABEL}{i}");
					if(seho != null) {
						ComputedBlock b = ComputedBlockFileIO.ReadComputedBlock(seho);
						if(b == null) {
							KinematicEngineResultsAvailable = false;
							// A block that fails to parse aborts the whole read, after marking
							// kinematic results unavailable.
							throw new Exception("Computed Block is null");
						}

						// Stored blocks only update blocks already set up from current
						// definitions. IDs not present in BlockIDToComputedBlock are ignored, so
						// the dictionaries must be set up before reading.
						if(BlockIDToComputedBlock.TryGetValue(b.BlockID, out ComputedBlock computedBlock)) {
							computedBlock.UpdateRandomColor(b.RandomColor);
							if(b.KinematicBlockResults != null) {
								computedBlock.UpdateKinematicBlockResults(b.KinematicBlockResults);
								// Results only count as present if some block has a factor of
								// safety other than double.MaxValue. A file whose blocks all carry
								// that value reads back as having no kinematic results.
								detectedKinematicResults |= (b.KinematicBlockResults.FactorOfSafety != double.MaxValue); //ugh, this property that is computed and not set is messing us up...
							}
						}
					}
				}
			}
			KinematicEngineResultsAvailable = detectedKinematicResults;
		}

		protected virtual void WriteStats() {
			_shCurrentNodeObject = _shRootObject.beginWriteNewObject(RESULTS_FILE_STATS_LABEL);

			// The same RESULTS_FILE_STATS_LABEL node is read by ReadStats. A missing node on read
			// leaves StatisticalBlockResults unchanged.
			BlockKinematicEngine.Statistics.StatisticalResults.IO.Write(StatisticalBlockResults, _shCurrentNodeObject);

			_shRootObject.endWriteNewObject();
		}

		protected virtual void ReadStats() {
			_shCurrentNodeObject = _shRootObject.ReadObjectElement(RESULTS_FILE_STATS_LABEL);
			if(_shCurrentNodeObject != null) {
				StatisticalBlockResults = BlockKinematicEngine.Statistics.StatisticalResults.IO.Read(_shCurrentNodeObject);
			}
		}

		protected virtual void WriteBlockBoltIntersections(string filePath) {

			// FileMode.Create overwrites any existing file at this path.
			using(Stream stream = File.Open(filePath, FileMode.Create)) {

				SerialHierarchicalDocumentWithMetadata shDoc = new SerialHierarchicalDocumentWithMetadata();
				shDoc.addVersionMetadata("GARVENIX_RESULT_VERSION", 1.007, "F3");

				string fileLabel;
				var shRootObject = shDoc.beginSave(stream, RESULTS_FILE_ROOT_LABEL, out fileLabel);

				KinematicEngine.FileIO.BoltResultsFileIO.WriteBoltResultsTwo(BoltResults, shRootObject);

				//End the file Document
				shDoc.endSave(false);

			}
		}

		protected virtual void WriteBlockWaterResults(string filePath) {

			using(Stream stream = File.Open(filePath, FileMode.Create)) {

				SerialHierarchicalDocumentWithMetadata shDoc = new SerialHierarchicalDocumentWithMetadata();
				shDoc.addVersionMetadata("GARVENIX_RESULT_VERSION", 1.007, "F3");

				string fileLabel;
				var shRootObject = shDoc.beginSave(stream, RESULTS_FILE_ROOT_LABEL, out fileLabel);

				KinematicEngine.FileIO.WaterPressureResultsFileIO.WriteWaterPressureResults(WaterPressureResults, shRootObject);

				//End the file Document
				shDoc.endSave(false);

			}
		}

		protected virtual void ReadBlockBoltIntersections(string filePath) {

			using(Stream stream = File.Open(filePath, FileMode.Open)) {

				SerialHierarchicalDocumentWithMetadata shDoc = new SerialHierarchicalDocumentWithMetadata();

				//We read back in the label we wrote out in the file "body", we don't actually use it.
				//We also need to read back in the other stuff we wrote out in case future we update the version with a file change.
				string fileLabel;
				SerialHierarchicalObjectElement shRootObject = shDoc.beginLoad(stream, RESULTS_FILE_ROOT_LABEL, out fileLabel);

				// The read side must mirror WriteBlockBoltIntersections: same root label, then the
				// bolt results.
				BoltResults = KinematicEngine.FileIO.BoltResultsFileIO.ReadBoltResultsTwo(shRootObject);

				shDoc.endLoad(false);
			}
		}

		protected virtual void ReadBlockWaterResults(string filePath) {

			using(Stream stream = File.Open(filePath, FileMode.Open)) {

				SerialHierarchicalDocumentWithMetadata shDoc = new SerialHierarchicalDocumentWithMetadata();

				//We read back in the label we wrote out in the file "body", we don't actually use it.
				//We also need to read back in the other stuff we wrote out in case future we update the version with a file change.
				string fileLabel;
				SerialHierarchicalObjectElement shRootObject = shDoc.beginLoad(stream, RESULTS_FILE_ROOT_LABEL, out fileLabel);

				WaterPressureResults = KinematicEngine.FileIO.WaterPressureResultsFileIO.ReadWaterPressureResults(shRootObject);
				BlockWaterPressureContour bwpc = default;

				foreach(var block in ComputedBlocks) {
					// bwpc is reused across iterations. Only blocks that have water data are
					// updated; the others keep their previous water pressure.
					if(WaterPressureResults.TryGetBlockWaterPressureData(block.BlockID, ref bwpc)) {
						var cblk = ComputedBlocks.Where(b => b.BlockID == block.BlockID).FirstOrDefault();
						cblk?.UpdateWaterPressure(bwpc);
					}
				}

				shDoc.endLoad(false);
			}
		}

		public void WriteBlockEngineErrorLog(string filePath) {
			// Write and read failures of the error logs are swallowed, so a missing or unwritable
			// log file goes unreported.
			try {
				if(BlockEngineErrorLog != null) {
					File.WriteAllText(filePath, BlockEngineErrorLog.LogText);
				}
			}catch(Exception) { }
		}

		public void WriteKinematicEngineErrorLog(string filePath) {
			try {
				if(KinematicEngineErrorLog != null) {
					File.WriteAllText(filePath, KinematicEngineErrorLog.LogText);
				}
			}catch(Exception) { }
		}

		public void ReadBlockEngineErrorLog(string filePath) {
			try {
				// The log object is replaced before reading. If the read fails, a log with default
				// text remains instead of the previous one.
				BlockEngineErrorLog = new BlockEngineErrorLog(proj_);
				BlockEngineErrorLog.LogText = File.ReadAllText(filePath);
			}catch(Exception) { }
		}

		public void ReadKinematicEngineErrorLog(string filePath) {
			try {
				KinematicEngineErrorLog = new KinematicEngineErrorLog();
				KinematicEngineErrorLog.LogText = File.ReadAllText(filePath);
			} catch(Exception) { }
		}

		public void WriteKinematicsResults(string filePath) {

			try {
				// Header, blocks, then stats must stay in this order, matching
				// ReadKinematicsResults. Any exception here is swallowed and may leave a partial
				// file.
				using(Stream stream = File.Open(filePath, FileMode.Create)) {

					WriteResultsHeader(stream);

					WriteBlocks();

					WriteStats();

					//End the file Document
					_shDoc.endSave(false);

				}
			} catch(Exception) { }
		}

		public void ReadKinematicsResults(string filePath) {

			// Unlike the write path, read failures propagate to the caller.
			using(Stream stream = File.Open(filePath, FileMode.Open)) {

				ReadResultsHeader(stream);

				ReadBlocks();

				ReadStats();

				//End the file Document
				_shDoc.endLoad(false);

			}
		}

		public static bool SaveResultsAsGeom(string filePath, GarveNixProject proj, IEnumerable<Entity> entities) {
			// if there are mesh results, add them to the list to save
			List<Entity> results = new List<Entity>();

			foreach(Entity result in entities) {
				// The global offset is applied to each entity before it is saved.
				Entity resultWithGlobalOffset = proj.GeomGraph.ApplyGlobalOffset(result, true);
				if(resultWithGlobalOffset is devDept.Eyeshot.Entities.Mesh) {
					// Optimize Triangles used to be called in the below constructor.  However, this confuses the colors, so we can't call this here. 
					resultWithGlobalOffset = new devDept.Eyeshot.Entities.Mesh(((resultWithGlobalOffset as Mesh).Vertices), (resultWithGlobalOffset as Mesh).Triangles);
				}
				results.Add(resultWithGlobalOffset);
			}

			// if no results to save, return
			if(results == null || results.Count == 0)
				return false;

			// 1) create a SerialHierarchical document and object for results
			var shd = new SerialHierarchicalDocumentWithMetadata();
			//ver 1.005 = v3.1.0
			shd.addVersionMetadata("EYESHOT_FILE_WRITER_VERSION_LABEL", 1.005, "F3");

			string resultsDocObjectLabel;
			// Opens with FileShare.None, so the save fails while another handle holds the file.
			SerialHierarchicalObjectElement shoResults = shd.beginSaveToFile(filePath, "garvenixresobj", out resultsDocObjectLabel, FileMode.Create, FileAccess.ReadWrite, FileShare.None);

			// 2) add version information
			if(shoResults != null) {
				// If the file could not be started, nothing is written, but endSave still runs and
				// the method returns false.
				shd.addVersionMetadata("GARVENIX_RESULT_VERSION", 1.001, "F3");

				// 3) write the binary data
				var writer = new EyeshotBinWriter(shd, shoResults, proj);
				writer.WriteElements(results.ToArray());
			}

			// 4) Close the file
			shd.endSave(false);

			return shoResults != null;
		}
	}
}
