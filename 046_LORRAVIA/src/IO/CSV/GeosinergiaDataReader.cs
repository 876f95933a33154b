/*
 * Reads CSV files whose coordinate lines are Latitude, Longitude and Elevation and whose date
 * headers are year-first without seconds; CommonFormatReader does the rest. After UpdatePoints
 * builds the points, PostProcessGeometryPoints reprojects them to EPSG:4326 when PRJFileName is
 * set. It then passes GeometryPoints to MakePointCloud in every case: with or without
 * reprojection, and also after a failed reprojection.
 */
using System.IO;
using System.Text.RegularExpressions;
using LORRAVIA.IO.Shapefiles;

namespace LORRAVIA.IO.CSV
{
    public class GeosinergiaDataReader : CommonFormatReader
    {

        /// <summary>
        /// Target required rows
        /// </summary>
        private readonly RequiredRowsNames _requiredRows = new RequiredRowsNames()
        {
            X = "Latitude",
            Y = "Longitude",
            Z = "Elevation",
        };

        /// <summary>
        /// X takes the Latitude line and Y the Longitude line, so each point's X is its latitude
        /// value before any conversion.
        /// </summary>
        protected override RequiredRowsNames requiredRows => _requiredRows;

        /// <summary>
        /// Days and months may have one or two digits, and the "yyyy-M-d" date format accepts both,
        /// so a header like "2020-1-5 3:00" matches the pattern and parses.
        /// </summary>
        private readonly Regex _dateRex = new Regex(@"^\d{4}-\d{1,2}-\d{1,2} \d{1,2}:\d\d$", RegexOptions.Singleline | RegexOptions.Compiled);

        protected override Regex DateRex => _dateRex;

        /// <summary>
        /// H allows a one-digit hour, matching the \d{1,2} hour in the pattern.
        /// </summary>
        protected override string DateFormat => "yyyy-M-d H:mm";

        public GeosinergiaDataReader(string file_name, Units geometry_units) : base(file_name, geometry_units)
        {
        }

        protected override void PostProcessGeometryPoints()
        {
            if (!string.IsNullOrEmpty(PRJFileName))
            {
                try
                {
                    // The PRJ text is kept in SourceWKTString as the source system for the
                    // conversion.
                    SourceWKTString = File.ReadAllText(PRJFileName);
                    GeometryPoints = WKTCRSConverter.ConvertPointList(GeometryPoints, SourceWKTString,
                        WKTCRSConverter.EPSG_4326);
                    postProcessResult = PostProcessPointsResults.Success;
                }
                catch
                {
                    // After the message, postProcessResult becomes Fail and execution still
                    // reaches MakePointCloud below with whatever GeometryPoints then holds.
                    System.Windows.MessageBox.Show("There was a problem transforming the points from the given coordinate system. Make sure the PRJ file is correct.");
                    postProcessResult = PostProcessPointsResults.Fail;
                }
            }
            else
            {
                postProcessResult = PostProcessPointsResults.None;
            }

            // Runs in every branch, using the units given at construction.
            GeometryPoints = LatLongModelMaker.MakePointCloud(GeometryPoints, GeometryUnits);
        }


    }
}
