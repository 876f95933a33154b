/*
 * Contract for voxelizers: set partitions and the XY rotation, then fetch the voxelized
 * geometries.
 */
using LORRAVIA.Vector.XYZ;
using System.Collections.Generic;

namespace BlockModel.Interface
{
	public interface IVoxelizer<T>
	{
		IEnumerable<T> GetVoxelizedGeometries();
		void SetRotationDegreeInXYPlane(double rotation_in_degree);
		void SetPartitions(IVecXYZ<int> partitions);
	}
}
