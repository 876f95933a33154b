// Stand-in for KinematicEngine.ExternalForces.WaterForces.WaterPressurePointData (the water
// pressure at one point of a joint face, engine library not in this source).
using devDept.Geometry;

namespace KinematicEngine.ExternalForces.WaterForces
{
    public class WaterPressurePointData
    {
        public WaterPressurePointData(Point3D pointLocation, double pressureValue)
        {
            PointLocation = pointLocation;
            PressureValue = pressureValue;
        }

        public Point3D PointLocation { get; }

        public double PressureValue { get; }
    }
}
