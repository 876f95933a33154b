/*
 * Holds the results for combined blocks that are built from unit blocks, and saves and loads them
 * as a set of files beside the project file. UpdateResults and UpdateResultsAfterReading build the
 * block dictionaries. They number new block IDs after the highest modeler ID already used by the
 * project's unit-block results. The joint lookups are not kept here; they are read straight
 * through from those unit results. ResultsSave writes each result file when its data is available
 * and deletes the stale file otherwise. ResultsLoad reads the block file first, needs the
 * unit-block results to be loaded already, and then reads the kinematic, bolt, water and log
 * files, stopping with a warning at the first failure.
 */
using System.Collections.Generic;
using System.Linq;
using BlockGenerator;
using JointGenerator;
using Alphaleonis.Win32.Filesystem;
using KinematicEngine.FileIO;
using JointBlock_Model;
using System.Xml.Serialization;
using System.Windows;

namespace GarveNix
{
    public class CombinedBlocksComputedResults : ComputedResultsBase
    {
        /// <summary>
        /// The suffixes differ from the unit-block ones, for example garvenix_combinedblocksresults
        /// against garvenix_blockresults. This lets both result sets sit in the same project folder
        /// without overwriting each other.
        /// </summary>
        protected const string BLOCK_RESULTS_EXTENSION = "garvenix_combinedblocksresults";
        protected const string KINEMATIC_RESULTS_EXTENSION = "garvenix_combinedblocks_kinematicsresults";
        protected const string BOLT_RESULTS_EXTENSION = "garvenix_combinedblocks_boltresults";
        protected const string WATER_RESULTS_EXTENSION = "garvenix_combinedblocks_waterresults";
        /// <summary>
        /// Log files have a fixed name, not one built from the project name, so the combinedblocks_
        /// prefix is what keeps them apart from the unit-block logs in the same folder.
        /// </summary>
        protected const string KINEMATIC_ENGINE_LOG_FILE_EXTENSION = "combinedblocks_" + "kinematicengineerrorcodes" + ".txt";
        protected const string BLOCK_ENGINE_LOG_FILE_EXTENSION = "combinedblocks_" + "blockengineerrorcodes" + ".txt";

        /// <summary>
        /// Both availability flags start false. proj is kept because the joint maps, the ID
        /// numbering and the results node all come from the project.
        /// </summary>
        public CombinedBlocksComputedResults(GarveNixProject proj)
		{
			KinematicEngineResultsAvailable = false;
            BlockEngineResultsAvailable = false;
            proj_ = proj;
         }

        /// <summary>
        /// These three maps are not stored here: each read goes to the project's unit-block
        /// results, so combined blocks see the same engine joint IDs and any change made there.
        /// </summary>
        public override Dictionary<string, MeasuredJointData.IndividualMeasuredJoint> engineJointIDToIndividualMeasuredJointData => proj_.unitBlocksComputedResults.engineJointIDToIndividualMeasuredJointData;

        public override Dictionary<string, SyntheticJointData> engineJointIDToSyntheticJointData => proj_.unitBlocksComputedResults.engineJointIDToSyntheticJointData;

        public override Dictionary<string, JointData> engineJointIDToJointData => proj_.unitBlocksComputedResults.engineJointIDToJointData;

        /// <summary>
        /// This reads through the unit-block BlockEngineResults, so that object must be set, by
        /// loading or computing unit blocks, before this property is used.
        /// </summary>
        public override IList<JointInfo> JointInfos => proj_.unitBlocksComputedResults.BlockEngineResults.JointInfos;

