/*
 * Finds a material block at a 3D position; returns success and passes the block out.
 */
using BlockModel;
using devDept.Geometry;

namespace LORRAVIA
{
	public interface IBlockLookUpable
	{
		bool TryLookUpBlockByPosition(BlockModelWithMaterial bmMaterial,
									  BlockModelParameters parameters,
									  Point3D position,
									  out MaterialBlock block);
	}
}
