// Stand-in for DevExpress.Xpf.Grid.TreeList.TreeListNodeFilterEventHandler (outside library not
// served by any registry).
namespace DevExpress.Xpf.Grid.TreeList
{
    public delegate void TreeListNodeFilterEventHandler(object sender, TreeListNodeFilterEventArgs e);
}
