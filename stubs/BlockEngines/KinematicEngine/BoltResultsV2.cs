// Stand-in for KinematicEngine.BoltResultsV2 (the bolt results of a kinematic engine run kept block
// by block, engine library not in this source).
using System.Collections.Generic;
using KinematicEngine.ExternalForces.Supports;

namespace KinematicEngine
{
    public class BoltResultsV2
    {
        private readonly BlockBoltResults[] _blockBoltResults;

        public BoltResultsV2(BlockBoltResults[] blockBoltResults)
        {
            _blockBoltResults = blockBoltResults;
        }

        public IEnumerable<BlockBoltResults> GetAllBlockBoltResults()
        {
            return _blockBoltResults;
        }
    }
}
