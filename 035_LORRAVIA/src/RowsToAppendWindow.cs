using System.Windows;
using System.Windows.Controls;

namespace LORRAVIA
{
    /// <summary>
    /// Interaction logic for RowsToAppendWindow.xaml
    /// </summary>
    public partial class RowsToAppendWindow : ModelessWindow
    {
        public int Number { get; set; }
        
        

        public RowsToAppendWindow(Window parent) : base(parent, resizeAble:false, hideOnClose:true, isRounded:false)
        {
            this.DataContext = this;
            InitializeComponent();
            // Setting the TextBox pushes "20" to Number through the two-way binding; Number's own
            // default is 0.
            NumberText.Text = "20"; // feels a little hacky imo, but to display change the TextBox value
        }
       
    }
}
