using System.Windows;
using System.Windows.Controls;

namespace OperationFrameworkWPFEyeshot.View
{
    /// <summary>
    /// Interaction logic for EntityView.xaml
    /// </summary>
    public partial class EntityView : UserControl
    {
        /// <summary>
        /// Default constructor used by XAML.
        /// </summary>
        public EntityView()
        {
            InitializeComponent();
        }
    }
}
