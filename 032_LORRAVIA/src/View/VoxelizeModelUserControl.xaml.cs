/*
 * Code-behind for the voxelize model view; it only loads the layout defined in XAML through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
namespace LORRAVIA.View
{
    /// <summary>
    /// Interaction logic for VoxelizeModelUserControl.xaml
    /// </summary>
    public partial class VoxelizeModelUserControl : UserControl
    {
        public VoxelizeModelUserControl()
        {
            InitializeComponent();
        }
    }
}
