/*
 * Code-behind for a modeless window that only loads its XAML layout and adds nothing beyond its
 * ModelessWindow base.
 */
using LORRAVIA.UserInterface;
using System.Windows;

namespace LORRAVIA.View.ImportBoltsFromCSVFile
{
    /// <summary>
    /// Interaction logic for RemoveInvalidBoltsWindow.xaml
    /// </summary>
    public partial class RemoveInvalidBoltsWindow : ModelessWindow
    {
        public RemoveInvalidBoltsWindow()
        {
            InitializeComponent();
        }
    }
}
