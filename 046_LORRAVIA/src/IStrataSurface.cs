/*
 * Read-only contract exposing two PropertyData values, MaterialNegative and MaterialPositive.
 */
namespace LORRAVIA
{
	public interface IStrataSurface
    {
		PropertyData MaterialNegative { get; }
		PropertyData MaterialPositive { get; }
    }
}
