// Stand-in for BlockGenerator.IO.BlockGeneratorFileIO (the block generator's own results file,
// engine library not in this source). Stand-in: the file format belongs to the engine, so nothing
// is written and nothing is read back.
using System.Collections.Generic;

namespace BlockGenerator.IO
{
    public class BlockGeneratorFileIO
    {
        public void WriteResults(string filePath, BlockEngineResults blockEngineResults)
        {
        }

        public BlockEngineResults ReadResults(string filePath)
        {
            return null;
        }

        public void WriteCombinedBlocksResults(string filePath, List<MegaBlockDefinition> blockDefinitions)
        {
        }

        public List<MegaBlockDefinition> ReadCombinedBlocksResults(string filePath)
        {
            return null;
        }
    }
}
