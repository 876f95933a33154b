// Stand-in for DevExpress.Xpf.Docking.Base.ItemCancelEventArgs (outside library not served by any
// registry): a docking step about to happen to a layout item; setting Cancel stops it.
using System.ComponentModel;

namespace DevExpress.Xpf.Docking.Base
{
    public class ItemCancelEventArgs : CancelEventArgs
    {
    }
}
