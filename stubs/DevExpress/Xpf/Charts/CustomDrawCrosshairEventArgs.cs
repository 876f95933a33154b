// Stand-in for DevExpress.Xpf.Charts.CustomDrawCrosshairEventArgs (outside library not served by
// any registry): the points a chart's crosshair is about to show.
using System;
using System.Collections.Generic;

namespace DevExpress.Xpf.Charts
{
    public class CustomDrawCrosshairEventArgs : EventArgs
    {
        public CustomDrawCrosshairEventArgs(IEnumerable<CrosshairElementGroup> groups)
        {
            CrosshairElementGroups = new List<CrosshairElementGroup>(groups);
        }

        public IList<CrosshairElementGroup> CrosshairElementGroups { get; }
    }
}
