/*
 * Turns a System.Drawing.Icon into a WPF ImageSource by wrapping its native icon handle. Any other
 * value writes a trace warning and yields null. The static helper does the same conversion for
 * callers outside bindings and does no null check.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Diagnostics;
using Drawing = System.Drawing;

namespace LORRAVIA.UserInterface
{
    [ValueConversion(typeof(IconExtension), typeof(System.Windows.Media.ImageSource))]
    public class IconToImageSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var icon = value as Drawing.Icon;

            if (icon == null)
            {
                Trace.TraceWarning("Attempted to convert {0} instead of Icon object in IconToImageSourceConverter", value);
                return null;
            }
            else
            {
                // Int32Rect.Empty takes the whole icon, and empty size options keep the icon's own
                // pixel size.
                return Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            }
        }


        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public static ImageSource ConvertIconToImageSource(Drawing.Icon icon)
        {
            return Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
        }
    }
}
