/*
 * Turns sensor samples into Point4D lists. X and Y are taken relative to a reference point, Z is a
 * unit-converted height and W is a measured value. One Build overload takes coordinates with
 * optional height and value lists. The other takes geometry plus a DataTable whose first column
 * supplies the value. Both return null on bad or mismatched input after writing a console message.
 */
using System;
using System.Collections.Generic;
using devDept.Geometry;
using System.Data;

using LORRAVIA;
using EntityOperators;

namespace LORRAVIA.IO
{
    public class DataSensorPointCloudBuilder
    {
        /// <summary>
        /// Passed as the second argument to every convert_length call.
        /// </summary>
        private const int DECIMAL_NUM = 2;
        /// <summary>
        /// Flags combine, so having both lists gives HEIGHTS | VALUES = 3.
        /// </summary>
        private enum Type { NONE = 0, HEIGHTS = 1, VALUES = 2 }

        private Units _units;

        public DataSensorPointCloudBuilder(Units units)
        {
            this._units = units;
        }

        public List<Point4D> Build(List<Point4D> coordinates,
        List<double> heights, List<double> values,
        Point2D reference_point)
        {
            Type input_attributes = GetAttributeTypes(heights, values);
            if (!VerifyInputs(coordinates, heights, values, reference_point, input_attributes))
                return null;

            List<Point4D> unregistered = new List<Point4D>();

            for (int i = 0; i < coordinates.Count; i++)
            {
                // A heights list, when given, replaces the coordinate's own Z; either way the
                // height goes through unit conversion.
                double h = _units.convert_length(
                    (input_attributes & Type.HEIGHTS) != 0 ? heights[i] : coordinates[i].Z,
                    DECIMAL_NUM);

                // Without a values list, W is 0.
                double v = (input_attributes & Type.VALUES) != 0 ? values[i] : 0f;
                // Subtracts per component: coordinate (105, 210) with reference (100, 200) gives
                // (5, 10).
                Point2D p = GetPointLocalPosition(coordinates[i], reference_point);

                unregistered.Add(MakePoint4D(p, h, v));
            }

            return unregistered;
        }

        private static Type GetAttributeTypes(List<double> heights, List<double> values)
        {
            Type type = Type.NONE;
            if (heights != null) type |= Type.HEIGHTS;
            if (values != null) type |= Type.VALUES;
            return type;
        }

        private static Point4D MakePoint4D(Point2D pt, double z, double w)
            => new Point4D(pt.X, pt.Y, z, w);

        private static bool VerifyInputs(List<Point4D> coordinates,
            List<double> heights, List<double> deformations,
            Point2D reference_point, Type types)
        {
            // A null list and an empty list are rejected alike.
            if (coordinates == null || coordinates.Count == 0)
            {
                Console.WriteLine("Coordinates list is empty.");
                return false;
            }

            if (reference_point == null)
            {
                Console.WriteLine("Reference point is empty.");
                return false;
            }

            // Sizes are compared only for lists that are present; a null list simply skips its
            // check.
            if ((types & Type.HEIGHTS) != 0 && heights.Count != coordinates.Count)
            {
                Console.WriteLine("Size of Height values mistaches coordinates' size.");
                return false;
            }

            if ((types & Type.VALUES) != 0 && deformations.Count != coordinates.Count)
            {
                Console.WriteLine("Size of Deformation values mistaches coordinates' size.");
                return false;
            }

            return true;
        }

        private static Point2D GetPointLocalPosition(Point2D coordinate, Point2D reference_point)
        {
            return coordinate - reference_point;
        }
        /// <summary>
        /// Rows are matched to points by index, with no null checks on geometry or the table.
        /// </summary>
        public List<Point4D> Build(IReadOnlyList<Point4D> geometry, DataTable displacement_dt, Point2D reference_point)
        {
            if (geometry.Count != displacement_dt.Rows.Count)
            {
                Console.WriteLine("Data size doesn't match");
                return null;
            }

            List<Point4D> unregistered = new List<Point4D>();
            for (int i = 0; i < geometry.Count; i++)
            {
                Point4D coordinate = geometry[i];
                // Only column 0 of each row is read.
                DataRow data = displacement_dt.Rows[i];
                unregistered.Add(
                    MakePoint(coordinate,
                                DataRowObjectToDouble(data[0]),
                                reference_point)
                );
            }

            return unregistered;
        }

        private static double DataRowObjectToDouble(object row_obj)
        {
            return Convert.ToDouble(row_obj);
        }

        private Point4D MakePoint(Point4D geometry_point, double value, Point2D reference_point)
        {
            Point2D local_position = GetPointLocalPosition(geometry_point, reference_point);
            // Unlike the list overload, Z always comes from the geometry point.
            double z = _units.convert_length(geometry_point.Z, DECIMAL_NUM);
            return MakePoint4D(local_position, z, value);
        }
    }
}
