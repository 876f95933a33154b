/*
 * Code-behind for a UserControl that does nothing beyond loading its XAML-defined content through
 * InitializeComponent in the constructor.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.UI.Interactivity;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using LORRAVIA.UserInterface;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace LORRAVIA
{
    /// <summary>
    /// Interaction logic for SelectionGroupsEditWindow.xaml
    /// </summary>
    public partial class SelectionGroupsEditWindow : UserControl
    {
        public SelectionGroupsEditWindow()
        {
            // Named elements declared in the markup exist only after this call.
            InitializeComponent();
        }
    }
}
