/*
 * Three-axis size values with minimum and maximum bounds, change notification and a validity
 * check.
 */
using LORRAVIA.GenericViewModel;
using LORRAVIA.Vector.XYZ;
using System;
using System.ComponentModel;

namespace LORRAVIA.ViewModel
{
	public interface IVoxelSizeParameters<T> :
		ICanValidate,
		INotifyPropertyChanged
		where T : IComparable
	{
		IMutableVecXYZ<T> Values { get; }

		IVecXYZ<T> MinValues { get; }

		IVecXYZ<T> MaxValues { get; }

		bool ValidateParameters();
	}
}
