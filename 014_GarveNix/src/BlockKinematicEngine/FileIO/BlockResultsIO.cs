/*
 * Writes BlockResults field by field into a hierarchical serial element and reads them back. The
 * two methods must keep the same order and types, because only position tells the reader which
 * value comes next. A null joint list and a null sliding direction are written as defaults, so
 * they read back as an empty array and a zero vector, not as null.
 */
using devDept.Geometry;
using LORRAVIA;

namespace BlockKinematicEngine.FileIO
{
    /// <summary>
    /// Writes a block's kinematic result into a results file and reads it back. A flag comes
    /// first, telling whether the block has a result; then the block ID and the values in a fixed
    /// order that reading keeps.
    /// </summary>
    public static class BlockResultsIO
    {
        public static void WriteBlockResults(BlockResults blockResults, SerialHierarchicalObjectElement sho)
        {
            // The flag is written even for null, so a null block takes only one boolean in the
            // file.
            sho.Write(blockResults != null);
            if (blockResults == null)
                return;

            // The ID goes first because ReadBlockResults needs it for the BlockResults constructor
            // before any other value is set.
            sho.Write(blockResults.BlockID);
            sho.Write(blockResults.FactorOfSafety);
            sho.Write(blockResults.Weight);
            sho.Write(blockResults.Volume);
            sho.Write(blockResults.DrivingForce);
            sho.Write(blockResults.ResistingForce);
            // With no joints, a count of 0 is written and no IDs follow.
            string[] slidingJoints = blockResults.SlidingJoints ?? new string[0];
            sho.Write(slidingJoints.Length);
            foreach (string jointID in slidingJoints)
                sho.Write(jointID);
            // A missing direction is stored as (0, 0, 0) and reads back as that vector.
            Vector3D direction = blockResults.SlidingDirection ?? new Vector3D(0, 0, 0);
            sho.Write(direction.X);
            sho.Write(direction.Y);
            sho.Write(direction.Z);
            sho.Write(blockResults.RequiredSupportPressure);
            sho.Write(blockResults.FailedDepth);
            sho.Write(blockResults.FreeFaceArea);
            sho.Write(blockResults.FailureIteration);
            sho.Write(blockResults.ProbabilityOfFailure);
            sho.Write(blockResults.IsSmall);
        }

        /// <summary>
        /// Null when the block was written without a result.
        /// </summary>
        public static BlockResults ReadBlockResults(SerialHierarchicalObjectElement sho)
        {
            if (!sho.ReadBoolean())
                return null;

            // C# evaluates the argument before the constructor runs, so the ID is read right after
            // the flag, in the order it was written.
            var blockResults = new BlockResults(sho.ReadString());
            blockResults.FactorOfSafety = sho.ReadDouble();
            blockResults.Weight = sho.ReadDouble();
            blockResults.Volume = sho.ReadDouble();
            blockResults.DrivingForce = sho.ReadDouble();
            blockResults.ResistingForce = sho.ReadDouble();
            // The count written before the joint IDs sizes the array; when the count is 0, no
            // strings are read.
            string[] slidingJoints = new string[sho.ReadInt32()];
            for (int i = 0; i < slidingJoints.Length; i++)
                slidingJoints[i] = sho.ReadString();
            blockResults.SlidingJoints = slidingJoints;
            // Arguments are evaluated left to right, so the three doubles fill X, Y and Z in the
            // order they were written.
            blockResults.SlidingDirection = new Vector3D(sho.ReadDouble(), sho.ReadDouble(), sho.ReadDouble());
            blockResults.RequiredSupportPressure = sho.ReadDouble();
            blockResults.FailedDepth = sho.ReadDouble();
            blockResults.FreeFaceArea = sho.ReadDouble();
            blockResults.FailureIteration = sho.ReadInt32();
            blockResults.ProbabilityOfFailure = sho.ReadDouble();
            blockResults.IsSmall = sho.ReadBoolean();
            return blockResults;
        }
    }
}
