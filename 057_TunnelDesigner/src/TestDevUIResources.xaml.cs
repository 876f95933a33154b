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
    }
}
