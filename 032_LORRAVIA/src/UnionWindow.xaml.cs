/*
 * Provides the code-behind for a modeless dialog that collects the volumes to combine in a union.
 * AllVolumesList supplies the candidates and VolumeList is the table's item collection. The add
 * handler appends a row for the first candidate that is not yet in the table, and the delete
 * handler removes the selected rows but refuses to empty the table.
 */
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Linq;

namespace LORRAVIA
{
    /// <summary>
    /// Interaction logic for UnionWindow.xaml
    /// </summary>
    public partial class UnionWindow : ModelessGeometryWindow
    {
        #region Constructors
        public UnionWindow(Window parent, Vector3D offset) : base(parent, offset)
        {
            InitializeComponent();
        }
        #endregion //Constructors

        #region Properties
        /// <summary>
        /// Registered under the name "AllSurfsList", which is the name the dependency-property
        /// system and XAML bindings use, while the CLR wrapper is AllVolumesList.
        /// </summary>
        public static DependencyProperty AllVolumesListProperty = DependencyProperty.Register("AllSurfsList",
            typeof(ObservableCollection<GeometryNode>), typeof(UnionWindow));
        public ObservableCollection<GeometryNode> AllVolumesList
        {
            get { return (ObservableCollection<GeometryNode>)GetValue(AllVolumesListProperty); }
            set { SetValue(AllVolumesListProperty, value); }
        }
        public ObservableIndexedItemCollection<ObservableIndexedGeometryNode> VolumeList
        {
            get { return volumeTable.ItemsSource as ObservableIndexedItemCollection<ObservableIndexedGeometryNode>; }
            set
            {
                // Only replaces the table's source; no collection or item change handlers are
                // attached here.
                if (volumeTable.ItemsSource != value)
                {
                    volumeTable.ItemsSource = value;
                }
            }
        }
        #endregion // Properties

        #region Event handlers
        /// <summary>
        /// Scans candidates in order and picks the first node that no row references, comparing by
        /// reference; if every candidate is present, the user is told and nothing is added.
        /// </summary>
        public void addVolumeHandler(object sender, RoutedEventArgs args)
        {
            var geomList = (ObservableIndexedItemCollection<ObservableIndexedGeometryNode>)volumeTable.ItemsSource;
            GeometryNode firstUnselectedGeom = null;
            foreach (var n in AllVolumesList)
            {
                bool found = false;
                foreach (var m in geomList)
                {
                    if (n == m.Node)
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    firstUnselectedGeom = n;
                    break;
                }
            }

            if (firstUnselectedGeom == null)
            {
                MessageBox.Show(this, "There are no more volumes for union operation in the project.");
                return;
            }

            var geomNode = new ObservableIndexedGeometryNode();
            geomNode.Node = firstUnselectedGeom;
            geomList.Add(geomNode);
        }
        public void deleteVolumeHandler(object sender, RoutedEventArgs args)
        {
            var selectedIndices = volumeTable.SelectedItems.Cast<ObservableIndexedGeometryNode>().ToList();
            // Rejects deleting every row, so at least one volume always remains for the union;
            // removal then uses the selected row objects, not indices.
            if (VolumeList.Count == selectedIndices.Count)
            {
                MessageBox.Show(this, "At least one volume is required.");
                return;
            }

            foreach (var index in selectedIndices)
            {
                VolumeList.Remove(index);
            }
        }
        #endregion //Event Handlers
    }
}
