/*
 * Turns an icon path string into an ImageSource for binding. Paths ending in svg are rendered from
 * the application pack URI by the DevExpress SVG renderer. Other paths, and svg files the renderer
 * fails on, go through IconControl's decoder cache, which picks a frame of the requested pixel
 * width. The converter parameter sets that width when it parses as an integer; otherwise 16 is
 * used.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Core.Native;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace LORRAVIA.UserInterface
{
    public class VectorIcoImageConverter : IValueConverter
    {
        private static ImageSource GetImageSourceFromIcon(string iconFile, double size = 16)
        {
            if (!string.IsNullOrEmpty(iconFile))
            {
                var comp = IconControl.getBitmapDecoder(iconFile);
                if (comp == null)
                {
                    return null;
                }
                BitmapFrame bitmapFrame = null;
                // Same choice as IconControl.GetImageSourceFromIcon: an exact width match first,
                // else the narrowest frame.
                if (comp.Frames.Any(f => f.Width == size))
                {
                    bitmapFrame = comp.Frames.FirstOrDefault(f => f.Width == size);
                }
                if (bitmapFrame == null)
                {
                    bitmapFrame = comp.Frames.OrderBy(f => f.Width).FirstOrDefault();
                }
                return bitmapFrame;
            }
            return null;
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var iconFile = value as string;

            if (iconFile != null)
            {
                // The check is case-sensitive, so a path ending in ".SVG" takes the bitmap route.
                if (iconFile.EndsWith("svg"))
                {
                    try
                    {
                        return WpfSvgRenderer.CreateImageSource(
                            new Uri($"pack://application:,,,{iconFile}", UriKind.Absolute),
                            null,
                            null,
                            null,
                            null,
                            null,
                            true,
                            true);
                    }
                    catch
                    {
                        // Any rendering failure falls back to the bitmap decoder at the default
                        // width of 16, ignoring the parameter.
                        return GetImageSourceFromIcon(iconFile);
                    }
                }
                // Reached only for non-svg paths; for example, the parameter "32" requests the
                // 32-pixel frame.
                if(parameter is string newParam && Int32.TryParse(newParam, out int size))
                {
                    return GetImageSourceFromIcon(iconFile, size);
                }
                return GetImageSourceFromIcon(iconFile);
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
                                  System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
