using System.Linq;

namespace BlockModel
{
    public static class BlockModelParameterExtension
    {


        /// <summary>
        /// Given a block model parameters object, re-locate and validate the sizes of the blocks.
        /// </summary>
        /// <typeparam name="betype"></typeparam>
        /// <param name="param"></param>
        /// <param name="bm"></param>
        public static void SynchronizeUniformBlocksWithParameters<betype>(this BlockModelParameters param, BlockModel<betype> bm)
        where betype : BaseBlock, new()
        {

            // Blocks outside the grid keep their location; blocks inside are moved onto their cell
            // centroid.
            if (bm?.Blocks == null || !bm.Blocks.Any() || param == null) return;

            //set the block sizes.
            foreach (var block in bm.Blocks)
            {

                if (param.ComputeIJK(block.Location, out var chk))
                {
                    block.Location = param.DetermineCentroid(chk);
                }

            }

            //enforce the parameters
            bm.SetBlockSize(param.MinBlockSize);



        }


        /// <summary>
        /// Given the 1D index, determine the IJK location.
        /// </summary>
        /// <param name="param"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public static (int i, int j, int k) Convert1DIndexToIJK(this BlockModelParameters param, int index)
        {
            if (param == null) return (-1, -1, -1);

            // Layout is K-fastest. With NJ=3 and NK=4, index 17 gives i=1, j=1, k=1.
            var i = index / (param.NumBlocksJ * param.NumBlocksK);
            var j = index / (param.NumBlocksK) % param.NumBlocksJ;
            var k = index % param.NumBlocksK;

            return (i, j, k);
        }


        public static int ConvertIJKTo1DIndex(this BlockModelParameters param, (int i, int j, int k) ijk)
        {
            if (param == null) return -1;
            // Inverse of Convert1DIndexToIJK. Values are not bounds-checked and the int product
            // can overflow on very large grids.
            return (ijk.i * param.NumBlocksJ * param.NumBlocksK + ijk.j * param.NumBlocksK + ijk.k);
        }

    }
}
