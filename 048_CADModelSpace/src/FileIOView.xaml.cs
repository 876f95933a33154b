namespace CADModelSpace
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for FileIOView.xaml
    /// </summary>
    public partial class FileIOView : UserControl
    {
        /// <summary>
        /// Hosts file action controls; the layout has no children yet.
        /// </summary>
        public FileIOView()
        {
            this.InitializeComponent();
        }
    }
}
