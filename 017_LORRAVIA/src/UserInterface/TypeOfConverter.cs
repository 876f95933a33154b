/*
 * Turns a bound object into its runtime Type, so a string value yields typeof(string); null stays
 * null, and converting back is not supported.
 */
using System;
using System.Windows.Data;

namespace LORRAVIA.UserInterface
{
    public class TypeOfConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
                              System.Globalization.CultureInfo culture)
        {
            if(value != null) return value.GetType();
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
                                  System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
