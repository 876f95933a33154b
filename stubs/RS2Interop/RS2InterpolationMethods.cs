// Stand-in for RS2Interop.RS2InterpolationMethods (the 2D program's interpolation codes, native
// wrapper not in this source): the members the planar-section exporter writes.
namespace RS2Interop
{
    public enum RS2InterpolationMethods
    {
        ContourSearchDW2,
        Nearest5,
        Closest
    }
}
