using System;
using Eyeshot = devDept.Eyeshot;
using System.Collections.Generic;
using ValueTuple = System.ValueTuple;


namespace BlockModel
{
	/// <summary>
	/// Block model space sits between world coordinates and integer block indices, and the
	/// conversions work in both directions.
	/// </summary>
	public interface IBlockModelCoordinateSystem
	{
		ValueTuple<double, double, double> WorldToBlockModelSpace(in ValueTuple<double,double,double> worldSpace);
		ValueTuple<double, double, double> BlockModelSpaceToWorldSpace(in ValueTuple<double,double,double> BlockModelSpace);
		
		ValueTuple<int, int, int> WorldToIndex(in ValueTuple<double, double, double> worldSpace);
		ValueTuple<int, int, int> BlockModelSpaceToIndex(in ValueTuple<double, double, double> BlockModelSpace);
	}

	public interface IBlockModelCoordinateSystemNamedWithNamedBlockPositions : IBlockModelCoordinateSystem
	{
		/// <summary>
		/// The named position selects which point of the block is returned, such as a corner or the
		/// centre.
		/// </summary>
		ValueTuple<double, double, double> IndexToWorldPosition(ValueTuple<int, int, int> ijk, in NamedBlockPositions position);
		IEnumerable<ValueTuple<double, double, double>> IndexToWorldPositions(ValueTuple<int, int, int> ijk, IEnumerable<NamedBlockPositions> positions);
	}
}
