// Stand-in for DevExpress.Xpf.Editors.PopupBaseEdit (outside library not served by any registry):
// the base of the editors that open a drop-down.
namespace DevExpress.Xpf.Editors
{
    public class PopupBaseEdit : ButtonEdit
    {
    }
}
