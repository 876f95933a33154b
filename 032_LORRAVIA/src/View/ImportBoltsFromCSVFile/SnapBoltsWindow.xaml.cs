/*
 * Code-behind for a modeless window that only loads its XAML layout, adding no behaviour of its
 * own.
 */
using LORRAVIA.UserInterface;
using System.Windows;

namespace LORRAVIA.View.ImportBoltsFromCSVFile
{
    /// <summary>
    /// Interaction logic for SnapBoltsWindow.xaml
    /// </summary>
    public partial class SnapBoltsWindow : ModelessWindow
    {
        public SnapBoltsWindow()
        {
            InitializeComponent();
        }
    }
}
