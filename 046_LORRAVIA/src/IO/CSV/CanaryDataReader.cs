/*
 * Reads a sensor CSV whose point coordinates sit in lines named Easting, Northing and Elevation
 * and whose date headers put the month first and include seconds. CommonFormatReader does the
 * parsing and point building. When UpdatePoints ends, it calls PostProcessGeometryPoints, which
 * reprojects the points and builds a point cloud only when PRJFileName is set. postProcessResult
 * records how that step ended.
 */
using LORRAVIA.IO.Shapefiles;
using System.IO;
using System.Text.RegularExpressions;

namespace LORRAVIA.IO.CSV
{
    public class CanaryDataReader : CommonFormatReader
    {
        /// <summary>
        /// Target required rows (we use Easting/Northing/Elevation when available because every point has
        /// valid values for these rows)
        /// </summary>
        private readonly RequiredRowsNames _requiredRows = new RequiredRowsNames()
        {
            X = "Easting",
            Y = "Northing",
            Z = "Elevation",
        };

        /// <summary>
        /// The pattern is anchored at both ends, so the whole trimmed header must match. DateFormat
        /// then reads the first number as the month and the second as the day: 3/4 is the fourth
        /// day of the third month.
        /// </summary>
        private readonly Regex _dateRex = new Regex(@"^\d{1,2}\/\d{1,2}\/\d{4} \d{1,2}:\d\d:\d\d$",
            RegexOptions.Singleline | RegexOptions.Compiled);


        public CanaryDataReader(string file_name, Units geometry_units)
            : base(file_name, geometry_units)
        {
        }
        protected override RequiredRowsNames requiredRows => _requiredRows;

        protected override Regex DateRex => _dateRex;

        protected override string DateFormat => "M/d/yyyy H:mm:ss";

        /// <summary>
        /// Without a PRJ file, the points keep their file coordinates and are never passed to
        /// MakePointCloud, unlike the Latitude/Longitude readers.
        /// </summary>
        protected override void PostProcessGeometryPoints()
        {
            if (!string.IsNullOrEmpty(PRJFileName))
            {
                try
                {
                    // The PRJ text is kept in SourceWKTString and used as the source system for
                    // the conversion to EPSG:4326.
                    SourceWKTString = File.ReadAllText(PRJFileName);
                    GeometryPoints = WKTCRSConverter.ConvertPointList(GeometryPoints, SourceWKTString,
                        WKTCRSConverter.EPSG_4326);
                    // The cloud is built from the already converted points, using the units given
                    // at construction.
                    GeometryPoints = LatLongModelMaker.MakePointCloud(GeometryPoints, GeometryUnits);
                    postProcessResult = PostProcessPointsResults.Success;
                }
                catch
                {
                    // Any exception from reading, converting or building the cloud lands here.
                    // GeometryPoints keeps whatever the last completed assignment left in it.
                    System.Windows.Forms.MessageBox.Show("There was a problem transforming the points from the given coordinate system. Make sure the PRJ file is correct.",
                        "", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.None,
                        System.Windows.Forms.MessageBoxDefaultButton.Button1, System.Windows.Forms.MessageBoxOptions.DefaultDesktopOnly);
                    postProcessResult = PostProcessPointsResults.Fail;
                }
            }
            else
            {
                postProcessResult = PostProcessPointsResults.None;
            }
        }
    }
}
