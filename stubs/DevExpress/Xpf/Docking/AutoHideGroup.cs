// Stand-in for DevExpress.Xpf.Docking.AutoHideGroup (outside library not served by any registry):
// a group of tool panels at one side (DockType) of the DockLayoutManager.
using System.Windows.Controls;

namespace DevExpress.Xpf.Docking
{
    public class AutoHideGroup : LayoutGroup
    {
        public AutoHideGroup()
        {
            Orientation = Orientation.Vertical;
        }

        public Dock DockType { get; set; }
    }
}
