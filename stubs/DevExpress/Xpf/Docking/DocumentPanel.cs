// Stand-in for DevExpress.Xpf.Docking.DocumentPanel (outside library not served by any registry):
// a panel showing a document.
namespace DevExpress.Xpf.Docking
{
    public class DocumentPanel : LayoutPanel
    {
    }
}
