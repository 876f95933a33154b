using System.Collections.Generic;
using System.Linq;
using CM2Util;
using devDept.Geometry;
using EntityOperators;
using EntityOperators.Map;


namespace LORRAVIA
{
    /// <summary>
    /// Subclass necessary to preserve virtual faces throughout calculations of CM.
    /// </summary>
    public class FacePreservingVolume : DividedVolume
    {
        #region Constructors

        /// <param name="mts">Mesh triangles.</param>
        /// <param name="pts">Mesh points corresponding to triangle IDs.</param>
        /// <param name="idx2colr">Maps triangle IDs (or points) to respective closed plate IDs.</param>
        /// <param name="pset">Partioning settings object.</param>
        /// <param name="shell">Outer boundary for volume.</param>
        /// <param name="offset">If deemed necessary on input, this point is subtracted from every point in 'pts' (init. volume domain) etc.</param>
        public FacePreservingVolume(IEnumerable<IndexTriangle> mts, IEnumerable<Point3D> pts, KeyedHashset<int, int> idx2colr, FaceColouredBoundaryMap map,
            VolumeSkin.PartitionSettings pset, Shell shell, Point3D offset = null, Misc.UpdateProgressCallBack pcb = null) : 
            base(mts, pts, idx2colr, map, pset, shell, offset, pcb)
        {}

        #endregion

        #region Protected Methods

        /// <summary>
        /// Returns FacePreservingRepair so virtual and regular face colours are kept through
        /// repair.
        /// </summary>
        protected override Repair getRepairer(IEnumerable<IndexTriangle> mts, IEnumerable<Point3D> pts, KeyedHashset<int, int> idx2colr, VolumeSkin.PartitionSettings pset, Misc.UpdateProgressCallBack pcb = null)
        {
            // The pset argument is ignored in favour of this volume's PSet, and no bad triangles
            // are passed.
            return new FacePreservingRepair(mts, pts, idx2colr, PSet, null, pcb);
        }
        #endregion

    }

}
