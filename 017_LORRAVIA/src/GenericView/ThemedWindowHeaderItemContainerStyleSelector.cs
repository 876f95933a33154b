/*
 * Picks the style for a header item control by looking up the item's ResourceKey in the
 * container's resources. It falls back to the base StyleSelector when the item or container is of
 * another type, when the key is null, or when the lookup finds no Style.
 */
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Core;
using LORRAVIA.GenericViewModel;

namespace LORRAVIA.GenericView
{
    public class ThemedWindowHeaderItemContainerStyleSelector : StyleSelector
    {
        public override Style SelectStyle(object item, DependencyObject container)
        {
            return SelectStyle(item as BaseHeaderItemModel, container as HeaderItemControl) ??
                   base.SelectStyle(item, container);
        }

        protected Style SelectStyle(BaseHeaderItemModel item, HeaderItemControl container)
        {
            if (item == null || container == null || item.ResourceKey == null)
            {
                return null;
            }

            return container.TryFindResource(item.ResourceKey) as Style;
        }
    }
}
