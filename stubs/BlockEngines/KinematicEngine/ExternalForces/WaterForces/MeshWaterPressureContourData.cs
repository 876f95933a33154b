// Stand-in for KinematicEngine.ExternalForces.WaterForces.MeshWaterPressureContourData (the water
// pressure contour over one mesh of a joint face, engine library not in this source): the pressure
// at each point and the triangles over those points.
using System.Collections.Generic;
using devDept.Geometry;

namespace KinematicEngine.ExternalForces.WaterForces
{
    public class MeshWaterPressureContourData
    {
        public MeshWaterPressureContourData(List<WaterPressurePointData> pointWaterPressureData, List<IndexTriangle> triangles)
        {
            PointWaterPressureData = pointWaterPressureData;
            Triangles = triangles;
        }

        public IReadOnlyList<WaterPressurePointData> PointWaterPressureData { get; }

        public IReadOnlyList<IndexTriangle> Triangles { get; }
    }
}
