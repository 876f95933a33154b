// Stand-in for DevExpress.Xpf.Editors.ButtonInfo (outside library not served by any registry):
// a ButtonEdit button; without content it shows a sign for its GlyphKind.
using System.Windows;

namespace DevExpress.Xpf.Editors
{
    public class ButtonInfo : ButtonInfoBase
    {
        public static readonly DependencyProperty GlyphKindProperty = DependencyProperty.Register(
            nameof(GlyphKind), typeof(GlyphKind), typeof(ButtonInfo),
            new PropertyMetadata(GlyphKind.None, (d, e) => ((ButtonInfo)d).OnGlyphKindChanged((GlyphKind)e.NewValue)));

        public GlyphKind GlyphKind
        {
            get { return (GlyphKind)GetValue(GlyphKindProperty); }
            set { SetValue(GlyphKindProperty, value); }
        }

        private void OnGlyphKindChanged(GlyphKind kind)
        {
            if (Content != null)
                return;
            switch (kind)
            {
                case GlyphKind.Plus: Content = "+"; break;
                case GlyphKind.Minus: Content = "\u2212"; break;
                case GlyphKind.Up: Content = "\u25B2"; break;
                case GlyphKind.Down: Content = "\u25BC"; break;
            }
        }
    }
}
