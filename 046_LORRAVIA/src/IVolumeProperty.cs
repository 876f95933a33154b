/*
 * Contract for objects that report a read-only double Volume.
 */
namespace LORRAVIA
{
	public interface IVolumeProperty
	{
		double Volume { get; }
	}
}
