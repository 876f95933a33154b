// Stand-in for DevExpress.Xpf.Grid.GridMenuEventArgs (outside library not served by any registry):
// a grid menu about to open; setting Handled keeps it closed.
using System;

namespace DevExpress.Xpf.Grid
{
    public class GridMenuEventArgs : EventArgs
    {
        internal GridMenuEventArgs(GridMenuType menuType, GridMenuInfo menuInfo)
        {
            MenuType = menuType;
            MenuInfo = menuInfo;
        }

        public GridMenuType MenuType { get; }

        public GridMenuInfo MenuInfo { get; }

        public bool Handled { get; set; }
    }
}
