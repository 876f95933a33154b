/*
 * Lets the user build a list of surfaces by adding them from a pool of all available surfaces
 * (AllSurfsList) into a table (surfTable). SurfList reads and writes the table's ItemsSource, and
 * both handlers expect it to hold an ObservableIndexedItemCollection. The add handler takes the
 * first pool surface not yet in the table. The delete handler removes the selected rows unless
 * that would leave the table empty.
 */
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Controls;

using devDept.Geometry;
using System.Collections.ObjectModel;

namespace LORRAVIA
{
    public partial class ExtractBoundingCurveWindow : ModelessGeometryWindow
    {
        // These properties are used to bind static vars to controls in the XAML window.
        public static DependencyProperty AllSurfsListProperty =
            DependencyProperty.Register(nameof(AllSurfsList), typeof(ObservableCollection<GeometryNode>), typeof(ExtractBoundingCurveWindow));

        /// <summary>
        /// This is the list of surfaces that the user can select from.
        /// </summary>
        public ObservableCollection<GeometryNode> AllSurfsList
        {
            get { return (ObservableCollection<GeometryNode>)GetValue(AllSurfsListProperty); }
            set { SetValue(AllSurfsListProperty, value); }
        }

        public ObservableIndexedItemCollection<ObservableIndexedGeometryNode> SurfList
        {
            set
            {
                if (surfTable.ItemsSource != value)
                {
                    surfTable.ItemsSource = value;
                }
            }
            get
            {
                // The as cast gives null if ItemsSource holds any other collection type.
                return surfTable.ItemsSource as ObservableIndexedItemCollection<ObservableIndexedGeometryNode>;
            }
        }


        public ExtractBoundingCurveWindow(Window parent, Vector3D offset) : base(parent, offset)
        {
            InitializeComponent();
        }

        public void addSurfHandler(object sender, RoutedEventArgs args)
        {
            // Surfaces are added to this same collection that SurfList exposes, so the table
            // updates through it.
            var surfaceList = (ObservableIndexedItemCollection<ObservableIndexedGeometryNode>)surfTable.ItemsSource;

            GeometryNode geomToAdd = null;
            // Scans the pool in order and stops at the first surface not already wrapped in a
            // table row. For example, with pool [A, B, C] and rows for A and C, B is chosen.
            foreach (GeometryNode geom in AllSurfsList)
            {
                // If no geom matches, add this surface
                bool foundMatch = false;
                foreach (ObservableIndexedGeometryNode observableGeomNode in surfaceList)
                {
                    // Identity comparison: two distinct nodes with equal content still count as
                    // different surfaces.
                    if (System.Object.ReferenceEquals(observableGeomNode.Node, geom))
                    {
                        foundMatch = true;
                        break;
                    }
                }

                if (!foundMatch)
                {
                    geomToAdd = geom;
                    break;
                }
            }

            // Null here means the pool is empty or every pool surface already has a row.
            if (geomToAdd == null)
            {
                MessageBox.Show(this, "There are no more surfaces in the project.");
            }
            else
            {
                var geomNode = new ObservableIndexedGeometryNode();
                geomNode.Node = geomToAdd;
                surfaceList.Add(geomNode);
            }
        }

        public void deleteSurfHandler(object sender, RoutedEventArgs args)
        {
            // The selection is copied to a list first, because removing rows also changes
            // SelectedItems while it would be enumerated.
            List<ObservableIndexedGeometryNode> surfsToDelete = surfTable.SelectedItems.Cast<ObservableIndexedGeometryNode>().ToList<ObservableIndexedGeometryNode>();

            // Equal counts mean every row is selected, so nothing is removed and at least one
            // surface remains. An empty table with nothing selected also lands here.
            if (SurfList.Count == surfsToDelete.Count)
            {
                MessageBox.Show(this, "At least one surface is required.");
            }
            else
            {
                foreach (ObservableIndexedGeometryNode surfToDelete in surfsToDelete)
                {
                    this.SurfList.Remove(surfToDelete);
                }
            }
        }
    }
}
