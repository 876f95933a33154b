namespace CADModelSpace
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for DisplayView.xaml
    /// </summary>
    public partial class DisplayView : UserControl
    {
        /// <summary>
        /// The lighting toggle and the show, turbo, pan and rotate options of its DisplayViewModel.
        /// </summary>
        public DisplayView()
        {
            this.InitializeComponent();
        }
    }
}
