/*
 * A WPF user control that only loads its XAML-defined content.
 */
using System.Windows.Controls;

namespace LORRAVIA
{
    public partial class FaceSelectFilterUserControl : UserControl
    {
        public FaceSelectFilterUserControl()
        {
            InitializeComponent();
        }
    }
}
