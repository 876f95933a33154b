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
        /// InitializeComponent loads the XAML-defined empty Grid; removing it leaves the control
        /// without its declared content.
        /// </summary>
        public CAD3DView()
        {
            InitializeComponent();
        }
    }
}
