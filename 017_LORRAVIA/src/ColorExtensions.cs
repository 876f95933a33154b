namespace LORRAVIA
{
    /// <summary>
    /// Converts colours between WPF (System.Windows.Media) and GDI+/viewport (System.Drawing)
    /// form, keeping alpha, red, green and blue.
    /// </summary>
    public static class ColorExtensions
    {
        public static System.Drawing.Color ToDrawingColor(this System.Windows.Media.Color color)
        {
            return System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
        }

        public static System.Windows.Media.Color ToMediaColor(this System.Drawing.Color color)
        {
            return System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
        }
    }
}
