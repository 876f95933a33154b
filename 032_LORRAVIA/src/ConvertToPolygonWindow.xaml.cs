/*
 * Lets the user build a list of polylines in a table whose rows wrap nodes taken from the
 * PolylineList dependency property. CurveList is the table's ItemsSource; the add handler appends
 * the first candidate not already shown, and the delete handler removes the selected rows but
 * refuses to empty the table.
 */
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace LORRAVIA
{
    public partial class ConvertToPolygonWindow : ModelessGeometryWindow
    {
        /// <summary>
        /// Source of candidates that addPolylineHandler picks from.
        /// </summary>
        public static DependencyProperty PolylineListProperty = DependencyProperty.Register("PolylineList", typeof(ObservableCollection<GeometryNode>), typeof(ConvertToPolygonWindow));

        public ConvertToPolygonWindow(Window parent, Vector3D offset) : base(parent, offset)
        {
            InitializeComponent();
        }

        public ObservableCollection<GeometryNode> PolylineList
        {
            get { return (ObservableCollection<GeometryNode>)GetValue(PolylineListProperty); }
            set { SetValue(PolylineListProperty, value); }
        }

        public ObservableIndexedItemCollection<ObservableIndexedGeometryNode> CurveList
        {
            get
            {
                // Returns null when the table's source is not this collection type.
                return polylineTable.ItemsSource as ObservableIndexedItemCollection<ObservableIndexedGeometryNode>;
            }

            set
            {
                if (polylineTable.ItemsSource != value)
                    polylineTable.ItemsSource = value;
            }
        }

        public void addPolylineHandler(object sender, RoutedEventArgs args)
        {
            ObservableIndexedItemCollection<ObservableIndexedGeometryNode> observableList =
                (ObservableIndexedItemCollection<ObservableIndexedGeometryNode>)polylineTable.ItemsSource;

            //Finds new polyline to add
            GeometryNode newPolyline = null;
            // Each candidate is compared with == against every row's Node, and the first with no
            // match is taken, so candidates are added in PolylineList order.
            foreach (GeometryNode option in this.PolylineList)
            {
                bool isPresent = false;
                
                foreach (ObservableIndexedGeometryNode inView in observableList)
                {
                    if (option == inView.Node)
                    {
                        isPresent = true; break;
                    }
                }

                if (!isPresent)
                {
                    newPolyline = option;
                    break;
                }
            }

            // Reached when every candidate is already in the table or PolylineList is empty.
            if (newPolyline == null)
            {
                MessageBox.Show(this, "There are no more closed polylines in the project.");
                return;
            }

            ObservableIndexedGeometryNode obVal = new ObservableIndexedGeometryNode();
            obVal.Node = newPolyline;
            observableList.Add(obVal);
        }

        public void deletePolylineHandler(object sender, RoutedEventArgs args)
        {
            // The selection is copied first because removing rows changes SelectedItems, which
            // would otherwise be enumerated during removal.
            List<ObservableIndexedGeometryNode> selectedPolylines = polylineTable.SelectedItems.Cast<ObservableIndexedGeometryNode>().ToList();
            // Deleting every row is refused: with three rows, selecting all three shows the
            // message, while selecting two removes them and leaves one.
            if (CurveList.Count == selectedPolylines.Count)
            {
                MessageBox.Show(this, "At least one curve is required.");
                return;
            }
            foreach (ObservableIndexedGeometryNode selectedPoly in selectedPolylines)
            {
                CurveList.Remove(selectedPoly);
            }
        }
    }
}
