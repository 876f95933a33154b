using System;
using System.Windows;
using System.Windows.Data;

namespace LORRAVIA
{
    /// <summary>
    /// A converter is simply a reinterpretation of the bound object in a different form. So here we reinterpret
    /// some non-null object bound in this converter to a <see cref="Visibility.Visible"/> value. And a null
    /// value into a <see cref="Visibility.Hidden"/> value.
    /// </summary>
    public class NullVisibilityConverter : IValueConverter
    {
        ///<summary>
        ///Inherit: <see cref="IValueConverter"/>
        ///</summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null value maps to Hidden rather than Collapsed, so the element keeps its layout
            // space.
            return value == null ? Visibility.Hidden : Visibility.Visible;
        }

        ///<summary>
        ///Inherit: <see cref="IValueConverter"/>
        ///</summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // This is a one-way converter; binding back from Visibility is not supported.
            throw new NotSupportedException();
        }

    }
}
