using System.Windows.Controls;

namespace TDModelSpace3D
{
    /// <summary>
    /// Interaction logic for TD3DView.xaml
    /// </summary>
    public partial class TD3DView : UserControl
    {
        /// <summary>
        /// Empty placeholder view with no bindings or logic of its own.
        /// </summary>
        public TD3DView()
        {
            InitializeComponent();
        }
    }
}
