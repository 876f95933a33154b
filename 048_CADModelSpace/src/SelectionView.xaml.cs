namespace CADModelSpace
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for SelectionView.xaml
    /// </summary>
    public partial class SelectionView : UserControl
    {
        /// <summary>
        /// The selection and highlight toggles, the kinds of geometry picked and the selection commands
        /// of its SelectionViewModel.
        /// </summary>
        public SelectionView()
        {
            this.InitializeComponent();
        }
    }
}
