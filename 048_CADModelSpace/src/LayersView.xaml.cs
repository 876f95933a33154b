namespace CADModelSpace
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for LayersView.xaml
    /// </summary>
    public partial class LayersView : UserControl
    {
        /// <summary>
        /// Tree of layers; the grid builds the hierarchy from ID and ParentID.
        /// </summary>
        public LayersView()
        {
            this.InitializeComponent();
        }
    }
}
