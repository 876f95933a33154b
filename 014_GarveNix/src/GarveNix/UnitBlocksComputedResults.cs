/*
 * Holds the results for unit blocks, built around a BlockEngineResults object, and saves and loads
 * them as a set of files in a folder named after the project. The joint maps created here are the
 * same instances that combined-block results read through. Unit block IDs start at 1 so that
 * combined numbering can follow them. UpdateResults and UpdateResultsAfterReading fill the helper
 * and block dictionaries from the engine joint ID maps and the block definitions, and the latter
 * also refreshes the results node. ResultsSave writes or deletes each result file according to the
 * availability flags, and ResultsLoad reads them back in a fixed order, stopping with a warning at
 * the first failure.
 */
using System.Linq;
using System.Collections.Generic;
using KinematicEngine.FileIO;
using BlockGenerator;
using JointGenerator;
using CM2Util;
using System.Xml.Serialization;
using Alphaleonis.Win32.Filesystem;
using JointBlock_Model;
using KinematicEngine;
using BlockKinematicEngine;
using RFCCollections;

namespace GarveNix
{
    public class UnitBlocksComputedResults : ComputedResultsBase
    {
        /// <summary>
        /// Holds the whole block engine output as read or computed. While it is null, BlockDefs,
        /// JointInfos and the socketed mesh getters fall back to the values held on this object or
        /// its base.
        /// </summary>
        public BlockEngineResults BlockEngineResults;
        /// <summary>
        /// These suffixes lack the combinedblocks part used by combined results, so both sets can
        /// share the project folder without name clashes.
        /// </summary>
        protected const string BLOCK_RESULTS_EXTENSION = "garvenix_blockresults";
        protected const string KINEMATIC_RESULTS_EXTENSION = "garvenix_results";
        protected const string BOLT_RESULTS_EXTENSION = "garvenix_boltresults";
        protected const string WATER_RESULTS_EXTENSION = "garvenix_waterresults";
        protected const string KINEMATIC_ENGINE_LOG_FILE_EXTENSION = "kinematicengineerrorcodes" + ".txt";
        protected const string BLOCK_ENGINE_LOG_FILE_EXTENSION = "blockengineerrorcodes" + ".txt";

		/// <summary>
		/// The three joint maps are created once here, and combined-block results reads these same
		/// dictionary instances through the project.
		/// </summary>
		public UnitBlocksComputedResults(GarveNixProject proj)
		{
			KinematicEngineResultsAvailable = false;
			BlockEngineResultsAvailable = false;
			proj_ = proj;
			engineJointIDToIndividualMeasuredJointData = new Dictionary<string, MeasuredJointData.IndividualMeasuredJoint>();
			engineJointIDToSyntheticJointData = new Dictionary<string, SyntheticJointData>();
			engineJointIDToJointData = new Dictionary<string, JointData>();
		}

        public static string GetResultsKinematicsFilePath(string projLocation)
        {
            // Gives <dir>/<name>/<name>.garvenix_results for the project file <dir>/<name>.ext.
            // For example, C:\p\slope.rsp maps to C:\p\slope\slope.garvenix_results.
            return Path.Combine(Path.GetDirectoryName(projLocation), Path.GetFileNameWithoutExtension(projLocation), Path.GetFileNameWithoutExtension(projLocation) + "." + KINEMATIC_RESULTS_EXTENSION);
        }

        public static string GetBoltResultsFilePath(string projLocation)
        {
            return Path.Combine(Path.GetDirectoryName(projLocation), Path.GetFileNameWithoutExtension(projLocation), Path.GetFileNameWithoutExtension(projLocation) + "." + BOLT_RESULTS_EXTENSION);
        }

        public static string GetWaterResultsFilePath(string projLocation)
        {
            return Path.Combine(Path.GetDirectoryName(projLocation), Path.GetFileNameWithoutExtension(projLocation), Path.GetFileNameWithoutExtension(projLocation) + "." + WATER_RESULTS_EXTENSION);
        }

        /// <summary>
        /// Logs use a fixed file name inside the project folder, for example
        /// C:\p\slope\kinematicengineerrorcodes.txt, so only one log of each kind is kept per
        /// project.
        /// </summary>
        public static string GetKinematicEngineErrorLogFilePath(string projLocation)
        {
            return Path.Combine(Path.GetDirectoryName(projLocation), Path.GetFileNameWithoutExtension(projLocation), KINEMATIC_ENGINE_LOG_FILE_EXTENSION);
        }

