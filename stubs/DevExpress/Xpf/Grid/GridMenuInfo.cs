// Stand-in for DevExpress.Xpf.Grid.GridMenuInfo (outside library not served by any registry):
// what a grid menu is opened on.
namespace DevExpress.Xpf.Grid
{
    public class GridMenuInfo
    {
        internal GridMenuInfo(ColumnBase column)
        {
            Column = column;
        }

        public ColumnBase Column { get; }
    }
}
