/*
 * Code-behind for the voxelization view; it only loads the XAML layout.
 */
using System.Windows.Controls;

namespace BlockModeler.View
{
    public partial class VoxelizeModelUserControl : UserControl
    {
        public VoxelizeModelUserControl()
        {
            InitializeComponent();
        }
    }
}
