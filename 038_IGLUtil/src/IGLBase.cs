using System.Collections.Generic;
using devDept.Geometry;

namespace IGLUtil
{
    /// <summary>
    /// For derived classes that use glut interop for igl library
    /// </summary>
    public abstract class IGLBase
    {
        /// <summary>
        /// Triangles and points are read together by derived classes, and their indices refer into
        /// IPts.
        /// </summary>
        public IList<IndexTriangle> IMTs
        {
            get;
            protected set;
        }

        public IList<Point3D> IPts
        {
            get;
            protected set;
        }

        protected abstract bool run();
    }
}
