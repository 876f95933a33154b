/*
 * Converts a System.Drawing font into WPF font name, size, style and weight values.
 */
using System.Windows;
using System.Windows.Media;

namespace LORRAVIA
{
    public static class FontHelper
    {
        public static void get_font_info_from_system_drawing_font(System.Drawing.Font f, out string fontName, out double fontSize, out FontStyle fontStyle, out FontWeight fontWeight)
        {
            fontName = f.Name;
            // Size is copied unchanged in the font's own unit, with no conversion to WPF units.
            fontSize = f.Size;
            fontStyle = ((f.Style & System.Drawing.FontStyle.Italic) != 0) ? FontStyles.Italic : FontStyles.Normal;
            fontWeight = ((f.Style & System.Drawing.FontStyle.Bold) != 0) ? FontWeights.Bold : FontWeights.Normal;
        }
    }
}
