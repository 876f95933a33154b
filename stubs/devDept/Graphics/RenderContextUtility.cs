// Stand-in for devDept.Graphics.RenderContextUtility (outside library not served by any registry): conversions between the WPF and WinForms point types.

namespace devDept.Graphics
{
    public static class RenderContextUtility
    {
        /// <summary>Rounds a WPF point to the nearest WinForms point.</summary>
        public static System.Drawing.Point ConvertPoint(System.Windows.Point point)
        {
            return new System.Drawing.Point((int)System.Math.Round(point.X), (int)System.Math.Round(point.Y));
        }
    }
}
