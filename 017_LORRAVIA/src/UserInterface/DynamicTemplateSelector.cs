/*
 * Picks a DataTemplate by the runtime type of a data item. A list of type-to-template pairs is
 * attached to the container through the Templates attached property. SelectTemplate walks that
 * list in order and returns the template of the first pair whose type matches the item, counting
 * base types and interfaces. If nothing matches, it falls back to the base selector.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace LORRAVIA.UserInterface
{
    public class DynamicTemplateSelector : DataTemplateSelector
    {
        public static readonly DependencyProperty TemplatesProperty =
            DependencyProperty.RegisterAttached
            (
                "Templates", typeof(DynamicTemplateCollection), typeof(DependencyObject)
            );

        public static void SetTemplates(UIElement element, DynamicTemplateCollection value)
        {
            element.SetValue(TemplatesProperty, value);
        }

        public static DynamicTemplateCollection GetTemplates(UIElement element)
        {
            return (DynamicTemplateCollection)element.GetValue(TemplatesProperty);
        }

        public override System.Windows.DataTemplate SelectTemplate(object item, System.Windows.DependencyObject container)
        {
            // Order matters: an entry for a base type listed before one for a derived type is
            // returned for both, because IsInstanceOfType also accepts subclasses.
            foreach (DynamicTemplate dt in container.GetValue(TemplatesProperty) as DynamicTemplateCollection)
            {
                if (dt.Value.IsInstanceOfType(item))
                    return dt.DataTemplate;
            }
            // Reached only when no entry's type matches the item.
            return base.SelectTemplate(item, container);
        }
    }

    public class DynamicTemplateCollection : List<DynamicTemplate>
    {
        //Add only simple template list support according to Type, Need other implementation for complex validation
        //Ex. Dependency Property
    }

    public class DynamicTemplate : DependencyObject
    {
        public static readonly DependencyProperty ValueProperty
            = DependencyProperty.Register("Value", typeof(Type), typeof(DynamicTemplate));

        public Type Value
        {
            get { return (Type)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public static readonly DependencyProperty DataTemplateProperty
            = DependencyProperty.Register("DataTemplate", typeof(DataTemplate),
            typeof(DynamicTemplate));

        public DataTemplate DataTemplate
        {
            get { return (DataTemplate)GetValue(DataTemplateProperty); }
            set { SetValue(DataTemplateProperty, value); }
        }
    }
}
