/*
 * The attached property IsCheckedOverrider copies its bool into IsChecked on the element it is set
 * on: a MenuItem, or else a ToggleButton, which includes subclasses such as CheckBox. The copy
 * goes only from the attached property to IsChecked, and only when the attached value changes;
 * clicks that change IsChecked are not written back.
 */
using System.Windows;
using System.Windows.Controls;

using System.Windows.Controls.Primitives;

namespace LORRAVIA
{
    internal class UIPropertyOverrider
    {
        /// <summary>
        /// The default is false, so the callback first runs when a true value arrives.
        /// </summary>
        public static readonly DependencyProperty IsCheckedOverriderProperty =
           DependencyProperty.RegisterAttached("IsCheckedOverrider", typeof(bool), typeof(UIPropertyOverrider),
            new PropertyMetadata(OnIsCheckedOverriderChanged));

        public static bool GetIsCheckedOverrider(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsCheckedOverriderProperty);
        }

        public static void SetIsCheckedOverrider(DependencyObject obj, bool value)
        {
            obj.SetValue(IsCheckedOverriderProperty, value);
        }

        private static void OnIsCheckedOverriderChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            //should be also be raised for button and togglebuton
            MenuItem mnuItem = obj as MenuItem;  //check to see if we have what we want.
            if (mnuItem == null)
            {
                ToggleButton button = obj as ToggleButton;
                button.IsChecked = (bool)args.NewValue;
                return;
            }
            mnuItem.IsChecked = (bool)args.NewValue;
        }
    }
}
