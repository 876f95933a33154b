// Stand-in for DevExpress.Xpf.Editors.CustomPalette (outside library not served by any registry):
// a palette of the caller's colours.
using System.Collections.Generic;
using System.Windows.Media;

namespace DevExpress.Xpf.Editors
{
    public class CustomPalette : ColorPalette
    {
        public CustomPalette(string name, IEnumerable<Color> colors)
            : base(name, colors)
        {
        }
    }
}
