using System;
using System.Globalization;
using System.Windows.Data;

namespace LORRAVIA
{
    /// <summary>
    /// Lets a radio button stand for one value: it is checked while the bound value equals the
    /// parameter, and checking it sets the bound value to the parameter.
    /// </summary>
    public class EqualsParameterConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Equals(value, parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return true.Equals(value) ? parameter : Binding.DoNothing;
        }
    }
}
