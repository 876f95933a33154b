/*
 * A second attached IsFocused property that focuses a Control when it is set to true and then
 * resets itself to false at once. Because of the reset, a later assignment of true raises a change
 * again. Elements that are not Controls are ignored.
 */
using System.Windows;
using System.Windows.Controls;

namespace LORRAVIA.UserInterface
{
    public static class FocusExtension
    {
        public static bool GetIsFocused(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsFocusedProperty);
        }

        public static void SetIsFocused(DependencyObject obj, bool value)
        {
            obj.SetValue(IsFocusedProperty, value);
        }

        /// <summary>
        /// Registered as bool? with a false default, while the accessors read and write plain bool
        /// values.
        /// </summary>
        public static readonly DependencyProperty IsFocusedProperty =
    DependencyProperty.RegisterAttached("IsFocused", typeof(bool?), typeof(FocusExtension),
    new UIPropertyMetadata(false, IsFocusedChanged));

        private static void IsFocusedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d != null && d is Control)
            {
                var fe = d as Control;
                if ((bool)e.NewValue)
                {
                    // OnLostFocus is called directly, without an event, to set the property back
                    // to false before focusing. That set re-enters this callback with false, which
                    // does nothing.
                    FocusExtension.OnLostFocus(fe, null);
                    fe.Focus(); //Don't care about false values.
                }
            }
        }

        private static void OnLostFocus(object sender, RoutedEventArgs e)
        {
            if (sender != null && sender is Control)
            {
                (sender as Control).SetValue(FocusExtension.IsFocusedProperty, false);
            }
        }

    }
}
