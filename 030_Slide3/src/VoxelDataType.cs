namespace Slide3
{
    /// <summary>
    /// The values a voxel of the voxel grid results carries: the lowest factor of safety of the
    /// surfaces through it, and its pore water pressure.
    /// </summary>
    public enum VoxelDataType
    {
        FOS = 0,
        PWP
    }
}
