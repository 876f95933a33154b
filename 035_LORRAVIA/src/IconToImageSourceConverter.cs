/*
 * Lets a binding turn an IconExtension value into whatever its ProvideValue returns, so icon
 * markup can be used where only a binding fits. Only one-way conversion is supported.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;

namespace LORRAVIA {
    [ValueConversion(typeof(IconExtension), typeof(ImageSource))]
    public class IconToImageSourceConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            // ProvideValue gets a null service provider here. A value that is not an IconExtension
            // fails the cast and throws.
            return ((IconExtension)value).ProvideValue(null);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotImplementedException();
        }
    }

}
