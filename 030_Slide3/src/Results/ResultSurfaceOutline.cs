using System.Collections.Generic;
using devDept.Geometry;

namespace Slide3
{
    /// <summary>
    /// The outline of one slip surface among all the surfaces of a search: its points, factor of
    /// safety, centre of rotation and metrics, and what kind of surface it is.
    /// </summary>
    public class ResultSurfaceOutline
    {
        public enum AllResultType
        {
            COMPUTED,
            USERDEFINED,
            AUTOQUERY
        }

        public List<Point3D> pts = new List<Point3D>();
        public double FOS;
        public int ID;
        public int QueryID = -1;
        public int sample_num = -1;
        public Point3D _rotationCenter;
        public AllResultType ResultType;
        public bool IsAltered;
        public SurfaceMetrics surf_metrics;
        public double iteration_num;
        public string surfname;
        public string userName;
        public string userID;
    }
}
