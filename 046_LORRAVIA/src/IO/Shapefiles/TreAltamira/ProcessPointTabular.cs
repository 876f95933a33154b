/*
 * Turns tabular point data into point clouds. LatLongUTMConverter projects longitude and latitude
 * on the WGS84 ellipsoid into UTM easting and northing, and picks the zone from the position, with
 * special cases for some northern areas. LatLongModelMaker runs every coordinate through that
 * converter and converts the result to the model's length units. It can also tell whether a
 * bounding box lies within latitude and longitude ranges. ModelMaker builds points relative to a
 * reference point, taking heights and deformations from optional lists.
 */
using devDept.Geometry;
using LORRAVIA.IO.CSV;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA.IO.Shapefiles.TreAltamira
{
    public class LatLongUTMConverter
    {
        /// <summary>
        /// Equatorial radius in metres; _ecc_squared is the first eccentricity squared.
        /// </summary>
        readonly double _a;
        readonly double _ecc_squared;

        public LatLongUTMConverter()
        {
            // set a (equitorial radius) to a fixed value in metres for WGS84 spheroid
            _a = 6378.137E3;
            _ecc_squared = 0.00669438;
        }

        public Point4D ConvertToUTM(double lng, double lat)
        {
            // convert decimal degree lat/long to utm.

            double lat_rad = devDept.Geometry.Utility.DegToRad(lat);
            double lng_rad = devDept.Geometry.Utility.DegToRad(lng);
            // The central meridian comes from the zone, which is chosen from latitude and
            // longitude in degrees.
            double lngOrigin_rad = GetLongitudeOriginRadians(lat_rad, lng); // Longitude down the center of the UTM zone

            // Second eccentricity squared, e'^2 = e^2 / (1 - e^2), which is about 0.00674 here.
            double ecc_prime_squared = (_ecc_squared) / (1 - _ecc_squared);

            double phi = lat_rad;            /* current latitude                     */
            double deltaLong = (lng_rad - lngOrigin_rad);  /* Delta longitude (as defined in equations)  */
            // nu is the radius of curvature in the prime vertical at latitude phi. T and cee are
            // the tan^2 and e'^2 cos^2 terms used in the series below.
            double nu = _a / (Math.Sqrt(1 - _ecc_squared * Math.Sin(phi) * Math.Sin(phi)));
            double T = Math.Tan(phi) * Math.Tan(phi);
            double cee = ecc_prime_squared * Math.Cos(phi) * Math.Cos(phi);
            double cos_lat_Delta_long = Math.Cos(phi) * deltaLong;

            // M is the meridian arc length from the equator to phi, computed from a series in
            // powers of e^2.
            double M = _a * ((1.0 - _ecc_squared / 4.0 - 3 * _ecc_squared * _ecc_squared / 64.0 - 5 * _ecc_squared * _ecc_squared * _ecc_squared / 256.0) * phi -
                    (3 * _ecc_squared / 8.0 + 3 * _ecc_squared * _ecc_squared / 32.0 + 45 * _ecc_squared * _ecc_squared * _ecc_squared / 1024.0) * Math.Sin(2 * phi) +
                                    (15 * _ecc_squared * _ecc_squared / 256.0 + 45 * _ecc_squared * _ecc_squared * _ecc_squared / 1024.0) * Math.Sin(4 * phi) -
                                    (35 * _ecc_squared * _ecc_squared * _ecc_squared / 3072.0) * Math.Sin(6 * phi));

            // Applies the 0.9996 central scale factor and adds a 500000 m false easting. A point
            // on the central meridian has deltaLong 0, so every series term vanishes and its
            // easting is exactly 500000.
            double easting = (double)(0.9996 * nu * (cos_lat_Delta_long + (1 - T + cee) * cos_lat_Delta_long * cos_lat_Delta_long * cos_lat_Delta_long / 6.0
                    + (5 - 18 * T + T * T + 72 * cee - 58 * ecc_prime_squared) * cos_lat_Delta_long * cos_lat_Delta_long * cos_lat_Delta_long * cos_lat_Delta_long * cos_lat_Delta_long / 120.0) + 500000.0);

            double northing = (double)(0.9996 * (M + nu * Math.Tan(phi) * (cos_lat_Delta_long * cos_lat_Delta_long / 2 +
                    (5 - T + 9 * cee + 4 * cee * cee) * cos_lat_Delta_long * cos_lat_Delta_long * cos_lat_Delta_long * cos_lat_Delta_long / 24.0
                     + (61 - 58 * T + T * T + 600 * cee - 330 * ecc_prime_squared) * cos_lat_Delta_long * cos_lat_Delta_long * cos_lat_Delta_long * cos_lat_Delta_long * cos_lat_Delta_long * cos_lat_Delta_long / 720.0)));
            // Southern latitudes get a 10000000 m false northing so that northings stay positive.
            if (lat < 0)
                northing += 10000000.0;
            // Only X and Y are set, holding easting and northing in metres.
            return new Point4D(easting, northing);
        }

        /// <summary>
        /// Returns the zone number from degrees. Outside the special boxes, zones are 6 degrees
        /// wide starting at -180. For example, lng 10 gives 190/6, which truncates to 31, plus 1
        /// for zone 32. The first two checks return 32 for boxes near that zone. Between 72 and 84
        /// degrees north, some longitudes are moved to zone 31, 33, 35 or 37.
        /// </summary>
        static int GetZoneNumber(double lat, double lng)
        {
            if (lng >= 8 && lng <= 13 && lat > 54.5 && lat < 58)
            {
                return 32;
            }
            if (lat >= 56.0 && lat < 64.0 && lng >= 3.0 && lng < 12.0)
            {
                return 32;
            }
            int zone_number = (int)((lng + 180d) / 6d) + 1;
            if (lat >= 72.0 && lat < 84.0)
            {
                if (lng >= 0.0 && lng < 9.0)
                    zone_number = 31;
                else if (lng >= 9.0 && lng < 21.0)
                    zone_number = 33;
                else if (lng >= 21.0 && lng < 33.0)
                    zone_number = 35;
                else if (lng >= 33.0 && lng < 42.0)
                    zone_number = 37;
            }
            return zone_number;
        }

        static double GetLongitudeOriginRadians(double latitude_radians, double longitude)
        {
            // The latitude is converted back to degrees because zone selection works in degrees.
            long zone_number = GetZoneNumber(devDept.Geometry.Utility.RadToDeg(latitude_radians), longitude); // Compute the ZONE NUMBER
            // Returns the middle of the zone, so zone 32 gives 31 * 6 - 180 + 3 = 9 degrees.
            return devDept.Geometry.Utility.DegToRad((double)((zone_number - 1) * 6 - 180 + 3));
        }
    }

    public static class ModelMaker
    {
        /// <summary>
        /// Flags recording which optional value lists were supplied; both may be set.
        /// </summary>
        [Flags]
        enum LoadSettings
        {
            NONE = 0x0,
            HEIGHTS = 0x1,
            DEFORMATIONS = 0x2
        };

        /// <summary>
        /// Passed as the second argument to every convert_length call in this class.
        /// </summary>
        const int DECIMAL_NUM = 2;

        public static List<Point4D> MakePointCloud(List<Point4D> coordinates, List<double> heights, List<double> deformations, Point2D reference_point, LORRAVIA.Units units)
        {
            // A null heights or deformations list turns that input off rather than failing.
            LoadSettings settings = GetLoadingSettings(heights, deformations);
            if (!VerifyInputs(coordinates, heights, deformations, reference_point, settings))
                return null;

            List<Point4D> cloud = new List<Point4D>();
            for (int i = 0; i < coordinates.Count; ++i)
            {
                // Heights from the list are converted to model units, but without the list the
                // coordinate's own Z is kept unconverted. Deformations are never converted and
                // default to 0.
                double height = (settings & LoadSettings.HEIGHTS) != 0 ? units.convert_length(heights[i], DECIMAL_NUM) : coordinates[i].Z;
                double deformation = (settings & LoadSettings.DEFORMATIONS) != 0 ? deformations[i] : 0;
                // X and Y are shifted so that the reference point becomes the origin, and they are
                // not unit-converted here.
                Point2D pos = GetPointPosition(coordinates[i], reference_point); // Centered position
                
                cloud.Add(
                    new Point4D(pos.X, pos.Y, height, deformation)
                    );
            }
            return cloud;
        }

        private static LoadSettings GetLoadingSettings(List<double> heights, List<double> deformations)
        {
            LoadSettings result = LoadSettings.NONE;
            if (heights != null)
                result |= LoadSettings.HEIGHTS;
            if (deformations != null)
                result |= LoadSettings.DEFORMATIONS;
            return result;
        }

        private static bool VerifyInputs(List<Point4D> utm_coordinates, List<double> heights, List<double> deformations, Point2D reference_point, LoadSettings settings)
        {
            // Null or empty coordinates, a null reference point, or a supplied list whose length
            // differs from the coordinates makes MakePointCloud return null after a console
            // message.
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

            // Count checks run only for lists that were supplied, so a null list is never
            // dereferenced here.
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
            return coordinate - reference_point;
        }
    }

    public static class LatLongModelMaker
    {
        const int DECIMAL_NUM = 2;

        /// <summary>
        /// Reads each coordinate's X as longitude and Y as latitude. The projected easting and
        /// northing are converted to model units, and the input Z and W are not carried over.
        /// </summary>
        public static List<Point4D> MakePointCloud(List<Point4D> coordinates, LORRAVIA.Units units)
        {
            LatLongUTMConverter converter = new LatLongUTMConverter();
            List<Point4D> cloud = new List<Point4D>();
            foreach (var coord in coordinates)
            {
                var utm_point = converter.ConvertToUTM(coord.X, coord.Y);
                utm_point.X = units.convert_length(utm_point.X, DECIMAL_NUM);
                utm_point.Y = units.convert_length(utm_point.Y, DECIMAL_NUM);
                cloud.Add(utm_point);
            }
            return cloud;
        }

        /// <summary>
        /// True only if both corners lie within longitude -180 to 180 and latitude -90 to 90. For
        /// example, a min corner with X 500000 fails.
        /// </summary>
        public static bool IsModelInLatLong(Point4D boundary_min, Point4D boundary_max)
        {
            return IsPointLatLong(boundary_min) && IsPointLatLong(boundary_max);
        }

        private static bool IsPointLatLong(Point4D pos)
        {
            return (pos.X >= -180.0 && pos.X <= 180.0) && (pos.Y >= -90.0 && pos.Y <= 90.0);
        }
    }
}
