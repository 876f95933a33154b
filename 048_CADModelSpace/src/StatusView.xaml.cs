namespace CADModelSpace
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for StatusView.xaml
    /// </summary>
    public partial class StatusView : UserControl
    {
        /// <summary>
        /// Hosts status output; the layout has no children yet.
        /// </summary>
        public StatusView()
        {
            this.InitializeComponent();
        }
    }
}
