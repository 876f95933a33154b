/*
 * A vertex with settable X, Y and Z double coordinates.
 */
namespace LORRAVIA
{
    public interface IVertex
    {
        double X { get; set; }
        double Y { get; set; }
        double Z { get; set; }
    }
}
