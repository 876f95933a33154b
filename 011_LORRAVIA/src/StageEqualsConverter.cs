/*
 * Multi-value converter that tells whether two bound values are the same StageViewModel, and
 * returns false whenever either value is not one; ConvertBack is not supported.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.TextFormatting;

namespace LORRAVIA
{
    public class StageEqualsConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if ((values[0] is StageViewModel) && (values[1] is StageViewModel))
            {
                // The values are typed object, so == compares references: two separate view models
                // wrapping the same Stage count as unequal.
                if (values[0] == values[1])
                    return true;
                else
                    return false;
            }

            return false;
        }

        public object[] ConvertBack(object value, Type[] targetTypes,
            object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
