// Stand-in for DevExpress.Xpf.Bars.ToolBarControl (outside library not served by any registry):
// a WPF tool bar showing its bar items.
using System.Windows;
using System.Windows.Controls;
using DevExpress.StandIn;

namespace DevExpress.Xpf.Bars
{
    public class ToolBarControl : ToolBar
    {
        static ToolBarControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ToolBarControl), new FrameworkPropertyMetadata(typeof(ToolBar)));
        }

        /// <summary>The user may not rearrange the items here, so this only keeps the caller's choice.</summary>
        public bool AllowQuickCustomization { get; set; }

        /// <summary>The bar is not draggable here, so this only keeps the caller's choice.</summary>
        public bool ShowDragWidget { get; set; }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new BarButtonItemLinkControl();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return BarItemsControl.IsOwnContainer(item);
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            if (!BarItemsControl.Prepare(element, item))
                base.PrepareContainerForItemOverride(element, item);
        }
    }
}
