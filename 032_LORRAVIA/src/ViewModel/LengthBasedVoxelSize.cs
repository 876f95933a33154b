/*
 * Double-valued voxel size parameters that pass the initial, minimum and maximum per-axis values
 * to the generic base.
 */
using LORRAVIA.Vector.XYZ;

namespace LORRAVIA.ViewModel
{
    public sealed class LengthBasedVoxelSize : VoxelSizeParameters<double> 
    {
        public LengthBasedVoxelSize(IMutableVecXYZ<double> initial, IVecXYZ<double> min, IVecXYZ<double> max) : base(initial, min, max)
        {
        }
    }
}
