/*
 * Specialises GeometryDivider for conditioning. The coloured boundary map is built only from the
 * instanced entries of esns, and each volume is created as a VolumeConditioner. A run counts as
 * valid when it yields at least one divided piece.
 */
using EntityOperators;
using EntityOperators.Map;
using System.Collections.Generic;
using CM2Util;
using devDept.Geometry;
using static CM2Util.VolumeSkin;

namespace LORRAVIA
{
    public class ExternalConditioner : GeometryDivider
    {
        public ExternalConditioner(GeomProcArgs gpa = null, RFCBackgroundWorker bw = null) : base(gpa, bw) { }
        protected override bool getColouredBoundaryMap(IEnumerable<IGraphGeometryNode> esns, IEnumerable<IGraphGeometryNode> spls)
        {
            ColouredBoundaryMap = FaceColouredBoundaryMap.Create(esns.WhereInstanced());
            // Fails when the map is null or its IGNs list is null or empty.
            return ColouredBoundaryMap?.IGNs != null && ColouredBoundaryMap.IGNs.Count > 0;
        }

        protected override Volume getVolume(IEnumerable<IndexTriangle> mts, IEnumerable<Point3D> pts, KeyedHashset<int, int> idx2colr, PartitionSettings pset, Shell roi, Point3D offset = null, Misc.UpdateProgressCallBack pcb = null) =>
            new VolumeConditioner(mts, pts, idx2colr, ColouredBoundaryMap, pset, roi, offset, pcb);

        /// <summary>
        /// Any nonzero number of pieces passes; a missing _dinfo or D2Vol fails.
        /// </summary>
        protected override bool validateByNumberOfDividePieces() { return _dinfo?.D2Vol != null && _dinfo.D2Vol.Count > 0; }
    }
}
