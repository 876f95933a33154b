// Stand-in for DevExpress.Xpf.Editors.ButtonInfoBase (outside library not served by any registry):
// a button shown beside the text of a ButtonEdit, here a plain WPF button.
using System.Windows;
using System.Windows.Controls;

namespace DevExpress.Xpf.Editors
{
    public class ButtonInfoBase : Button
    {
        static ButtonInfoBase()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ButtonInfoBase), new FrameworkPropertyMetadata(typeof(Button)));
        }
    }
}
