// Stand-in for DevExpress.Xpf.Editors.Flyout.FlyInSettings (outside library not served by any
// registry): shows a FlyoutControl over its target.
namespace DevExpress.Xpf.Editors.Flyout
{
    public class FlyInSettings : FlyoutSettingsBase
    {
    }
}
