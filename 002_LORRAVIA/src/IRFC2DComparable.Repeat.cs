/*
 * Contract for an object with settable X and Y doubles.
 */
namespace LORRAVIA
{
    public interface IRFC2DComparable
    {
        double X
        {
            get;
            set;
        }
        double Y
        {
            get;
            set;
        }
    }
}
