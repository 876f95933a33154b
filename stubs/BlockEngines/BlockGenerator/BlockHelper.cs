// Stand-in for BlockGenerator.BlockHelper (the block generator's block queries, engine library not
// in this source).
namespace BlockGenerator
{
    public static class BlockHelper
    {
        /// <summary>
        /// Whether the block reaches a free face. Stand-in: the generator's geometry is not here,
        /// so no block counts as daylighting.
        /// </summary>
        public static bool IsDaylightingBlock(BlockDefinition block)
        {
            return false;
        }
    }
}
