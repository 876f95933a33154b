// Stand-in for PointsList (outside library not served by any registry): the points to cluster,
// each with its id and coordinates, in the order they are added.
using System.Collections.Generic;

namespace Clustering.Optics
{
    public class PointsList
    {
        internal readonly List<uint> Ids = new List<uint>();
        internal readonly List<double[]> Coordinates = new List<double[]>();

        public void AddPoint(uint id, double[] coordinates)
        {
            Ids.Add(id);
            Coordinates.Add(coordinates);
        }
    }
}
