// Stand-in for ShapeLib.ShapeType (outside library not served by any registry): the shapefile
// shape types the suite names, with the type codes of the shapefile header.
namespace MapTools
{
    public partial class ShapeLib
    {
        public enum ShapeType
        {
            Point = 1,
            PolyLineZ = 13,
            PointM = 21,
            PolygonM = 25
        }
    }
}
