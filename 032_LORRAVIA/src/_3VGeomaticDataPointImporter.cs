/*
 * Imports 3vGeomatics displacement data from a single CSV file. The reader preloads the file to
 * get geometry points and all dates, and a window lets the user choose a date range and a
 * reference point. The displacement values for the chosen end date are then read from the file.
 * They are combined with the geometry by a sensor point-cloud builder. The unit comes from the
 * displacement column header, and exceptions during the load end up in ErrorMsg.
 */
using LORRAVIA.IO;
using LORRAVIA.IO.CSV;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace LORRAVIA
{
    public class _3VGeomaticDataPointImporter : DatapointImporter
    {
        /// <summary>
        /// Passed to the import window.
        /// </summary>
        private ILongActionHandler _handler;
        public _3VGeomaticDataPointImporter(Units units, DatapointImporter.PointCloudDataFileType type, ILongActionHandler hanlder)
            : base(units, type)
        {
            _default_extension = ".csv";
            _filter = "CSV files (*.csv;)|*.csv;";
            _fileTitle = "3vGeomatics Data";
            _multi_selectable = false;
            _handler = hanlder;
        }

        public override List<devDept.Geometry.Point4D> ImportDataPoints()
        {
            this.OnBrowseFile();
            if (this.FileSelected)
                this.LoadFileIntoBuffer();
            return this._importedPoints;
        }

        /// <summary>
        /// Returns everything after the first underscore, so "Displacement_mm" gives "mm" and
        /// "disp_total_mm" gives "total_mm". A header without an underscore gives "".
        /// </summary>
        private string GetUnitFromProperty(string property)
        {
            int row_index = property.IndexOf('_');
            if (row_index != -1)
            {
                int index = row_index + 1;
                return property.Substring(index, property.Length - index);
            }
            return "";
        }

        protected override void LoadFileIntoBuffer(Object sender = null, DoWorkEventArgs e = null)
        {
            if (!VerifySelectedFile())
                return;

            try
            {
                _3vGeomaticsReader csv_reader = new _3vGeomaticsReader();
                csv_reader.PreloadFile(filename);

                List<devDept.Geometry.Point4D> geometryPoints = csv_reader.GeometryPoints;
                List<DateTime> dates = csv_reader.AllDates;

                // The window offers Displacement as the only property.
                List<string> properties = new List<string>() { "Displacement" };

                _3vGeomaticsImportWindow windowDuvas = new _3vGeomaticsImportWindow(geometryPoints, properties, dates, _handler);
                windowDuvas.ShowDialog();
                // SUCCESS builds points, CANCEL clears FileSelected, and any other result sets an
                // error naming the property.
                if(windowDuvas.Result == _3vGeomaticsImportWindow.ImportResult.SUCCESS)
                {
                    var displacementEndDate = windowDuvas.EndDate;
                    this._startDate = windowDuvas.BeginDate;
                    this._endDate = displacementEndDate;
                    var refPt = windowDuvas.GetReferencePoint();

                    this._valuesUnit = GetUnitFromProperty(csv_reader.DisplacementColumnText);
                    this.SelectedDataType = windowDuvas.SelectedProperty;
                    DataSensorPointCloudBuilder builder = new DataSensorPointCloudBuilder(this._geometryUnits);
                    // Only the end date is passed to GetValues; the begin date is kept in
                    // _startDate alone. The values are read from the file again, this time for
                    // that date.
                    this._importedPoints = builder.Build(csv_reader.GeometryPoints, null, csv_reader.GetValues(filename, displacementEndDate), refPt);
                    if (this._importedPoints == null)
                        this.ErrorMsg = "Cannot make the 3vGeomatics Point Cloud data.";
                }
                else if (windowDuvas.Result == _3vGeomaticsImportWindow.ImportResult.CANCEL)
                    this.FileSelected = false;
                else
                    this.ErrorMsg = "Cannot load the data from property " + windowDuvas.SelectedProperty;
            }
            catch(Exception exc)
            {
                this.ErrorMsg = exc.Message;
            }
        }
    }
}
