/*
 * Wraps a Point3D as an editable grid row with X, Y and Z marked for import and export, and
 * provides a view model that fills a point grid from a delimited text file. Loading runs in a
 * fixed order. The importer dialog is shown with column names that include the unit label. Only if
 * it returns true are its delimiters, column choices and skipped rows copied onto a point reader,
 * whose output then replaces the whole grid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot;
using devDept.Geometry;
using LORRAVIA.CSVControls;
using LORRAVIA.IO.CSV;

namespace LORRAVIA
{    
    public class GridPoint3D : IExportablePoint
    {
        /// <summary>
        /// X, Y and Z read from and write to this point.
        /// </summary>
        private Point3D point;
        public GridPoint3D() { point = new Point3D(0.0, 0.0, 0.0); }
        public GridPoint3D(Point3D pt) { point = pt; }
        public GridPoint3D(double x, double y, double z)
        {
            point = new Point3D(x, y, z);
        }


        [ImportExportProperty(null, "X")]
        public double X
        {
            get { return point.X; }
            set { point.X = value; }
        }

        [ImportExportProperty(null, "Y")]
        public double Y
        {
            get { return point.Y; }
            set { point.Y = value; }
        }

        [ImportExportProperty(null, "Z")]
        public double Z
        {
            get { return point.Z; }
            set { point.Z = value; }
        }
        #region IExportablePoint

        public string GetExportFileName()
        {
            return "Points";
        }


        /// <summary>
        /// Builds a tree whose root is labelled "AddSurfaceFromPointsData", with one child node per
        /// coordinate in X, Y, Z order.
        /// </summary>
        public RFCPropertyTree buildTree()
        {
            RFCPropertyTree tree = new RFCPropertyTree("AddSurfaceFromPointsData");
            tree.AddNodeToRoot("X");
            tree.AddNodeToRoot("Y");
            tree.AddNodeToRoot("Z");


            return tree;
        }

        #endregion

    }
    public class PointsDataGridViewModel: GenericPlainPointsDataGridUserControlViewModel<GridPoint3D>
    {        
        /// <summary>
        /// The file filter offers .txt, .csv and .xyz files together, or any file.
        /// </summary>
        public PointsDataGridViewModel(Dictionary<string, Tuple<string, int, bool>> columns, DelayedObservableCollection<GridPoint3D> data_points, bool enable, Units units_) :
            base(data_points, columns, "", enable, "Text Files(*.txt, *.csv, *.xyz)|*.txt;*.csv;*.xyz|All Files (*.*)|*.*", false)
        {
            units = units_;
        }

        public Units units { get; protected set; }


        public override void LoadPointsFromFile(string file_name)
        {
            // The headers include the short length unit, for example "X (m)" when the label is
            // "m". The same strings are later passed to GetColumnIndex, so they must match the
            // dialog's columns exactly.
            string X = "X (" + units.length(Units.LabelLength.SHORT) + ")";
            string Y = "Y (" + units.length(Units.LabelLength.SHORT) + ")";
            string Z = "Z (" + units.length(Units.LabelLength.SHORT) + ")";

            //Import window
            CSVImporterConstructor VM = new CSVImporterConstructor(file_name, 1, new[] { X, Y, Z });

            VM.ValidationRules.Add(CSVImporterConstructor.DoubleOnlyRule);
            RFCApp.CurrentRFCApp.DialogLauncher.ShowDialog(VM);
            // A false dialog result returns before any reading, leaving the grid as it was.
            if (!VM.DialogResult) { return; }

            //Import lines from file
            var csv_points = new ReadCSVDataAsPoint3D(file_name, 100, int.MaxValue);
            // The reader uses the delimiters chosen in the dialog, not a fixed separator.
            csv_points.SetDelimiters(VM.Delimiters);
            
            //Assign columns
            csv_points.AssignColumnToX(VM.GetColumnIndex(X));
            csv_points.AssignColumnToY(VM.GetColumnIndex(Y));
            csv_points.AssignColumnToZ(VM.GetColumnIndex(Z));
            // Header or other leading rows chosen in the dialog are skipped before points are
            // parsed.
            csv_points.NumberOfLinesToSkip = VM.RowsToSkip;

            using (var ww = new UserInterface.WaitCursor())
            {
                List<PointXYZ> list = new List<PointXYZ>();
                csv_points.GetDataFromFile(list);

                // ClearAndAddRange replaces every existing row, so the file's points do not append
                // to the current data.
                this.points.ClearAndAddRange(list.Select(pt => new GridPoint3D(pt.X, pt.Y, pt.Z)));
            }
        }

        
    }
}
