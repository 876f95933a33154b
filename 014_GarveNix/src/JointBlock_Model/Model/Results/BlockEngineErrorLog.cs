/*
 * Turns block-generation results into a readable error log, appending to LogText and counting
 * failed blocks in NumErrorBlocks. A critical failure adds one line with the outer and inner
 * exception messages. For per-block errors, it first builds three maps from joint ID to the
 * project's geometry node: user joints, synthetic joint sets and measured joints. The synthetic
 * and measured maps also carry a 1-based position within their node. Each failed block is then
 * logged with its modeler ID, its error description and the source of every joint face it touches.
 */
using System.Collections.Generic;
using System.Linq;
using BlockGenerator;
using JointGenerator;
using LORRAVIA;

namespace JointBlock_Model.Model.Results
{
    public class BlockEngineErrorLog
    {
        /// <summary>
        /// Project whose joint dictionaries and model graph turn joint IDs into named geometry
        /// nodes for the log lines.
        /// </summary>
        private readonly GarveNix.GarveNixProject _proj;

        public BlockEngineErrorLog(GarveNix.GarveNixProject proj)
        {
            _proj = proj;
            // Header the methods append to; nothing clears it, so repeated calls keep adding text.
            LogText = "Block Computation Log:\n\n\n";
            NumErrorBlocks = 0;
        }

        public string LogText { get; set; }

        public int NumErrorBlocks { get; set; }

        /// <summary>
        /// Appends only when both the exception and its inner BlockEngineProcessException exist;
        /// otherwise nothing changes, and NumErrorBlocks is never touched here.
        /// </summary>
        public void GenerateLogTextCriticalError(BlockEngineException blockEngineException)
        {
            if (blockEngineException != null && blockEngineException.BlockEngineProcessException != null)
            {
                LogText += $"{blockEngineException.Message}: {blockEngineException.BlockEngineProcessException.Message}\n";
            }
        }

        public void GenerateLogTextDeterministicBlockErrors(IEnumerable<BlockDefinition> blockDefinitions, Dictionary<string, int> blockID2ModelerBlockID)
        {
            // A null sequence, or one whose blocks all have NoError, appends "Success" and returns
            // with NumErrorBlocks unchanged; the sequence is enumerated here and again in the loop
            // below.
            if (blockDefinitions == null || !blockDefinitions.Where(b => b.Error != BlockDefinition.eError.NoError).Any())
            {
                LogText += "Success";
                return;
            }
            var jointNodeLookup = new Dictionary<string, IGraphGeometryNode>();

            foreach (var geometryNode2UserJointSet in _proj.userJointDict)
            {
                foreach (var jointInfo in geometryNode2UserJointSet.Value)
                {
                    // Dictionary.Add throws ArgumentException if the same JointID appears under
                    // two nodes, so joint IDs must be unique across the user joint dictionary.
                    jointNodeLookup.Add(jointInfo.JointID, _proj.GarveNixModelGraph.getGraphGeometryNodeFromID(geometryNode2UserJointSet.Key));
                }
            }

            var syntheticJointNodeLookup = new Dictionary<string, (IGraphGeometryNode jointNode, int syntheticJointSetIndex)>();
            foreach (var geometryNode2SyntheticJointSet in _proj.syntheticJointDict)
            {
                // The counter restarts at 1 for each geometry node, so it numbers sets within that
                // node; the second set under a node named "N" is logged as "N-2".
                var syntheticJointSetNumber = 1;
                foreach (var syntheticJointInfo in geometryNode2SyntheticJointSet.Value)
                {
                    syntheticJointNodeLookup.Add(syntheticJointInfo.JointID, (_proj.GarveNixModelGraph.getGraphGeometryNodeFromID(geometryNode2SyntheticJointSet.Key), syntheticJointSetNumber++));
                }
            }

            var measuredJointNodeLookup = new Dictionary<string, (IGraphGeometryNode jointNode, int measuredJointNumber)>();
            foreach (var geometryNode2MeasuredJointSet in _proj.measuredJointDict)
            {
                var measuredJointNumber = 1;
                foreach (var measuredJointInfo in geometryNode2MeasuredJointSet.Value)
                {
                    measuredJointNodeLookup.Add(measuredJointInfo.JointID, (_proj.GarveNixModelGraph.getGraphGeometryNodeFromID(geometryNode2MeasuredJointSet.Key), measuredJointNumber++));
                }
            }

            foreach (var blockDefinition in blockDefinitions)
            {
                if (blockDefinition.Error != BlockDefinition.eError.NoError)
                {
                    // The indexer throws KeyNotFoundException unless blockID2ModelerBlockID holds
                    // the ID of every block that has an error.
                    LogText += $"Block {blockID2ModelerBlockID[blockDefinition.BlockID]}: {blockDefinition.Error.GetDescription()}\n";
                    if (blockDefinition.JointFaceID2Meshes != null)
                    {
                        foreach (var jointID in blockDefinition.JointFaceID2Meshes.Keys)
                        {
                            // Each face's joint ID is tried as a user joint, then a synthetic set,
                            // then a measured joint; an ID found in none of the three adds no
                            // line.
                            if (jointNodeLookup.TryGetValue(jointID, out var jointNode))
                            {
                                LogText += $"\tJoint Surface: {jointNode.Name}\n";
                            }
                            else
                            {
                                if (syntheticJointNodeLookup.TryGetValue(jointID, out var syntheticJointInfo))
                                {
                                    LogText += $"\tSynthetic Joint Set: {syntheticJointInfo.jointNode.Name}-{syntheticJointInfo.syntheticJointSetIndex}\n";
                                }
                                else
                                {
                                    if (measuredJointNodeLookup.TryGetValue(jointID, out var measuredJointInfo))
                                    {
                                        LogText += $"\tMeasured Joint: {measuredJointInfo.jointNode.Name}-{measuredJointInfo.measuredJointNumber}\n";
                                    }
                                }
                            }
                        }
                    }

                    // A blank gap separates blocks, and the count grows by one per failed block
                    // across calls.
                    LogText += "\n\n";
                    NumErrorBlocks++;
                }
            }
        }
    }
}
