// Stand-in for DevExpress.Xpf.Docking.AutoHideGroup (outside library not served by any registry):
// a group of tool panels at one side (DockType) of the DockLayoutManager, shown one at a time,
// each under a tab with its caption on that side.
using System.Windows.Controls;
using System.Windows.Data;

namespace DevExpress.Xpf.Docking
{
    public class AutoHideGroup : LayoutGroup
    {
        private readonly TabControl _tabs = new TabControl();

        public AutoHideGroup()
        {
            Orientation = Orientation.Vertical;
        }

        public Dock DockType { get; set; }

        protected override void ArrangeItems()
        {
            foreach (TabItem tab in _tabs.Items)
                tab.Content = null;
            _tabs.Items.Clear();
            foreach (var item in Items)
            {
                var tab = new TabItem { Content = item };
                tab.SetBinding(HeaderedContentControl.HeaderProperty, new Binding(nameof(Caption)) { Source = item });
                _tabs.Items.Add(tab);
            }
            _tabs.TabStripPlacement = DockType;
            _tabs.SelectedIndex = Items.Count > 0 ? 0 : -1;
            Content = _tabs;
        }
    }
}
