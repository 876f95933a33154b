// Part of the stand-in for the outside library DevExpress WPF (not served by any registry): lists
// bar items (or links to them) in a popup menu, each shown by a BarButtonItemLinkControl; the
// Prepare/IsOwnContainer helpers serve the tool bars the same way.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using DevExpress.Xpf.Bars;

namespace DevExpress.StandIn
{
    internal class BarItemsControl : ItemsControl
    {
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new BarButtonItemLinkControl();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return IsOwnContainer(item);
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            if (!Prepare(element, item))
                base.PrepareContainerForItemOverride(element, item);
        }

        public static bool IsOwnContainer(object item)
        {
            return item is UIElement;
        }

        /// <summary>Points the link control at the item (or at the item of the link); false for other elements.</summary>
        public static bool Prepare(DependencyObject element, object item)
        {
            if (!(element is BarButtonItemLinkControl control))
                return false;
            if (item is BarItemLink link)
            {
                control.Link = link;
                BindingOperations.SetBinding(control, BarButtonItemLinkControl.ItemProperty, new Binding(nameof(BarItemLink.Item)) { Source = link });
            }
            else
            {
                control.Item = item as BarItem;
            }
            return true;
        }
    }
}
