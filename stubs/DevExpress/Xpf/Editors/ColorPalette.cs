// Stand-in for DevExpress.Xpf.Editors.ColorPalette (outside library not served by any registry):
// a named set of colours offered by a colour editor.
using System.Collections.Generic;
using System.Windows.Media;

namespace DevExpress.Xpf.Editors
{
    public abstract class ColorPalette
    {
        protected ColorPalette(string name, IEnumerable<Color> colors)
        {
            Name = name;
            Colors = new List<Color>(colors);
        }

        public string Name { get; }

        public IList<Color> Colors { get; }
    }
}
