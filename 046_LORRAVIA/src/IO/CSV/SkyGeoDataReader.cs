using System.IO;
using System.Text.RegularExpressions;
using LORRAVIA.IO.Shapefiles;

namespace LORRAVIA.IO.CSV
{
    public class SkyGeoDataReader : CommonFormatReader
    {
        /// <summary>
        /// Target required rows (we use Latitude/Longitude/Elevation because every point has
        /// valid values for these rows)
        /// </summary>
        private readonly RequiredRowsNames _requiredRows = new RequiredRowsNames()
        {
            X = "Latitude",
            Y = "Longitude",
            Z = "Elevation",
        };

        protected override RequiredRowsNames requiredRows => _requiredRows;
        /// <summary>
        /// The column header must be exactly eight digits, matching the "yyyyMMdd" format below.
        /// </summary>
        private readonly Regex _dateRex = new Regex(@"^\d{8}$", RegexOptions.Singleline | RegexOptions.Compiled);
        protected override Regex DateRex => _dateRex;

        protected override string DateFormat => "yyyyMMdd";
        
        public SkyGeoDataReader(string file_name, Units geometry_units)
            : base(file_name, geometry_units)
        {
        }

        protected override void PostProcessGeometryPoints()
        {
            if (!string.IsNullOrEmpty(PRJFileName))
            {
                try
                {
                    SourceWKTString = File.ReadAllText(PRJFileName);
                    GeometryPoints = WKTCRSConverter.ConvertPointList(GeometryPoints, SourceWKTString,
                        WKTCRSConverter.EPSG_4326);
                    postProcessResult = PostProcessPointsResults.Success;
                }
                catch
                {
                    System.Windows.MessageBox.Show("There was a problem transforming the points from the given coordinate system. Make sure the PRJ file is correct.");
                    postProcessResult = PostProcessPointsResults.Fail;
                }
            }
            else
            {
                postProcessResult = PostProcessPointsResults.None;
            }

            // This runs even when the transform failed or there was no projection file, so
            // MakePointCloud then receives the points in their source coordinates.
            GeometryPoints = LatLongModelMaker.MakePointCloud(GeometryPoints, GeometryUnits);
        }
    }
}
