// Stand-in for DevExpress.Xpf.LayoutControl.TileSize (outside library not served by any
// registry): the sizes of a tile.
namespace DevExpress.Xpf.LayoutControl
{
    public enum TileSize
    {
        ExtraSmall,
        Small,
        Large,
        ExtraLarge
    }
}
