/*
 * Holds mesh data as jagged arrays; each field starts null until assigned.
 */
namespace CADViewerComProtocol
{
    public class Geometry: DataBase
    {
        public float[][] vertices;
        public int[][] tris;
        public float[][] UVs;
        public float[][] normals;
    }
}
