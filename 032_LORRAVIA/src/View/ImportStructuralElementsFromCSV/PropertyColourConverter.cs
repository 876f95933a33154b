/*
 * One-way WPF converter that finds a public instance property named "Colour", or else "Color", on
 * the bound object by reflection and returns its value when it is a Color. A null value, no such
 * property, a non-Color value or an exception from the getter all yield Colors.Transparent.
 * Converting back is not supported.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Windows.Data;
using System.Windows.Media;

namespace LORRAVIA.View.ImportStructuralElementsFromCSV
{
    public class PropertyColourConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return Colors.Transparent;

            Type t = value.GetType();
            PropertyInfo prop =
                t.GetProperty("Colour", BindingFlags.Instance | BindingFlags.Public) ??
                t.GetProperty("Color", BindingFlags.Instance | BindingFlags.Public);

            if (prop == null)
                return Colors.Transparent;

            try
            {
                object c = prop.GetValue(value);
                // The boxed value is returned unchanged; the pattern variable is only used to
                // check its type.
                if (c is Color Colour) // return color 
                    return c;
            }
            catch { }

            return Colors.Transparent;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
