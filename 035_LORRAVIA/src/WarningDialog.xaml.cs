/*
 * Warning prompt window that binds its XAML to its own properties: the prompt text, a
 * do-not-show-again flag, and whether the prompt is a question, which defaults to true.
 */
using System.Windows;

namespace LORRAVIA
{
    /// <summary>
    /// Interaction logic for WarningDialog.xaml
    /// </summary>
    public partial class WarningDialog : ModelessWindow
    {
        public WarningDialog(Window parent, string prompt) : base(parent, allowResize: false, closeOnExit: true, autoCenter: true)
        {           
            // DataContext and the two plain properties are set before InitializeComponent so the
            // first binding pass reads them; later code assignments to PromptText or
            // DoNotShowWarningCheck raise no change notification.
            DataContext = this;
            DoNotShowWarningCheck = false;
            PromptText = prompt;
            InitializeComponent();
        }

        public string PromptText { get; set; }

        public bool DoNotShowWarningCheck { get; set; }

        public bool DialogIsAQuestion
        {
            get { return _dialogIsAQuestion; }
            set 
            {
                // Notifies through the inherited NotifyPropertyChanged only when the value
                // actually changes.
                if (_dialogIsAQuestion != value)
                {
                    _dialogIsAQuestion = value;
                    NotifyPropertyChanged("DialogIsAQuestion");
                }
            }
        }
        private bool _dialogIsAQuestion = true;
    }
}
