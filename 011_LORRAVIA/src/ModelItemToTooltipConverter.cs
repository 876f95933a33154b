/*
 * Turns a model tree item into a tooltip element for WPF binding: a property item gets a data tip
 * from its property and that property's staged project, and a node item gets one from its view
 * model and the view model's stage context project. Any other item yields null, and converting
 * back is not supported.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows;

namespace LORRAVIA
{
    public class ModelItemToTooltipConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            FrameworkElement element = null;

            // A value that is not a model tree item makes this cast throw; a null value passes and
            // returns null.
            ModelTreeItem model = (ModelTreeItem)value;

            if (model is PropertyModelTreeItem)
            {
                element = LORRAVIAPropertyGenerator.GetDataTipFromProperty((model as PropertyModelTreeItem).Prop as IRFCProperty, (model as PropertyModelTreeItem).Prop.StagedProject, (model as PropertyModelTreeItem).Name, new LORRAVIA2DPropertyGeneratorContext(), false);
            }
            else if (model is NodeModelTreeItem)
            {
                LORRAVIAViewModel itemViewModel = (model as NodeModelTreeItem).ViewModel;
                element = LORRAVIAPropertyGenerator.GetDataTipFromProperty(itemViewModel, itemViewModel.StageContext?.StagedProject, (model as NodeModelTreeItem).Name, new LORRAVIA2DPropertyGeneratorContext(), false);
            }
            return element;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
