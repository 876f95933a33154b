/*
 * WPF binding converters that turn curve-type, flag and orientation values into the bool and
 * Visibility values the views bind to. None of them keep state. The enum-based converters return
 * null when the inputs are not of the expected types, so the binding gets no value rather than an
 * exception. All but the bool inverter return an empty object array from ConvertBack.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using LORRAVIA;
using System.Windows;

namespace TunnelDesigner
{
    /// <summary>
    /// Yields true when the bound OuterCurveType equals the OuterCurveType passed as
    /// ConverterParameter. For example, value NONE with parameter NONE gives true. A null value, or
    /// a value or parameter of another type, gives null.
    /// </summary>
    internal class ProfileTypeCompareConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null || !(value is OuterCurveType) || !(parameter is OuterCurveType))
            {
                return null;
            }

            // Both sides are re-read from their names, so the comparison is between two members of
            // the same enum type.
            OuterCurveType test = (OuterCurveType)Enum.Parse(value.GetType(), value.ToString());
            OuterCurveType target = (OuterCurveType)Enum.Parse(parameter.GetType(), parameter.ToString());

            return (target == test);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return new object[0];
        }
    }

    /// <summary>
    /// Multi-binding converter that expects exactly two values: a bool flag, then an
    /// OuterCurveType. (false, any type but NONE) gives true. (true, anything) or (false, NONE)
    /// gives false. A null first value fails the is check, so the converter returns null.
    /// </summary>
    internal class IsProfileDefinedConverter : System.Windows.Data.IMultiValueConverter
    {
        public object Convert(object[] value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null || Enumerable.Count(value) != 2 || !(value[0] is bool?) || !(value[1] is OuterCurveType))
            {
                return null;
            }

            bool? defined = value[0] as bool?;
            OuterCurveType test = (OuterCurveType)Enum.Parse(value[1].GetType(), value[1].ToString());

            return ((test != OuterCurveType.NONE) && (!defined.GetValueOrDefault()));
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return new object[0];
        }
    }

    /// <summary>
    /// The value must be a boxed bool in both directions, because the unboxing cast throws on null
    /// or on any other type.
    /// </summary>
    internal class InvertBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool val = (bool)value;
            return !val;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool val = (bool)value;
            return !val;
        }
    }

    /// <summary>
    /// Shows an element only when the bound string equals the description text of TREND_PLUNGE. The
    /// source must therefore hold description strings, not enum values. Any other string, a
    /// non-string or null collapses the element.
    /// </summary>
    internal class ProfileOrientationVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null || !(value is string))
            {
                return Visibility.Collapsed;
            }
            string val = value as string;
            string desc = ProfileOrientationType.TREND_PLUNGE.GetDescription();
            return (val == desc) ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return new object[0];
        }
    }
}