        public static string GetBlockEngineErrorLogFilePath(string projLocation)
        {
            return Path.Combine(Path.GetDirectoryName(projLocation), Path.GetFileNameWithoutExtension(projLocation), BLOCK_ENGINE_LOG_FILE_EXTENSION);
        }

        public static string GetResultsBlocksFilePath(string projLocation)
        {
            return Path.Combine(Path.GetDirectoryName(projLocation), Path.GetFileNameWithoutExtension(projLocation), Path.GetFileNameWithoutExtension(projLocation) + "." + BLOCK_RESULTS_EXTENSION);
        }

        #region BlockEngineResults

        /// <summary>
        /// Both overrides use the engine results when those and the property are non-null, and the
        /// base value otherwise. For example, while BlockEngineResults is still null,
        /// base.BlockDefs is returned.
        /// </summary>
        public override IList<JointInfo> JointInfos
        {
            get
            {
                return BlockEngineResults?.JointInfos ?? base.JointInfos;
            }
        }

        public override IList<BlockDefinition> BlockDefs
        {
            get
            {
                return BlockEngineResults?.BlockDefs ?? base.BlockDefs;
            }
        }
        #endregion

        /// <summary>
        /// Meshes follow the same fallback: engine results first, then the meshes held on this
        /// object.
        /// </summary>
        public override IList<MaterialMesh> GetSocketedSlopeMeshes()
        {
            return BlockEngineResults?.SlopeSocketedMatMeshes ?? this.SlopeSocketedMatMeshes;
        }

        public override IList<MaterialMesh> GetSocketedExcavationMeshes()
        {
            return BlockEngineResults?.ExcavationSocketedMatMeshes ?? this.ExcavationSocketedMatMeshes;
        }

		/// <summary>
		/// A null list means nothing valid was read, so the results node is removed. Visibility
		/// changes are applied to the geometry graph only if a node was actually removed. Otherwise
		/// the helper maps are built before the block maps, block IDs start at 1, and the results
		/// node is refreshed.
		/// </summary>
		public void UpdateResultsAfterReading(IList<BlockDefinition> blockDefinitions, Dictionary<string, string> jointEngineIDToModelerIndividualMeasuredJointDataID_,
			Dictionary<string, string> jointEngineIDToSyntheticDataID_, Dictionary<string, string> jointEngineIDToJointDataID_)
		{
			if (blockDefinitions == null)
			{
				if (this.DeleteResultsNodeIfPresent())
				{
					ComputedResultsBase.doVisibilityChanges(true, proj_.GeomGraph);
				}
				return;
			}
			this.SetupHelperDictionaries(jointEngineIDToModelerIndividualMeasuredJointDataID_, jointEngineIDToSyntheticDataID_, jointEngineIDToJointDataID_);
			this.SetupBlockDictionaries(blockDefinitions, 1);
			UpdateResultsNodeAfterReading();
		}

		private void UpdateResultsNodeAfterReading()
		{
			ResultsNode resultsNode = proj_.GarveNixModelGraph.Nodes.OfType<ResultsNode>().FirstOrDefault();
			if (resultsNode != null)
			{
				// With successive failure on, every valid block is shown; otherwise only valid
				// daylight blocks are shown. BlockEngineResults must be non-null at this point.
				var blocks = (proj_.AnalysisSetting.SuccessiveFailure ? BlockEngineResults.GetAllValidBlocks() : BlockEngineResults.GetValidDaylightBlocks());
				// Adjacency between the chosen blocks is computed here. It is passed to the node
				// with the three joint property ID maps and the socketed slope meshes.
				BlockEngine.GetAdjacentBlocks(blocks, out EntityOperators.Map.KeyedHashset<string, AdjacentBlockJointID> uniqueBlockIDToC_AdjacentBlocksFromBlockDefinitions);
				IEnumerable<MaterialMesh> slopeMeshes = BlockEngineResults.GetSocketedSlopeMeshes();
				resultsNode.UpdateBlocks(blocks, proj_.jointEngineIDToMeasuredJointPropID, proj_.jointEngineIDToSyntheticJointPropID, proj_.jointEngineIDToAddedSurfaceJointPropID, uniqueBlockIDToC_AdjacentBlocksFromBlockDefinitions, slopeMeshes);
			}
		}

		/// <summary>
		/// Clears first so nothing from an earlier run is kept, then builds the same dictionaries
		/// as after reading, but leaves the results node unchanged.
		/// </summary>
		public void UpdateResults(IList<BlockDefinition> blockDefinitions,
			Dictionary<string, string> jointEngineIDToModelerIndividualMeasuredJointDataID_, Dictionary<string, string> jointEngineIDToSyntheticDataID_, Dictionary<string, string> jointEngineIDToJointDataID_)
		{
			ClearResults();
			this.SetupHelperDictionaries(jointEngineIDToModelerIndividualMeasuredJointDataID_, jointEngineIDToSyntheticDataID_, jointEngineIDToJointDataID_);
			this.SetupBlockDictionaries(blockDefinitions, 1);
		}

