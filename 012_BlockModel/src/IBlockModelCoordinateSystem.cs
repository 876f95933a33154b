/*
 * Declares conversions between world coordinates, block model space and integer block indices. The
 * extended interface also maps an index back to world positions for named points of a block,
 * either one at a time or as a sequence.
 */
using System;
using Eyeshot = devDept.Eyeshot;
using System.Collections.Generic;
using ValueTuple = System.ValueTuple;


namespace BlockModel
{
	public interface IBlockModelCoordinateSystem
	{
		(double X, double Y, double Z) WorldToBlockModelSpace(in (double X, double Y, double Z) worldSpace);
		(double X, double Y, double Z) BlockModelSpaceToWorldSpace(in (double X, double Y, double Z) BlockModelSpace);
		
		(int i, int j, int k) WorldToIndex(in (double X, double Y, double Z) worldSpace);
		(int i, int j, int k) BlockModelSpaceToIndex(in (double X, double Y, double Z) BlockModelSpace);
	}

	/// <summary>
	/// Implementers must supply both the base conversions and these index-to-world lookups.
	/// </summary>
	public interface IBlockModelCoordinateSystemNamedWithNamedBlockPositions : IBlockModelCoordinateSystem
	{
		(double X, double Y, double Z) IndexToWorldPosition((int i, int j, int k) ijk, in NamedBlockPositions position);
		IEnumerable<(double X, double Y, double Z)> IndexToWorldPositions((int i, int j, int k) ijk, IEnumerable<NamedBlockPositions> positions);
	}
}
