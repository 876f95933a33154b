// Stand-in for BlockKinematicEngine.BlockResults (the block kinematic engine's result for one
// block, engine library not in this source): the values the suite shows and stores.
using devDept.Geometry;

namespace BlockKinematicEngine
{
    public class BlockResults
    {
        public BlockResults(string blockID)
        {
            BlockID = blockID;
            FactorOfSafety = double.MaxValue;
        }

        /// <summary>
        /// Copies every value of the other result.
        /// </summary>
        public BlockResults(BlockResults other)
        {
            BlockID = other.BlockID;
            FactorOfSafety = other.FactorOfSafety;
            Weight = other.Weight;
            Volume = other.Volume;
            DrivingForce = other.DrivingForce;
            ResistingForce = other.ResistingForce;
            SlidingJoints = (string[])other.SlidingJoints?.Clone();
            SlidingDirection = other.SlidingDirection == null ? null : new Vector3D(other.SlidingDirection.X, other.SlidingDirection.Y, other.SlidingDirection.Z);
            RequiredSupportPressure = other.RequiredSupportPressure;
            FailedDepth = other.FailedDepth;
            FreeFaceArea = other.FreeFaceArea;
            FailureIteration = other.FailureIteration;
            ProbabilityOfFailure = other.ProbabilityOfFailure;
            IsSmall = other.IsSmall;
        }

        public string BlockID { get; }

        public double FactorOfSafety { get; set; }

        public double Weight { get; set; }

        public double Volume { get; set; }

        public double DrivingForce { get; set; }

        public double ResistingForce { get; set; }

        /// <summary>
        /// The IDs of the joints the block slides on.
        /// </summary>
        public string[] SlidingJoints { get; set; }

        public Vector3D SlidingDirection { get; set; }

        public double RequiredSupportPressure { get; set; }

        public double FailedDepth { get; set; }

        public double FreeFaceArea { get; set; }

        public int FailureIteration { get; set; }

        public double ProbabilityOfFailure { get; set; }

        public bool IsSmall { get; set; }
    }
}
