using System.Windows.Controls;

namespace LORRAVIA
{
    /// <summary>
    /// Interaction logic for LegendLitePanelView.xaml
    /// </summary>
    public partial class LegendLitePanelView : UserControl
    {
        public LegendLitePanelView()
        {
            // Loads the XAML layout; there is no other logic.
            InitializeComponent();
        }
    }
}
