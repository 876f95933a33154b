using System;
using System.Collections.Generic;


using System.Windows;
using System.Windows.Controls;

namespace LORRAVIA
{
    public partial class Polyline2DEditWindow : Point2DDataGridEditWindow
    {
        protected Polyline2DNode polyNode;
        protected SelectionContainer selection;

        /// <summary>
        /// polyNode_ and selection_ are optional; without them the dialog edits text only, with no
        /// live preview and no selection sync.
        /// </summary>
        public Polyline2DEditWindow(Window parent, List<LORRAVIA2DPoint> pts, Polyline2DNode polyNode_ = null, SelectionContainer selection_ = null) : base(parent, "Edit Polyline", pts)
        {
            polyNode = polyNode_;
            selection = selection_;

            // subscribe to update any UI elements that are dependent on current points
            this.RefreshItemsPostProcess += this.UpdatePreview;

            // DataContext must be set before InitializeComponent so the ItemsSource binding to
            // PointStrings resolves.
            DataContext = this;

            InitializeComponent();
            // Must follow InitializeComponent, since VertexDataGrid is created there.
            InitializeComponentInternal(VertexDataGrid);

            // Pads the table with 20 empty rows after any initial points, so the user has rows to
            // type into.
            int toAppend = 20;
            for (int i = 0; i < toAppend; i++)
            {
                PointStrings.Add(new ObservableVertex2DText());
            }
            // This calls Items.Refresh directly rather than RefreshItems, so no preview update is
            // triggered during construction.
            VertexTableDataGrid.Items.Refresh();

            // UpdatePreview is now subscribed twice, so every RefreshItems call runs it twice.
            this.RefreshItemsPostProcess += this.UpdatePreview;

            DataGridCopyButton.Command = VertexDataGrid.CopyCommand;
            DataGridPasteButton.Command = VertexDataGrid.PasteCommand;
        }

        /// <summary>
        /// Invalid rows are dropped before the preview is set, so the previewed polyline only has
        /// the numeric vertices.
        /// </summary>
        private void UpdatePreview()
        {
            // Do nothing if there is no polyNode to update
            // or if there are no points that could form a valid polyline
            if (polyNode == null || PointStrings.Count == 0 || !IsAnyPointNumerical())
            {
                return;
            }

            // Set new polyline based on PointStrings
            polyNode.Polyline.SetNewPolyline(GetPointsFromPointStrings(true));
        }

        private void VertexDataGrid_UpdatePreview(object sender, EventArgs e)
        {
            UpdatePreview();
        }

        /// <summary>
        /// At least one row must parse as numbers, otherwise OK would produce an empty polyline.
        /// </summary>
        public override void okayButtonHandler(object sender, RoutedEventArgs args)
        {
            // We should at the very least have 1 valid point, else we have no polyline
            if (PointStrings.Count == 0 || !IsAnyPointNumerical())
            {
                MessageBox.Show("Polyline must have at least one vertex, and they must be numerical.");
                return;
            }
            base.okayButtonHandler(sender, args);
        }
        public override void Okay()
        {
            base.Okay();
        }
        /// <summary>
        /// Mirrors the grid's row selection into the drawing's vertex selection, so the highlighted
        /// vertices follow the table.
        /// </summary>
        private void VertexDataGrid_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            // exit early if selection containers and the associated polynode are null
            if (selection == null || polyNode == null)
            {
                return;
            }

            List<ObservableVertex2DText> itemsToAdd = new List<ObservableVertex2DText>();
            List<ObservableVertex2DText> itemsToRemove = new List<ObservableVertex2DText>();
            
            foreach (var added in e.AddedCells)
            {
                if (added.Item is ObservableVertex2DText text)
                {
                    itemsToAdd.Add(text);
                }
            }

            foreach (var removed in e.RemovedCells)
            {
                if (removed.Item is ObservableVertex2DText text)
                {
                    itemsToRemove.Add(text);
                }
            }

            AddRemoveSelections(itemsToAdd, itemsToRemove);
        }

        /// <summary>
        /// Vertices are identified by row index in PointStrings. Because invalid rows are dropped
        /// from the polyline, these indices only match the polyline's vertices when every row above
        /// is numeric.
        /// </summary>
        private void AddRemoveSelections(IList<ObservableVertex2DText> itemsToAdd, IList<ObservableVertex2DText> itemsToRemove)
        {
            if (itemsToAdd.Count == 0 && itemsToRemove.Count == 0)
            {
                return;
            }

            // Add all selected points here
            SelectedPieces newSelection = new SelectedPieces();
            HashSet<int> currentlySelectedVertices = new HashSet<int>();
            foreach (var item in itemsToAdd)
            {
                // it is possible for there to be 2 items with the same coordinate and they will be treated  the same
                int index = PointStrings.IndexOf(item);
                
                currentlySelectedVertices.Add(index);
            }
            // Empty sets are skipped so the selection container never receives an entry with no
            // vertices.
            if (currentlySelectedVertices.Count > 0)
            {
                newSelection.SelectedVertices.Add(polyNode, currentlySelectedVertices);
                selection.AddSelections(newSelection);
            }

            // Remove all removed points here
            HashSet<int> toUnselect = new HashSet<int>();
            SelectedPieces unselect = new SelectedPieces();
            foreach (var item in itemsToRemove)
            {
                int index = PointStrings.IndexOf(item);
                
                toUnselect.Add(index);
            }
            if (toUnselect.Count > 0)
            {
                unselect.SelectedVertices.Add(polyNode, toUnselect);
                selection.RemoveSelections(unselect);
            }
        }
    }
}
