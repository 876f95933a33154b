/*
 * Manages a modeless dialog that holds a list of curves, shown in curveTable, picked from every
 * curve in the project (AllCurvesList). Adding appends the first project curve not yet in the
 * table, and deleting removes the selected rows while always keeping at least one. Both handlers
 * rely on the table's ItemsSource and AllCurvesList having been set by the owner.
 */
using System.Linq;
using System.Windows;
using devDept.Geometry;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace LORRAVIA {
    public partial class ReverseCurveWindow : ModelessGeometryWindow {

        /// <summary>
        /// Dependency property holding every curve the add button may choose from, so it can be set
        /// or bound from outside.
        /// </summary>
        public static DependencyProperty AllCurvesListProperty = DependencyProperty.Register("AllCurvesList", typeof(ObservableCollection<GeometryNode>), typeof(ReverseCurveWindow));

        public ObservableIndexedItemCollection<ObservableIndexedGeometryNode> CurveList {
            get {
                return curveTable.ItemsSource as ObservableIndexedItemCollection<ObservableIndexedGeometryNode>;
            }
            set {
                // Assigns only when the collection differs, which avoids rebinding the table to
                // the same collection.
                if (curveTable.ItemsSource != value)
                    curveTable.ItemsSource = value;
            }
        }
        public ObservableCollection<GeometryNode> AllCurvesList {
            get { return (ObservableCollection<GeometryNode>)GetValue(AllCurvesListProperty); }
            set { SetValue(AllCurvesListProperty, value); }
        }

        public ReverseCurveWindow(Window parent, Vector3D offset) : base(parent, offset) {
            InitializeComponent();
        }

        public void addCurveHandler(object sender, RoutedEventArgs args) {
            // Both the table rows and AllCurvesList are read here, so each must be set before the
            // add button is used.
            ObservableIndexedItemCollection<ObservableIndexedGeometryNode> list = (ObservableIndexedItemCollection<ObservableIndexedGeometryNode>)curveTable.ItemsSource;
            GeometryNode newGeometry = null;

            foreach (GeometryNode node in AllCurvesList) {
                bool isAlreadyInList = false;
                foreach(ObservableIndexedGeometryNode reverseNode in list) {
                    // A curve counts as present when some row wraps the same node. The first
                    // project curve, in AllCurvesList order, that no row wraps is the one added.
                    if(node == reverseNode.Node) {
                        isAlreadyInList = true;
                        break;
                    }
                }

                if(!isAlreadyInList) {
                    newGeometry = node;
                    break;
                }
            }

            // Reached when the project has no curves or all of them are already listed.
            if(newGeometry == null) {
                MessageBox.Show(this, "There are no more curves in the project.");
                return;
            }

            list.Add(new ObservableIndexedGeometryNode() { Node = newGeometry });
        }

        public void deleteCurveHandler(object sender, RoutedEventArgs args) {
            // Copies the selection into a list first, because removing rows from the source
            // changes the table's selection while it would be enumerated.
            List<ObservableIndexedGeometryNode> deletedNodes = curveTable.SelectedItems.Cast<ObservableIndexedGeometryNode>().ToList();

            // Refuses when the selection covers every row, so the list never becomes empty. An
            // empty list with nothing selected also shows this message.
            if(CurveList.Count == deletedNodes.Count) {
                MessageBox.Show(this, "At least one curve is required.");
                return;
            }

            foreach(ObservableIndexedGeometryNode node in deletedNodes) {
                CurveList.Remove(node);
            }
        }
    }
}
