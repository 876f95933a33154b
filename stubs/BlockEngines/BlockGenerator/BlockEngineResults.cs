// Stand-in for BlockGenerator.BlockEngineResults (what one block generator run hands back, engine
// library not in this source): the joints, the blocks and the socketed slope and excavation
// meshes.
using System.Collections.Generic;
using System.Linq;
using JointGenerator;

namespace BlockGenerator
{
    public class BlockEngineResults
    {
        public IList<JointInfo> JointInfos { get; set; }

        public IList<BlockDefinition> BlockDefs { get; set; }

        public IList<MaterialMesh> SlopeSocketedMatMeshes { get; set; }

        public IList<MaterialMesh> ExcavationSocketedMatMeshes { get; set; }

        /// <summary>
        /// True when the run produced at least one block.
        /// </summary>
        public bool BlocksComputed => BlockDefs != null && BlockDefs.Count > 0;

        /// <summary>
        /// The blocks the generator closed without an error.
        /// </summary>
        public IList<BlockDefinition> GetAllValidBlocks()
        {
            return BlockDefs?.Where(b => b.Error == BlockDefinition.eError.NoError).ToList();
        }

        /// <summary>
        /// The valid blocks that reach a free face.
        /// </summary>
        public IList<BlockDefinition> GetValidDaylightBlocks()
        {
            return GetAllValidBlocks()?.Where(b => BlockHelper.IsDaylightingBlock(b)).ToList();
        }

        public IList<MaterialMesh> GetSocketedSlopeMeshes()
        {
            return SlopeSocketedMatMeshes;
        }
    }
}
