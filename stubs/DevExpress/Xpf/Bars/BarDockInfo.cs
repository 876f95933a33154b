// Stand-in for DevExpress.Xpf.Bars.BarDockInfo (outside library not served by any registry):
// the side a bar docks to.
namespace DevExpress.Xpf.Bars
{
    public class BarDockInfo
    {
        public BarContainerType ContainerType { get; set; }
    }
}
