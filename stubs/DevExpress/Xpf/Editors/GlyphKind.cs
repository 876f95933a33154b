// Stand-in for DevExpress.Xpf.Editors.GlyphKind (outside library not served by any registry):
// the sign a ButtonInfo shows.
namespace DevExpress.Xpf.Editors
{
    public enum GlyphKind
    {
        None,
        Plus,
        Minus,
        Up,
        Down
    }
}
