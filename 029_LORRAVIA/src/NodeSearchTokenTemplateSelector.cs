/*
 * Returns one template for each kind of node search token view model, including a dummy item that
 * stands for the add button; unknown items fall back to the base selector.
 */
using System.Windows;
using System.Windows.Controls;

namespace LORRAVIA
{
    public class NodeSearchTokenTemplateSelector : DataTemplateSelector
    {
        public DataTemplate PropertySearchTokenTemplate { get; set; }
        public DataTemplate StagedPropertySearchTokenTemplate { get; set; }
        public DataTemplate KeywordSearchTokenTemplate { get; set; }
        public DataTemplate AddButtonDummySearchTokenTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // The staged token is tested before the plain property token; if the staged type
            // derives from it, reversing the order would give staged tokens the plain template.
            if (item is NodeStagedPropertySearchTokenViewModel)
            {
                return StagedPropertySearchTokenTemplate;
            }
            else if (item is NodePropertySearchTokenViewModel)
            {
                return PropertySearchTokenTemplate;
            }
            else if (item is NodeKeywordSearchTokenViewModel)
            {
                return KeywordSearchTokenTemplate;
            }
            else if (item is NodeAddButtonDummySearchTokenViewModel)
            {
                return AddButtonDummySearchTokenTemplate;
            }

            return base.SelectTemplate(item, container);
        }
    }
}
