/*
 * A modeless window that is its own data context, set before its XAML loads so bindings to Number
 * resolve, with the number box prefilled to 20.
 */
using LORRAVIA.UserInterface;
using System.Windows.Controls;

namespace LORRAVIA.UserInterface
{
    public partial class RowsToAppendWindow : ModelessWindow
    {
        public int Number { get; set; }

        public RowsToAppendWindow(System.Windows.Window parent) : base(parent)
        {
            DataContext = this;
            InitializeComponent();
            NumberText.Text = "20";
        }
    }
}
