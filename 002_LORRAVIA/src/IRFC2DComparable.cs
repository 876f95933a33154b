/*
 * A pair of settable X and Y doubles.
 */
using System.Windows;

namespace LORRAVIA
{
    public interface IRFC2DComparable
    {
        double X{ get; set; }
        double Y { get; set; }
    }
}
