// Stand-in for DevExpress.Xpf.Editors.Flyout.FlyoutSettings (outside library not served by any
// registry): places a FlyoutControl on one side of its target.
namespace DevExpress.Xpf.Editors.Flyout
{
    public class FlyoutSettings : FlyoutSettingsBase
    {
        public FlyoutPlacement Placement { get; set; } = FlyoutPlacement.Bottom;

        /// <summary>The popup draws no pointer towards its target here, so this only keeps the caller's choice.</summary>
        public bool ShowIndicator { get; set; }
    }
}
