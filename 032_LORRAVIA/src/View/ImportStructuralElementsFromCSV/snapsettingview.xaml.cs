using System.Windows.Controls;

namespace LORRAVIA.View.ImportStructuralElementsFromCSV
{
    /// <summary>
    /// View for configuring snap settings.
    /// </summary>
    public partial class SnapSettingView : UserControl
    {
        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        public SnapSettingView()
        {
            // Loads the snap settings layout, which is driven by bindings.
            InitializeComponent();
        }

        #endregion
    }
}
