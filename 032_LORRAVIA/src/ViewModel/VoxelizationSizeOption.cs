/*
 * Selects whether partition counts come from block numbers or are derived from voxel widths.
 */
namespace LORRAVIA.ViewModel
{
	public enum VoxelizationSizeOption
	{
		DefinedByBlock,
		DefinedByWidth
	}
}
