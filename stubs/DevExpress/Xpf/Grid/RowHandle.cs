// Stand-in for DevExpress.Xpf.Grid.RowHandle (outside library not served by any registry):
// the handle of a row as an object.
namespace DevExpress.Xpf.Grid
{
    public class RowHandle
    {
        public RowHandle(int value)
        {
            Value = value;
        }

        public int Value { get; }
    }
}
