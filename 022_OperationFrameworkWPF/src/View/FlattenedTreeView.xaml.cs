namespace OperationFrameworkWPF.View
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for FlattenedTreeView.xaml.
    /// </summary>
    public partial class FlattenedTreeView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FlattenedTreeView"/> class.
        /// </summary>
        public FlattenedTreeView() => this.InitializeComponent();
    }
}
