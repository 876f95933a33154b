/*
 * Provides the two concrete voxel size types: integer division counts per axis, and double voxel
 * lengths per axis. Both have the same range validation.
 */
using LORRAVIA;
using LORRAVIA.Vector.XYZ;

namespace BlockModeler
{
    public sealed class DivisionBasedVoxelSize :
        VoxelSizeParameters<int>
    {
        public DivisionBasedVoxelSize(IMutableVecXYZ<int> initial, IVecXYZ<int> min, IVecXYZ<int> max) 
            : base(initial, min, max) { }
    }

    public sealed class LengthBasedVoxelSize :
        VoxelSizeParameters<double>
    {
        public LengthBasedVoxelSize(IMutableVecXYZ<double> initial, IVecXYZ<double> min, IVecXYZ<double> max) 
            : base(initial, min, max) { }
    }
}