        public virtual void WriteBlocksResults(string filePath,BlockEngineResults blockEngineResults )
        {
            initBlockResultsFileIOIfNecessary();
            blockResultsFileIO.WriteResults(filePath,blockEngineResults);
        }

        /// <summary>
        /// Availability needs both a read object and BlocksComputed set on it, so a file holding
        /// results without computed blocks loads as unavailable.
        /// </summary>
        public virtual void ReadBlocksResults(string filePath)
        {
            initBlockResultsFileIOIfNecessary();
            BlockEngineResults = blockResultsFileIO.ReadResults(filePath);
            BlockEngineResultsAvailable = BlockEngineResults != null && BlockEngineResults.BlocksComputed;
        }


        #region Static Functions
        /// <summary>
        /// Follows the same write-or-delete pattern as the combined results, with looser
        /// conditions. The kinematic log is written whenever kinematic results exist, and the block
        /// log whenever block results exist, without checking that the log is non-null. It returns
        /// true after all six files, and IO errors propagate.
        /// </summary>
        public static bool ResultsSave(GarveNixProject proj)
        {
            string kinematicsResultsFilePath = GetResultsKinematicsFilePath(proj.Location);
            if (proj.unitBlocksComputedResults.KinematicEngineResultsAvailable)
            {
                if (!Directory.Exists(Path.GetDirectoryName(kinematicsResultsFilePath)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(kinematicsResultsFilePath));
                }
                proj.unitBlocksComputedResults.WriteKinematicsResults(kinematicsResultsFilePath);
            }
            else if (File.Exists(kinematicsResultsFilePath))
            {
                File.Delete(kinematicsResultsFilePath);
            }

            string boltResultsFilePath = GetBoltResultsFilePath(proj.Location);
            if (proj.unitBlocksComputedResults.KinematicEngineResultsAvailable )
            {
                if (!Directory.Exists(Path.GetDirectoryName(boltResultsFilePath)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(boltResultsFilePath));
                }
                proj.unitBlocksComputedResults.WriteBlockBoltIntersections(boltResultsFilePath);
            }
            else if (File.Exists(boltResultsFilePath))
            {
                File.Delete(boltResultsFilePath);
            }

            string waterResultsFilePath = GetWaterResultsFilePath(proj.Location);
            if (proj.unitBlocksComputedResults.KinematicEngineResultsAvailable && proj.unitBlocksComputedResults.WaterPressureResults != null)
            {
                if (!Directory.Exists(Path.GetDirectoryName(waterResultsFilePath)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(waterResultsFilePath));
                }
                proj.unitBlocksComputedResults.WriteBlockWaterResults(waterResultsFilePath);
            }
            else if (File.Exists(waterResultsFilePath))
            {
                File.Delete(waterResultsFilePath);
            }

            var kinematicEngineLogFilePath = GetKinematicEngineErrorLogFilePath(proj.Location);
            if (proj.unitBlocksComputedResults.KinematicEngineResultsAvailable)
            {
                if (!Directory.Exists(Path.GetDirectoryName(kinematicEngineLogFilePath)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(kinematicEngineLogFilePath));
                }
                proj.unitBlocksComputedResults.WriteKinematicEngineErrorLog(kinematicEngineLogFilePath);
            }
            else if (File.Exists(kinematicEngineLogFilePath))
            {
                File.Delete(kinematicEngineLogFilePath);
            }

            var blockEngineLogFilePath = GetBlockEngineErrorLogFilePath(proj.Location);
            if (proj.unitBlocksComputedResults.BlockEngineResultsAvailable)
            {
                if (!Directory.Exists(Path.GetDirectoryName(blockEngineLogFilePath)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(blockEngineLogFilePath));
                }
                proj.unitBlocksComputedResults.WriteBlockEngineErrorLog(blockEngineLogFilePath);
            }
            else if (File.Exists(blockEngineLogFilePath))
            {
                File.Delete(blockEngineLogFilePath);
            }

            string blocksResultsFilePath = GetResultsBlocksFilePath(proj.Location);
            // The block file is written whenever any computed block exists, whatever
            // BlockEngineResultsAvailable says, and it holds the whole BlockEngineResults object.
            if (proj.unitBlocksComputedResults.ComputedBlocks.Count > 0)
            {
                if (!Directory.Exists(Path.GetDirectoryName(blocksResultsFilePath)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(blocksResultsFilePath));
                }
                proj.unitBlocksComputedResults.WriteBlocksResults(blocksResultsFilePath, proj.unitBlocksComputedResults.BlockEngineResults);
            }
            else if (File.Exists(blocksResultsFilePath))
            {
                File.Delete(blocksResultsFilePath);
            }
            return true;
        }


