/*
 * Hosts a sensor-data import wizard whose page navigation is handed to the
 * ImportSensorDataViewModel set as DataContext; the view model decides whether each step may go
 * ahead.
 */
using LORRAVIA.UserInterface;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Controls;
using DevExpress.Xpf.Core;

namespace LORRAVIA
{
    public partial class ImportSensorDataWizard : ModelessWindow
    {
        public ImportSensorDataWizard(ImportSensorDataViewModel vm)
        {
            InitializeComponent();
            this.DataContext = vm;
        }

        void wizard_Next(object sender, CancelEventArgs e)
        {
            int selectedIndex = ((Wizard)sender).SelectedIndex;
            // ValidateParameters runs first and, if it fails, Next is not called; either failure
            // cancels the move and keeps the current page.
            if (!ValidateParameters() || !(this.DataContext as ImportSensorDataViewModel).Next(selectedIndex))
            {
                e.Cancel = true;
            }
        }

        void wizard_Back(object sender, CancelEventArgs e)
        {
            int selectedIndex = ((Wizard)sender).SelectedIndex;
            (this.DataContext as ImportSensorDataViewModel).Back(selectedIndex);
        }

        void wizard_Finish(object sender, CancelEventArgs e)
        {
            // A false result cancels finishing and keeps the wizard open; ModelessResult is set
            // true only on success.
            if (!(this.DataContext as ImportSensorDataViewModel).Finish(false))
            {
                e.Cancel = true;
                return;
            }

            this.ModelessResult = true;
        }
    }
}