        /// <summary>
        /// Clears every block dictionary and both flags first, so no entry from an earlier run
        /// survives. It then stores the new definitions and rebuilds the maps.
        /// </summary>
        public void UpdateResults(IList<BlockDefinition> blockDefinitions)
        {
            ClearResults();
            this.BlockDefs = blockDefinitions;
			// The first ID is one past the largest modeler ID in the unit-block map, so combined
			// IDs do not overlap unit IDs; for example, unit values {1, 2, 5} give 6. With no unit
			// map, or an empty one, the value stays 1.
			int newRootBlockID = 1;
			if (proj_?.unitBlocksComputedResults?.BlockIDToModelerID != null && proj_.unitBlocksComputedResults.BlockIDToModelerID.Count > 0)
			{
				newRootBlockID = proj_.unitBlocksComputedResults.BlockIDToModelerID.Values.Max() + 1;
			}
			this.SetupBlockDictionaries(blockDefinitions, newRootBlockID);
		}

		/// <summary>
		/// Builds &lt;dir&gt;/&lt;name&gt;/&lt;name&gt;.garvenix_combinedblocks_kinematicsresults
		/// from the project path. The other path helpers below use the same folder and differ only
		/// in suffix, except the two logs, which use a fixed file name.
		/// </summary>
		public static string GetResultsKinematicsFilePath(string projLocation)
        {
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

        /// <summary>
        /// Used after loading from disk. Unlike UpdateResults it does not clear first and leaves
        /// BlockDefs as read, and a null list changes nothing. It rebuilds the dictionaries with
        /// the same ID numbering and then adds the blocks to the results node.
        /// </summary>
        public void UpdateResultsAfterReading(IList<BlockGenerator.BlockDefinition> blockDefinitions)
        {
            if (blockDefinitions != null)
            {
                int newRootBlockID = 1;
                if (proj_?.unitBlocksComputedResults?.BlockIDToModelerID != null && proj_.unitBlocksComputedResults.BlockIDToModelerID.Count > 0)
                {
                    newRootBlockID = proj_.unitBlocksComputedResults.BlockIDToModelerID.Values.Max() + 1;
                }
                this.SetupBlockDictionaries(blockDefinitions, newRootBlockID);
                UpdateResultsNodeAfterReading(blockDefinitions);
            }
        }

        /// <summary>
        /// Only the first ResultsNode in the model graph is updated. If the graph has none, this
        /// step is skipped and the blocks remain only in the dictionaries.
        /// </summary>
        private void UpdateResultsNodeAfterReading(IList<BlockGenerator.BlockDefinition> blockDefinitions)
        {
            ResultsNode resultsNode = proj_.GarveNixModelGraph.Nodes.OfType<ResultsNode>().FirstOrDefault();
            if (resultsNode != null)
            {
                resultsNode.AddCombinedBlocks(blockDefinitions);
            }
        }

		/// <summary>
		/// Resets both flags and empties every block lookup and both hash maps. BlockDefs and the
		/// shared joint maps are left untouched, which is why UpdateResults sets BlockDefs right
		/// after calling this.
		/// </summary>
		public override void ClearResults()
		{
			BlockEngineResultsAvailable = false;
			KinematicEngineResultsAvailable = false;
			BlockModelerIDToBlockDefinition.Clear();
			BlockIDToModelerID.Clear();
			ModelerIDToBlockID.Clear();
			ComputedBlocks.Clear();
			BlockIDToComputedBlock.Clear();
			this.hashByBlockID.Clear();
			this.hashByModelerID.Clear();
		}

		/// <summary>
		/// The parameter hides the BlockDefs property; callers pass the list they want written, and
		/// ResultsSave passes only the MegaBlockDefinition entries.
		/// </summary>
		public virtual void WriteBlocksResults(string filePath, List<MegaBlockDefinition> BlockDefs)
        {
            // Creates the file IO helper on first use, so reads and writes need no separate setup
            // call.
            initBlockResultsFileIOIfNecessary();
            blockResultsFileIO.WriteCombinedBlocksResults(filePath, BlockDefs);
        }

        public virtual void ReadBlocksResults(string filePath)
        {
            initBlockResultsFileIOIfNecessary();
            var defs = blockResultsFileIO.ReadCombinedBlocksResults(filePath);
            // Entries that are read are cast up to BlockDefinition, and a null read stores null.
            // Results count as available only when at least one block was read, so an empty file
            // behaves like no file.
            BlockDefs = defs != null ? defs.Cast<BlockDefinition>().ToList() : null;
            BlockEngineResultsAvailable = BlockDefs != null && BlockDefs.Any();
        }

        #region STATIC METHODS

        /// <summary>
        /// Runs the same write-or-delete step for each of six files. When the data is available, it
        /// creates the project folder if needed and writes the file. Otherwise it deletes any file
        /// left by an earlier save, so a later ResultsLoad cannot read outdated results. It returns
        /// true once all six are handled, and file errors are not caught here.
        /// </summary>
        public static bool ResultsSave(GarveNixProject proj)
        {
            string kinematicsResultsFilePath = GetResultsKinematicsFilePath(proj.Location);
            if (proj.combinedBlocksComputedResults.KinematicEngineResultsAvailable)
            {
                if (!Directory.Exists(Path.GetDirectoryName(kinematicsResultsFilePath)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(kinematicsResultsFilePath));
                }
                proj.combinedBlocksComputedResults.WriteKinematicsResults(kinematicsResultsFilePath);
            }
            else if (File.Exists(kinematicsResultsFilePath))
            {
                File.Delete(kinematicsResultsFilePath);
            }

            // Bolt intersections depend on the kinematic flag, not on a separate bolt flag.
            string boltResultsFilePath = GetBoltResultsFilePath(proj.Location);
            if (proj.combinedBlocksComputedResults.KinematicEngineResultsAvailable)
            {
                if (!Directory.Exists(Path.GetDirectoryName(boltResultsFilePath)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(boltResultsFilePath));
                }
                proj.combinedBlocksComputedResults.WriteBlockBoltIntersections(boltResultsFilePath);
            }
            else if (File.Exists(boltResultsFilePath))
            {
                File.Delete(boltResultsFilePath);
            }

            string waterResultsFilePath = GetWaterResultsFilePath(proj.Location);
            // The water file and the two logs also need their data to be non-null. If the flag is
            // set but the data is null, the old file is deleted rather than written.
            if (proj.combinedBlocksComputedResults.KinematicEngineResultsAvailable && proj.combinedBlocksComputedResults.WaterPressureResults != null)
            {
                if (!Directory.Exists(Path.GetDirectoryName(waterResultsFilePath)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(waterResultsFilePath));
                }
                proj.combinedBlocksComputedResults.WriteBlockWaterResults(waterResultsFilePath);
            }
            else if (File.Exists(waterResultsFilePath))
            {
                File.Delete(waterResultsFilePath);
            }

            var kinematicEngineLogFilePath = GetKinematicEngineErrorLogFilePath(proj.Location);
            if (proj.combinedBlocksComputedResults.KinematicEngineResultsAvailable && proj.combinedBlocksComputedResults.KinematicEngineErrorLog != null)
            {
                if (!Directory.Exists(Path.GetDirectoryName(kinematicEngineLogFilePath)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(kinematicEngineLogFilePath));
                }
                proj.combinedBlocksComputedResults.WriteKinematicEngineErrorLog(kinematicEngineLogFilePath);
            }
            else if (File.Exists(kinematicEngineLogFilePath))
            {
                File.Delete(kinematicEngineLogFilePath);
            }

            var blockEngineLogFilePath = GetBlockEngineErrorLogFilePath(proj.Location);
            if (proj.combinedBlocksComputedResults.BlockEngineResultsAvailable && proj.combinedBlocksComputedResults.BlockEngineErrorLog != null)
            {
                if (!Directory.Exists(Path.GetDirectoryName(blockEngineLogFilePath)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(blockEngineLogFilePath));
                }
                proj.combinedBlocksComputedResults.WriteBlockEngineErrorLog(blockEngineLogFilePath);
            }
            else if (File.Exists(blockEngineLogFilePath))
            {
                File.Delete(blockEngineLogFilePath);
            }

            string blocksResultsFilePath = GetResultsBlocksFilePath(proj.Location);
            // Only MegaBlockDefinition entries are saved. If BlockDefs holds none of them, an
            // empty list is passed to the writer.
            if (proj.combinedBlocksComputedResults.BlockEngineResultsAvailable && proj.combinedBlocksComputedResults.BlockDefs != null && proj.combinedBlocksComputedResults.BlockDefs.Any())
            {
                if (!Directory.Exists(Path.GetDirectoryName(blocksResultsFilePath)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(blocksResultsFilePath));
                }
                proj.combinedBlocksComputedResults.WriteBlocksResults(blocksResultsFilePath, proj.combinedBlocksComputedResults.BlockDefs.OfType<MegaBlockDefinition>().ToList());
            }
            else if (File.Exists(blocksResultsFilePath))
            {
                File.Delete(blocksResultsFilePath);
            }
            return true;
        }


        /// <summary>
        /// Reads the block file first because every later step depends on it. A missing file or an
        /// empty block list means there are no combined blocks, and it returns true with an empty
        /// warning. Each other file is optional, but the first one that fails to read sets warning
        /// and returns false, leaving the files after it unread.
        /// </summary>
        public static bool ResultsLoad(GarveNixProject proj, out string warning)
        {
            warning = "";
            string blocksResultsFilePath = GetResultsBlocksFilePath(proj.Location);
            if (File.Exists(blocksResultsFilePath))
            {
                try
                {
                    proj.combinedBlocksComputedResults.ReadBlocksResults(blocksResultsFilePath);
                }
                catch
                {
                    warning = "Combined Block Engine results could not be loaded.\nPlease recompute to show results.";
                    return false;
                }
            }
            else
            {
                return true; // no combined blocks
            }
            var blocks = proj.combinedBlocksComputedResults.BlockDefs;
            if (blocks == null || !blocks.Any())
            {
                return true;
            }
            // Combined IDs are numbered after the unit-block modeler IDs, and the joint data is
            // read through the unit results, so those must be loaded first. The blocks read so far
            // stay in BlockDefs.
            if (proj.unitBlocksComputedResults.BlockEngineResults == null)
            {
                warning = "Unit blocks must be loaded before combined blocks can be loaded.";
                return false;
            }
            proj.combinedBlocksComputedResults.UpdateResultsAfterReading(blocks);

            string resultsKinematicsFilePath = GetResultsKinematicsFilePath(proj.Location);
            if (File.Exists(resultsKinematicsFilePath))
            {
                try
                {
                    // Each computed block's stats are updated from StatisticalBlockResults only
                    // after this read. The blocks updated are the ones built by
                    // UpdateResultsAfterReading above.
                    proj.combinedBlocksComputedResults.ReadKinematicsResults(resultsKinematicsFilePath);

                    foreach (JointBlock_Model.Model.Results.ComputedBlock cb in proj.combinedBlocksComputedResults?.ComputedBlocks)
                    {
                        cb.UpdateStats(proj.combinedBlocksComputedResults.StatisticalBlockResults);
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
                    proj.combinedBlocksComputedResults.ReadBlockBoltIntersections(boltResultsFilePath);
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
                    proj.combinedBlocksComputedResults.ReadBlockWaterResults(waterResultsFilePath);
                }
                catch
                {
                    warning = "Block Water Pressure results could not be loaded.\nPlease recompute to show results.";
                    return false;
                }
            }

            var blockEngineLogFilePath = GetBlockEngineErrorLogFilePath(proj.Location);
            if (File.Exists(blockEngineLogFilePath))
            {
                try
                {
                    proj.combinedBlocksComputedResults.ReadBlockEngineErrorLog(blockEngineLogFilePath);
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
                    proj.combinedBlocksComputedResults.ReadKinematicEngineErrorLog(kinematicEngineLogFilePath);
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
