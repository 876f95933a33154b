/*
 * Accepts the dialog and returns its results. It marks the view model as accepted and maps each
 * material ID to its position in materialsCollection. It then maps each color cluster to the
 * position of the material chosen for it. Finally it raises Closed with ResultsEventArgs carrying
 * those maps, the chosen IDs and the segmentation settings.
 */
using System.Collections.Generic;
using ImageSegmentation.ViewModels;
using System.Security.Policy;

namespace ImageSegmentation.Commands
{
    public class OkayCommand : CommandBase
    {
        private ImageManipulationViewModel _viewM;

        public OkayCommand(ImageManipulationViewModel viewModel)
        {
            _viewM = viewModel;
        }

        public override void Execute(object parameter)
        {
            _viewM.okay = true;

            List<List<int>> indexGrid = _viewM.image.indexGrid;

            // The int key is the material's position in materialsCollection; a repeated material
            // ID makes Add throw.
            Dictionary<int, string> indexToMaterialIDMap = new Dictionary<int, string>();
            Dictionary<string, int> materialIDToIndexMap = new Dictionary<string, int>();

            // convert index into MaterialID to include all materials (even those whose index was not selected by user)

            for (int i = 0; i < _viewM.materialsCollection.Count; i++)
            {
                indexToMaterialIDMap.Add(i, _viewM.materialsCollection[i].id);
                materialIDToIndexMap.Add(_viewM.materialsCollection[i].id, i);
            }

            Dictionary<int, int> colorToMaterialMap = new Dictionary<int, int>();

            // The list is copied so the cache stays unchanged; it needs at least as many entries
            // as colorsCollection, or the indexed write below throws.
            List<string> selectedColorIDs = new List<string>(_viewM.selectedMaterialIDCache);

            for (int i = 0; i < _viewM.colorsCollection.Count; i++)
            {
                // Example: a cluster with clusterIndex 2 whose chosen material is at position 0
                // adds 2 → 0. A repeated clusterIndex, or a material missing from
                // materialsCollection, throws here.
                colorToMaterialMap.Add(_viewM.colorsCollection[i].clusterIndex, materialIDToIndexMap[_viewM.colorsCollection[i].selectedMaterial.id]);

                selectedColorIDs[i] = _viewM.colorsCollection[i].selectedMaterial.id;
            }

            _viewM.Closed?.Invoke(null, new ResultsEventArgs(indexGrid, colorToMaterialMap, indexToMaterialIDMap, _viewM.numRegions, _viewM.blurringLevel, _viewM.numSuperpixels, selectedColorIDs, _viewM.averageColors, (int)_viewM.selectedColorMode.colorMode));
        }
    }
}
