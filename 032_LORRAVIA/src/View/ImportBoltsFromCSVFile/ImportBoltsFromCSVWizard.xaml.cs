/*
 * Hosts a multi-step import wizard in a modeless window and passes the wizard's Next, Back, Finish
 * and Cancel events to the view model supplied as DataContext. Each navigation handler turns the
 * wizard's selected page index into an ImportBoltsFromCSVWizardSteps value and asks the view model
 * whether the move may go ahead. The move is cancelled when that call or ValidateParameters fails.
 * Finish runs the import, sets a positive ModelessResult and closes the window.
 */
using DevExpress.Xpf.Controls;
using LORRAVIA.UserInterface;
using LORRAVIA.ViewModel;
using static LORRAVIA.ViewModel.ImportBoltsFromCSVWizardVM;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace LORRAVIA.View.ImportBoltsFromCSVFile
{
    /// <summary>
    /// Interaction logic for ImportBoltsFromCSVWizard.xaml
    /// </summary>
    public partial class ImportBoltsFromCSVWizard : ModelessWindow
    {

        public ImportBoltsFromCSVWizard(ImportBoltsFromCSVWizardVM vm)
        {
            InitializeComponent();
            DataContext = vm;
        }

        private void WizardNext(object sender, CancelEventArgs e)
        {
            Wizard wizard = sender as Wizard;
            if (wizard is null) return;
            // The cast assumes the wizard pages are ordered to match the
            // ImportBoltsFromCSVWizardSteps values, so reordering the pages would send the wrong
            // step to the view model.
            var currentStep = (ImportBoltsFromCSVWizardSteps)wizard.SelectedIndex;

            // Stays false when DataContext is not the expected view model, so navigation is then
            // always cancelled.
            var nextResult = false;
            if (DataContext is ImportBoltsFromCSVWizardVM vm)
            {
                nextResult = vm.Next(currentStep);
            }

            if (!ValidateParameters() || !nextResult)
            {
                // The message appears only on the second page (index 1); failures on other pages
                // cancel the move without telling the user.
                if(wizard.SelectedIndex == 1)
                    MessageBox.Show("Invalid column or row assignment:\nEnsure if assigned columns or start row is not empty and Assigned columns are not repeated for different parameter", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                e.Cancel = true;
            }
        }

        private void WizardBack(object sender, CancelEventArgs e)
        {
            Wizard wizard = sender as Wizard;
            if (wizard is null) return;
            var currentStep = (ImportBoltsFromCSVWizardSteps)wizard.SelectedIndex;

            var backResult = false;
            if (DataContext is ImportBoltsFromCSVWizardVM vm)
            {
                backResult = vm.Back(currentStep);
            }

            if (!ValidateParameters() || !backResult)
                e.Cancel = true;

        }


        private void WizardFinish(object sender, CancelEventArgs e)
        {
            if (DataContext is ImportBoltsFromCSVWizardVM vm)
            {
                // Finish does not use the sender and imports only once ValidateParameters passes;
                // with any other DataContext nothing happens and the finish is not cancelled.
                if (!ValidateParameters()) 
                    e.Cancel = true;
                else
                {
                    vm.Import();
                    this.ModelessResult = true;
                    this.Close();
                }
            }
        }

        private void WizardCancel(object sender, CancelEventArgs e)
        {
            Cancel();
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            // Moves the window by half of each size change so it stays centred on its previous
            // centre; for example, a height going from 400 to 500 gives (400 - 500) / 2 = -50,
            // moving Top up by 50.
            if (sizeInfo.HeightChanged)
                Top += (sizeInfo.PreviousSize.Height - sizeInfo.NewSize.Height) / 2;

            if (sizeInfo.WidthChanged)
                Left += (sizeInfo.PreviousSize.Width - sizeInfo.NewSize.Width) / 2;
        }
    }
}
