/*
 * Code-behind for a user control whose content comes entirely from its XAML; it only calls
 * InitializeComponent and keeps no state.
 */
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Docking;
using System.Management;

namespace LORRAVIA
{
    /// <summary>
    /// Interaction logic for ThirdPartyLicensesWindow.xaml
    /// </summary>
    public partial class ThirdPartyLicensesWindow : UserControl
    {
        public ThirdPartyLicensesWindow()
        {
            InitializeComponent();
            
        }
    }
}
