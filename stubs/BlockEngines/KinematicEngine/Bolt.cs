// Stand-in for KinematicEngine.Bolt (the kinematic engine's bolt, engine library not in this
// source): a bolt of a pattern, its ends and its bolt property.
using devDept.Geometry;
using KinematicEngine.Data;

namespace KinematicEngine
{
    public class Bolt : IBolt
    {
        public Bolt(string boltID, int patternIndex, Point3D startPoint, Point3D endPoint, string boltPropertyID)
        {
            BoltID = boltID;
            PatternIndex = patternIndex;
            StartPoint = startPoint;
            EndPoint = endPoint;
            BoltPropertyID = boltPropertyID;
        }

        public string BoltID { get; }

        public int PatternIndex { get; }

        public Point3D StartPoint { get; }

        public Point3D EndPoint { get; }

        public string BoltPropertyID { get; }
    }
}
