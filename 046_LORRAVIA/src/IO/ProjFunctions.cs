/*
 * Converts point coordinates between reference systems and builds point clouds from them.
 * WKTCRSConverter reprojects X and Y between two WKT systems through ProjNet. Common wraps native
 * shapefile reads: it gets header info and shape objects and copies their coordinate arrays into
 * managed memory. LatLongUTMConverter projects longitude and latitude to UTM easting and northing
 * on the WGS84 ellipsoid. ModelMaker shifts points by a reference point and may replace Z with
 * heights and W with deformations. LatLongModelMaker runs the UTM conversion and unit conversion
 * on every point, and it tests whether bounding corners lie within degree ranges.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using devDept.Geometry;

using LORRAVIA;
using LORRAVIA.IO;
using LORRAVIA.IO.Shapefiles;

using MapTools;
using static MapTools.ShapeLib;

using ProjNet.CoordinateSystems;
using ProjNet.CoordinateSystems.Transformations;

namespace LORRAVIA.IO
{
    public class WKTCRSConverter
    {
        /// <summary>
        /// WKT for WGS 84 geographic coordinates in degrees, usable as fromWKT or toWKT in
        /// ConvertPointList.
        /// </summary>
        public static readonly string EPSG_4326 = @"GEOGCS[""WGS 84"",DATUM[""WGS_1984"",SPHEROID[""WGS 84"", 6378137, 298.257223563,AUTHORITY[""EPSG"", ""7030""]],AUTHORITY[""EPSG"", ""6326""]],PRIMEM[""Greenwich"", 0,AUTHORITY[""EPSG"", ""8901""]],UNIT[""degree"", 0.0174532925199433,AUTHORITY[""EPSG"", ""9122""]],AUTHORITY[""EPSG"", ""4326""]]";

        /// <summary>
        /// Both WKT strings are parsed once per call. Only X and Y go through the transform, while
        /// Z and W are copied to the output point unchanged. It throws when the transform returns
        /// fewer than two values.
        /// </summary>
        public static List<Point4D> ConvertPointList(List<Point4D> coordinates, string fromWKT, string toWKT)
        {
            List<Point4D> converted_coordinates = new List<Point4D>();
            CoordinateSystemFactory cs_fac = new CoordinateSystemFactory();
            ProjNet.CoordinateSystems.CoordinateSystem cs_from = cs_fac.CreateFromWkt(fromWKT);
            ProjNet.CoordinateSystems.CoordinateSystem cs_to = cs_fac.CreateFromWkt(toWKT);
            CoordinateTransformationFactory ct_fac = new CoordinateTransformationFactory();

            foreach (Point4D coord in coordinates)
            {
                double[] point = { coord.X, coord.Y };
                ICoordinateTransformation coordinateTransformation = ct_fac.CreateFromCoordinateSystems(cs_from, cs_to);
                double[] coords = coordinateTransformation.MathTransform.Transform(point);
                if (coords.Length < 2)
                    throw new Exception("Coordinate conversion did not result in array of length 2.");
                converted_coordinates.Add(new Point4D(coords[0], coords[1], coord.Z, coord.W));
            }
            return converted_coordinates;
        }
    }
}

namespace LORRAVIA.IO.Shapefiles
{
    /// <summary>
    /// Common constant variable and common functions
    /// </summary>
    class Common
    {
        /// <summary>
        /// A triangle's vertex count.
        /// </summary>
        public const int polygon_vertices_num = 3;

        /// <summary>
        /// Load points in the shp object in separated double list 
        /// </summary>
        /// <returns></returns>
        public static void LoadPoints(SHPObject shp_obj,
                                      out double[] x_coords, out double[] y_coords, out double[] z_coords, out double[] m_coords,
                                      int vertices_num, int offset = 0)
        {
            x_coords = new double[vertices_num];
            y_coords = new double[vertices_num];
            z_coords = new double[vertices_num];
            m_coords = new double[vertices_num];
            System.Runtime.InteropServices.Marshal.Copy(shp_obj.padfX, x_coords, offset, vertices_num);
            System.Runtime.InteropServices.Marshal.Copy(shp_obj.padfY, y_coords, offset, vertices_num);
            System.Runtime.InteropServices.Marshal.Copy(shp_obj.padfZ, z_coords, offset, vertices_num);
            System.Runtime.InteropServices.Marshal.Copy(shp_obj.padfM, m_coords, offset, vertices_num);
        }

        public static float ToSingle(double value)
        {
            return (float)value;
        }

        /// <summary>
        /// Get each entites' boundary information
        /// </summary>
        public static void GetHeaderInfo(IntPtr shp_handle, ref int entites_num, ref ShapeType shape_type, ref double[] bbox_min, ref double[] bbox_max)
        {
            ShapeLib.SHPGetInfo(shp_handle, ref entites_num, ref shape_type, bbox_min, bbox_max);
        }

        public static IntPtr GetSHPRObject(IntPtr shp_handle, int shape_idx)
        {
            return ShapeLib.SHPReadObject(shp_handle, shape_idx);
        }

        /// <summary>
        /// Marshals the native shape record into a new managed SHPObject, whose padf fields still
        /// point at native memory.
        /// </summary>
        public static SHPObject GetShapeObject(IntPtr pshp_obj)
        {
            SHPObject obj = new SHPObject();
            System.Runtime.InteropServices.Marshal.PtrToStructure(pshp_obj, obj);
            return obj;
        }
    }

    public class LatLongUTMConverter
    {
        private readonly double _a;
        private readonly double _ecc_squared;

        public LatLongUTMConverter()
        {
            // WGS84 ellipsoid constants
            _a = 6378137;                      /* Semi-major ellipsoid axis */
            // WGS84 eccentricity squared, the square of the first eccentricity e used throughout
            // ConvertToUTM.
            _ecc_squared = 0.00669438;         /* Eccentricity squared      */
        }

        /*
        The following equations are taken directly from Snyder's book, USGS paper 1395, "Map Projections --
        A Working Manual."  See especially equations 4-13 thru 4-21, p. 64.
        ----------------------------------------------------------------------
        */
        public Point4D ConvertToUTM(double lng, double lat)
        {
            double lat_rad = Utility.DegToRad(lat);
            double long_rad = Utility.DegToRad(lng);
            double origin_long = GetLongitudeOriginRadians(lat_rad, lng);
            double ecc_prime_squared = _ecc_squared / (1 - _ecc_squared);
            double N = _a / Math.Sqrt(1 - _ecc_squared * Math.Sin(lat_rad) * Math.Sin(lat_rad));
            double T = Math.Tan(lat_rad) * Math.Tan(lat_rad);
            double C = ecc_prime_squared * Math.Cos(lat_rad) * Math.Cos(lat_rad);
            double A = Math.Cos(lat_rad) * (long_rad - origin_long);

            double M = _a * (
                (1 - _ecc_squared / 4d - 3 * _ecc_squared * _ecc_squared / 64 - 5 * _ecc_squared * _ecc_squared * _ecc_squared / 256) * lat_rad
                - (3 * _ecc_squared / 8 + 3 * _ecc_squared * _ecc_squared / 32 + 45 * _ecc_squared * _ecc_squared * _ecc_squared / 1024) * Math.Sin(2 * lat_rad)
                + (15 * _ecc_squared * _ecc_squared / 256 + 45 * _ecc_squared * _ecc_squared * _ecc_squared / 1024) * Math.Sin(4 * lat_rad)
                - (35 * _ecc_squared * _ecc_squared * _ecc_squared / 3072) * Math.Sin(6 * lat_rad));

            double x_ = 0.9996 * N * (A + (1 - T + C) * A * A * A / 6
                            + (5 - 18 * T + T * T + 72 * C - 58 * ecc_prime_squared) * A * A * A * A * A / 120) + 500000;

            double y_ = 0.9996 * (M + N * Math.Tan(lat_rad) * (A * A / 2 + (5 - T + 9 * C + 4 * C * C) * A * A * A * A / 24
                            + (61 - 58 * T + T * T + 600 * C - 330 * ecc_prime_squared) * A * A * A * A * A * A / 720));

            // Southern-hemisphere points get the UTM false northing of 10000000, so northings stay
            // positive.
            if (lat < 0)
                y_ += 10000000;
            return new Point4D(x_, y_);
        }
      
        /// <summary>
        /// Latitude and longitude are in degrees. The two boxes near 3 to 13 east are forced to
        /// zone 32 before the general formula. Example: lng 10, lat 45 gives (int)(190/6)+1 = 31+1
        /// = 32.
        /// </summary>
        private static int GetZoneNumber(double lat, double lng)
        {
            if (lng >= 8 && lng <= 13 && lat > 54.5 && lat < 58)
            {
                return 32;
            }
            if (lat >= 56 && lat < 64 && lng >= 3 && lng < 12)
            {
                return 32;
            }

            //Handle the special case of zone 31 for Svalbard
            //http://en.wikipedia.org/wiki/Extreme_north_UTM_zones
            int zone_num = (int)((lng + 180) / 6) + 1;
            // Between latitudes 72 and 84, the band from 0 to 42 east uses only the odd zones 31,
            // 33, 35 and 37.
            if (lat >= 72 && lat < 84)
            {
                if (lng >= 0 && lng < 9)
                    zone_num = 31;
                else if (lng >= 9 && lng < 21)
                    zone_num = 33;
                else if (lng >= 21 && lng < 33)
                    zone_num = 35;
                else if (lng >= 33 && lng < 42)
                    zone_num = 37;
            }

            return zone_num;
        }

        // Get the longitude of origin from each point
        private static double GetLongitudeOriginRadians(double latitude_radians, double longitude)
        {
            int zone_num = GetZoneNumber(Utility.RadToDeg(latitude_radians), longitude);
            return Utility.DegToRad((zone_num - 1) * 6 - 180 + 3);  //  plus 3 puts origin in middle of zone
        }
    }

    #region Worker classse
    public static class ModelMaker
    {
        private const int DECIMAL_NUM = 2;

        /// <summary>
        /// Returns null when validation fails. Otherwise each point becomes its offset from
        /// reference_point. Z is the unit-converted height when heights are given, else the input
        /// Z. W is the deformation when deformations are given, else 0.
        /// </summary>
        public static List<Point4D> MakePointCloud(List<Point4D> coordinates, List<double> heights, List<double> deformations, Point2D reference_point, Units units)
        {
            //! There are combinations of existing values such as "Heigth", "Deformation", "Heigth+Deformation".
            //! List<Point4D> can be able to handle this circumstance.
            LoadSettings loading_settings = GetLoadingSettings(heights, deformations);
            bool does_pass_input_verification = VerifyInputs(coordinates, heights, deformations, reference_point, loading_settings);
            if (!does_pass_input_verification) return null;

            /*****************************************
             *
             *          BUILD A MODEL.
             *
             *****************************************/
            List<Point4D> model_points = new List<Point4D>();
            for (int i = 0; i < coordinates.Count; i++)
            {
                double z = ((loading_settings & LoadSettings.HEIGHTS) != 0) ? units.convert_length(heights[i], DECIMAL_NUM) : coordinates[i].Z;
                double w = ((loading_settings & LoadSettings.DEFORMATIONS) != 0) ? deformations[i] : 0;
                Point2D pos = GetPointPosition(coordinates[i], reference_point);
                model_points.Add(new Point4D(pos.X, pos.Y, z, w));
            }

            return model_points;
        }

        /// <summary>
        /// A null list leaves its flag unset. An empty but non-null list sets the flag, and then
        /// VerifyInputs requires its count to match the coordinates.
        /// </summary>
        private static LoadSettings GetLoadingSettings(List<double> heights, List<double> deformations)
        {
            LoadSettings settings = LoadSettings.NONE;
            if (heights != null)
                settings |= LoadSettings.HEIGHTS;
            if (deformations != null)
                settings |= LoadSettings.DEFORMATIONS;
            return settings;
        }

        /// <summary>
        /// Each failure writes a message to the console and returns false. Example: three
        /// coordinates with two heights fails the height check.
        /// </summary>
        private static bool VerifyInputs(List<Point4D> utm_coordinates, List<double> heights, List<double> deformations, Point2D reference_point, LoadSettings settings)
        {
            if (utm_coordinates == null || utm_coordinates.Count == 0)
            {
                Console.WriteLine("UTM coordinates list is empty.");
                return false;
            }
            if (reference_point == null)
            {
                Console.WriteLine("Reference point is empty.");
                return false;
            }
            if ((settings & LoadSettings.HEIGHTS) != 0 && heights.Count != utm_coordinates.Count)
            {
                Console.WriteLine("Size of Height values mistaches coordinates' size.");
                return false;
            }
            if ((settings & LoadSettings.DEFORMATIONS) != 0 && deformations.Count != utm_coordinates.Count)
            {
                Console.WriteLine("Size of Deformation values mistaches coordinates' size.");
                return false;
            }
            return true;
        }

        private static Point2D GetPointPosition(Point2D coordinate, Point2D reference_point)
        {
            return (coordinate - reference_point);
        }

        /// <summary>
        /// Bit flags combined with |. Both lists present gives 3.
        /// </summary>
        private enum LoadSettings
        {
            NONE = 0,
            HEIGHTS = 1,
            DEFORMATIONS = 2,
        }
    }

    public static class LatLongModelMaker
    {
        private const int DECIMAL_NUM = 2;

        /// <summary>
        /// X is read as longitude and Y as latitude. Easting, northing and Z are each passed
        /// through units.convert_length with two decimals, and W is copied unchanged.
        /// </summary>
        public static List<Point4D> MakePointCloud(List<Point4D> coordinates, Units units)
        {
            LatLongUTMConverter converter = new LatLongUTMConverter();
            List<Point4D> utm_coordiates = new List<Point4D>();
            foreach (Point4D coordinate in coordinates)
            {
                Point4D utm_coordinate = converter.ConvertToUTM(coordinate.X, coordinate.Y);
                utm_coordinate.X = units.convert_length(utm_coordinate.X, DECIMAL_NUM);
                utm_coordinate.Y = units.convert_length(utm_coordinate.Y, DECIMAL_NUM);
                utm_coordinate.Z = units.convert_length(coordinate.Z, DECIMAL_NUM);
                utm_coordinate.W = coordinate.W;
                utm_coordiates.Add(utm_coordinate);
            }
            return utm_coordiates;
        }

        /// <summary>
        /// True only when both bounding-box corners have X within ±180 and Y within ±90. Any box
        /// inside those ranges passes, including a projected one whose coordinates are small.
        /// </summary>
        public static bool IsModelInLatLong(Point4D boundary_min, Point4D boundary_max)
        {
            return IsPointLatLong(boundary_min) && IsPointLatLong(boundary_max);
        }

        private static bool IsPointLatLong(Point4D pos)
        {
            return pos.X >= -180 && pos.X <= 180 && pos.Y >= -90 && pos.Y <= 90;
        }
    }
    #endregion
}
