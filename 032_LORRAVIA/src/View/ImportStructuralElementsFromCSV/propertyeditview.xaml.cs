using System.Windows.Controls;

namespace LORRAVIA.View.ImportStructuralElementsFromCSV
{
    /// <summary>
    /// View for displaying and editing a list of properties
    /// </summary>
    public partial class PropertyEditView : UserControl
    {
        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        public PropertyEditView()
        {
            // Loads the property editing layout; the data comes from bindings.
            InitializeComponent();
        }

        #endregion
    }
}
