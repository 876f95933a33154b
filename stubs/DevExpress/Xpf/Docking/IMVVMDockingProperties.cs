// Stand-in for DevExpress.Xpf.Docking.IMVVMDockingProperties (outside library not served by any
// registry): a view model naming the layout group its panel goes to.
namespace DevExpress.Xpf.Docking
{
    public interface IMVVMDockingProperties
    {
        string TargetName { get; set; }
    }
}
