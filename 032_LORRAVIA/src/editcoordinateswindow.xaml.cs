/*
 * Shows a list of points in an editable XYZ grid whose headers carry the length unit, and returns
 * the edited rows as new Point3D objects. Each input point is wrapped in a GridPoint3D. The grid
 * view model is created before InitializeComponent, because its property raises no change
 * notification for bindings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using devDept.Geometry;
using LORRAVIA.UserInterface;
using LORRAVIA;

namespace LORRAVIA
{
    /// <summary>
    /// Interaction logic for editcoordinateswindow.xaml
    /// </summary>
    public partial class EditCoordinatesWindow : ModelessWindow
    {
        public EditCoordinatesWindow(List<Point3D> points, Units units)
        {
            DataContext = this;

            Dictionary<string, Tuple<string, int, bool>> columns = new Dictionary<string, Tuple<string, int, bool>>();
                        
            columns["X"] = new Tuple<string, int, bool>(string.Format("X ({0})", units.length(Units.LabelLength.SHORT)), 0, false);
            columns["Y"] = new Tuple<string, int, bool>(string.Format("Y ({0})", units.length(Units.LabelLength.SHORT)), 0, false);
            columns["Z"] = new Tuple<string, int, bool>(string.Format("Z ({0})", units.length(Units.LabelLength.SHORT)), 0, false);
            
            var temp = new DelayedObservableCollection<GridPoint3D>();
            foreach(Point3D p in points)
            {
                temp.Add(new GridPoint3D(p));
            }

            // The grid is editable, and loading from a file goes through
            // PointsDataGridViewModel.LoadPointsFromFile.
            this.dataGridUserControlViewModel = new PointsDataGridViewModel(columns, temp, true, units);
            InitializeComponent();
        }


        /// <summary>
        /// Get the final points from the Edit Coordinate window and return as list.
        /// </summary>
        public List<Point3D> GetFinalPoints()
        {
            // The output follows the grid's current row order, including rows added, deleted or
            // loaded from a file; the capacity is preset to the row count.
            var outputPoints = new List<Point3D>(dataGridUserControlViewModel.points.Count);
            foreach (var editPoint in dataGridUserControlViewModel.points)
            {
                outputPoints.Add(new Point3D(editPoint.X, editPoint.Y, editPoint.Z));
            }

            return outputPoints;
        }

        public PointsDataGridViewModel dataGridUserControlViewModel { get; set; }

        
    }    
}
