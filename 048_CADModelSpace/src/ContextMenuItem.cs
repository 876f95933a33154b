/*
 * An immutable context-menu entry: its caption, SVG icon path and command are set once in the
 * constructor.
 */
using LORRAVIA;
using System.Windows.Input;

namespace CADModelSpace
{
    public class ContextMenuItem : PropertyChangedRaiser
    {
        public ContextMenuItem( string name, string glyph_uri, ICommand c )
        {
            Caption = name;
            Command = c;
            GlyphSVGURI = glyph_uri;
        }

        public string Caption { get; }
        public string GlyphSVGURI { get; }
        public ICommand Command { get; }
    }
}
