/*
 * Hosts a dialog view model in a window. The view model becomes the DataContext, an optional
 * parent window becomes the Owner, and the view model's Closing event closes this window. When
 * validate is set, an OK close first runs ValidateParameters; if that fails, the dialog result is
 * reset and the window stays open.
 */
using System.Windows;
using LORRAVIA.GenericViewModel;
using LORRAVIA.UserInterface;

namespace LORRAVIA.GenericView
{
    /// <summary>
    ///     Interaction logic for DialogContainerView.xaml
    /// </summary>
    public partial class DialogContainerView : ModelessWindow
    {
        public DialogContainerView(DialogViewModelBase vm, bool validate = false, Window parentWindow = null)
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

            // A resizable view model turns off sizing to content and supplies the window's
            // starting width and height, with a resize grip shown.
            if(vm is IResizableDialogViewModel Rvm)
            {
                this.ResizeMode = ResizeMode.CanResizeWithGrip;
                this.SizeToContent = SizeToContent.Manual;
                this.Width = Rvm.DialogWidth;
                this.Height = Rvm.DialogHeight;
            }
        }
    }
}
