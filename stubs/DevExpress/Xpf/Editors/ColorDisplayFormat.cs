// Stand-in for DevExpress.Xpf.Editors.ColorDisplayFormat (outside library not served by any
// registry): how a colour editor writes its colour: "#AARRGGBB", "R, G, B" or "A, R, G, B".
namespace DevExpress.Xpf.Editors
{
    public enum ColorDisplayFormat
    {
        Hex,
        RGB,
        ARGB
    }
}
