/*
 * Formats a double for display. Magnitudes below 1e-31, including zero, and those from 0.01 to 100
 * get four fixed decimals; all others use scientific notation, such as 0.005 as "5.000E-003" and
 * 250 as "2.500E002".
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;

namespace LORRAVIA
{
    public class RoundValueConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
                             CultureInfo culture)
        {
            // The value must be a boxed double, since any other type throws on this cast; ToString
            // then uses the current culture, not the culture argument.
            var d = (double) value;

            string val;
            if (Math.Abs(d) < 1.0e-31)
            {
                val = d.ToString("0.0000");
            }
            else if (Math.Abs(d) < 0.01 || Math.Abs(d) > 100.0)
            {
                val = d.ToString("0.000E-000");
            }
            else
            {
                val = d.ToString("0.0000");
            }

            return val;
        }

        public object ConvertBack(object value, Type targetType,
                                 object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
