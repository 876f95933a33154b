// Stand-in for DevExpress.Xpf.Grid.RowControl (outside library not served by any registry):
// the element that shows one row; its DataContext is the row's data object.
using System.Windows;
using System.Windows.Controls;

namespace DevExpress.Xpf.Grid
{
    public class RowControl : DataGridRow
    {
        static RowControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RowControl), new FrameworkPropertyMetadata(typeof(DataGridRow)));
        }
    }
}
