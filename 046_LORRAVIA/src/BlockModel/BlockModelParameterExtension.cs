/*
 * Maps block positions to and from grid cells through BlockModelParameters. The 1D conversions
 * pair up: with NumBlocksJ=3 and NumBlocksK=4, index 17 gives (1,1,1), and (1,1,1) gives back
 * 1*12+1*4+1=17.
 */
using System.Linq;

namespace BlockModel
{
    public static class BlockModelParameterExtension
    {
        public static void SynchronizeUniformBlocksWithParameters<T>(this BlockModelParameters param, BlockModel<T> bm)
            where T : BaseBlock, new()
        {
            // Nothing is changed when the model, its block list or the parameters are missing, or
            // when there are no blocks.
            if (bm?.Blocks == null || bm.Blocks.Any() == false || param == null)
            {
                return;
            }

            foreach (var block in bm.Blocks)
            {
                // Blocks whose location falls outside the grid keep their position; the others
                // snap to the exact centre of their cell.
                if (param.ComputeIJK(block.Location, out var ijk))
                {
                    block.Location = param.DetermineCentroid(ijk);
                }
            }

            bm.SetBlockSize(param.MinBlockSize);
        }


        public static (int, int, int) Convert1DIndexToIJK(this BlockModelParameters param, int index)
        {
            if (param == null)
            {
                return (-1, -1, -1);
            }
            // The first tuple item varies slowest and the third fastest; a zero NumBlocksJ or
            // NumBlocksK throws DivideByZeroException here.
            int K = index / (param.NumBlocksJ * param.NumBlocksK);
            int J = (index / param.NumBlocksK) % param.NumBlocksJ;
            int I = index % param.NumBlocksK;
            return (K, J, I);
        }

        public static int ConvertIJKTo1DIndex(this BlockModelParameters param, (int, int, int) ijk)
        {
            if (param == null)
            {
                return -1;
            }
            return ijk.Item1 * param.NumBlocksJ * param.NumBlocksK + (ijk.Item2 * param.NumBlocksK) + ijk.Item3;
        }
    }

}
