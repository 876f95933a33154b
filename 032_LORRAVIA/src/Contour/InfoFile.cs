namespace LORRAVIA
{
    /// <summary>
    /// Helpers for the colours written to and drawn from result information.
    /// </summary>
    public static class InfoFile
    {
        /// <summary>
        /// The WPF colour as a GDI+/viewport colour with the same alpha, red, green and blue.
        /// </summary>
        public static System.Drawing.Color MediaColorToSystemColor(System.Windows.Media.Color color)
        {
            return color.ToDrawingColor();
        }
    }
}
