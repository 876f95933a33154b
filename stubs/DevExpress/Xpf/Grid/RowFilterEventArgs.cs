// Stand-in for DevExpress.Xpf.Grid.RowFilterEventArgs (outside library not served by any registry):
// a row of the data source; a handler may hide it (Visible) and set Handled.
using System;
using System.Windows;

namespace DevExpress.Xpf.Grid
{
    public class RowFilterEventArgs : EventArgs
    {
        public RowFilterEventArgs(int listSourceRowIndex, bool visible)
        {
            ListSourceRowIndex = listSourceRowIndex;
            Visible = visible;
        }

        public int ListSourceRowIndex { get; }

        public bool Visible { get; set; }

        public bool Handled { get; set; }
    }
}
