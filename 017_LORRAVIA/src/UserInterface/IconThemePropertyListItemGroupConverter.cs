/*
 * Resolves a PropertyListItemGroup's IconSource name to an icon path in the current theme. Values
 * of other types, or a group without IconSource, get the "Null" entry, and a null value gives
 * null.
 */
using System;
using System.Windows.Data;

namespace LORRAVIA.UserInterface
{
    public class IconThemePropertyListItemGroupConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null) return null;
            var item = value as LORRAVIA.PropertyListItemGroup;
            return (ThemeControl.iconControl?.GetIconFromDictionary(item?.IconSource));
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
