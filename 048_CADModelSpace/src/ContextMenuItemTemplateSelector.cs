/*
 * ContextMenuItem objects get ContextMenuItemTemplate; every other item, such as the separators
 * ContextMenuViewModel adds, gets ItemSeparatorTemplate.
 */
using System.Windows;
using System.Windows.Controls;

namespace CADModelSpace
{
    public class ContextMenuItemTemplateSelector : DataTemplateSelector
    {
        public DataTemplate ContextMenuItemTemplate { get; set; }
        public DataTemplate ItemSeparatorTemplate { get; set; }

        public override DataTemplate SelectTemplate( object item, DependencyObject container )
        {
            if( item is ContextMenuItem )
            {
                return ContextMenuItemTemplate;
            }
            return ItemSeparatorTemplate;
        }
    }
}
