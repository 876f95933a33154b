/*
 * Read-only generic contract for a three-component vector with X, Y and Z.
 */
namespace LORRAVIA.Vector.XYZ
{
	public interface IVecXYZ<T>
	{
		T X { get; }
		T Y { get; }
		T Z { get; }
	}
}
