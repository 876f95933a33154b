// Stand-in for KinematicEngine.Data.IBolt (a bolt as the kinematic engine takes it, engine library
// not in this source).
using devDept.Geometry;

namespace KinematicEngine.Data
{
    public interface IBolt
    {
        string BoltID { get; }

        /// <summary>
        /// The bolt's index within its pattern.
        /// </summary>
        int PatternIndex { get; }

        Point3D StartPoint { get; }

        Point3D EndPoint { get; }

        string BoltPropertyID { get; }
    }
}
