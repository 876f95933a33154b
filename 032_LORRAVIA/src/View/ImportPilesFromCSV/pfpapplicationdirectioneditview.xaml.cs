/*
 * Code-behind for the PFP application direction editor. It lets the Return key commit a TextBox
 * value to its binding source immediately, instead of waiting for the binding's normal update
 * trigger, such as focus loss.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace LORRAVIA.View.ImportPilesFromCSV
{
    /// <summary>
    /// Displays a view for editing PFP Application Direction parameters
    /// </summary>
    public partial class PfpApplicationDirectionEditView : UserControl
    {
        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        public PfpApplicationDirectionEditView()
        {
            InitializeComponent();
        }

        #endregion

        #region Private Methods

        private void UpdateBindingOnEnter(object sender, KeyEventArgs e)
        {
            // Senders that are not TextBoxes are ignored.
            if (sender is not TextBox textBox)
                return;

            // Only Return commits; other keys leave the pending text unsent.
            if (e.Key == Key.Return)
            {
                var bindingExpression = BindingOperations.GetBindingExpression(textBox, TextBox.TextProperty);
                // A TextBox without a Text binding yields null, and nothing happens.
                bindingExpression?.UpdateSource();
            }
        }

        #endregion
    }
}
