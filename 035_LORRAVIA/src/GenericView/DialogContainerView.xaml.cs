/*
 * Window that hosts a dialog view model: the model becomes the DataContext, and the model's
 * Closing event calls the window's Cancel.
 */
using System.Windows;

namespace LORRAVIA.GenericView
{
    /// <summary>
    /// Interaction logic for DialogContainerView.xaml
    /// </summary>
    public partial class DialogContainerView : ModelessWindow
    {
        public DialogContainerView(LORRAVIA.GenericViewModel.DialogViewModelBase vm)
        {
            DataContext = vm;
      
            vm.Closing += (o, e) => { Cancel(); };
            InitializeComponent();
        }
    }
}
