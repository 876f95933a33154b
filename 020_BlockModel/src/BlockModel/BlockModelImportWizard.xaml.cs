/*
 * Hosts the block model import wizard, passing each page change and the finish to the view model
 * held as DataContext and resizing the window for the page being entered. Moving forward is
 * cancelled when parameter validation or the view model's Next rejects the current page, while
 * moving back always reaches the view model's Back.
 */
using DevExpress.Xpf.Controls;
using LORRAVIA.UserInterface;
using System.Windows;

namespace BlockModel
{
    /// <summary>
    /// Interaction logic for BlockModelImportWizard.xaml
    /// </summary>
    public partial class BlockModelImportWizard : ModelessWindow
    {
        private const int BLOCK_WIZARD_HEIGHT = 660;
        private const int BLOCK_WIZARD_WIDTH = 875;
        private const int STEP_MATERIAL_INFO = 3;

        /// <summary>
        /// The view model becomes the DataContext, which every handler below casts back to reach
        /// it.
        /// </summary>
        public BlockModelImportWizard(BlockModelImporterWizardVM vm)
        {
            InitializeComponent();

            DataContext = vm;
        }

        private void wizard_Next(object sender, System.ComponentModel.CancelEventArgs e)
        {
            var wizard = sender as Wizard;
            int current_page = wizard.SelectedIndex;

            if (!ValidateParameters() || !(DataContext as BlockModelImporterWizardVM).Next(current_page))
            {
                e.Cancel = true;
            }


            ResizeIfNeeded(wizard.SelectedIndex + 1);
        }

        private void wizard_Back(object sender, System.ComponentModel.CancelEventArgs e)
        {
            var wizard = sender as Wizard;
            int current_page = wizard.SelectedIndex;
            (DataContext as BlockModelImporterWizardVM).Back(current_page);

            ResizeIfNeeded(wizard.SelectedIndex - 1);
        }

        private void wizard_Finish(object sender, System.ComponentModel.CancelEventArgs e)
        {
            (DataContext as BlockModelImporterWizardVM).Finish();
        }

        private void ResizeIfNeeded(int step)
        {
            // Only the material info page can shrink the window, and a null material view model
            // counts as having something to report.
            if (step == STEP_MATERIAL_INFO)
            {
                // No need to resize the window bigger if there was nothing to report
                if (((DataContext as BlockModelImporterWizardVM).material_import_info_vm?.NothingToReport) ?? false)
                {
                    Width = 300;
                    Height = 200;
                    return;
                }
            }

            // Every other page, and a material page with something to report, gets the full 875 by
            // 660 size.
            if (Width != BLOCK_WIZARD_WIDTH)
            {
                Width = BLOCK_WIZARD_WIDTH;
            }

            if (Height != BLOCK_WIZARD_HEIGHT)
            {
                Height = BLOCK_WIZARD_HEIGHT;
            }
        }

    }
}
