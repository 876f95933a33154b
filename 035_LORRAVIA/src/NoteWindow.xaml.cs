/*
 * A dialog that shows a prompt under a given title. Its DataContext is the window itself, so the
 * XAML can bind PromptText.
 */
using System.Windows;


namespace LORRAVIA
{
    /// <summary>
    /// Interaction logic for NoteWindow.xaml
    /// </summary>
    public partial class NoteWindow
    {
        public string PromptText { get; set; }
        public NoteWindow(Window parent, string prompt, string title) : base(parent)
        {
            this.DataContext = this;
            // PromptText raises no change notification, so assigning it later does not update an
            // existing binding.
            this.PromptText = prompt;
            this.Title = title;
            this.InitializeComponent();
        }
    }
}
