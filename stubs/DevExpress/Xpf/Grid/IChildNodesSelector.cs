// Stand-in for DevExpress.Xpf.Grid.IChildNodesSelector (outside library not served by any
// registry): names the children of a row of a tree list.
using System.Collections;

namespace DevExpress.Xpf.Grid
{
    public interface IChildNodesSelector
    {
        IEnumerable SelectChildren(object item);
    }
}
