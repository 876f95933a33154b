/*
 * Formats a Point3D or Point2D as space-separated text rounded to two decimals in the invariant
 * culture, and parses such text back into a point. The optional Offset is added when displaying
 * and subtracted when parsing, so edited text maps back to the stored coordinates. The converter
 * parameter selects the dimension: true means 3D, and any other non-null value means 2D. A null
 * value or null parameter gives null in both directions.
 */
using devDept.Geometry;
using System;
using System.Windows.Data;

namespace LORRAVIA
{
    /// <summary>
    /// Mapped point to string pair
    /// </summary>
    public class PointStringConverter : IValueConverter
    {
        /// <summary>
        /// The offset to apply to points
        /// </summary>
        /// <remarks>
        /// This can be null, and will be treated as if there is no offset
        /// </remarks>
        public Point3D Offset;

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Convert from Point3D or Point2D to string
            if (value == null || parameter == null)
            {
                return null;
            }

            // Equals(true) matches only a boxed bool true. A string such as "True" passed as the
            // parameter is not equal to it and selects the 2D path.
            if (parameter.Equals(true))
            {
                // Point3D
                Point3D point3d = value as Point3D;
                if (point3d == null)
                {
                    return null;
                }
                if(Offset != null)
                {
                    point3d += Offset;
                }
                // Example: (1.234, 5.678, 9) with Offset (1, 0, 0) becomes "2.23 5.68 9".
                return Math.Round(point3d.X, 2).ToString(System.Globalization.CultureInfo.InvariantCulture) + " " + Math.Round(point3d.Y, 2).ToString(System.Globalization.CultureInfo.InvariantCulture) + " " + Math.Round(point3d.Z, 2).ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
            else
            {
                // Point2D
                Point2D point2d = value as Point2D;
                if (point2d == null)
                {
                    return null;
                }
                if(Offset != null)
                {
                    point2d += (Point2D)Offset;
                }
                return Math.Round(point2d.X, 2).ToString(System.Globalization.CultureInfo.InvariantCulture) + " " + Math.Round(point2d.Y, 2).ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Convert from string to Point3D or Point2D
            if (value == null || parameter == null)
            {
                return null;
            }

            // Uses the same parameter rule as Convert: true means three coordinates, anything else
            // means two.
            int pointNumberedDimension = parameter.Equals(true) ? 3 : 2;

            char[] delimiters = new char[] { ',', ' ', '\t' };
            // The count limit caps the split at the dimension, so extra text stays in the last
            // piece and fails to parse. For 2D, "1 2 3" splits into "1" and "2 3" and returns
            // null. Commas and tabs are accepted as separators besides spaces.
            string[] pointValues = (value as string).Split(delimiters, pointNumberedDimension, StringSplitOptions.RemoveEmptyEntries);

            // Text with too few numbers, such as "5" for 2D, returns null.
            if (pointValues.Length < pointNumberedDimension)
            {
                return null;
            }

            double[] pointDoubleArray = new double[pointNumberedDimension];
            for (int i = 0; i < pointNumberedDimension; i++)
            {
                // TryParse uses the invariant culture, matching the text produced by Convert.
                if (!double.TryParse(pointValues[i], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out pointDoubleArray[i]))
                {
                    return null;
                }
            }

            // A null Offset is treated as the origin, so nothing is subtracted.
            Point3D offset = Offset != null ? Offset : Point3D.Origin;

            if (pointNumberedDimension != 3)
            {
                // Example: "3 4" with Offset (1, 2, 5) returns Point2D(2, 2); the offset's Z is
                // ignored.
                return new Point2D(pointDoubleArray) - new Point2D(offset.X,offset.Y);
            }
            else
            {
                return new Point3D(pointDoubleArray) - offset;
            }
        }
    }
}
