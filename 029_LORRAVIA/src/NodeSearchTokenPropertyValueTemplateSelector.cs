/*
 * Picks a template for a search token's property value by its runtime type: a WPF Color, any enum,
 * or a double. Other values, null included, go to the base selector.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace LORRAVIA
{
    public class NodeSearchTokenPropertyValueTemplateSelector : DataTemplateSelector
    {
        public DataTemplate ColourTemplate { get; set; }
        public DataTemplate EnumTemplate { get; set; }
        public DataTemplate DoubleTemplate { get; set; }
        
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Color is a struct, so this test matches a boxed Color value.
            if (item is Color)
            {
                return ColourTemplate;
            }
            else if (item is System.Enum)
            {
                return EnumTemplate;
            }
            else if (item is double)
            {
                return DoubleTemplate;
            }

            return base.SelectTemplate(item, container);
        }
    }
}
