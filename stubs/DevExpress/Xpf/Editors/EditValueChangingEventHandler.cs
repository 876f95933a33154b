// Stand-in for DevExpress.Xpf.Editors.EditValueChangingEventHandler (outside library not served by
// any registry).
namespace DevExpress.Xpf.Editors
{
    public delegate void EditValueChangingEventHandler(object sender, EditValueChangingEventArgs e);
}
