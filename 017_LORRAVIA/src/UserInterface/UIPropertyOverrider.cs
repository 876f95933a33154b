/*
 * An attached bool property that copies each new value into the IsChecked of the MenuItem or
 * ToggleButton it is set on. A binding can therefore drive IsChecked through this property instead
 * of sitting on IsChecked itself.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace LORRAVIA.UserInterface
{
    internal class UIPropertyOverrider
    {
        public static readonly DependencyProperty IsCheckedOverriderProperty = DependencyProperty.RegisterAttached("IsCheckedOverrider", typeof(bool), typeof(UIPropertyOverrider), new PropertyMetadata(OnIsCheckedOverriderChanged));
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
            MenuItem UI = obj as MenuItem;

            // Anything that is not a MenuItem is treated as a ToggleButton, so the property must
            // be attached only to those two kinds of control.
            if (UI == null)
                (obj as ToggleButton).IsChecked = (bool)args.NewValue;
            else
                UI.IsChecked = (bool)args.NewValue;
        }
    }
}
