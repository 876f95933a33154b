/*
 * Integer voxel size parameters that pass the initial, minimum and maximum per-axis values to the
 * generic base.
 */
using LORRAVIA.Vector.XYZ;

namespace LORRAVIA.ViewModel
{
    public sealed class DivisionBasedVoxelSize : VoxelSizeParameters<int>
    {
        public DivisionBasedVoxelSize(IMutableVecXYZ<int> initial, IVecXYZ<int> min, IVecXYZ<int> max) : base(initial, min, max)
        {
        }
    }
}
