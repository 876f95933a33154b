/*
 * Specialises a geometry divider so that the volumes it creates are LeapfrogVolume instances that
 * also receive the divider's coloured boundary map. Persistent-surface processing reports success
 * without doing any work.
 */
using CM2Util;
using devDept.Geometry;
using EntityOperators.Map;
using System.Collections.Generic;

namespace LORRAVIA {

    public class LeapfrogSolidDivider : GeometryDivider {

        public LeapfrogSolidDivider(GeomProcArgs gpa = null, RFCBackgroundWorker bw = null) : base(gpa, bw) {
        }

        protected override Volume getVolume(IEnumerable<IndexTriangle> mts,
                                        IEnumerable<Point3D> pts,
                                        KeyedHashset<int, int> idx2colr,
                                        VolumeSkin.PartitionSettings pset,
                                        Shell roi,
                                        Point3D offset = null,
                                        CM2Util.Misc.UpdateProgressCallBack pcb = null) {
            // Passes every argument through unchanged and adds this.ColouredBoundaryMap, which the
            // volume's pre- and post-processing depend on.
            return new LeapfrogVolume(mts, pts, idx2colr, this.ColouredBoundaryMap, pset, roi, offset, pcb);
        }

        protected override bool procPersistentSurface(CM2Base v, Point3D offset = null) {
            return true;
        }

    }

}
