/*
 * An attached IsFocused property that moves keyboard focus to an element when the value becomes
 * true. The getter returns false for a null element, and the setter does nothing for one. The
 * change callback does not focus right away; it queues the Focus call on the element's dispatcher.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace LORRAVIA.UserInterface
{
    public static class FocusBehavior
    {
        public static bool GetIsFocused(DependencyObject element)
        {
            if (element == null)
            {
                return false;
            }

            return (bool)element.GetValue(IsFocusedProperty);
        }

        public static void SetIsFocused(DependencyObject element, bool value)
        {
            if (element == null)
            {
                return;
            }

            element.SetValue(IsFocusedProperty, value);
        }

        public static readonly DependencyProperty IsFocusedProperty =
            DependencyProperty.RegisterAttached(
            "IsFocused",
            typeof(bool),
            typeof(FocusBehavior),
            new FrameworkPropertyMetadata(false, onIsFocusedPropertyChanged));

        private static void onIsFocusedPropertyChanged(
            DependencyObject element,
            DependencyPropertyChangedEventArgs args)
        {
            var target = element as UIElement;

            if (target == null)
            {
                return;
            }

            // Only a change to true asks for focus, and setting false leaves focus where it is.
            // The value is never reset here, so assigning true again raises no change and does not
            // refocus.
            if (!(bool)args.NewValue)
            {
                return;
            }

            // Focus is queued at Input priority instead of being taken at once. Focusable is
            // therefore checked when the queued action runs, not when the value changed.
            target.Dispatcher.BeginInvoke(
               new Action(() =>
               {
                   if (target.Focusable)
                   {
                       target.Focus();
                   }
               }),
               DispatcherPriority.Input
               );
        }
    }


    
}
