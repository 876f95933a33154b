// Stand-in for DevExpress.Xpf.Docking.DocumentGroup (outside library not served by any registry):
// the group that holds the document panels.
namespace DevExpress.Xpf.Docking
{
    public class DocumentGroup : LayoutGroup
    {
    }
}
