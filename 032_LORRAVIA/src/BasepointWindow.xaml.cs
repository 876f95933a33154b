/*
 * Dialog that binds its controls to a wizard parameters object supplied by the caller and stored
 * before the XAML loads.
 */
using LORRAVIA.UserInterface;
using System.Windows;

namespace LORRAVIA
{
    public partial class BasepointWindow : ModelessWindow
    {

        public BCApplicationWizardParameters params_ { get; set; }

        public BasepointWindow(Window parent, BCApplicationWizardParameters p) : base(parent)
        {
            params_ = p;
            DataContext = this;
            InitializeComponent();
        }
    }
}
