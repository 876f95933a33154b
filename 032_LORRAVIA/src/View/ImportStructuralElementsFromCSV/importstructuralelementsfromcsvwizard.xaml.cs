/*
 * Hosts a DevExpress wizard for importing structural elements from CSV, with the view model as
 * DataContext. Next and Back pass the index of the page being left to the view model and cancel
 * navigation when it reports failure. Next also cancels when ValidateParameters fails. Finish
 * validates, runs Import, sets ModelessResult to true and closes, while Cancel delegates to the
 * window's cancel. The window also shifts itself as it resizes so its centre stays in place.
 */
using LORRAVIA.ImportStructuralElementsFromCSV;
using LORRAVIA.UserInterface;
using System.Windows;

namespace LORRAVIA.View.ImportStructuralElementsFromCSV
{
    /// <summary>
    /// Procedure to import a structure from a CSV file.
    /// </summary>
    public partial class ImportStructuralElementsFromCSVWizard : ModelessWindow
    {
        #region Constructor

        /// <summary>
        /// Constructor for start and wrap-up of the procedure.
        /// </summary>
        /// <param name="vm">Context and Logic.</param>
        public ImportStructuralElementsFromCSVWizard(ImportStructuralElementsFromCSVWizardVM vm)
        {
            InitializeComponent();

            // Handlers re-read the view model from DataContext. If another object is set, Next and
            // Back always cancel and Finish does nothing.
            DataContext = vm;
        }

        #endregion

        #region Private Methods

        private void WizardNext(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (sender is DevExpress.Xpf.Controls.Wizard wizard)
            {
                // SelectedIndex is still the page being left, because navigation has not happened
                // yet.
                int currentPageIndex = wizard.SelectedIndex;

                bool success = false;
                if(DataContext is ImportStructuralElementsFromCSVWizardVM vm)
                {
                    // vm.Next runs before ValidateParameters, so the view model step happens even
                    // when validation then fails.
                    success = vm.Next(currentPageIndex);
                }

                if (!ValidateParameters() || !success)
                {
                    // Only page index 1 shows this message; failures on other pages cancel
                    // silently.
                    if (currentPageIndex == 1)
                        MessageBox.Show("Invalid column or row assignment:\nEnsure assigned columns or start row is not empty and Assigned columns are not repeated for different parameter.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    // Cancelling the event keeps the wizard on the current page.
                    e.Cancel = true;
                    return;
                }
            }
        }

        private void WizardBack(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (sender is DevExpress.Xpf.Controls.Wizard wizard)
            {
                int currentPageIndex = wizard.SelectedIndex;

                bool success = false;
                if (DataContext is ImportStructuralElementsFromCSVWizardVM vm)
                {
                    // Going back skips ValidateParameters and depends only on the view model.
                    success = vm.Back(currentPageIndex);
                }

                if (!success)
                {
                    e.Cancel = true;
                    return;
                }
            }
        }

        private void WizardFinish(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (DataContext is not ImportStructuralElementsFromCSVWizardVM vm)
                return;

            // Import runs only when validation passes; otherwise the wizard stays open.
            if (!ValidateParameters())
            {
                e.Cancel = true;
                return;
            }

            vm.Import();

            // ModelessResult is set before Close so callers can tell a finished import from a
            // cancel.
            ModelessResult = true;
            Close();
        }

        private void WizardCancel(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Cancel();
        }        

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            // Half the size change is added to the position. For example, a height drop from 600
            // to 500 raises Top by 50, keeping the vertical centre fixed.
            if (sizeInfo.HeightChanged)
                Top += (sizeInfo.PreviousSize.Height - sizeInfo.NewSize.Height) / 2;
            if (sizeInfo.WidthChanged)
                Left += (sizeInfo.PreviousSize.Width - sizeInfo.NewSize.Width) / 2;
        }

        #endregion
    }
}
