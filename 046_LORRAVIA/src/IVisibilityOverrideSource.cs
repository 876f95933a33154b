/*
 * Contract for sources that raise a bool value-changed event named IsVisibleOverrideEvent.
 */
namespace LORRAVIA
{
	public interface IVisibilityOverrideSource
	{
		event ValueChangedEventHandler<bool> IsVisibleOverrideEvent;
	}
}
