// Stand-in for KinematicEngine.ExternalForces.Supports.IndividualBoltResult (one bolt's result on
// one block, engine library not in this source): where it crosses the block, its force diagram and
// its force.
namespace KinematicEngine.ExternalForces.Supports
{
    public class IndividualBoltResult
    {
        public BlockBoltIntersection intersection;
        public BoltForceDiagram bfd;
        public BoltForce boltForce;

        public IndividualBoltResult(BlockBoltIntersection intersection, BoltForceDiagram bfd, BoltForce boltForce)
        {
            this.intersection = intersection;
            this.bfd = bfd;
            this.boltForce = boltForce;
        }
    }
}
