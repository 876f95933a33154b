// Stand-in for DevExpress.Xpf.Editors.EditValueChangedEventHandler (outside library not served by
// any registry).
namespace DevExpress.Xpf.Editors
{
    public delegate void EditValueChangedEventHandler(object sender, EditValueChangedEventArgs e);
}
