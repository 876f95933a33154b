// Stand-in for DevExpress.Xpf.Charts.XYDiagram2D (outside library not served by any registry):
// a plot area with an x and a y axis.
namespace DevExpress.Xpf.Charts
{
    public class XYDiagram2D : Diagram
    {
    }
}
