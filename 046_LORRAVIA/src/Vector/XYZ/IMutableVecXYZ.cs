/*
 * Mutable form of IVecXYZ that redeclares X, Y and Z with setters using new.
 */
namespace LORRAVIA.Vector.XYZ
{
	public interface IMutableVecXYZ<T> : IVecXYZ<T>
	{
		new T X { get; set; }		
		new T Y { get; set; }		
		new T Z { get; set; }		
	}
}
