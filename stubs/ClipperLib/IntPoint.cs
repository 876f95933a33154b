// Stand-in for IntPoint (outside library not served by any registry): a polygon vertex in the
// integer coordinates of the clipping library.
namespace ClipperLib
{
    public struct IntPoint
    {
        public long X;
        public long Y;

        public IntPoint(long x, long y)
        {
            X = x;
            Y = y;
        }
    }
}
