/*
 * Maps grid index triples to material blocks, so that a world position can be resolved to its
 * block with a single dictionary lookup. The constructor fills the map once from the block model's
 * blocks. TryLookUpBlockByPosition then converts a point to an index with the same parameters and
 * reads the map. Blocks whose location ComputeIJK rejects are simply absent.
 */
using BlockModel;
using devDept.Geometry;

using System.Collections.Generic;

namespace LORRAVIA
{
    public class BlockModelIJKIndexLookUp : IBlockLookUpable
    {
        private readonly Dictionary<(int, int, int), MaterialBlock> _bmIJKLookUp;

        public BlockModelIJKIndexLookUp(BlockModelWithMaterial bmMaterial, BlockModelParameters parameters)
        {
            _bmIJKLookUp = new Dictionary<(int, int, int), MaterialBlock>();
            (int, int, int) idx = default;
            if (bmMaterial?.Blocks != null)
            {
                foreach (var b in bmMaterial?.Blocks)
                {
                    if (parameters.ComputeIJK(b.Location, out idx))
                    {
                        // Dictionary.Add throws if two blocks compute the same index, so each
                        // block location must fall in its own cell.
                        _bmIJKLookUp.Add(idx, b);
                    }
                }
            }
        }

        public bool TryLookUpBlockByPosition(BlockModelWithMaterial bmMaterial, BlockModelParameters parameters, Point3D position, out MaterialBlock block)
        {
            block = null;

            if (parameters is null)
            {
                return false;
            }

            (int, int, int) idx = default;
            // The point must both convert and be a valid index; otherwise false is returned and
            // block stays null.
            if (!parameters.ComputeIJK(ConvertFromPoint3DToDoubleTuple(position), out idx) || !parameters.IsBlockIndexValid(idx))
            {
                return false;
            }

            return _bmIJKLookUp.TryGetValue(idx, out block);
        }

        static (double, double, double) ConvertFromPoint3DToDoubleTuple(Point3D pt)
        {
            return (pt.X, pt.Y, pt.Z);
        }
    }
}
