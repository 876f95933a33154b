/*
 * WPF binding converter that passes a System.Windows.Media.Color to
 * ColourConverter.ConvertDrawingColor and returns that result. Any other value gives null, and
 * converting back throws NotSupportedException, so bindings that use it must be one-way.
 */
using System;
using System.Windows.Data;
using System.Drawing;
using System.Windows.Media;

namespace CADModelSpace
{
    public class ColorToDrawingColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is System.Windows.Media.Color)
            {
                return ColourConverter.ConvertDrawingColor((System.Windows.Media.Color)value);
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
