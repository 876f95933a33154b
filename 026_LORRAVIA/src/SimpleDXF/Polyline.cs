using System.Collections.Generic;

namespace SimpleDXF
{
    /// <summary>
    /// A POLYLINE or LWPOLYLINE entity of a DXF file: its layer, its vertices with the bulge of
    /// the segment that starts at each vertex (0 for a straight segment), and whether it is
    /// closed.
    /// </summary>
    public class Polyline
    {
        public string Layer { get; set; } = "0";
        public bool IsClosed { get; set; }
        public List<Vector2d> Vertexes { get; } = new List<Vector2d>();
        public List<double> Bulges { get; } = new List<double>();

        internal void AddVertex(double x, double y)
        {
            Vertexes.Add(new Vector2d(x, y));
            Bulges.Add(0.0);
        }

        /// <summary>
        /// Sets the bulge of the last vertex added.
        /// </summary>
        internal void SetLastBulge(double bulge)
        {
            if (Bulges.Count > 0)
            {
                Bulges[Bulges.Count - 1] = bulge;
            }
        }
    }
}
