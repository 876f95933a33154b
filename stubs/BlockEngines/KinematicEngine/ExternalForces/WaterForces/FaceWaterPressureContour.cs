// Stand-in for KinematicEngine.ExternalForces.WaterForces.FaceWaterPressureContour (the water
// pressure contour over one joint face of a block, engine library not in this source): one contour
// per mesh of the face, in the order added.
using System.Collections.Generic;

namespace KinematicEngine.ExternalForces.WaterForces
{
    public class FaceWaterPressureContour
    {
        private readonly List<(string meshID, MeshWaterPressureContourData contourData)> _meshWaterPressureData = new List<(string meshID, MeshWaterPressureContourData contourData)>();

        public FaceWaterPressureContour(string jointID)
        {
            JointID = jointID;
        }

        public string JointID { get; }

        public IReadOnlyList<(string meshID, MeshWaterPressureContourData contourData)> MeshWaterPressureData => _meshWaterPressureData;

        public void AddMeshWaterPressureData(string meshID, MeshWaterPressureContourData contourData)
        {
            _meshWaterPressureData.Add((meshID, contourData));
        }
    }
}
