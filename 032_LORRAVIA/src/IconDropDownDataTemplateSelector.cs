/*
 * Chooses a WPF data template for a borehole icon from its IconType. It looks up a resource whose
 * key is the type name followed by "IconTemplate", searching from the container element, and
 * returns it for the dropdown to render the item.
 */
using LORRAVIA;
using System;
using System.Windows;
using System.Windows.Controls;

namespace LORRAVIA
{
    public class IconDropDownDataTemplateSelector : DataTemplateSelector
    {
        public IconDropDownDataTemplateSelector()
        {
        }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Precondition: item must be a BoreholeIcon and container a FrameworkElement;
            // otherwise the as casts give null, and both values are dereferenced below.
            BoreholeIcon icon = item as BoreholeIcon;
            FrameworkElement element = container as FrameworkElement;
            switch (icon.Type)
            {
                case (BoreholeIcon.IconType.VCross):
                    // FindResource searches upward from the container through the application
                    // resources and throws if the key is absent, so each template named here must
                    // be defined.
                    return element.FindResource("VCrossIconTemplate") as DataTemplate;
                case (BoreholeIcon.IconType.DCross):
                    return element.FindResource("DCrossIconTemplate") as DataTemplate;
                case (BoreholeIcon.IconType.Dot):
                    return element.FindResource("DotIconTemplate") as DataTemplate;
                case (BoreholeIcon.IconType.Square):
                    return element.FindResource("SquareIconTemplate") as DataTemplate;
                case (BoreholeIcon.IconType.TUp):
                    return element.FindResource("TUpIconTemplate") as DataTemplate;
                case (BoreholeIcon.IconType.TDown):
                    return element.FindResource("TDownIconTemplate") as DataTemplate;
                case (BoreholeIcon.IconType.Rhomb):
                    return element.FindResource("RhombIconTemplate") as DataTemplate;
                case (BoreholeIcon.IconType.Circle):
                    return element.FindResource("CircleIconTemplate") as DataTemplate;
                case (BoreholeIcon.IconType.Target):
                    return element.FindResource("TargetIconTemplate") as DataTemplate;
                // An IconType with no case here gets null, so this selector picks no template for
                // it.
                default:
                    return null;
            }
        }
    }
}
