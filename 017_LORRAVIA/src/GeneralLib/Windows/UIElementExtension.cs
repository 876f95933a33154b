/*
 * Shorthands that move keyboard focus from an element to the previous or next element in tab
 * order, returning whether UIElement.MoveFocus reported success.
 */
using System.Windows;
using System.Windows.Input;

namespace GeneralLib.Windows
{
    public static class UIElementExtension
    {
        public static bool MoveFocusPrev(this UIElement element)
        {
            var tr = new TraversalRequest(FocusNavigationDirection.Previous);
            return element.MoveFocus(tr);
        }

        public static bool MoveFocusNext(this UIElement element)
        {
            var tr = new TraversalRequest(FocusNavigationDirection.Next);
            return element.MoveFocus(tr);
        }
    }
}
