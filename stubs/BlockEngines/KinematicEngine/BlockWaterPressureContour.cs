// Stand-in for KinematicEngine.BlockWaterPressureContour (the water pressure on the joint faces of
// one block, engine library not in this source), built joint by joint through its Builder.
using System.Collections.Generic;
using KinematicEngine.ExternalForces.WaterForces;

namespace KinematicEngine
{
    public class BlockWaterPressureContour
    {
        private readonly List<FaceWaterPressureContour> _jointWaterPressures;

        private BlockWaterPressureContour(string blockID, List<FaceWaterPressureContour> jointWaterPressures)
        {
            BlockID = blockID;
            _jointWaterPressures = jointWaterPressures;
        }

        public string BlockID { get; }

        public IEnumerable<FaceWaterPressureContour> AllJointWaterPressures => _jointWaterPressures;

        public class Builder
        {
            private readonly string _blockID;
            private readonly List<FaceWaterPressureContour> _jointWaterPressures = new List<FaceWaterPressureContour>();

            public Builder(string blockID)
            {
                _blockID = blockID;
            }

            public void AddJointPressure(FaceWaterPressureContour faceWaterPressureContour)
            {
                _jointWaterPressures.Add(faceWaterPressureContour);
            }

            public BlockWaterPressureContour Build()
            {
                return new BlockWaterPressureContour(_blockID, new List<FaceWaterPressureContour>(_jointWaterPressures));
            }
        }
    }
}
