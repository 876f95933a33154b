using System.Windows.Controls;

namespace TDModelSpace3D
{
    /// <summary>
    /// Interaction logic for TD3DView.xaml
    /// </summary>
    public partial class TD3DView : UserControl
    {
        /// <summary>
        /// The view of the TD3DViewModel in the model group: the CAD3DView of its CAD3DControl.
        /// </summary>
        public TD3DView()
        {
            InitializeComponent();
        }
    }
}
