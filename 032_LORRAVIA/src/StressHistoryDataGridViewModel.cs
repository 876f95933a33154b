/*
 * Loads two-column stress-history data from a text or CSV file into the grid of SHANSEPPoints.
 * SetStressTypeMethod and SetStressHistoryMethod should be called before loading, since they
 * choose both the column titles offered in the import dialog and which point fields receive the
 * values. The first chosen column is read as X of a PointXYZ and the second as Y, then copied into
 * depth or elevation and into OCR or Pc.
 */
using System;
using LORRAVIA.CSVControls;
using System.Collections.Generic;
using System.Windows;

namespace LORRAVIA
{
    public class StressHistoryDataGridViewModel : GenericPlainPointsDataGridUserControlViewModel<SHANSEPPoints>
    {
        private eStressHistoryType stressHistory;
        /// <summary>
        /// Depth is the default position method. stressHistory starts at its enum's default value.
        /// </summary>
        private eStressHistoryTypeMethod method = eStressHistoryTypeMethod.DEPTH;

        public StressHistoryDataGridViewModel(Dictionary<string, Tuple<string, int, bool>> columns, DelayedObservableCollection<SHANSEPPoints> data_points, bool enable)
            : base(data_points, columns, "", enable, "Text Files(*.txt, *.csv, *.xyz)|*.txt;*.csv;*.xyz|All Files (*.*)|*.*")
        { }



        /// <summary>
        /// The titles are also the keys passed to GetColumnIndex. For example, elevation with an
        /// overconsolidation ratio asks for the columns "Elevation" and "OCR".
        /// </summary>
        public override void LoadPointsFromFile(string file_name)
        {
            //First put a csv parser window that shows the correct rows to get from, etc.
            string[] xstring = new string[] { $"{(method == eStressHistoryTypeMethod.ELEVATION ? "Elevation" : "Depth")}", $"{(stressHistory == eStressHistoryType.OVERCONSOLIDATION_RATIO ? "OCR" : "Pc")}" };

            CSVImporterConstructor csvParserConstructor = new CSVImporterConstructor(file_name, 1, xstring);

            //You can also pass in a validation rule
            csvParserConstructor.ValidationRules.Add(CSVImporterConstructor.DoubleOnlyRule);
            RFCApp.CurrentRFCApp.DialogLauncher.ShowDialog(csvParserConstructor);

            // Cancelling the dialog returns at once and keeps the current grid.
            if (!csvParserConstructor.DialogResult)
            {
                return;
            }

            ReadCSVDataAsPoint3D p = new ReadCSVDataAsPoint3D(file_name);
            p.SetDelimiters(csvParserConstructor.Delimiters);

            //Get the column index of the column name - add _startColumn  =1 if assigning by name 
            p.AssignColumnToX(csvParserConstructor.GetColumnIndex(xstring[0]));
            p.AssignColumnToY(csvParserConstructor.GetColumnIndex(xstring[1]));

            p.NumberOfLinesToSkip = csvParserConstructor.RowsToSkip;

            List<PointXYZ> pointsXYOnly = new List<PointXYZ>();
            p.GetDataFromFile(pointsXYOnly);

            
            
            
            //Load all the points from the file to the data grid
            DelayedObservableCollection<SHANSEPPoints> points = this.points;
            // Existing rows are replaced by the file's rows. Each point sets only one of its two
            // position fields and one of its two stress fields, and the others keep their
            // defaults.
            points.Clear();
            foreach (PointXYZ pointXY in pointsXYOnly)
            {
                SHANSEPPoints shanSepPoint = new SHANSEPPoints();
                if (method == eStressHistoryTypeMethod.ELEVATION)
                {
                    shanSepPoint.Elevation = pointXY.X;
                }
                else
                {
                    shanSepPoint.Depth = pointXY.X;
                }
                if (stressHistory == eStressHistoryType.OVERCONSOLIDATION_RATIO)
                {
                    shanSepPoint.OverconsolidationRatio = pointXY.Y;
                }
                else
                {
                    shanSepPoint.Pc = pointXY.Y;
                }
                points.Add(shanSepPoint);
            }

        }

        /// <summary>
        /// These setters only store the choice. Points already loaded are not converted.
        /// </summary>
        public void SetStressTypeMethod(eStressHistoryTypeMethod typeMethod)
        {
            this.method = typeMethod;
        }
        public void SetStressHistoryMethod(eStressHistoryType history)
        {
            this.stressHistory = history;
        }
    }
}
