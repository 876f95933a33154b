/*
 * Reads CSV files whose coordinate lines are Latitude, Longitude and Elevation and whose date
 * headers put the day first and include seconds; CommonFormatReader does the parsing and point
 * building. PostProcessGeometryPoints reprojects the points to EPSG:4326 when PRJFileName is set
 * and records the outcome in postProcessResult. In every case it then passes GeometryPoints to
 * MakePointCloud.
 */
using LORRAVIA.IO.Shapefiles;
using System.IO;
using System.Text.RegularExpressions;
namespace LORRAVIA.IO.CSV
{
    public class IntelltechDataReader : CommonFormatReader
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
        /// X takes the Latitude line and Y the Longitude line.
        /// </summary>
        protected override RequiredRowsNames requiredRows => _requiredRows;

        /// <summary>
        /// The pattern cannot tell day from month; DateFormat decides, so 3/4 is read here as the
        /// third day of the fourth month.
        /// </summary>
        private readonly Regex _dateRex = new Regex(@"^\d{1,2}\/\d{1,2}\/\d{4} \d{1,2}:\d\d:\d\d$",
            RegexOptions.Singleline | RegexOptions.Compiled);

        protected override Regex DateRex => _dateRex;
        /// <summary>
        /// The pattern also accepts one-digit days and months, and "d/M" in ParseExact accepts
        /// one or two digits, so a date like "1/2/2020 1:00:00" parses.
        /// </summary>
        protected override string DateFormat => "d/M/yyyy H:mm:ss";

        public IntelltechDataReader(string file_name, Units geometry_units)
            : base(file_name, geometry_units)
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
                    // After the message, postProcessResult becomes Fail and MakePointCloud below
                    // still runs on whatever GeometryPoints then holds.
                    System.Windows.MessageBox.Show("There was a problem transforming the points from the given coordinate system. Make sure the PRJ file is correct.");
                    postProcessResult = PostProcessPointsResults.Fail;
                }
            }
            else
            {
                postProcessResult = PostProcessPointsResults.None;
            }

            // Runs whether or not a PRJ file was given or the conversion succeeded.
            GeometryPoints = LatLongModelMaker.MakePointCloud(GeometryPoints, GeometryUnits);
        }


    }
}
