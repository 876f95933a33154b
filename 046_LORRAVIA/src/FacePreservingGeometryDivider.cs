/*
 * Geometry divider whose only change is the volume it builds. getVolume returns a
 * FacePreservingVolume that gets the same triangles, points and idx2colr together with the
 * divider's ColouredBoundaryMap, so the divided volumes use the colour-preserving repair path.
 */
using CM2Util;
using devDept.Geometry;
using EntityOperators;
using EntityOperators.Map;
using System.Collections.Generic;

namespace LORRAVIA
{
    public class FacePreservingGeometryDivider : GeometryDivider
    {
        #region Constructors

        public FacePreservingGeometryDivider(GeomProcArgs gpa = null, RFCBackgroundWorker bw = null) : base(gpa, bw)
        { }

        #endregion

        #region Protected Methods

        protected override Volume getVolume(IEnumerable<IndexTriangle> mts, IEnumerable<Point3D> pts, KeyedHashset<int, int> idx2colr, VolumeSkin.PartitionSettings pset, Shell roi, Point3D offset = null, Misc.UpdateProgressCallBack pcb = null)
        {
            return new FacePreservingVolume(mts, pts, idx2colr, ColouredBoundaryMap, pset, roi, offset, pcb);
        }

        #endregion

    }
}
