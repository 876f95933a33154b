// Stand-in for DevExpress.Xpf.Editors.Flyout.FlyoutPlacement (outside library not served by any
// registry): the side of its target a FlyoutControl shows on.
namespace DevExpress.Xpf.Editors.Flyout
{
    public enum FlyoutPlacement
    {
        Left,
        Top,
        Right,
        Bottom
    }
}
