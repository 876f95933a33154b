using LORRAVIA.UserInterface;
using System.Windows;

namespace LORRAVIA.View.ImportStructuralElementsFromCSV
{
    /// <summary>
    /// Displays a view containing the summary of imported lines
    /// and the lines found invalid.
    /// </summary>
    public partial class RemoveInvalidLineSegmentsWindow : ModelessWindow
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public RemoveInvalidLineSegmentsWindow()
        {
            InitializeComponent();
        }

        #region Private Methods

        /// <summary>
        /// A positive result tells the caller to go ahead with removing the invalid segments.
        /// </summary>
        private void okayButtonHandler(object sender, RoutedEventArgs e)
        {
            ModelessResult = true;

            Close();
        }

        private void cancelButtonHandler(object sender, RoutedEventArgs e)
        {
            // Closes without a positive result so nothing is removed.
            Cancel();
        }

        #endregion
    }
}
