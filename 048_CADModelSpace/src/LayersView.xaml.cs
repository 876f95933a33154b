namespace CADModelSpace
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for LayersView.xaml
    /// </summary>
    public partial class LayersView : UserControl
    {
        /// <summary>
        /// Tree of layers; each layer's Items are its child rows.
        /// </summary>
        public LayersView()
        {
            this.InitializeComponent();
        }
    }
}
