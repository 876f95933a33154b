using System.Collections.Generic;
using BlockGenerator;
using EntityOperators.Map;

namespace JointBlock_Model
{
    /// <summary>
    /// Queries over the blocks the block generator made.
    /// </summary>
    public static class BlockEngine
    {
        /// <summary>
        /// For each block, the blocks it shares a joint face with and that joint. A block with no
        /// neighbour gets no entry.
        /// </summary>
        public static void GetAdjacentBlocks(IEnumerable<BlockDefinition> blocks, out KeyedHashset<string, AdjacentBlockJointID> blockIDToAdjacentBlocks)
        {
            blockIDToAdjacentBlocks = new KeyedHashset<string, AdjacentBlockJointID>();
            if (blocks == null)
                return;

            var jointIDToBlockIDs = new KeyedHashset<string, string>();
            foreach (BlockDefinition block in blocks)
            {
                if (block?.JointFaceID2Meshes == null)
                    continue;
                foreach (string jointID in block.JointFaceID2Meshes.Keys)
                    jointIDToBlockIDs.Add(jointID, block.BlockID);
            }

            foreach (KeyValuePair<string, HashSet<string>> joint in jointIDToBlockIDs)
            {
                foreach (string blockID in joint.Value)
                {
                    foreach (string otherBlockID in joint.Value)
                    {
                        if (otherBlockID != blockID)
                            blockIDToAdjacentBlocks.Add(blockID, new AdjacentBlockJointID(otherBlockID, joint.Key));
                    }
                }
            }
        }
    }
}
