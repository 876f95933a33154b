/*
 * Ignores the bound value and looks up the converter parameter as an icon name in the current
 * theme, so a missing parameter gives the "Null" entry; the result is null while
 * ThemeControl.iconControl is null.
 */
using System;
using System.Windows.Data;

namespace LORRAVIA.UserInterface
{
    public class IconThemeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (ThemeControl.iconControl?.GetIconFromDictionary(parameter as string ?? ""));
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
