/*
 * A modeless child window for editing a name: it binds to itself and takes CurrentName from the
 * constructor before its XAML components are initialized.
 */
using LORRAVIA.UserInterface;

using System.Windows;

using WPF = System.Windows.Controls;


namespace LORRAVIA
{
    /// <summary>
    /// Interaction logic for EditNameWindow.xaml
    /// </summary>
    public partial class EditNameWindow : ModelessWindow
    {
        public string CurrentName { get; set; }
        public EditNameWindow(Window parent, string current_name) : base(parent, true)
        {
            this.DataContext = this;
            CurrentName = current_name;

            InitializeComponent();
        }
    }
}
