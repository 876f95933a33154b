// Stand-in for DevExpress.Xpf.Bars.Bar (outside library not served by any registry):
// a bar of a BarManager, shown as a WPF tool bar holding its items.
using System.Windows;
using System.Windows.Controls;
using DevExpress.StandIn;

namespace DevExpress.Xpf.Bars
{
    public class Bar : ToolBar
    {
        static Bar()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Bar), new FrameworkPropertyMetadata(typeof(ToolBar)));
        }

        /// <summary>The user may not rearrange the items here, so this only keeps the caller's choice.</summary>
        public bool AllowQuickCustomization { get; set; }

        public bool IsMainMenu { get; set; }

        /// <summary>Where the bar docks; the BarManager shows its bars one under the other.</summary>
        public BarDockInfo DockInfo { get; set; }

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
