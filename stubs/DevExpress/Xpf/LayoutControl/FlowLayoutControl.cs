// Stand-in for DevExpress.Xpf.LayoutControl.FlowLayoutControl (outside library not served by any
// registry): lays its children out in rows that wrap.
using System.Windows;
using System.Windows.Controls;

namespace DevExpress.Xpf.LayoutControl
{
    public class FlowLayoutControl : LayoutControl
    {
        protected override FrameworkElementFactory CreatePanel()
        {
            var panel = new FrameworkElementFactory(typeof(WrapPanel));
            panel.SetValue(WrapPanel.OrientationProperty, Orientation);
            return panel;
        }
    }
}
