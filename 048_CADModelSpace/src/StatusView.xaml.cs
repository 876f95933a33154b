namespace CADModelSpace
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for StatusView.xaml
    /// </summary>
    public partial class StatusView : UserControl
    {
        /// <summary>
        /// The status message, active layer, selection count and coordinate entry of its
        /// StatusViewModel; Enter in the entry box and the Edit button run its commands.
        /// </summary>
        public StatusView()
        {
            this.InitializeComponent();
        }
    }
}
