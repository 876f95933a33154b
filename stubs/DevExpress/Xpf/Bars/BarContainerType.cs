// Stand-in for DevExpress.Xpf.Bars.BarContainerType (outside library not served by any registry):
// the sides bars dock to.
namespace DevExpress.Xpf.Bars
{
    public enum BarContainerType
    {
        None,
        Top,
        Bottom,
        Left,
        Right,
        Floating
    }
}
