// Stand-in for DevExpress.Xpf.Grid.CustomColumnDisplayTextEventArgs (outside library not served by any registry):
// a cell about to be shown; a handler may replace its DisplayText.
using System;
using System.Windows;

namespace DevExpress.Xpf.Grid
{
    public class CustomColumnDisplayTextEventArgs : EventArgs
    {
        public CustomColumnDisplayTextEventArgs(ColumnBase column, int rowHandle, object value, string displayText)
        {
            Column = column;
            RowHandle = rowHandle;
            Value = value;
            DisplayText = displayText;
        }

        public ColumnBase Column { get; }

        public int RowHandle { get; }

        public object Value { get; }

        public string DisplayText { get; set; }
    }
}
