/*
 * A value converter that loads an image resource from a path string. It returns the frame whose
 * width fits best the size given as the converter parameter.
 */
using LORRAVIA.GenericViewModel;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace LORRAVIA.UserInterface
{
    //Converts a filepath string to an icon.
    public class IcoFileSizeSelectorConverter : IValueConverter
    {

        public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A missing or blank parameter gives size 0, so no frame qualifies below and the
            // narrowest frame is returned.
            int size = string.IsNullOrWhiteSpace(parameter?.ToString()) ? 0 : System.Convert.ToInt32(parameter);

            string icon_path = value?.ToString()?.Trim();

            if (string.IsNullOrWhiteSpace(icon_path))
            {
                return null;
            }

            if(!icon_path.StartsWith("pack:"))
            {
                icon_path = "pack://application:,,," + icon_path;
            }

            var decoder = BitmapDecoder.Create(new Uri(icon_path), BitmapCreateOptions.DelayCreation, BitmapCacheOption.Default);
            // Takes the widest frame that is not wider than size. With frames 16, 32 and 48 and
            // size 40, the result is 32. If every frame is wider than size, the narrowest frame is
            // used.
            var bestIcon = decoder.Frames.Where(f => f.Width <= size).OrderByDescending(f => f.Width).FirstOrDefault() ??
                           decoder.Frames.OrderBy(f => f.Width).FirstOrDefault();

            return bestIcon;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
