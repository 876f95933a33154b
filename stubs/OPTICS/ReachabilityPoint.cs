// Stand-in for ReachabilityPoint (outside library not served by any registry): an OPTICS point's
// id and its reachability distance in the cluster ordering; double.PositiveInfinity where
// it is reached from no earlier point.
namespace Clustering.Optics
{
    public class ReachabilityPoint
    {
        internal ReachabilityPoint(uint pointId, double reachability)
        {
            PointId = pointId;
            Reachability = reachability;
        }

        public uint PointId { get; }

        public double Reachability { get; }
    }
}
