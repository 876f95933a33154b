namespace CADModelSpace
{
    /// <summary>
    /// Converts colours between the viewer's drawing colours and WPF colours, channel for channel
    /// (alpha included).
    /// </summary>
    public static class ColourConverter
    {
        /// <summary>
        /// A drawing colour from its "#AARRGGBB" (or "#RRGGBB", a named colour) text.
        /// </summary>
        public static System.Drawing.Color ConvertColor(string colour)
        {
            var c = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(colour);
            return ConvertColor(c);
        }

        /// <summary>
        /// The WPF colour of a drawing colour.
        /// </summary>
        public static System.Windows.Media.Color ConvertColor(System.Drawing.Color colour)
        {
            return System.Windows.Media.Color.FromArgb(colour.A, colour.R, colour.G, colour.B);
        }

        /// <summary>
        /// The drawing colour of a WPF colour.
        /// </summary>
        public static System.Drawing.Color ConvertColor(System.Windows.Media.Color colour)
        {
            return System.Drawing.Color.FromArgb(colour.A, colour.R, colour.G, colour.B);
        }

        /// <summary>
        /// The drawing colour of a WPF colour.
        /// </summary>
        public static System.Drawing.Color ConvertDrawingColor(System.Windows.Media.Color colour)
        {
            return ConvertColor(colour);
        }
    }
}
