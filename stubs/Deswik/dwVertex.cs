// Stand-in for dwVertex (outside library not served by any registry): a vertex of a DUF polyline
// or polyface, as its coordinates.
namespace Deswik.Entities.Cad
{
    public struct dwVertex
    {
        public double X { get; set; }

        public double Y { get; set; }

        public double Z { get; set; }
    }
}
