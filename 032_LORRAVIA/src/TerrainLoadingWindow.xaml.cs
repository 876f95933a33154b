/*
 * A modeless window that adds no behaviour of its own; its constructor only builds the layout
 * defined in its XAML.
 */
using LORRAVIA.UserInterface;
using System.Windows.Controls;

namespace LORRAVIA
{
    /// <summary>
    /// Interaction logic for TerrainLoadingWindow.xaml
    /// </summary>
    public partial class TerrainLoadingWindow : ModelessWindow
    {
        public TerrainLoadingWindow()
        {
            InitializeComponent();
        }
    }
}
