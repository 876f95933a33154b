// Stand-in for DevExpress.Xpf.Docking.BaseLayoutItemCollection (outside library not served by any
// registry): the items of a layout group.
using System.Collections.ObjectModel;

namespace DevExpress.Xpf.Docking
{
    public class BaseLayoutItemCollection : ObservableCollection<BaseLayoutItem>
    {
    }
}
