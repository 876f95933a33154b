/*
 * Closes the dialog without results by raising the view model's Closed event with a null sender
 * and null event arguments.
 */
using ImageSegmentation.ViewModels;

namespace ImageSegmentation.Commands
{
    public class CancelCommand : CommandBase
    {
        private ImageManipulationViewModel _viewM;

        public CancelCommand(ImageManipulationViewModel viewModel)
        {
            _viewM = viewModel;
        }
        public override void Execute(object parameter)
        {
            _viewM.Closed?.Invoke(null, null);
        }
    }
}
