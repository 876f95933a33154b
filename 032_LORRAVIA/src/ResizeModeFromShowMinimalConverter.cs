/*
 * Converts a bool binding value to a WPF ResizeMode, where true gives NoResize and false gives
 * CanResize, and it cannot convert back.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace LORRAVIA
{
    public class ResizeModeFromShowMinimalConverter : IValueConverter
    {
        public object Convert( object value, Type targetType, object parameter, CultureInfo culture )
        {
            // Any value that is not a bool, null included, returns Binding.DoNothing, so the bound
            // target keeps its current value.
            object res = Binding.DoNothing;
            if ( value is bool )
            {
                var b_value = (bool)value;
                res = b_value ? ResizeMode.NoResize : ResizeMode.CanResize;
            }
            return res;
        }

        public object ConvertBack( object value, Type targetType, object parameter, CultureInfo culture )
        {
            throw new NotImplementedException();
        }
    }
}
