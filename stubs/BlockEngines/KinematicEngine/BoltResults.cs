// Stand-in for KinematicEngine.BoltResults (the bolt results of a kinematic engine run, engine
// library not in this source): the bolts crossing each block, the force diagrams and the failure
// mode of each bolt of each pattern.
using System.Collections.Generic;
using KinematicEngine.ExternalForces;
using KinematicEngine.ExternalForces.Supports;

namespace KinematicEngine
{
    public class BoltResults
    {
        private readonly Dictionary<string, IEnumerable<BlockBoltIntersection>> _blockID2BoltIntersections = new Dictionary<string, IEnumerable<BlockBoltIntersection>>();
        private readonly List<BoltForceDiagram> _boltForceDiagrams = new List<BoltForceDiagram>();
        private readonly Dictionary<(string boltID, int PatIndex), eBoltFailureMode> _boltIDPatternIndex2BoltFailureMode = new Dictionary<(string boltID, int PatIndex), eBoltFailureMode>();

        public IReadOnlyDictionary<string, IEnumerable<BlockBoltIntersection>> BlockID2BoltIntersections => _blockID2BoltIntersections;

        public IReadOnlyCollection<BoltForceDiagram> BoltForceDiagrams => _boltForceDiagrams;

        public IReadOnlyDictionary<(string boltID, int PatIndex), eBoltFailureMode> BoltIDPatternIndex2BoltFailureMode => _boltIDPatternIndex2BoltFailureMode;

        /// <summary>
        /// A block already present gets the new list in place of its old one.
        /// </summary>
        public void AddBoltIntersections(IDictionary<string, IEnumerable<BlockBoltIntersection>> blockID2BoltIntersections)
        {
            foreach (var pair in blockID2BoltIntersections)
            {
                _blockID2BoltIntersections[pair.Key] = pair.Value;
            }
        }

        public void AddBoltForceDiagrams(IEnumerable<BoltForceDiagram> boltForceDiagrams)
        {
            _boltForceDiagrams.AddRange(boltForceDiagrams);
        }

        public void AddBoltFailureModes(IDictionary<(string boltID, int PatIndex), eBoltFailureMode> boltIDPatternIndex2BoltFailureMode)
        {
            foreach (var pair in boltIDPatternIndex2BoltFailureMode)
            {
                _boltIDPatternIndex2BoltFailureMode[pair.Key] = pair.Value;
            }
        }
    }
}
