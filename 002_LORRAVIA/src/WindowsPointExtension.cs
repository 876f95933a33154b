/*
 * Point helpers for an offset copy and straight-line distance.
 */
using System;
using System.Windows;

namespace LORRAVIA
{
    /// <summary>
    /// This class is for missing methods in Windows.Point
    /// </summary>
    public static class WindowsPointExtension
    {
        /// <summary>
        /// Point is a struct, so the caller's point is unchanged; only the returned copy is moved.
        /// </summary>
        public static Point GetOffsetPoint(this Point pt, Double offsetX, Double offsetY)
        {
            pt.Offset(offsetX, offsetY);
            return pt;
        }

        /// <summary>
        /// Euclidean distance, e.g. (0,0) to (3,4) is 5.
        /// </summary>
        public static Double DistanceTo(this Point pt, Point pt2)
        {
            return ( Math.Sqrt(Math.Pow(pt2.X - pt.X, 2.0) + Math.Pow(pt2.Y - pt.Y, 2.0)));
        }
    }
}
