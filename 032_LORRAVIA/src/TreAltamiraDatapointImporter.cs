/*
 * Imports Tre Altamira shapefile data together with the .dbf file of the same name. It loads the
 * .shp points and extents, requires the .dbf, and reads any dates from it. Points are converted
 * when the extents show latitude/longitude coordinates. A window then picks the property, dates
 * and reference point. Deformation values are taken for the chosen end date, while other
 * properties are read by column name. A static table, built once on first construction, supplies
 * units for known property codes.
 */
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using LORRAVIA.IO.Shapefiles.TreAltamira;
using LORRAVIA.IO.Shapefiles;
using ModelMaker = LORRAVIA.IO.Shapefiles.TreAltamira.ModelMaker;
using LatLongModelMaker = LORRAVIA.IO.Shapefiles.TreAltamira.LatLongModelMaker;

namespace LORRAVIA
{
    public class TreAltamiraDatapointImporter : DatapointImporter
    {  
        /// <summary>
        /// Units assigned by this importer: displacement for Deformation, and velocity or
        /// acceleration through the table below.
        /// </summary>
        const string DISPLACEMENT_UNIT = "mm";
        const string VELOCITY_UNIT = "mm/yr";
        const string ACCLERATION_UNIT = "mm/yr²";
        private ILongActionHandler _handler;
        /// <summary>
        /// This table is shared by all instances. Property codes not in it, other than Deformation,
        /// leave _valuesUnit unchanged.
        /// </summary>
        private static Dictionary<string, string> s_PropertyValuesUnitDict;
        private static void InitPropertyTypeUnitStringDictionary()
        {
            s_PropertyValuesUnitDict = new Dictionary<string, string>()
                {
                    { "ACC", ACCLERATION_UNIT },
                    { "VEL", VELOCITY_UNIT},
                    { "VEL_E", VELOCITY_UNIT },
                    { "VEL_V", VELOCITY_UNIT }
                };
        }
        public TreAltamiraDatapointImporter(Units units, DatapointImporter.PointCloudDataFileType type, ILongActionHandler hanlder)
            : base(units, type)
        {
            _default_extension = ".shp";
            _filter = "Shapefiles (*.shp;)|*.shp;";
            _fileTitle = "Tre Altamira Data";
            _multi_selectable = false;
            _handler = hanlder;

            if (s_PropertyValuesUnitDict == null)
            {
                InitPropertyTypeUnitStringDictionary();
            }
        }

        public override List<Point4D> ImportDataPoints()
        {
            this.OnBrowseFile();
            if (this.FileSelected)
                this.LoadFileIntoBuffer();
            return this._importedPoints;
        }

        protected override void LoadFileIntoBuffer(Object sender = null, DoWorkEventArgs e = null)
        {
            if (!VerifySelectedFile())
                return;

            List<Point4D> geometryPoints;
            Point4D extremeMin, extremeMax;
            // The extents returned here are used later to detect latitude/longitude coordinates.
            geometryPoints = Reader.LoadPointCloud(filename, out extremeMin, out extremeMax);
            if (geometryPoints == null)
            {
                this.ErrorMsg = "Cannot load the .shp file.";
                return;
            }
            // For example, "site.shp" maps to "site.dbf".
            string dbffile = Path.ChangeExtension(filename, ".dbf");
            if (!Alphaleonis.Win32.Filesystem.File.Exists(dbffile))
            {
                this.ErrorMsg = "Cannot find the .dbf file.";
                return;
            }
            DbfFileReader dataFileReader = new DbfFileReader(dbffile);
            // These dates are provisional; the Deformation branch overwrites them with the dates
            // chosen in the window.
            if (dataFileReader.HasDates())
            {
                this._startDate = dataFileReader.GetBeginDate();
                this._endDate = dataFileReader.GetEndDate();
            }
            // The conversion happens before the window opens, so the window and ModelMaker both
            // receive the converted points.
            if (LatLongModelMaker.IsModelInLatLong(extremeMin, extremeMax))
            {
                geometryPoints = LatLongModelMaker.MakePointCloud(geometryPoints, this._geometryUnits);
            }
            TreAltamiraImportWindow windowAltamira = new TreAltamiraImportWindow(geometryPoints, dataFileReader.GetProperties(), dataFileReader.Dates, _handler);
            windowAltamira.ShowDialog();
            if(windowAltamira.Result == TreAltamiraImportWindow.ImportReuslt.SUCCESS)
            {
                List<double> values = null;
                // Deformation is the only choice that takes its values by date and sets the begin
                // and end dates from the window.
                if (windowAltamira.SelectedProperty == "Deformation")
                {
                    var displacementEndDate = windowAltamira.EndDate;
                    values = dataFileReader.GetDeformationsByDate(displacementEndDate);
                    this._startDate = windowAltamira.BeginDate;
                    this._endDate = displacementEndDate;
                    this._valuesUnit = DISPLACEMENT_UNIT;
                }
                else
                {
                    values = dataFileReader.GetValuesByPropertyName(windowAltamira.SelectedProperty);

                    string unit;
                    if (s_PropertyValuesUnitDict.TryGetValue(windowAltamira.SelectedProperty, out unit))
                        this._valuesUnit = unit;
                }
                this.SelectedDataType = windowAltamira.SelectedPropertyFullname;
                var refPt = windowAltamira.GetReferencePoint();
                // Heights from the .dbf are passed along with the values and the reference point.
                this._importedPoints = ModelMaker.MakePointCloud(geometryPoints, dataFileReader.Heights, values, refPt, this._geometryUnits);
                if (this._importedPoints == null)
                    this.ErrorMsg = "Cannot make the Tre Altamira Point Cloud data.";
            }
            else if (windowAltamira.Result == TreAltamiraImportWindow.ImportReuslt.CANCEL)
                this.FileSelected = false;
            else
                this.ErrorMsg = "Cannot load the data from property " + windowAltamira.SelectedProperty;
            // This runs after all three window outcomes. The early returns above happen before the
            // reader exists.
            dataFileReader.CloseFile();
        }
    }
}
