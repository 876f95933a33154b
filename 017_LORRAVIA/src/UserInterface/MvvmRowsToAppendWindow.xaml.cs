/*
 * A user control whose content is defined in its XAML; the code-behind only loads it through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace LORRAVIA.UserInterface
{
    /// <summary>
    /// Interaction logic for mvvmrowstoappendwindow.xaml
    /// </summary>    
    public partial class MvvmRowsToAppendWindow : UserControl
    {
        public MvvmRowsToAppendWindow()
        {
            InitializeComponent();
        }
    }
}
