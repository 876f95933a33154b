namespace CADModelSpace
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for FileIOView.xaml
    /// </summary>
    public partial class FileIOView : UserControl
    {
        /// <summary>
        /// The open, save, import and export buttons of its FileIOViewModel, each handing its window to
        /// the command as the owner of the file dialog.
        /// </summary>
        public FileIOView()
        {
            this.InitializeComponent();
        }
    }
}
