using System.Windows.Controls;

namespace BlockModel
{
    /// <summary>
    /// Interaction logic for BlockModelParameterSelectionUserControl.xaml
    /// </summary>
    public partial class BlockModelParameterSelectionUserControl : UserControl
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public BlockModelParameterSelectionUserControl()
        {
            // Builds the control from its XAML. This class defines no other behaviour of its own.
            InitializeComponent();
        }
    }
}
