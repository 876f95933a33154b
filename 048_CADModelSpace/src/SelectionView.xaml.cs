namespace CADModelSpace
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for SelectionView.xaml
    /// </summary>
    public partial class SelectionView : UserControl
    {
        /// <summary>
        /// Two toggles: selection starts on and highlight starts off.
        /// </summary>
        public SelectionView()
        {
            this.InitializeComponent();
        }
    }
}
