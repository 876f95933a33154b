// Stand-in for DevExpress.Xpf.Core.SimpleButton (outside library not served by any registry):
// a plain WPF button.
using System.Windows.Controls;

namespace DevExpress.Xpf.Core
{
    public class SimpleButton : Button
    {
    }
}
