/*
 * Turns a PropertyData into the narrowest frame of its context-independent icon. Any other value
 * gets the null icon. ConvertBack throws, so bindings must be one-way.
 */
using DevExpress.Xpf.Core.Native;
using System;
using System.Linq;
using System.Windows.Data;

namespace LORRAVIA
{
    /// <summary>
    /// Returns an icon for a given PropertyData
    /// </summary>
    public class PropertyToIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Convert from PropertyData to icon Image
            string fullImagePath = "/ScientificComputing;component/Icons/null.ico";

            PropertyData prop = value as PropertyData;
            if(prop != null)
            {
                fullImagePath = prop.GetContextIndependentIconPath();
            }

            // Ordering frames by ascending width makes First return the smallest frame.
            return RFCApp.CurrentRFCApp.getBitmapDecoder(fullImagePath).Frames.OrderBy(f => f.Width).First();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
