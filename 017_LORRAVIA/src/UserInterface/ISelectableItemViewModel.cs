/*
 * Lets a view model expose its selection state and announce changes to it.
 */
namespace LORRAVIA.UserInterface
{
    public interface ISelectableItemViewModel
    {
        bool IsSelected { get; set; }

        event ValueChangedEventHandler<bool> IsSelectedChangedEvent;
    }
}
