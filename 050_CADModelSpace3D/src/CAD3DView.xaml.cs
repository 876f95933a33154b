using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;
using Point = System.Windows.Point;

namespace CADModelSpace3D
{
    /// <summary>
    /// Interaction logic for CAD3DView.xaml
    /// </summary>
    public partial class CAD3DView : UserControl
    {
        /// <summary>
        /// InitializeComponent loads the XAML: the CAD3DControl in a WindowsFormsHost, whose finished
        /// and cancelled work units go to the CAD3DViewModel's commands.
        /// </summary>
        public CAD3DView()
        {
            InitializeComponent();
        }
    }
}
