using System.Windows.Controls;

using System.Windows;
using LORRAVIA;

namespace CADModelSpace2D
{
    /// <summary>
    /// Interaction logic for EditView.xaml
    /// </summary>
    public partial class EditView : UserControl
    {
        /// <summary>
        /// Loads the XAML layout of the edit panel.
        /// </summary>
        public EditView()
        {
            InitializeComponent();
        }

    }
}
