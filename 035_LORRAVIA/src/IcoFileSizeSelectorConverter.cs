/*
 * Chooses one frame of a multi-frame image file, such as an icon, for binding. The converter
 * parameter gives a target width, and the result is the widest frame that fits within it. Relative
 * paths are turned into application pack URIs before decoding.
 */
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media.Imaging;

namespace LORRAVIA {
    public class IcoFileSizeSelectorConverter : System.Windows.Data.IValueConverter {
        public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            // An empty or missing parameter gives size 0, so no frame of positive width fits and
            // the fallback below picks the smallest frame.
            var size = string.IsNullOrWhiteSpace(parameter?.ToString()) ? 0 : System.Convert.ToInt32(parameter);

            string iconPath = value?.ToString()?.Trim();
            if (string.IsNullOrWhiteSpace(iconPath))
                return null;

            if (!iconPath.StartsWith("pack:"))
                iconPath = "pack://application:,,," + iconPath;

            var decoder = System.Windows.Media.Imaging.BitmapDecoder.Create(
                new Uri(iconPath),
                System.Windows.Media.Imaging.BitmapCreateOptions.DelayCreation,
                System.Windows.Media.Imaging.BitmapCacheOption.Default);

            var icon = decoder.Frames
                .Where(f => f.Width <= size)
                .OrderByDescending(f => f.Width)
                .FirstOrDefault();

            // For frames of width 16, 32 and 48 and parameter 24, the query above yields 16. With
            // parameter 8 nothing fits, so this line also returns 16, the smallest frame.
            if (icon == null)
                icon = decoder.Frames.OrderBy(f => f.Width).FirstOrDefault();

            return icon;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new System.NotImplementedException();
        }
    }
}
