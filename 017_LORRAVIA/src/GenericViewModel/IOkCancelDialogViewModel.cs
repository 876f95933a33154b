using System.Windows.Input;

namespace LORRAVIA.GenericViewModel
{
    public interface IOkCancelDialogViewModel
    {
        /// <summary>
        /// Commands bound to the dialog's OK and Cancel buttons.
        /// </summary>
        ICommand OkayCommand { get; }
        ICommand CancelCommand { get; }
    }
}
