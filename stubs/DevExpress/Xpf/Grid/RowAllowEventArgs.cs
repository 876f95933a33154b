// Stand-in for DevExpress.Xpf.Grid.RowAllowEventArgs (outside library not served by any registry):
// a row about to change; a handler may forbid the change.
using System;
using System.Windows;

namespace DevExpress.Xpf.Grid
{
    public class RowAllowEventArgs : RowEventArgs
    {
        public RowAllowEventArgs(int rowHandle, object row)
            : base(rowHandle, row)
        {
        }

        public bool Allow { get; set; } = true;
    }
}
