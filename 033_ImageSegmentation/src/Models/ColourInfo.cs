/*
 * Holds one colour as separate red, green and blue ints and as a WPF brush; both constructors fill
 * both forms but leave id unset.
 */
using System.Windows.Media;

namespace ImageSegmentation.Models
{
    // ID with Red Green and Blue as well as SolidColorBrush
    public class ColourInfo
    {
        public string id { get; set; }
        public int r_Value;
        public int g_Value;
        public int b_Value;
        public SolidColorBrush color;

        public ColourInfo(int r, int g, int b) 
        {
            r_Value = r;
            g_Value = g;
            b_Value = b;
            // The brush uses byte casts, while r_Value keeps the int as given.
            color = new SolidColorBrush(Color.FromArgb(255, (byte)r, (byte)g, (byte)b));
        }

        public ColourInfo(SolidColorBrush scb)
        {
            r_Value = scb.Color.R;
            g_Value = scb.Color.G;
            b_Value = scb.Color.B;
            color = scb;
        }
    }
}