        /// <summary>
        /// Unlike the combined loader, a missing block file does not end the load:
        /// BlockEngineResults stays as it was, and the kinematic, bolt, water and log files are
        /// still tried. The first file that fails to read sets warning and returns false, leaving
        /// later files unread.
        /// </summary>
        public static bool ResultsLoad(GarveNixProject proj, out string warning)
        {
            warning = "";
            string blocksResultsFilePath = GetResultsBlocksFilePath(proj.Location);
            if (File.Exists(blocksResultsFilePath))
            {
                try
                {
                    proj.unitBlocksComputedResults.ReadBlocksResults(blocksResultsFilePath);
                }
                catch
                {
                    warning = "Block Engine results could not be loaded.\nPlease recompute to show results.";
                    return false;
                }
            }

			// Runs before the block maps are rebuilt; the three joint property ID maps passed
			// below are project fields.
			proj.SetupJointInfoHelper(true);
            // Uses the same valid-block rule as the results node. If BlockEngineResults is null,
            // validBlocks is null and UpdateResultsAfterReading removes the results node instead.
            var validBlocks = proj.AnalysisSetting.SuccessiveFailure ? proj.unitBlocksComputedResults.BlockEngineResults?.GetAllValidBlocks() : proj.unitBlocksComputedResults.BlockEngineResults?.GetValidDaylightBlocks();
            proj.unitBlocksComputedResults.UpdateResultsAfterReading(validBlocks, proj.jointEngineIDToMeasuredJointPropID,
                proj.jointEngineIDToSyntheticJointPropID, proj.jointEngineIDToAddedSurfaceJointPropID);

            string resultsKinematicsFilePath = GetResultsKinematicsFilePath(proj.Location);
            if (File.Exists(resultsKinematicsFilePath))
            {
                try
                {
                    // Stats are updated for each computed block from StatisticalBlockResults only
                    // after the kinematic read. A failure in either step gives the same warning.
                    proj.unitBlocksComputedResults.ReadKinematicsResults(resultsKinematicsFilePath);

                    foreach (JointBlock_Model.Model.Results.ComputedBlock cb in proj.unitBlocksComputedResults?.ComputedBlocks)
                    {
                        cb.UpdateStats(proj.unitBlocksComputedResults.StatisticalBlockResults);
                    }

                }
                catch
                {
                    warning = "Kinematic Engine results could not be loaded.\nPlease recompute to show results.";
                    return false;
                }
            }

            string boltResultsFilePath = GetBoltResultsFilePath(proj.Location);
            if (File.Exists(boltResultsFilePath))
            {
                try
                {
                    proj.unitBlocksComputedResults.ReadBlockBoltIntersections(boltResultsFilePath);
                }
                catch
                {
                    warning = "Kinematic Engine results could not be loaded.\nPlease recompute to show results.";
                    return false;
                }
            }

            string waterResultsFilePath = GetWaterResultsFilePath(proj.Location);
            if (File.Exists(waterResultsFilePath))
            {
                try
                {
                    proj.unitBlocksComputedResults.ReadBlockWaterResults(waterResultsFilePath);
                }
                catch
                {
                    warning = "Block Water Pressure results could not be loaded.\nPlease recompute to show results.";
                    return false;
                }
            }

            // Logs are read last, so a corrupt log file leaves all the result data above already
            // loaded but still returns false.
            var blockEngineLogFilePath = GetBlockEngineErrorLogFilePath(proj.Location);
            if (File.Exists(blockEngineLogFilePath))
            {
                try
                {
                    proj.unitBlocksComputedResults.ReadBlockEngineErrorLog(blockEngineLogFilePath);
                }
                catch
                {
                    warning = "Block Engine error log could not be loaded.";
                    return false;
                }
            }

            var kinematicEngineLogFilePath = GetKinematicEngineErrorLogFilePath(proj.Location);
            if (File.Exists(kinematicEngineLogFilePath))
            {
                try
                {
                    proj.unitBlocksComputedResults.ReadKinematicEngineErrorLog(kinematicEngineLogFilePath);
                }
                catch
                {
                    warning = "Kinematic Engine error log could not be loaded.";
                    return false;
                }
            }
            return true;
        }
        #endregion
    }
}
