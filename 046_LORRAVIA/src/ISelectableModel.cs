/*
 * Highlight and selection state contract. Each flag has a change event, and setIsSelected also
 * takes a context object.
 */
namespace LORRAVIA
{
	public interface ISelectableModel
	{
		bool IsHighlighted { get; set; }
		event ValueChangedEventHandler<bool> IsHighlightedChangedEvent;

		bool IsSelected { get; set; }
		void setIsSelected(bool value, object selectionChangedContext);
		event ValueChangedEventHandler<bool> IsSelectedChangedEvent;
	}
}
