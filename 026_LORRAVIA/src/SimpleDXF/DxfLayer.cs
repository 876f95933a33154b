using System.Collections.Generic;
using System.Windows.Media;
using LORRAVIA;

namespace SimpleDXF
{
    /// <summary>
    /// One imported DXF polyline with the name and colour of its layer; the coordinates are kept
    /// as x,y pairs in one list.
    /// </summary>
    public class DxfLayer
    {
        public string layerName;
        public Color color;
        private readonly List<double> _coordinates;

        public DxfLayer(string layerName, List<double> coordinates, Color color)
        {
            this.layerName = layerName;
            this.color = color;
            _coordinates = coordinates;
        }

        /// <summary>
        /// New points from the coordinate pairs; an odd last coordinate is ignored.
        /// </summary>
        public List<LORRAVIA2DPoint> LORRAVIA2DPoints()
        {
            var points = new List<LORRAVIA2DPoint>(_coordinates.Count / 2);
            for (int i = 0; i + 1 < _coordinates.Count; i += 2)
            {
                points.Add(new LORRAVIA2DPoint(_coordinates[i], _coordinates[i + 1]));
            }
            return points;
        }
    }
}
