/*
 * Previews imported DXF layers in a modeless window and lets the user map each layer name to a
 * boundary type. The constructor groups incoming layers by case-insensitive name into one grid row
 * each. It adds one preview polyline per source layer to a viewport and pre-assigns boundary
 * types. Selecting grid rows selects the matching polylines. Choosing a type in a combo box
 * applies it to every selected row.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.TextFormatting;
using System.ComponentModel;
using System.Windows.Threading;
using System.Collections.ObjectModel;

using SimpleDXF;
using LORRAVIA.UserInterface;

namespace LORRAVIA
{
    public partial class DXFImportWindow : ModelessWindow
    {
        public CAD2DViewModelContainer ViewModelContainer { get; set; }
        public CAD2DViewport Viewport { get; set; }

        public ObservableCollection< BoundaryTypeHelper > boundaryTypeValues { get; set; }
        public ObservableCollection< DxfImportHelper > importLayers { get; set; }

        public bool runCleanup { get; set; }
        public bool moveToOrigin { get; set; }

        public DXFImportWindow( Window parent, IList<BoundaryTypeHelper> boundaryTypes, IList< DxfLayer > layers_ ) : base( parent, true )
        {
            ViewModelContainer = new CAD2DViewModelContainer();
            Viewport = new CAD2DViewport();
            Viewport.AttachViewModelContainer( ViewModelContainer );
            // Zooms the preview to fit everything once the viewport's entity collection reports it
            // is finalized.
            Viewport.Entities.CollectionFinalized += sender => Viewport.ZoomFitAll();

            boundaryTypeValues = new ObservableCollection<BoundaryTypeHelper>();
            importLayers = new ObservableCollection< DxfImportHelper >();

            foreach( var bt in boundaryTypes )
            {
                boundaryTypeValues.Add( bt );
            }

            // NO_ASSIGNMENT is added only if missing, and at index 0 so it is the first choice.
            if ( !boundaryTypeValues.Contains( BoundaryTypeHelper.NO_ASSIGNMENT ) )
                boundaryTypeValues.Insert( 0, BoundaryTypeHelper.NO_ASSIGNMENT );
            

            foreach (var dxfLayer in layers_)
            {
                DxfImportHelper theLayer = null;
                // A linear case-insensitive search, so "WALL" and "wall" share one row; that row
                // keeps the name and colour of the first layer seen.
                for (int l = 0; l < importLayers.Count; ++l)
                {
                    if (String.Compare(importLayers[l].layerName, dxfLayer.layerName, true) == 0)
                    {
                        theLayer = importLayers[l];
                        break;
                    }
                }
                if (theLayer == null)
                {
                    theLayer = new DxfImportHelper();
                    theLayer.layerName = dxfLayer.layerName;
                    theLayer.color = dxfLayer.color;
                    importLayers.Add(theLayer);
                }

                theLayer.layers.Add(dxfLayer);

                // Each source layer gets its own polyline view model, coloured like the layer, and
                // the row tracks it for selection.
                var newPoly2D = new LORRAVIA2DPolyline(dxfLayer.LORRAVIA2DPoints());
                var polyDisplaySettings = new PolyDisplaySettings(typeof(Polyline2DNode)) { lineColor = dxfLayer.color };
                var polyVM = new Polyline2DViewModel(newPoly2D, null, polyDisplaySettings);

                foreach (var polyEnt in polyVM.ViewedEntities)
                    if (polyEnt is LORRAVIA2DPolylineEntity polyLinEnt)
                        polyLinEnt.vertexBrush = null;

                // Runs again each time a source layer joins an existing row, recomputing that
                // row's type.
                autoAssignBoundaryType(theLayer);

                theLayer.viewModels.Add(polyVM);
                ViewModelContainer.AddViewModel(polyVM);
            }

            ViewModelContainer.AddViewModel(new ViewportRulersViewModel());
            // DataContext is set before InitializeComponent so the XAML bindings resolve to this
            // window's collections and flags.
            DataContext = this;
            InitializeComponent();

            Closing += DXFImportWindow_Closing;
        }

        private void DXFImportWindow_Closing(object sender, CancelEventArgs e)
        {
            UnregisterName("layerDataGrid");
        }

        private void autoAssignBoundaryType( DxfImportHelper layer )
        {
            // The loop does not stop at the first match, so when several boundary types list the
            // layer, the one with the highest index wins.
            layer.boundaryType = BoundaryTypeHelper.NO_ASSIGNMENT;
            for (int b = 0; b < boundaryTypeValues.Count; ++b)
                if (boundaryTypeValues[b].dxfLayer.Contains(layer.dxfLayer))
                    layer.boundaryType = boundaryTypeValues[b];
        }

        private void AutoButton_Click(object sender, RoutedEventArgs e)
        {
            foreach (var layer in importLayers)
                autoAssignBoundaryType( layer );
        }

        private void ClearButton_Click(object sender, RoutedEventArgs e)
        {
            foreach (var layer in importLayers)
                layer.boundaryType = BoundaryTypeHelper.NO_ASSIGNMENT;
        }

        private void toggleLayerSelection( DxfImportHelper layer, bool select )
        {
            foreach (var polyVM in layer.viewModels)
            {
                foreach (RFC2DEntity ent in polyVM.ViewedEntities)
                {
                    ent.isExplicitlySelected = select;
                }
                // Each view model is notified after all its entities are updated.
                polyVM.NotifySelectionChanged();
            }
        }

        private void Layers_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Newly selected rows select their polylines and deselected rows clear them, both in
            // the same event.
            if (e.AddedItems?.Count > 0)
            {
                foreach (var entity in e.AddedItems)
                    if (entity is DxfImportHelper layer)
                        toggleLayerSelection(layer, true);
            }

            if (e.RemovedItems?.Count > 0)
            {
                foreach (var entity in e.RemovedItems)
                    if (entity is DxfImportHelper layer)
                        toggleLayerSelection(layer, false);
            }
        }

        void LayerComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // An empty AddedItems makes this index throw, and the catch below turns that into
                // a silent return.
                var combo = e.AddedItems[0] as BoundaryTypeHelper;
                if (combo == null)
                    return;

                // Applies the chosen type to every selected row, not only the row whose combo box
                // changed.
                foreach (var row in layerDataGrid.SelectedItems)
                {
                    var layer = row as DxfImportHelper;
                    if (layer != null)
                        layer.boundaryType = combo;
                }
            }
            catch (Exception)
            {
                return;
            }
        }
    }
}
