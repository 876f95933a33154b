// Stand-in for KinematicEngine.ExternalForces.BlockBoltIntersection (a bolt crossing a block,
// engine library not in this source): where it leaves the free face and where it enters the rock
// behind the joint.
using devDept.Geometry;
using KinematicEngine.Data;

namespace KinematicEngine.ExternalForces
{
    public class BlockBoltIntersection
    {
        public BlockBoltIntersection(IBolt intersectingBolt, Point3D freeFaceIntersectionPt, Point3D rockIntersectionPt, string jointID, string blockID)
        {
            IntersectingBolt = intersectingBolt;
            FreeFaceIntersectionPt = freeFaceIntersectionPt;
            RockIntersectionPt = rockIntersectionPt;
            JointID = jointID;
            BlockID = blockID;
        }

        public IBolt IntersectingBolt { get; }

        public Point3D FreeFaceIntersectionPt { get; }

        public Point3D RockIntersectionPt { get; }

        public string JointID { get; }

        public string BlockID { get; }
    }
}
