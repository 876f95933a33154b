/*
 * A modeless window showing a prompt under a given title. PromptText is set before
 * InitializeComponent, so bindings against this DataContext read it on load.
 */
using System.Windows;
using System.Windows.Controls;

namespace LORRAVIA.UserInterface
{
    /// <summary>
    /// Interaction logic for notewindow.xaml
    /// </summary>
    public partial class NoteWindow : ModelessWindow
    {
        public string PromptText { get; set; }

        public NoteWindow(Window parent, string prompt, string title)
            : base(parent)
        {
            DataContext = this;
            PromptText = prompt;
            this.Title = title;
            InitializeComponent();           
        }
    }
}
