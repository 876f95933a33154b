using devDept.Geometry;

namespace BlockModel
{
    /// <summary>
    /// The interface for the processing of block look up
    /// </summary>
    public interface IBlockLookUpable
    {
        /// <summary>
        /// Return whether it has found out the material block. 
        /// </summary>
        /// <param name="position">Query position</param>
        /// <param name="block">Output material block.</param>
        /// <returns>Whether finds out the block.</returns>
        bool TryLookUpBlockByPosition(BlockModelWithMaterial bmMaterial, BlockModelParameters parameters, Point3D position,
            out MaterialBlock block);
    }
}
