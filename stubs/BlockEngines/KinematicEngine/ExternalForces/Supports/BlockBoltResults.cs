// Stand-in for KinematicEngine.ExternalForces.Supports.BlockBoltResults (the results of every bolt
// crossing one block, engine library not in this source).
using System.Collections.Generic;

namespace KinematicEngine.ExternalForces.Supports
{
    public class BlockBoltResults
    {
        public string blockID;
        public IEnumerable<IndividualBoltResult> boltResults;

        public BlockBoltResults(string blockID, IndividualBoltResult[] boltResults)
        {
            this.blockID = blockID;
            this.boltResults = boltResults;
        }
    }
}
