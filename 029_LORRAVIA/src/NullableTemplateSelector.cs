/*
 * Picks one template for a null item and another for any non-null item.
 */
using System.Windows;
using System.Windows.Controls;

namespace LORRAVIA
{
    public class NullableTemplateSelector : DataTemplateSelector
    {
        public DataTemplate NullTemplate { get; set; }


        public DataTemplate HasValueTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // When the matching template is unset, the base selector decides, so setting only one
            // of the two templates leaves the other case to default handling.
            if (item != null)
            {
                if (HasValueTemplate != null)
                {
                    return HasValueTemplate;
                }
                else
                {
                    return base.SelectTemplate(item, container);
                }
            }
            else
            {
                if (NullTemplate != null)
                {
                    return NullTemplate;
                }
                else
                {
                    return base.SelectTemplate(item, container);
                }
            }
        }
    }
}
