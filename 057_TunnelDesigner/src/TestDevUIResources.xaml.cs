using System.Windows;

namespace TunnelDesigner
{
    /// <summary>
    /// The templates the designer shows for support, load and test collections and sequences,
    /// as tab contents and as rows of the design tree.
    /// </summary>
    public partial class TestDevUIResources : ResourceDictionary
    {
        public TestDevUIResources()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Adds a blank support of the type and application chosen on the collection's tab.
        /// </summary>
        private void AddSupportClick(object sender, RoutedEventArgs e)
        {
            ((sender as FrameworkElement)?.DataContext as BCSCollectionViewModel)?.RunAddNewMod();
        }

        /// <summary>
        /// Starts picking where the support goes in the 2D view; the view hands the pick to the
        /// selected support sequence.
        /// </summary>
        private void ApplySupportClick(object sender, RoutedEventArgs e)
        {
            ((sender as FrameworkElement)?.DataContext as BCSSequenceViewModel)?.AddBCSupportEvent(sender);
        }
    }
}
