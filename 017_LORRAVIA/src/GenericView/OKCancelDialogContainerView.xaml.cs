/*
 * Window for OK/Cancel dialogs that binds to a dialog view model and closes when the view model
 * raises Closing, optionally taking a parent as Owner. With validate on, a close that carries a
 * true DialogResult is refused when ValidateParameters fails: the result is cleared and the window
 * remains open. A Cancel close is never validated.
 */
using System.Windows;
using LORRAVIA.GenericViewModel;
using LORRAVIA.UserInterface;

namespace LORRAVIA.GenericView
{
    /// <summary>
    ///     Interaction logic for OKCancelDialogContainerView.xaml
    /// </summary>
    public partial class OKCancelDialogContainerView : ModelessWindow
    {
        public OKCancelDialogContainerView(DialogViewModelBase vm, bool validate = false, Window parentWindow = null)
        {
            if (parentWindow != null)
            {
                Owner = parentWindow;
            }

            DataContext = vm;

            if (validate)
            {
                vm.Closing += (o, e) =>
                {
                    if (vm.DialogResult && !ValidateParameters())
                    {
                        vm.InvalidateDialogResult();
                    }
                    else
                    {
                        Close();
                    }
                };
            }
            else
            {
                vm.Closing += (o, e) =>
                {
                    Close();
                };
            }

            InitializeComponent();

            // For resizable view models, the size from the view model replaces content sizing, and
            // the user can resize through the grip.
            if (vm is IResizableDialogViewModel Rvm)
            {
                this.ResizeMode = ResizeMode.CanResizeWithGrip;
                this.SizeToContent = SizeToContent.Manual;
                this.Width = Rvm.DialogWidth;
                this.Height = Rvm.DialogHeight;
            }
        }
    }
}
