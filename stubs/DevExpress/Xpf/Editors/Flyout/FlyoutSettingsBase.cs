// Stand-in for DevExpress.Xpf.Editors.Flyout.FlyoutSettingsBase (outside library not served by any
// registry): how a FlyoutControl places itself.
namespace DevExpress.Xpf.Editors.Flyout
{
    public abstract class FlyoutSettingsBase
    {
    }
}
