// Stand-in for DevExpress.Xpf.Core.TabControlSelectionChangingEventArgs (outside library not
// served by any registry): a tab about to be selected; setting Cancel keeps the current tab.
using System.ComponentModel;

namespace DevExpress.Xpf.Core
{
    public class TabControlSelectionChangingEventArgs : CancelEventArgs
    {
    }
}
