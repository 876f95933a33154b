// Stand-in for DevExpress.Xpf.Docking.DockType (outside library not served by any registry):
// where an item docks relative to its target.
namespace DevExpress.Xpf.Docking
{
    public enum DockType
    {
        None,
        Left,
        Top,
        Right,
        Bottom,
        Fill
    }
}
