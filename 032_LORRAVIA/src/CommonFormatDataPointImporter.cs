/*
 * Imports point-cloud data from one CSV file in one of four common formats. ImportDataPoints first
 * opens the inherited file dialog and calls LoadFileIntoBuffer only if a file was chosen.
 * LoadFileIntoBuffer builds a reader for the file type as a long action through the injected
 * handler, then passes that reader to an import window. If the window succeeds, its date range and
 * points go into the inherited fields. Any exception raised inside the load is caught and stored
 * in ErrorMsg.
 */
using LORRAVIA.IO;
using LORRAVIA.IO.CSV;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace LORRAVIA
{
    public class CommonFormatDataPointImporter : DatapointImporter
    {
        /// <summary>
        /// Runs the reader construction as a long action and is also passed on to the import
        /// window.
        /// </summary>
        private ILongActionHandler _handler;
        public CommonFormatDataPointImporter(Units units, DatapointImporter.PointCloudDataFileType fileType, ILongActionHandler hanlder)
            : base(units, fileType)
        {
            // These four settings configure the inherited dialog used by OnBrowseFile; the title
            // is the enum name plus " Data", so Canary gives "Canary Data".
            _default_extension = ".csv";
            _filter = "CSV files (*.csv;)|*.csv;";
            _fileTitle = fileType.ToString() + " Data";
            _multi_selectable = false;
            _handler = hanlder;
        }

        public override List<devDept.Geometry.Point4D> ImportDataPoints()
        {
            OnBrowseFile();
            if (this.FileSelected)
                LoadFileIntoBuffer();
            // This method never assigns _importedPoints itself, so after a cancel or failure the
            // caller gets whatever the field already held.
            return this._importedPoints;
        }

        protected override void LoadFileIntoBuffer(Object sender = null, DoWorkEventArgs e = null)
        {
            if (!VerifySelectedFile())
                return;

            try
            {
                // Both locals are captured by the lambda, which lets the work run by the handler
                // hand back its reader and any error text.
                CommonFormatReader file_reader = null;
                string failMessage = null;
                DoWorkEventHandler readFileWork = new DoWorkEventHandler(
                    (object a, DoWorkEventArgs h) =>
                    {
                        try
                        {
                            switch (_fileType)
                            {
                                case PointCloudDataFileType.Canary:
                                    file_reader = new CanaryDataReader(filename, this._geometryUnits);
                                    break;
                                case PointCloudDataFileType.Intelltech:
                                    file_reader = new IntelltechDataReader(filename, this._geometryUnits);
                                    break;
                                case PointCloudDataFileType.SkyGeo:
                                    file_reader = new SkyGeoDataReader(filename, this._geometryUnits);
                                    break;
                                case PointCloudDataFileType.Geosinergia:
                                    file_reader = new GeosinergiaDataReader(filename, this._geometryUnits);
                                    break;
                                default:
                                    break;
                            }
                        }
                        catch (Exception exc)
                        {
                            // The error is only recorded here; after DoLongAction returns it is
                            // rethrown, and the outer catch turns it into ErrorMsg.
                            failMessage = exc.Message;
                        }
                    }
                    );
                DoWorkEventArgs arg = new DoWorkEventArgs(null);
                // The long action is set up before DoLongAction runs the read work.
                this._handler.SetupLongAction("Reading data", true, false, null);
                this._handler.DoLongAction(readFileWork, arg);
                // Rethrowing here stops the window from opening when the reader could not be
                // built.
                if (!string.IsNullOrEmpty(failMessage))
                    throw new Exception(failMessage);

                CommonFormatImportWindow windowMilarex = new CommonFormatImportWindow(file_reader, _fileType, _handler);
                // The window offers PRJ import only for Canary files.
                windowMilarex.AllowPRJImport = (_fileType == PointCloudDataFileType.Canary);
                windowMilarex.ShowDialog();
                // SUCCESS copies the range and points, and CANCEL clears FileSelected. Any other
                // result leaves every field unchanged.
                if (windowMilarex.Result == CommonFormatImportWindow.ImportResult.SUCCESS)
                {
                    this._startDate = windowMilarex.BeginSelectedDateTime;
                    this._endDate = windowMilarex.EndSelectedDateTime;
                    this._importedPoints = windowMilarex.CoordinatePoints;
                    if (this._importedPoints == null)
                        this.ErrorMsg = "Cannot make the point cloud data.";
                }
                else if (windowMilarex.Result == CommonFormatImportWindow.ImportResult.CANCEL)
                    this.FileSelected = false;
            }
            catch (Exception ex)
            {
                this.ErrorMsg = ex.Message;
            }
        }
    }
}
