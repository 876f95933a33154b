/*
 * Raises the view model's material dialog events, then rebuilds the color palette, the material
 * assignments and the colored image through view model methods.
 */
using ImageSegmentation.ViewModels;

namespace ImageSegmentation.Commands
{
    public class MaterialPropertiesCommand : CommandBase
    {
        private ImageManipulationViewModel _viewM;

        public MaterialPropertiesCommand(ImageManipulationViewModel viewModel)
        {
            _viewM = viewModel;
        }
        public override void Execute(object parameter)
        {
            _viewM.DefineMaterialDialogOpened?.Invoke(null, null);
            _viewM.MaterialPropertiesRetrieved?.Invoke(null, null);

            // Delegate invocation is synchronous, so whatever the event handlers change is already
            // in place before the palette and image are rebuilt.
            _viewM.colorPaletteFillAndShow();
            _viewM.reassignMaterials();
            _viewM.colorImage();
            _viewM.colorPaletteFillAndShow();
            _viewM.reassignMaterials();
        }
    }
}
