// Stand-in for DevExpress.Xpf.Grid.AutoGenerateColumnsMode (outside library not served by any
// registry): whether columns are made from the fields of the rows.
namespace DevExpress.Xpf.Grid
{
    public enum AutoGenerateColumnsMode
    {
        None,
        AddNew,
        KeepOld,
        RemoveOld
    }
}
