// Stand-in for DevExpress.Xpf.Bars.PopupMenuManager (outside library not served by any registry):
// keeps the open popup menus so they can all be closed at once.
using System.Collections.Generic;
using System.Linq;

namespace DevExpress.Xpf.Bars
{
    public static class PopupMenuManager
    {
        private static readonly List<PopupMenu> OpenMenus = new List<PopupMenu>();

        public static void CloseAllPopups()
        {
            foreach (var menu in OpenMenus.ToList())
                menu.IsOpen = false;
        }

        internal static void Opened(PopupMenu menu)
        {
            OpenMenus.Add(menu);
        }

        internal static void Closed(PopupMenu menu)
        {
            OpenMenus.Remove(menu);
        }
    }
}
