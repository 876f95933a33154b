/*
 * Imports Reutech point data from a single CSV file. After the file is chosen, the reader preloads
 * it to get the geometry points. A window then lets the user pick a reference point and one
 * property from a fixed property list. For the chosen column, the values are read from the file
 * again. They are combined with the geometry by a sensor point-cloud builder, and the unit comes
 * from the column name's square brackets. Exceptions during the load end up in ErrorMsg.
 */
using LORRAVIA.IO;
using LORRAVIA.IO.CSV;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace LORRAVIA
{
    public class ReutechDataPointImporter : DatapointImporter
    {
        /// <summary>
        /// Passed to the import window.
        /// </summary>
        private ILongActionHandler _handler;
        public ReutechDataPointImporter(Units units, DatapointImporter.PointCloudDataFileType type, ILongActionHandler hanlder)
            : base(units, type)
        {
            _default_extension = ".csv";
            _filter = "CSV files (*.csv;)|*.csv;";
            _fileTitle = "Reutech Data";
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
        /// Uses the first '[' and the first ']', so "Range [m]" gives "m". A missing bracket gives
        /// "", and so does "a]b[", because start is then not before end.
        /// </summary>
        private string GetUnitProperty(string property)
        {
            int start_unit = property.IndexOf('[');
            int end_unit = property.IndexOf(']');
            if (start_unit == -1 || end_unit == -1)
                return "";
            if (start_unit >= end_unit)
                return "";
            int index = start_unit + 1;
            return property.Substring(index, end_unit - index);
        }

        protected override void LoadFileIntoBuffer(Object sender = null, DoWorkEventArgs e = null)
        {
            if (!VerifySelectedFile())
                return;

            try
            {
                ReutechReader csv_reader = new ReutechReader();
                csv_reader.PreloadFile(filename);

                List<devDept.Geometry.Point4D> geometryPoints = csv_reader.GeometryPoints;

                // The property choices come from the window's static list, not from the file's
                // header.
                List<string> properties = ReutechImportWindow.GetAllPropertiesText();
                ReutechImportWindow windowDuvas = new ReutechImportWindow(geometryPoints, properties, _handler);
                windowDuvas.ShowDialog();
                // There are three outcomes. IMPORT builds points, CANCEL clears FileSelected, and
                // any other result sets an error naming the property.
                if (windowDuvas.Result == ReutechImportWindow.ImportResult.IMPORT)
                {
                    var refPt = windowDuvas.GetReferencePoint();
                    string columnName = windowDuvas.GetSelectedPropertyColumnName();
                    this._valuesUnit = GetUnitProperty(columnName);
                    this.SelectedDataType = windowDuvas.SelectedProperty;
                    DataSensorPointCloudBuilder builder = new DataSensorPointCloudBuilder(this._geometryUnits);
                    // The values for the chosen column are read again from the file by name. The
                    // builder uses the geometry units given to this importer.
                    this._importedPoints = builder.Build(csv_reader.GeometryPoints, null, csv_reader.GetPropertyValues(filename, columnName), refPt);
                    if (this._importedPoints == null)
                        this.ErrorMsg = "Cannot make the Reutech Point Cloud data.";
                }
                else if (windowDuvas.Result == ReutechImportWindow.ImportResult.CANCEL)
                    this.FileSelected = false;
                else
                    this.ErrorMsg = "Cannot load the data from property " + windowDuvas.SelectedProperty;
            }
            catch (Exception ex)
            {
                this.ErrorMsg = ex.Message;
            }
        }
    }
}
