/*
 * Gives every entity schedule column header view model the one stage header template and leaves
 * any other item to the base selector.
 */
using System.Windows;
using System.Windows.Controls;

namespace LORRAVIA
{
    public class EntityScheduleStageHeaderTemplateSelector : DataTemplateSelector
    {
        public DataTemplate StageHeaderTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is EntityScheduleColumnHeaderViewModel)
            {
                return StageHeaderTemplate;
            }

            return base.SelectTemplate(item, container);
        }
    }
}
