using System.Collections.Generic;
using devDept.Geometry;

namespace JointBlock_Model.Model
{
    /// <summary>
    /// Where a synthetic joint set is generated: the points its joints are placed at.
    /// </summary>
    public class SyntheticJointParameters
    {
        public SyntheticJointParameters(List<Point3D> points)
        {
            Points = points;
        }

        public List<Point3D> Points { get; }
    }
}
