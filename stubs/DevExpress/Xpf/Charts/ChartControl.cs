// Stand-in for DevExpress.Xpf.Charts.ChartControl (outside library not served by any registry):
// a chart showing its Diagram.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace DevExpress.Xpf.Charts
{
    [ContentProperty(nameof(Diagram))]
    public class ChartControl : Control
    {
        public Diagram Diagram { get; set; }
    }
}
