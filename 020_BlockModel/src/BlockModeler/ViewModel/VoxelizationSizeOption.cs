/*
 * Two choices for how voxel size is set: by block or by width.
 */
namespace BlockModeler.ViewModel
{
    public enum VoxelizationSizeOption
    {
        DefinedByBlock,
        DefinedByWidth
    }
}
