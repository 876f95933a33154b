/*
 * Converts a viewport index to a display label for WPF bindings and back. Indices 0 to 3 map to
 * the four corner labels, and -1 means all viewports.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;


namespace LORRAVIA
{
    public class ViewportIndexConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// value must be a boxed int, and a null value makes the cast throw. Indices other than 0
        /// to 3 and -1, such as 4, show as "None".
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            switch ((int)value)
            {
                case 0:
                    return "Top Left";
                case 1:
                    return "Top Right";
                case 2:
                    return "Bottom Left";
                case 3:
                    return "Bottom Right";
                case -1:
                    return "All Viewports";
                default:
                    return "None";
            }
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null label passes through as null.
            if (value == null)
            {
                return null;
            }
            // Matching uses object.Equals, so it is exact and case-sensitive; only labels produced
            // by Convert match, for example "All Viewports" maps to -1.
            if (value.Equals("Top Left"))
                return 0;
            if (value.Equals("Top Right"))
                return 1;
            if (value.Equals("Bottom Left"))
                return 2;
            if (value.Equals("Bottom Right"))
                return 3;
            if (value.Equals("All Viewports"))
                return -1;
            return System.Drawing.ContentAlignment.MiddleCenter;
        }
    }
}
