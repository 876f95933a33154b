/*
 * Converts between the nine System.Drawing.ContentAlignment values and space-separated display
 * labels such as "Bottom Center" for WPF bindings. Convert maps each value to its label, and
 * ConvertBack parses the same labels back. The label text in the two methods must stay identical,
 * or a value changed in only one place will no longer come back as itself.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;


namespace LORRAVIA
{
    public class AlignmentConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// The value is unboxed directly as a ContentAlignment, so a null value throws instead of
        /// reaching the default branch.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            switch ((System.Drawing.ContentAlignment)value)
            {
                case System.Drawing.ContentAlignment.BottomCenter:
                    return "Bottom Center";
                case System.Drawing.ContentAlignment.BottomLeft:
                    return "Bottom Left";
                case System.Drawing.ContentAlignment.BottomRight:
                    return "Bottom Right";
                case System.Drawing.ContentAlignment.MiddleCenter:
                    return "Middle Center";
                case System.Drawing.ContentAlignment.MiddleLeft:
                    return "Middle Left";
                case System.Drawing.ContentAlignment.MiddleRight:
                    return "Middle Right";
                case System.Drawing.ContentAlignment.TopCenter:
                    return "Top Center";
                case System.Drawing.ContentAlignment.TopLeft:
                    return "Top Left";
                case System.Drawing.ContentAlignment.TopRight:
                    return "Top Right";
                // Any numeric value that is not one of the nine named members is shown as "None".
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
            // Matching uses object.Equals against string literals, so it is exact and
            // case-sensitive: "bottom center" or a non-string value matches none of these.
            if (value.Equals("Bottom Center"))
                return System.Drawing.ContentAlignment.BottomCenter;
            if (value.Equals("Bottom Left"))
                return System.Drawing.ContentAlignment.BottomLeft;
            if (value.Equals("Bottom Right"))
                return System.Drawing.ContentAlignment.BottomRight;
            if (value.Equals("Middle Center"))
                return System.Drawing.ContentAlignment.MiddleCenter;
            if (value.Equals("Middle Left"))
                return System.Drawing.ContentAlignment.MiddleLeft;
            if (value.Equals("Middle Right"))
                return System.Drawing.ContentAlignment.MiddleRight;
            if (value.Equals("Top Center"))
                return System.Drawing.ContentAlignment.TopCenter;
            if (value.Equals("Top Left"))
                return System.Drawing.ContentAlignment.TopLeft;
            if (value.Equals("Top Right"))
                return System.Drawing.ContentAlignment.TopRight;

            // Any label that matched nothing comes back as MiddleCenter. This includes the "None"
            // produced by Convert, so Convert of 0 gives "None" and ConvertBack("None") gives
            // MiddleCenter.
            return System.Drawing.ContentAlignment.MiddleCenter;
        }
    }
}
