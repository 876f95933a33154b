// Stand-in for DevExpress.Xpf.Grid.GridViewBase (outside library not served by any registry):
// the base of the views of a GridControl.
namespace DevExpress.Xpf.Grid
{
    public abstract class GridViewBase : DataViewBase
    {
        public GridControl Grid
        {
            get { return DataControl as GridControl; }
        }
    }
}
