/*
 * Loads a point set from a file into the surface-from-points grid, replacing the points it held
 * before. The file is routed by extension. .asc and .las files go through the geometry importer,
 * and the entities it returns are filtered down to points and point clouds. Any other file goes
 * through a CSV column-mapping dialog and then a reader for the X, Y and Z columns. Both paths end
 * in ResetPointsCollection, which clears the grid and the window's DataPoints, marks the window's
 * surface as out of date and refills DataPoints in one bulk pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORRAVIA.CSVControls;
using devDept.Geometry;
using LORRAVIA.UserInterface;
using Alphaleonis.Win32.Filesystem;
using System.Windows;
using devDept.Graphics;

namespace LORRAVIA
{
    public class AddSurfaceFromPointsDataGridViewModel : GenericPlainPointsDataGridUserControlViewModel<AddSurfaceFromPointsData>
    {
        /// <summary>
        /// Supplies the short length label used in the CSV column names, such as "X (" + label +
        /// ")".
        /// </summary>
        public Units units { get; protected set; }
        /// <summary>
        /// Receives the loaded points in its DataPoints collection, and has its IsSurfaceUpToDate
        /// flag cleared on every load.
        /// </summary>
        public AddSurfaceFromPointsWindow window { get; set; }
        public AddSurfaceFromPointsDataGridViewModel(Dictionary<string, Tuple<string, int, bool>> columns,
            DelayedObservableCollection<AddSurfaceFromPointsData> data_points, bool enable,
            Units _units, AddSurfaceFromPointsWindow _window) :
            base(data_points, columns, "", enable, "Text Files(*.txt, *.csv, *.xyz,*.asc,*.las)|*.txt;*.csv;*.xyz;*.asc;*.las", false) 
        {
            window = _window;
            units = _units;
        }

        /// <summary>
        /// A file load always replaces the current set rather than adding to it.
        /// </summary>
        public override void LoadPointsFromFile(string file_name)
        {
            LoadIntoCurrentSet(file_name);
        }

        public void LoadIntoCurrentSet(string file_name) 
        {
            // The extension is lower-cased, so DATA.LAS is routed like data.las; .txt, .csv, .xyz
            // and any other extension go to the CSV path.
            string extension = Path.GetExtension(file_name).ToLower();
            if (extension == ".asc" || extension == ".las")
            {
                LoadIntoCurrentSetFromGeomFile(file_name);
            }
            else 
            {
                LoadIntoCurrentSetFromCSV(file_name);
            }
        }

        private void LoadIntoCurrentSetFromCSV(string fileName)
        {
            string x_column_name = "X (" + units.length(Units.LabelLength.SHORT) + ")";
            string y_column_name = "Y (" + units.length(Units.LabelLength.SHORT) + ")";
            string z_column_name = "Z (" + units.length(Units.LabelLength.SHORT) + ")";

            // The dialog is given the three unit-labelled column names, and the user maps each of
            // them to a column in the file.
            CSVImporterConstructor ci = new CSVImporterConstructor(fileName,1, new string[] {x_column_name, y_column_name,z_column_name});
            ci.ValidationRules.Add( CSVImporterConstructor.DoubleOnlyRule);

            RFCApp.CurrentRFCApp.DialogLauncher.ShowDialog(ci);
            // Cancelling the dialog returns early and leaves the current points untouched.
            if (!ci.DialogResult) return;

            // The reader takes its delimiters, column indices and skipped rows from the dialog's
            // choices, so the names passed to GetColumnIndex must match the ones the dialog was
            // built with.
            ReadCSVDataAsPoint3D reader = new ReadCSVDataAsPoint3D(fileName);
            reader.SetDelimiters(ci.Delimiters);
            reader.AssignColumnToX(ci.GetColumnIndex(x_column_name));
            reader.AssignColumnToY(ci.GetColumnIndex(y_column_name));
            reader.AssignColumnToZ(ci.GetColumnIndex(z_column_name));
            reader.NumberOfLinesToSkip = ci.RowsToSkip;
          
            using (new WaitCursor())
            {
                List<PointXYZ> readRecords = new List<PointXYZ>();
                reader.GetDataFromFile(readRecords);
                // Each PointXYZ that is read is copied into an Eyeshot Point3D before the grid is
                // reset.
                ResetPointsCollection(readRecords.Select(pt=> new devDept.Geometry.Point3D(pt.X,pt.Y,pt.Z)).ToList());
            }
        }

        private void LoadIntoCurrentSetFromGeomFile(string fileName)
        {
            GeometryImporter objrdr = new GeometryImporter();
            // Only the entity list is used; the first out value and the layers are discarded.
            objrdr.SlowReader(fileName, out int _, out List<devDept.Eyeshot.Entities.Entity> entities, out devDept.Eyeshot.LayerKeyedCollection layers);
            var validEntities = FilterInvalidEntities(entities);
            // If no entity survives the filter, the user is told and the existing points stay; if
            // only some survive, a notice is shown and loading continues with the rest.
            if (validEntities.Count == 0) { MessageBox.Show("File contained no point or point-cloud data."); return ; }
            if (validEntities.Count < entities.Count) { MessageBox.Show("File contains some data which is non point or point-cloud. Proceeding with only valid data."); }
            
            using (new WaitCursor())
            {
                List<devDept.Geometry.Point3D> pointsList = new List<Point3D>();

                foreach (var entity in validEntities)
                {
                    if (entity is devDept.Eyeshot.Entities.PointCloud)
                    {
                        var pc = entity as devDept.Eyeshot.Entities.PointCloud;
                        pointsList.AddRange(pc.Vertices);
                    }
                    else if (entity is devDept.Eyeshot.Entities.FastPointCloud)
                    {
                        var fpc = entity as devDept.Eyeshot.Entities.FastPointCloud;
                        // FastPointCloud stores its coordinates flat as x,y,z triples, so a
                        // PointArray of 6 values yields 2 points: (a[0],a[1],a[2]) and
                        // (a[3],a[4],a[5]).
                        for (int i = 0; i < fpc.PointArray.Length; i += 3)
                        {
                            pointsList.Add(new Point3D(fpc.PointArray[i], fpc.PointArray[i + 1], fpc.PointArray[i + 2]));
                        }
                    }
                    else if (entity is devDept.Eyeshot.Entities.Point pt)
                    {
                        pointsList.AddRange(pt.Vertices);
                    }
                }
                ResetPointsCollection(pointsList);
            }
        }

        /// <summary>
        /// Keeps Point, PointCloud and FastPointCloud entities in their original order; an empty
        /// input gives an empty list.
        /// </summary>
        private List<devDept.Eyeshot.Entities.Entity>FilterInvalidEntities(List<devDept.Eyeshot.Entities.Entity>entites)
        {
            List<devDept.Eyeshot.Entities.Entity> list = new List<devDept.Eyeshot.Entities.Entity>();
            for (int i = 0; i < entites.Count; i++)
            {
                if ((entites[i] is devDept.Eyeshot.Entities.Point) || 
                    (entites[i] is devDept.Eyeshot.Entities.PointCloud) ||
                    (entites[i] is devDept.Eyeshot.Entities.FastPointCloud))
                {
                    list.Add(entites[i]);
                }
            }
            return list;
        }

        private void ResetPointsCollection(List<Point3D> pointsList) 
        {
            // Both the base grid's points and the window's data are cleared before refilling, so a
            // load never appends.
            points.Clear();
            window.DataPoints.Clear();
            window.IsSurfaceUpToDate = false;
            // Change handling on DataPoints is switched off for the bulk add and switched back on
            // after it, so the disable and enable calls must stay paired.
            window.DataPoints.DisableHandleCollectionChanged();
            foreach (var point in pointsList) {
                window.DataPoints.Add(new AddSurfaceFromPointsData(point.X, point.Y, point.Z));
            }
            window.DataPoints.EnableHandleCollectionChanged();
        }
    }
}
