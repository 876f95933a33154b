/*
 * Chooses the data grid template for an AssignPropertyStagingVM according to its import option
 * type. Any other item, or an unlisted option, gets DefaultTemplate. The four templates are
 * settable properties so they can be assigned from XAML.
 */
using LORRAVIA.ViewModel.ImportBoltsFromCSVFile;
using static LORRAVIA.ViewModel.ImportBoltsFromCSVWizardVM;
using System.Windows;
using System.Windows.Controls;

namespace LORRAVIA.View.ImportBoltsFromCSVFile
{
    public class ImportedBoltDataGridTemplateSelector : DataTemplateSelector
    {
        public DataTemplate DefaultTemplate { get; set; }
        public DataTemplate DataGridTemplateA { get; set; }
        public DataTemplate DataGridTemplateB { get; set; }
        public DataTemplate DataGridTemplateC { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is AssignPropertyStagingVM assignPropertyStagingVM)
            {
                // Template A is for start and end points, B for start with trend, plunge and
                // length, and C for start with vector and length.
                switch (assignPropertyStagingVM.ImportOptionType)
                {
                    case CSVImportOptionType.START_END_POINT:
                        return DataGridTemplateA;
                    case CSVImportOptionType.START_TREND_PLUNGE_LENGTH:
                        return DataGridTemplateB;
                    case CSVImportOptionType.START_VECTOR_LENGTH:
                        return DataGridTemplateC;
                    default:
                        return DefaultTemplate;
                }

            }
            else
            {
                return DefaultTemplate;
            }

        }
    }
}
