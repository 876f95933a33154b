namespace CADModelSpace
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for DisplayView.xaml
    /// </summary>
    public partial class DisplayView : UserControl
    {
        /// <summary>
        /// Holds the lighting toggle, which starts off.
        /// </summary>
        public DisplayView()
        {
            this.InitializeComponent();
        }
    }
}
