// Stand-in for BlockKinematicEngine.BlockKinematicEngineException (the kinematic engine failing on
// one block, engine library not in this source).
using System;

namespace BlockKinematicEngine
{
    public class BlockKinematicEngineException : Exception
    {
        public BlockKinematicEngineException(string blockID, string message, Exception innerException) : base(message, innerException)
        {
            BlockID = blockID;
        }

        public string BlockID { get; }
    }
}
