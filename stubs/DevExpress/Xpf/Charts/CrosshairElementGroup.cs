// Stand-in for DevExpress.Xpf.Charts.CrosshairElementGroup (outside library not served by any
// registry): the points the crosshair is on at one argument.
using System.Collections.Generic;

namespace DevExpress.Xpf.Charts
{
    public class CrosshairElementGroup
    {
        public CrosshairElementGroup(IEnumerable<CrosshairElement> elements)
        {
            CrosshairElements = new List<CrosshairElement>(elements);
        }

        public IList<CrosshairElement> CrosshairElements { get; }
    }
}
