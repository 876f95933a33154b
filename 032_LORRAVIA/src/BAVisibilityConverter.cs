using System;
using System.Windows;
using System.Windows.Data;

namespace LORRAVIA
{
    // Replaces BooleanToVisibilityConverter.
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public sealed class BAVisibilityConverter : IValueConverter
    {

        public BAVisibilityConverter()
        {
        }

        /// <summary>
        /// Returns the HasInterpolatedView of the first generic option when that is a
        /// NewLoadViewOptions (Visible, or Hidden without an interpolated view), and
        /// Visibility.Collapsed otherwise.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is ViewOptionsHelper && (value as ViewOptionsHelper).generic_view_options != null && (value as ViewOptionsHelper).generic_view_options.Count > 0 
                && (value as ViewOptionsHelper).generic_view_options[0] is NewLoadViewOptions)
            {
                return ((value as ViewOptionsHelper).generic_view_options[0] as NewLoadViewOptions).HasInterpolatedView;
            }
            else
            {
                return Visibility.Collapsed;
            }
            
        }

        public object ConvertBack(object value, Type targetType,
                                  object parameter, System.Globalization.CultureInfo culture)
        {
            return null; // Not needed here.
        }




    }

}
