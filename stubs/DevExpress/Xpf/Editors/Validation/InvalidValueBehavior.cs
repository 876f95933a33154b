// Stand-in for DevExpress.Xpf.Editors.Validation.InvalidValueBehavior (outside library not served
// by any registry): whether an editor holding an invalid value lets focus leave.
namespace DevExpress.Xpf.Editors.Validation
{
    public enum InvalidValueBehavior
    {
        WaitForValidValue,
        AllowLeaveEditor
    }
}
