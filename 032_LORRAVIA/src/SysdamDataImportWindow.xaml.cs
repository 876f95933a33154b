/*
 * Backs a WPF user control whose layout comes from its XAML; the constructor only loads that
 * markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace LORRAVIA
{
    /// <summary>
    /// Interaction logic for SysdamDataImportWindow.xaml
    /// </summary>
    public partial class SysdamDataImportWindow : UserControl
    {
        public SysdamDataImportWindow()
        {
            InitializeComponent();
        }
    }
}
