/*
 * Maps points linearly between real coordinates inside a Rect and pixels of a container, and the
 * two methods invert each other. Extents with zero width or height give infinite or NaN results.
 */
using System.Windows;

namespace LORRAVIA
{
    public static class QuickTransform
    {
        public static Point ConvertToScreen(Point point, Rect extents, double containerWidth, double containerHeight)
        {
            // Example: Rect(0,0,100,50) in a 200x100 container sends (25,40) to (50,80), since Top
            // is 0 and Bottom is 50.
            double screen_x = (point.X - extents.Left) * containerWidth / (extents.Right - extents.Left);
            double screen_y = (extents.Top - point.Y) * containerHeight / (extents.Top - extents.Bottom);

            return new Point(screen_x, screen_y);
        }

        public static Point ConvertToReal(Point point, Rect extents, double containerWidth, double containerHeight)
        {
            double real_x = extents.Left + point.X * (extents.Right - extents.Left) / containerWidth;
            double real_y = extents.Top - point.Y * (extents.Top - extents.Bottom) / containerHeight;

            return new Point(real_x, real_y);
        }
    }
}
