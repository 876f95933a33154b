/*
 * Event handler signature carrying a sender and the arguments of a visibility state change.
 */
namespace LORRAVIA
{
	public delegate void VisibilityStateChangedEventHandler(object sender, VisibilityStateChangedEventArgs args);
}
