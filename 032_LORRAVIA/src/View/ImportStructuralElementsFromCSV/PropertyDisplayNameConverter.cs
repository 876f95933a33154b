/*
 * One-way WPF converter that shows the bound object's public "Name" property, read by reflection.
 * It falls back to the object's ToString when there is no such property or its value is null, and
 * to an empty string for a null input.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Windows.Data;

namespace LORRAVIA.View.ImportStructuralElementsFromCSV
{
    public class PropertyDisplayNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return string.Empty;

            var nameProperty = value.GetType().GetProperty("Name", BindingFlags.Instance | BindingFlags.Public);
            if (nameProperty != null)
            {
                var nameValue = nameProperty.GetValue(value);
                return nameValue?.ToString() ?? value.ToString();
            }

            return value.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
