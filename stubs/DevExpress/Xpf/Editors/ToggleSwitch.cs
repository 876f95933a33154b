// Stand-in for DevExpress.Xpf.Editors.ToggleSwitch (outside library not served by any registry):
// a plain WPF toggle button.
using System.Windows;
using System.Windows.Controls.Primitives;

namespace DevExpress.Xpf.Editors
{
    public class ToggleSwitch : ToggleButton
    {
        static ToggleSwitch()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ToggleSwitch), new FrameworkPropertyMetadata(typeof(ToggleButton)));
        }
    }
}
