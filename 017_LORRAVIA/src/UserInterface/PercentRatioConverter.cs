/*
 * Converts between a fraction and a percentage for WPF bindings. Convert multiplies a double by
 * 100 for display, and ConvertBack divides a decimal or double by 100 before it goes back to the
 * source. Any other input returns Binding.DoNothing, which leaves the other side unchanged.
 */
using System;
using System.Windows.Data;

namespace LORRAVIA.UserInterface
{
    public class PercentRatioConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
           object parameter, System.Globalization.CultureInfo culture)
        {
            object output = Binding.DoNothing;
            if (value != null)
            {
                // Only a boxed double passes this cast; a boxed int or a string gives null, so the
                // target keeps its value.
                double? number = value as double?;
                if (number != null)
                {
                    output = number * 100;
                }
            }
            return output;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            object output = Binding.DoNothing;
            if (value != null)
            {
                double d = double.NaN;
                // Types other than decimal and double leave d as NaN, and so does a NaN double, so
                // all of these return DoNothing.
                if (value is decimal)
                {
                    decimal dValue = (decimal)value;
                    d = System.Convert.ToDouble(dValue);
                }
                else if (value is double)
                {
                    double number = (double)value;
                    d = number;
                }
                if (!double.IsNaN(d))
                {
                    output = d / 100;
                }
            }
            return output;
        }
    }
}
